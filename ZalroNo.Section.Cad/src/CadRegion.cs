using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Cad;

/// <summary>
/// What the walls said about how one structure was closed, before anything is read off
/// them: the file's own confirmation made permanent.
/// </summary>
/// <param name="RingsClosed">
/// How many open chains the normaliser closed to reach what it did. A drawer who drew
/// square leaves this at zero.
/// </param>
/// <param name="LargestGap_mm">The widest gap that was closed, in millimetres.</param>
public sealed record CadClosureSummary(int RingsClosed, double LargestGap_mm)
{
    /// <summary>
    /// True for any positive count; zero means every chain was already closed.
    /// </summary>
    public bool AnythingWasClosed => RingsClosed > 0;

    /// <summary>
    /// An extraction with nothing to say about closure.
    /// </summary>
    public static CadClosureSummary None { get; } = new(0, 0);
}

/// <summary>
/// The structure one DXF boundary bounds, with its holes and its bars — the same half
/// <c>SectionBuilder.FromExtraction</c> consumes from a resource, now derivable
/// from a drawer's file. <see cref="Holes"/> and <see cref="Bars"/> are in the structure's
/// own millimetres.
/// </summary>
public sealed record CadRegion
{
    public required BoundaryRing Outline { get; init; }

    public required ImmutableArray<BoundaryRing> Holes { get; init; }

    public ImmutableArray<CadBar> Bars { get; init; } = [];

    /// <summary>
    /// The lettering and arrowheads when <c>CadExtractionOptions.KeepMarks</c> asked for
    /// them, kept whole rather than reduced to circles.
    /// </summary>
    public ImmutableArray<CadPlacedSymbol> Marks { get; init; } = [];

    public const double LargestBar_mm = 32d;

    public required ImmutableArray<string> Layers { get; init; }

    public required CadClosureSummary Closure { get; init; }

    /// <summary>
    /// Nothing closed is the normal case of a file a drawer closed before saving; the
    /// walkthrough treats anything else as a drawing held together by a tolerance.
    /// </summary>
    public ImmutableArray<CadRecordedClosure> RecordedClosures { get; init; } = [];

    /// <summary>
    /// Whether the outline is itself a bar, decided on what the drawing
    /// already contained.
    /// </summary>
    public bool OutlineIsABar => CadRegionNesting.IsABar(Outline);

    /// <summary>
    /// Whether a mark stands at the centre of one of the bars.
    /// </summary>
    public bool IsACentreMark(CadPlacedSymbol mark) =>
        Bars.Any(bar => StandsAtTheCentreOf(bar.Ring, mark.Position));

    /// <summary>
    /// Whether a ring's own geometry puts <paramref name="point"/> at its middle: within
    /// 10% of its smaller side in each direction.
    /// </summary>
    private static bool StandsAtTheCentreOf(BoundaryRing ring, Point point)
    {
        // Tolerance uses the smaller side for both axes. With bounds 20 × 40 mm it is 2 mm, so a
        // mark at x 11.5, y 21 from the corner still counts.
        var bounds = ring.Bounds;
        // A ring with zero width or height gets zero tolerance, so only its exact centre matches.
        double tolerance = CentreMarkReach * Math.Min(bounds.Width.Millimeters, bounds.Height.Millimeters);
        return Math.Abs(((bounds.MinX + bounds.MaxX) / 2 - point.X).Millimeters) <= tolerance &&
               Math.Abs(((bounds.MinY + bounds.MaxY) / 2 - point.Y).Millimeters) <= tolerance;
    }

    private const double CentreMarkReach = 0.1;

    /// <summary>
    /// Each hole's area is subtracted from the outline's, and no holes leaves the outline's area. A
    /// 300 × 500 outline with a 100 × 100 hole gives 150000 − 10000 = 140000 mm².
    /// </summary>
    public Area NetArea => Holes.Aggregate(Outline.EnclosedArea, (net, hole) => net - hole.EnclosedArea);

    /// <summary>
    /// This region moved so its outline's bottom-left corner sits on the origin — the
    /// drawing's coordinates are wherever the drawing put them, and nothing else downstream
    /// is allowed to depend on that a second time. A no-op on a
    /// region already there.
    /// </summary>
    public CadRegion OnBottomLeftOrigin()
    {
        // Taken once from the outline, so holes, bars and marks all move by the same amount and
        // keep their places relative to it.
        var (dx, dy) = ShiftToOrigin;
        return this with
        {
            Outline = Outline.Translated(dx, dy),
            Holes = [.. Holes.Select(hole => hole.Translated(dx, dy))],
            Bars = [.. Bars.Select(Placed)],
            Marks = [.. Marks.Select(Placed)],
        };
    }

    /// <summary>
    /// Uses this region's outline, so a bar must be placed through the region it was read with,
    /// before that region is moved.
    /// </summary>
    public CadBar Placed(CadBar ring)
    {
        var (dx, dy) = ShiftToOrigin;
        return ring with { Ring = ring.Ring.Translated(dx, dy) };
    }

    /// <summary>A placed symbol moved exactly as a ring on its layer — no rotation, so an
    /// arrowhead's direction survives it unchanged.</summary>
    public CadPlacedSymbol Placed(CadPlacedSymbol mark)
    {
        // Only the position changes; everything else is copied by with.
        var (dx, dy) = ShiftToOrigin;
        return mark with
        {
            Position = new Point(mark.Position.X + dx, mark.Position.Y + dy),
        };
    }

    /// <summary>
    /// Recomputed on each read, from the outline's bounds alone.
    /// </summary>
    private (Length Dx, Length Dy) ShiftToOrigin => Outline.Bounds.ShiftToOrigin;
}
