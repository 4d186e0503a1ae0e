using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZalroNo.Section.WPF.Converters;

/// <summary>
/// Shows an element while the bound count, or the bound collection, holds anything.
/// </summary>
public sealed class CountToVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        int count => count > 0,
        IEnumerable items => items.GetEnumerator().MoveNext(),
        _ => false,
    } ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
