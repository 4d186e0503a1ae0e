/*
 * Builds the geometry of a dimension annotation between two points and returns it as one
 * DimensionLineData: extension lines, a dimension line that runs past its ends, 45° tick marks,
 * and a label position and angle. Create and CreateThrough take any two points and divide their
 * tick sizes by zoom, so ticks keep the same on-screen size. The horizontal, vertical and centered
 * builders take axis-aligned coordinates with fixed default sizes. The two point-based builders
 * share TowardTheTextsTop to choose which side of the line the label goes on. The class keeps no
 * state between calls.
 */
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;

using System;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Calculates dimension line geometry for visualization.
/// WHY: Dimension lines need to be perpendicular to the section edge at a clear distance.
/// This automatically calculates the offset based on section size and zoom level.
/// </summary>
public static class DimensionLineCalculator {
	public static DimensionLineData Create(Point2D pointA, Point2D pointB, double zoomLevel, string labelText, double sectionMaxDimMm, DimensionSide offsetSide = DimensionSide.Left, double additionalOffset = 0.0) {
		double truepos = DimensionLineConstants.ClearInsideLabel(DimensionLineConstants.CalculateBaseOffset(sectionMaxDimMm), zoomLevel) + additionalOffset;

		double gap = truepos * DimensionLineConstants.ExtensionGapFraction;

		double overhang = DimensionLineConstants.CalculateOverhang(truepos, zoomLevel);

		// 6 / zoom keeps ticks 6 screen units at any zoom; at zoom 2 that is 3 world units.
		double tickSize = 6.0 / zoomLevel;

		double labelOffset = DimensionLineConstants.CalculateLabelOffset(zoomLevel);

		double dx = pointB.X - pointA.X;
		double dy = pointB.Y - pointA.Y;
		double length = Math.Sqrt(dx * dx + dy * dy);

		// Coincident points have no direction to divide by, so every output collapses onto pointA
		// or pointB with angle 0.
		if (length < 1e-10) {
			return new DimensionLineData(pointA, pointA, pointB, pointB, pointA, pointB, pointA, labelText, 0, pointA, pointA, pointB, pointB, pointA, pointB);
		}

		double unitX = dx / length;
		double unitY = dy / length;

		double perpX, perpY;

		// Left turns the direction 90° counterclockwise in math terms and Right turns it
		// clockwise; for A=(0,0), B=(10,0), Left gives (0,1).
		if (offsetSide == DimensionSide.Left) {
			perpX = -unitY;
			perpY = unitX;
		} else {
			perpX = unitY;
			perpY = -unitX;
		}

		// The normal is orthogonal to AB, so both projections match up to rounding. Adding truepos
		// to their maximum puts dimA and dimB on one line parallel to AB, truepos away. In the
		// example above, dimA=(0,truepos) and dimB=(10,truepos).
		double projectionA = pointA.X * perpX + pointA.Y * perpY;
		double projectionB = pointB.X * perpX + pointB.Y * perpY;

		double maxProj = Math.Max(projectionA, projectionB);

		double alignedProjection = maxProj + truepos;

		double offsetA = alignedProjection - projectionA;
		double offsetB = alignedProjection - projectionB;

		Point2D dimA = new(pointA.X + offsetA * perpX, pointA.Y + offsetA * perpY);
		Point2D dimB = new(pointB.X + offsetB * perpX, pointB.Y + offsetB * perpY);

		// Extension lines start gap away from each measured point and end overhang beyond the
		// dimension line.
		Point2D gapA = new(pointA.X + perpX * gap, pointA.Y + perpY * gap);
		Point2D extTipA = new(dimA.X + perpX * overhang, dimA.Y + perpY * overhang);

		Point2D gapB = new(pointB.X + perpX * gap, pointB.Y + perpY * gap);
		Point2D extTipB = new(dimB.X + perpX * overhang, dimB.Y + perpY * overhang);

		// unit+perp has length √2 and 0.707 ≈ 1/√2, so each tick runs tickSize diagonally on both
		// sides of its endpoint. For an axis-aligned line at zoom 1, each component is about
		// 4.242, the value the fixed builders use.
		double tickDx = (unitX + perpX) * 0.707 * tickSize;
		double tickDy = (unitY + perpY) * 0.707 * tickSize;

		Point2D tickA1 = new(dimA.X - tickDx, dimA.Y - tickDy);
		Point2D tickA2 = new(dimA.X + tickDx, dimA.Y + tickDy);

		Point2D tickB1 = new(dimB.X - tickDx, dimB.Y - tickDy);
		Point2D tickB2 = new(dimB.X + tickDx, dimB.Y + tickDy);

		double labelX = (dimA.X + dimB.X) / 2.0;
		double labelY = (dimA.Y + dimB.Y) / 2.0;
		// The line's direction in degrees passes through ReadableLabelAngle. The label then sits
		// at the dimension line's midpoint, moved labelOffset along the normal chosen for that
		// angle.
		double lineAngle = DimensionLineConstants.ReadableLabelAngle(Math.Atan2(unitY, unitX) * 180.0 / Math.PI);

		Point2D readableSide = TowardTheTextsTop(unitX, unitY, lineAngle);
		double labelPosX = labelX + readableSide.X * labelOffset;
		double labelPosY = labelY + readableSide.Y * labelOffset;

		// The drawn dimension line runs overhang past dimA and dimB along the line. The last two
		// arguments are the endpoints without that extension.
		return new DimensionLineData(gapA, extTipA, gapB, extTipB, new(dimA.X - unitX * overhang, dimA.Y - unitY * overhang), new(dimB.X + unitX * overhang, dimB.Y + unitY * overhang), new(labelPosX, labelPosY), labelText, lineAngle, tickA1, tickA2, tickB1, tickB2, dimA, dimB);
	}

