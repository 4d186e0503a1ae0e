using System.Globalization;
using System.Windows.Data;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// The micro-label case applied where a label's text arrives from a binding rather than from this
/// element — a micro-label whose text comes from its ViewModel still carries its case to the span.
/// </summary>
[ValueConversion(typeof(string), typeof(string))]
public sealed class MicroLabelCaseConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string s ? MicroLabelCase.Of(s) : value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// Micro-label case: the text upper-cased except for Greek letters, with a trailing unit suffix
/// after the separator left as written.
/// </summary>
public static class MicroLabelCase
{
    private const string UnitSeparator = ", ";

    /// <summary>
    /// The units a micro-label may carry after its value; a suffix made only of these keeps its case.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> Units = new(StringComparer.Ordinal)
    {
        "m", "mm", "cm", "m²", "mm²",
        "kN", "kNm", "kN/m", "kN/m²",
        "MPa", "GPa", "kg", "kg/m", "%", "‰", "d", "h", "s", "y", "°C", "RH",
    };

    public static string Of(string text)
    {
        // Only the last ", " marks the unit. For example, "Fck, nominal, MPa" becomes "FCK,
        // NOMINAL, MPa".
        int sep = text.LastIndexOf(UnitSeparator, StringComparison.Ordinal);
        string suffix = sep < 0 ? "" : text[(sep + UnitSeparator.Length)..];
        // Every space-separated word of the suffix must be a listed unit, compared by exact case.
        // So "Load, kn" becomes "LOAD, KN", and "Span, " with an empty suffix is upper-cased
        // whole.
        bool hasUnit = suffix.Length > 0 && suffix.Split(' ', StringSplitOptions.RemoveEmptyEntries).All(Units.Contains);
        string prose = hasUnit ? text[..sep] : text;

        var word = new System.Text.StringBuilder(text.Length);
        // Greek letters stay as written; everything else is upper-cased invariantly.
        foreach (char character in prose)
        {
            // Invariant upper-casing gives the same label under every UI culture.
            word.Append(IsGreek(character) ? character : char.ToUpperInvariant(character));
        }

        return hasUnit ? word.Append(UnitSeparator).Append(suffix).ToString() : word.ToString();
    }

    /// <summary>
    /// Covers the Greek and Coptic block and the Greek Extended block, so a symbol such as "σ"
    /// stays lower case.
    /// </summary>
    private static bool IsGreek(char character) => character is >= '\u0370' and <= '\u03FF' or >= '\u1F00' and <= '\u1FFF';
}
