using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

/// <summary>
/// Results of the EN 1992-1-1 5.10 effective-prestress chain —
/// σ_pm,∞ = σ_p0 − Δσ_el − Δσ_p,c+s+r — with every intermediate recorded.
///
/// Each loss/stress term is a <see cref="CalcValue{T}"/>: the value plus the
/// expression that produced it, for the report.
/// </summary>
public sealed record PrestressLossReport
{
    /// <summary>
    /// σ_p0 as entered, not derived. TotalLoss and PercentageLoss are both measured from it. For
    /// example, 1400 MPa down to σ_pm,∞ = 1120 MPa gives 280 MPa, shown as 20 %.
    /// </summary>
    public required CalcValue<Pressure> InitialStress { get; init; }

    /// <summary>Δσ_el.</summary>
    public required CalcValue<Pressure> ElasticShorteningLoss { get; init; }

    /// <summary>σ_pm0 = σ_p0 − Δσ_el.</summary>
    public required CalcValue<Pressure> SigmaPm0 { get; init; }

    /// <summary>
    /// Δσ_p,r. <c>null</c> in
    /// <see cref="LossInputMode.Manual"/>, where no relaxation is derived.
    /// </summary>
    public required CalcValue<Pressure>? RelaxationLoss { get; init; }

    /// <summary>Δσ_p,c+s+r — creep + shrinkage + relaxation, combined.</summary>
    public required CalcValue<Pressure> TimeDependentLoss { get; init; }

    /// <summary>σ_pm,∞ = σ_pm0 − Δσ_p,c+s+r, at time infinity.</summary>
    public required CalcValue<Pressure> SigmaPmInfinity { get; init; }

    /// <summary>
    /// Approximations worth flagging: governing combination assumption,
    /// sequential vs simultaneous tensioning, anything skipped.
    /// </summary>
    public required ImmutableArray<string> Notes { get; init; }

    /// <summary>
    /// The topping shrinkage state of the period; when it could not be
    /// computed, its reason is also listed in <see cref="Notes"/>.
    /// </summary>
    public required ToppingShrinkageStress ToppingShrinkage { get; init; }

    /// <summary>
    /// Records which path produced the report. In Manual it carries the user's loss values, and
    /// RelaxationLoss is null. TotalLoss is taken from the two end stresses, so it equals Δσ_el +
    /// Δσ_p,c+s+r in either mode.
    /// </summary>
    public required LossInputMode Mode { get; init; }

    /// <summary>Δσ_p = Δσ_el + Δσ_p,c+s+r, derived as σ_p0 − σ_pm,∞.</summary>
    public Pressure TotalLoss => InitialStress.Value - SigmaPmInfinity.Value;

    /// <summary>
    /// Total loss as a share of σ_p0, shown as a percentage.
    /// </summary>
    public CalcValue<Ratio> PercentageLoss =>
        (Expr.Step(
                (SymbolDef)@"\frac{\Delta\sigma_{\mathrm{p}}}{\sigma_{\mathrm{p0}}}",
                (InitialStress.Expr - SigmaPmInfinity.Expr) / InitialStress.Expr,
                "Total loss as a share of the initial stress",
                UnitConversion.Dimensionless) with
            {
                Display = RatioDisplay.Percent,
            })
        .AsCalcValue<Ratio>(RatioUnit.DecimalFraction);
}
