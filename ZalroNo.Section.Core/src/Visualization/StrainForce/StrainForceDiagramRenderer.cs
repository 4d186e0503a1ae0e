namespace ZalroNo.Section.Core.Visualization.StrainForce;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using ZalroNo.Section.Core.Models;
using ZalroNo.Section.DomainObjects.Formatting;

/// <summary>
/// Lays out the section, strain and force panels of the strain / force figure from
/// positions alone.
/// </summary>
public static class StrainForceDiagramRenderer
{
    public const double PanelPadding = 20;

    /// <summary>Vertical padding of the section panel in the stacked layout.</summary>
    private const double StackedSectionPadding = 8;

    /// <summary>Side padding of the section panel in the stacked layout.</summary>
    private const double StackedSectionSidePadding = 12;

    /// <summary>Top inset of the strain and force panels in the stacked layout.</summary>
    private const double StackedDiagramPadding = 18;

    /// <summary>
    /// Largest share of a narrow panel's width taken by the side padding.
    /// </summary>
    private const double NarrowPanelPaddingFraction = 0.08;

    private const double ArrowHeadLength = 12;
    private const double ArrowHeadWidth = 3;
    private const double StrainTickHalfWidth = 5;
    private const double NeutralAxisStubOverhang = 10;

    /// <summary>The N.A. label's gap past the NA line's end.</summary>
    private const double NeutralAxisLabelOffset = 12;

    /// <summary>
    /// Half the length of a stress mark's tick, scaled by the figure zoom.
    /// </summary>
    private const double MarkTickHalfLength = 5;

    /// <summary>
    /// Gap between a label and the mark or arrow it belongs to.
    /// </summary>
    private const double LabelGap = 4;

    /// <summary>
    /// Vertical gap between two stacked force labels.
    /// </summary>
    private const double VGap = 2;

    /// <summary>
    /// Safety margin off each panel edge.
    /// </summary>
    private const double EdgeMargin = 4;

    /// <summary>
    /// The compression figure block's base x as a fraction of the force panel's width.
    /// </summary>
    private const double BaselineXFraction = 0.1;

    /// <summary>
    /// The compression figure block's width as a fraction of the force panel's width.
    /// </summary>
    private const double StressBlockWidthFraction = 0.26;

    /// <summary>
    /// Longest a force arrow may run, as a fraction of the force panel's width. The
    /// greatest force sets this scale.
    /// </summary>
    private const double MaxArrowLengthFraction = 0.32;

    /// <summary>
    /// Shortest force arrow — a zero force still leaves a visible arrow.
    /// </summary>
    private const double MinArrowLength = 15;

    public static StrainForceDiagramRenderModel Build(StrainForceDiagramData data, StrainForcePanelLayout panels, MeasureLabel measure)
    {
        // Only the section panel's size is checked; no data or no depth also yields the empty
        // model.
        if (data is null || data.SectionDepth_mm <= 0 || panels.Section.Width <= 0 || panels.Section.Height <= 0)
            return StrainForceDiagramRenderModel.Empty;

        // A zoom of zero or less falls back to 1.
        var zoom = panels.FigureZoom > 0 ? panels.FigureZoom : 1;
        var stacked = panels.StackedSection;
        var (section, yTop, scale) = BuildSectionPanel(data, panels.Section, measure, zoom, stacked);

        // The stacked strain and force panels get their own scale; side by side they reuse the
        // section's so depths line up across panels.
        double stackedYTop, stackedScale;
        if (stacked)
        {
            (stackedYTop, stackedScale) = StackedDiagramScale(data, panels.Strain.Height);
        }
        else
        {
            stackedYTop = yTop;
            stackedScale = scale;
        }

        var strain = BuildStrainPanel(data, panels.Strain, stackedYTop, stackedScale, measure, zoom);
        var force = ForcePanelFrom(data, panels.Force, stackedYTop, stackedScale, measure, zoom, stacked);
        return new StrainForceDiagramRenderModel(section, strain, force, stackedYTop, zoom);
    }

    /// <summary>
    /// The top inset and the y scale of the strain and force panels in the stacked
    /// layout.
    /// </summary>
    private static (double StackedDiagramPadding, double StackedDiagramScale) StackedDiagramScale(
        StrainForceDiagramData data,
        double panelHeight)
    {
        // Usable height is the panel less 36, never below PanelPadding: 300 high over a 600 mm
        // depth gives 264 / 600 = 0.44 per mm.
        var usable = System.Math.Max(PanelPadding, panelHeight - 36);
        return (StackedDiagramPadding, usable / data.SectionDepth_mm);
    }

    /// <summary>
    /// Depth 0 is the compression fibre, drawn at the top unless CompressionAtBottom: with yTop 20,
    /// scale 0.5 and depth 600, a depth of 100 maps to 70, or to 270 when flipped.
    /// </summary>
    private static double MapDepthY(StrainForceDiagramData data, double yTop, double scale, double depth_mm) =>
        data.CompressionAtBottom
            ? yTop + (data.SectionDepth_mm - depth_mm) * scale
            : yTop + depth_mm * scale;

