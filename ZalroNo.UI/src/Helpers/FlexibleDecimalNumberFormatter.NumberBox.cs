using System.Runtime.CompilerServices;
using System.Windows;
using System.Text;
using System.Globalization;
using Wpf.Ui.Controls;

namespace ZalroNo.UI.Helpers;

/// <summary>
/// Custom number formatter for NumberBox that accepts either '.' or ',' as the
/// decimal separator regardless of the user's locale. This avoids "invalid data"
/// states when copy-pasted data from international sources (e.g. European numerals).
///
/// Parsing strategy:
///   1. Try current culture first so locale-native input (grouping, nl-NL)
///      is handled exactly as typed, except a lone separator that is the culture's
///      group separator (e.g. "1,5" in an English-US locale), which is a decimal one.
///   2. Fall back to invariant (dot) culture for mixed-separator input that the
///      current culture rejects (e.g. "1.234,56" pasted into an English-US locale).
/// </summary>
public sealed class FlexibleDecimalNumberFormatter : INumberFormatter, INumberParser
{
    /// <summary>
    /// Registers this formatter as the default for every NumberBox in the app.
    /// Runs automatically when the ZalroNo.UI assembly is loaded.
    /// </summary>
    [ModuleInitializer]
    internal static void Install()
    {
        // A class handler fires for every NumberBox ever loaded, including ones created after this
        // call, so no per-control setup is needed.
        EventManager.RegisterClassHandler(
            typeof(Wpf.Ui.Controls.NumberBox),
            FrameworkElement.LoadedEvent,
            new RoutedEventHandler(OnNumberBoxLoaded));
    }

    private static void OnNumberBoxLoaded(object sender, RoutedEventArgs e)
    {
        // The type check leaves an existing instance in place, and because Loaded can fire again
        // when a control is re-added to the tree, the assignment is not repeated.
        if (sender is Wpf.Ui.Controls.NumberBox box &&
            box.NumberFormatter is not FlexibleDecimalNumberFormatter)
            box.NumberFormatter = Instance;
    }

    /// <summary>
    /// Singleton instance used by all decimal NumberBox controls in the application.
    /// </summary>
    public static FlexibleDecimalNumberFormatter Instance { get; } = new();

    // --- INumberFormatter ---

    /// <param name="value">The decimal value to format.</param>
    /// <returns>The formatted string representation.</returns>
    public string FormatDouble(double? value) =>
        value?.ToString("G", CultureInfo.CurrentCulture) ?? string.Empty;

    /// <param name="value">The integer value to format.</param>
    /// <returns>The formatted string representation.</returns>
    public string FormatInt(int? value) =>
        value?.ToString("G", CultureInfo.CurrentCulture) ?? string.Empty;

    /// <param name="value">The unsigned integer value to format.</param>
    /// <returns>The formatted string representation.</returns>
    public string FormatUInt(uint? value) =>
        value?.ToString("G", CultureInfo.CurrentCulture) ?? string.Empty;

    // --- INumberParser ---

    /// <summary>
    /// Parses a decimal string, first with the current culture (grouping allowed),
    /// then with either '.' or ',' as the decimal separator, where the rightmost
    /// separator is the decimal one.
    /// Leading and trailing whitespace is stripped before parsing.
    /// </summary>
    public double? ParseDouble(string value)
    {
        // Empty or whitespace input gives null, so the NumberBox treats it as no value rather than
        // as zero.
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // Trimming happens before both attempts, so the fallback sees the same text as the culture
        // parse.
        string v = value.Trim();

        // First try the current culture (respects locale-native grouping and decimal separators),
        // unless the text's only '.' or ',' is the culture's group separator, as in "1,5" in an
        // English-US locale: a single separator is the decimal one, which the fallback reads.
        if (string.Concat(v.Where(c => c is '.' or ',')) != CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator
            && double.TryParse(v, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double result))
            return result;

        // Fall back to invariant culture with mixed-separator handling
        if (double.TryParse(NormalizeToInvariant(v), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            return result;

        // Null is returned when both the culture parse and the normalized invariant parse fail.
        return null;
    }

    public int? ParseInt(string value)
    {
        double? d = ParseDouble(value);
        if (d is null) return null;
        // Math.Round uses banker's rounding here: 2.5 gives 2 and 3.5 gives 4.
        double rounded = Math.Round(d.Value);
        // The negated comparisons also reject NaN, because every comparison with NaN is false.
        // Out-of-range values give null instead of overflowing the cast.
        if (!(rounded >= int.MinValue) || !(rounded <= int.MaxValue)) return null;
        return (int)rounded;
    }

    public uint? ParseUInt(string value)
    {
        double? d = ParseDouble(value);
        if (d is null) return null;
        double rounded = Math.Round(d.Value);
        // The same NaN-rejecting form is used here; negatives that round to below zero give null,
        // while -0.4 rounds to zero and is accepted.
        if (!(rounded >= 0) || !(rounded <= uint.MaxValue)) return null;
        return (uint)rounded;
    }

    // --- Helpers ---

    /// <summary>
    /// Normalizes a decimal string so that the last separator ('.' or ',') is always '.'
    /// and all other separators in the string are removed. This handles mixed-format input
    /// such as "1.234,56" or "1,234.56" by resolving the ambiguity: the rightmost separator
    /// wins as the decimal; all earlier separators are stripped as thousands groupers.
    /// </summary>
    private static string NormalizeToInvariant(string s)
    {
        // For example, "1.234,56" has its last dot at index 1 and its last comma at index 5. The
        // comma wins, and the result is "1234.56".
        int lastDot   = s.LastIndexOf('.');
        int lastComma = s.LastIndexOf(',');

        // No separator present — no normalization needed.
        if (lastDot < 0 && lastComma < 0)
            return s;

        // Rightmost separator is the decimal; all others are grouping noise.
        int decIdx = Math.Max(lastDot, lastComma);

        // A single separator is always treated as the decimal one, so "1,234" becomes 1.234, not
        // 1234.
        var sb = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (i == decIdx)
                sb.Append('.');
            else if (c != '.' && c != ',')
                sb.Append(c);
        }
        return sb.ToString();
    }
}
