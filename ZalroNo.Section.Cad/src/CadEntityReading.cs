/*
 * Closed set of outcomes for reading one CAD entity: not a boundary, a boundary ring, a piece of
 * traced corners, or a refusal with a reason and possibly the traced path.
 */
namespace ZalroNo.Section.Cad;

using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Geometry;

internal abstract record CadEntityReading
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so no other type can add a
    /// case.
    /// </summary>
    private CadEntityReading() { }

    public sealed record NotABoundary : CadEntityReading
    {
        /// <summary>
        /// Carries no data, so one shared instance serves every non-boundary result.
        /// </summary>
        public static NotABoundary Instance { get; } = new();
    }

    public sealed record Boundary(BoundaryRing Ring) : CadEntityReading;

    public sealed record Piece(ImmutableArray<TracedVertex> Corners) : CadEntityReading;

    public sealed record RefusedTraced(string Reason, TracedPath Path) : CadEntityReading;

    public sealed record RefusedUntraced(string Reason) : CadEntityReading;
}
