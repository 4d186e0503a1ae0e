using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
///     Expression producing the differential shrinkage stress at any point of a precast + topping section.
/// </summary>
/// <remarks>
///     Shrinkage is isotropic, so the returned value is a plain uniaxial stress (tension-positive; negative is
///     compression). It is a point- (and location-) dependent <see cref="CalcValue{TValue}" />: the steel is an
///     axisymmetric cage and the concrete pours are piecewise, so the stress field is not uniform across the section.
///     The drying-shrinkage strain that produces it is reduced by creep through
///     <see cref="ZalroNo.Section.DomainObjects.ICreepModel.AgeAdjustedElasticModulus" />
/// </remarks>
public interface IDifferentialShrinkageStress {
	/// <summary>Tension-positive uniaxial stress in the precast slab at <paramref name="location" />.</summary>
	CalcValue<Pressure> SlabConcreteAt(Point location);

	/// <summary>Tension-positive uniaxial stress in the cast-in-place topping at <paramref name="location" />.</summary>
	CalcValue<Pressure> ToppingConcreteAt(Point location);

	/// <summary>Tension-positive uniaxial stress in <paramref name="steel" /> at <paramref name="location" />.</summary>
	CalcValue<Pressure> SteelAt(Point location, IMaterial steel);

	/// <summary>
	///     Representative strain to be used in the converged differential-shrinkage calculation: the slab strain at
	///     <paramref name="location" /> — the <paramref name="elasticModulus" /> the section's
	///     <see cref="Services.BasicFibreProvider" /> assigns the Slab (use the creep model's
	///     <c>AgeAdjustedElasticModulus</c>).
	/// </summary>
	public double SlabConcreteStrainAt(Point location, Pressure elasticModulus) =>
		SlabConcreteAt(location).Value.Pascals / elasticModulus.Pascals;
}
