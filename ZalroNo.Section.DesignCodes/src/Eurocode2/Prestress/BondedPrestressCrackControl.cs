using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// The realized crack/decompression requirement for a bonded member of a given exposure
/// under EN 1992-1-1 §7.3.1(6) and its national annexes.
/// </summary>
public abstract record BondedPrestressCrackControl
{
    /// <summary>
    /// Private, so the three nested records are the only realizations, and a null from For means a
    /// national general crack-width scheme rather than an unknown case. DecompressionFor relies on
    /// that closed set. Its switch has no discard arm, so a new nested record needs its own arm
    /// there, or that call throws SwitchExpressionException for it. CrackWidthLimit maps to null,
    /// the same as no realization.
    /// </summary>
    private BondedPrestressCrackControl()
    {
    }

    /// <summary>
    /// The crack-control realization for a bonded member of <paramref name="exposureClass"/>
    /// under <paramref name="nationalAnnex"/>: the recommended Table 7.1N values, the
    /// Norwegian Table NA.71N column, or <c>null</c> under a national general crack-width
    /// scheme.
    /// </summary>
    public static BondedPrestressCrackControl? For(
        IEurocode2NationalAnnex nationalAnnex,
        ExposureClass exposureClass) =>
        nationalAnnex.PrestressBondedCrackControlScheme.Match<BondedPrestressCrackControl?>(
            ec2Table71N: _ => PrestressCrackControlNdp.Recommended.ControlFor(exposureClass),
            nationalGeneralCrackWidth: _ => null,
            norwegianTableNA71N: column =>
                new NorwegianPrestressCrackControlNdp(
                    column,
                    nationalAnnex.CoverTolerance,
                    nationalAnnex.MaxCrackWidthReference).ControlFor(exposureClass));

    /// <summary>
    /// The decompression requirement a bonded member of <paramref name="exposureClass"/>
    /// carries when its crack control prescribes decompression or a crack-width limit
    /// coupled with decompression. <c>null</c> for a crack-width limit alone and when no
    /// realization is carried.
    /// </summary>
    public static DecompressionRequirement? DecompressionFor(
        IEurocode2NationalAnnex nationalAnnex,
        ExposureClass exposureClass) =>
        For(nationalAnnex, exposureClass) switch
        {
            null => null,
            CrackWidthLimit => null,
            CrackWidthLimitAndDecompression(_, var decompression) => decompression,
            Decompression(var decompression) => decompression,
        };

    /// <summary>
    /// Limit crack width to <c>≤ wmax</c>, with no decompression check.
    /// </summary>
    public sealed record CrackWidthLimit(Length WMax) : BondedPrestressCrackControl;

    /// <summary>
    /// Norwegian NA Table NA.71N column 5b — limit crack width to <c>≤ wmax</c> for crack
    /// forces and deformations calculated on the assumption of a non-cracked section, and
    /// also check decompression.
    /// </summary>
    public sealed record CrackWidthLimitAndDecompression(
        Length WMax,
        DecompressionRequirement DecompressionRequirement)
        : BondedPrestressCrackControl;

    /// <summary>
    /// §7.3.1(7): check decompression only, i.e. no concrete tensile stress under the
    /// governing combination in combination with prestress and other indirect effects.
    /// </summary>
    public sealed record Decompression(DecompressionRequirement Requirement)
        : BondedPrestressCrackControl;
}
