using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Core.Validation;

/// <summary>The concrete surface of a member's outline, answering distance queries against
/// it.</summary>
/// <remarks>The boundary of the outline, holes included, is where the surface sits. The outline
/// is in metres; queries are in millimetres.</remarks>
public sealed class ConcreteSurface
{
    private const double MmPerM = 1000d;

    private readonly Geometry _outline;
    private readonly Geometry _boundary;

    /// <summary>
    /// The boundary is built once here and reused by every query.
    /// </summary>
    ConcreteSurface(Geometry outline) { _outline = outline; _boundary = outline.Boundary; }

    /// <summary>The surface of a member's outline, null when there is no outline.</summary>
    public static ConcreteSurface? Of(Geometry? grossOutline)
        => grossOutline is null || grossOutline.IsEmpty ? null : new(grossOutline);

    /// <summary>Least clearance from the surface of a <paramref name="footprint_mm"/>-diameter
    /// disc centred at (<paramref name="x_mm"/>, <paramref name="y_mm"/>). Negative when the disc
    /// reaches beyond the surface.</summary>
    public double Clearance_mm(double x_mm, double y_mm, double footprint_mm)
    {
        var point = _outline.Factory.CreatePoint(new Coordinate(x_mm / MmPerM, y_mm / MmPerM));
        var clear = _boundary.Distance(point) * MmPerM;
        // Boundary distance is unsigned and Covers gives the sign, so a centre in a hole or
        // outside is negative. A 16 mm bar centred 40 mm inside clears 40 - 8 = 32 mm.
        return (_outline.Covers(point) ? clear : -clear) - footprint_mm / 2d;
    }

    /// <summary>The clearance for an occupied disk.</summary>
    public double Clearance_mm(OccupancyDisk disk) => Clearance_mm(disk.X_mm, disk.Y_mm, disk.Diameter_mm);
}
