using System.Collections.Immutable;
using System.Globalization;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>
/// Puts the shapes read from a drawing together, into the rings they are, and says what it could not make anything of.
///
/// The things that join end to end make a ring, which is a boundary's OUTSIDE or one of its HOLES. Walking what actually shares an end up to one and the same joint is what does it, so the thing joins itself at its
/// exact point rather than by the distance apart two numbers happen to be off by.
///
/// When a chain does not close, it is reported with the gap between its free ends, unless it is a lone straight line, which is not a
/// boundary at all. A nearly closed chain may be snapped shut, and a closure recorded earlier is applied to the boundary it names.
/// An open chain whose free ends both stand on the line the section is cut on is also kept as its own thing to draw.
/// </summary>
internal static class CadLoopAssembly
{
    /// <summary>1/10 000 mm: how far apart the end of one shape and the start of the next can be and still be the same joint.</summary>
    private const double JoinTolerance_mm = 1e-4;

    /// <summary>1 mm: how close a line has to pass over the cut to be the one the cut is drawn on, and not the boundary it stands beside.</summary>
    private const double OnTheCutLine_mm = 1.0;

    public static (ImmutableArray<CadNamedRing> Rings, ImmutableArray<CadRejection> Rejections, ImmutableArray<TracedPath> TheCutMadeVisible) Assemble(
        IReadOnlyList<CadSegment> segments, CadClosurePolicy closure, IReadOnlyList<CadBrokenLine> brokenLines)
    {
        var nodes = new List<Point>();
        var ends = new (int First, int Last)[segments.Count];

        for (var i = 0; i < segments.Count; i++)
        {
            // The first node within the join tolerance wins, so which joint an end snaps to
            // depends on segment order. Ends 0.00005 mm apart share a node, while ends 0.0002 mm
            // apart get two nodes and the chain stops there.
            ends[i] = (First: NodeAt(nodes, segments[i].Corners[0].Position),
                Last: NodeAt(nodes, segments[i].Corners[^1].Position));
        }

        var used = new bool[segments.Count];
        var rings = ImmutableArray.CreateBuilder<CadNamedRing>();
        var rejections = ImmutableArray.CreateBuilder<CadRejection>();
        var theCutMadeVisible = ImmutableArray.CreateBuilder<TracedPath>();

        var named = closure as CadClosurePolicy.CloseTheseNamedBoundaries;
        // Under any other policy there are no recorded closures, so the check after the loop can
        // never throw.
        var closures = named is not null ? named.Closures : ImmutableArray<CadRecordedClosure>.Empty;
        var recordsApplied = new HashSet<CadRecordedClosure>();

        for (var seed = 0; seed < segments.Count; seed++)
        {
            if (used[seed])
            {
                continue;
            }

            var chain = Walk(seed, segments, ends, used);
            // A single segment whose first and last corners fall on one node counts as closed
            // without any joining.
            var closed = StartNodeOf(chain[0], ends) == EndNodeOf(chain[^1], ends);
            var corners = Concatenate(chain, segments, closed);

            // This stays zero for a closed chain, and for a snapped one the gap is copied into
            // snappedGap_mm.
            var endsStoodApart_mm = 0.0;
            var snappedGap_mm = 0.0;
            CadRecordedClosure? applied = null;

            if (!closed)
            {
                // A lone straight line left open is not there to bound anything, so there is nothing to say about it.
                if (!WasMeantToBoundSomething(chain, segments))
                {
                    continue;
                }

                endsStoodApart_mm = GapOf(chain, ends, nodes);

                // A boundary read before, by its name and only while it is the same gap it was read at, can be accepted as
                // exactly the one that was read before — and if it IS that one, what it leaves open is said about nowhere,
                // because it already was.
                applied = closures.FirstOrDefault(c => c.Describes(NameOf(chain, segments), endsStoodApart_mm));

                if (applied is null)
                {
                    // A chain is snapped only under the snapping policy, and only when its gap is
                    // within the tolerance for the size of its bounding box. Otherwise it is
                    // rejected as open.
                    if (closure is not CadClosurePolicy.SnapANearlyClosedBoundary
                        || endsStoodApart_mm > CadClosurePolicy.ToleranceFor(BoundingDiagonal(corners)))
                    {
                        // The open chain is always reported, even when it is also kept below for
                        // drawing.
                        rejections.Add(OpenChain(chain, segments, ends, nodes, corners, endsStoodApart_mm));

                        // A line whose free ends both stand on the segment the section is cut on is kept as a closed path,
                        // so it can be drawn with the rings.
                        if (!StoppedAtOneCutLine(nodes[StartNodeOf(chain[0], ends)], nodes[EndNodeOf(chain[^1], ends)], brokenLines))
                        {
                            continue;
                        }

                        // The open corners are wrapped as a closed path for drawing only, and no
                        // ring is made from them.
                        theCutMadeVisible.Add(TracedPath.Closed(corners));

                        continue;
                    }

                    // The corners stay open. The ring builder takes them as closed, so the gap
                    // becomes the closing edge, and its length is kept on the ring.
                    snappedGap_mm = endsStoodApart_mm;
                }
                else
                {
                    // The one that was drawn together HAS its line drawn twice over at the opening it closes: the three
                    // corners either end of that line, and the pair coincident over the opening — exactly what is wanted
                    // of that gap seen end on, but not what was read, and what was read is what is recorded.
                    corners = WithoutTheRetracedOpening(corners, NameOf(chain, segments));
                    // This tracks which recorded closures matched, so that any left unmatched can
                    // be reported once every chain has been seen.
                    recordsApplied.Add(applied);
                }
            }

            switch (CadRingCorners.Ring(corners))
            {
                case CadRingResult.Built built:
                    rings.Add(new CadNamedRing(
                        NameOf(chain, segments),
                        segments[chain[0].Index].Layer,
                        built.Ring,
                        chain.SelectMany(l => segments[l.Index].Placements).Distinct().ToArray().ToImmutableArray(),
                        snappedGap_mm,
                        applied));

                    break;

                case CadRingResult.RefusedTraced traced:
                    rejections.Add(new CadRejection.Traced
                    {
                        Entity = NameOf(chain, segments),
                        Reason = traced.Reason,
                        Path = traced.Path,
                        TheBoundaryWasStillRead = false
                    });

                    break;

                case CadRingResult.RefusedUntraced refused:
                    rejections.Add(new CadRejection.Untraced { Entity = NameOf(chain, segments), Reason = refused.Reason });

                    break;
            }
        }

        // A recorded closure that no boundary in this drawing matched is not a quiet outcome: the drawing or the reading has changed.
        var unfound = closures.Where(c => !recordsApplied.Contains(c)).ToList();

        // The throw comes only after all chains are assembled, and all rings and rejections from
        // this call are discarded with it.
        if (unfound.Count > 0)
        {
            throw new CadReadException(
                "This drawing does not hold the boundary a recorded reading is about: " +
                string.Join("; ", unfound.Select(c =>
                    string.Create(CultureInfo.InvariantCulture,
                        $"{c.Entity}, whose ends stood {c.EndsStoodApart_mm:0.0#} mm apart")))
                + ". Either the drawing was re-issued, or the reader now reads the boundary differently - read it again before deciding what to do with it.");
        }

        return (rings.ToImmutable(), rejections.ToImmutable(), theCutMadeVisible.ToImmutable());
    }

