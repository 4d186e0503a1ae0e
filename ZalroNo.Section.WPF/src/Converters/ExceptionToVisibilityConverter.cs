using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZalroNo.Section.WPF.Converters;

/// <summary>
/// Shows an element while there is a refusal or failure to tell of.
/// </summary>
public sealed class ExceptionToVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is null ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