    // `X = xCenter ± (u − uCenter) · scale`, `Y = MapDepthY(depth)` — `flip` mirrors
    // the section about the panel's centre when the compression side is at the bottom.
    // Returns the `yTop` and `scale` the other panels use in the side-by-side layout.
    private static (StrainForceSectionPanel Section, double YTop, double Scale) BuildSectionPanel(
        StrainForceDiagramData data,
        StrainForcePanelSize panel,
        MeasureLabel measure,
        double zoom,
        bool stacked = false)
    {
        var d = data.SectionDepth_mm;
        var naDepth = data.NeutralAxis.Depth_mm;
        var panelWidth = panel.Width;
        var panelHeight = panel.Height;
        var padding = stacked ? StackedSectionPadding : PanelPadding;
        var drawableHeight = System.Math.Max(1, panelHeight - 2 * padding);
        var xCenter = panelWidth / 2;
        double scale, uCenter;
        // Without three outline points the height alone sets the scale and u is centred on 0.
        if (WidthFit(data, panelWidth, stacked) is var (widthFit, widthUCenter))
        {
            // The smaller of the width and height fits, so the section fits both ways.
            scale = System.Math.Min(widthFit, drawableHeight / d);
            uCenter = widthUCenter;
        }
        else
        {
            scale = drawableHeight / d;
            uCenter = 0;
        }
        // The section is centred in the drawable height and never starts above the padding:
        // drawable 400, depth 500 and scale 0.5 give 20 + 75 = 95.
        var yTop = padding + System.Math.Max(0, (drawableHeight - d * scale) / 2);
        var flip = data.CompressionAtBottom;

        static SectionFigure Closed(IReadOnlyList<Point2D> r) =>
            new SectionFigure.Path(r, IsClosed: true, IsFilled: true);

        // flip mirrors u about xCenter so the figure stays upright when turned.
        Point2D ToPanel((double U_mm, double Depth_mm) p) => new(
            flip ? xCenter - (p.U_mm - uCenter) * scale : xCenter + (p.U_mm - uCenter) * scale,
            MapDepthY(data, yTop, scale, p.Depth_mm));

        IReadOnlyList<Point2D> ToRing(IReadOnlyList<(double U_mm, double Depth_mm)> poly) => [.. poly.Select(ToPanel)];

        // Outlines with fewer than three points are dropped.
        var rings = data.SectionOutlines
            .Where(poly => poly.Count >= 3)
            .Select(ToRing)
            .ToList();
        var frame = rings.Select(Closed).ToList();
        var rest = data.UncutOutlines
            .Where(poly => poly.Count >= 3)
            .Select(ToRing)
            .ToList();
        var nestedFrame = rest.Select(Closed).ToList();

        DiagramRegion? neutralAxis = null;
        // The band is drawn only with the neutral axis strictly inside the depth; a depth of 0 or
        // less leaves no hatch.
        if (naDepth > 0 && naDepth < d)
        {
            // The compression band between the fibre and the neutral axis, clipped to
            // the section's outlines.
            var top = System.Math.Min(MapDepthY(data, yTop, scale, 0), MapDepthY(data, yTop, scale, naDepth));
            var bottom = top + naDepth * scale;
            var hatch = RingBandClip.Paths(rings, top, bottom);
            if (hatch.Count > 0)
                neutralAxis = new DiagramRegion([.. hatch], DiagramHatch.Diagonal);
        }
        else if (naDepth >= d && frame.Count > 0)
        {
            // The neutral axis is at or below the section's depth: the whole section
            // is hatched.
            neutralAxis = new DiagramRegion(frame, DiagramHatch.Diagonal);
        }

        // The x extent of every outline, cut or not.
        (double Left, double Right) extent = HorizontalExtent([.. rings, .. rest], panelWidth);
        double left = extent.Left, right = extent.Right;

        SectionFigure.Segment? naLine = null;
        DiagramLabel? naLabel = null;
        string zeroLineName = data.ZeroLineName;
        if (naDepth > 0 && naDepth < d)
        {
            // Extended a little past each side of the section.
            var stub = NeutralAxisStubOverhang * zoom;
            var y = MapDepthY(data, yTop, scale, naDepth);
            naLine = new SectionFigure.Segment(new Point2D(left - stub, y), new Point2D(right + stub, y));
            // The name goes just past the line's right end; if it does not fit, it is
            // clamped to the panel's right edge, moved before the line's left end, or,
            // failing both, placed on the line beside the section.
            var labelSize = measure(zeroLineName);
            var gap = NeutralAxisLabelOffset * zoom;

            var labelX = right + gap;
            // Only when the label would cross the right edge are the fallbacks tried.
            if (labelX + labelSize.Width > panelWidth - EdgeMargin)
            {
                labelX = panelWidth - EdgeMargin - labelSize.Width;
                // Clamping at the edge would push the label back onto the line's right stub, so it
                // tries the left side.
                if (labelX < right + stub)
                {
                    var beside = left - stub - labelSize.Width - EdgeMargin;
                    if (beside >= EdgeMargin)
                        labelX = beside;
                    else
                        labelX = NeutralAxisLabelXOnTheLine(
                            rings,
                            y,
                            (left, right),
                            labelSize,
                            panelWidth,
                            zoom);
                }
            }

            var labelY = y - labelSize.Height / 2;
            // Math.Clamp throws when its minimum exceeds its maximum; the Max keeps the upper
            // bound at least EdgeMargin for a label taller than the panel, and the same guard
            // recurs in every clamp below.
            labelY = System.Math.Clamp(labelY, EdgeMargin, System.Math.Max(EdgeMargin, panelHeight - EdgeMargin - labelSize.Height));
            naLabel = new DiagramLabel(zeroLineName, new Point2D(labelX, labelY));
        }

        var bars = new List<SectionFigure.Circle>(data.BarPositions.Count);
        foreach (var bar in data.BarPositions)
        {
            var cx = flip ? xCenter - (bar.U_mm - uCenter) * scale : xCenter + (bar.U_mm - uCenter) * scale;
            var cy = MapDepthY(data, yTop, scale, bar.Depth_mm);
            // `max(realRadius_mm · scale, 2.5)`, emitted as a diameter.
            var realRadius = System.Math.Max(bar.Diameter_mm / 2 * scale, 2.5);
            bars.Add(new SectionFigure.Circle(new Point2D(cx, cy), realRadius * 2));
        }

        var strands = new List<SectionFigure.Circle>(data.StrandPositions.Count);
        foreach (var strand in data.StrandPositions)
        {
            var cx = flip ? xCenter - (strand.U_mm - uCenter) * scale : xCenter + (strand.U_mm - uCenter) * scale;
            var cy = MapDepthY(data, yTop, scale, strand.Depth_mm);
            var realRadius = System.Math.Max(strand.Diameter_mm / 2 * scale, 2.5);
            strands.Add(new SectionFigure.Circle(new Point2D(cx, cy), realRadius * 2));
        }

        var absentStrands = data.AbsentStrandPositions.Select(strand =>
        {
            var cx = flip ? xCenter - (strand.U_mm - uCenter) * scale : xCenter + (strand.U_mm - uCenter) * scale;
            var cy = MapDepthY(data, yTop, scale, strand.Depth_mm);
            var realRadius = System.Math.Max(strand.Diameter_mm / 2 * scale, 2.5);
            return new SectionFigure.Circle(new Point2D(cx, cy), realRadius * 2);
        }).ToList();

        return (new StrainForceSectionPanel(
                frame,
                neutralAxis,
                naLine,
                naLabel,
                bars,
                strands,
                absentStrands,
                nestedFrame),
            yTop,
            scale);
    }

    /// <summary>
    /// Height of the section panel at its width-fit scale plus the padding above and
    /// below, or <see langword="null"/> when the section has no depth or no width fit.
    /// </summary>
    public static double? FittedPanelHeight(StrainForceDiagramData data, double sectionPanelWidth)
    {
        ArgumentNullException.ThrowIfNull(data);
        // A zero span gives double.MaxValue, which is turned into null.
        return data.SectionDepth_mm > 0
                && WidthFit(data, sectionPanelWidth) is (double widthFit, _)
                && widthFit < double.MaxValue
            ? data.SectionDepth_mm * widthFit + 2 * PanelPadding
            : null;
    }

