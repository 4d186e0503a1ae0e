/*
 * Turns web and ledge sizes into a section geometry. With no ledges it gives a rectangle, and with
 * any ledge it gives an inverted T with the ledges forming the bottom flange.
 */
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.MemberEngine;

public static class BeamOutline
{
    public static GeometryState Of(
        double webWidth_mm,
        double webHeight_mm,
        double ledgeHeight_mm,
        double leftLedge_mm,
        double rightLedge_mm)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(leftLedge_mm);
        ArgumentOutOfRangeException.ThrowIfNegative(rightLedge_mm);

        // With both ledges at zero, the ledge height is not checked and has no effect.
        if (leftLedge_mm == 0.0 && rightLedge_mm == 0.0)
            return RectangularGeometryState.Create(webWidth_mm, webHeight_mm);

        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(ledgeHeight_mm);
        // The ledge must be shorter than the web so that some web stays above the flange.
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(ledgeHeight_mm, webHeight_mm);

        // The flange is as wide as the web plus both ledges, and the web part is measured above
        // the ledge. For example, a 300 mm web with ledges of 150 and 100 mm gives a 550 mm
        // flange. A 900 mm web height with a 200 mm ledge leaves 700 mm of web.
        return InvertedTGeometryState.Create(
            webWidth_mm + leftLedge_mm + rightLedge_mm,
            ledgeHeight_mm,
            webWidth_mm,
            webHeight_mm - ledgeHeight_mm) with
        {
            LeftLedgeWidth = leftLedge_mm,
        };
    }
}
