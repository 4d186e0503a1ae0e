/*
 * Turns a section's internal forces into zoom-aware arrow, circle and arc glyphs around the
 * elastic centroid, with value labels kept apart from each other and from obstacles. Build sizes
 * every glyph in world units by dividing pixel constants by zoom, lays the moment and shear pairs
 * out along the two axes, then hands the model to ResolveLabels. ResolveLabels sizes a chip for
 * each visible label and feeds the chips, glyph rectangles and caller obstacles to
 * LabelLayoutEngine. It reseats chips stuck on caller obstacles and solves again, then adds leader
 * lines for chips that drifted far from their seat and records the final chip bounds. BuildArrow
 * and ChipFitExtents are public, and the indicator builders and formatters are internal, so they
 * can also be called on their own.
 */
using System.Globalization;
using System.Windows;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.UI.Visualization;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Holds no mutable state; every member is static, so calls can run in any order.
/// </summary>
public static class ForceArrowsRenderer
{
    /// <summary>
    /// Floor on an arrow's length as a fraction of the longest: a force at 10% of the largest still
    /// draws at 30% of maxArrowLength.
    /// </summary>
    private const double MinRatio = 0.30;
    /// <summary>
    /// The longest arrow is half the smaller side of the content bounds.
    /// </summary>
    private const double MaxArrowFraction = 0.50;
    private const double LabelPadPx = 4.0;
    private const double ColinearPairGapPx = 4.0;

    /// <summary>
    /// Head sizes are on-screen pixels; Build divides them by zoom and caps them by a share of the
    /// shortest non-zero arrow.
    /// </summary>
    private const double HeadLenPx = 12.0;
    private const double HeadHalfWidthPx = 3.5;
    private const double InterHeadGapPx = 2.0;

    /// <summary>
    /// N circle radius in pixels, capped at 8% of maxArrowLength (see Build).
    /// </summary>
    private const double NRadiusPx = 14.0;
    private const double NRadiusBoundsFraction = 0.08;
    private const double HeadShortestArrowFraction = 0.15;

    /// <summary>
    /// The torsion arc radius is 1.6 times the N radius, so the arc sits outside the circle when
    /// both are drawn.
    /// </summary>
    private const double TorsionRadiusFactor = 1.6;
    private const int TorsionArcSegments = 18;
    /// <summary>
    /// The arc covers 270 degrees starting at -45 degrees, leaving a quarter-turn opening.
    /// </summary>
    private const double TorsionSweepRadians = Math.PI * 1.5;
    private const double TorsionStartRadians = -Math.PI / 4.0;

    /// <summary>
    /// Labels hide when the longest non-zero arrow would be shorter than this many screen pixels.
    /// </summary>
    private const double LabelHideOnScreenLengthPx = 30.0;
    /// <summary>
    /// Chip width is estimated as character count times this, never below LabelMinWidthPx.
    /// </summary>
    private const double LabelCharWidthPx = 7.0;
    private const double LabelMinWidthPx = 30.0;
    private const double LabelHeightPx = 16.0;
    /// <summary>
    /// Distance in pixels from the label point to the chip's max-Y edge; ChipRect and
    /// LabelPositionOfChipAt apply it in opposite directions.
    /// </summary>
    private const double ChipAnchorOffsetPx = 7.0;

    private static readonly Point2D AxisHorizontal = new(1.0, 0.0);
    private static readonly Point2D AxisVertical = new(0.0, 1.0);

    /// <summary>
    /// Label layout tuning in pixels, scaled by inverse zoom before use: drift limit, spacing
    /// between chips, gap between a glyph and a reseated chip, drift beyond which a leader is
    /// drawn, and leader insets.
    /// </summary>
    private const double LabelMaxDriftPx = 80.0;
    private const double LabelMinSeparationPx = 4.0;
    private const double LabelSlotGapPx = 6.0;
    private const double LeaderThresholdPx = 28.0;
    private const double LeaderEndInsetPx = 4.0;
    private const double LeaderStartInsetPx = 10.0;

