using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Axis-aligned footprints of a dimension line's anchors and label, used for declutter placement.
/// </summary>
internal readonly record struct DimensionFootprint(
    FitItem AnchorA,   // footprint of AnchorA's reference mark
    FitItem AnchorB,   // ... AnchorB's reference mark
    FitItem Label,     // ... the dimension's label
    double Length,                          // AnchorA-to-AnchorB distance
    Point2D TowardLabel,                  // unit vector from the line toward the label
    Point2D AlongLine)                  // unit vector along the line, A to B
{
    // Lengths and offsets below this are treated as degenerate.
    private const double DegenerateLength = 1e-10;

    /// <summary>
    /// Returns null when the anchors coincide or the label sits on the line, since neither the
    /// along-line nor the toward-label direction is defined then.
    /// </summary>
    public static DimensionFootprint? Of(DimensionLineData dim, double labelWidthPx, double labelHeightPx)
    {
        var anchorA = dim.AnchorA;
        var anchorB = dim.AnchorB;

        var along = anchorB.X - anchorA.X;
        var across = anchorB.Y - anchorA.Y;
        var length = Math.Sqrt((along * along) + (across * across));
        if (length < DegenerateLength)
        {
            return null;
        }

        // AlongLine always points A → B.
        var alongLine = new Point2D(along / length, across / length);

        // Left-hand perpendicular of the along-line direction: (-dy, dx).
        var perpendicularLeft = new Point2D(-alongLine.Y, alongLine.X);

        var centerX = (anchorA.X + anchorB.X) / 2;
        var centerY = (anchorA.Y + anchorB.Y) / 2;
        // Signed distance of the label from the line midpoint along the left perpendicular; its
        // sign picks the label's side.
        var labelOffset = ((dim.LabelPosition.X - centerX) * perpendicularLeft.X)
                        + ((dim.LabelPosition.Y - centerY) * perpendicularLeft.Y);
        if (Math.Abs(labelOffset) < DegenerateLength)
        {
            return null; // label exactly on the line: no side to push toward
        }

        // Keeping the sign preserves the label's side.
        var towardLabel = labelOffset > 0
            ? perpendicularLeft
            : new Point2D(-perpendicularLeft.X, -perpendicularLeft.Y);

        // The across pair is asymmetric, so the halo reaches farther toward the label than away
        // from it; the along pair is symmetric.
        var halo = HaloOf(towardLabel, alongLine, (-4.242, 12.725999999999999), (-4.242, 4.242));

        // Label offset along the toward-label direction.
        const double drawingEnlargement = 14;
        // The label box grows by this much on the label's side and shrinks on the other; Max(0)
        // below keeps every extent non-negative.
        var enlargeAlong = towardLabel.X * drawingEnlargement;
        var enlargeAcross = towardLabel.Y * drawingEnlargement;

        // LabelAngle is in degrees.
        var labelAngleRad = dim.LabelAngle * Math.PI / 180;
        // Absolute values keep the rotated bounding box valid in every quadrant. For example, at
        // 45° a 40×10 label gives half extents of about 17.7 on both axes.
        var cosAbs = Math.Abs(Math.Cos(labelAngleRad));
        var sinAbs = Math.Abs(Math.Sin(labelAngleRad));

        // projected_w = w cos + h sin, projected_h = w sin + h cos; halved for half extents.
        var labelExtensionAlong = ((cosAbs * labelWidthPx) + (sinAbs * labelHeightPx)) / 2;
        var labelExtensionAcross = ((sinAbs * labelWidthPx) + (cosAbs * labelHeightPx)) / 2;

        // Both anchors share one halo because it depends only on the two directions.
        return new DimensionFootprint(
            AnchorA: new FitItem(anchorA.X, anchorA.Y, halo.Left, halo.Right, halo.Alongside, halo.Across),
            AnchorB: new FitItem(anchorB.X, anchorB.Y, halo.Left, halo.Right, halo.Alongside, halo.Across),
            Label: new FitItem(
                centerX,
                centerY,
                Math.Max(0.0, labelExtensionAlong - enlargeAlong),
                Math.Max(0.0, labelExtensionAlong + enlargeAlong),
                Math.Max(0.0, labelExtensionAcross + enlargeAcross),
                Math.Max(0.0, labelExtensionAcross - enlargeAcross)),
            Length: length,
            TowardLabel: towardLabel,
            AlongLine: alongLine);
    }

    /// <summary>
    /// Projects the mark footprint's four corners onto the X and Y axes and keeps the bounding extremes.
    /// </summary>
    public static (double Left, double Right, double Alongside, double Across) HaloOf(
        Point2D towardLabel,
        Point2D alongLine,
        (double X, double Y) acrossLinePx,   // relative to the mark center
        (double X, double Y) alongLinePx)    // relative to the mark center
    {
        // Starting at zero keeps the mark center inside the box, so no returned extent is
        // negative.
        var left = 0.0;
        var right = 0.0;
        var across = 0.0;
        var alongside = 0.0;

        ReadOnlySpan<double> halfVerticalExtents = [acrossLinePx.X, acrossLinePx.Y];
        ReadOnlySpan<double> halfHorizontalExtents = [alongLinePx.X, alongLinePx.Y];

        foreach (var halfVertical in halfVerticalExtents)
        {
            foreach (var halfHorizontal in halfHorizontalExtents)
            {
                // Corner of the mark footprint, relative to the mark center.
                var px = (halfVertical * towardLabel.X) + (halfHorizontal * alongLine.X);
                var py = (halfVertical * towardLabel.Y) + (halfHorizontal * alongLine.Y);

                left = Math.Min(left, px);
                right = Math.Max(right, px);
                across = Math.Min(across, py);
                alongside = Math.Max(alongside, py);
            }
        }

        // Extents beyond the mark center: the minima flip sign.
        return (-left, right, alongside, -across);
    }
}
