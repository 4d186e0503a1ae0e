using System.ComponentModel;

using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Seeds an explicitly stated custom outline from a part's current geometry — its boundary AND its voids, taken together.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class ExplicitOutlineSeed
{
    /// <summary>
    /// For a custom <paramref name="target"/>, the outgoing geometry stated as coordinates (<see cref="From"/>); for any other shape, that shape's default geometry.
    /// </summary>
    public static GeometryState OrDefaultFor(SectionShape target, GeometryState outgoing) =>
        target == SectionShape.CustomOutline
            ? From(outgoing)
            : GeometryState.CreateDefault(target);

    /// <summary>
    /// Resolves the part's rendered geometry (boundary AND voids) and states it as an explicit custom outline.
    /// </summary>
    /// <exception cref="InvalidOperationException">The part's geometry does not resolve to an outline.</exception>
    public static CustomOutlineGeometryState From(GeometryState outgoing)
    {
        ArgumentNullException.ThrowIfNull(outgoing);

        // Boundary and voids resolve together here; when they do not, this throws rather than seed
        // a custom outline with no boundary.
        var cpgeom = SectionGeometryBuilder.BuildRenderOutline(outgoing)
            ?? throw new InvalidOperationException($"A {SectionShapes.DisplayName(outgoing.Shape)} section whose voids do not resolve has no boundary to state as coordinates.");

        // Each hole becomes its own stated ring, so the seeded outline keeps its voids rather than
        // filling them in; no holes gives an outline with no voids.
        return CustomOutlineGeometryState.Create(
            SectionOutline.Explicit.Of(StatedBoundary.Ring(cpgeom.ExteriorPoints)),
            cpgeom.Holes.Select(hole => VoidShape.Explicit.Of(StatedBoundary.Ring(hole))));
    }
}
