namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

using UnitsNet;

/// <summary>
/// The staged shear state of a composite girder: the composite's transformed section, and the
/// shear force and moment carried before the slab acts compositely.
/// </summary>
public sealed record StagedShear(
	CompositeShearSection Composite,
	Force SlabAloneShear,
	Torque SlabAloneMoment);
