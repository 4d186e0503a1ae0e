using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// The single place where the stirrup's bend becomes a place a bar may sit.
/// </summary>
/// <remarks>
/// A bar whose centre lies in a corner of the cage's region is pulled along the corner's
/// radial line until it sits tangent to the bend's circle. Which bend, if any, applies is
/// settled by the <see cref="StirrupCage"/>, so every caller reads the same answer.
/// </remarks>
public static class BarSeat
{
    /// <summary>
    /// Absorbs floating-point error in the seat tests: FaceCover_mm accepts a distance behind the
    /// link within 1e-6 of the required cover, and InTheBend leaves a bar that is already tangent
    /// to the bend where it is.
    /// </summary>
    private const double Tolerance_mm = 1e-6;

    /// <summary>
    /// How far a bar may sit from its bend seat and still count as resting in the bend
    /// (<see cref="RestingInTheBends"/>).
    /// </summary>
    private const double RestingTolerance_mm = 1e-3;

    /// <summary>
    /// The distance from the member's edge to the inside of the link: the link cover plus
    /// the link diameter.
    /// </summary>
    public static double BehindTheLink_mm(double linkCover_mm, double linkDiameter_mm) =>
        linkCover_mm + linkDiameter_mm;

    /// <summary>
    /// The side cover the section uses: the distance behind the link when it reaches
    /// <paramref name="ownRequired_mm"/>, otherwise <paramref name="ownSpecified_mm"/>.
    /// </summary>
    public static double FaceCover_mm(double behindTheLink_mm, double ownRequired_mm, double ownSpecified_mm) =>
        behindTheLink_mm >= ownRequired_mm - Tolerance_mm ? behindTheLink_mm : ownSpecified_mm;

    /// <summary>
    /// The bend of <paramref name="cage"/>'s link if the cage is placed inset in the
    /// region, otherwise <c>null</c>.
    /// </summary>
    public static LinkBend? BendOf(StirrupCage cage, double bendDiameter_mm) =>
        cage is StirrupCage.Placed { Placement: CagePlacement.InsetsTheRegion } placed
            ? new LinkBend(BehindTheLink_mm(placed.OuterCover_mm, placed.Diameter_mm), bendDiameter_mm)
            : null;

    /// <summary>
    /// The bend of <paramref name="state"/>'s link, or <c>null</c> when it wears none.
    /// </summary>
    public static LinkBend? BendOf(ApplicationState state) => LinkOf(state)?.Bend;

    /// <summary>
    /// The link of <paramref name="state"/>'s cage — its outer cover and its bend — or
    /// <c>null</c> when the cage is not placed inset in the region.
    /// </summary>
    public static SeatLink? LinkOf(ApplicationState state) =>
        StirrupCage.For(state) is StirrupCage.Placed { Placement: CagePlacement.InsetsTheRegion } placed
            ? new SeatLink(
                placed.OuterCover_mm,
                new LinkBend(BehindTheLink_mm(placed.OuterCover_mm, placed.Diameter_mm), state.Stirrups.BendDiameter))
            : null;

    /// <summary>
    /// The seats of <paramref name="bars"/> under <paramref name="state"/>'s cage and bend.
    /// </summary>
    public static IReadOnlyList<(double X, double Y)> InTheBendsOf(ApplicationState state, IReadOnlyList<(double X, double Y, double Diameter)> bars) =>
        InTheBendsOf(StirrupCage.For(state), state.Stirrups.BendDiameter, bars);

    /// <summary>
    /// The single bar's seat — the single-bar form of
    /// <see cref="InTheBendsOf(ApplicationState, IReadOnlyList{ValueTuple{double, double, double}})"/>.
    /// </summary>
    public static (double X, double Y) InTheBendOf(ApplicationState state, double x, double y, double barDiameter_mm) =>
        InTheBendsOf(state, [(x, y, barDiameter_mm)])[0];

    /// <summary>
    /// <see cref="InTheBends"/> over the cage's own region; the bars stay where they are
    /// when the cage wears no bend.
    /// </summary>
    public static IReadOnlyList<(double X, double Y)> InTheBendsOf(StirrupCage cage, double bendDiameter_mm, IReadOnlyList<(double X, double Y, double Diameter)> bars)
    {
        // Only a cage placed inset in its region has a bend. Any other cage falls through and
        // leaves the bars where they are.
        if (cage is StirrupCage.Placed placed && placed.Placement == CagePlacement.InsetsTheRegion)
        {
            if (BendOf(placed, bendDiameter_mm) is { } bend)
            {
                return InTheBends(bars, placed.Region, bend);
            }
        }
        // Returns a new list of the unmoved centres, one per bar and in the same order, so callers
        // can index it like the input.
        return [.. bars.Select(b => (b.X, b.Y))];
    }

