using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ZalroNo.UI.Visualization;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// Places chart labels so they keep clear of markers, a reserved card, the design ray's leg and the section contours,
/// trying alternative anchors for the ray labels and keeping the best-scoring layout.
/// </summary>
internal static class ChartLabelLayout
{
    /// <summary>How far a free label may move before the move counts as shoving it off its own ground.</summary>
    private const double MinSeparationPx = 6.0;

    /// <summary>
    /// The gap kept between a marker's edge and a label set beside it.
    /// </summary>
    private const double MarkerClearancePx = 6.0;
    /// <summary>
    /// Marker centres closer than this give no ray direction.
    /// </summary>
    private const double RayDirectionFloorPx = 2.0;
    /// <summary>
    /// Free pushing within this many pixels counts as clean and cannot decide between layouts.
    /// </summary>
    private const double ShoveTolerancePx = 2.0;
    /// <summary>
    /// How much nearer another point must be before a label counts as misread.
    /// </summary>
    private const double MisreadMarginPx = 2.0;

    /// <summary>The sides a free label may be sent to beside its marker, tried in this order.</summary>
    private static readonly Vector[] FreeLabelSides =
    [
        new Vector(-Math.Sqrt(0.5), -Math.Sqrt(0.5)),
        new Vector(Math.Sqrt(0.5), -Math.Sqrt(0.5)),
        new Vector(-1.0, 0.0),
        new Vector(1.0, 0.0),
    ];

    /// <summary>The offsets that move each label off its desired spot; labels whose marker lies under the card are left out, and the card is kept clear like a marker.</summary>
    public static IReadOnlyDictionary<string, Vector> Solve(
        IReadOnlyList<ChartLabelSite> sites,
        IReadOnlyList<Rect> points,
        IReadOnlyList<IReadOnlyList<Point>> contours,
        Rect drawArea,
        Rect card)
    {
        // An empty or zero-area card counts as no card. Rect.Empty is then passed on, so the
        // emptiness check further down decides alone.
        bool cardReserved = !card.IsEmpty && card.Width > 0.0 && card.Height > 0.0;

        // Labels whose marker lies under the card get no entry in the result at all, not a zero
        // move.
        IReadOnlyList<ChartLabelSite> placed = cardReserved
            ? [.. sites.Where(s => !IsUnderCard(s, card))]
            : sites;

        return SolveVisible(placed, points, contours, drawArea, cardReserved ? card : Rect.Empty);
    }

    /// <summary>Whether the centre of this label's marker lies under the card.</summary>
    public static bool IsUnderCard(ChartLabelSite site, Rect card)
    {
        return !card.IsEmpty && card.Width > 0.0 && card.Height > 0.0 &&
               !site.Marker.IsEmpty && card.Contains(Centre(site.Marker));
    }

    private static IReadOnlyDictionary<string, Vector> SolveVisible(
        IReadOnlyList<ChartLabelSite> sites,
        IReadOnlyList<Rect> points,
        IReadOnlyList<IReadOnlyList<Point>> contours,
        Rect drawArea,
        Rect card)
    {
        if (sites.Count == 0)
        {
            return new Dictionary<string, Vector>(StringComparer.Ordinal);
        }

        ////Only the markers a placement could meaningfully sit on take part - a marker far from every label could not be the one a label reads as its own.
        var near = points.Where(p => sites.Any(s => Reach(s).IntersectsWith(p))).ToList();

        ////The card is kept clear exactly as the markers are.
        IReadOnlyList<Rect> keepClear = card.IsEmpty
            ? near
            : [.. near, card];

        Attempt Score(IReadOnlyList<ChartLabelSite> layout)
        {
            // The card reaches the engine and the covered count through keepClear. Misreads use
            // only the near points, so the card never counts as another point.
            IReadOnlyDictionary<string, Vector> moves = SolveOnce(sites, layout, keepClear, drawArea);
            return new Attempt(
                layout,
                moves,
                new LayoutScore(
                    CoveredMarkers(sites, keepClear, moves) + RayLabelsOnTheLeg(sites, moves) + ForceLabelsOnAContour(sites, contours, moves),
                    NearerAnotherPoint(sites, near, moves),
                    ShovedFreeLabelsPx(sites, moves)));
        }

        Attempt? best = null;
        foreach (IReadOnlyList<ChartLabelSite> layout in Candidates(sites, drawArea))
        {
            Attempt attempt = Score(layout);
            if (best is null || attempt.Score.Beats(best.Score))
            {
                best = attempt;
            }

            // Candidates come best first and only a strict win replaces the leader. The first
            // clean layout ends the search, and ties go to the earlier one.
            if (best.Score.IsClean)
            {
                break;
            }
        }

        ////Only as a last resort: free labels still covering or misreading a marker try the sides beside it.
        foreach (string id in sites.Where(s => s.Role == ChartLabelRole.Free && !s.Marker.IsEmpty).Select(s => s.Id))
        {
            // Only covering and misreading start side tries. A layout whose sole cost is free
            // pushing is left as it is.
            if (best.Score.Covered == 0 && best.Score.Misread == 0)
            {
                break;
            }

            ChartLabelSite site = best.Layout.First(s => s.Id == id);
            if (!IsMisplaced(site, Placed(sites, id, best.Moves), sites, keepClear, near))
            {
                continue;
            }

            foreach (Vector side in FreeLabelSides)
            {
                // The swap matches by reference because the site was taken from this same layout.
                // Sites are records, so value equality could also match an equal copy.
                Attempt side_attempt = Score([.. best.Layout.Select(s => ReferenceEquals(s, site) ? PlaceBeside(s, side) : s)]);
                if (side_attempt.Score.Beats(best.Score))
                {
                    best = side_attempt;
                }
            }
        }

        return best.Moves;
    }

