using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>The Eurocode 2 crack-width verdict: the <c>w_k</c> chain and the <c>w_max</c>
/// limit as its two expressions, with <see cref="Utilization"/> the derived <c>w_k/w_max</c>
/// ratio (<see cref="CheckResult"/>).</summary>
public sealed record CrackWidthDesignResult(
    CalcValue<Length> W_k,
    CalcValue<Length> W_max,
    RatioCheck Utilization) : IPopupDesignResult
{
    /// <summary><c>w_k/w_max</c> as its own expression.</summary>
    public Expr UtilizationExpr => Utilization.Eta;

    /// <summary>
    /// The plain number of the check. For example, w_k = 0.24 mm against w_max = 0.30 mm gives 0.8.
    /// </summary>
    public double UtilizationRatio => Utilization.Ratio;

    /// <inheritdoc cref="RatioCheck.For"/>
    public static CrackWidthDesignResult For(CalcValue<Length> w_k, CalcValue<Length> w_max) =>
        new(w_k, w_max, RatioCheck.For(w_k.Expr, w_max.Expr));
}