    /// <summary>
    /// True when one and the same line both ends of the chain stand on is the segment a cut has been drawn over. The ends are
    /// often nowhere near meeting, but what they stand on is what says what the boundary is drawn on top of.
    /// </summary>
    private static bool StoppedAtOneCutLine(Point from, Point to, IReadOnlyList<CadBrokenLine> brokenLines) =>
        brokenLines.Any(line => StandsOn(from, line) && StandsOn(to, line));

    private static bool StandsOn(Point point, CadBrokenLine line)
    {
        for (var i = 1; i < line.Points.Length; i++)
        {
            if (DistanceToSegment(point, line.Points[i - 1], line.Points[i]) <= OnTheCutLine_mm)
            {
                return true;
            }
        }

        return false;
    }

    private static double DistanceToSegment(Point point, Point a, Point b)
    {
        var px = point.X.Millimeters;
        var py = point.Y.Millimeters;
        var ax = a.X.Millimeters;
        var ay = a.Y.Millimeters;
        var length2 = Math.Pow(b.X.Millimeters - ax, 2) + Math.Pow(b.Y.Millimeters - ay, 2);

        // t is the projection clamped to the segment, so points beyond either end measure to that
        // end. A zero-length segment measures to a. For example, (5, 1) against (0, 0)–(10, 0)
        // gives t = 0.5 and a distance of 1 mm, which still counts as on the cut line.
        var t = length2 <= 0 ? 0.0 : Math.Clamp(((px - ax) * (b.X.Millimeters - ax) + (py - ay) * (b.Y.Millimeters - ay)) / length2, 0.0, 1.0);

        return Math.Sqrt(Math.Pow(px - (ax + t * (b.X.Millimeters - ax)), 2) + Math.Pow(py - (ay + t * (b.Y.Millimeters - ay)), 2));
    }

