using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Outer label size (text plus padding) for dimension labels, cached per label + font family.
/// <c>CultureInfo.InvariantCulture</c> keeps the metrics stable. The family mirrors the theme's
/// <c>FigureFontFamily</c> resource with a bundled-font fallback.
/// </summary>
public static class DimensionLabelMeasurer
{
    private const int MaxCacheEntries = 256;
    private static Typeface? _labelTypeface;

    /// <summary>
    /// The resource is looked up on each access so a theme change to FigureFontFamily is picked up.
    /// The bundled fonts are used when there is no Application or the resource is missing.
    /// </summary>
    internal static FontFamily LabelFontFamily =>
        Application.Current?.TryFindResource("FigureFontFamily") as FontFamily ??
        new FontFamily("pack://application:,,,/ZalroNo.UI;component/Fonts/#IBM Plex Sans, " +
                       "pack://application:,,,/ZalroNo.UI;component/Fonts/#DejaVu Sans, Segoe UI");

    private static Typeface LabelTypeface
    {
        get
        {
            // The typeface is rebuilt only when the family Source string differs from the cached
            // one.
            var family = LabelFontFamily;
            // Rebuild when the family source changes.
            if (_labelTypeface is null || _labelTypeface.FontFamily.Source != family.Source)
                _labelTypeface = new Typeface(family, FontStyles.Normal, FontWeights.Medium, // 500 Medium.
                    FontStretches.Normal);
            return _labelTypeface;
        }
    }

    private static readonly ConcurrentDictionary<string, (double W, double H)> Cache = new();

    public static (double W, double H) Measure(string labelText)
    {
        var typeface = LabelTypeface;
        // The font source is part of the key so the same text under another font is not reused.
        // The "\0" separator keeps source "A" with text "BC" apart from source "AB" with text "C".
        var key = typeface.FontFamily.Source + "\0" + labelText;
        if (Cache.TryGetValue(key, out var hit))
            return hit;

        // Fixed at 12 em and 1 pixel per dip, so sizes are in device-independent units. The outer
        // size adds 8 in width and 4 in height: text measuring 30 × 16 returns 38 × 20.
        var ft = new FormattedText(
            labelText,
            System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            typeface,
            pixelsPerDip: 1d,
            emSize: 12d,
            foreground: MeasuringInk.Brush);

        // Label padding.
        var result = (W: ft.Width + 8, H: ft.Height + 4);
        // At 256 entries the whole cache is dropped rather than evicted piecemeal, so later labels
        // are measured again.
        if (Cache.Count >= MaxCacheEntries)
            Cache.Clear(); // bound growth
        return Cache[key] = result;
    }
}
