using ZalroNo.DesignCodes.Eurocode2.Durability;
using static ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.PrestressBondedCrackControlScheme;
using ZalroNo.Section.DomainObjects.LoadCases;
using System.Runtime.CompilerServices;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Crack control for <b>type-1 (bonded) prestress</b> per the Norwegian national annex to EC2:
/// the crack-width limits come from a column of Table NA.7.1N, and the decompression requirement
/// is taken from the same scheme.
/// </summary>
/// <param name="Column">The Norwegian table column supplying the crack-width limits.</param>
/// <param name="DecompressionDistance">Upper limit of acceptable decompression depth.</param>
public sealed record NorwegianPrestressCrackControlNdp(
    NorwegianTableNA71N Column,
    Length DecompressionDistance,
    /// <summary>"Provenance of the Norwegian values (§7.3.1(9))."</summary>
    string Citation)
{
    /// <summary>
    /// The bonded-tendon crack control an exposure class imposes under this scheme:
    /// </summary>
    /// <remarks>
    /// <table>
    /// <thead><tr><th>Class</th><th>Limits</th></tr></thead>
    /// <tbody>
    /// <tr><td>X0</td><td>crack width per the column's X0 value</td></tr>
    /// <tr><td>XC1–XC4</td><td>crack width per the column</td></tr>
    /// <tr><td>XD1, XD2, XS1, XS2</td><td>crack width per the column + decompression under the quasi-permanent combination</td></tr>
    /// <tr><td>XD3, XS3</td><td>crack width per the column + decompression under the frequent combination, with the quasi-permanent combination as companion</td></tr>
    /// </tbody>
    /// </table>
    /// </remarks>
    public BondedPrestressCrackControl ControlFor(ExposureClass exposureClass) =>
        exposureClass switch
        {
            ExposureClass.X0 =>
                new BondedPrestressCrackControl.CrackWidthLimit(Column.X0MaxCrackWidth),

            ExposureClass.XC1 
            or ExposureClass.XC2 
            or ExposureClass.XC3 
            or ExposureClass.XC4 =>
                new BondedPrestressCrackControl.CrackWidthLimit(Column.MaxCrackWidth),

            ExposureClass.XD1 
            or ExposureClass.XD2 
            or ExposureClass.XS1 
            or ExposureClass.XS2 =>
                new BondedPrestressCrackControl.CrackWidthLimitAndDecompression(
                    Column.MaxCrackWidth,
                    Decompression(LimitState.SLS_QuasiPermanent, companion: null)),

            ExposureClass.XD3 
            or ExposureClass.XS3 =>
                new BondedPrestressCrackControl.CrackWidthLimitAndDecompression(
                    Column.MaxCrackWidth, 
                    Decompression(LimitState.SLS_Frequent, LimitState.SLS_QuasiPermanent)),

            _ => throw new SwitchExpressionException(exposureClass),
        };

    /// <summary>
    /// XD1, XD2, XS1 and XS2 pass a null companion. XD3 and XS3 pass the frequent combination with
    /// the quasi-permanent combination as companion. Citation goes into every requirement, so each
    /// decompression check carries its own provenance. The requirement is built on every call
    /// rather than stored, so a with-copy that changes DecompressionDistance or Citation is
    /// reflected in the controls it returns.
    /// </summary>
    private DecompressionRequirement Decompression(LimitState codePrescribed, LimitState? companion) =>
        new DecompressionRequirement.NorwegianTableNA71N(DecompressionDistance, codePrescribed, companion, Citation);
}
