using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using System.Runtime.CompilerServices;
using UnitsNet;
using UnitsNet.Units;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using static ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.PrestressBondedCrackControlScheme;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Crack-control parameters for <b>type-1 (bonded) prestress</b>, supplied as part of the
/// <em>Nationally Determined Parameters</em> (EC2 §7.3.1). One parameter set governs the whole
/// check; the control applied to each exposure class is chosen by <see cref="ControlFor"/>.
/// </summary>
/// <remarks>
/// <para>
/// Control per exposure class:
/// <list type="bullet">
/// <item><description>X0, XC1: crack-width limit;</description></item>
/// <item><description>XC2–XC4: crack-width limit and decompression under the quasi-permanent combination;</description></item>
/// <item><description>XD1–XS3: decompression under the frequent combination.</description></item>
/// </list>
/// </para>
/// </remarks>
public sealed record PrestressCrackControlNdp
{
    /// <summary>
    /// Shared default parameter set: 0.2 mm crack width and 25 mm decompression distance. Both
    /// properties are init-only, so other parameter sets are made with a with-expression rather
    /// than by changing this instance.
    /// </summary>
    public static PrestressCrackControlNdp Recommended { get; } = new()
    {
        BondedTendonCrackWidth = Length.FromMillimeters(0.2),
        DecompressionDistance = Length.FromMillimeters(25),
    };

    /// <summary>
    /// Maximum crack width for bonded tendons. Recommended: <b>0.2 mm</b>.
    /// </summary>
    public required Length BondedTendonCrackWidth { get; init; }

    /// <summary>
    /// Upper limit of acceptable decompression depth. Recommended: <b>25 mm</b>.
    /// </summary>
    public required Length DecompressionDistance { get; init; }

    /// <summary>
    /// The crack control governing an exposure class for bonded prestress.
    /// </summary>
    public BondedPrestressCrackControl ControlFor(ExposureClass exposureClass) =>
        exposureClass switch
        {
            ExposureClass.X0 
            or ExposureClass.XC1 =>
                new BondedPrestressCrackControl.CrackWidthLimit(BondedTendonCrackWidth),

            ExposureClass.XC2 
            or ExposureClass.XC3
            or ExposureClass.XC4 =>
                new BondedPrestressCrackControl.CrackWidthLimitAndDecompression(
                    BondedTendonCrackWidth, 
                    QuasiPermanentDecompression),

            ExposureClass.XD1
            or ExposureClass.XD2
            or ExposureClass.XD3 
            or ExposureClass.XS1 
            or ExposureClass.XS2 
            or ExposureClass.XS3 =>
                new BondedPrestressCrackControl.Decompression(FrequentDecompression),

            _ => throw new SwitchExpressionException(exposureClass),
        };
    /// <summary>
    /// Built on each access instead of stored. A with-copy that changes DecompressionDistance
    /// therefore gets the new distance, where a stored value would keep the old one. Used for XC2
    /// to XC4.
    /// </summary>
    private DecompressionRequirement QuasiPermanentDecompression => new DecompressionRequirement.Ec2Table71N(
            DecompressionDistance, LimitState.SLS_QuasiPermanent);

    /// <summary>
    /// Used for XD1 to XS3. It has the same distance as the quasi-permanent requirement; only the
    /// load combination differs.
    /// </summary>
    private DecompressionRequirement FrequentDecompression => new DecompressionRequirement.Ec2Table71N(
            DecompressionDistance, LimitState.SLS_Frequent);
}
