using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
///     The two construction stages of a precast slab + cast-in-place topping element, plus differential shrinkage.
///     Stress is tension-positive. Differential shrinkage is isotropic, so it is returned as a plain uniaxial value.
///     Unlike the stage stresses — detached from the composite (old, low-E) in which they were assigned, and so taking a
///     fixed value over their slab / topping part — it is a <see cref="CalcValue{TValue}" />, varying over the whole
///     section.
/// </summary>
public sealed record StagedStress(
	Point Location,
	Pressure SlabAlone,
	Pressure Composite,
	CalcValue<Pressure> DifferentialShrinkage) {
	/// <summary>
	/// All three terms are tension-positive, so they add directly, and a negative total means net
	/// compression. Example: slab-alone −3 MPa, composite 1 MPa and shrinkage 0.5 MPa give −1.5
	/// MPa.
	/// </summary>
	public Pressure Total => SlabAlone + Composite + DifferentialShrinkage.Value;
}

/// <summary>
///     A fibre carrying concrete matching its position, with the staged composite stress at that point.
///     <see cref="CalcValue{TValue}">Values</see> come from
///     <see cref="IDifferentialShrinkageStress">Differential Shrinkage</see> and
///     <see cref="Sections.PrecastCompositeProperties">PrecastCompositeProperties</see>
/// </summary>
public sealed record StagedFibre(Concrete Concrete, StagedStress Stress);
