using System.Globalization;
using System.Linq;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DomainObjects.Expressions;

// A numeral, its value, and how many digits it carries past the decimal point.
public sealed record WidenedNumeric(string Latex, double Reads)
{
    // Null when the Latex is not a plain numeral: anything but digits, a minus sign
    // and a decimal point, or a string the invariant parse rejects.
    internal static (string Latex, double Reads, int Decimals)? Read(string latex)
    {
        // A thousands separator carries no value; left in place it fails the parse.
        var digits = latex.Replace(DisplayDecimals.LatexNumberFormat.NumberGroupSeparator, "");

        // The character filter keeps only digits, a minus sign and a point, so forms the parse
        // would otherwise take, such as "Infinity", still return null.
        var restricted = digits.Length > 0
            && digits.All(c => char.IsAsciiDigit(c) || c is '-' or '.');

        if (!restricted || !double.TryParse(digits,
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture, out var reads))
        {
            return null;
        }

        var point = digits.IndexOf('.');
        // Decimals count the characters after the point in the stripped text, trailing zeros
        // included: "-12.50" reads -12.5 with 2 decimals, and "7" reads 7 with 0.
        return (latex, reads, point < 0 ? 0 : digits.Length - point - 1);
    }
}
