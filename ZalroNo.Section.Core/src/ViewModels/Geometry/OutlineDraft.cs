using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The outline as the user has it right now, kept by whichever view is being
/// edited.
/// </summary>
public sealed record OutlineDraft
{
    /// <summary>
    /// Every corner in order, stated or not.
    /// </summary>
    public required ImmutableArray<OutlineCorner> Corners { get; init; }

    /// <summary>
    /// The draft keeps its own immutable copy, and the source is enumerated only once.
    /// </summary>
    public static OutlineDraft Of(IEnumerable<OutlineCorner> corners) => new()
    {
        Corners = corners.ToArray().ToImmutableArray(),
    };

    /// <summary>
    /// The corners of <paramref name="ring"/>, without the closing point that
    /// repeats the first.
    /// </summary>
    public static OutlineDraft From(BoundaryRing ring)
    {
        ArgumentNullException.ThrowIfNull(ring);

        // A closed ring repeats its first point at the end, so a closed square of five points
        // gives four corners. With no points at all, Take gets -1 and yields nothing.
        return Of(ring.Points
            .Take(ring.Points.Count - 1)
            .Select(p => new OutlineCorner(p.X.Millimeters, p.Y.Millimeters)));
    }

    /// <summary>
    /// True once every corner is complete.
    /// </summary>
    public bool EveryCornerIsStated => Corners.All(c => c.IsStated);

    /// <summary>
    /// How a finished outline is refused, read off <see cref="Points"/>; no
    /// refusal while cells are empty.
    /// </summary>
    public BoundaryRingRefusal Refusal =>
        !EveryCornerIsStated ? BoundaryRingRefusal.None : StatedBoundary.Inspect(Points);

    /// <summary>The outline the refusal guards: the stated corners, in order.</summary>
    public BoundaryRing? Ring =>
        EveryCornerIsStated && Refusal == BoundaryRingRefusal.None
            ? StatedBoundary.Ring(Points)
            : null;

    private IReadOnlyList<Point> Points
    {
        get
        {
            List<Point> points = [];
            // Unstated corners are skipped. Refusal and Ring read this only once every corner is
            // stated, so nothing is dropped then. Each read builds a new list.
            points.AddRange(Corners.Where(c => c.IsStated).Select(c => c.AsPoint));
            return points;
        }
    }
}