    /// <summary>
    /// Returns an empty model carrying only the axis subscripts when there is no centroid, the
    /// content bounds are empty or visibility is None. Otherwise every field of the returned model
    /// is filled, hidden arrows included.
    /// </summary>
    public static ForceArrowsRenderModel Build(ForceArrowsInput input)
    {
        if (input.ElasticCentroid is not { } rawCentroid || input.ContentBounds.IsEmpty || input.Visibility == ForceArrowVisibility.None)
            return ForceArrowsRenderModel.Empty with
            {
                Mx = ForceArrowsRenderModel.Empty.Mx with { Subscript = input.HorizontalAxisSubscript },
                My = ForceArrowsRenderModel.Empty.My with { Subscript = input.VerticalAxisSubscript },
                Vx = ForceArrowsRenderModel.Empty.Vx with { Subscript = input.HorizontalAxisSubscript },
                Vy = ForceArrowsRenderModel.Empty.Vy with { Subscript = input.VerticalAxisSubscript },
            };

        Point2D c = rawCentroid;
        Rect2D bounds = input.ContentBounds;
        // A zoom that is zero, negative or NaN falls back to 1, so the divisions below stay
        // finite.
        double zoomActual = input.Zoom > 0 ? input.Zoom : 1.0;
        double inverseZoom = 1.0 / zoomActual;
        // Example: bounds of 400 by 200 give a maxArrowLength of 100 world units.
        double maxArrowLength = Math.Min(bounds.Width, bounds.Height) * MaxArrowFraction;
        double labelOffsetInstant = LabelPadPx / zoomActual;

        var forces = input.Forces;

        // Scale the axial and torsion glyphs to on-screen (zoom-independent) sizes
        // by dividing each per-arrow pixel constant by the zoom factor, capped by
        // a fraction of the section bounds.
        double instantN_R = Math.Min(NRadiusPx / zoomActual, maxArrowLength * NRadiusBoundsFraction);
        // With the 100-unit example at zoom 1, the N radius is min(14, 8) = 8 and the torsion
        // radius is 12.8.
        double instantTorsionR = instantN_R * TorsionRadiusFactor;

        bool nVisible = input.Visibility is ForceArrowVisibility.Glyphs or ForceArrowVisibility.All
                        && forces.N_kN != 0;
        bool tVisible = input.Visibility == ForceArrowVisibility.All
                        && forces.T_kNm != 0;

        // nBound is the radius of the largest centroid glyph that will be drawn (0 when neither is
        // drawn). It becomes part of the space kept clear between colinear arrow pairs.
        double nBound = 0;
        if (nVisible) nBound = Math.Max(nBound, instantN_R);
        if (tVisible) nBound = Math.Max(nBound, instantTorsionR);

        // Only moments and shears drive arrow scaling; N and T have fixed-size glyphs.
        double maxMag = Math.Max(
            Math.Max(Math.Abs(forces.Mx_kNm), Math.Abs(forces.My_kNm)),
            Math.Max(Math.Abs(forces.Vx_kN), Math.Abs(forces.Vy_kN)));

        // Maps a force to a length proportional to the largest magnitude, floored at MinRatio.
        // Zero values and a zero or NaN maxMag get the full length, but zero-valued arrows are not
        // drawn because visibility requires a non-zero value. Example: maxMag 50 and value 10 give
        // max(0.2, 0.3) = 0.3 of the maximum.
        double LengthOf(double value) {
            if (!(maxMag > 0) || value == 0) return maxArrowLength;
            return maxArrowLength * Math.Max(Math.Abs(value) / maxMag, MinRatio);
        }

        double mxLength = LengthOf(forces.Mx_kNm);
        double myLength = LengthOf(forces.My_kNm);
        double vxLength = LengthOf(forces.Vx_kN);
        double vyLength = LengthOf(forces.Vy_kN);

        // Takes the shortest length among non-zero arrows only, so a zero force's full default
        // length does not affect head size. With no non-zero arrow it falls back to
        // maxArrowLength.
        double minFinite = double.PositiveInfinity;
        if (forces.Mx_kNm != 0) minFinite = Math.Min(minFinite, mxLength);
        if (forces.My_kNm != 0) minFinite = Math.Min(minFinite, myLength);
        if (forces.Vx_kN != 0) minFinite = Math.Min(minFinite, vxLength);
        if (forces.Vy_kN != 0) minFinite = Math.Min(minFinite, vyLength);
        if (double.IsPositiveInfinity(minFinite)) minFinite = maxArrowLength;

        // Heads are capped to fractions of the shortest arrow so a short arrow is not all head.
        // Example: a shortest arrow of 30 at zoom 1 gives a cap of 4.5, so head length 4.5, half
        // width min(3.5, 1.8) = 1.8 and gap min(2, 0.9) = 0.9.
        double shortestArrowLength = minFinite * HeadShortestArrowFraction;
        double instantHeadLen = Math.Min(HeadLenPx / zoomActual, shortestArrowLength);
        double instantHeadHalfWidth = Math.Min(HeadHalfWidthPx / zoomActual, shortestArrowLength * 0.40);
        double instantGap = Math.Min(InterHeadGapPx / zoomActual, shortestArrowLength * 0.20);

        // Each visibility mode enables a subset of glyph kinds; All enables all four.
        bool showMoments = input.Visibility is ForceArrowVisibility.MomentsOnly or ForceArrowVisibility.All;
        bool showShears = input.Visibility is ForceArrowVisibility.ShearsOnly or ForceArrowVisibility.All;
        bool showAxials = input.Visibility is ForceArrowVisibility.Glyphs or ForceArrowVisibility.All;
        bool showTorsion = input.Visibility == ForceArrowVisibility.All;

        // Hide pixel-size labels when the longest non-zero arrow is too short on screen.
        double maxLengthPx = 0;
        if (forces.Mx_kNm != 0) maxLengthPx = Math.Max(maxLengthPx, mxLength);
        if (forces.My_kNm != 0) maxLengthPx = Math.Max(maxLengthPx, myLength);
        if (forces.Vx_kN  != 0) maxLengthPx = Math.Max(maxLengthPx, vxLength);
        if (forces.Vy_kN  != 0) maxLengthPx = Math.Max(maxLengthPx, vyLength);

        // maxLengthPx holds world units; multiplying by zoom gives screen pixels. Example: a
        // longest arrow of 100 at zoom 0.25 is 25 px, under 30, so every label is hidden, N and T
        // included. With no non-zero arrow, labels stay enabled.
        bool shouldHidePixelLabels = maxLengthPx > 0 && maxLengthPx * zoomActual < LabelHideOnScreenLengthPx;
        bool mxLabel = !shouldHidePixelLabels;
        bool myLabel = !shouldHidePixelLabels;
        bool vxLabel = !shouldHidePixelLabels;
        bool vyLabel = !shouldHidePixelLabels;

        // Per-arrow visibility — should the arrow be drawn at all?
        bool mxVisible = showMoments && forces.Mx_kNm != 0;
        bool vxVisible = showShears  && forces.Vx_kN  != 0;
        bool myVisible = showMoments && forces.My_kNm != 0;
        bool vyVisible = showShears  && forces.Vy_kN  != 0;

        // Gap kept on each side of the centroid when both arrows of a pair show: label padding
        // plus room for the N or T glyph.
        double extraForArrowsAndWhatNot = LabelPadPx / zoomActual + nBound;

        // Mx and Vx share the horizontal axis. When both are visible, their centres move apart so
        // that Mx ends extraForArrowsAndWhatNot left of the centroid and Vx starts the same
        // distance to its right; a lone arrow stays centred. My moves toward +Y only when Vy
        // shows, and Vy toward -Y only when My shows.
        Point2D mxAnchor = new(c.X - (vxVisible ? mxLength / 2.0 + extraForArrowsAndWhatNot : 0), c.Y);
        Point2D vxAnchor = new(c.X + (mxVisible ? vxLength / 2.0 + extraForArrowsAndWhatNot : 0), c.Y);
        Point2D myAnchor = new(c.X, c.Y + (vyVisible ? myLength / 2.0 + extraForArrowsAndWhatNot : 0));
        Point2D vyAnchor = new(c.X, c.Y - (myVisible ? vyLength / 2.0 + extraForArrowsAndWhatNot : 0));

        // Moments get two heads. The label goes past the outer left end when Vx shares the axis,
        // otherwise past the +X end.
        ArrowVisual mxBox = BuildArrowVisual(
            id: "Mx",
            letter: "M",
            subscript: input.HorizontalAxisSubscript,
            value: forces.Mx_kNm,
            format: FormatMomentValue,
            anchor: mxAnchor,
            axis: AxisHorizontal,
            length: mxLength,
            ah: instantHeadLen,
            hw: instantHeadHalfWidth,
            gap: instantGap,
            headCount: 2,
            isVisible: mxVisible,
            isLabelVisible: mxLabel,
            labelOffset: new Point2D(vxVisible ? -(mxLength / 2.0 + labelOffsetInstant) : (mxLength / 2.0 + labelOffsetInstant), 0),
            inverseZoom: inverseZoom);

        // My's label always sits past its +Y end, which is its outer end when Vy is drawn on the
        // -Y side.
        ArrowVisual myBox = BuildArrowVisual(
            id: "My",
            letter: "M",
            subscript: input.VerticalAxisSubscript,
            value: forces.My_kNm,
            format: FormatMomentValue,
            anchor: myAnchor,
            axis: AxisVertical,
            length: myLength,
            ah: instantHeadLen, hw: instantHeadHalfWidth, gap: instantGap,
            headCount: 2,
            isVisible: myVisible,
            isLabelVisible: myLabel,
            labelOffset: new Point2D(0, myLength / 2.0 + labelOffsetInstant),
            inverseZoom: inverseZoom);

        // Shears draw one head with no inter-head gap. Vx's label sits past its +X end, which is
        // the outer end when paired.
        ArrowVisual vxBox = BuildArrowVisual(
            id: "Vx",
            letter: "V",
            subscript: input.HorizontalAxisSubscript,
            value: forces.Vx_kN,
            format: FormatShearValue,
            anchor: vxAnchor,
            axis: AxisHorizontal,
            length: vxLength,
            ah: instantHeadLen, hw: instantHeadHalfWidth, gap: 0,
            headCount: 1,
            isVisible: vxVisible,
            isLabelVisible: vxLabel,
            labelOffset: new Point2D(vxLength / 2.0 + labelOffsetInstant, 0),
            inverseZoom: inverseZoom);

        // Vy's label goes past its -Y (outer) end when My shares the axis, otherwise past its +Y
        // end.
        ArrowVisual vyBox = BuildArrowVisual(
            id: "Vy",
            letter: "V",
            subscript: input.VerticalAxisSubscript,
            value: forces.Vy_kN,
            format: FormatShearValue,
            anchor: vyAnchor,
            axis: AxisVertical,
            length: vyLength,
            ah: instantHeadLen, hw: instantHeadHalfWidth, gap: 0,
            headCount: 1,
            isVisible: vyVisible,
            isLabelVisible: vyLabel,
            labelOffset: new Point2D(0, myVisible ? -(vyLength / 2.0 + labelOffsetInstant) : vyLength / 2.0 + labelOffsetInstant),
            inverseZoom: inverseZoom);

        // Same value as instantN_R above.
        double instantN = Math.Min(NRadiusPx / zoomActual, maxArrowLength * NRadiusBoundsFraction);

        // Positive N draws a circle with a small inner figure; negative N draws a crossed circle
        // (see BuildNormalForceIndicator).
        bool nDrawn = showAxials && forces.N_kN != 0;
        IReadOnlyList<ArrowFigure> nIndicator = !nDrawn
            ? []
            : BuildNormalForceIndicator(c, instantN, forces.N_kN > 0);

        // N's label sits diagonally off the circle, offset by radius plus padding on both axes;
        // its value carries an explicit plus sign when positive.
        ArrowVisual nBox = new(
            VariableLetter: "N",
            Subscript: string.Empty,
            ValueText: nDrawn ? FormatNormalValue(forces.N_kN) : string.Empty,
            IsVisible: nDrawn,
            IsLabelVisible: !shouldHidePixelLabels,
            Figures: nIndicator,
            LabelPosition: new Point2D(c.X + instantN + labelOffsetInstant, c.Y + instantN + labelOffsetInstant), StrokeThickness: inverseZoom, LabelScaleX: inverseZoom, LabelScaleY: -inverseZoom, LeaderStart: null, LeaderEnd: null, Id: "N", LabelBounds: null);

        double instantTorsionLength = instantN * TorsionRadiusFactor;
        bool tDrawn = showTorsion && forces.T_kNm != 0;
        IReadOnlyList<ArrowFigure> tIndicator = !tDrawn
            ? []
            : BuildTorsionArc(c, instantTorsionLength, instantHeadLen, instantHeadHalfWidth, isPositive: forces.T_kNm > 0);

        // 0.7071 is about 1/√2, so the T label lands on the diagonal (x decreasing, y increasing)
        // at a distance of arc radius plus padding from the centroid.
        double instantTAnchorOffset = (instantTorsionLength + labelOffsetInstant) * 0.7071;
        ArrowVisual tBox = new(
            VariableLetter: "T",
            Subscript: string.Empty,
            ValueText: tDrawn ? FormatMomentValue(forces.T_kNm) : string.Empty,
            IsVisible: tDrawn,
            IsLabelVisible: !shouldHidePixelLabels,
            Figures: tIndicator,
            LabelPosition: new Point2D(c.X - instantTAnchorOffset, c.Y + instantTAnchorOffset), StrokeThickness: inverseZoom, LabelScaleX: inverseZoom, LabelScaleY: -inverseZoom, LeaderStart: null, LeaderEnd: null, Id: "T", LabelBounds: null);

        // The arrows are final here; ResolveLabels changes only label positions, leaders and label
        // bounds.
        return ResolveLabels(new ForceArrowsRenderModel(mxBox, myBox, vxBox, vyBox, nBox, tBox), input, c, zoomActual);
    }