    /// <summary>
    /// Height of the stacked layout's section panel: the width-fit height plus the
    /// stacked padding, rounded up and clamped to the given range. With no fit the
    /// minimum is returned.
    /// </summary>
    public static double StackedSectionHeight(
        StrainForceDiagramData data,
        double sectionPanelWidth,
        double minHeight,
        double maxHeight)
    {
        ArgumentNullException.ThrowIfNull(data);
        return data.SectionDepth_mm > 0
                && WidthFit(data, sectionPanelWidth, stacked: true) is (double widthFit, _)
                && widthFit < double.MaxValue
            ? System.Math.Clamp(System.Math.Ceiling(data.SectionDepth_mm * widthFit + 2 * StackedSectionPadding), minHeight, maxHeight)
            : minHeight;
    }

    /// <summary>
    /// The width-fit scale and the `u`-centre of the outlines and the absent strands,
    /// or <see langword="null"/> when there are fewer than three outline points.
    /// </summary>
    private static (double Scale, double UCenter)? WidthFit(
        StrainForceDiagramData data,
        double panelWidth,
        bool stacked = false)
    {
        var points = data.SectionOutlines
            .Concat(data.UncutOutlines).SelectMany(p => p).ToList();
        if (points.Count < 3)
            return null;
        // Absent strands widen the span by their radius so their circles stay inside the fit.
        var uValues = points.Select(p => p.X_mm)
            .Concat(data.AbsentStrandPositions.SelectMany(strand =>
                new[] { strand.U_mm - strand.Diameter_mm / 2, strand.U_mm + strand.Diameter_mm / 2 }))
            .ToList();
        var left = uValues.Min();
        var right = uValues.Max();
        var span = right - left;
        // The stacked layout uses a tighter side margin than the side-by-side one.
        var margin = stacked
            ? StackedSectionSidePadding
            : System.Math.Min(PanelPadding, panelWidth * NarrowPanelPaddingFraction);
        // A zero span yields double.MaxValue, so the caller's Min falls back to the height fit and
        // the panel-height helpers return their fallbacks.
        return (span > 0 ? (panelWidth - 2 * margin) / span : double.MaxValue, (left + right) / 2);
    }

    /// <summary>
    /// `x` of the N.A. label when it fits on neither side of the line: just past the
    /// right end of the section's chord on the line, else just before its left end,
    /// else clamped to the panel's right edge.
    /// </summary>
    private static double NeutralAxisLabelXOnTheLine(
        IReadOnlyList<IReadOnlyList<Point2D>> rings,
        double naY,
        (double Left, double Right) extent,
        Size label,
        double panelWidth,
        double zoom)
    {
        // Edges wrap through the modulo; horizontal edges are skipped so the interpolation never
        // divides by zero, and a product ≤ 0 takes edges that cross or touch the line.
        var crossings = rings
            .SelectMany(ring => ring.Select((p, i) => (a: p, b: ring[(i + 1) % ring.Count])))
            .Where(edge => edge.a.Y != edge.b.Y && (edge.a.Y - naY) * (edge.b.Y - naY) <= 0)
            .Select(edge => edge.a.X + (naY - edge.a.Y) * (edge.b.X - edge.a.X) / (edge.b.Y - edge.a.Y))
            .ToList();
        (var chordLeft, var chordRight) = crossings.Count > 0
            ? ((double Left, double Right))(crossings.Min(), crossings.Max())
            : extent;
        var rightClamped = panelWidth - EdgeMargin - label.Width;
        // Past the chord's right end if that leaves EdgeMargin to spare, else before its left end,
        // else at the right edge clamped to EdgeMargin.
        return rightClamped >= chordRight + EdgeMargin
            ? System.Math.Min(chordRight + NeutralAxisLabelOffset * zoom, rightClamped)
            : chordLeft - EdgeMargin - label.Width >= EdgeMargin
                ? System.Math.Max(chordLeft - NeutralAxisLabelOffset * zoom - label.Width, EdgeMargin)
                : System.Math.Max(EdgeMargin, rightClamped);
    }

    /// <summary>The `x` extent of the section's outlines.</summary>
    private static (double Left, double Right) HorizontalExtent(
        IReadOnlyList<IReadOnlyList<Point2D>> rings,
        double panelWidth)
    {
        var left = double.PositiveInfinity;
        var right = double.NegativeInfinity;
        foreach (var point in rings.SelectMany(ring => ring))
        {
            if (point.X < left)
                left = point.X;
            if (point.X > right)
                right = point.X;
        }

        // Infinity survives only when there are no points; the extent then spans the panel less
        // its padding.
        return double.IsInfinity(left)
            ? (PanelPadding, panelWidth - PanelPadding)
            : (left, right);
    }

