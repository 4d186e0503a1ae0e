using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>One candidate link arrangement: its diameter, spacing and bar-restraint
/// limits; the utilization expression and ratio; and the governing limit with its
/// clause. The three limits stay on the result so the report can show what every
/// one works out to, and why the governing one governs.</summary>
public sealed record ColumnLinksResult(
    ColumnLinkRule Diameter,
    ColumnLinkRule Spacing,
    ColumnLinkRule BarRestraint,
    Expr UtilizationExpr,
    double UtilizationRatio,
    ColumnLinkLimit GoverningLimit,
    string GoverningClause) : IPopupDesignResult;