    private static Rect Placed(IReadOnlyList<ChartLabelSite> sites, string id, IReadOnlyDictionary<string, Vector> moves)
    {
        Rect box = sites.First(s => s.Id == id).Desired;
        if (moves.TryGetValue(id, out Vector shift))
        {
            box.Offset(shift);
        }

        return box;
    }

    /// <summary>Whether the label at this box covers a marker or a kept-clear area, or sits nearer another point than its own.</summary>
    private static bool IsMisplaced(ChartLabelSite label, Rect box, IReadOnlyList<ChartLabelSite> sites, IReadOnlyList<Rect> keepClear, IReadOnlyList<Rect> points)
    {
        return keepClear.Concat(sites.Select(s => s.Marker)).Any(marker => Overlaps(box, marker)) ||
               IsNearerAnotherPoint(label, box, sites, points);
    }

    private static bool Overlaps(Rect box, Rect marker)
    {
        Rect clip = Rect.Intersect(box, marker);
        // Touching rectangles intersect in a zero-width or zero-height rectangle, so a label that
        // only touches a marker does not cover it.
        return !clip.IsEmpty && clip.Width > 0.0 && clip.Height > 0.0;
    }

    /// <summary>The ground a label, anchored where it is, may look over for what it names.</summary>
    private static Rect Reach(ChartLabelSite site)
    {
        Rect reach = site.Desired;
        // Example: a 40x12 label with 10 px drift is padded 50 px each way, giving a 140x112
        // reach.
        double pad = Math.Max(reach.Width, reach.Height) + site.MaxDriftPx;
        reach.Inflate(pad, pad);
        return reach;
    }

    /// <summary>The quarter turn of an axis toward the top of the screen.</summary>
    private static Vector Above(Vector axis)
    {
        var topward = new Vector(axis.Y, -axis.X);
        // Screen Y grows downward, so the normal with non-positive Y is kept. For axis (0,1)
        // neither normal points up, and (1,0) is returned.
        return topward.Y > 0.0 ? -topward : topward;
    }

    /// <summary>The ray labels crossing the half-line that runs from the design force's marker away from the capacity point.</summary>
    private static int RayLabelsOnTheLeg(IReadOnlyList<ChartLabelSite> sites, IReadOnlyDictionary<string, Vector> moves)
    {
        ChartLabelSite? bar = SingleWithMarker(sites, ChartLabelRole.DesignForce);
        if (Outward(bar, SingleWithMarker(sites, ChartLabelRole.CapacityPoint)) is not { } outward)
        {
            return 0;
        }

        Point legFrom = Centre(bar!.Marker);

        // Every role except free is checked, not only the force label. The half-line starts at the
        // force marker's centre and runs away from the capacity point.
        return sites.Count(s => s.Role != ChartLabelRole.Free && CrossesHalfLine(Placed(sites, s.Id, moves), legFrom, -outward));
    }

