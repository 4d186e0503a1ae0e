using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;


namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// Describes the shear demand that must be carried by the closed torsion links.
/// </summary>
/// <param name="V_Ed">Design shear force carried by the closed torsion links.</param>
/// <param name="Geometry">Shear-carrying geometry used for the shear verification.</param>
/// <param name="Options">Side conditions for the EC2 shear capacity calculation.</param>
/// <param name="Legs">Selected shear links used for the shear verification.</param>
public sealed record TorsionLinksShearDemand(
    CalcValue<Force> V_Ed,
    SectionShearGeometry Geometry,
    ShearCalculationOptions Options,
    ProvidedShearReinforcement Legs);
