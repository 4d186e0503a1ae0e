using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Typed result of the transfer-condition compression check (serviceability:
/// <c>|σ_c|</c> against the allowable concrete stress at transfer). The same <c>eta</c> expression the
/// <see cref="IDesignCheck"/> stores is captured here for the SLS inspector popup.
/// </summary>
public sealed record TransferConcreteStressResult(
    /// <summary>"|σ_c|, maximum concrete compression at transfer."</summary>
    Pressure MaxCompression,
    /// <summary>"Allowable concrete compressive stress at transfer."</summary>
    Pressure AllowableStress,
    bool IsCracked,
    /// <summary>"Serviceability ratio."</summary>
    RatioCheck Utilization,
    string CalculationNotes,
    StressReading Reading) : IPopupDesignResult
{
    /// <summary>
    /// These members read through to Utilization. Pass or fail therefore never depends on IsCracked
    /// or Reading, only on the stored RatioCheck, so the popup matches the check.
    /// </summary>
    public Expr UtilizationExpr => Utilization.Eta;

    public double UtilizationRatio => Utilization.Ratio;

    public bool IsPassing => Utilization.IsPassing;
}