    private static StrainForceStrainPanel BuildStrainPanel(StrainForceDiagramData data, StrainForcePanelSize panel, double yTop, double scale, MeasureLabel measure, double zoom)
    {
        double MapDepth(double depth_mm) => MapDepthY(data, yTop, scale, depth_mm);

        var panelWidth = panel.Width;
        var panelHeight = panel.Height;
        var d = data.SectionDepth_mm;
        var strainTop = data.Strains.ε_top;
        var strainBottom = data.Strains.ε_bottom;
        var hPadding = System.Math.Min(PanelPadding, panelWidth * NarrowPanelPaddingFraction);
        var xCenter = panelWidth * 0.5;
        var halfRange = (panelWidth - 2 * hPadding) * 0.4;
        // Strain scale: a 200-wide panel has padding min(20, 16) = 16 and half range 168 · 0.4 =
        // 67.2; a largest strain of 0.0035 gives 19 200 per unit. The 1e-6 floor keeps a zero
        // profile finite.
        var strainScale = halfRange / System.Math.Max(LargestStrain(data), 1e-6);
        var xn = xCenter;
        var depthBar = new SectionFigure.Segment(
            new Point2D(xn, MapDepth(0)),
            new Point2D(xn, MapDepth(d)));
        // Positive strain plots right of the depth axis.
        var xTop = xn + strainTop * strainScale;
        var xBottom = xn + strainBottom * strainScale;
        var yTopStrain = MapDepth(0);
        var yBottomStrain = MapDepth(d);

        // The strain line bends at the topping interface.
        Point2D[] hingePoints = data.Interface is { } hinge
            ? [
                new(xn + hinge.StrainBefore * strainScale, MapDepth(hinge.Depth_mm)),
                new(xn + hinge.StrainAfter * strainScale, MapDepth(hinge.Depth_mm))]
            : [];
        var region = new SectionFigure.Path([
                new(xn, yTopStrain),
                new(xTop, yTopStrain),
                .. hingePoints,
                new(xBottom, yBottomStrain),
                new(xn, yBottomStrain)],
            IsClosed: true,
            IsFilled: true);

        SectionFigure.Segment? naLine = null;
        // No zero-strain line is drawn when the strain includes creep and shrinkage.
        if (!data.StrainIncludesCreepAndShrinkage && ZeroStrainDepth(data) is double naDepth)
        {
            var y = MapDepth(naDepth);
            naLine = new SectionFigure.Segment(
                new Point2D(NeutralAxisStubOverhang, y),
                new Point2D(panelWidth - NeutralAxisStubOverhang, y));
        }

        var tickHalf = StrainTickHalfWidth * zoom;
        var barEnds = new List<SectionFigure.Segment>(data.Strains.LayerStrains.Count);
        var barLines = new List<SectionFigure.Segment>(data.Strains.LayerStrains.Count);
        foreach (var layerStrain in data.Strains.LayerStrains)
        {
            var y = MapDepth(layerStrain.Depth_mm);
            var x = xn + layerStrain.Strain * strainScale;
            barEnds.Add(new SectionFigure.Segment(new Point2D(x - tickHalf, y), new Point2D(x + tickHalf, y)));
            barLines.Add(new SectionFigure.Segment(new Point2D(xn, y), new Point2D(x, y)));
        }

        // The fibre strain values sit just past each end of the strain line, on the
        // side away from the depth axis, clamped into the panel.
        var topLabel = FormatStrain(strainTop);
        var bottomLabel = FormatStrain(strainBottom);
        var topValue = measure(topLabel);
        var bottomValue = measure(bottomLabel);
        // Positive values go right of the line's end and negative ones left, with a 4 gap.
        var topX = strainTop >= 0 ? xTop + LabelGap : xTop - LabelGap - topValue.Width;
        var bottomX = strainBottom >= 0 ? xBottom + LabelGap : xBottom - LabelGap - bottomValue.Width;
        topX = System.Math.Clamp(topX, EdgeMargin, System.Math.Max(EdgeMargin, panelWidth - EdgeMargin - topValue.Width));
        bottomX = System.Math.Clamp(bottomX, EdgeMargin, System.Math.Max(EdgeMargin, panelWidth - EdgeMargin - bottomValue.Width));

        // The top value sits above its end when that end is higher on screen, else below, held
        // inside the panel.
        var topY = yTopStrain <= yBottomStrain
            ? System.Math.Max(0, yTopStrain - topValue.Height - 2)
            : System.Math.Min(yTopStrain + 2, panelHeight - topValue.Height);
        var bottomY = yBottomStrain >= yTopStrain
            ? System.Math.Min(yBottomStrain + 2, panelHeight - bottomValue.Height)
            : System.Math.Max(0, yBottomStrain - bottomValue.Height - 2);

        // A straight strain line is emitted only without an interface; with one, the region's
        // outline carries the kink.
        return new(
            region,
            depthBar,
            naLine,
            barEnds,
            barLines,
            new DiagramLabel(topLabel, new Point2D(topX, topY)),
            new DiagramLabel(bottomLabel, new Point2D(bottomX, bottomY)),
            data.Interface is null ? new SectionFigure.Segment(new Point2D(xTop, yTopStrain), new Point2D(xBottom, yBottomStrain)) : null);
    }

    private static StrainForceForcePanel ForcePanelFrom(
        StrainForceDiagramData data,
        StrainForcePanelSize panel,
        double yTop,
        double scale,
        MeasureLabel measure,
        double zoom,
        bool stacked = false)
    {
        double MapDepth(double depth_mm) => MapDepthY(data, yTop, scale, depth_mm);

        var panelWidth = panel.Width;
        var panelHeight = panel.Height;
        var d = data.SectionDepth_mm;
        var naDepth = data.NeutralAxis.Depth_mm;
        var baseX = panelWidth * BaselineXFraction;
        var blockWidth = panelWidth * StressBlockWidthFraction;

        // A figure whose stresses all round to zero has no stress block and no
        // tension lobe; otherwise the tension lobe widens the figure to the left of
        // the baseline.
        var printsAsZero = PrintsAsZero(data);
        // Positive profile stresses are drawn left of the base, so the base moves right by the
        // widest of them, keeping the lobe inside the panel.
        var pressureLobeWidth = printsAsZero ? 0 : TensionLobeWidth(data, blockWidth);
        var pressureRight = baseX + pressureLobeWidth;

        DiagramRegion? region = printsAsZero
            ? null
            : new DiagramRegion([BuildStressBlockPath(data, pressureRight, blockWidth, yTop, scale)], DiagramHatch.Horizontal);

        var concrete = data.ConcreteForce;
        var forcesIn = new List<double>();
        if (concrete is not null)
            forcesIn.Add(System.Math.Abs(concrete.Force_kN));
        forcesIn.AddRange(data.ReinforcementForces.Select(l => System.Math.Abs(l.Force_kN)));
        // With no forces, or all zero, the scale is 1 and every arrow takes MinArrowLength.
        var maxForce = forcesIn.Count > 0 ? forcesIn.Max() : 0;
        var maxArrowPart = panelWidth * MaxArrowLengthFraction;
        // Forces of 500 and 250 kN in a 400-wide panel: the longest arrow part is 128, the scale
        // 0.256, the 250 kN arrow 64; a 20 kN force gives 5.12 and is raised to 15.
        var scaleValue = maxForce > 0 ? maxArrowPart / maxForce : 1;

        // The resultant concrete force first, then the reinforcement layers in order.
        var arrows = new List<ArrowSpec>(1 + data.ReinforcementForces.Count);
        if (concrete is not null)
        {
            var cy = MapDepth(concrete.ResultantDepth_mm);
            var arrowPart = System.Math.Max(MinArrowLength, System.Math.Abs(concrete.Force_kN) * scaleValue);
            // The concrete arrow runs from the right toward the base line and ends on it.
            arrows.Add(new(
                new(pressureRight + arrowPart, cy),
                new(pressureRight, cy),
                "c",
                " = " + DisplayFormat.AsDesignValue(concrete.Force_kN, culture: null) + " kN",
                IsCompression: true,
                IsStrand: false));
        }

        foreach (var layer in data.ReinforcementForces)
        {
            var ly = MapDepth(layer.Depth_mm);
            var arrowPart = System.Math.Max(MinArrowLength, System.Math.Abs(layer.Force_kN) * scaleValue);

            (double X1, double X2) horizontal = layer.IsTension
                ? (pressureRight, pressureRight + arrowPart)
                : (pressureRight + arrowPart, pressureRight);
            arrows.Add(new(
                new Point2D(horizontal.X1, ly),
                new Point2D(horizontal.X2, ly),
                layer.IsStrand ? "p" : "s",
                " = " + DisplayFormat.AsDesignValue(layer.Force_kN, culture: null) + " kN",
                IsCompression: !layer.IsTension,
                IsStrand: layer.IsStrand));
        }

        var (topStress, bottomStress) = FibreStresses(data);
        var fibreYTop = MapDepth(0);
        var fibreYBottom = MapDepth(d);
        // When the stress demand mark is drawn, the top fibre's label is omitted.
        DiagramLabel? topLabel = data.CheckedStress is { DemandIsDrawn: true }
            ? null
            : FibreLabel(topStress, pressureRight, blockWidth, fibreYTop, fibreYBottom, data, panelWidth, panelHeight, measure);
        var bottomLabel = FibreLabel(bottomStress, pressureRight, blockWidth, fibreYBottom, fibreYTop, data, panelWidth, panelHeight, measure);

        // The fibre labels are moved clear of every force arrow, or dropped.
        var arrowRects = arrows.Select(a => ArrowBox(a, zoom)).ToList();
        topLabel = ClearOfArrows(topLabel, arrowRects, panelWidth, measure);
        bottomLabel = ClearOfArrows(bottomLabel, arrowRects, panelWidth, measure);

        // Marks share the block's scale, blockWidth / StressReach.
        StrainForceStressMarks? stressMarks = data.CheckedStress is { } marks
            ? Marks(marks, pressureRight, blockWidth / StressReach(data), fibreYTop, fibreYBottom, topLabel, bottomLabel, panelWidth, panelHeight, measure, zoom)
            : null;

        SectionFigure.Segment? neutralAxisLine = null;
        if (naDepth > 0 && naDepth < d)
        {
            var y = MapDepth(naDepth);
            neutralAxisLine = new SectionFigure.Segment(
                new Point2D(NeutralAxisStubOverhang, y),
                new Point2D(panelWidth - NeutralAxisStubOverhang, y));
        }

        // In the stacked layout the force labels keep clear of the top fibre label.
        var topClearance = stacked && topLabel is not null ? topLabel.Position.Y + measure(topLabel.Text).Height + 1 : 0;
        // The vertical gap drops from 2 to 1 in the stacked layout once there are five or more
        // arrows.
        var labelPositions = ResolveForceLabels(arrows, panelWidth, panelHeight, measure, vGap: stacked && arrows.Count >= 5 ? 1 : VGap,
            topClearance: topClearance);
        if (stacked && arrows.Count > 0)
            (topLabel, bottomLabel, labelPositions) = SeparateStackedFibreAndForceLabels(topLabel, bottomLabel, arrows, labelPositions, panelWidth, measure);

        var forceArrows = new List<DiagramForceArrow>(arrows.Count);
        // labelPositions is indexed by arrow order, the same order as arrows.
        for (var i = 0; i < arrows.Count; i++)
        {
            var arrow = arrows[i];
            forceArrows.Add(new DiagramForceArrow(
                BuildArrowFigures(arrow.Start, arrow.End, zoom),
                new DiagramLabel(arrow.Label, labelPositions[i]),
                arrow.Index,
                arrow.Value,
                arrow.IsCompression,
                arrow.IsStrand));
        }

        return new(
            region,
            neutralAxisLine,
            new SectionFigure.Segment(new Point2D(pressureRight, fibreYTop), new Point2D(pressureRight, fibreYBottom)),
            forceArrows,
            topLabel,
            bottomLabel,
            stressMarks);
    }

