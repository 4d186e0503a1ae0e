/*
 * Draws a beam elevation onto a SkiaSharp canvas: the beam outline with per-span section heights
 * and support stubs, then supports, loads, reactions, span and total length dimension lines, shear
 * and longitudinal reinforcement, and an inspection marker. The constructor finds the tallest
 * section height and, for the bottom-flat layout, a vertical shift per support, then builds the
 * helper drawings for supports, loads and reactions. DrawImpl stores the canvas and scale in
 * fields that every private draw method reads, so those methods depend on DrawImpl running first.
 * Hovered items get WPF editors placed on a separate annotation canvas, and each drawn item
 * records its bounds in DrawingManager.HoverableElements under its id.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BeamEC2.WPF.Extensions;
using BeamEC2.WPF.Resources.Converters.Units;
using UnitsNet.Units;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Result;
using BeamEC2.Model;
using BeamEC2.WPF.Controls.Skia;
using BeamEC2.WPF.ViewModels;
using BeamEC2.WPF.ViewModels.Reinforcement;
using BeamEC2.WPF.ViewModels.Visualization;
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using Svg.Skia;
using UnitsNet;
using static System.FormattableString;
using ShearReinforcementGroupViewModel = BeamEC2.WPF.ViewModels.Reinforcement.ShearReinforcementGroupViewModel;

namespace BeamEC2.WPF.Controls;

public class BeamSkiaDrawing : SkiaDrawingBase
{
    private readonly SupportsSkiaDrawing _supportsDrawing;
    private readonly LoadsSkiaDrawing? _loadsDrawing;
    private readonly ReactionsSkiaDrawing? _reactionsDrawing;
    private readonly BeamViewModel _beamViewModel;
    /// <summary>
    /// Id matched against span and reinforcement group ids to pick the hovered item; Guid.Empty
    /// means nothing is hovered, which selects the normal rather than the hidden reinforcement
    /// paints.
    /// </summary>
    private readonly Guid _hoveredObject;
    /// <summary>
    /// WPF overlay that receives the editable text boxes; it is cleared on every draw, and the
    /// hover branches use it with the null-forgiving operator, so it has to be supplied whenever a
    /// hovered id can match.
    /// </summary>
    private readonly Canvas? _annotationCanvas;
    /// <summary>
    /// Chooses which edge the span outlines line up on and whether shear bars and support shifts
    /// follow the section height differences.
    /// </summary>
    private readonly BaselineEdge _baselineEdge;
    /// <summary>
    /// Set on each DrawImpl call; it stays null before the first draw, which is why most drawing
    /// calls use the null-conditional operator.
    /// </summary>
    public SKCanvas? _canvas;
    /// <summary>
    /// Pixels per millimetre, set in DrawImpl; every model length in millimetres is multiplied by
    /// it before drawing.
    /// </summary>
    private float _scale;

    public BeamSkiaDrawing(BeamViewModel beamViewModel, IReadOnlyCollection<LoadCaseViewModel>? loadCases,
        bool drawCrossSectionHeight, bool showLongitudinalReinforcement, bool showShearReinforcement,
        bool drawBeamDimensions, bool drawTotalLength, bool drawSupportReactions, Guid hoveredObject,
        Action redrawAction, Canvas? annotationCanvas = null, BaselineEdge baselineEdge = default) : base(
        redrawAction)
    {
        Beam = beamViewModel.ModelService.BeamModel;
        _beamViewModel = beamViewModel;
        DrawCrossSectionHeight = drawCrossSectionHeight;
        ShowLongitudinalReinforcement = showLongitudinalReinforcement;
        ShowShearReinforcement = showShearReinforcement;
        DrawSpanLengths = drawBeamDimensions;
        DrawTotalLength = drawTotalLength;
        _hoveredObject = hoveredObject;
        _annotationCanvas = annotationCanvas;
        _baselineEdge = baselineEdge;

        // Tallest span section height in millimetres when heights are drawn, the beam's own
        // section height when there are no spans, and zero when heights are off; the support, load
        // and reaction drawings all size against it.
        var boundingH = DrawCrossSectionHeight && Beam.Spans.Count > 0
            ? (float)Beam.Spans.Max(s => Beam.GetSectionForSpan(s).Height.Millimeters)
            : DrawCrossSectionHeight
                ? (float)Beam.CrossSection.Height.Millimeters
                : 0f;
        // In the bottom-flat layout each support is shifted down by the gap between the tallest
        // section and the span it sits under.
        Dictionary<Support, float>? baselineShift = null;
        if (baselineEdge == BaselineEdge.BottomFlat && Beam.Spans.Count > 0)
        {
            baselineShift = new Dictionary<Support, float>();
            foreach (var support in Beam.Supports)
            {
                var left = Beam.Spans.FirstOrDefault(s => s.RightSupport == support);
                var right = Beam.Spans.FirstOrDefault(s => s.LeftSupport == support);
                var hLeft = left != null ? (float)Beam.GetSectionForSpan(left).Height.Millimeters : boundingH;
                var hRight = right != null ? (float)Beam.GetSectionForSpan(right).Height.Millimeters : boundingH;
                // Inner supports take the taller neighbouring span, end supports the shorter; a
                // missing neighbour counts as boundingH, so Math.Min picks the one real span.
                // Example: boundingH 600 with spans of 600 and 400 mm gives 0 at the shared inner
                // support and 200 at the outer end of the 400 mm span.
                var isMid = support != Beam.Supports.First() && support != Beam.Supports.Last();
                baselineShift[support] = isMid ? boundingH - Math.Max(hLeft, hRight) : boundingH - Math.Min(hLeft, hRight);
            }
        }

        // Each support's height is the tallest section among the spans that touch it; a support
        // touching no span falls back to boundingH through DefaultIfEmpty.
        Dictionary<Support, float>? supportHeights = null;
        if (DrawCrossSectionHeight && Beam.Spans.Count > 0)
        {
            supportHeights = Beam.Supports.ToDictionary(support => support,
                support => Beam.Spans
                    .Where(s => s.LeftSupport == support || s.RightSupport == support)
                    .Select(s => (float)Beam.GetSectionForSpan(s).Height.Millimeters)
                    .DefaultIfEmpty(boundingH)
                    .Max());
        }

        _supportsDrawing = new SupportsSkiaDrawing(Beam.Supports, DrawingManager, boundingH, false, baselineShift,
            supportHeights);
        // No loads drawing is built when there are no load cases, and that also rules out the
        // reactions drawing below.
        _loadsDrawing = loadCases == null || !loadCases.Any()
            ? null
            : new LoadsSkiaDrawing(beamViewModel, DrawingManager, _annotationCanvas, loadCases, boundingH,
                hoveredObject);
        // Reactions are drawn only when asked for and when loads exist; missing reaction results
        // become an empty list.
        _reactionsDrawing = drawSupportReactions && _loadsDrawing != null
            ? ReactionsDrawing(Beam.Supports, beamViewModel.ReactionResults ?? [], _supportsDrawing, DrawingManager, boundingH,
                beamViewModel.SettingsService.ForceUnit, beamViewModel.SettingsService.MomentUnit)
            : null;
    }

    /// <summary>
    /// Builds the reactions drawing anchored at the vertical middle of the outer faces of the first
    /// and last support; returns null when there are no supports, because both anchors need them.
    /// </summary>
    internal static ReactionsSkiaDrawing? ReactionsDrawing(IReadOnlyCollection<Support> supports,
        IReadOnlyList<ReactionResult> reactions, SupportsSkiaDrawing supportsDrawing, SkiaDrawingManager drawingManager,
        float beamHeight, ForceUnit forceUnit, TorqueUnit momentUnit)
    {
        if (supports.Count == 0) return null;

        var firstSupport = supports.First();
        var lastSupport = supports.Last();
        return new ReactionsSkiaDrawing(reactions, drawingManager, beamHeight, forceUnit, momentUnit,
            supportsDrawing.OuterFaceMidY(firstSupport), supportsDrawing.OuterFaceMidY(lastSupport));
    }

    public BeamModel Beam { get; }
    public bool DrawCrossSectionHeight { get; }
    public bool ShowLongitudinalReinforcement { get; }
    public bool ShowShearReinforcement { get; }
    public bool DrawSpanLengths { get; }
    public bool DrawTotalLength { get; }

    /// <summary>
    /// Order matters: the beam body is drawn first so supports, loads and reinforcement paint over
    /// it, and the inspection marker comes last so its overlay darkens everything before it.
    /// Clearing the annotation canvas first stops editors from the previous frame from piling up.
    /// </summary>
    internal override void DrawImpl(SKCanvas canvas, float scale)
    {
        _canvas = canvas;
        _scale = scale;
        _annotationCanvas?.Children.Clear();
        DrawBeam();
        _supportsDrawing.Draw(canvas, scale);
        _loadsDrawing?.Draw(canvas, scale);
        _reactionsDrawing?.DrawImpl(canvas, scale);
        if (DrawSpanLengths) DrawSpanLengthsImpl();
        if (DrawTotalLength) DrawTotalLengthImpl();
        DrawReinforcementIfRequested();
        DrawInspectionIndicator();
    }

    /// <summary>
    /// Draws the beam body either as a filled outline with real section heights or as a single
    /// line, registering extents and annotation bounds with the drawing manager.
    /// </summary>
    private void DrawBeam()
    {
        if (DrawCrossSectionHeight)
        {
            // With no spans, one rectangle from x 0 to the beam length stands in, rising from y 0
            // by the beam section height (negative y is up); its stroke-inflated copy is the
            // annotation bound.
            if (Beam.Spans.Count == 0)
            {
                var emptyRect = new SKRect(0, -_scale * (float)Beam.CrossSection.Height.Millimeters,
                    _scale * (float)Beam.Length.Millimeters, 0);
                _canvas?.DrawRect(emptyRect, Paints.SpanRectFillPaint);
                _canvas?.DrawRect(emptyRect, Paints.SpanRectStrokePaint);

                DrawingManager.AddDrawingObject(emptyRect);
                emptyRect.Inflate(Paints.SpanRectStrokePaint.StrokeWidth, Paints.SpanRectStrokePaint.StrokeWidth);
                DrawingManager.AddAnnotation(emptyRect);
                return;
            }

            // Each span gets its pixel x range and top and bottom y. In the TopFlat branch every
            // bottom sits at y 0 and the tops vary; otherwise every top sits at the tallest height
            // and the bottoms rise. Example: maxHeight 600, h 400, scale 1 gives top -600 and
            // bottom -200.
            var maxHeight = (float)Beam.Spans.Max(s => Beam.GetSectionForSpan(s).Height.Millimeters);
            var spanData = Beam.Spans.Select(span =>
            {
                var h = (float)Beam.GetSectionForSpan(span).Height.Millimeters;
                var x0Px = _scale * (float)span.X0.Millimeters;
                var x1Px = _scale * (float)span.X1.Millimeters;
                float yTop, yBottom;
                if (_baselineEdge == BaselineEdge.TopFlat)
                {
                    yBottom = 0f;
                    yTop = -_scale * h;
                }
                else
                {
                    yTop = -_scale * maxHeight;
                    yBottom = -_scale * (maxHeight - h);
                }

                return (X0px: x0Px, X1px: x1Px, YTopPx: yTop, YBottomPx: yBottom, h);
            }).ToList();

            var spans = Beam.Spans.ToList();
            // Depth of the stub drawn under each support that has a width: 120 mm, converted to
            // pixels.
            var rectHeight = _scale * 120f;

            var firstSupport = spans[0].LeftSupport;
            var lastSupport = spans[^1].RightSupport;

            // The outline runs past the first and last span by the support outer face offset, so
            // the end supports sit inside the body.
            var xStart = spanData[0].X0px + SupportsSkiaDrawing.OuterFaceOffset(firstSupport, _scale);
            var xEnd = spanData[^1].X1px + SupportsSkiaDrawing.OuterFaceOffset(lastSupport, _scale);

            // One closed path traces the whole outline so that the fill and the stroke follow only
            // the outer contour, with no lines between spans.
            var path = new SKPath();
            if (_baselineEdge == BaselineEdge.TopFlat)
            {
                path.MoveTo(xStart, spanData[0].YTopPx);
                // Walks the top edge left to right, adding a vertical step at a span boundary only
                // when the two heights differ by more than 0.1 mm; the last span runs out to xEnd.
                for (var i = 0; i < spanData.Count; i++)
                {
                    path.LineTo(i == spanData.Count - 1 ? xEnd : spanData[i].X1px, spanData[i].YTopPx);
                    if (i + 1 < spanData.Count && !Precision.AlmostEqual(spanData[i].h, spanData[i + 1].h, 0.1f))
                        path.LineTo(spanData[i].X1px, spanData[i + 1].YTopPx);
                }

                path.LineTo(xEnd, 0f);
                // When the last support has a width, a stub is cut down to rectHeight below y 0
                // and back up at the support's inner face.
                if (SupportsSkiaDrawing.DrawsWidth(lastSupport)) path.LineTo(xEnd, rectHeight);

                if (SupportsSkiaDrawing.DrawsWidth(lastSupport))
                {
                    path.LineTo(spanData[^1].X1px - HalfWidth(lastSupport), rectHeight);
                    path.LineTo(spanData[^1].X1px - HalfWidth(lastSupport), 0f);
                }

                // Walks the bottom edge right to left; each left support with a width adds a stub
                // around its centre, and supports without width just return to y 0.
                for (var i = spanData.Count - 1; i >= 0; i--)
                {
                    var leftSupport = spans[i].LeftSupport;
                    var x0px = spanData[i].X0px;
                    if (!SupportsSkiaDrawing.DrawsWidth(leftSupport))
                    {
                        path.LineTo(x0px, 0f);
                        continue;
                    }

                    var sup = HalfWidth(leftSupport);
                    path.LineTo(x0px + sup, 0f);
                    path.LineTo(x0px + sup, rectHeight);
                    path.LineTo(x0px - sup, rectHeight);
                    // For the first span the stub's outer side is not drawn; Close joins it back
                    // to the starting point.
                    if (i > 0) path.LineTo(x0px - sup, 0f);
                }

                path.Close();
            }
            else
            {
                // In this layout all tops are equal, so the top edge is a single line and all
                // height steps occur on the bottom edge.
                path.MoveTo(xStart, spanData[0].YTopPx);
                path.LineTo(xEnd, spanData[^1].YTopPx);
                path.LineTo(xEnd, spanData[^1].YBottomPx);
                if (SupportsSkiaDrawing.DrawsWidth(lastSupport))
                {
                    path.LineTo(xEnd, spanData[^1].YBottomPx + rectHeight);
                    path.LineTo(spanData[^1].X1px - HalfWidth(lastSupport), spanData[^1].YBottomPx + rectHeight);
                    path.LineTo(spanData[^1].X1px - HalfWidth(lastSupport), spanData[^1].YBottomPx);
                }

                for (var i = spanData.Count - 1; i >= 0; i--)
                {
                    var leftSupport = spans[i].LeftSupport;
                    var x0px = spanData[i].X0px;
                    if (!SupportsSkiaDrawing.DrawsWidth(leftSupport))
                    {
                        path.LineTo(x0px, spanData[i].YBottomPx);
                        // Without a support stub, a height change is a vertical step at the span
                        // start from this span's bottom to the previous one's.
                        if (i > 0 && !Precision.AlmostEqual(spanData[i].h, spanData[i - 1].h, 0.1f))
                            path.LineTo(x0px, spanData[i - 1].YBottomPx);
                        continue;
                    }

                    var hw = HalfWidth(leftSupport);
                    // Larger y is lower on screen, so the stub reaches rectHeight below the lower
                    // of the two adjacent span bottoms and clears both.
                    var elaBottom = (i > 0 ? Math.Max(spanData[i].YBottomPx, spanData[i - 1].YBottomPx) : spanData[i].YBottomPx) + rectHeight;
                    path.LineTo(x0px + hw, spanData[i].YBottomPx);
                    path.LineTo(x0px + hw, elaBottom);
                    path.LineTo(x0px - hw, elaBottom);
                    if (i > 0) path.LineTo(x0px - hw, spanData[i - 1].YBottomPx);
                }

                path.Close();
            }

            // Fill is drawn now, but the stroke waits until the bounds are registered and is
            // painted last so the outline sits above the fill.
            _canvas?.DrawPath(path, Paints.SpanRectFillPaint);

            // Each span rectangle counts toward the drawing extents, and its copy grown by the
            // stroke width is its annotation bound.
            for (var i = 0; i < spans.Count; i++)
            {
                var x0px = spanData[i].X0px;
                var x1px = spanData[i].X1px;
                var yTopPx = spanData[i].YTopPx;
                var yBottomPx = spanData[i].YBottomPx;
                var rect = new SKRect(x0px, yTopPx, x1px, yBottomPx);
                DrawingManager.AddDrawingObject(rect);
                rect.Inflate(Paints.SpanRectStrokePaint.StrokeWidth, Paints.SpanRectStrokePaint.StrokeWidth);
                DrawingManager.AddAnnotation(rect);
            }

            // The overhang pieces between xStart and the first span and between the last span and
            // xEnd are registered too, so the extents include them.
            DrawingManager.AddDrawingObject(new SKRect(xStart, spanData[0].YTopPx, spanData[0].X0px, spanData[0].YBottomPx));
            DrawingManager.AddDrawingObject(new SKRect(
                spanData[^1].X1px, spanData[^1].YTopPx,
                xEnd, spanData[^1].YBottomPx));

            var spansWithYCoords = spans.Select((s, i) => (span: s, yBottom: spanData[i].YBottomPx)).ToList();

            // Each support with a width gets an annotation bound over its stub, from the highest
            // adjacent span bottom to rectHeight below the lowest; a support touching no span is
            // skipped.
            foreach (var support in Beam.Supports.Where(SupportsSkiaDrawing.DrawsWidth))
            {
                var yBottomCoords = spansWithYCoords
                    .Where(x => x.span.LeftSupport == support || x.span.RightSupport == support)
                    .Select(x => x.yBottom).ToList();
                if (!yBottomCoords.Any()) continue;
                var spV = new SKRect(
                    _scale * (float)support.X.Millimeters - HalfWidth(support),
                    yBottomCoords.Min(),
                    _scale * (float)support.X.Millimeters + HalfWidth(support),
                    yBottomCoords.Max() + rectHeight);
                spV.Inflate(Paints.SpanRectStrokePaint.StrokeWidth, Paints.SpanRectStrokePaint.StrokeWidth);
                DrawingManager.AddAnnotation(spV);
            }

            _canvas?.DrawPath(path, Paints.SpanRectStrokePaint);

            // Half the support width in pixels, shared by the path and the bound code above.
            float HalfWidth(Support support) => _scale * (float)(0.5 * support.Width.Millimeters);
        }
        else
        {
            // Without section heights the beam is a single stroke along y 0 from the first
            // support's outer face to the beam length plus the last support's offset; the bounds
            // are grown vertically by the stroke width so the line has height.
            var path = new SKPath();
            path.MoveTo(Beam.Supports.Any() ? SupportsSkiaDrawing.OuterFaceOffset(Beam.Supports.First(), _scale) : 0f, 0);
            path.LineTo(_scale * (float)Beam.Length.Millimeters +
                        (Beam.Supports.Any() ? SupportsSkiaDrawing.OuterFaceOffset(Beam.Supports.Last(), _scale) : 0f), 0);

            var spanRectBounds = path.TightBounds;
            spanRectBounds.Inflate(0, Paints.SpanStrokePaint.StrokeWidth);
            DrawingManager.DrawObject(_canvas, path, Paints.SpanStrokePaint, spanRectBounds);
        }
    }

    /// <summary>
    /// Places one multi-segment dimension line under the spans and centres each span's length label
    /// 7 pixels above the line's middle.
    /// </summary>
    private void DrawSpanLengthsImpl()
    {
        var lineValues = _beamViewModel.SpansViewModel.Spans.Select(spanVM =>
        {
            var x0px = _scale * (float)spanVM.Span.X0.Millimeters;
            var x1px = _scale * (float)spanVM.Span.X1.Millimeters;
            return (x0px, x1px);
        });
        var horizontalMultiDimLine = GetHorizontalMultiDimLine(lineValues);

        DrawingManager.DrawAnnotation(_canvas, DrawingDirection.Down,
            horizontalMultiDimLine, Paints.AnnotationPaint);

        // Without a canvas the labels and their hover bounds are skipped, after the dimension line
        // has been handed to the drawing manager.
        if (_canvas == null) return;

        // Draw Span Lengths
        foreach (var spanViewModel in _beamViewModel.SpansViewModel.Spans)
        {
            DrawSpanLengthText(spanViewModel, horizontalMultiDimLine.TightBounds.MidY - 7f);
        }
    }

    private void DrawTotalLengthImpl()
    {
        // A single span already shows its own length, so the total is drawn only for two or more
        // spans, measured from x 0 to the last span's end.
        if (_beamViewModel.SpansViewModel.Spans.Count < 2) return;

        var lineValues = new List<(float, float)>
        {
            (0f, _scale * (float)_beamViewModel.SpansViewModel.Spans.Last().Span.X1.Millimeters)
        };
        var horizontalMultiDimLine = GetHorizontalMultiDimLine(lineValues);

        DrawingManager.DrawAnnotation(_canvas, DrawingDirection.Down,
            horizontalMultiDimLine, Paints.AnnotationPaint);

        if (_canvas == null) return;

        var totalLengthText = _beamViewModel.SpansViewModel.Spans.Last().Span.X1.ToUnitValue().ToText();
        DrawLabel(totalLengthText, _scale * 0.5f * (float)_beamViewModel.SpansViewModel.Spans.Last().Span.X1.Millimeters,
            horizontalMultiDimLine.TightBounds.MidY - 7f);
    }

    /// <summary>
    /// Shows a span's length either as a plain label or, when the span is hovered, as an editor
    /// bound to SpanViewModel.Length, then records the hover bound for the span.
    /// </summary>
    private void DrawSpanLengthText(SpanViewModel spanViewModel, float y)
    {
        var isHovered = spanViewModel.Span.Id == _hoveredObject;
        // Default hover bound: a 26-pixel band spanning the span's width, centred on the label
        // row.
        var textBackGroundBounds = new SKRect(_scale * (float)spanViewModel.Span.X0.Millimeters, y - 13f,
            _scale * (float)spanViewModel.Span.X1.Millimeters, y + 13f);

        var spanLengthText = spanViewModel.Length.ToUnitValue().ToText();
        if (isHovered)
        {
            var textBox = GetTextBox(spanViewModel, nameof(SpanViewModel.Length), nameof(LengthToDoubleConverter),
                false, "{0:# ##0.# mm}", Brushes.White);
            _annotationCanvas!.Children.Add(textBox);
            textBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The canvas translation divided by its scale is added to drawing coordinates to place
            // the WPF element, and subtracted again when reading its position back. Example:
            // TransX 40, ScaleX 2 gives an offset of 20, so a left of 100 becomes Canvas.Left 120.
            var totalMatrix = _canvas?.TotalMatrix ?? SKMatrix.Empty;
            var xOffsetInPixels = totalMatrix.TransX / totalMatrix.ScaleX;
            var yOffsetInPixels = totalMatrix.TransY / totalMatrix.ScaleY;
            var left = textBackGroundBounds.MidX - 0.5 * textBox.DesiredSize.Width;
            Canvas.SetLeft(textBox, xOffsetInPixels + left);
            Canvas.SetTop(textBox, yOffsetInPixels + y - 0.5 * textBox.DesiredSize.Height);
            // The hover bound grows to the union of the band and the editor's box so the pointer
            // stays on the span while over the editor.
            textBackGroundBounds = new SKRect(
                new[] { textBackGroundBounds.Left, (float)Canvas.GetLeft(textBox) - xOffsetInPixels }.Min(),
                new[] { textBackGroundBounds.Top, (float)Canvas.GetTop(textBox) - yOffsetInPixels }.Min(),
                new[] { textBackGroundBounds.Right, (float)(Canvas.GetLeft(textBox) + textBox.DesiredSize.Width) - xOffsetInPixels }
                    .Max(),
                new[] { textBackGroundBounds.Bottom, (float)(Canvas.GetTop(textBox) + textBox.DesiredSize.Height) - yOffsetInPixels }
                    .Max());
        }
        else
        {
            DrawLabel(spanLengthText, _scale * 0.5f * (float)(spanViewModel.Span.X0 + spanViewModel.Span.X1).Millimeters,
                y);
        }

        // Indexer assignment replaces any earlier bound for the same id instead of throwing.
        DrawingManager.HoverableElements[spanViewModel.Span.Id] = textBackGroundBounds;
    }

    private void DrawReinforcementIfRequested()
    {
        // Shear is drawn first so the longitudinal bars and their labels paint over it.
        if (ShowShearReinforcement) DrawShearReinforcement();
        if (ShowLongitudinalReinforcement) DrawLongitudinalReinforcement();
    }

    /// <summary>
    /// Draws one dimension line over all shear groups and stretches without bars, length labels for
    /// those bare stretches, and for each group a row of stirrup glyphs with a diameter and spacing
    /// label.
    /// </summary>
    private void DrawShearReinforcement()
    {
        var shearReinforcementOption = Beam.ShearReinforcementOption;
        var bareStretches = shearReinforcementOption?.BareStretches(Beam.Length) ?? [];
        var reinforcementGroups = shearReinforcementOption?.ReinforcementGroups ??
                                  ImmutableSortedSet<ShearReinforcementGroup>.Empty;

        // Nothing is drawn when there are neither groups nor bare stretches.
        if (!reinforcementGroups.Any() && !bareStretches.Any()) return;

        var boundingH = Beam.Spans.Count > 0
            ? (float)Beam.Spans.Max(s => Beam.GetSectionForSpan(s).Height.Millimeters)
            : (float)Beam.CrossSection.Height.Millimeters;

        // Draw overall distance line
        var shearLines = reinforcementGroups
            .Select(group => (group.X0, group.X1))
            .Concat(bareStretches)
            .OrderBy(stretch => stretch.Item1)
            .Select(stretch => (_scale * (float)stretch.Item1.Millimeters, _scale * (float)stretch.Item2.Millimeters));
        var horizontalMultiDimLine = GetHorizontalMultiDimLine(shearLines);

        DrawingManager.DrawAnnotation(_canvas, DrawingDirection.Down,
            horizontalMultiDimLine, Paints.AnnotationPaint);

        foreach (var (x0, x1) in bareStretches)
        {
            DrawLabel((x1 - x0).ToUnitValue().ToText(), _scale * 0.5f * (float)(x0 + x1).Millimeters,
                horizontalMultiDimLine.Bounds.MidY, VerticalAlignment.Top);
        }

        foreach (var reinfVM in _beamViewModel.ShearReinforcementViewModel.ShearReinforcementGroups)
        {
            var rg = reinfVM.ShearReinforcementGroup;
            // View models without a group are skipped.
            if (rg == null) continue;
            var isHovered = rg.Id == _hoveredObject;
            var x0 = _scale * (float)rg.X0.Millimeters;
            // The section height comes from the span holding the group's start (start inclusive,
            // end exclusive); a start at or past the last span end falls back to the last span.
            var spanHeight = (float)Beam.GetSectionForSpan(Beam.Spans
                                         .FirstOrDefault(s => rg.X0 >= s.X0 && rg.X0 < s.X1)
                                     ?? Beam.Spans.Last())
                .Height.Millimeters;
            // With heights drawn, bars are 8 pixels shorter than the section in pixels; otherwise
            // they are a fixed 50 pixels.
            var yOffset = DrawCrossSectionHeight ? _scale * spanHeight - 8 : 50;
            using var reinfPath = GetShearReinfGroupPath(rg, yOffset);
            var pathHeight = reinfPath.TightBounds.Height;
            // With heights drawn, the bars are lifted so their bottoms sit 4 pixels above y 0,
            // raised further in the bottom-flat layout by the gap to the tallest section;
            // otherwise they are centred on y 0. Example: scale 0.5 and height 400 mm give bars
            // from about y -196 to -4.
            reinfPath.Offset(x0, DrawCrossSectionHeight ? -1 * pathHeight - 4 + (_baselineEdge == BaselineEdge.BottomFlat ? -_scale * (boundingH - spanHeight) : 0f) : -0.5f * pathHeight);
            DrawingManager.DrawObject(_canvas, reinfPath,
                isHovered ? Paints.HoveredShearReinforcementPaint : Paints.ShearReinforcementPaint);
            // Hover bound spans the group horizontally and covers 50 pixels above to 10 pixels
            // below the dimension line's middle.
            var hoverBounds = new SKRect(_scale * (float)rg.X0.Millimeters,
                horizontalMultiDimLine.TightBounds.MidY - 50, _scale * (float)rg.X1.Millimeters,
                horizontalMultiDimLine.TightBounds.MidY + 10);

            var textX = reinfPath.Bounds.MidX;
            var textY = horizontalMultiDimLine.Bounds.MidY;
            var spacingText = $"ϕ{rg.Diameter.Millimeters}s{rg.Spacing.Millimeters}";
            if (isHovered)
            {
                // The hovered label becomes editors for diameter and spacing on a transparent
                // background, with no tag text.
                var textBox = GetSlabReinforcementText(reinfVM, "", Brushes.Transparent);
                _annotationCanvas!.Children.Add(textBox);
                textBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var totalMatrix = _canvas?.TotalMatrix ?? SKMatrix.Empty;
                var xOffsetInPixels = totalMatrix.TransX / totalMatrix.ScaleX;
                var yOffsetInPixels = totalMatrix.TransY / totalMatrix.ScaleY;
                var left = textX - 0.5 * textBox.DesiredSize.Width;
                Canvas.SetLeft(textBox, xOffsetInPixels + left);
                Canvas.SetTop(textBox, yOffsetInPixels + textY - textBox.DesiredSize.Height + 1);
                hoverBounds = new SKRect(
                    new[] { hoverBounds.Left, (float)Canvas.GetLeft(textBox) - xOffsetInPixels }.Min(),
                    new[] { hoverBounds.Top, (float)Canvas.GetTop(textBox) - yOffsetInPixels }.Min(),
                    new[]
                    {
                        hoverBounds.Right, (float)(Canvas.GetLeft(textBox) + textBox.DesiredSize.Width) - xOffsetInPixels
                    }.Max(),
                    new[]
                    {
                        hoverBounds.Bottom, (float)(Canvas.GetTop(textBox) + textBox.DesiredSize.Height) - yOffsetInPixels
                    }.Max());
                // The text label is still drawn for the hovered group, but no canvas is passed in.
                DrawLabel(null, Paints.BlackTextPaint, spacingText, textX, textY,
                    SKTextAlign.Center, VerticalAlignment.Top, true);
            }
            else
            {
                DrawLabel(spacingText, textX, textY, VerticalAlignment.Top);
            }

            DrawingManager.HoverableElements[rg.Id] = hoverBounds;
        }
    }

    /// <summary>
    /// Builds NumberOfBars + 1 evenly spaced stirrup glyphs over the group. A group starting at x 0
    /// is pushed 8 pixels right, and one reaching the beam end loses 8 pixels on the right; pixels
    /// become millimetres by dividing by the scale. Example: 1000 mm from 0, scale 0.2, 4 bars
    /// gives 960 mm, spacing 240 mm, glyphs at x 8, 56, 104, 152 and 200.
    /// </summary>
    private SKPath GetShearReinfGroupPath(ShearReinforcementGroup rg, double height)
    {
        var extraLeftWidth = rg.X0.Millimeters.AlmostEqual(0) ? 8f : 0f;
        var effectiveLength = rg.X1.AboutEqualOrGreater(_beamViewModel.ModelService.BeamModel.Length)
            ? rg.Length.Millimeters - extraLeftWidth / _scale - 8 / _scale
            : rg.Length.Millimeters - extraLeftWidth / _scale;
        var numberOfBars = rg.NumberOfBars;
        var barSpacing = (float)(effectiveLength / numberOfBars);
        var groupPath = new SKPath();
        for (var i = 0; i <= numberOfBars; i += 1)
        {
            var xPos = i * _scale * barSpacing + extraLeftWidth;
            groupPath.AddPath(GetShearBarPath(xPos, height));
        }

        return groupPath;
    }

    /// <summary>
    /// One stirrup glyph: a vertical line from y 3 to height - 3 with a 6-pixel cross at each end.
    /// Invariant formatting keeps a dot as the decimal separator in the SVG data whatever the
    /// culture.
    /// </summary>
    private static SKPath GetShearBarPath(double x, double height) => SKPath.ParseSvgPathData(
        Invariant($"M{x},{3}") +
        Invariant($"L{x},{height - 3}") +
        Invariant($"M{x - 3},{height}") +
        Invariant($"L{x + 3},{height - 6}") +
        Invariant($"M{x - 3},{height - 6}") +
        Invariant($"L{x + 3},{height}") +
        Invariant($"M{x - 3},{0}") +
        Invariant($"L{x + 3},{6}") +
        Invariant($"M{x - 3},{6}") +
        Invariant($"L{x + 3},{0}"));


    /// <summary>
    /// Hover editor row for beam bars: bar count and diameter editors with a ϕ between them and a
    /// tag built from the type and tag number; negative margins pull the pieces together.
    /// </summary>
    private StackPanel GetBeamReinforcementText(LongitudinalReinforcementGroupViewModel rgVM)
    {
        var barCountTextBox = GetTextBox(rgVM, nameof(LongitudinalReinforcementGroupViewModel.NumberOfBars), "", false, "");
        var phiTextBlock = new TextBlock
        {
            Text = "ϕ", Margin = new Thickness(-1, 0, -2, 0)
        };
        var diameterTextBox = GetTextBox(rgVM, nameof(LongitudinalReinforcementGroupViewModel.Diameter),
            nameof(LengthToDoubleConverter), false, "");
        var tagTextBlock = new TextBlock
        {
            Text = $"-{rgVM.ReinforcementType}{rgVM.LongitudinalReinforcementGroup.TagNumber}",
            Margin = new Thickness(-2, 0, -1, 0)
        };
        var stackPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0),
        };
        stackPanel.Children.Add(barCountTextBox);
        stackPanel.Children.Add(phiTextBlock);
        stackPanel.Children.Add(diameterTextBox);
        stackPanel.Children.Add(tagTextBlock);
        return stackPanel;
    }

    /// <summary>
    /// Hover editor row reading ϕ, diameter, s, spacing and tag, bound by property name, so the
    /// given view model has to expose Diameter and Spacing; the editor background defaults to
    /// white.
    /// </summary>
    private StackPanel GetSlabReinforcementText(IViewModelBase rgVM, string tagText, SolidColorBrush? background = null)
    {
        var phiTextBlock = new TextBlock
        {
            Text = "ϕ", Margin = new Thickness(-1, 0, -2, 0)
        };
        var diameterTextBox = GetTextBox(rgVM, "Diameter", nameof(LengthToDoubleConverter), false, "", background ?? Brushes.White);
        var spacingSymbolTextBlock = new TextBlock
        {
            Text = "s", Margin = new Thickness(-2, 0, -2, 0)
        };
        var spacingTextBox = GetTextBox(rgVM, "Spacing", nameof(LengthToDoubleConverter), false, "", background ?? Brushes.White);
        var tagTextBlock = new TextBlock
        {
            Text = tagText, Margin = new Thickness(-2, 0, -1, 0)
        };
        var stackPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0),
        };
        stackPanel.Children.Add(phiTextBlock);
        stackPanel.Children.Add(diameterTextBox);
        stackPanel.Children.Add(spacingSymbolTextBlock);
        stackPanel.Children.Add(spacingTextBox);
        stackPanel.Children.Add(tagTextBlock);
        return stackPanel;
    }

    /// <summary>
    /// Each pixel range adds a horizontal line at y 25 that overshoots each end by 10, vertical
    /// ticks from y 5 to 35 at both ends and a slanted stroke across each tick. Ranges that touch
    /// get their shared tick drawn twice. The y values are local and are positioned by the caller
    /// through the drawing manager.
    /// </summary>
    internal static SKPath GetHorizontalMultiDimLine(IEnumerable<(float x0, float x1)> lengths)
    {
        var result = new SKPath();
        foreach (var (x0, x1) in lengths)
        {
            result.DrawLine(x0 - 10, 25, x1 + 10, 25);
            result.DrawLine(x0, 5, x0, 35);
            result.DrawLine(x0 - 7, 32, x0 + 7, 18);
            result.DrawLine(x1, 5, x1, 35);
            result.DrawLine(x1 - 7, 32, x1 + 7, 18);
        }

        return result;
    }

    /// <summary>
    /// Shorthand for a black label centred on x on the current canvas.
    /// </summary>
    private void DrawLabel(string text, float x, float y,
        VerticalAlignment verticalAlignment = VerticalAlignment.Center) =>
        DrawLabel(_canvas, Paints.BlackTextPaint, text, x, y, SKTextAlign.Center, verticalAlignment, true);

    /// <summary>
    /// Passes the current canvas and the annotation canvas to the base class's positioning.
    /// </summary>
    private SKRect PositionControl(
        SKPoint textPoint, UIElement uiElement, float width, float height)
    {
        return PositionControl(_canvas, _annotationCanvas, textPoint, uiElement, width, height);
    }

    /// <summary>
    /// Builds a longitudinal bar shape as SVG path data and shifts it so its top edge lies at y 0;
    /// the caller positions it.
    /// </summary>
    private SKPath GetReinforcementPath(LongitudinalReinforcementGroup rg, bool isUpperEdge)
    {
        var scale = _scale;
        var sectionCoord = isUpperEdge ? rg.b : -rg.b;
        // Bent ends drop to the bar's section coordinate in pixels when heights are drawn, or to a
        // fixed ±30 pixels otherwise; lower-edge bars mirror the sign.
        var defaultSectionCoord = DrawCrossSectionHeight ? scale * sectionCoord.Millimeters : isUpperEdge ? 30 : -30;
        var svgPath = (string?)null;
        switch (rg.ReinforcementType)
        {
            // Type A is a straight bar of length a with a 6-pixel slanted tick at each end,
            // pointing down for upper-edge bars and up for lower-edge bars.
            case ReinforcementType.A:
            {
                const double width = 6;
                var middleHeight = isUpperEdge ? 6d : -6d;
                svgPath = Invariant($"M{width},{middleHeight} ") +
                          Invariant($"L{0},{0} ") +
                          Invariant($"l{scale * rg.a.Millimeters},{0} ") +
                          Invariant($"l{-width},{middleHeight}");
                break;
            }

            // Type B has at most one bent end: a quarter bend of radius R joined to a vertical leg
            // reaching the section coordinate, with a tick at the free end. With the left end not
            // bent the straight part stops at a - R.
            case ReinforcementType.B:
            {
                const double width = 6;
                if (rg.LeftAnchorage == EndAnchorageType.Bent)
                {
                    svgPath += Invariant($"M{width},{defaultSectionCoord + (isUpperEdge ? -6 : 6)}");
                    svgPath += Invariant($" l{-width},{(isUpperEdge ? 6 : -6)}");
                    svgPath += Invariant($" L{0},{(isUpperEdge ? 1 : -1) * scale * rg.R.Millimeters}");
                    svgPath += Invariant($" Q{0},{0} {scale * rg.R.Millimeters},{0}");
                    svgPath += Invariant($" H{scale * rg.a.Millimeters}");
                }
                else
                {
                    svgPath += Invariant($"M{width},{(isUpperEdge ? 1 : -1) * width}");
                    svgPath += Invariant($" L{0},{0}");
                    svgPath += Invariant($" H{scale * (rg.a - rg.R).Millimeters}");
                }

                if (rg.RightAnchorage == EndAnchorageType.Bent)
                {
                    // A bend at both ends is rejected with an exception.
                    if (rg.LeftAnchorage == EndAnchorageType.Bent)
                        throw new InvalidOperationException("B-Reinforcement cannot have bends in both ends");
                    svgPath += Invariant($" Q{scale * rg.a.Millimeters},{0} {scale * rg.a.Millimeters},{(isUpperEdge ? 1 : -1) * scale * rg.R.Millimeters}");
                    svgPath += Invariant($" V{defaultSectionCoord}");
                    svgPath += Invariant($" l{-width},{(isUpperEdge ? -6 : 6)}");
                }
                else
                    svgPath += Invariant($" l{-width},{(isUpperEdge ? 6 : -6)}");

                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Concatenation onto the null start yields ordinary text, so the parser always gets a
        // string; the offset then moves the top of the shape to y 0.
        var path = SKPath.ParseSvgPathData(svgPath);
        path.Offset(0, -path.TightBounds.Top);
        return path;
    }

    /// <summary>
    /// Upper-edge groups are drawn before lower-edge ones, and within each edge the longest group
    /// comes first; groups without a model are skipped.
    /// </summary>
    private void DrawLongitudinalReinforcement()
    {
        foreach (var reinfVM in _beamViewModel.LongitudinalReinforcementViewModel.UpperEdgeReinforcementGroups
                     .OrderBy(x => x.Length).Reverse())
        {
            if (reinfVM.LongitudinalReinforcementGroup == null) continue;
            DrawReinforcementGroup(reinfVM, true);
        }

        foreach (var reinfVM in _beamViewModel.LongitudinalReinforcementViewModel.LowerEdgeReinforcementGroups
                     .OrderBy(x => x.Length).Reverse())
        {
            if (reinfVM.LongitudinalReinforcementGroup == null) continue;
            DrawReinforcementGroup(reinfVM, false);
        }
    }

    /// <summary>
    /// Draws one longitudinal group with its tag label and records its hover bound; when hovered,
    /// it adds the description, start and end editors around the bar.
    /// </summary>
    private void DrawReinforcementGroup(LongitudinalReinforcementGroupViewModel reinfVM, bool isUpperEdge)
    {
        var rg = reinfVM.LongitudinalReinforcementGroup;
        var isHovered = rg.Id == _hoveredObject;
        var reinfPath = GetReinforcementPath(rg, isUpperEdge);
        // The path goes to the drawing manager with a direction, an 8-pixel margin and the group
        // start in pixels; the bounds and labels below are read from the path after this call.
        this.DrawingManager.DrawObject(isUpperEdge ? DrawingDirection.Up : DrawingDirection.Down,
            reinfPath, margin_y: 8, x0: _scale * (float)rg.X0.Millimeters);
        var pathBounds = reinfPath.TightBounds;
        // Bounds grow by the stroke width horizontally and 10 pixels vertically to leave room for
        // the tag label.
        pathBounds.Inflate(Paints.ReinforcementPaint.StrokeWidth, 10);
        var textX = pathBounds.MidX;
        var textY = (isUpperEdge ? pathBounds.Top + 6 : pathBounds.Bottom - 2);
        if (isHovered)
        {
            // The hovered bar is queued on the drawing manager rather than painted now.
            this.DrawingManager.DrawingQueue.Add((canvas) =>
                canvas?.DrawPath(reinfPath, Paints.HoveredReinforcementPaint));
            var slabText = Beam.CrossSection is SlabStripSection
                ? $"-{reinfVM.ReinforcementType}{rg.TagNumber}"
                : null;
            var textBox =
                Beam.CrossSection is SlabStripSection ? GetSlabReinforcementText(reinfVM, slabText) : GetBeamReinforcementText(reinfVM);
            var x0TextBox =
                GetTextBox(reinfVM, nameof(LongitudinalReinforcementGroupViewModel.X0), nameof(LengthToDoubleConverter), false, "{0:# ##0.# mm}", Brushes.White);
            var x1TextBox =
                GetTextBox(reinfVM, nameof(LongitudinalReinforcementGroupViewModel.X1), nameof(LengthToDoubleConverter), false, "{0:# ##0.# mm}", Brushes.White);
            this._annotationCanvas.Children.Add(textBox);
            this._annotationCanvas.Children.Add(x0TextBox);
            this._annotationCanvas.Children.Add(x1TextBox);
            textBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            x0TextBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            x1TextBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var totalMatrix = _canvas?.TotalMatrix ?? SKMatrix.Empty;
            var xOffsetInPixels = totalMatrix.TransX / totalMatrix.ScaleX;
            var yOffsetInPixels = totalMatrix.TransY / totalMatrix.ScaleY;
            // The description editor is centred on the bar but kept at least the start editor's
            // width plus 5 from the left edge, and with a canvas it is held far enough from the
            // right edge to fit itself and the end editor. Example: a 60-pixel start editor keeps
            // the description at 65 or beyond.
            var left = Math.Max(xOffsetInPixels + textX - 0.5 * textBox.DesiredSize.Width - 2, x0TextBox.DesiredSize.Width + 5);
            if (_canvas is not null)
                left = Math.Min(_canvas.DeviceClipBounds.Width - 2 - x1TextBox.DesiredSize.Width - 5 - textBox.DesiredSize.Width, left);
            Canvas.SetLeft(textBox, left);
            Canvas.SetTop(textBox, yOffsetInPixels + textY - (isUpperEdge ? textBox.DesiredSize.Height - 1 : 5));
            // The start editor is centred on the bar's left end unless that overlaps the
            // description, and never goes left of 1.
            var left1 = Math.Min(xOffsetInPixels + reinfPath.Bounds.Left - 0.5 * x0TextBox.DesiredSize.Width, left - x0TextBox.DesiredSize.Width - 5);
            left1 = Math.Max(1, left1);
            Canvas.SetLeft(x0TextBox, left1);
            Canvas.SetTop(x0TextBox,
                yOffsetInPixels + textY - (isUpperEdge ? textBox.DesiredSize.Height - 1 : 5));
            // The end editor is centred on the bar's right end or pushed right of the description,
            // then held inside the canvas width.
            var left2 = Math.Max(xOffsetInPixels + reinfPath.Bounds.Right - 0.5 * x1TextBox.DesiredSize.Width, left + textBox.DesiredSize.Width + 5);
            if (_canvas is not null)
                left2 = Math.Min(_canvas.DeviceClipBounds.Width - x1TextBox.DesiredSize.Width - 2, left2);
            Canvas.SetLeft(x1TextBox, left2);
            Canvas.SetTop(x1TextBox,
                yOffsetInPixels + textY - (isUpperEdge ? textBox.DesiredSize.Height - 1 : 5));
            // The hover bound becomes the union of the bar and all three editors, so moving onto
            // any editor keeps the group hovered.
            pathBounds = new SKRect(
                new[] { pathBounds.Left, (float)Canvas.GetLeft(textBox) - xOffsetInPixels, (float)Canvas.GetLeft(x0TextBox) - xOffsetInPixels }.Min(),
                new[] { pathBounds.Top, (float)Canvas.GetTop(textBox) - yOffsetInPixels }.Min(),
                new[]
                {
                    pathBounds.Right, (float)(Canvas.GetLeft(textBox) + textBox.DesiredSize.Width) - xOffsetInPixels,
                    (float)(Canvas.GetLeft(x1TextBox) + x1TextBox.DesiredSize.Width) - xOffsetInPixels
                }.Max(),
                new[] { pathBounds.Bottom, (float)(Canvas.GetTop(textBox) + textBox.DesiredSize.Height) - yOffsetInPixels }
                    .Max());
            // Slab strips use the slab tag; every other section uses the beam tag.
            var tagText = Beam.CrossSection is SlabStripSection ? rg.SlabTag : rg.BeamTag;
            DrawLabel(null, Paints.BlackTextPaint, tagText, textX, textY,
                SKTextAlign.Center, isUpperEdge ? VerticalAlignment.Top : VerticalAlignment.Bottom, true);
        }
        else
        {
            // While some other item is hovered, this group is drawn with the hidden paint and a
            // white label to push it into the background.
            _canvas?.DrawPath(reinfPath, _hoveredObject == Guid.Empty ? Paints.ReinforcementPaint : Paints.HiddenReinforcementPaint);
            var tagText = Beam.CrossSection is SlabStripSection ? rg.SlabTag : rg.BeamTag;
            DrawLabel(_canvas, _hoveredObject == Guid.Empty ? Paints.BlackTextPaint : Paints.WhiteTextPaint, 
                tagText, textX, textY,
                SKTextAlign.Center, isUpperEdge ? VerticalAlignment.Top : VerticalAlignment.Bottom, true);
        }

        DrawingManager.HoverableElements[rg.Id] = pathBounds;
    }

    /// <summary>
    /// Draws a dashed inspection indicator line at the inspected x-position
    /// together with a label showing x.
    /// </summary>
    private void DrawInspectionIndicator()
    {
        // With no inspected coordinate nothing is drawn, not even the overlay.
        var coord = _beamViewModel.DesignCheckInspectionService.InspectedCoordinate;
        if (coord == null) return;

        var xPx = _scale * (float)coord.Value.X.Millimeters;

        // Compute beam height / span height as we do elsewhere
        var boundingBeamHeightMm = Beam.Spans.Count > 0
            ? (float)Beam.Spans.Max(s => Beam.GetSectionForSpan(s).Height.Millimeters)
            : (float)Beam.CrossSection.Height.Millimeters;

        // The marker reaches 20 pixels above the tallest section's top, or 20 above y 0 when
        // heights are off, down to 20 pixels below y 0.
        var hoverTop = DrawCrossSectionHeight ? -_scale * boundingBeamHeightMm - 20f : -20f;
        var hoverBottom = 20f;

        var canvas = _canvas;
        if (canvas != null)
        {
            // Draw a semi-transparent dark overlay over the full canvas bounds
            using (var overlayPaint = new SKPaint
                   {
                       Color = new SKColor(0, 0, 0, 40),
                       Style = SKPaintStyle.Fill,
                       IsAntialias = true
                   })
            {
                // The translucent black overlay covers the whole visible area, darkening
                // everything drawn before it.
                canvas.DrawRect(canvas.LocalClipBounds, overlayPaint);
            }

            // Draw the vertical dashed line
            using var inspLinePaint = new SKPaint
            {
                Color = new SKColor(255, 140, 0), // Dark orange
                StrokeWidth = 2.5f,
                Style = SKPaintStyle.Stroke,
                PathEffect = SKPathEffect.CreateDash([10f, 5f], 0f),
                IsAntialias = true
            };
            canvas.DrawLine(xPx, hoverTop, xPx, hoverBottom, inspLinePaint);
        }

        // Build label text
        var labelText = $"x = {coord.Value.X.Millimeters:0.#} mm";
        var labelY = hoverTop - 12f;

        using var textPaint = new SKPaint
        {
            IsAntialias = true,
            Color = SKColors.Black,
            TextSize = 13f,
            TextAlign = SKTextAlign.Center
        };
        var labelRect = SKRect.Empty;
        textPaint.MeasureText(labelText, ref labelRect);

        // With a measured top of -10 and height 13, the baseline sits 3.5 below labelY, so the
        // glyphs run from labelY - 6.5 to labelY + 6.5.
        var ascent = -labelRect.Top;
        var textPoint = new SKPoint(xPx, labelY + ascent - 0.5f * labelRect.Height);
        labelRect.Offset(xPx - 0.5f * labelRect.Width, 0f);
        labelRect.Offset(0f, labelY + 0.5f * ascent);
        // The 8 by 7 pixel padding makes room for the white box and its border; the box is
        // registered as an annotation even without a canvas, so the extents still include it.
        labelRect.Inflate(8, 7);
        DrawingManager.AddAnnotation(labelRect);

        if (canvas != null)
        {
            using (var whiteBgPaint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill, Color = SKColors.White })
            {
                // White background first, then the border, then the text, so the text stays
                // readable over the overlay.
                canvas.DrawRect(labelRect, whiteBgPaint);
            }

            using (var blackBorderPaint = new SKPaint
                   {
                       IsAntialias = true,
                       Style = SKPaintStyle.Stroke,
                       Color = SKColors.Black,
                       StrokeWidth = 1.5f
                   })
            {
                canvas.DrawRect(labelRect, blackBorderPaint);
            }

            canvas.DrawText(labelText, textPoint, textPaint);
        }
    }
}