    /// <summary>
    /// A polyline that retraces its opening piece before going round. Its corners are the opening out, then <i>the same joint again</i>, then the
    /// round trip home — the drawing's line drawn twice over at the closure, which is how it draws an opening closed end on. Reading it as written
    /// would put two coincident vertices in one ring, which is a consequence of a DRAWING rather than one of the geometry.
    /// </summary>
    private static ImmutableArray<TracedVertex> WithoutTheRetracedOpening(ImmutableArray<TracedVertex> corners, string entity)
    {
        // A retraced opening needs at least four corners, with the last one back on the second.
        if (corners.Length < 4 || !TheSamePoint(corners[1].Position, corners[^1].Position))
        {
            throw new CadReadException(
                $"{entity} is not the boundary its recorded reading is about. That reading is of a boundary where {
                    "its last corner is its second, because the polyline retraces its opening piece before going round"}, and this one is {
                    "not - read the drawing again before deciding what to do with it."}");
        }

        // This drops the first corner and the repeated one at the end, so 6 corners become 4.
        return corners[1..^1];
    }

    /// <summary>1/10 000 mm: how far apart the last corner and the second one have to be to be the same joint and no other.</summary>
    private static bool TheSamePoint(Point a, Point b)
    {
        var dx = a.X.Millimeters - b.X.Millimeters;
        var dy = a.Y.Millimeters - b.Y.Millimeters;
        // 1e-8 is (1e-4 mm)², the same limit as the join tolerance, compared squared to avoid a
        // square root.
        return dx * dx + dy * dy <= 1e-8;
    }

    /// How far apart a chain's free ends stand, in mm — zero for one whose ends do meet.
    private static double GapOf(List<Link> chain, (int First, int Last)[] ends, List<Point> nodes)
    {
        var from = nodes[StartNodeOf(chain[0], ends)];
        var to = nodes[EndNodeOf(chain[^1], ends)];
        return Math.Sqrt(Math.Pow(from.X.Millimeters - to.X.Millimeters, 2) + Math.Pow(from.Y.Millimeters - to.Y.Millimeters, 2));
    }

    /// How long the diagonal of a set of corners' bounding box is — the nearest thing to what a ring's size can be judged by.
    private static double BoundingDiagonal(ImmutableArray<TracedVertex> corners)
    {
        var xs = corners.Select(c => c.Position.X.Millimeters).ToList();
        var ys = corners.Select(c => c.Position.Y.Millimeters).ToList();
        var width = xs.Max() - xs.Min();
        var height = ys.Max() - ys.Min();
        return Math.Sqrt(width * width + height * height);
    }

    /// <summary>
    /// True when an open chain is more than one straight piece: a chain of several shapes, or one shape with more than two corners.
    /// A lone straight line is not a boundary read badly, and there is nothing wrong about a drawing that contains one.
    /// </summary>
    private static bool WasMeantToBoundSomething(List<Link> chain, IReadOnlyList<CadSegment> segments)
        => chain.Count > 1 || segments[chain[0].Index].Corners.Length > 2;

    private static int EndNodeOf(Link link, (int First, int Last)[] ends) =>
        link.Reversed ? ends[link.Index].First : ends[link.Index].Last;

    private static int StartNodeOf(Link link, (int First, int Last)[] ends) =>
        link.Reversed ? ends[link.Index].Last : ends[link.Index].First;

    /// <summary>
    /// Walks out from a seed in both directions, joining up whatever shapes share an end. At a joint with anything other than exactly one
    /// more shape the walk stops: there is no way to know which way the boundary went, and guessing is how a section ends up bounded by
    /// something the drawing never said.
    /// </summary>
    private static List<Link> Walk(int seed, IReadOnlyList<CadSegment> segments, (int First, int Last)[] ends, bool[] used)
    {
        // The seed is never reversed, so a chain's direction follows the direction its seed was
        // drawn in.
        var chain = new List<Link> { new(seed, false) };
        used[seed] = true;

        Extend(chain, forwards: true, segments, ends, used);
        Extend(chain, forwards: false, segments, ends, used);

        return chain;
    }

    private static void Extend(List<Link> chain, bool forwards, IReadOnlyList<CadSegment> segments, (int First, int Last)[] ends, bool[] used)
    {
        for (;;)
        {
            var tip = forwards ? EndNodeOf(chain[^1], ends) : StartNodeOf(chain[0], ends);
            // pinned is the chain's other free end. When tip reaches it, the chain has closed.
            var pinned = forwards ? StartNodeOf(chain[0], ends) : EndNodeOf(chain[^1], ends);

            // If the forward walk closes the loop, the backward walk returns at once, because its
            // tip is already the pinned end.
            if (tip == pinned)
            {
                return; // it has come round
            }

            // Only unused segments count. A shape already taken by an earlier chain cannot be a
            // branch here, so branch shapes left over become seeds of chains of their own.
            var found = Enumerable.Range(0, segments.Count)
                .Where(i => !used[i] && (ends[i].First == tip || ends[i].Last == tip))
                .ToList();

            // With zero or several candidates the walk stops. The leftover branches stay unused
            // and are walked from their own seeds later.
            if (found.Count != 1)
            {
                return; // free end, or a branch — either way the boundary cannot be walked any further without guessing
            }

            var next = found[0];
            used[next] = true;

            if (forwards)
            {
                // Walking forwards, a segment whose Last node is the tip is entered at its end, so
                // it is read reversed.
                chain.Add(new Link(next, Reversed: ends[next].Last == tip));
            }
            else
            {
                // Walking backwards, the prepended segment must finish at the tip, so it is
                // reversed when its First node is the tip.
                chain.Insert(0, new Link(next, Reversed: ends[next].First == tip));
            }
        }
    }