    /// <summary>
    /// The label reads "F", then the index ("c", "s" or "p"), then " = … kN".
    /// </summary>
    private readonly record struct ArrowSpec(
        Point2D Start,
        Point2D End,
        string Index,
        string Value,
        bool IsCompression,
        bool IsStrand)
    {
        public string Label => "F" + Index + Value;
    }

    /// <summary>
    /// The box a force arrow covers: its horizontal span, grown vertically by the
    /// head's half width plus a margin.
    /// </summary>
    private static (double Left, double Top, double Width, double Height) ArrowBox(
        ArrowSpec spec,
        double zoom)
    {
        // ArrowHeadWidth (3) times the zoom plus 2: at zoom 1 the box reaches 5 above and below
        // the shaft, 10 high.
        var reach = ArrowHeadWidth * zoom + 2;
        var left = System.Math.Min(spec.Start.X, spec.End.X);
        return (left, spec.Start.Y - reach, System.Math.Abs(spec.End.X - spec.Start.X), 2 * reach);
    }

    /// <summary>
    /// Moves a label that overlaps force arrows just right of them; if it then runs
    /// past the panel's edge or still overlaps an arrow, the label is dropped.
    /// </summary>
    private static DiagramLabel? ClearOfArrows(
        DiagramLabel? label,
        IReadOnlyList<(double Left, double Top, double Width, double Height)> arrows,
        double panelWidth,
        MeasureLabel measure)
    {
        if (label is null)
            return null;
        var size = measure(label.Text);
        var taken = arrows.Where(box => Collides(box, label.Position, size)).ToList();
        if (taken.Count == 0)
            return label;
        // Only x moves, to just past the rightmost arrow the label hits; its y is kept.
        var moved = label.Position with { X = taken.Max(box => box.Left + box.Width) + LabelGap };
        // The moved label is dropped if it runs past the right edge or now hits some other arrow.
        return moved.X + size.Width <= panelWidth - EdgeMargin && !arrows.Any(box => Collides(box, moved, size))
            ? label with { Position = moved }
            : null;
    }

    /// <summary>
    /// Real overlap with strict inequalities: touching at one edge is no collision.
    /// </summary>
    private static bool Collides((double Left, double Top, double Width, double Height) rect, Point2D at, Size size) =>
        at.X < rect.Left + rect.Width && rect.Left < at.X + size.Width && at.Y < rect.Top + rect.Height && rect.Top < at.Y + size.Height;

    /// <summary>
    /// The stress demand and limit marks with their labels.
    /// </summary>
    private static StrainForceStressMarks Marks(
        CheckedStressMarks marks,
        double baseX,
        double stressScale,
        double fibreY,
        double otherFibreY,
        DiagramLabel? fibreLabel,
        DiagramLabel? otherFibreLabel,
        double panelWidth,
        double panelHeight,
        MeasureLabel measure,
        double zoom)
    {
        // Compression stress plots right of the base.
        double XOf(StressMark mark) => baseX + mark.Compression_MPa * stressScale;

        var tick = MarkTickHalfLength * zoom;
        var demandX = XOf(marks.Demand);
        var limitX = XOf(marks.Limit);

        // The demand is a short vertical tick about the fibre; the limit runs from
        // fibre to fibre.
        var demandLine = new SectionFigure.Segment(
            new Point2D(demandX, fibreY - tick),
            new Point2D(demandX, fibreY + tick));
        var limitLine = new SectionFigure.Segment(new Point2D(limitX, fibreY), new Point2D(limitX, otherFibreY));

        // With DemandIsDrawn set, no demand tick is emitted and its label is centred on the
        // demand's x.
        return new(
            marks.DemandIsDrawn ? null : demandLine,
            limitLine,
            marks.DemandIsDrawn
                ? CentredMarkLabel(marks.Demand, demandX, fibreY, otherFibreY, panelWidth, panelHeight, measure)
                : MarkLabel(marks.Demand, demandX, fibreY, otherFibreY, fibreLabel, panelWidth, panelHeight, measure),
            MarkLabel(marks.Limit, limitX, otherFibreY, fibreY, otherFibreLabel, panelWidth, panelHeight, measure),
            marks.Fails);
    }

