using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

/// <summary>
/// Popup result for the beam-splitting (bursting) check.
/// Applicable only when the anchor zone is at or beyond a member end (FIB EC2 (2008) 3.11.1(1)).
/// The transverse thrust of ΣP_max/100 needs splitting reinforcement (FIB EC2 (2008) 8.10.4.2(2)).
/// </summary>
/// <param name="Required">ΣP_max/100 per anchorage.</param>
/// <param name="Provided">The area read from the zone's vertical stirrups.</param>
/// <param name="ClearSpacing">The clear spacing the 20 cm limit runs against (FIB EC2 (2008) 8.10.4.2(2)).</param>
public sealed record BeamSplittingResult(
    Expr Required,
    Expr Provided,
    StepExpr ClearSpacing
) : IPopupDesignResult
{
    /// <summary>
    /// Evaluated once at construction. A with-copy that changes Required or Provided keeps this old
    /// check, so build a new record instead.
    /// </summary>
    private RatioCheck Check { get; } = RatioCheck.For(Required, Provided);

    public Expr UtilizationExpr => Check.Eta;
    public double UtilizationRatio => Check.Ratio;
}
