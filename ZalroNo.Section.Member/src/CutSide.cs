using System;
using ZalroNo.Section.DomainObjects;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// The side of a section a design quantity is read at: where the analyser produces a jump in the shear or torque
/// — e.g. under a point load — the read is the larger of the two, or just either side of the jump.
/// </summary>
public abstract record CutSide
{
    /// <summary>
    /// How far the read just beside the section sits from it. Small against the model's millimetre, so the station
    /// the read lands on is the station the section is referred to.
    /// </summary>
    private const double Step_m = 1e-6;

    /// <summary>
    /// The private constructor limits the cases to these three, so the switches below cover every
    /// side. Reading beside a section at 12.5 m lands at 12.499999 m or 12.500001 m.
    /// </summary>
    private CutSide()
    {
    }

    /// <summary>Whichever side holds the larger of the jump, unsigned; read at the section itself.</summary>
    public sealed record Larger : CutSide;

    /// <summary>Just on the analyser's left of the section.</summary>
    public sealed record JustLeft : CutSide;

    /// <summary>Just on the analyser's right of the section.</summary>
    public sealed record JustRight : CutSide;

    /// <summary>Where the load's diagram is read for this side of the section standing <paramref name="x_m"/> metres along the member's axis.</summary>
    public double ReadAt_m(double x_m) => this switch
    {
        Larger => x_m,
        JustLeft => x_m - Step_m,
        JustRight => x_m + Step_m,
    };

    /// <summary>Whether the shear is taken from the left of the check.</summary>
    public bool ShearFromLeft(SectionForces forces) => FromLeft(left: forces.VJustLeft_kN, right: forces.VJustRight_kN);

    /// <summary>Whether the torque is taken from the left of the check.</summary>
    public bool TorqueFromLeft(SectionForces forces) => FromLeft(left: forces.TJustLeft_kNm, right: forces.TJustRight_kNm);

    /// <summary>
    /// With Larger, equal magnitudes take the left. For example, left −30 kN against right 20 kN
    /// also takes the left, because signs are ignored.
    /// </summary>
    private bool FromLeft(double left, double right) => this switch
    {
        Larger => Math.Abs(left) >= Math.Abs(right),
        JustLeft => true,
        JustRight => false,
    };
}
