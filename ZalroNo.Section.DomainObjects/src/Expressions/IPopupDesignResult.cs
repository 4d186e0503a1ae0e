using System.Collections.Generic;

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// Implemented by design results that a popup shows through their utilisation expression and ratio.
/// </summary>
public interface IPopupDesignResult
{
    Expr UtilizationExpr { get; }
    double UtilizationRatio { get; }

    // Pass / fail conditions to surface in the popup's checks block. Default empty so a result
    // type that owns no derived verdict inherits a no-op — including third-party implementations,
    // which a new interface member would otherwise silently break.
    IReadOnlyList<LimitCheck> LimitChecks => [];
}
