using NetTopologySuite.Geometries;

using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// A reinforcing-bar polygon of the shared polygon family (<see cref="CPGeom"/>), carrying the identity of
/// the bar it was built from.
/// </summary>
public sealed class BarGeom : CPGeom
{
    /// <summary>
    /// Only the polygon and material go to the base class. The bar's id is kept here so the bar can
    /// be looked up again.
    /// </summary>
    public BarGeom(Polygon polygon, IMaterial material, Guid barId) : base(polygon, material) =>
        BarId = barId;

    /// <summary>Source reinforcing bar identity. Diagnostics resolve this live from the current Section so
    /// provenance follows the bar's current diameter/depth instead of stale construction strings.</summary>
    public Guid BarId { get; }
}
