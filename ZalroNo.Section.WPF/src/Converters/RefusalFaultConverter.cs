using System.Globalization;
using System.Windows.Data;

namespace ZalroNo.Section.WPF.Converters;

/// <summary>
/// Groups refused drawing entities by their fault: a refusal's reason up to its first detail (a colon, comma or
/// parenthesis), so "it does not close: 0.5 mm separates …" and "it does not close: 2.0 mm separates …" share
/// one group, headed "It does not close".
/// </summary>
public sealed class RefusalFaultConverter : IValueConverter
{
    private static readonly char[] DetailStarts = [':', ',', '('];

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string reason || reason.Length == 0) return value;
        int end = reason.IndexOfAny(DetailStarts);
        string fault = (end < 0 ? reason : reason[..end]).Trim().TrimEnd('.');
        return fault.Length == 0 ? reason : char.ToUpper(fault[0], culture) + fault[1..];
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
