using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// Minimum mandrel/bending diameter check result per EN 1992-1-1 §8.3(2).
/// </summary>
/// <param name="Phi_m_min">Minimum required bending diameter.</param>
/// <param name="Phi_m">Actual mandrel diameter provided.</param>
/// <param name="Utilization">Controlling check: Φ_m_min / Φ_m.</param>
public sealed record LinkMandrelResult(
    CalcValue<Length> Phi_m_min,
    CalcValue<Length> Phi_m,
    RatioCheck Utilization) : IPopupDesignResult
{
    /// <summary>
    /// All three popup members read from Utilization, so the mandrel ratio alone decides the
    /// reported utilisation and pass state.
    /// </summary>
    public Expr UtilizationExpr => Utilization.Eta;

    public double UtilizationRatio => Utilization.Ratio;

    /// <summary>
    /// Mirrors the ratio check's verdict; no extra tolerance is applied here.
    /// </summary>
    public bool IsPassing => Utilization.IsPassing;
}
