/*
 * Shows a fraction as per mille followed by a space and the ‰ sign, and parses such text back. For
 * example, 0.0035 multiplies to 3.5 before rounding to three decimals.
 */
using System.Globalization;
using System.Windows.Data;
using ZalroNo.UI.Helpers;
using BeamEC2.Utilities.Extensions;

namespace BeamEC2.WPF.Resources.Converters;

public class PromilleConverterWithSign : IValueConverter
{
    public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        => ((double)value * 1000.0).RoundToDisplayString(3) + " ‰";

    public object? ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        var text = value.ToString();
        if (string.IsNullOrWhiteSpace(text))
            return null;
        // Convert puts a space before the sign, so whitespace is trimmed after removing the sign,
        // e.g. "3.5 ‰" becomes "3.5" before parsing.
        text = text.TrimEnd(culture.NumberFormat.PerMilleSymbol.ToCharArray()).TrimEnd();
        var d = FlexibleDecimalNumberFormatter.Instance.ParseDouble(text);
        return d.HasValue ? d.Value / 1000.0 : value;
    }
}