    /// <summary>The design force labels crossing a segment of any contour.</summary>
    private static int ForceLabelsOnAContour(IReadOnlyList<ChartLabelSite> sites, IReadOnlyList<IReadOnlyList<Point>> contours, IReadOnlyDictionary<string, Vector> moves)
    {
        return sites.Count(s => s.Role == ChartLabelRole.DesignForce &&
                                CrossesAnyContour(Placed(sites, s.Id, moves), contours));
    }

    private static bool CrossesAnyContour(Rect box, IReadOnlyList<IReadOnlyList<Point>> contours)
    {
        foreach (IReadOnlyList<Point> contour in contours)
        {
            // Only consecutive points are joined. A contour with fewer than two points adds
            // nothing, and the last point is not joined back to the first.
            for (int k = 0; k + 1 < contour.Count; k++)
            {
                // With the segment as direction and a reach of 1, the parameter runs from 0 to 1,
                // which covers exactly the segment.
                if (Crosses(box, contour[k], contour[k + 1] - contour[k], 1.0))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>Whether a box takes any part of the half-line from a point along a direction.</summary>
    private static bool CrossesHalfLine(Rect box, Point from, Vector direction)
    {
        return Crosses(box, from, direction, double.PositiveInfinity);
    }

    /// <summary>Whether a box takes any part of the line from a point along a direction, up to reach times the direction.</summary>
    private static bool Crosses(Rect box, Point from, Vector direction, double reach)
    {
        // enter and leave are shared by both axes, so the result is the overlap of the X and Y
        // intervals within 0..reach. The comparisons are strict, so a line that only touches an
        // edge, or runs along one, does not count.
        double leave = reach, enter = 0.0;
        bool Slab(double start, double step, double low, double high)
        {
            if (Math.Abs(step) < 1e-12)
            {
                // A line parallel to this axis counts only when it runs strictly inside the slab.
                return start > low && start < high;
            }

            (double a, double b) = ((low - start) / step, (high - start) / step);
            enter = Math.Max(enter, Math.Min(a, b));
            leave = Math.Min(leave, Math.Max(a, b));
            return enter < leave;
        }

        return Slab(from.X, direction.X, box.Left, box.Right) && Slab(from.Y, direction.Y, box.Top, box.Bottom);
    }

    /// <summary>How far the free labels were moved beyond the allowed separation, summed.</summary>
    private static double ShovedFreeLabelsPx(IReadOnlyList<ChartLabelSite> sites, IReadOnlyDictionary<string, Vector> moves)
    {
        return sites.Where(s => s.Role == ChartLabelRole.Free)
            .Sum(s => moves.TryGetValue(s.Id, out Vector shift) ? Math.Max(0.0, shift.Length - MinSeparationPx) : 0.0);
    }

    /// <summary>The labels with a marker that lie nearer another point than their own.</summary>
    private static int NearerAnotherPoint(IReadOnlyList<ChartLabelSite> sites, IReadOnlyList<Rect> points, IReadOnlyDictionary<string, Vector> moves)
    {
        return sites.Count(label => !label.Marker.IsEmpty && IsNearerAnotherPoint(label, Placed(sites, label.Id, moves), sites, points));
    }

    private static bool IsNearerAnotherPoint(ChartLabelSite label, Rect box, IReadOnlyList<ChartLabelSite> sites, IReadOnlyList<Rect> points)
    {
        if (label.Marker.IsEmpty)
        {
            return false;
        }

        double own = Gap(box, label.Marker);
        return sites.Where(s => s.Id != label.Id && !s.Marker.IsEmpty).Select(s => s.Marker).Concat(points)
            .Where(other => other != label.Marker)
            .Any(other => Gap(box, other) < own - MisreadMarginPx);
    }

    private static double Gap(Rect a, Rect b)
    {
        double dx = Math.Max(0.0, Math.Max(a.Left - b.Right, b.Left - a.Right));
        double dy = Math.Max(0.0, Math.Max(a.Top - b.Bottom, b.Top - a.Bottom));
        return Math.Sqrt((dx * dx) + (dy * dy));
    }

    private static int CoveredMarkers(IReadOnlyList<ChartLabelSite> sites, IReadOnlyList<Rect> points, IReadOnlyDictionary<string, Vector> moves)
    {
        return sites.Sum(label =>
        {
            Rect box = Placed(sites, label.Id, moves);
            // Each overlapped marker counts once per listing, including the label's own marker and
            // the card. A marker listed both as a site marker and among the points counts twice.
            return sites.Select(s => s.Marker).Concat(points)
                .Count(marker => Overlaps(box, marker));
        });
    }

    /// <summary>One run of the layout engine over the given layout, keeping the points and every label's marker clear.</summary>
    /// <remarks>Each move is measured from the label's original desired spot; sub-pixel moves are dropped.</remarks>
    private static IReadOnlyDictionary<string, Vector> SolveOnce(
        IReadOnlyList<ChartLabelSite> sites,
        IReadOnlyList<ChartLabelSite> anchored,
        IReadOnlyList<Rect> points,
        Rect drawArea)
    {
        var moves = new Dictionary<string, Vector>(StringComparer.Ordinal);
        var boxes = new List<LabelBox>(anchored.Count);
        var avoid = new List<Rect>(points);
        var bySite = new Dictionary<string, ChartLabelSite>(sites.Count, StringComparer.Ordinal);
        foreach (ChartLabelSite s in sites)
        {
            bySite.TryAdd(s.Id, s);
        }

        var added = new HashSet<string>(anchored.Count, StringComparer.Ordinal);
        foreach (ChartLabelSite site in anchored)
        {
            // A repeated id keeps only its first site, matching the first-wins lookup built above.
            if (!added.Add(site.Id))
            {
                continue;
            }

            boxes.Add(new LabelBox(site.Id, site.Desired, site.Desired.TopLeft, site.Mobility, site.MaxDriftPx, default, 40.0, site.Priority));
            if (!site.Marker.IsEmpty)
            {
                // Every label's marker, its own included, goes to the engine as an area to avoid.
                avoid.Add(site.Marker);
            }
        }

        foreach (LabelPlacement placed in LabelLayoutEngine.Solve(new LabelLayoutInput(boxes, avoid, drawArea, 24, MinSeparationPx, 0.5)))
        {
            // Moves are always measured from the site's own desired spot, not the re-anchored one.
            // A re-anchored label therefore reports the anchor change plus the engine's shift, and
            // Placed relies on this when it offsets the original box.
            Vector shift = placed.Position - bySite[placed.Id].Desired.TopLeft;
            // A squared length of 0.25 is a half-pixel move. Anything smaller leaves the label out
            // of the map, so it stays on its desired spot.
            if (shift.LengthSquared > 0.25)
            {
                moves[placed.Id] = shift;
            }
        }

        return moves;
    }

    /// <summary>The same labels with the design force label set off the ray behind its marker and the capacity label set beyond its point along the ray; unchanged when there is no ray.</summary>
    private static IReadOnlyList<ChartLabelSite> AnchorRayLabelsOutward(IReadOnlyList<ChartLabelSite> sites, Rect drawArea)
    {
        ChartLabelSite? force = SingleWithMarker(sites, ChartLabelRole.DesignForce);
        ChartLabelSite? capacity = SingleWithMarker(sites, ChartLabelRole.CapacityPoint);
        if (Outward(force, capacity) is not { } o)
        {
            return sites;
        }

        ////A spot that would leave the drawing area gives way to the next; where none fits, the first one is kept.
        return sites
            .Select(s => ReferenceEquals(s, force) ? PlaceOffRayWithin(s, -o, drawArea) ?? PlaceOffRay(s, -o, Above(-o))
                : ReferenceEquals(s, capacity) ? PlaceBesideWithin(s, o, drawArea)
                : s)
            .ToList();
    }

    private static ChartLabelSite PlaceBesideWithin(ChartLabelSite site, Vector direction, Rect drawArea)
    {
        ChartLabelSite beside = PlaceBeside(site, direction);
        return drawArea.IsEmpty || drawArea.Contains(beside.Desired) ? beside : PlaceOffRayWithin(site, direction, drawArea) ?? beside;
    }

    /// <summary>The first of the off-ray spots (leaning along the ray, then not; above, then below) whose desired rectangle lies whole within the drawing area, or <see langword="null"/> when none does.</summary>
    private static ChartLabelSite? PlaceOffRayWithin(ChartLabelSite site, Vector lean, Rect drawArea)
    {
        Vector above = Above(lean);
        // Four spots in order: leaning above, leaning below, unleaned above, unleaned below.
        foreach (Vector ray in new[] { lean, new Vector(0.0, 0.0) })
        {
            foreach (Vector side in new[] { above, -above })
            {
                ChartLabelSite placed = PlaceOffRay(site, ray, side);
                if (drawArea.IsEmpty || drawArea.Contains(placed.Desired))
                {
                    return placed;
                }
            }
        }

        return null;
    }

    /// <summary>The label moved clear of its marker to the side, and along the lean by as much as it overhangs the marker that way.</summary>
    private static ChartLabelSite PlaceOffRay(ChartLabelSite site, Vector lean, Vector side)
    {
        Size size = site.Desired.Size;
        double mark = HalfExtent(site.Marker.Size, side);
        double text = HalfExtent(size, side);
        double gap = mark + text + MarkerClearancePx;
        // The label slides along the lean until its trailing edge lines up with the marker's.
        // Example: marker 8x8, label 40x12, side (0,-1), lean (1,0): the gap is 4 + 6 + 6 = 16 up,
        // the cant is 20 - 4 = 16 right, and both left edges sit 4 px left of the marker centre.
        double cant = Math.Max(0.0, HalfExtent(size, lean) - HalfExtent(site.Marker.Size, lean));
        Point anchor = Centre(site.Marker) + (side * gap) + (lean * cant);
        return site with { Desired = new Rect(anchor.X - (size.Width / 2.0), anchor.Y - (size.Height / 2.0), size.Width, size.Height) };
    }

    /////<summary>How far a box reaches towards a direction, from its centre.</summary>
    private static double HalfExtent(Size size, Vector direction) =>
        (size.Width / 2.0 * Math.Abs(direction.X)) + (size.Height / 2.0 * Math.Abs(direction.Y));

    /// <summary>The unit direction from the design force's marker to the capacity point's, or <see langword="null"/> when either is missing or the two lie too close to tell a direction.</summary>
    private static Vector? Outward(ChartLabelSite? force, ChartLabelSite? capacity)
    {
        if (force is null || capacity is null)
        {
            return null;
        }

        Vector direction = Centre(capacity.Marker) - Centre(force.Marker);
        if (direction.Length < RayDirectionFloorPx)
        {
            return null;
        }

        direction.Normalize();
        return direction;
    }

    /////<summary>The label moved a clear half-gap beside its marker, along the direction, keeping its own size.</summary>
    /// <remarks>The gap is how far the marker and the label each reach along the direction, plus the clearance, so the whole box - not only its centre - clears the marker.</remarks>
    private static ChartLabelSite PlaceBeside(ChartLabelSite site, Vector direction)
    {
        // Example: marker 8x8, label 40x12, direction (1,0): 4 + 20 + 6 = 30 px between centres,
        // leaving a 6 px strip between the boxes.
        double gap = RayExitDistance(site.Marker.Size, direction) + RayExitDistance(site.Desired.Size, direction) + MarkerClearancePx;
        Point anchor = Centre(site.Marker) + direction * gap;
        var box = new Rect(anchor.X - (site.Desired.Width / 2.0), anchor.Y - (site.Desired.Height / 2.0), site.Desired.Width, site.Desired.Height);
        return site with { Desired = box };
    }

    /// <summary>How far a ray from a box's centre runs along a direction before it leaves the box.</summary>
    private static double RayExitDistance(Size size, Vector direction)
    {
        // A zero component never limits the exit, so a purely horizontal direction uses only the
        // width.
        double alongX = Math.Abs(direction.X) > 0.0 ? size.Width / 2.0 / Math.Abs(direction.X) : double.MaxValue;
        double alongY = Math.Abs(direction.Y) > 0.0 ? size.Height / 2.0 / Math.Abs(direction.Y) : double.MaxValue;
        return Math.Min(alongX, alongY);
    }

    /////<summary>The centre of a rectangle.</summary>
    private static Point Centre(Rect rect) => new(rect.X + (rect.Width / 2.0), rect.Y + (rect.Height / 2.0));

    /////<summary>The single site with that role carrying a marker - the bar or the capacity point - or <see langword="null"/> when there is not exactly one to work with.</summary>
    private static ChartLabelSite? SingleWithMarker(IReadOnlyList<ChartLabelSite> sites, ChartLabelRole role)
    {
        ChartLabelSite? found = null;
        foreach (ChartLabelSite site in sites)
        {
            if (site.Role != role || site.Marker.IsEmpty)
            {
                continue;
            }

            // A second match makes the role ambiguous, and it is treated the same as none.
            if (found is not null)
            {
                return null;
            }

            found = site;
        }

        return found;
    }

    /// <param name="Covered">The markers covered by labels, plus the ray labels on the leg and the force labels on a contour.</param>
    /// <param name="Misread">The labels another point lies closer to than their own.</param>
    /// <param name="ShovedPx">How far the free labels were pushed past their own ground, summed.</param>
    /// <remarks>
    /// Compared down the declared tiers and never summed into one number: a pixel of free pushing must not be able
    /// to buy back a point a label sits on, and neither may buy back a misread.
    /// </remarks>
    private readonly record struct LayoutScore(int Covered, int Misread, double ShovedPx)
    {
        /// <summary>True when the layout costs nothing a better one could buy: nothing obscured, nothing read for the wrong point, and every free label on its own ground.</summary>
        public bool IsClean => Covered == 0 && Misread == 0 && ShovedPx <= ShoveTolerancePx;

        /// <summary>True when this layout is tier for tier better than the other.</summary>
        public bool Beats(LayoutScore other)
        {
            if (Covered != other.Covered)
            {
                return Covered < other.Covered;
            }

            if (Misread != other.Misread)
            {
                return Misread < other.Misread;
            }

            // Free pushing must win by more than the tolerance. With 2 px, 9 px does not beat 10
            // px, so near-ties keep the layout found first.
            return ShovedPx < other.ShovedPx - ShoveTolerancePx;
        }
    }

    /// <param name="Layout">The sites with the changed ones exchanged for their re-laid copies.</param>
    /// <param name="Moves">The sites that have to leave their own ground, and the distance.</param>
    private sealed record Attempt(IReadOnlyList<ChartLabelSite> Layout, IReadOnlyDictionary<string, Vector> Moves, LayoutScore Score);

    /// <summary>The layouts to try, best first: the ray labels anchored outward, then each combination of alternative sides for the capacity and design force labels.</summary>
    private static IEnumerable<IReadOnlyList<ChartLabelSite>> Candidates(IReadOnlyList<ChartLabelSite> sites, Rect drawArea)
    {
        IReadOnlyList<ChartLabelSite> anchored = AnchorRayLabelsOutward(sites, drawArea);
        yield return anchored;

        ChartLabelSite? force = SingleWithMarker(anchored, ChartLabelRole.DesignForce);
        ChartLabelSite? capacity = SingleWithMarker(anchored, ChartLabelRole.CapacityPoint);
        if (force is null && capacity is null)
        {
            yield break;
        }

        Vector? outward = Outward(force, capacity);
        // Without a ray, the alternatives fall back to plain beside spots around a horizontal
        // axis, so above is straight up.
        Vector o = outward ?? new Vector(1.0, 0.0);
        Vector above = Above(o);

        Func<ChartLabelSite, ChartLabelSite> Aside(Vector side, Vector lean) =>
            s => outward is null ? PlaceBeside(s, side) : PlaceOffRay(s, lean, side);

        Func<ChartLabelSite, ChartLabelSite>?[] forceSides = [null, Aside(above, -o), Aside(-above, -o)];

        ////The capacity label's own options - beside the ray on either side, or back toward the force; only the sides once the ray's ends could not be told apart.
        Func<ChartLabelSite, ChartLabelSite>?[] capacitySides = outward is null
            ? [null, Aside(above, o), Aside(-above, o)]
            : [
                null,
                Aside(above, o),
                s => PlaceBeside(s, -o),
                Aside(-above, o),
            ];

        foreach (Func<ChartLabelSite, ChartLabelSite>? capacitySide in capacitySides)
        {
            foreach (Func<ChartLabelSite, ChartLabelSite>? forceSide in forceSides)
            {
                ////The unchanged layout is the one already yielded, and a side for a missing label changes nothing.
                if ((forceSide is null && capacitySide is null) ||
                    (forceSide is not null && force is null) ||
                    (capacitySide is not null && capacity is null))
                {
                    continue;
                }

                // Matching by reference picks the very instances found in anchored, never an equal
                // record elsewhere.
                yield return anchored
                    .Select(s => ReferenceEquals(s, force) && forceSide is not null ? forceSide(s)
                        : ReferenceEquals(s, capacity) && capacitySide is not null ? capacitySide(s)
                        : s)
                    .ToList();
            }
        }
    }
}
