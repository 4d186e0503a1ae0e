using ZalroNo.Section.Core.Validation;
using NetTopologySuite.Geometries;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Where a reinforcement bar's centre may stand — the section's outline shrunk by the cover and half
/// the bar diameter. Geometry is held in metres; every member reports millimetres.
/// </summary>
internal sealed class BarCentreRegion
{
    private const double MmPerM = 1000.0;

    /// <summary>A small tolerance, in millimetres, for floating-point dust on the inset geometry.</summary>
    public const double Slack_mm = 0.001;

    /// <summary>Keeps a sampled height a sliver inside the region's bottom and top.</summary>
    private const double Nudge_m = 1e-6;

    /// <summary>
    /// The inset outline in metres, which may come in several pieces.
    /// </summary>
    private readonly Geometry _region;
    private readonly Envelope _bounds;

    private BarCentreRegion(Geometry region)
    {
        _region = region;
        // Cached because every height query clamps against these bounds.
        _bounds = region.EnvelopeInternal;
    }

    /// <summary>The bottom-most height bar centres can reach, in mm.</summary>
    public double BottomY => _bounds.MinY * MmPerM;

    /// <summary>The top-most height bar centres can reach, in mm.</summary>
    public double TopY => _bounds.MaxY * MmPerM;

    /// <summary>Whether a bar may stand with its centre at (x, y) in millimetres.</summary>
    public bool Holds(double x_mm, double y_mm) =>
        _region.Covers(_region.Factory.CreatePoint(new Coordinate(x_mm / MmPerM, y_mm / MmPerM)));

    /// <summary>
    /// Region for a bar of this diameter in the section's rendered outline, or null where the section
    /// has no outline or the inset closes it up.
    /// </summary>
    public static BarCentreRegion? Of(GeometryState geometry, double diameter, double cover)
    {
        if (SectionGeometryBuilder.BuildRenderOutline(geometry)?.Polygon is not { } outline)
            return null;
        return Inside(outline, diameter, cover);
    }

    /// <summary>
    /// Region for the outline shrunk by <c>cover + diameter / 2</c>, so the bar's full extent keeps its
    /// cover. Returns null where the inset closes the outline up.
    /// </summary>
    public static BarCentreRegion? Inside(Geometry outline, double diameter, double cover)
    {
        // The inset is cover plus half the bar diameter, e.g. 30 + 16 / 2 = 38. This way the bar's
        // surface, not just its centre, keeps the cover.
        if (ConcreteInset.Inward(outline, cover + diameter / 2.0) is not { } region)
            return null;
        return new BarCentreRegion(region);
    }

    /// <summary>
    /// The outer ends of the region at its bottom and top: bottom-left, bottom-right, top-left,
    /// top-right, in millimetres. Null when either height has no span.
    /// </summary>
    public IReadOnlyList<(double X, double Y)>? Corners()
    {
        if (OuterEnds(BottomY) is not { } bottom || OuterEnds(TopY) is not { } top)
            return null;

        // Corners take the outermost ends across all pieces, unlike SpanAt, which uses the widest
        // single piece.
        return [(bottom.Left, BottomY), (bottom.Right, BottomY), (top.Left, TopY), (top.Right, TopY)];
    }

    /// <summary>
    /// The horizontal extent a bar centre at height <paramref name="y_mm"/> may occupy, in
    /// millimetres. A sectioned outline answers with its widest piece; null when nothing is clear there.
    /// </summary>
    public (double Left, double Right)? SpanAt(double y_mm)
    {
        // MaxBy gives null on an empty list of envelopes, which means nothing is clear at this
        // height.
        var widest = Pieces(y_mm).MaxBy(p => p.Width);
        if (widest is null)
            return null;
        return (widest.MinX * MmPerM, widest.MaxX * MmPerM);
    }

    /// <summary>The leftmost and rightmost ends across all pieces at a height, in mm.</summary>
    private (double Left, double Right)? OuterEnds(double y_mm)
    {
        var pieces = Pieces(y_mm);
        if (pieces is null || pieces.Count <= 0)
            return null;
        return (pieces.Min(p => p.MinX) * MmPerM, pieces.Max(p => p.MaxX) * MmPerM);
    }

    /// <summary>The envelopes of the region's pieces cut by a horizontal line at the given height.</summary>
    private List<Envelope> Pieces(double y_mm)
    {
        // Clamping a millionth of a metre inside the bounds lets a cut at exactly BottomY or TopY
        // cross the region instead of grazing its edge.
        var y_m = Math.Min(Math.Max(y_mm / MmPerM, _bounds.MinY + Nudge_m), _bounds.MaxY - Nudge_m);
        // The line overshoots the bounds by a metre on each side, so it crosses every piece.
        var cut = _region.Intersection(_region.Factory.CreateLineString(new[]
        {
            new Coordinate(_bounds.MinX - 1.0, y_m),
            new Coordinate(_bounds.MaxX + 1.0, y_m),
        }));
        // Empty parts of the intersection have null envelopes and are dropped.
        return Enumerable.Range(0, cut.NumGeometries)
            .Select(i => cut.GetGeometryN(i).EnvelopeInternal)
            .Where(e => !e.IsNull)
            .ToList();
    }
}
