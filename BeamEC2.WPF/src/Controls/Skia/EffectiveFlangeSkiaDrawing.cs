/*
 * Draws a beam line with its supports, a chain of span-length dimensions below it labelled l1, l2
 * and so on, and, when a flange region is given, a shaded strip with an upward l0 dimension. The
 * constructor gathers the spans' end supports into a supports drawing that shares this drawing's
 * manager. DrawImpl then draws the line, the supports, the dimensions and the labels in that
 * order. Each label registers its box with the drawing manager so that later annotations are
 * placed around it.
 */
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Eurocode;
using BeamEC2.Utilities.Extensions;
using SkiaSharp;
using UnitsNet.Units;

namespace BeamEC2.WPF.Controls.Skia;

public class EffectiveFlangeSkiaDrawing : SkiaDrawingBase
{
    private readonly IReadOnlyList<Span> _spans;
    /// <summary>
    /// Null when no effective-flange region is shown; DrawImpl then stops after the span labels.
    /// </summary>
    private readonly FlangeSpanRegion? _region;
    private readonly LengthUnit _unit;

    private readonly SupportsSkiaDrawing _supports;

    public EffectiveFlangeSkiaDrawing(IReadOnlyList<Span> spans, FlangeSpanRegion? region, LengthUnit unit) : base(null)
    {
        _spans = spans;
        _region = region;
        _unit = unit;
        // Distinct drops repeated supports that compare equal, such as one support that ends a
        // span and starts the next.
        _supports = new (spans.Select(s => s.LeftSupport).Concat(spans.Select(s => s.RightSupport)).Distinct().ToList(), DrawingManager, 0);
    }

    internal override void DrawImpl(SKCanvas canvas, float scale)
    {
        if (_spans.Count == 0)
            return;
        var total = new SKPath();
        // The path has no MoveTo, so it starts at the origin and the line runs from 0 to the last
        // span's right end X1.
        total.LineTo(scale * (float)_spans[^1].X1.Millimeters, 0);
        var bounds = total.TightBounds;
        // A horizontal line's tight bounds have zero height, so inflating by the stroke width
        // makes the registered bounds cover the drawn thickness.
        bounds.Inflate(0, Paints.SpanStrokePaint.StrokeWidth);
        DrawingManager.DrawObject(canvas, total, Paints.SpanStrokePaint, bounds);
        _supports.Draw(canvas, scale);

        // Length dimension lines below the span.
        var lengthsLine = BeamSkiaDrawing.GetHorizontalMultiDimLine(_spans.Select(s => (scale * (float)s.X0.Millimeters, scale * (float)s.X1.Millimeters)));
        DrawingManager.DrawAnnotation(canvas, DrawingDirection.Down, lengthsLine, Paints.AnnotationPaint);
        // Labels are numbered from 1 and centred on each span's midpoint, 7 units above the middle
        // of the dimension line.
        foreach (var (span, i) in _spans.Select((s, i) => (s, i)))
            DrawSymbolLabel(canvas, SKColors.Black, (i + 1).ToString(), $" = {Len(span.Length)}", scale * 0.5f * (float)(span.X0 + span.X1).Millimeters, lengthsLine.TightBounds.MidY - 7);

        // Effective-flange portion: a strip along the beam line, its l0 dimension line
        // mirrored onto the upward side.
        if (_region == null)
            return;
        var x0 = scale * (float)_region.X0.Millimeters;
        var x1 = scale * (float)_region.X1.Millimeters;
        // The strip is 12 units tall and centred on the beam line.
        canvas?.DrawRect(new SKRect(x0, -6, x1, 6), Paints.EffectiveFlangeRegionPaint);
        var l0Line = BeamSkiaDrawing.GetHorizontalMultiDimLine([(x0, x1)]);
        // Scaling y by -1 mirrors the dimension line upward; the offset then moves its top edge to
        // y = 0, so a Top of -20 shifts the path by 20.
        l0Line.Transform(SKMatrix.CreateScale(1, -1));
        l0Line.Offset(0, -l0Line.TightBounds.Top);
        DrawingManager.DrawAnnotation(canvas, DrawingDirection.Up, l0Line, Paints.AnnotationPaint);
        DrawSymbolLabel(canvas, SKColors.DarkRed, "0", $" = {Len(_region.L0)}", .5f * (x0 + x1), l0Line.TightBounds.Top - 8);
    }

    /// <summary>
    /// Converts to the display unit chosen at construction and formats the result as text.
    /// </summary>
    private string Len(UnitsNet.Length l) => l.ToUnit(_unit).ToUnitValue().ToText();

    /// <summary>Draws span/l0 label "<i>l</i>ₙ = value" centered at (<paramref name="x"/>, <paramref name="y"/>),
    /// on a solid white ground that also reserves the annotation bounds — so dimension lines always clear
    /// it.</summary>
    private void DrawSymbolLabel(SKCanvas? canvas, SKColor color, string index, string rest, float x, float y)
    {
        // The paints are static and shared, so their colour is set on every call before measuring
        // and drawing.
        IndexPaint.Color = TextPaint.Color = color;
        SymbolPaint.Color = color;
        var symbolWidth = SymbolPaint.MeasureText("l");
        var indexWidth = IndexPaint.MeasureText(index);
        var total = symbolWidth + indexWidth + TextPaint.MeasureText(rest);
        var x0 = x - .5f * total;
        // For example, x = 100 with a total width of 60 gives x0 = 70 and bounds from 67 to 133,
        // 18 units tall around y.
        var bounds = new SKRect(x0 - 3, y - 9, x0 + total + 3, y + 9);
        canvas?.DrawRect(bounds, Paints.LabelPaint);
        canvas?.DrawText("l", new SKPoint(x0, y + 4), SymbolPaint);
        // The index baseline sits 3 units below the main text's baseline, which makes it a
        // subscript.
        canvas?.DrawText(index, new SKPoint(x0 + symbolWidth, y + 7), IndexPaint);
        canvas?.DrawText(rest, new SKPoint(x0 + symbolWidth + indexWidth, y + 4), TextPaint);
        // The bounds are registered even when canvas is null, so a pass without a canvas still
        // reserves space for the label.
        DrawingManager.AddAnnotation(bounds);
    }

    // Italic "l" plus a small subscript index.
    private static readonly SKPaint SymbolPaint = new() { IsAntialias = true, TextSize = 12, Typeface = SKTypeface.FromFamilyName(SKTypeface.Default.FamilyName, SKFontStyle.Italic) };
    private static readonly SKPaint IndexPaint = new() { IsAntialias = true, TextSize = 8.5f };
    private static readonly SKPaint TextPaint = new() { IsAntialias = true, TextSize = 12 };
}
