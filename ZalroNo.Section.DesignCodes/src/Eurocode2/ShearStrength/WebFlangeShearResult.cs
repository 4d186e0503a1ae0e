/*
 * Records the §6.2.4 flange interface values and exposes the utilisation through
 * IPopupDesignResult by reading Eta, Ratio and IsPassing from the stored RatioCheck. The abstract
 * base keeps five values set through a protected constructor and hands them back through a
 * five-part Deconstruct, while ExemptWebFlangeShearResult adds the stated flange bars.
 */
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// §6.2.4: the longitudinal shear stress at a flange interface, its exemption limit, the
/// resistance and the resulting web-to-flange shear utilisation.
/// </summary>
public abstract record WebFlangeShearResult : IPopupDesignResult
{
    /// <summary>
    /// Protected, so only derived records can create a result.
    /// </summary>
    protected WebFlangeShearResult(
        CalcValue<Pressure> LongitudinalShearStress,
        Length FlangeThickness,
        CalcValue<Pressure> ExemptionLimit,
        CalcValue<Pressure> Resistance,
        RatioCheck Utilization)
    {
        this.LongitudinalShearStress = LongitudinalShearStress;
        this.FlangeThickness = FlangeThickness;
        this.ExemptionLimit = ExemptionLimit;
        this.Resistance = Resistance;
        this.Utilization = Utilization;
    }

    public CalcValue<Pressure> LongitudinalShearStress { get; init; }
    public Length FlangeThickness { get; init; }
    public CalcValue<Pressure> ExemptionLimit { get; init; }
    public CalcValue<Pressure> Resistance { get; init; }
    public RatioCheck Utilization { get; init; }
    /// <summary>
    /// These three read the stored Utilization on every call, so replacing it through init changes
    /// them too.
    /// </summary>
    public Expr UtilizationExpr => Utilization.Eta;
    public double UtilizationRatio => Utilization.Ratio;
    public bool IsPassing => Utilization.IsPassing;

    /// <summary>
    /// Lets callers deconstruct any result into the five shared values; the derived positional
    /// record also gets its own six-part Deconstruct that includes StatedBars.
    /// </summary>
    public void Deconstruct(
        out CalcValue<Pressure> LongitudinalShearStress,
        out Length FlangeThickness,
        out CalcValue<Pressure> ExemptionLimit,
        out CalcValue<Pressure> Resistance,
        out RatioCheck Utilization)
    {
        LongitudinalShearStress = this.LongitudinalShearStress;
        FlangeThickness = this.FlangeThickness;
        ExemptionLimit = this.ExemptionLimit;
        Resistance = this.Resistance;
        Utilization = this.Utilization;
    }
}

/// <summary>
/// Passes the five shared values unchanged to the base and keeps StatedBars as its own extra value.
/// </summary>
public sealed record ExemptWebFlangeShearResult(
    CalcValue<Pressure> LongitudinalShearStress,
    Length FlangeThickness,
    CalcValue<Pressure> ExemptionLimit,
    CalcValue<Pressure> Resistance,
    RatioCheck Utilization,
    FlangeBarsTruss StatedBars) : WebFlangeShearResult(
    LongitudinalShearStress,
    FlangeThickness,
    ExemptionLimit,
    Resistance,
    Utilization);