	public static DimensionLineData CreateHorizontalDimension(double leftX, double rightX, double sectionEdgeY, DimensionPlacement placement, string labelText, double offset = 22.0, double gap = 3.0, double overhang = 4.0, double labelOffset = 14.0) {
		// Below moves toward larger y. For edge y 100 and defaults, the gap is at 103, the line at
		// 122, the extension tip at 126 and the label at 108. The label is always labelOffset
		// toward smaller y, whatever the placement.
		double direction = placement == DimensionPlacement.Below ? 1.0 : -1.0;
		double lineOffset = sectionEdgeY + direction * offset;
		// 4.242 ≈ 3√2, a 45° tick offset whose length is 6, matching Create at zoom 1.
		double tickSize = 4.242;

		double gapY = sectionEdgeY + direction * gap;
		double extTipY = lineOffset + direction * overhang;

		return new DimensionLineData(new(leftX, gapY), new(leftX, extTipY), new(rightX, gapY), new(rightX, extTipY), new(leftX - overhang, lineOffset), new(rightX + overhang, lineOffset), new((leftX + rightX) / 2.0, lineOffset - labelOffset), labelText, 0.0, new(leftX - tickSize, lineOffset - tickSize), new(leftX + tickSize, lineOffset + tickSize), new(rightX - tickSize, lineOffset - tickSize), new(rightX + tickSize, lineOffset + tickSize), new(leftX, lineOffset), new(rightX, lineOffset));
	}

	public static DimensionLineData CreateVerticalDimension(double topY, double bottomY, double sectionEdgeX, DimensionPlacement placement, string labelText, double offset = 22.0, double gap = 3.0, double overhang = 4.0, double labelOffset = 10.0) {
		// Right moves toward larger x. For edge x 50, Left and defaults, the gap is at 47, the
		// line at 28, the tip at 24 and the label at x 18, rotated −90°.
		double direction = placement == DimensionPlacement.Right ? 1.0 : -1.0;
		double lineOffset = sectionEdgeX + direction * offset;
		double tickSize = 4.242;

		double gapX = sectionEdgeX + direction * gap;
		double extTipX = lineOffset + direction * overhang;

		return new DimensionLineData(new(gapX, topY), new(extTipX, topY), new(gapX, bottomY), new(extTipX, bottomY), new(lineOffset, topY - overhang), new(lineOffset, bottomY + overhang), new(lineOffset - labelOffset, (topY + bottomY) / 2.0), labelText, -90.0, new(lineOffset - tickSize, topY - tickSize), new(lineOffset + tickSize, topY + tickSize), new(lineOffset - tickSize, bottomY - tickSize), new(lineOffset + tickSize, bottomY + tickSize), new(lineOffset, topY), new(lineOffset, bottomY));
	}

