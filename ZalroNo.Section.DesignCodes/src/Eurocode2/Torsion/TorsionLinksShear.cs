using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;


namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// Shear verification for the selected closed torsion links.
/// </summary>
/// <param name="Axis">Section-relative shear axis used for the closed-link verification.</param>
/// <param name="V_Ed">Design shear force carried by the closed torsion links.</param>
/// <param name="Capacity">Calculated shear-reinforcement capacity using the provided closed links.</param>
public sealed record TorsionLinksShear(
    ShearAxis Axis,
    CalcValue<Force> V_Ed,
    ShearCapacityResult Capacity);
