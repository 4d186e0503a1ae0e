using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZalroNo.Section.WPF.Views.Visualization;

using Geometry = System.Windows.Media.Geometry;

/// <summary>
/// Compression diagram fills: strain/stress-block split fills at the zero-strain line, the
/// strain-side fills, and the compression-zone gradient graded away from the extreme fibre.
/// </summary>
internal static class DiagramFills
{
    private const double FibreAlphaGain = 3d;
    private const double AxisAlphaGain = 0.1;
    private const byte StrainSideAlpha = 72;
    private const byte StressHatchAlpha = 144;

    // --- Diagram fills & shading ---

    /// <summary>
    /// Fills the compression zone with a gradient from the extreme fibre (strong) to the
    /// opposite edge of the zone (faint), based on <c>CompressionZoneFillBrush</c>.
    /// </summary>
    /// <remarks>
    /// The fibre side is found by comparing the zone's bounds against the section's bounds:
    /// the edge where the zone sits flush with the section is where the gradient starts.
    /// </remarks>
    public static void GradeFromFibre(Shape zone, Geometry? data, Geometry? section)
    {
        // On any missing input or brush, the zone keeps whatever Fill it already had.
        if (data is null || data.Bounds.IsEmpty || section is null || section.Bounds.IsEmpty ||
            zone.TryFindResource("CompressionZoneFillBrush") is not SolidColorBrush fibre)
        {
            return;
        }

        var zoneBounds = data.Bounds;
        var sectionBounds = section.Bounds;
        // Gaps between each zone edge and the matching section edge; the smaller gap of a pair
        // marks the fibre side on that axis.
        var dTop = zoneBounds.Top - sectionBounds.Top;
        var dBottom = sectionBounds.Bottom - zoneBounds.Bottom;
        var dLeft = zoneBounds.Left - sectionBounds.Left;
        var dRight = sectionBounds.Right - zoneBounds.Right;
        (System.Windows.Point Start, System.Windows.Point End) span;
        // A tie goes to the vertical branch. Example: a 0–100 tall section with the zone at 0–30
        // flush on both sides gives dTop 0, dBottom 70, dLeft = dRight = 0. So 70 < 0 is false,
        // the gradient is vertical, and it runs top to bottom.
        if (Math.Abs(dBottom - dTop) < Math.Abs(dRight - dLeft)) // The horizontal offset dominates: follow the horizontal span.
        {
            // The zone sits against the right edge, so the gradient runs right to left.
            if (dLeft > dRight)
                span = (new System.Windows.Point(1, 0.5), new System.Windows.Point(0, 0.5));
            else
                span = (new System.Windows.Point(0, 0.5), new System.Windows.Point(1, 0.5));
        }
        // Otherwise follow the vertical span.
        else if (dTop > dBottom)
            // The zone sits against the bottom edge, so the gradient runs bottom to top.
            span = (new System.Windows.Point(0.5, 1), new System.Windows.Point(0.5, 0));
        else
            span = (new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));

        // Start and end points are relative to the zone's own bounding box, so 0..1 spans the
        // zone. With alpha 100, the fibre end becomes min(300, 255) = 255 and the far end becomes
        // 10.
        var brush = new LinearGradientBrush(
            Scaled(fibre.Color, FibreAlphaGain), Scaled(fibre.Color, AxisAlphaGain),
            span.Start,
            span.End);
        // Freezing makes the brush immutable, so it can be assigned without later change
        // notifications.
        brush.Freeze();
        zone.Fill = brush;
    }

    /// <summary>Colour with its alpha multiplied by <paramref name="gain"/> (clamped).</summary>
    private static Color Scaled(Color color, double gain) =>
        Color.FromArgb((byte)Math.Clamp(color.A * gain, 0, 255), color.R, color.G, color.B);

    /// <summary>
    /// Splits a shape's fill along the strain-diagram zero-strain line: the
    /// tension-strain side paints in <c>DiagramTensionForceBrush</c> and the compression side
    /// in <c>DiagramCompressionForceBrush</c>, softened to a translucent alpha so it
    /// matches the strain-diagram mesh rather than the solid force/moment arrows.
    /// </summary>
    public static void SplitAtZeroStrain(Shape profile, Geometry? zeroLine) =>
        SplitAtZero(profile, zeroLine, StrainSideAlpha, Shape.FillProperty);

    /// <summary>
    /// Splits a stress block — both the soft translucent fill and the hatching stroke,
    /// each at its own softening — along the strain-diagram zero-strain line in one call.
    /// </summary>
    public static void SplitStressBlockAtZero(Shape block, Shape hatch, Geometry? zeroLine)
    {
        // The block fill and the hatch stroke get different alphas, so the hatching stays visible
        // over the fill.
        SplitAtZero(block, zeroLine, StrainSideAlpha, Shape.FillProperty);
        SplitAtZero(hatch, zeroLine, StressHatchAlpha, Shape.StrokeProperty);
    }

    /// <summary>
    /// Paints the compression-side and tension-side shapes with translucent versions of the
    /// compression and tension force colours.
    /// </summary>
    public static void PaintStrainSides(Shape compressionSide, Shape tensionSide)
    {
        compressionSide.Fill = StrainSideBrush(compressionSide, "DiagramCompressionForceBrush");
        tensionSide.Fill = StrainSideBrush(tensionSide, "DiagramTensionForceBrush");
    }

    /// <summary>
    /// Frozen translucent side brush from a force-colour resource — <see langword="null"/>
    /// when the resource is unavailable.
    /// </summary>
    private static Brush? StrainSideBrush(FrameworkElement element, string forceBrushKey)
    {
        if (element.TryFindResource(forceBrushKey) is not SolidColorBrush force)
        {
            return null;
        }

        var brush = new SolidColorBrush(WithAlpha(force.Color, StrainSideAlpha));
        brush.Freeze();
        return brush;
    }

    private static void SplitAtZero(Shape shape, Geometry? zeroLine, byte alpha, DependencyProperty property)
    {
        // On any missing input or brush, the shape's current value for the property is left as is.
        if (zeroLine is null || zeroLine.Bounds.IsEmpty ||
            shape.TryFindResource("DiagramTensionForceBrush") is not SolidColorBrush tension ||
            shape.TryFindResource("DiagramCompressionForceBrush") is not SolidColorBrush compression)
        {
            return;
        }

        // A one-unit span centred on the zero line gives a hard colour change at the line.
        var zero = zeroLine.Bounds.Left;
        var tensionColor = WithAlpha(tension.Color, alpha);
        var compressionColor = WithAlpha(compression.Color, alpha);

        // Absolute mapping places the split at the zero line's x in canvas units, not relative to
        // the shape. Example: a zero line at x = 40 spans 39.5 to 40.5 with the change at 40. The
        // default Pad spread paints tension everywhere left of the span and compression everywhere
        // right of it.
        var split = new LinearGradientBrush
        {
            MappingMode = BrushMappingMode.Absolute,
            StartPoint = new System.Windows.Point(zero - 0.5, 0),
            EndPoint = new System.Windows.Point(zero + 0.5, 0),
            GradientStops =
            {
                new GradientStop(tensionColor, 0),
                new GradientStop(tensionColor, 0.5),
                new GradientStop(compressionColor, 0.5),
                new GradientStop(compressionColor, 1),
            },
        };
        split.Freeze();
        shape.SetValue(property, split);
    }

    /// <summary>Colour with opacity <paramref name="alpha"/> (RGB unchanged).</summary>
    private static Color WithAlpha(Color color, byte alpha) =>
        Color.FromArgb(alpha, color.R, color.G, color.B);
}
