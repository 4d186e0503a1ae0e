using System;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Loads;

/// <summary>
///     The member's Annex-J regime basis: its acFcd_kN = Ac × fcd, the one number every case's
///     <see cref="ForceRegime" /> reads — so the rule uses fcd, not the flexural path's ηfcd
///     capacity.
/// </summary>
public sealed record ForceRegimeBasis
{
    /// <param name="acFcd_kN">Ac·fcd in kN.</param>
    private ForceRegimeBasis(double acFcd_kN)
    {
        // Private: OverArea is the only way to build a basis.
        AcFcd_kN = acFcd_kN;
    }

    /// <summary>
    ///     The Ac·fcd in kN — the member's area times fcd (3.1.6(1)); the one denominator every case's regime
    ///     classification reads.
    /// </summary>
    public double AcFcd_kN { get; }

    /// <summary>Ac (the given area in mm²) × fcd (3.1.6(1) — the Annex-J denominator uses the code strength fcd,
    ///     not the flexural path's ηfcd), in kN.</summary>
    public static ForceRegimeBasis OverArea(Eurocode2DesignCode designCode, ConcreteGrade grade, double area_mm2)
    {
        IEurocode2NationalAnnex annex = designCode.NationalAnnex;
        // fcd comes from the annex's own γc for the code version, not a fixed partial factor.
        var fcd = MaterialExprs.Fcd(designCode.Version, Pressure.FromMegapascals(grade.Fck_MPa), annex, annex.GammaConcrete);

        // mm² × MPa gives N, and dividing by 1000 gives kN. For example, 200 000 mm² × 20 MPa = 4
        // 000 000 N = 4000 kN.
        return new ForceRegimeBasis(area_mm2 * fcd.F_cd.Value.Megapascals / 1000d);
    }

    /// <summary>
    ///     This member's ForceRegime from the case's axial demand alone and its own
    ///     <see cref="AcFcd_kN" />.
    /// </summary>
    public ForceRegime Of(IDesignCase lc)
    {
        return ForceRegime.Of(lc.Forces.N_kN, AcFcd_kN);
    }

    /// <summary>
    ///     Whether this case is a pure axial compression on the member: axially compressed and carrying no
    ///     bending in either plane.
    /// </summary>
    public bool IsPureCompressionMember(IDesignCase lc, MemberType memberType)
    {
        // Shaping by member type first means a slab's or beam's My is already zero, so only Mx can
        // count as bending for them.
        DesignActions actions = DesignActions.For(lc.Forces, memberType);

        // Pure compression needs both the Compression regime (ʋd > 0.1) and no bending above the
        // tolerance in Mx and My.
        return Of(lc) is ForceRegime.Compression && !ForceRegime.Bends(actions.Mx.KilonewtonMeters) &&
               !ForceRegime.Bends(actions.My.KilonewtonMeters);
    }
}
