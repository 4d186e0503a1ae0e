using System.Globalization;
using System.Windows.Data;

namespace ZalroNo.Section.WPF.Converters;

/// <summary>
/// Hands a bound value to the view as it is, and as its text where the target takes text.
/// </summary>
public sealed class PresentationConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        targetType == typeof(string) ? System.Convert.ToString(value, culture) : value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