    /// <summary>
    /// Joins the shapes' corners end to end. Every shape's own last corner is the place its next one starts, so it is taken out — and
    /// for a closed chain the first corner is not doubled either, because <see cref="CadRingCorners.Ring"/> takes the ring as
    /// closed already. For an open chain the last shape's last corner is added once at the end.
    /// </summary>
    private static ImmutableArray<TracedVertex> Concatenate(List<Link> chain, IReadOnlyList<CadSegment> segments, bool closed)
    {
        var corners = ImmutableArray.CreateBuilder<TracedVertex>();

        foreach (var link in chain)
        {
            var segment = segments[link.Index];
            var readFrom = link.Reversed ? ReversedCorners(segment.Corners) : segment.Corners;

            // Each segment's last corner is the next segment's first, so it is skipped here to
            // avoid a doubled vertex at every joint.
            for (var i = 0; i < readFrom.Length - 1; i++)
            {
                corners.Add(readFrom[i]);
            }
        }

        if (!closed)
        {
            // A line that ends there has nothing going on from it, so its last corner carries no bulge:
            // this is where the boundary stops.
            var lastLink = chain[^1];
            var lastSegment = segments[lastLink.Index];
            var lastReadFrom = lastLink.Reversed ? ReversedCorners(lastSegment.Corners) : lastSegment.Corners;

            // Only an open chain gets its final corner back, and with bulge 0 so no arc leads off
            // the end.
            corners.Add(lastReadFrom[^1] with { Bulge = 0 });
        }

        return corners.ToImmutable();
    }

    private static ImmutableArray<TracedVertex> ReversedCorners(ImmutableArray<TracedVertex> corners)
    {
        var last = corners.Length - 1;

        return Enumerable.Range(0, corners.Length)
            .Select(j => new TracedVertex(
                corners[last - j].Position,
                // The corner written j back is where this corner comes from going the other way round. With the segment written the
                // other way the bulge on that corner bulges off the OTHER side, so it is the same arc. The LAST corner has nothing
                // going on from it: it is where the boundary stopped.
                j < last ? -corners[last - j - 1].Bulge : 0))
            .ToArray()
            .ToImmutableArray();
    }

    private static CadRejection OpenChain(
        List<Link> chain, IReadOnlyList<CadSegment> segments, (int First, int Last)[] ends,
        List<Point> nodes, ImmutableArray<TracedVertex> corners, double gap)
    {
        var from = nodes[StartNodeOf(chain[0], ends)];
        var to = nodes[EndNodeOf(chain[^1], ends)];

        return new CadRejection.Traced
        {
            Entity = NameOf(chain, segments),
            Reason = string.Format(CultureInfo.InvariantCulture, "it does not close: {4:F1} mm separates ({0:F1}, {1:F1}) from ({2:F1}, {3:F1}). Close it in the drawing.",
                from.X.Millimeters, from.Y.Millimeters, to.X.Millimeters, to.Y.Millimeters, gap),
            Path = TracedPath.Open(corners),
            TheBoundaryWasStillRead = false
        };
    }

    /// <summary>
    /// Several segments are named after the first, for example "P1 and 2 more" for a chain of
    /// three.
    /// </summary>
    private static string NameOf(List<Link> chain, IReadOnlyList<CadSegment> segments) => chain.Count == 1
        ? segments[chain[0].Index].Entity
        : $"{segments[chain[0].Index].Entity} and {chain.Count - 1} more";

    /// <summary>
    /// The joint two ends share, or a new one: ends within the joint tolerance of each other are the same joint.
    /// </summary>
    private static int NodeAt(List<Point> nodes, Point point)
    {
        for (var i = 0; i < nodes.Count; i++)
        {
            var dx = nodes[i].X.Millimeters - point.X.Millimeters;
            var dy = nodes[i].Y.Millimeters - point.Y.Millimeters;
            if (dx * dx + dy * dy <= JoinTolerance_mm * JoinTolerance_mm)
            {
                return i;
            }
        }

        nodes.Add(point);
        return nodes.Count - 1;
    }

    /// <summary>A shape in a chain, and whether it is walked from its end back to its start.</summary>
    private readonly record struct Link(int Index, bool Reversed);
}
