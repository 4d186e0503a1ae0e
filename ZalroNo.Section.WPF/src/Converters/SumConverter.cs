using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZalroNo.Section.WPF.Converters;

/// <summary>
/// Adds up the widths bound to it. A width followed by a <see cref="Visibility"/> counts only while that
/// visibility is <see cref="Visibility.Visible"/>; values that are neither are skipped.
/// </summary>
public sealed class SumConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        double sum = 0;
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] is not double width || double.IsNaN(width)) continue;
            bool hidden = i + 1 < values.Length && values[i + 1] is Visibility visibility && visibility != Visibility.Visible;
            if (!hidden) sum += width;
        }

        return sum;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
