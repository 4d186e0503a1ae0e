/*
 * Chooses an icon from ResourceDictionary for a support. The values array carries the support type
 * at index 0 and the support location at index 1. The lookup key joins "ICON_", the location name,
 * the type name and "Support". It returns null while any binding is null, unset or disconnected,
 * and also when a cast or the lookup throws.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BeamEC2.Core.Domain.Geometry;

namespace BeamEC2.WPF.Resources.Converters;

public class SupportTypeIconConverter : IMultiValueConverter
{
    /// <summary>
    /// This property must be set, usually in XAML, before the converter runs. If it is null, the
    /// lookup throws and the result is null.
    /// </summary>
    public ResourceDictionary ResourceDictionary { get; set; }

    public object? Convert(object[]? values, Type targetType, object parameter, CultureInfo culture)
    {
        // During binding setup or teardown, inputs may still be UnsetValue or DisconnectedSource.
        // Those inputs make the converter return null rather than fail a cast.
        if (values.Any(value => value is null
                                || value == DependencyProperty.UnsetValue
                                || value == BindingOperations.DisconnectedSource))
            return null;
        try
        {
            var supportType = (SupportType)values[0]!;
            var supportLocation = (SupportLocation)values[1];

            // Enums concatenate by member name, so a location named Left and a type named Fixed
            // would give the key "ICON_LeftFixedSupport".
            return ResourceDictionary["ICON_" + supportLocation + supportType + "Support"];
        }
        catch (Exception)
        {
            return null;
        }
    }

    public object[] ConvertBack(object value, Type[] targetTypes,
        object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
