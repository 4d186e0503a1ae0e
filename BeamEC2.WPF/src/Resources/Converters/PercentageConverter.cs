/*
 * Shows a stored fraction as a percentage number and parses typed text back into a fraction. For
 * example, 0.25 displays as 25, and "25%" or "25" returns 0.25.
 */
using System.Globalization;
using System.Windows.Data;
using ZalroNo.UI.Helpers;

namespace BeamEC2.WPF.Resources.Converters;

public class PercentageConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        => (double)value * 100.0;

    public object? ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        var text = value.ToString();
        if (string.IsNullOrWhiteSpace(text))
            return null;
        text = text.TrimEnd(culture.NumberFormat.PercentSymbol.ToCharArray());
        var d = FlexibleDecimalNumberFormatter.Instance.ParseDouble(text);
        // If the text cannot be parsed, the original input is returned rather than a number.
        return d.HasValue ? d.Value / 100.0 : value;
    }
}
