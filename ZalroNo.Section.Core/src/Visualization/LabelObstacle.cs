/*
 * Builds world-space boxes that labels must avoid, each padded by pixel margins that are turned
 * into world units for the current zoom. OfBar gives a bar's square bounding box with no padding.
 * OfDimension gives either nothing or two boxes: the anchor span padded by a halo, and the label
 * point padded by the label's own margins.
 */
using System;
using System.Collections.Generic;
using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization;

public readonly record struct LabelObstacle(
    double MinX, double MinY, double MaxX, double MaxY,
    double LeftPx, double RightPx, double TopPx, double BottomPx,
    double WorldLengthForGate)
{
    /// <summary>
    /// Shows at 30 or more screen pixels: length 0.5 at zoom 60 gives 30, so it is drawn; an
    /// infinite length is never gated out.
    /// </summary>
    public bool IsDrawnAt(double zoom) => WorldLengthForGate * zoom >= 30;

    /// <summary>
    /// Pixel margins shrink as zoom grows: LeftPx 10 at zoom 2 moves the left edge 5 world units
    /// out.
    /// </summary>
    public Rect2D At(double zoom) => new(
        MinX - LeftPx / zoom, MinY - BottomPx / zoom,
        (MaxX - MinX) + (LeftPx + RightPx) / zoom, (MaxY - MinY) + (BottomPx + TopPx) / zoom);

    public static LabelObstacle OfBar(SectionFigure.Circle bar)
    {
        ArgumentNullException.ThrowIfNull(bar);
        var radius = bar.Diameter / 2;
        return new LabelObstacle(
            bar.Center.X - radius, bar.Center.Y - radius,
            bar.Center.X + radius, bar.Center.Y + radius,
            0, 0, 0, 0, double.PositiveInfinity);
    }

    public static IReadOnlyList<LabelObstacle> OfDimension(DimensionLineData dim, double labelWidthPx, double labelHeightPx)
    {
        ArgumentNullException.ThrowIfNull(dim);
        if (DimensionFootprint.Of(dim, labelWidthPx, labelHeightPx) is not { } footprint)
            return [];

        var (haloLeft, haloRight, haloTop, haloBottom) = DimensionFootprint.HaloOf(
            footprint.TowardLabel, footprint.AlongLine, (-4.242, 12.726), (-12.726, 12.726));
        var a = footprint.AnchorA;
        var b = footprint.AnchorB;
        var label = footprint.Label;
        // An always-shown label gets infinite length, so its gate always passes.
        var drawnWorldLength = dim.AlwaysShowLabel ? double.PositiveInfinity : footprint.Length;

        return
        [
            new LabelObstacle(
                Math.Min(a.X, b.X), Math.Min(a.Y, b.Y),
                Math.Max(a.X, b.X), Math.Max(a.Y, b.Y),
                haloLeft, haloRight, haloTop, haloBottom,
                double.PositiveInfinity),
            new LabelObstacle(
                label.X, label.Y, label.X, label.Y,
                label.Left, label.Right, label.Top, label.Bottom,
                drawnWorldLength)
        ];
    }
}
