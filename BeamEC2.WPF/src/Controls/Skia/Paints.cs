/*
 * Defines shared SkiaSharp paints for the beam drawings: fills and outlines for cross-sections and
 * spans, a hatched fill and dashed outline for shaved flanges, a translucent region fill, centred
 * text paints, and reinforcement strokes in several widths and opacities. Each field is a single
 * static instance created once and shared by every drawing that uses it. Changing a property on
 * one of these paints therefore changes it everywhere. The fields not marked readonly can also be
 * replaced outright.
 */
using SkiaSharp;

namespace BeamEC2.WPF.Controls.Skia;

public static class Paints
{
    /// <summary>
    /// Default line width in pixels, used by the cross-section, annotation and span-rectangle
    /// outlines, so changing it thickens or thins all three together.
    /// </summary>
    public const float StrokeWidth = 2f;

    /// <summary>
    /// Light grey fill, drawn under CrossSectionStrokePaint, which gives the black outline.
    /// </summary>
    public static readonly SKPaint CrossSectionFillPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Fill,
        Color = new SKColor(242, 242, 242)
    };

    public static readonly SKPaint CrossSectionStrokePaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Black,
        StrokeWidth = StrokeWidth
    };

    public static readonly SKPaint ShavedFlangeFillPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Fill,
        Color = SKColors.White
    };

    public static readonly SKPaint ShavedFlangeHatchPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Gray.WithAlpha(120),
        StrokeWidth = 1,
        PathEffect = SKPathEffect.Create2DLine(
            1f,
            SKMatrix.Concat(
                SKMatrix.CreateRotationDegrees(45),
                SKMatrix.CreateScale(6, 6)
            )
        )
    };

    /// <summary>
    /// Dash pattern of 4 units drawn and 3 skipped, starting at phase 0, so the outline reads as a
    /// thin dashed edge.
    /// </summary>
    public static readonly SKPaint ShavedFlangeBoundaryPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Black,
        StrokeWidth = 1,
        PathEffect = SKPathEffect.CreateDash(new[] { 4f, 3f }, 0)
    };

    /// <summary>
    /// Alpha 90 of 255 (about 35%) keeps the section drawn underneath visible through the dark red
    /// area.
    /// </summary>
    public static readonly SKPaint EffectiveFlangeRegionPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Fill,
        Color = SKColors.DarkRed.WithAlpha(90)
    };

    /// <summary>
    /// Centre alignment makes the x passed to DrawText the middle of the text rather than its left
    /// edge. The other text paints below use the same 12-unit size and alignment.
    /// </summary>
    public static SKPaint DarkRedTextPaint = new()
    {
        IsAntialias = true,
        Color = SKColors.DarkRed,
        TextSize = 12,
        TextAlign = SKTextAlign.Center
    };

    /// <summary>
    /// The square cap extends each line end by half the stroke width (1 px at width 2), so short
    /// annotation lines meet cleanly at corners.
    /// </summary>
    public static SKPaint AnnotationPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        StrokeCap = SKStrokeCap.Square,
        Color = SKColors.DarkRed,
        StrokeWidth = StrokeWidth
    };

    public static SKPaint BlackTextPaint = new()
    {
        IsAntialias = true,
        Color = SKColors.Black,
        TextSize = 12,
        TextAlign = SKTextAlign.Center
    };

    public static SKPaint WhiteTextPaint = new()
    {
        IsAntialias = true,
        Color = SKColors.White,
        TextSize = 12,
        TextAlign = SKTextAlign.Center
    };

    public static SKPaint LoadTextPaint = new()
    {
        IsAntialias = true,
        Color = SKColors.Black,
        TextSize = 12,
        TextAlign = SKTextAlign.Center
    };

    /// <summary>
    /// Nearly opaque white fill, alpha 0xE5 (229 of 255), which lets a faint trace of what lies
    /// behind show through.
    /// </summary>
    public static SKPaint LabelPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Fill,
        Color = SKColors.White.WithAlpha(0xE5)
    };

    public static SKPaint SpanRectFillPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Fill,
        Color = new SKColor(242, 242, 242)
    };

    public static SKPaint SpanRectStrokePaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Black,
        StrokeWidth = StrokeWidth
    };

    /// <summary>
    /// Twice the default width, so the span line stands out against the rectangle outlines.
    /// </summary>
    public static SKPaint SpanStrokePaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Black,
        StrokeWidth = 4
    };

    public static SKPaint ReinforcementPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Black,
        StrokeWidth = 2
    };

    /// <summary>
    /// Alpha 38 of 255 (about 15%) leaves these bars faint but still visible, at the same width as
    /// ReinforcementPaint.
    /// </summary>
    public static SKPaint HiddenReinforcementPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Black.WithAlpha(38),
        StrokeWidth = 2
    };

    /// <summary>
    /// Same colour as ReinforcementPaint but twice as wide; the shear pair below follows the same
    /// pattern, at 1.5 and 2.5.
    /// </summary>
    public static SKPaint HoveredReinforcementPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Black,
        StrokeWidth = 4
    };

    public static SKPaint ShearReinforcementPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Black,
        StrokeWidth = 1.5f
    };

    public static SKPaint HoveredShearReinforcementPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Black,
        StrokeWidth = 2.5f
    };

    public static SKPaint ReinfBarStrokePaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Black,
        StrokeWidth = 1
    };

    public static SKPaint ReinfBarFillPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Fill,
        Color = SKColors.DarkBlue
    };

    public static SKPaint WhiteFillPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Fill,
        Color = SKColors.White
    };
}
