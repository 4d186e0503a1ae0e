using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
///     The reading of one curvature sweep: its utilization ratio and the basis that ratio was found on.
/// </summary>
public sealed record BendingScanReading(double UtilizationRatio, UlsUtilizationBasis Basis) : IPopupDesignResult
{
    /// <summary>The reading for a sweep that could not be resolved: a utilization of 2 on a proportional scale.</summary>
    public static BendingScanReading Unresolvable { get; } =
        new(2, UlsUtilizationBasis.ProportionalScale);

    /// <summary>This reading's own main equation, the utilization and nothing else.</summary>
    public Expr UtilizationExpr => RatioCheck.Underived(UtilizationRatio);
}
