using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZalroNo.Section.WPF.Converters;

/// <summary>
/// While the bound value is true, the application resource the parameter names; else nothing.
/// </summary>
public sealed class TrueToDynamicResourceConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true && parameter is string key ? Application.Current?.TryFindResource(key) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