    /// <summary>
    /// A mark's label just right of its x, outside the fibre it belongs to; if it
    /// overlaps the label beside it, it moves past that label.
    /// </summary>
    private static DiagramStressMarkLabel MarkLabel(
        StressMark mark,
        double x,
        double fibreY,
        double otherFibreY,
        DiagramLabel? beside,
        double panelWidth,
        double panelHeight,
        MeasureLabel measure)
    {
        var size = measure(MarkText(mark));
        var at = fibreY <= otherFibreY ? System.Math.Max(0, fibreY - size.Height - 2) : System.Math.Min(fibreY + 2, panelHeight - size.Height);
        var left = x + LabelGap;
        // The step past the neighbour is made once, and the clamp below can pull the label back.
        if (beside is { } taken && Overlaps(taken, left, at, size, measure))
            left = taken.Position.X + measure(taken.Text).Width + LabelGap;
        return new(mark.Symbol, mark.Index, mark.Figure, new Point2D(
            System.Math.Clamp(left, EdgeMargin, System.Math.Max(EdgeMargin, panelWidth - EdgeMargin - size.Width)),
            at));
    }

    /// <summary>
    /// A mark's label centred on its x, outside the fibre it belongs to.
    /// </summary>
    private static DiagramStressMarkLabel CentredMarkLabel(
        StressMark mark,
        double x,
        double fibreY,
        double otherFibreY,
        double panelWidth,
        double panelHeight,
        MeasureLabel measure)
    {
        var size = measure(MarkText(mark));
        var at = fibreY <= otherFibreY ? System.Math.Max(0, fibreY - size.Height - 2) : System.Math.Min(fibreY + 2, panelHeight - size.Height);
        return new(mark.Symbol, mark.Index, mark.Figure, new Point2D(
            System.Math.Clamp(x - size.Width / 2, EdgeMargin, System.Math.Max(EdgeMargin, panelWidth - EdgeMargin - size.Width)),
            at));
    }

    private static string MarkText(StressMark mark) =>
        $"{mark.Symbol}{mark.Index} {mark.Figure}";

    /// <summary>
    /// Whether a label's box would cross the taken label's, measured from the taken
    /// label's own text; shared edges pass.
    /// </summary>
    private static bool Overlaps(DiagramLabel taken, double left, double top, Size size, MeasureLabel measure)
    {
        var bandSize = measure(taken.Text);
        return left < taken.Position.X + bandSize.Width
            && taken.Position.X < left + size.Width
            && top < taken.Position.Y + bandSize.Height
            && taken.Position.Y < top + size.Height;
    }

    /// <summary>The largest stress the figure reaches — the stress block's width scale.</summary>
    private static double StressReach(StrainForceDiagramData data)
    {
        var stresses = ProfileStresses(data);

        // Without a profile the block's own maximum stress sets the scale.
        var section = stresses is { Length: > 0 } profile ? profile.Max(System.Math.Abs) : data.StressBlock.MaxStress_MPa;
        // The checked demand and limit also widen the scale, so their marks fit in the block; the
        // 1e-9 floor keeps the divisions by this value finite.
        return System.Math.Max(data.CheckedStress is { } marks ? System.Math.Max(section, System.Math.Max(marks.Demand.Compression_MPa, marks.Limit.Compression_MPa)) : section, 1e-9);
    }

    /// <summary>Whether the largest stress rounds to zero at one decimal.</summary>
    private static bool PrintsAsZero(StrainForceDiagramData data)
    {
        var stresses = ProfileStresses(data);
        // Rounds to one decimal: 0.04 MPa prints as zero and hides the block; 0.06 does not.
        return System.Math.Round(stresses is { Length: > 0 } ? stresses.Max(System.Math.Abs) : System.Math.Abs(data.StressBlock.MaxStress_MPa), 1) == 0;
    }

    /// <summary>
    /// The fibre stresses: both from a linear profile, only the top (with its sign
    /// reversed) for a linear block without profile, none otherwise.
    /// </summary>
    private static (double? Top, double? Bottom) FibreStresses(StrainForceDiagramData data) =>
        data.StressBlock switch
        {
            { Profile: { } profile } => (profile.TopFiberStress_MPa, profile.BottomFiberStress_MPa),
            { Type: StressBlockType.Linear } block => (-block.MaxStress_MPa, null),
            _ => (null, null),
        };

    /// <summary>
    /// One fibre's stress label, centred on the stress's scaled x and placed outside
    /// the fibre, clamped into the panel.
    /// </summary>
    private static DiagramLabel? FibreLabel(
        double? stress_MPa,
        double baseX,
        double blockWidth,
        double fibreY,
        double otherFibreY,
        StrainForceDiagramData data,
        double panelWidth,
        double panelHeight,
        MeasureLabel measure)
    {
        if (stress_MPa is not { } value)
            return null;
        var text = FormatStress(value);
        var size = measure(text);
        // Tension-positive stress plots left of the base: base 40, stress −10 MPa, reach 20 and
        // block width 104 give 40 + 52 = 92, less half the label's width.
        var x = System.Math.Clamp(baseX - value / StressReach(data) * blockWidth - size.Width / 2, EdgeMargin, System.Math.Max(EdgeMargin, panelWidth - EdgeMargin - size.Width));
        var at = fibreY <= otherFibreY ? System.Math.Max(0, fibreY - size.Height - 2) : System.Math.Min(fibreY + 2, panelHeight - size.Height);

        return new(text, new(x, at));
    }

    /// <summary>The arrow figures from start to end; none for an arrow shorter than 1.</summary>
    private static IReadOnlyList<ArrowFigure> BuildArrowFigures(Point2D start, Point2D end, double zoom)
    {
        var dx = end.X - start.X;
        var dy = end.Y - start.Y;
        var length = System.Math.Sqrt(dx * dx + dy * dy);
        // Arrows shorter than 1 produce no figures.
        if (length < 1)
            return [];
        return ForceArrowsRenderer.BuildArrow(
            new Point2D((start.X + end.X) / 2, (start.Y + end.Y) / 2),
            new Point2D(dx / length, dy / length),
            length,
            ArrowHeadLength * zoom,
            ArrowHeadWidth * zoom,
            1,
            0);
    }

