using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZalroNo.UI.Helpers;

/// <summary>
/// Shared decimal conversion for shell-generated numeric inputs. Display is
/// culture-aware; commit accepts either comma or period for the fraction while
/// still rejecting thousands-grouped text and non-finite numbers.
/// </summary>
public sealed partial class FlexibleDecimalNumberFormatter
{
    /// <summary>Process-wide formatter. It is immutable and safe to share across UI modules.</summary>
    public static FlexibleDecimalNumberFormatter Instance { get; } = new();

    /// <summary>
    /// Rejects one comma followed by exactly three digits, such as "1,234", as thousands grouping.
    /// "1,5" and "1,2345" still pass.
    /// </summary>
    [GeneratedRegex(@"^[+-]?\d{1,3},\d{3}$")]
    private static partial Regex ThousandsGroup();

    /// <summary>Formats a bound value using the current UI culture.</summary>
    public string FormatDouble(double? value)
        => value?.ToString("G", CultureInfo.CurrentCulture) ?? string.Empty;

    /// <summary>Tries both decimal symbols, preserving unrelated localized input formats.</summary>
    public double? ParseDouble(string? value)
    {
        // Maps the Unicode minus sign to ASCII so pasted negatives parse.
        var trimmed = value?.Trim().Replace('−', '-');
        if (string.IsNullOrEmpty(trimmed)
            || trimmed.Count(c => c is ',' or '.') > 1
            || ThousandsGroup().IsMatch(trimmed))
        {
            return null;
        }

        // At most one separator remains, so "2,5" and "2.5" both parse as 2.5.
        var normalized = trimmed.Replace(',', '.');
        return double.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
            && double.IsFinite(parsed)
                ? parsed
                : null;
    }
}
