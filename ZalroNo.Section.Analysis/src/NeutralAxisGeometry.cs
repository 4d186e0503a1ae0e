/*
 * Finds the neutral axis of a section under an axial force and two bending moments, and its depth
 * from the compression face. UncrackedLine builds a stiffness tensor from the gross elastic
 * properties and passes it to Line. Line returns the axis angle and a point on the axis, or null
 * under pure axial load. DepthFromCompressionFace works in the frame rotated by that angle, finds
 * the extreme fibres there, and asks the strain plane which face is in tension.
 */
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Section;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

internal static class NeutralAxisGeometry
{
	/// <returns>
	/// <see langword="null" /> when the force vector is purely axial (no bending component),
	/// in which case no unique neutral axis exists — the entire cross-section is in compression or tension.
	/// </returns>
	public static NeutralAxisLine? Line(StiffnessTensor tensor,
		Force N,
		Torque M_x,
		Torque M_y)
	{
		double bendingStrength = tensor.EI_xy * M_x.NewtonMeters - tensor.EI_xx * M_y.NewtonMeters;
		double otherBendingStrength = tensor.EI_yy * M_x.NewtonMeters - tensor.EI_xy * M_y.NewtonMeters;
		// When both moment terms are below 1e-12 there is no bending and no axis; this check also
		// keeps normDenom from being zero below.
		if (Math.Abs(bendingStrength) < 1e-12 && Math.Abs(otherBendingStrength) < 1e-12)
		{
			return null;
		}

		double denominator = tensor.EI_xx * tensor.EI_yy - tensor.EI_xy * tensor.EI_xy;
		double normDenom = bendingStrength * bendingStrength + otherBendingStrength * otherBendingStrength;
		// With zero axial stiffness the factor is 0, so the axis passes through the centroid.
		double NormalForceFactor = tensor.EA.Newtons != 0.0 ? N.Newtons / tensor.EA.Newtons : 0.0;
		double arbitraryX = -NormalForceFactor * denominator * bendingStrength / normDenom;
		double arbitraryY = NormalForceFactor * denominator * otherBendingStrength / normDenom;
		double theta = Math.Atan2(bendingStrength, otherBendingStrength);
		// Folds theta into (-π/2, π/2]: an atan2 result of 3π/4 becomes -π/4, which is the same
		// line.
		if (theta > double.Pi / 2)
		{
			// So if atan2 gives a value in (π/2, π], subtract π to flip it
			theta -= double.Pi;
		}
		else if (theta <= -double.Pi / 2)
		{
			theta += double.Pi;
		}

		return new NeutralAxisLine(Angle.FromRadians(theta), new Point(tensor.Centroid.X + arbitraryX.Meters(), tensor.Centroid.Y + arbitraryY.Meters()));
	}

	public static (Length, TensionFace) DepthFromCompressionFace(
		ConcreteSection section,
		NeutralAxisLine line,
		ElasticStrainPlane plane)
	{
		var (topFibre, depth) = ConcreteSection.CalculateExtremeFibre_Local(
			section.Points, line.Theta);

		var bottomFibre = new Point(topFibre.X, topFibre.Y - depth);

		var topGlobal = topFibre.ToGlobal(line.Theta);
		bool topFaceIsInTension = plane.StrainAt(topGlobal.X.Meters, topGlobal.Y.Meters) > 0;

		// Positive strain counts as tension, so the compression face is the extreme fibre opposite
		// the tensile one.
		Length compressionFaceDist = topFaceIsInTension ? topFibre.Y : bottomFibre.Y;

		Length naDist = line.Point.ToLocal(line.Theta).Y;
		return ((compressionFaceDist - naDist).Abs(), new TensionFace(topFaceIsInTension ? bottomFibre.Y : topFibre.Y, !topFaceIsInTension));
	}

	public static NeutralAxisLine? UncrackedLine(ConcreteSection section, Force N, Torque M_x, Torque M_y)
	{
		GrossElasticProperties props = section.ElasticProps;
		return NeutralAxisGeometry.Line(
			new StiffnessTensor(
				EA: props.EA,
				Centroid: props.ReferencePoint,
				EI_xx: props.EI_xx.Value,
				EI_yy: props.EI_yy.Value,
				EI_xy: props.EI_xy.Value
				),
			N, M_x, M_y);
	}
}
