using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Axial and bending stiffness of a section about its centroid, as taken from <see cref="GrossElasticProperties"/>.
/// </summary>
internal readonly record struct StiffnessTensor(UnitsNet.Force EA, Point Centroid, double EI_xx, double EI_yy, double EI_xy)
{
	public ElasticStrainPlane BuildPlane(UnitsNet.Force N, UnitsNet.Torque M_x, UnitsNet.Torque M_y)
		=> new(N, M_x, M_y, EA, Centroid, EI_xx, EI_yy, EI_xy);

	/// <summary>
	/// The offset d is the centroid's signed distance to the line only when (normalX, normalY) has
	/// unit length.
	/// </summary>
	public double RigidityAboutTheLine(double normalX, double normalY, double lineOffset_m)
	{
		double d = normalX * Centroid.X.Meters + normalY * Centroid.Y.Meters - lineOffset_m;
		// The EA·d² term shifts the centroidal rigidity onto the line; when d is 0 the centroidal
		// value is returned.
		return normalX * normalX * EI_yy + normalY * normalY * EI_xx + 2 * (normalX * normalY * EI_xy) + EA.Newtons * d * d;
	}
}