    /// <summary>
    /// Labels that never move keep their Build position. Moved, pinned or reseated labels get a new
    /// position, plus a leader when they drift past LeaderThresholdPx. Every sized label gets
    /// LabelBounds.
    /// </summary>
    private static ForceArrowsRenderModel ResolveLabels(
        ForceArrowsRenderModel model,
        ForceArrowsInput input,
        Point2D elasticCentroid,
        double zoom)
    {
        double inverseZoom = 1.0 / zoom;

        (string Id, ArrowVisual Box)[] entries =
        [
            ("Mx", model.Mx),
            ("My", model.My),
            ("Vx", model.Vx),
            ("Vy", model.Vy),
            ("N", model.N),
            ("T", model.T),
        ];

        // Phase-1 inputs: auto-placed labels are Floating chips; the engine slides
        // them clear of everything the user has pinned. A caller-supplied glyph
        // leader wins over the auto pick and moves the chip as a Fixed seat.
        var glyphLeaders = input.LabelOverrides;
        bool hasLeaders = glyphLeaders is { Count: > 0 };
        // Counts the labels that will be sized; the count is used only as collection capacity.
        int visibleCount = 0;
        foreach ((_, ArrowVisual box) in entries){
            if (box.IsVisible && box.IsLabelVisible) visibleCount++;
        }

        var labelBoxes = new List<LabelBox>(visibleCount);
        var obstacles = new List<Rect>(visibleCount);
        var anchors = new Dictionary<string, Point2D>(visibleCount);
        var autoAnchors = new Dictionary<string, Point2D>(visibleCount);
        var figuresById = new Dictionary<string, IReadOnlyList<ArrowFigure>>(visibleCount);
        var sizesByVariable = new Dictionary<string, (double W, double H)>(visibleCount);
        var glyphBoundsById = new Dictionary<string, Rect>(visibleCount);

        foreach ((string id, ArrowVisual box) in entries)
        {
            if (!box.IsVisible || !box.IsLabelVisible) continue;

            // Chip size is a character-count estimate in pixels converted to world units. Example:
            // 11 characters give 77 px, which at zoom 2 is 38.5 by 8 world units.
            double labelW = Math.Max((box.VariableLetter.Length + box.Subscript.Length + box.ValueText.Length) * LabelCharWidthPx, LabelMinWidthPx) * inverseZoom;
            double labelH = LabelHeightPx * inverseZoom;
            sizesByVariable[id] = (labelW, labelH);

            // A label whose id has an override is placed at the override point and marked Pinned;
            // all others start at their Build position as Mobile.
            bool pinned = glyphLeaders != null && glyphLeaders.TryGetValue(id, out _);
            Point2D anchorPoint = pinned
                ? glyphLeaders![id]
                : box.LabelPosition;

            anchors[id] = anchorPoint;
            // The chip is the rectangle handed to the engine; its min corner is also its desired
            // anchor.
            Rect2D chip = ChipRect(anchorPoint, labelW, labelH, inverseZoom);
            labelBoxes.Add(new LabelBox(
                Id: id,
                Bounds: new Rect(chip.X, chip.Y, chip.Width, chip.Height),
                DesiredAnchor: new Point(chip.X, chip.Y),
                Mobility: pinned ? LabelMobility.Pinned : LabelMobility.Mobile,
                MaxDriftPx: LabelMaxDriftPx * inverseZoom));

            // Visible glyphs with non-degenerate bounds are added to the obstacle list passed to
            // the engine. Their centre is kept as the drift reference for pinned labels.
            if (TryComputeFigureBounds(box.Figures, out Rect glyphRect))
            {
                obstacles.Add(glyphRect);
                glyphBoundsById[id] = glyphRect;
                autoAnchors[id] = new Point2D((glyphRect.Left + glyphRect.Right) * 0.5, (glyphRect.Top + glyphRect.Bottom)  * 0.5);
                figuresById[id] = box.Figures;
            }
        }

        // Caller obstacles visible at this zoom are added next to the glyph rects
        // so labels don't paint over the centroid dot or the selection handle.
        var obstacleRect = new List<Rect>(input.Obstacles.Count);
        foreach (var obstacle in input.Obstacles)
        {
            if (!obstacle.IsDrawnAt(zoom)) continue;
            Rect2D o = obstacle.At(zoom);
            obstacleRect.Add(new Rect(o.X, o.Y, o.Width, o.Height));
        }
        // obstacleRect stays a separate list because the reseating pass treats only caller
        // obstacles as fixed boxes.
        obstacles.AddRange(obstacleRect);

        var current = model;

        // With no sized labels, the model comes back unchanged.
        if (visibleCount > 0)
        {
            Rect2D bounds = input.ContentBounds;
            // The canvas is the content bounds grown by half their size on every side: same
            // centre, twice the width and height.
            var canvas = new Rect(bounds.X - bounds.Width * 0.5, bounds.Y - bounds.Height * 0.5, bounds.Width * 2.0, bounds.Height * 2.0);

            var engineInput = new LabelLayoutInput(
                Labels: labelBoxes,
                Obstacles: obstacles,
                Canvas: canvas,
                MaxIterations: 24,
                MinSeparationPx: LabelMinSeparationPx * inverseZoom,
                StepSize: 0.5);

            var placements = LabelLayoutEngine.Solve(engineInput);

            // Pass 3: a chip whose seed lands on a fixed obstacle is reseated
            // into the first 6 px slot around its glyph that's clear of
            // everything, moved chips included.
            var collisionSeated = SeatsClearOfFixedObstacles(
                placements, engineInput, obstacleRect, glyphBoundsById,
                entries.Select(e => e.Id).ToArray(), slotGap: LabelSlotGapPx * inverseZoom);
            // Reseated chips get their anchor moved to the new seat. The engine then runs again
            // with those chips starting there, so the second solve starts from the reseated
            // layout.
            if (collisionSeated.Count > 0)
            {
                foreach (var (id, chipMinCorner) in collisionSeated)
                    anchors[id] = LabelPositionOfChipAt(chipMinCorner, sizesByVariable[id].H, inverseZoom);
                engineInput = engineInput with
                {
                    Labels = labelBoxes.Select(label =>
                        collisionSeated.TryGetValue(label.Id, out Point2D pt)
                            ? label with
                            {
                                Bounds = new Rect(new Point(pt.X, pt.Y), label.Bounds.Size),
                                DesiredAnchor = new Point(pt.X, pt.Y),
                            }
                            : label).ToArray(),
                };
                placements = LabelLayoutEngine.Solve(engineInput);
            }

            // Leader sizes are pixel constants converted to world units.
            double thresholdPx = LeaderThresholdPx * inverseZoom;
            double chipGap = LabelMinSeparationPx * inverseZoom;
            double startInset = LeaderStartInsetPx * inverseZoom;
            Point2D centroid = elasticCentroid;

            foreach (LabelPlacement p in placements)
            {
                // Only labels that moved, are pinned or were reseated are updated; the rest keep
                // their Build position and get no leader.
                bool pinnedPlacement = hasLeaders && glyphLeaders!.ContainsKey(p.Id);
                if (!p.MovedFromDesired && !pinnedPlacement && !collisionSeated.ContainsKey(p.Id))
                    continue;

                // Turns the placed chip corner back into a label point, using the same offset
                // ChipRect applied.
                Point2D resolvedLabelMinCorner = LabelPositionOfChipAt(new Point2D(p.Position.X, p.Position.Y), sizesByVariable[p.Id].H, inverseZoom);

                Point2D? leaderStart = null;
                Point2D? leaderEnd   = null;
                // All three lookups succeed only for labels with glyph bounds; a label without
                // them can move but gets no leader.
                if (anchors.TryGetValue(p.Id, out Point2D autoAnchor) && autoAnchors.TryGetValue(p.Id, out Point2D autoMidpoint) && figuresById.TryGetValue(p.Id, out IReadOnlyList<ArrowFigure>? figures))
                {
                    // Drift is measured from the glyph centre for pinned labels and from the seat
                    // otherwise. A reseated label's anchor was already moved to its slot, so only
                    // drift beyond that slot counts.
                    double dx = pinnedPlacement ? resolvedLabelMinCorner.X - autoMidpoint.X : resolvedLabelMinCorner.X - autoAnchor.X;
                    double dy = pinnedPlacement ? resolvedLabelMinCorner.Y - autoMidpoint.Y : resolvedLabelMinCorner.Y - autoAnchor.Y;
                    // Leaders appear only past 28 screen pixels of drift.
                    if (Math.Sqrt(dx * dx + dy * dy) > thresholdPx)
                    {
                        Point2D resolvedStart = ComputeLeaderAnchor(
                            p.Id,
                            figures,
                            centroid,
                            resolvedLabelMinCorner,
                            startInset);
                        // The leader end stops chipGap short of the label point along the
                        // start-to-label line. Example: start (0,0) and label (30,40) at zoom 1
                        // give length 50, unit vector (0.6, 0.8) and end (27.6, 36.8).
                        double vx = resolvedLabelMinCorner.X - resolvedStart.X;
                        double vy = resolvedLabelMinCorner.Y - resolvedStart.Y;
                        double len = Math.Sqrt(vx * vx + vy * vy);
                        if (len > 0)
                        {
                            double ux = vx / len;
                            double uy = vy / len;
                            leaderStart = resolvedStart;
                            leaderEnd = new Point2D(resolvedLabelMinCorner.X - ux * chipGap, resolvedLabelMinCorner.Y - uy * chipGap);
                        }
                    }
                }

                // Records are immutable, so each update builds a new model with one visual
                // replaced.
                current = p.Id switch
                {
                    "Mx" => current with { Mx = current.Mx with { LabelPosition = resolvedLabelMinCorner, LeaderStart = leaderStart, LeaderEnd = leaderEnd } },
                    "My" => current with { My = current.My with { LabelPosition = resolvedLabelMinCorner, LeaderStart = leaderStart, LeaderEnd = leaderEnd } },
                    "Vx" => current with { Vx = current.Vx with { LabelPosition = resolvedLabelMinCorner, LeaderStart = leaderStart, LeaderEnd = leaderEnd } },
                    "Vy" => current with { Vy = current.Vy with { LabelPosition = resolvedLabelMinCorner, LeaderStart = leaderStart, LeaderEnd = leaderEnd } },
                    "N" => current with { N = current.N with { LabelPosition = resolvedLabelMinCorner, LeaderStart = leaderStart, LeaderEnd = leaderEnd } },
                    "T" => current with { T = current.T with { LabelPosition = resolvedLabelMinCorner, LeaderStart = leaderStart, LeaderEnd = leaderEnd } },
                    _ => current,
                };
            }
        }

        // Bounds come from the final label position of every sized label, moved or not; hidden
        // labels keep the null LabelBounds set in Build.
        foreach ((string id, var sizes) in sizesByVariable)
        {
            ArrowVisual box = id switch
            {
                "Mx" => current.Mx,
                "My" => current.My,
                "Vx" => current.Vx,
                "Vy" => current.Vy,
                "N" => current.N,
                "T" => current.T,
                _ => current.Mx,
            };
            Rect2D chip = ChipRect(box.LabelPosition, sizes.W, sizes.H, inverseZoom);
            current = id switch
            {
                "Mx" => current with { Mx = current.Mx with { LabelBounds = chip } },
                "My" => current with { My = current.My with { LabelBounds = chip } },
                "Vx" => current with { Vx = current.Vx with { LabelBounds = chip } },
                "Vy" => current with { Vy = current.Vy with { LabelBounds = chip } },
                "N" => current with { N = current.N with { LabelBounds = chip } },
                "T" => current with { T = current.T with { LabelBounds = chip } },
                _ => current,
            };
        }

        return current;
    }

