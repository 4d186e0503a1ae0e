using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Member;

/// <summary>
/// A topping stage's aging: the same building blocks as <see cref="StageAgeing"/>, with the composite's own
/// folded increments (AN.4.3) — the cumulative folded aging and how much of it is the since-composite part.
/// </summary>
public sealed record ToppingStageAgeing
{
    /// <summary>
    /// Unlike StageAgeing, a null entry is handed back to the caller rather than thrown, so callers
    /// must handle a missing contribution.
    /// </summary>
    private readonly PerStage<CalcExpr?> _phiForActionAppliedIn;

    /// <param name="phi">Cumulative folded creep coefficient, nonnegative.</param>
    /// <param name="epsCs_permille">Cumulative shrinkage strain, RM.1.7 convention (sign carried by the consumer).</param>
    /// <param name="phiSinceComposite">This stage's own composite part of <paramref name="phi"/>.</param>
    /// <param name="epsCsSinceComposite_permille">The shrinkage composite's own share of this stage's increment.</param>
    /// <param name="shrinkageIncrement_permille">Change of the shrinkage across this stage for this
    /// composite's own stage-end state (AN.4.5).</param>
    /// <param name="origin">How the emerged increment is to be blended (AN.1.3).</param>
    /// <param name="phiForActionAppliedIn">Creep contribution of an action applied in the given stage.</param>
    internal ToppingStageAgeing(
        CalcExpr phi,
        CalcExpr epsCs_permille,
        CalcExpr phiSinceComposite,
        CalcExpr epsCsSinceComposite_permille,
        CalcExpr shrinkageIncrement_permille,
        AgeingOrigin origin,
        PerStage<CalcExpr?> phiForActionAppliedIn)
    {
        // Stored as given. Sign and range are not checked here, and the shrinkage sign is left to
        // the consumer.
        Phi = phi;
        EpsCs_permille = epsCs_permille;
        PhiSinceComposite = phiSinceComposite;
        EpsCsSinceComposite_permille = epsCsSinceComposite_permille;
        ShrinkageIncrement_permille = shrinkageIncrement_permille;
        Origin = origin;
        _phiForActionAppliedIn = phiForActionAppliedIn;
    }

    public CalcExpr Phi { get; }

    public CalcExpr EpsCs_permille { get; }

    /// <summary>
    /// A share of Phi rather than an amount added on top of it.
    /// </summary>
    public CalcExpr PhiSinceComposite { get; }

    public CalcExpr EpsCsSinceComposite_permille { get; }

    /// <summary>
    /// Unlike EpsCs_permille, this is the change across the stage, not a cumulative value.
    /// </summary>
    public CalcExpr ShrinkageIncrement_permille { get; }

    public AgeingOrigin Origin { get; }

    /// <summary>
    /// Creep contribution of an action applied in <paramref name="applied"/>; <see langword="null"/> when
    /// there is none for that stage.
    /// </summary>
    public CalcExpr? PhiForActionAppliedIn(Stage applied) => _phiForActionAppliedIn[applied];
}
