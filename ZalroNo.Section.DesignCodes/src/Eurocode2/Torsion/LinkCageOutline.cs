using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// The outer link cage's outline as an axis-aligned rectangle.
/// </summary>
public readonly record struct LinkCageOutline(double Left_mm, double Bottom_mm, double Width_mm, double Height_mm)
{
    /// <summary>
    /// Derived from the stored edge and extent: Left 50 with Width 300 gives Right 350.
    /// </summary>
    public double Right_mm => Left_mm + Width_mm;
    public double Top_mm => Bottom_mm + Height_mm;
}

/// <summary>
/// The torsion sub-sections of a section together with the sum of their torsional stiffnesses.
/// </summary>
public record SectionTorsionGeometry(ImmutableArray<TorsionSubSectionGeometry> SubSections, CalcValue<AreaMomentOfInertia> StiffnessSum)
{
    /// <summary>Weakest-wall Ak · t_ef, each scaled by its stiffness share divisor.</summary>
    public double CrackingWallProduct_mm3 => StiffnessSharedWallProduct_mm3;

    /// <summary>Ak · t_ef for the given torque distribution: the weakest stiffness-scaled wall when shared by stiffness,
    /// otherwise that of the sub-section carrying the whole torque.</summary>
    public double CrushingWallProduct_mm3(TorqueDistribution distribution) => distribution switch
    {
        TorqueDistribution.ByStiffness or TorqueDistribution.ByStiffnessCageRefused
            => StiffnessSharedWallProduct_mm3,
        TorqueDistribution.WholeOn wo
            => SubSections[wo.SubSectionIndex].A_k.SquareMillimeters * SubSections[wo.SubSectionIndex].t_ef.Millimeters
    };

    /// <summary>
    /// Smallest of Ak · t_ef · ΣC / C over the sub-sections, so a stiffer sub-section gets the
    /// smaller divisor: with C of 3e8 and 1e8 (sum 4e8) the divisors are 1.33 and 4. An empty
    /// SubSections makes Min throw.
    /// </summary>
    private double StiffnessSharedWallProduct_mm3 => SubSections.Min(
        s => s.A_k.SquareMillimeters * s.t_ef.Millimeters * ShareDivisor(s));

    /// <summary>The stiffness sum over the sub-section's own stiffness, as a divisor of its share.</summary>
    public double ShareDivisor(TorsionSubSectionGeometry subSection)
        => ((AreaMomentOfInertia)StiffnessSum).MillimetersToTheFourth / ((AreaMomentOfInertia)subSection.C).MillimetersToTheFourth;
}