	public static DimensionLineData CreateCenteredHorizontalDimension(double x1, double x2, double y, string labelText, double extensionLength = 6.0, double labelOffset = 12.0) {
		double tickSize = 4.242;

		// The line sits on y itself. Extension segments cross it extensionLength to each side, and
		// the dimension line is lengthened by tickSize rather than an overhang.
		return new DimensionLineData(new(x1, y - extensionLength), new(x1, y + extensionLength), new(x2, y - extensionLength), new(x2, y + extensionLength), new(x1 - tickSize, y), new(x2 + tickSize, y), new((x1 + x2) / 2.0, y - labelOffset), labelText, 0.0, new(x1 - tickSize, y - tickSize), new(x1 + tickSize, y + tickSize), new(x2 - tickSize, y - tickSize), new(x2 + tickSize, y + tickSize), new(x1, y), new(x2, y));
	}

	public static DimensionLineData CreateThrough(Point2D pointA, Point2D pointB, double zoomLevel, string labelText) {
		double tickSize = 6.0 / zoomLevel;
		double extensionGap = 6.0 / zoomLevel;
		double labelOffset = DimensionLineConstants.CalculateLabelOffset(zoomLevel);

		double dx = pointB.X - pointA.X;
		double dy = pointB.Y - pointA.Y;
		double length = Math.Sqrt(dx * dx + dy * dy);

		if (length < 1e-10) {
			return new DimensionLineData(pointA, pointA, pointB, pointB, pointA, pointB, pointA, labelText, 0, pointA, pointA, pointB, pointB, pointA, pointB);
		}

		double unitX = dx / length;
		double unitY = dy / length;
		// The dimension line lies on AB itself. This counterclockwise normal only orients the
		// short crossing extension segments, 6/zoom each side. The label side still comes from
		// TowardTheTextsTop.
		double perpX = -unitY;
		double perpY = unitX;

		double tickDx = (unitX + perpX) * 0.707 * tickSize;
		double tickDy = (unitY + perpY) * 0.707 * tickSize;

		double labelAngle = DimensionLineConstants.ReadableLabelAngle(Math.Atan2(unitY, unitX) * 180.0 / Math.PI);
		Point2D normal = TowardTheTextsTop(unitX, unitY, labelAngle);

		return new(new(pointA.X - perpX * extensionGap, pointA.Y - perpY * extensionGap), new(pointA.X + perpX * extensionGap, pointA.Y + perpY * extensionGap), new(pointB.X - perpX * extensionGap, pointB.Y - perpY * extensionGap), new(pointB.X + perpX * extensionGap, pointB.Y + perpY * extensionGap), new(pointA.X - unitX * tickSize, pointA.Y - unitY * tickSize), new(pointB.X + unitX * tickSize, pointB.Y + unitY * tickSize), new((pointA.X + pointB.X) / 2.0 + normal.X * labelOffset, (pointA.Y + pointB.Y) / 2.0 + normal.Y * labelOffset), labelText, labelAngle, new(pointA.X - tickDx, pointA.Y - tickDy), new(pointA.X + tickDx, pointA.Y + tickDy), new(pointB.X - tickDx, pointB.Y - tickDy), new(pointB.X + tickDx, pointB.Y + tickDy), pointA, pointB);
	}

	// WHY: the unit normal of (unitX, unitY) that points toward the top of the label text at the given angle.
	private static Point2D TowardTheTextsTop(double unitX, double unitY, double labelAngleDegrees) {
		double radians = labelAngleDegrees * Math.PI / 180.0;
		Point2D candidate = new(-unitY, unitX);
		// upwardSense is the candidate's dot product with (sin a, −cos a), the text's up direction
		// when y grows downward. Zero keeps the candidate. For unit (1,0) at angle 0, the
		// candidate (0,1) gives −1, so (0,−1) is returned.
		double upwardSense = Math.Sin(radians) * candidate.X - Math.Cos(radians) * candidate.Y;
		return upwardSense >= 0.0 ? candidate : new Point2D(-candidate.X, -candidate.Y);
	}
}