    /// <summary>
    /// Seats each bar with <see cref="InTheBend"/>. On a face of three or more bars whose
    /// end bars moved, the bars between the ends are spread along x in proportion to their
    /// original positions between the two end seats.
    /// </summary>
    public static IReadOnlyList<(double X, double Y)> InTheBends(
        IReadOnlyList<(double X, double Y, double Diameter)> bars, StirrupRegion region, LinkBend bend)
    {
        (double X, double Y)[] seats =
            [.. bars.Select(b => InTheBend(b.X, b.Y, b.Diameter, region, bend))];
        // Bars between the seated ends of a face follow the ends linearly along x.
        double midHeight = region.Bottom + region.Height / 2;
        // Bars are grouped by face: top or bottom, and the height of the outer surface. Two bars
        // of different diameter that share an outer edge land on one face. Rounding to six
        // decimals stops floating-point noise from splitting a face.
        foreach (var face in bars.Select((Bar, Index) => (Bar, Index)).GroupBy(i => FaceLine(i.Bar, midHeight)))
        {
            // Sorting by the original x makes first and last the left and right end bars of the
            // face.
            int[] onFace = face.Select(i => i.Index).OrderBy(i => bars[i].X).ToArray();
            int first = onFace[0], last = onFace[^1];
            double run = bars[last].X - bars[first].X;
            // Nothing is spread on faces with fewer than three bars, since they have no bar
            // between the ends. A zero run would divide by zero below. The exact equality checks
            // leave the face alone only when both ends kept their positions exactly.
            if (onFace.Length < 3 || run <= 0 ||
                (seats[first] is (var fA, var fY) && fA == bars[first].X && fY == bars[first].Y &&
                 seats[last] is (var lA, var lY) && lA == bars[last].X && lY == bars[last].Y))
            {
                continue; // neither end moved
            }
            foreach (int i in onFace[1..^1])
            {
                // Worked example: ends at x=50 and 250 (run 200) seat at 60 and 240. A bar at 100
                // goes to 60 + 50/200 × 180 = 105. y keeps the bar's own seat.
                seats[i] = (seats[first].X + (bars[i].X - bars[first].X) / run * (seats[last].X - seats[first].X), seats[i].Y);
            }
        }
        return seats;
    }

    /// <summary>
    /// Which face a bar belongs to — top at or above the horizontal centreline, bottom
    /// below it — and the height of its outer surface, rounded to six decimals.
    /// </summary>
    private static (bool Top, double Height) FaceLine((double X, double Y, double Diameter) bar, double midHeight) =>
        bar.Y >= midHeight ? (true, Math.Round(bar.Y + bar.Diameter / 2, 6))
                           : (false, Math.Round(bar.Y - bar.Diameter / 2, 6));

    /// <summary>
    /// The ids of <paramref name="state"/>'s bars that rest in the bend: those in a corner
    /// whose surface touches the bend's circle within <see cref="RestingTolerance_mm"/>.
    /// Empty when the link wears no bend.
    /// </summary>
    public static IReadOnlySet<Guid> RestingInTheBends(ApplicationState state)
    {
        StirrupCage cage = StirrupCage.For(state);
        double bendDiameter = state.Stirrups.BendDiameter;
        // Without an inset cage there is no bend, and no bar can rest in one.
        if (cage is not StirrupCage.Placed { Placement: CagePlacement.InsetsTheRegion } placed ||
            BendOf(placed, bendDiameter) is not { } bend)
        {
            return new HashSet<Guid>();
        }
        // A bar rests when it sits in a corner and its outer surface, centre distance plus half
        // its diameter, lies within 1e-3 mm of the bend radius. Bars short of the bend or pressed
        // past it do not count.
        return state.Reinforcement.Bars.Where(b =>
                InTheCornerOf(b.X, b.Y, b.Diameter, placed.Region, bend) is { } corner &&
                Math.Abs(corner.Distance + b.Diameter / 2 - bend.BendDiameter_mm / 2) <= RestingTolerance_mm)
            .Select(b => b.Id)
            .ToHashSet();
    }

