using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Builds the caption measurer the ideal width policy consumes for a popup's
/// caption column.
/// <para>
/// Typeface / font size / formatting mode / pixels-per-DIP are captured once when the measurer
/// is built; each measured caption then gets its own <see cref="FormattedText"/>. The WPF
/// dependency lives here, keeping <see cref="CalcPopupWidthCalculator"/> unit-testable against
/// an injected measurer.
/// </para>
/// </summary>
public static class CalcStepCaptionMetrics
{
    /// <summary>The theme resource key for the caption column's text size.</summary>
    private const string CaptionFontSizeKey = "FontSizeSM";

    /// <summary>
    /// Font size used when the theme key cannot be found, so caption width does not collapse
    /// to 0 DIP.
    /// </summary>
    private const double FallbackCaptionFontSize = 12.0;

    /// <summary>
    /// Captures the font settings of <paramref name="scope"/> and returns a per-caption measurer
    /// (an empty or whitespace caption measures 0 DIP). <paramref name="scope"/> should be attached
    /// so <see cref="TextElement.GetFontFamily"/> / <see cref="TextOptions.GetTextFormattingMode"/>
    /// resolve inherited values.
    /// </summary>
    public static Func<string, double> MeasurerFor(FrameworkElement scope)
    {
        // Only the font family comes from scope. Style, weight and stretch are fixed at Normal.
        var typeface = new Typeface(TextElement.GetFontFamily(scope), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        // A missing key, or a resource that is not a boxed double, falls back to 12.
        var fontSize = scope.TryFindResource(CaptionFontSizeKey) as double? ?? FallbackCaptionFontSize;
        var formattingMode = TextOptions.GetTextFormattingMode(scope);
        // These settings are captured now, so a later DPI or font change does not reach this
        // measurer; build a new one for that.
        var pixelsPerDip = VisualTreeHelper.GetDpi(scope).PixelsPerDip;
        // Trailing whitespace is included so a caption's spacing still counts toward its width.
        return caption => string.IsNullOrWhiteSpace(caption)
            ? 0.0
            : new FormattedText(caption, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface,
                    fontSize, MeasuringInk.Brush, null, formattingMode, pixelsPerDip)
                .WidthIncludingTrailingWhitespace;
    }
}
