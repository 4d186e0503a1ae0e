using System.Globalization;
using System.Windows.Data;

namespace BeamEC2.WPF.Resources.Converters;

// Creating a customized converter to convert Value from Boolean to opposite Boolean
public class BooleanToOppositeBooleanConverter : IValueConverter
{
    /// <summary>
    /// Null or non-bool input gives null, since negating a null bool? stays null; ConvertBack
    /// applies the same inversion because it is its own inverse.
    /// </summary>
    public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        => !(value as bool?);

    public object? ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
        => !(value as bool?);
}
