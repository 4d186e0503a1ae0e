using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Typed result of the tendon stress-limit check (<c>σ_p ≤ k₁f_{pk}</c>). The same
/// <c>eta</c> expression the <see cref="IDesignCheck"/> stores is captured here for the SLS
/// inspector popup.
/// </summary>
public sealed record TendonStressLimitResult(
    /// <summary>"Applied tendon stress σ_p."</summary>
    Pressure AppliedStress,
    /// <summary>"Allowable tendon stress k₁·f_pk."</summary>
    Pressure AllowableStress,
    /// <summary>"Tendon stress ratio."</summary>
    RatioCheck Utilization,
    string CalculationNotes) : IPopupDesignResult
{
    /// <summary>
    /// These members read through to Utilization, so the popup's expression, ratio and verdict all
    /// come from the one RatioCheck the check stores.
    /// </summary>
    public Expr UtilizationExpr => Utilization.Eta;

    public double UtilizationRatio => Utilization.Ratio;

    public bool IsPassing => Utilization.IsPassing;
}
