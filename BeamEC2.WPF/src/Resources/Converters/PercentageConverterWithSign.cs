/*
 * Formats a fraction as a percentage string with a trailing percent sign and parses such text back
 * into a fraction. ConvertBack strips the culture's percent symbol, parses the text and divides by
 * 100.
 */
using System.Globalization;
using System.Windows.Data;
using ZalroNo.UI.Helpers;

namespace BeamEC2.WPF.Resources.Converters;

public class PercentageConverterWithSign : IValueConverter
{
    public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        // The value is parsed from its string form, so both numbers and numeric text are accepted.
        // Anything that fails to parse throws instead of displaying.
        if (!double.TryParse(value.ToString(), out var output))
            throw new InvalidCastException("Must be a number.");

        var percentValue = output * 100.0;

        // Rounding to three decimals: 0.123456 becomes 12.3456, which rounds to 12.346 and
        // displays as "12.346%".
        var roundedValue = Math.Round(percentValue, 3);

        return $"{roundedValue}%";
    }

    public object? ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        var text = value.ToString();
        if (string.IsNullOrWhiteSpace(text))
            return null;
        text = text.TrimEnd(culture.NumberFormat.PercentSymbol.ToCharArray());
        var d = FlexibleDecimalNumberFormatter.Instance.ParseDouble(text);
        // Unparseable text returns the original input, so no fraction is written back.
        return d.HasValue ? d.Value / 100.0 : value;
    }
}
