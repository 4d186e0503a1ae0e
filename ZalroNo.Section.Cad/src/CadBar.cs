using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>
/// One ring the walls drew that is a circle, with the layer it was drawn on.
/// </summary>
public sealed record CadBar(BoundaryRing Ring, string Layer)
{
    /// <summary>
    /// Width of the bounds; for a circle this equals its height.
    /// </summary>
    public double Diameter_mm => Ring.Bounds.Width.Millimeters;

    /// <summary>
    /// Midpoint of the bounds: bounds from 100 to 116 give 108.
    /// </summary>
    public Point Centre => new((Ring.Bounds.MinX + Ring.Bounds.MaxX) / 2, (Ring.Bounds.MinY + Ring.Bounds.MaxY) / 2);
}
