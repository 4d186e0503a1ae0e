using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Result of the brittle failure check: the reduced tendon area and the utilisation of the moment the
/// section can still resist with it.
/// </summary>
public sealed record BrittleFailureResult(Expr UtilizationExpr, double UtilizationRatio,
    StepExpr ReducedTendonArea, StepExpr ReducedResistance) : IPopupDesignResult
{
    /// <summary>
    /// A utilisation of exactly 1.0 passes. Infinity fails, and so does NaN, since any comparison
    /// with it is false.
    /// </summary>
    public bool IsPassing => UtilizationRatio <= 1.0;
}