    /// <summary>
    /// The bars resting in the bend that overlap, in height, a bar not resting in the bend
    /// that lies closer to the middle of the region.
    /// </summary>
    public static IReadOnlySet<Guid> CornersBesideTheirRow(ApplicationState state)
    {
        StirrupCage cage = StirrupCage.For(state);
        if (cage is not StirrupCage.Placed { Placement: CagePlacement.InsetsTheRegion } placed)
        {
            return new HashSet<Guid>();
        }

        // The result can only be a subset of the resting bars, so an empty resting set is returned
        // as it is.
        IReadOnlySet<Guid> inTheBend = RestingInTheBends(state);
        if (inTheBend.Count == 0)
        {
            return inTheBend;
        }

        var bars = state.Reinforcement.Bars;
        double bottom = placed.Region.Bottom;
        double top = placed.Region.Bottom + placed.Region.Height;
        // A resting bar qualifies when some non-resting bar overlaps it in height and the resting
        // bar's centre lies farther from its nearer top or bottom edge. Example: region 0–400,
        // resting bar at y=60 and other at y=50 gives 60 > 50, so it qualifies.
        return bars.Where(bar => inTheBend.Contains(bar.Id) &&
                bars.Any(other => !inTheBend.Contains(other.Id) &&
                    Math.Abs(other.Y - bar.Y) < (other.Diameter + bar.Diameter) / 2 &&
                    Math.Min(bar.Y - bottom, top - bar.Y) > Math.Min(other.Y - bottom, top - other.Y)))
            .Select(bar => bar.Id)
            .ToHashSet();
    }

    /// <summary>
    /// The one seat: a bar in a corner whose surface reaches past the bend's circle is
    /// pulled along the corner's radial line until it sits tangent to that circle; any
    /// other bar stays where it is.
    /// </summary>
    public static (double X, double Y) InTheBend(double x, double y, double barDiameter_mm, StirrupRegion region, LinkBend bend)
    {
        // Bars outside any corner keep their position.
        if (InTheCornerOf(x, y, barDiameter_mm, region, bend) is not (double rootX, double rootY, double distance))
        {
            return (x, y);
        }
        double surface = bend.BendDiameter_mm / 2;
        double halfBar = barDiameter_mm / 2;
        // A bar whose surface is already inside the bend's circle, or tangent to it within
        // tolerance, is not pushed outward.
        if (distance + halfBar <= surface + Tolerance_mm)
        {
            return (x, y);
        }
        // Scales the offset from the bend centre so that the bar centre ends up surface − halfBar
        // away, leaving the bar tangent. Example: bend 40 (radius 20), bar 16, distance 15 gives
        // 15+8 > 20, so scale = 12/15 = 0.8. distance is always positive here, because halfBar <
        // surface.
        double scale = (surface - halfBar) / distance;
        return (rootX + (x - rootX) * scale, rootY + (y - rootY) * scale);
    }

    /// <summary>
    /// The centre of the bend's circle in the corner a bar's centre sits in, and the bar
    /// centre's distance from it. Null when the bar is as large as the bend, the region
    /// is too small for the bend, the bar lies outside the region, or it is in no corner.
    /// </summary>
    private static (double X, double Y, double Distance)? InTheCornerOf(double x, double y, double barDiameter_mm, StirrupRegion region, LinkBend bend)
    {
        double surface = bend.BendDiameter_mm / 2;
        double halfBar = barDiameter_mm / 2;
        // These are the link's inner faces: the region's edges moved inward by the bend's inner
        // face cover.
        double left = region.Left + bend.InnerFaceCover_mm;
        double right = region.Left + region.Width - bend.InnerFaceCover_mm;
        double bottom = region.Bottom + bend.InnerFaceCover_mm;
        double top = region.Bottom + region.Height - bend.InnerFaceCover_mm;
        // A bar at least as large as the bend would give a non-positive scale. A side shorter than
        // one bend diameter leaves no room for two corner circles. Centres on or beyond an inner
        // face are excluded by the strict comparisons.
        if (halfBar >= surface ||
            right - left < 2 * surface ||
            top - bottom < 2 * surface ||
            x <= left || x >= right ||
            y <= bottom || y >= top)
        {
            return null;
        }
        // The bend centre's x is set only when the bar centre lies within a bend radius of a side
        // face. The same applies to y below.
        double? rootX =
            x < left + surface ? left + surface :
            x > right - surface ? right - surface :
            null;
        double? rootY =
            y < bottom + surface ? bottom + surface :
            y > top - surface ? top - surface :
            null;
        // A bar that is near only one face sits on a straight run, not in a corner, so both
        // coordinates are required.
        if (rootX is not { } rX || rootY is not { } rY)
        {
            return null;
        }
        double dX = x - rX, dY = y - rY;
        return (rX, rY, Math.Sqrt(dX * dX + dY * dY));
    }
}
