using ZalroNo.Section.DomainObjects;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// The design internal forces at a check, at the load combination it checks for:
/// the bending moment there, and the shear and torque just either side of it,
/// since a concentrated load makes them jump across a section.
/// Signed, hogging positive; the shear sign follows the coordinate system.
/// </summary>
public readonly record struct SectionForces(
    double M_kNm,
    double VJustLeft_kN,
    double VJustRight_kN,
    double TJustLeft_kNm,
    double TJustRight_kNm)
{
    /// <summary>Nothing there: no moment, no shear, no torque.</summary>
    public static SectionForces None { get; } = new(
        M_kNm: 0,
        VJustLeft_kN: 0,
        VJustRight_kN: 0,
        TJustLeft_kNm: 0,
        TJustRight_kNm: 0);

    /// <summary>Hogging positive.</summary>
    public double M_kNm { get; init; } = M_kNm;

    /// <summary>The shear just on the analyser's left of the check.</summary>
    public double VJustLeft_kN { get; init; } = VJustLeft_kN;

    /// <summary>The shear just on its right — the same section.</summary>
    public double VJustRight_kN { get; init; } = VJustRight_kN;

    /// <summary>The torque just on the analyser's left of the check.</summary>
    public double TJustLeft_kNm { get; init; } = TJustLeft_kNm;

    /// <summary>The torque just on its right — the same section.</summary>
    public double TJustRight_kNm { get; init; } = TJustRight_kNm;

    /// <summary>These forces plus the other forces at the same check, each of the other's times <paramref name="factor"/>.</summary>
    public SectionForces Plus(SectionForces other, double factor) =>
        new(
            M_kNm: M_kNm + (factor * other.M_kNm),
            VJustLeft_kN: VJustLeft_kN + (factor * other.VJustLeft_kN),
            VJustRight_kN: VJustRight_kN + (factor * other.VJustRight_kN),
            TJustLeft_kNm: TJustLeft_kNm + (factor * other.TJustLeft_kNm),
            TJustRight_kNm: TJustRight_kNm + (factor * other.TJustRight_kNm));
}