    // The stress block from the baseline: a linear profile (with the kink at the
    // topping interface), a rectangle, a parabolic-rectangular curve, or a triangle.
    private static SectionFigure.Path BuildStressBlockPath(
        StrainForceDiagramData data,
        double baseX,
        double blockWidth,
        double yTop,
        double scale)
    {
        var d = data.SectionDepth_mm;
        var blockDepth = data.StressBlock.BlockDepth_mm;
        var x = baseX + blockWidth;
        var yBase = MapDepthY(data, yTop, scale, 0);
        var yEnd = MapDepthY(data, yTop, scale, blockDepth);

        var profile = data.StressBlock.Profile;
        if (profile is not null)
        {
            var reach = StressReach(data);
            var horizontalScale = blockWidth / reach;
            // The profile's stresses plot with their sign reversed, so compression (negative here)
            // lies right of the base and tension left.
            var xTip = baseX - profile.TopFiberStress_MPa * horizontalScale;
            var xBase = baseX - profile.BottomFiberStress_MPa * horizontalScale;
            var yBase2 = MapDepthY(data, yTop, scale, 0);
            var yEnd2 = MapDepthY(data, yTop, scale, d);

            // The stress line kinks at the topping interface.
            Point2D[] interfaceStress = data.Interface is { } hinge
                ? [
                        new Point2D(baseX - hinge.StressBefore_MPa * horizontalScale, MapDepthY(data, yTop, scale, hinge.Depth_mm)),
                        new Point2D(baseX - hinge.StressAfter_MPa * horizontalScale, MapDepthY(data, yTop, scale, hinge.Depth_mm)),
                    ]
                : [];
            return new(
                [
                    new(baseX, yBase2),
                    new(xTip, yBase2), .. interfaceStress, new(xBase, yEnd2), new(baseX, yEnd2),
                ],
                IsClosed: true,
                IsFilled: true);
        }

        if (data.StressBlock.Type == StressBlockType.Rectangular)
        {
            return new(
                [new(x, yBase), new(baseX, yBase), new(baseX, yEnd), new(x, yEnd)],
                IsClosed: true,
                IsFilled: true);
        }

        if (data.StressBlock.Type == StressBlockType.ParabolicRectangular && data.StressBlock.CurvePoints is { Count: > 0 } curve)
        {
            var points = new List<Point2D>(3 + curve.Count - 1)
            {
                new(x, yBase),
                new(baseX, yBase),
                new(baseX, yEnd),
            };
            // The curve is walked from its last point back to index 1, y taken as a fraction of
            // the block depth and stress as a fraction of the block width; index 0 is not added,
            // and the path closes back to (x, yBase).
            for (var i = curve.Count - 1; i >= 1; i--)
            {
                (var y, var stress) = curve[i];
                points.Add(new(baseX + stress * blockWidth, yBase + y * (yEnd - yBase)));
            }

            return new([.. points], IsClosed: true, IsFilled: true);
        }

        // Without a checked stress the triangle spans the whole block width; with one it is scaled
        // by MaxStress / StressReach, the scale the marks use.
        return new(
            [
                new(baseX, yBase),
                new(data.CheckedStress is null ? x : baseX + data.StressBlock.MaxStress_MPa / StressReach(data) * blockWidth, yBase),
                new(baseX, yEnd),
            ],
            IsClosed: true,
            IsFilled: true);
    }

    /// <summary>The depth where the strain line crosses zero inside the section, if any.</summary>
    private static double? ZeroStrainDepth(ZalroNo.Section.Core.Models.StrainForceDiagramData data)
    {
        // With a topping interface the strain line has a kink there, so each of its
        // pieces is checked in turn.
        var epsilon = data.Interface is { } hinge
            ? new (double Depth, double Strain)[]
            {
                (0, data.Strains.ε_top),
                (hinge.Depth_mm, hinge.StrainBefore),
                (hinge.Depth_mm, hinge.StrainAfter),
                (data.SectionDepth_mm, data.Strains.ε_bottom),
            }
            : new (double Depth, double Strain)[]
            {
                (0, data.Strains.ε_top),
                (data.SectionDepth_mm, data.Strains.ε_bottom),
            };
        for (var i = 1; i < epsilon.Length; i++)
        {
            var upper = epsilon[i - 1];
            var lower = epsilon[i];
            // Pieces whose ends share a sign or touch zero (product 0) are skipped, and so is the
            // zero-length step at the interface, where both ends sit at the same depth.
            if (upper.Strain * lower.Strain >= 0 || lower.Depth <= upper.Depth)
                continue;
            // Linear interpolation to zero strain: a strain of 0.0035 at depth 0 and −0.0015 at
            // 500 mm gives 0 + 500 · 0.0035 / 0.005 = 350 mm.
            var depth = upper.Depth + (lower.Depth - upper.Depth) * upper.Strain
                / (upper.Strain - lower.Strain);
            if (depth > 0 && depth < data.SectionDepth_mm)
                return depth;
        }

        return null;
    }

    /// <summary>
    /// Per mille with the sign reversed: 0.0035 prints as "-3.50", −0.0021 as "+2.10".
    /// </summary>
    private static string FormatStrain(double compressionPositiveStrain) =>
        Signed(System.Math.Round(-compressionPositiveStrain * 1000, 2), "F2");

    private static string FormatStress(double tensionPositiveStress_MPa) =>
        FormatStressFigure(tensionPositiveStress_MPa) + " MPa";

    /// <summary>The stress with no unit.</summary>
    private static string FormatStressFigure(double tensionPositiveStress_MPa) =>
        Signed(System.Math.Round(tensionPositiveStress_MPa, 1), "F1");

    /// <summary>Sign-prefixed fixed-point number.</summary>
    private static string Signed(double value, string format) => value switch
    {
        > 0 => "+" + value.ToString(format, System.Globalization.CultureInfo.InvariantCulture),
        < 0 => value.ToString(format, System.Globalization.CultureInfo.InvariantCulture),
        _ => 0.0.ToString(format, System.Globalization.CultureInfo.InvariantCulture),
    };

