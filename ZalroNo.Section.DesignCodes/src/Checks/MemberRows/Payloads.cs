using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

/// <summary>
/// The bearing length required against the one provided, with the relative
/// stress it follows from.
/// </summary>
public sealed record BearingLengthResult(StepExpr Required, Expr Provided,
    StepExpr RelativeStress) : IPopupDesignResult
{
    /// <summary>
    /// Built once at construction from the required and provided lengths; the utilization ratio and
    /// its expression both read this one check.
    /// </summary>
    private RatioCheck Check { get; } = RatioCheck.For(Required, Provided);

    public Expr UtilizationExpr => Check.Eta;

    public double UtilizationRatio => Check.Ratio;
}

/// <summary>The peak tension at an anchorage against its limit.</summary>
public sealed record AnchorageGateResult(StepExpr PeakTension, Expr Limit)
    : IPopupDesignResult
{
    private RatioCheck Check { get; } = RatioCheck.For(PeakTension, Limit);

    public Expr UtilizationExpr => Check.Eta;

    public double UtilizationRatio => Check.Ratio;
}
