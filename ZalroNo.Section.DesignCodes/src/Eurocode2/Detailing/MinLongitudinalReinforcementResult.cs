using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using Expr = ZalroNo.Section.DomainObjects.Expressions.Expr;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// Outcome of the EC2 §9.2.1 / §9.3.1 minimum-area check:
/// <c>A_s,min = max(0.26·fctm/fyk·bt·d, 0.0013·bt·d)</c>.
/// </summary>
public sealed record MinLongitudinalReinforcementResult(
    CalcValue<Area> As_min,
    CalcValue<Area> As_provided,
    RatioCheck Utilization) : IPopupDesignResult
{
    /// <summary>
    /// The larger term governs: with fctm 2.9 MPa and fyk 500 MPa, 0.26·2.9/500 ≈ 0.00151 exceeds
    /// 0.0013, so the first term sets the minimum.
    /// </summary>
    public CalcValue<Area> As_min { get; init; } = As_min;

    /// <summary>
    /// Denominator of the utilization; the mirror properties below read Utilization, not this
    /// value.
    /// </summary>
    public CalcValue<Area> As_provided { get; init; } = As_provided;

    /// <summary>
    /// Canonical utilization check: <c>As_min / As_provided ≤ 1</c>.
    /// The three mirror fields below are accessors over this instance.
    /// </summary>
    public RatioCheck Utilization { get; init; } = Utilization;

    /// <inheritdoc cref="RatioCheck.Eta"/>
    public Expr UtilizationExpr => Utilization.Eta;

    /// <inheritdoc cref="RatioCheck.Ratio"/>
    public double UtilizationRatio => Utilization.Ratio;

    /// <inheritdoc cref="RatioCheck.IsPassing"/>
    public bool IsPassing => Utilization.IsPassing;
}
