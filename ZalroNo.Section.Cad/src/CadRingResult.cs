using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>
/// What one loop can make of itself once its corners have been read: a ring that bounds an
/// area, a traced path that refuses to form a ring, or too few corners to trace at all.
/// </summary>
internal abstract record CadRingResult
{
    /// <summary>
    /// The private constructor lets only the nested records derive from this type, so Built,
    /// RefusedTraced and RefusedUntraced are the only results a switch has to handle.
    /// </summary>
    private CadRingResult()
    {
    }

    /// <summary>
    /// The corners bound an area: its boundary is a closed <see cref="BoundaryRing"/>
    /// </summary>
    public sealed record Built(BoundaryRing Ring) : CadRingResult();

    /// <summary>
    /// The corners were traced, but <see cref="BoundaryRing.Traced"/> refused them as a ring
    /// </summary>
    /// <param name="Reason">Why the loop would not form a ring</param>
    /// <param name="Path">The corners as they were traced, closed</param>
    public sealed record RefusedTraced(string Reason, TracedPath Path) : CadRingResult();

    /// <summary>
    /// There are too few distinct corners to bound an area, so nothing was traced
    /// </summary>
    /// <param name="Reason">How many distinct corners were read, and why that is too few</param>
    public sealed record RefusedUntraced(string Reason) : CadRingResult();
}
