/*
 * Holds the age-adjusted stiffness terms of a precast-plus-topping section with the area and
 * centroid of each concrete part; ConcretePart.Of derives those from geometry pieces through their
 * first moments.
 */
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
///     The age-adjusted transformed properties of a precast + cast-in-place-topping composite cross-section.
/// </summary>
public sealed record AgeAdjustedComposite(
	Force EA,
	Point Centroid,
	double EI_xx,
	double EI_yy,
	double EI_xy,
	ConcretePart Slab,
	ConcretePart Topping);

public sealed record ConcretePart(Area Area, Point Centroid) {
	internal static ConcretePart Of(IEnumerable<CPGeom> pieces) {
		var list = pieces.ToList();
		(double area, double Ax, double Ay) = SectionPropertyCalculator.CalculateGeometricFirstMoments(list);
		(Length cx, Length cy) = SectionPropertyCalculator.CalculateCentroid(Ay, Ax, area);
		// The calculator's raw area is read as square metres, so the pieces' coordinates are taken
		// as metre-based.
		return new ConcretePart(Area.FromSquareMeters(area), new Point(cx, cy));
	}
}