    /// <summary>
    /// The first two items span the chip's pixel width from the label point, as ChipRect does.
    /// ChipRect places the chip 7 px to one side of the label point and 9 px (16 minus 7) to the
    /// other, matching the last two items.
    /// </summary>
    public static (double, double, double, double) ChipFitExtents(int labelCharCount)
        => (0.0, Math.Max(labelCharCount * LabelCharWidthPx, LabelMinWidthPx), ChipAnchorOffsetPx, 9.0);

    /// <summary>
    /// Same estimate, taken from a visual's letter, subscript and value text.
    /// </summary>
    public static (double, double, double, double) ChipFitExtents(ArrowVisual visual)
        => ChipFitExtents(visual.VariableLetter.Length + visual.Subscript.Length + visual.ValueText.Length);

    /// <summary>
    /// Third resolve pass: every non-fixed chip whose seed overlaps a fixed
    /// box and whose placed chip still conflicts with an obstacle or another
    /// chip is moved to the first slot around its glyph that lies inside the
    /// canvas and is clear of all obstacles and of every other chip,
    /// including those already reseated this pass. Chips with no viable seat
    /// keep their placement. Returns the reseated min-corners keyed by label id.
    /// </summary>
    private static Dictionary<string, Point2D> SeatsClearOfFixedObstacles(
        IReadOnlyList<LabelPlacement> placements,
        LabelLayoutInput engineInput,
        IReadOnlyList<Rect> fixedBoxes,
        IReadOnlyDictionary<string, Rect> glyphBounds,
        IReadOnlyList<string> seatingOrder,
        double slotGap)
    {
        // With no caller obstacles no seed can collide, so no reseating happens.
        var result = new Dictionary<string, Point2D>();
        if (fixedBoxes.Count == 0) return result;

        // Each chip takes its solved position and its seed size. A placement id with no label, or
        // a repeated id, throws.
        var labelsById = engineInput.Labels.ToDictionary(l => l.Id);
        var chips = placements.ToDictionary(
            p => p.Id,
            p => new Rect(p.Position, labelsById[p.Id].Bounds.Size));
        foreach (string id in seatingOrder)
        {
            // Pinned chips and labels without glyph bounds are never reseated.
            if (!chips.TryGetValue(id, out Rect chip)
                || labelsById[id].Mobility == LabelMobility.Pinned
                || !glyphBounds.TryGetValue(id, out Rect glyph)) continue;
            Rect seed = labelsById[id].Bounds;
            bool collides = fixedBoxes.Any(box => Overlaps(seed, box));
            bool conflicts =
                engineInput.Obstacles.Any(o => Overlaps(chip, o)) ||
                chips.Any(other => other.Key != id && Overlaps(chip, other.Value));
            // A chip is reseated only when both conditions hold: its seed overlapped a caller
            // obstacle, and its solved position still hits an obstacle or another chip.
            if (!collides || !conflicts) continue;
            // The first slot inside the canvas and clear of everything wins. Updating chips
            // immediately makes later ids avoid this seat.
            foreach (Rect slot in SlotsAround(glyph, seed, slotGap))
            {
                if (!engineInput.Canvas.Contains(slot)
                    || engineInput.Obstacles.Any(o => Overlaps(slot, o))
                    || chips.Any(other => other.Key != id && Overlaps(slot, other.Value))) continue;
                chips[id] = slot;
                result[id] = new Point2D(slot.X, slot.Y);
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Five candidate seats around the glyph, in priority order: below, above,
    /// the seed mirrored through the glyph centre, right and left. Sized off
    /// the chip's own seed size.
    /// </summary>
    private static IEnumerable<Rect> SlotsAround(Rect glyph, Rect seed, double gap)
    {
        // Slots are seed-sized rectangles placed gap away from the glyph on the side each one
        // names.
        Size s = seed.Size;
        double top = glyph.Y,
            bottom = glyph.Y + glyph.Height;
        double cx = glyph.X + glyph.Width / 2,
            cy = glyph.Y + glyph.Height / 2;
        // Point reflection of the whole seed rectangle through the glyph centre. Example: centre
        // (50,50) and a seed at (60,55) sized 20 by 10 give (20,35), covering the mirror image of
        // 60..80 by 55..65.
        var mirrored = new Rect(2 * cx - seed.X - s.Width, 2 * cy - seed.Y - s.Height, s.Width, s.Height);
        // Below means larger Y: the slot's near edge is gap past the glyph's max-Y edge. Above is
        // the reverse.
        var below = new Rect(cx - s.Width / 2, bottom + gap, s.Width, s.Height);
        var above = new Rect(cx - s.Width / 2, top - gap - s.Height, s.Width, s.Height);
        var right = new Rect(glyph.X + glyph.Width + gap, cy - s.Height / 2, s.Width, s.Height);
        var left = new Rect(glyph.X - gap - s.Width, cy - s.Height / 2, s.Width, s.Height);
        // The yield order is the priority order the caller tests.
        yield return below;
        yield return above;
        yield return mirrored;
        yield return right;
        yield return left;
    }

    /// <summary>
    /// Uses strict comparisons, so rectangles that only share an edge, or have zero width or
    /// height, do not overlap.
    /// </summary>
    private static bool Overlaps(Rect a, Rect b)
        => Math.Min(a.Right, b.Right) > Math.Max(a.Left, b.Left)
        && Math.Min(a.Bottom, b.Bottom) > Math.Max(a.Top, b.Top);

    /// <summary>
    /// The chip spans from labelY + offset - H up to labelY + offset. Example: zoom 1, label
    /// (100,50) and H 16 give a chip from Y 41 to 57.
    /// </summary>
    private static Rect2D ChipRect(Point2D labelPosition, double labelW, double labelH, double inverseZoom)
        => new(labelPosition.X, labelPosition.Y + ChipAnchorOffsetPx * inverseZoom - labelH, labelW, labelH);

    /// <summary>
    /// Inverse of ChipRect: a chip min Y of 41 with H 16 at zoom 1 returns label Y 50.
    /// </summary>
    private static Point2D LabelPositionOfChipAt(Point2D chipMinCorner, double labelH, double inverseZoom)
        => new(chipMinCorner.X, chipMinCorner.Y - ChipAnchorOffsetPx * inverseZoom + labelH);

    /// <summary>
    /// N leaders aim at the circle, T leaders at the nearest arc vertex and straight arrows at
    /// their nearer end.
    /// </summary>
    private static Point2D ComputeLeaderAnchor(string id, IReadOnlyList<ArrowFigure> figures, Point2D centroid, Point2D labelPos, double startInset) => id switch
    {
        "N" => ComputeCircleAnchor(figures, centroid, labelPos),
        "T" => ComputeArcAnchor(figures, labelPos),
        _ => ComputeStraightArrowAnchor(figures, centroid, labelPos, startInset),
    };

    /// Picks the arrow glyph's long axis, takes the closer of the two tip
    /// endpoints to the chip, and lifts the leader start off that tip by
    /// `inset` along the centroid → tip direction so the gap reads as real.
    private static Point2D ComputeStraightArrowAnchor(
        IReadOnlyList<ArrowFigure> figures, Point2D centroid, Point2D labelPos, double inset)
    {
        // With no usable bounds, the leader starts at the centroid.
        if (!TryComputeFigureBounds(figures, out Rect figureBounds))
            return centroid;

        // Ties count as horizontal. The heads' width keeps a straight arrow's bounds from
        // collapsing along its short axis.
        bool longAxisIsHorizontal = figureBounds.Width >= figureBounds.Height;
        double midX = (figureBounds.Left + figureBounds.Right) * 0.5;
        double midY = (figureBounds.Top + figureBounds.Bottom) * 0.5;

        Point2D tipStart = longAxisIsHorizontal ? new Point2D(figureBounds.Left, midY) : new Point2D(midX, figureBounds.Top);
        Point2D tipEnd = longAxisIsHorizontal ? new Point2D(figureBounds.Right, midY) : new Point2D(midX, figureBounds.Bottom);

        double dxStart = tipStart.X - labelPos.X;
        double dyStart = tipStart.Y - labelPos.Y;
        double sqStart = dxStart * dxStart + dyStart * dyStart;

        double dxEnd = tipEnd.X - labelPos.X;
        double dyEnd = tipEnd.Y - labelPos.Y;
        double sqEnd = dxEnd * dxEnd + dyEnd * dyEnd;

        // Ties pick the left or min-Y end.
        Point2D tip = sqStart <= sqEnd ? tipStart : tipEnd;

        // The offset points from the tip toward the centroid, so the start moves inward, capped at
        // the full distance. Example: tip (100,0), centroid (0,0) and inset 10 give (90,0).
        double dx = centroid.X - tip.X, dy = centroid.Y - tip.Y;
        double length = Math.Sqrt(dx * dx + dy * dy);
        if (length <= 0) return tip;

        double k = Math.Min(inset, length);
        return new Point2D(tip.X + dx * k / length, tip.Y + dy * k / length);
    }

    /// The first figure is the N circle; its radius is taken from its first
    /// point. The leader target is the point on that circle in the direction
    /// of the label, so the leader touches the circle itself.
    private static Point2D ComputeCircleAnchor(
        IReadOnlyList<ArrowFigure> figures, Point2D centroid, Point2D labelPos)
    {
        // With no circle points, the leader starts at the centroid.
        if (figures.Count == 0 || figures[0].Points.Count == 0)
            return centroid;

        // BuildNormalForceIndicator's first circle point is at angle 0, so its distance from the
        // centroid is the radius.
        Point2D rawTip = figures[0].Points[0];
        double outerX = rawTip.X - centroid.X, outerY = rawTip.Y - centroid.Y;
        double r = Math.Sqrt(outerX * outerX + outerY * outerY);

        double toLx = labelPos.X - centroid.X, toLy = labelPos.Y - centroid.Y;
        double toLm = Math.Sqrt(toLx * toLx + toLy * toLy);
        // A label at the centroid gives no direction, so the centroid itself is returned.
        if (toLm <= 1e-9) return centroid;

        return new Point2D(centroid.X + r * toLx / toLm, centroid.Y + r * toLy / toLm);
    }

    /// Same project-to-the-glyph logic as the N circle, but for T's
    /// open ⌒/⌓ arc: pick the polyline vertex closest to the label.
    private static Point2D ComputeArcAnchor(IReadOnlyList<ArrowFigure> figures, Point2D labelPos)
    {
        // With no arc points the label point is returned; the leader vector is then zero-length
        // and no leader is set.
        if (figures.Count == 0 || figures[0].Points.Count == 0)
            return labelPos;

        IReadOnlyList<Point2D> points = figures[0].Points;
        double bestSq = double.PositiveInfinity;
        Point2D best = points[0];
        // Strict < keeps the earliest vertex on ties.
        foreach (Point2D p in points)
        {
            double dx = p.X - labelPos.X, dy = p.Y - labelPos.Y;
            double sq = dx * dx + dy * dy;
            if (sq < bestSq) { bestSq = sq; best = p; }
        }
        return best;
    }

    /// Axis-aligned bounds of all figure points; false when the bounds are
    /// degenerate.
    private static bool TryComputeFigureBounds(
        IReadOnlyList<ArrowFigure> figures, out Rect bounds)
    {
        // Points from all figures are merged. An empty list leaves the infinities in place and
        // fails the check below.
        bounds = default;
        double minX = double.PositiveInfinity, minY = double.PositiveInfinity;
        double maxX = double.NegativeInfinity, maxY = double.NegativeInfinity;
        foreach (ArrowFigure figure in figures)
        foreach (Point2D p in figure.Points)
        {
            if (p.X < minX) minX = p.X;
            if (p.Y < minY) minY = p.Y;
            if (p.X > maxX) maxX = p.X;
            if (p.Y > maxY) maxY = p.Y;
        }
        // Zero width or height, or no points at all, counts as degenerate; bounds then stays
        // default.
        if (maxX <= minX || maxY <= minY) return false;
        bounds = new Rect(new Point(minX, minY), new Point(maxX, maxY));
        return true;
    }

    public static IReadOnlyList<ArrowFigure> BuildArrow(
        Point2D center, Point2D signedAxis, double length, double headLen, double headHalfWidth, int headCount, double interHeadGap)
    {
        // A non-positive length or a zero axis yields no figures.
        if (length <= 0) return [];
        if (signedAxis.X == 0 && signedAxis.Y == 0) return [];

        Point2D axis = Normalize(signedAxis);
        var perp = new Point2D(-axis.Y, axis.X);

        // The arrow is centred on center: the tail lies half a length behind and the tip half a
        // length ahead along the signed axis.
        double halfLen = length / 2.0;
        Point2D neg = new(center.X - axis.X * halfLen, center.Y - axis.Y * halfLen);
        Point2D tip = new(center.X + axis.X * halfLen, center.Y + axis.Y * halfLen);

        // The shaft stops at the base of the innermost head. Example: length 100 along +X at the
        // origin, head 4.5, gap 0.9 and two heads give a shaft from -50 to 40.1, a first head over
        // 45.5..50 and a second over 40.1..44.6.
        double shaftTotalLen = headCount == 2 ? headLen * 2 + interHeadGap : headLen;
        Point2D shaftEnd = new(tip.X - axis.X * shaftTotalLen, tip.Y - axis.Y * shaftTotalLen);

        // Figure order is the shaft first, then the heads from the tip inward.
        var figures = new List<ArrowFigure>(headCount + 1) { new([neg, shaftEnd], false, false) };

        AddTriangle(figures, tip, axis, perp, headLen, headHalfWidth);

        if (headCount >= 2)
        {
            Point2D c2 = new(tip.X - axis.X * (headLen + interHeadGap), tip.Y - axis.Y * (headLen + interHeadGap));
            AddTriangle(figures, c2, axis, perp, headLen, headHalfWidth);
        }
        return figures;
    }

    /// <summary>
    /// Builds a triangle with its point at tipPoint and its base headLen back along dir, extending
    /// headHalfWidth to each side along perp.
    /// </summary>
    private static void AddTriangle(
        List<ArrowFigure> figures, Point2D tipPoint, Point2D dir, Point2D perp, double headLen, double headHalfWidth)
    {
        Point2D baseP = new(tipPoint.X - dir.X * headLen, tipPoint.Y - dir.Y * headLen);
        Point2D aDelta = new(baseP.X + perp.X * headHalfWidth, baseP.Y + perp.Y * headHalfWidth);
        Point2D bDelta = new(baseP.X - perp.X * headHalfWidth, baseP.Y - perp.Y * headHalfWidth);
        figures.Add(new ArrowFigure([tipPoint, aDelta, bDelta], true, true));
    }

    /// <summary>
    /// Builds a 24-point circle (one point every 15 degrees) plus an inner marker chosen by
    /// isTension; a non-positive radius yields nothing.
    /// </summary>
    internal static IReadOnlyList<ArrowFigure> BuildNormalForceIndicator(Point2D center, double radius, bool isTension)
    {
        if (radius <= 0) return [];
        const int segments = 24;
        var circlePoints = new Point2D[segments];
        for (int i = 0; i < segments; i++)
        {
            double theta = i * 2 * Math.PI / segments;
            circlePoints[i] = new Point2D(center.X + radius * Math.Cos(theta), center.Y + radius * Math.Sin(theta));
        }
        var figures = new List<ArrowFigure>(3) { new(circlePoints, true, false) };

        // Tension adds a 12-point figure at a quarter of the radius around the centre.
        if (isTension)
        {
            double r1 = radius * 0.25;
            const int headSegments = 12;
            var head = new Point2D[headSegments];
            for (int i = 0; i < headSegments; i++)
            {
                double theta = i * 2 * Math.PI / HeadLenPx;
                head[i] = new Point2D(center.X + r1 * Math.Cos(theta), center.Y + r1 * Math.Sin(theta));
            }
            figures.Add(new ArrowFigure(head, true, true));
        }
        else
        {
            // Compression adds two crossing diagonals whose ends lie 0.7·√2 ≈ 0.99 of the radius
            // from the centre, just inside the circle.
            double diag = radius * 0.7;
            figures.Add(new ArrowFigure(
                [new(center.X - diag, center.Y - diag), new(center.X + diag, center.Y + diag)],
                false, false));
            figures.Add(new ArrowFigure(
                [new(center.X - diag, center.Y + diag), new(center.X + diag, center.Y - diag)],
                false, false));
        }

        return figures;
    }

    internal static IReadOnlyList<ArrowFigure> BuildTorsionArc(
        Point2D center, double radius, double headLen, double headHalfWidth, bool isPositive)
    {
        // Positive torque sweeps toward increasing angle and negative the other way; both start at
        // -45 degrees.
        if (radius <= 0) return [];
        double sweep = isPositive ? TorsionSweepRadians : -TorsionSweepRadians;

        // 19 points make 18 segments, so both arc ends are included.
        var points = new Point2D[TorsionArcSegments + 1];
        for (int i = 0; i <= TorsionArcSegments; i++)
        {
            double t = i / (double)TorsionArcSegments;
            double phi = TorsionStartRadians + sweep * t;
            points[i] = new Point2D(center.X + radius * Math.Cos(phi), center.Y + radius * Math.Sin(phi));
        }

        var figures = new List<ArrowFigure>(2) { new(points, false, false) };

        // A positive sweep ends at 225 degrees; a negative one ends at -315 degrees, the same
        // direction as 45.
        double endPhi = TorsionStartRadians + sweep;
        Point2D end = points[TorsionArcSegments];
        double sign = isPositive ? 1.0 : -1.0;
        // The derivative of (cos, sin) times the sweep sign gives the direction of travel at the
        // end, so the head points onward along the arc. Example: a positive end at 225 degrees
        // gives a tangent of about (0.707, -0.707).
        var tangent = new Point2D(-Math.Sin(endPhi) * sign, Math.Cos(endPhi) * sign);
        var perp = new Point2D(-tangent.Y, tangent.X);
        AddTriangle(figures, end, tangent, perp, headLen, headHalfWidth);

        return figures;
    }

    private static ArrowVisual BuildArrowVisual(
        string id, string letter, string subscript, double value,
        Func<double, string> format,
        Point2D anchor, Point2D axis, double length,
        double ah, double hw, double gap, int headCount,
        bool isVisible, bool isLabelVisible,
        Point2D labelOffset, double inverseZoom)
    {
        // Hidden or zero-length arrows get an empty visual: no value text, both visibility flags
        // false and the label at the anchor.
        if (!isVisible || length <= 0)
            return new ArrowVisual(letter, subscript, string.Empty, false, false, [], anchor, inverseZoom, inverseZoom, -inverseZoom, null, null, id, null);

        // Zero counts as positive; negative values flip the axis so the heads point the other way.
        double sign = value >= 0 ? 1.0 : -1.0;
        var axisEffective = new Point2D(axis.X * sign, axis.Y * sign);
        IReadOnlyList<ArrowFigure> figures = BuildArrow(anchor, axisEffective, length, ah, hw, headCount, gap);

        // The label position is the arrow centre plus the caller's offset, before any layout.
        var labelPosition = new Point2D(
            anchor.X + labelOffset.X,
            anchor.Y + labelOffset.Y);

        // Stroke width and label scale divide by zoom so they stay the same size on screen; the
        // negative Y scale mirrors the label vertically.
        return new ArrowVisual(
            VariableLetter: letter,
            Subscript: subscript,
            ValueText: format(value),
            IsVisible: true,
            IsLabelVisible: isLabelVisible,
            Figures: figures,
            LabelPosition: labelPosition,
            StrokeThickness: inverseZoom,
            LabelScaleX: inverseZoom,
            LabelScaleY: -inverseZoom,
            LeaderStart: null,
            LeaderEnd: null,
            Id: id,
            LabelBounds: null);
    }

    /// <summary>
    /// A zero or NaN length returns the zero vector.
    /// </summary>
    private static Point2D Normalize(Point2D v)
    {
        double len = Math.Sqrt(v.X * v.X + v.Y * v.Y);
        return !(len > 0) ? default : new Point2D(v.X / len, v.Y / len);
    }

    /// <summary>
    /// Only N gets an explicit plus; all three append a unit after " = ".
    /// </summary>
    internal static string FormatMomentValue(double kNm) => FormatSignedValue(kNm, "kNm", explicitPlus: false);
    internal static string FormatShearValue(double kN) => FormatSignedValue(kN, "kN", explicitPlus: false);
    internal static string FormatNormalValue(double kN) => FormatSignedValue(kN, "kN", explicitPlus: true);

    private static string FormatSignedValue(double v, string unit, bool explicitPlus)
    {
        var invariant = CultureInfo.InvariantCulture;
        double absV = Math.Abs(v);
        string body;

        // Magnitudes of at least 10 (the value of LeaderStartInsetPx) pass 0 as the second
        // argument, 1 up to 10 pass 1, and below 1 pass 2.
        if (absV >= LeaderStartInsetPx)
        {
            body = DisplayFormat.AsDecimals(v, 0, 0, invariant); // "73"
        }
        else if (absV >= 1.0)
        {
            body = DisplayFormat.AsDecimals(v, 1, 0, invariant);
        }
        else
        {
            body = DisplayFormat.AsDecimals(v, 2, 0, invariant); // "0.19"
        }

        // Only N is always signed
        if (explicitPlus && v > 0 && !body.StartsWith("+", StringComparison.Ordinal))
            body = "+" + body;

        // The result starts with a space, e.g. " = 73 kNm" when the body is 73.
        return $" = {body} {unit}";
    }
}
