/*
 * Estimates the room a reference label needs from its character count alone, at 12 × 0.52 = 6.24
 * pixels per character.
 */
namespace ZalroNo.Desktop.Services;

public static class ReferenceGutterMetrics
{
    public const double FontSize = 12.0;
    public const double LeftMargin = 12.0;
    public const double SafetyBuffer = 4.0;

    private const double AverageCharWidthRatio = 0.52;

    public const double ExplanationGlyphWidth = 24.0;

    public static double EstimateTextWidth(string text)
        => string.IsNullOrEmpty(text) ? 0.0 : text.Length * FontSize * AverageCharWidthRatio;

    public static double EstimateReservedWidth(string reference)
        => string.IsNullOrEmpty(reference) ? 0.0 : EstimateTextWidth(reference) + LeftMargin + SafetyBuffer;

    /// <summary>
    /// An explanation adds a fixed 24 even for an empty reference. So "(1)" alone reserves 3 × 6.24
    /// + 12 + 4 = 34.72.
    /// </summary>
    public static double EstimateReservedWidth(string reference, string? explanation)
        => EstimateReservedWidth(reference) + (string.IsNullOrEmpty(explanation) ? 0.0 : ExplanationGlyphWidth);
}
