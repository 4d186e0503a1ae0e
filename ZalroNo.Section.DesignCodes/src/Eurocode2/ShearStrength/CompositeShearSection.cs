namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using NetTopologySuite.Geometries;
using UnitsNet;

/// <summary>
/// The transformed cross-section of the composite girder, with every concrete in it expressed at
/// the unit's modulus. It holds the properties the shear stress is taken from: the transformed
/// second moment of area <c>I_0</c> about the centroid of the complete section, and the first
/// moment of area above any level about that same centroid.
/// </summary>
public sealed class CompositeShearSection
{
	private readonly IReadOnlyList<(CPGeom Geom, double n)> _concrete;

	private CompositeShearSection(IReadOnlyList<(CPGeom Geom, double n)> concrete,
		AreaMomentOfInertia i_o, Length centroidLevel, Length unitTop)
	{
		_concrete = concrete;
		I_o = i_o;
		CentroidLevel = centroidLevel;
		// Set after CentroidLevel on purpose, because FirstMomentAbove measures about that level
		// and would otherwise read its default.
		FirstMomentAboveTheUnit = FirstMomentAbove(unitTop);
	}

	/// <summary>The transformed second moment of area of the whole section about its centroid.</summary>
	public AreaMomentOfInertia I_o { get; }

	/// <summary>The level the transformed second moment is taken about — the centroid of the section.</summary>
	public Length CentroidLevel { get; }

	/// <summary>
	/// The first moment of area about <see cref="CentroidLevel"/> of the concrete above the unit's
	/// top surface, summed over every concrete in the section at its own modular ratio.
	/// </summary>
	public Volume FirstMomentAboveTheUnit { get; }

	/// <summary>
	/// <c>S(ŷ) = Σ nᵢ · Sᵢ(ŷ)</c> over the concrete in the section at its own modular ratio — the first
	/// moment of area above <paramref name="level"/> about <see cref="CentroidLevel"/>. The steel is
	/// left out.
	/// </summary>
	public Volume FirstMomentAbove(Length level)
	{
		return Volume.FromCubicMeters(_concrete.Sum(c =>
			c.n * c.Geom.FirstMomentOfAreaAbove(level, CentroidLevel).CubicMeters));
	}

	/// <summary>
	/// Measures the composite girder about the neutral axis of the whole section:
	/// <c>I_0 = (Σ Eᵢ Iᵢ,global − (Σ Eᵢ Aᵢ) · ȳ²) / E_unit</c>, with <c>ȳ</c> the modulus-weighted
	/// centroid. Every concrete in the section is measured at its own modulus relative to the
	/// unit's; the steel is not counted.
	/// </summary>
	public static CompositeShearSection Of(PrestressedSection composite, ConcreteSection unit)
	{
		// The gross geometry is preferred where the section has one. Only concrete is kept, so
		// steel never enters the sums.
		var concrete = (composite.GrossConcreteGeometry?.Geometries
			    ?? composite.ConcreteGeometries)
			.Where(g => g.Material is Concrete).ToList();
		var unitConcrete = unit.ConcreteGeometries
			.Where(g => g.Material is Concrete).ToList();
		// The unit must hold at least one concrete geometry or this index throws. Only the first
		// one's modulus is the reference.
		var E_unit = unitConcrete[0].Material.ElasticModulus.Pascals;

		var (weightedArea, weightedFirstMoment, _) =
			SectionPropertyCalculator.CalculateElasticFirstMoments(concrete);
		// The centroid is modulus-weighted. With no concrete the weighted area is zero and the
		// centroid is not finite.
		var centroid = weightedFirstMoment / weightedArea;
		var weightedSecondMoment =
			SectionPropertyCalculator.CalculateElasticGlobalSecondMoments(concrete).Item1;
		// Shifts the global second moment to the centroid, then expresses it in unit concrete. For
		// one 1 m × 1 m square from y = 0 to 1: 1/3 − 1·0.5² = 1/12 ≈ 0.0833 m⁴.
		var I_o = (weightedSecondMoment - weightedArea * centroid * centroid) / E_unit;

		// The modular ratio: a 30 GPa slab over a 40 GPa unit gives n = 0.75.
		var weighted = concrete
			.Select(g => (g, g.Material.ElasticModulus.Pascals / E_unit))
			.ToList();
		// The highest point of the unit's concrete, so the first moment counts only the concrete
		// cast above it.
		var unitTop = unitConcrete.Max(g => g.Polygon.EnvelopeInternal.MaxY);

		return new CompositeShearSection(
			weighted,
			AreaMomentOfInertia.FromMetersToTheFourth(I_o),
			Length.FromMeters(centroid),
			Length.FromMeters(unitTop));
	}
}
