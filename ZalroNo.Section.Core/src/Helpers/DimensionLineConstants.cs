using System;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// Geometric constants for dimension line rendering.
/// </summary>
public static class DimensionLineConstants
{
    /// <summary>
    /// Default perpendicular offset from target point to dimension line (in <b>mm</b>).
    /// </summary>
    /// <remarks>
    /// The floor of <see cref="CalculateBaseOffset(double)"/>.
    /// </remarks>
    public const double OffsetMm = 30;

    /// <summary>
    /// Fraction of the section's larger dimension used as the base offset —
    /// the generating constant of the <see cref="CalculateBaseOffset(double)"/> function.
    /// </summary>
    public const double OffsetSectionFraction = 0.048;

    /// <summary>
    /// Centroid callouts are staggered to this multiple of the base dimension offset
    /// (<see cref="CalculateCentroidStagger(double)"/>).
    /// </summary>
    public const double CentroidStaggerRatio = 1.6;

    /// <summary>
    /// Gap pull-back before the dimension line's offset start (in screen pixels at 100% zoom).
    /// </summary>
    public const double ExtensionGapPx = 6d;

    /// <summary>
    /// Extension line overhang past the dimension line's offset end (in screen pixels at 100% zoom).
    /// </summary>
    public const double ExtensionOverhangPx = 9d;

    /// <summary>
    /// Extension line gap as a fraction of the dimension line's total offset.
    /// </summary>
    public const double ExtensionGapFraction = 0.12;

    /// <summary>
    /// Overhang as a fraction of the dimension line's total offset.
    /// </summary>
    public const double ExtensionOverhangFraction = 0.18;

    /// <summary>
    /// Tick mark half-size (in screen pixels at 100% zoom).
    /// </summary>
    public const double TickSizePx = 6d;

    /// <summary>
    /// Through-stub half-size at rebar endpoints (in screen pixels at 100% zoom).
    /// </summary>
    public const double ThroughStubPx = 6d;

    /// <summary>
    /// On-screen length (in screen pixels at 100% zoom) below which a dimension's label is hidden.
    /// </summary>
    public const double LabelHideOnScreenLengthPx = 30d;

    /// <summary>
    /// The anchor rect's halo along the offset (in screen pixels at 100% zoom).
    /// </summary>
    public const double AnchorHaloAlongOffsetPx = 12.726;

    /// <summary>
    /// The anchor rect's lateral halo half-width (in screen pixels at 100% zoom).
    /// </summary>
    public const double AnchorHaloLateralPx = 4.242;

    /// <summary>
    /// Text gap from an extension line (in screen pixels at 100% zoom).
    /// </summary>
    public const double TextGapPx = 4d;

    /// <summary>
    /// Half the text height used for gap-line omission test (in screen pixels).
    /// </summary>
    public const double LabelHalfHeightPx = 10d;

    /// <summary>
    /// Stroke thickness in screen pixels.
    /// </summary>
    public const double StrokeThicknessPx = 1d;

    /// <summary>
    /// Dimension text font size (in WPF DIPs, apparent size scales with WPF zoom).
    /// </summary>
    public const double LabelFontSize = 12d;

    /// <summary>
    /// Dimension text font family, in the order the fonts are resolved.
    /// </summary>
    public const string LabelFontFamilyName = "pack://application:,,,/ZalroNo.UI;component/Fonts/#IBM Plex Sans, pack://application:,,,/ZalroNo.UI;component/Fonts/#DejaVu Sans, Segoe UI";

    /// <summary>
    /// Dimension text font weight.
    /// </summary>
    public const int LabelFontWeight = 500;

    /// <summary>
    /// Horizontal padding around text within the background rectangle (in screen pixels at 100% zoom).
    /// </summary>
    public const double LabelPaddingHorizontal = 4d;

    /// <summary>
    /// Vertical padding around text within the background rectangle (in screen pixels at 100% zoom).
    /// </summary>
    public const double LabelPaddingVertical = 2d;

    /// <summary>
    /// Corner radius for the text background rectangle (in screen pixels at 100% zoom).
    /// </summary>
    public const double LabelCornerRadius = 3d;

    /// <summary>
    /// Extension line length (in screen pixels at 100% zoom).
    /// </summary>
    public const double ExtensionLengthPx = 8d;

    /// <summary>
    /// The minimum standoff of an inside label (in screen pixels at 100% zoom), used by
    /// <see cref="ClearInsideLabel(double, double)"/>.
    /// </summary>
    public const double InsideLabelStandoffPx = 32d;

    /// <summary>
    /// The extension line overhang for a dimension line: <see cref="ExtensionOverhangFraction"/>
    /// of the total offset, clamped between 1.3 and 3 lateral anchor halos at the zoom level.
    /// </summary>
    public static double CalculateOverhang(double totalOffset, double zoomLevel)
        => Math.Clamp(
               totalOffset * ExtensionOverhangFraction,
               1.3d * AnchorHaloLateralPx / zoomLevel,
               3d * AnchorHaloLateralPx / zoomLevel);

    /// <summary>
    /// Screen-pixel label pull-off along the endpoint channel, scaled by the zoom level.
    /// </summary>
    public static double CalculateLabelOffset(double zoomLevel) => 14d / zoomLevel;

    /// <summary>
    /// The inside label's offset, raised to at least <see cref="InsideLabelStandoffPx"/>
    /// at the zoom level.
    /// </summary>
    public static double ClearInsideLabel(double offset, double zoomLevel) =>
        Math.Max(offset, InsideLabelStandoffPx / zoomLevel);

    /// <summary>
    /// Brings an angle in degrees into the range [-90, 90) so a label reads upright.
    /// </summary>
    public static double ReadableLabelAngle(double degrees)
    {
        while (degrees >= 90) degrees -= 180;
        while (degrees < -90) degrees += 180;
        // Each step is 180°, so the label's line is kept and only its reading direction flips.
        // Examples: 100 → -80, 270 → -90, -135 → 45. Exactly 90 becomes -90, because the range
        // excludes 90.
        return degrees;
    }

    /// <summary>
    /// Computes the calibrated base perpendicular offset for a dimension line.
    /// </summary>
    /// <param name="sectionMaxDimMm">Section's larger dimension (mm): c1 for columns, max(bw,h) for beams.</param>
    /// <returns>Offset in mm from target point to dimension line.</returns>
    public static double CalculateBaseOffset(double sectionMaxDimMm) =>
        Math.Max(
            OffsetMm,
            OffsetSectionFraction * Math.Max(0, sectionMaxDimMm));

    /// <summary>
    /// The stagger of the centroid callouts: <see cref="CentroidStaggerRatio"/> times the
    /// base offset.
    /// </summary>
    /// <param name="sectionMaxDimMm">Section's larger dimension (mm).</param>
    public static double CalculateCentroidStagger(double sectionMaxDimMm) =>
        CentroidStaggerRatio * CalculateBaseOffset(sectionMaxDimMm);
}