    /// <summary>
    /// Places each force label just right of its arrow's far end, vertically centred
    /// on the arrow, then nudges the column so no two labels overlap.
    /// </summary>
    private static IReadOnlyList<Point2D> ResolveForceLabels(
        IReadOnlyList<ArrowSpec> arrows,
        double panelWidth,
        double panelHeight,
        MeasureLabel measure,
        double vGap = VGap,
        double topClearance = 0)
    {
        if (arrows.Count == 0)
            return [];
        var rects = new List<LabelRect>(arrows.Count);
        for (var i = 0; i < arrows.Count; i++)
        {
            var arrow = arrows[i];
            var size = measure(arrow.Label);

            // Just right of the arrow's right end, clamped into the panel.
            var x = System.Math.Clamp(
                System.Math.Max(arrow.Start.X, arrow.End.X) + LabelGap,
                EdgeMargin,
                System.Math.Max(EdgeMargin, panelWidth - EdgeMargin - size.Width));
            rects.Add(new()
            {
                ArrowIndex = i,
                X = x,
                Y = arrow.End.Y - size.Height / 2,
                W = size.Width,
                H = size.Height,
            });
        }
        NudgeVertically(rects, panelHeight, vGap, topClearance);
        var labelPositions = new Point2D[arrows.Count];
        // NudgeVertically reorders the list, so positions go back by ArrowIndex to keep them
        // aligned with the arrows.
        foreach (var rect in rects)
            labelPositions[rect.ArrowIndex] = new(rect.X, rect.Y);
        return labelPositions;
    }

    /// <summary>
    /// Pushes overlapping labels down, then lifts a column that runs past the panel's
    /// bottom back up, no higher than the top clearance when the column fits below it.
    /// </summary>
    private static void NudgeVertically(List<LabelRect> group, double panelHeight, double vGap = VGap, double topClearance = 0)
    {
        if (group.Count < 2)
            return;
        // After sorting by Y each label's top is pushed to at least the previous label's bottom
        // plus vGap: heights 14 at Y 100 and 105 with vGap 2 move the second to 116.
        group.Sort((a, b) => a.Y.CompareTo(b.Y));
        for (var i = 1; i < group.Count; i++)
        {
            var clearBelow = group[i - 1].Bottom + vGap;
            if (group[i].Y < clearBelow)
                group[i].Y = clearBelow;
        }

        // Overflow is measured against the panel's bottom less EdgeMargin.
        var overflow = group[^1].Bottom - (panelHeight - EdgeMargin);
        if (overflow > 0)
        {
            var columnHeight = group[^1].Bottom - group[0].Y;

            // The clearance under the top fibre label is honoured only when the whole column still
            // fits below it; otherwise the column may rise to 0.
            var minTop = topClearance > 0 && topClearance + columnHeight <= panelHeight - EdgeMargin ? topClearance : 0;
            // The lift never exceeds the overflow and never puts the first label above minTop, so
            // a column taller than the panel still runs past the bottom.
            var shift = System.Math.Min(overflow, System.Math.Max(0, group[0].Y - minTop));
            foreach (var rect in group)
                rect.Y -= shift;
        }
    }

    /// <summary>Moves the two fibre labels clear of the force labels in the stacked layout.</summary>
    private static (DiagramLabel? Top, DiagramLabel? Bottom, IReadOnlyList<Point2D> ArrowPositions) SeparateStackedFibreAndForceLabels(
        DiagramLabel? topLabel,
        DiagramLabel? bottomLabel,
        IReadOnlyList<ArrowSpec> specs,
        IReadOnlyList<Point2D> positions,
        double panelWidth,
        MeasureLabel measure)
    {
        var updated = positions.ToArray();
        // The top label is handled first, and both calls move force labels in the shared array, so
        // the bottom label sees the top one's moves.
        topLabel = MoveDownForArrows(topLabel, specs, updated, panelWidth, measure);
        bottomLabel = MoveDownForArrows(bottomLabel, specs, updated, panelWidth, measure);
        return (topLabel, bottomLabel, updated);
    }

    /// <summary>
    /// Moves a fibre label left of each force label it overlaps; if they still
    /// overlap, the force label moves right of the fibre label.
    /// </summary>
    private static DiagramLabel? MoveDownForArrows(
        DiagramLabel? fibre,
        IReadOnlyList<ArrowSpec> specs,
        Point2D[] updated,
        double panelWidth,
        MeasureLabel measure)
    {
        if (fibre is null)
            return null;

        var size = measure(fibre.Text);
        (double Left, double Top, double Width, double Height) fibreBox = (fibre.Position.X, fibre.Position.Y, size.Width, size.Height);
        for (var i = 0; i < specs.Count; i++)
        {
            var labelSize = measure(specs[i].Label);
            if (!Collides(fibreBox, updated[i], labelSize))
                continue;

            // The fibre label moves to the left of the force label, never closer than EdgeMargin
            // to the panel's edge.
            var x = System.Math.Max(EdgeMargin, updated[i].X - LabelGap - size.Width);
            fibre = fibre with { Position = fibre.Position with { X = x } };
            fibreBox = (fibre.Position.X, fibre.Position.Y, size.Width, size.Height);
            if (!Collides(fibreBox, updated[i], labelSize))
                continue;

            var maxX = System.Math.Max(EdgeMargin, panelWidth - EdgeMargin - labelSize.Width);
            // If moving left did not clear it, the force label moves past the fibre label instead,
            // capped at the panel's right edge, so an overlap can remain.
            var flippedX = System.Math.Min(maxX, fibre.Position.X + size.Width + LabelGap);
            updated[i] = updated[i] with { X = flippedX };
        }

        return fibre;
    }

    /// <summary>Width of the tension lobe left of the baseline: the largest positive profile stress at the block's scale.</summary>
    private static double TensionLobeWidth(StrainForceDiagramData data, double blockWidth) =>
        data.StressBlock.Profile is not null
            ? System.Math.Max(0, ProfileStresses(data).Max()) / StressReach(data) * blockWidth
            : 0;

    /// <summary>The linear stress profile's values: both fibres plus the two values at the topping interface.</summary>
    private static double[] ProfileStresses(StrainForceDiagramData data) =>
        data.StressBlock.Profile is { } profile
            ? data.Interface is { } hinge
                ? [profile.TopFiberStress_MPa, hinge.StressBefore_MPa, hinge.StressAfter_MPa, profile.BottomFiberStress_MPa]
                : [profile.TopFiberStress_MPa, profile.BottomFiberStress_MPa]
            : [];

    /// <summary>The strain line's largest absolute value: both fibres and the two values at the topping interface.</summary>
    private static double LargestStrain(StrainForceDiagramData data) =>
        data.Interface is { } hinge
            ? new[] { data.Strains.ε_top, hinge.StrainBefore, hinge.StrainAfter, data.Strains.ε_bottom }.Max(System.Math.Abs)
            : System.Math.Max(System.Math.Abs(data.Strains.ε_top), System.Math.Abs(data.Strains.ε_bottom));

    private sealed class LabelRect
    {
        /// <summary>
        /// A mutable class rather than a struct, so the shifts in NudgeVertically land in the
        /// list's own items.
        /// </summary>
        public required int ArrowIndex;

        public double X;

        public double Y;

        public double W;

        public double H;

        public double Bottom => Y + H;
    }
}
