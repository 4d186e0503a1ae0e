/*
 * Models a beam bursting check as one of two cases. Uncracked compares stress with a tensile
 * limit. Ties compares required reinforcement with placed reinforcement. Each case builds a
 * RatioCheck and exposes its Eta expression and Ratio.
 */
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

public abstract record BeamBurstingResult(
    StepExpr PrismLength,
    StepExpr Force,
    StepExpr Stress,
    Expr TensileLimit
) : IPopupDesignResult
{
    public abstract Expr UtilizationExpr { get; }
    public abstract double UtilizationRatio { get; }

    public sealed record Uncracked(
        StepExpr PrismLength,
        StepExpr Force,
        StepExpr Stress,
        Expr TensileLimit
    ) : BeamBurstingResult(PrismLength, Force, Stress, TensileLimit)
    {
        /// <summary>
        /// This is set once when the record is created, so a with-expression copies this Check
        /// rather than rebuilding it from changed values.
        /// </summary>
        private RatioCheck Check { get; } = RatioCheck.For(Stress, TensileLimit);
        public override Expr UtilizationExpr => Check.Eta;
        public override double UtilizationRatio => Check.Ratio;
    }

    public sealed record Ties(
        StepExpr PrismLength,
        StepExpr Force,
        StepExpr Stress,
        Expr TensileLimit,
        StepExpr Required,
        Expr Placed
    ) : BeamBurstingResult(PrismLength, Force, Stress, TensileLimit)
    {
        /// <summary>
        /// Here utilization depends only on reinforcement, so Stress and TensileLimit do not enter
        /// the ratio.
        /// </summary>
        private RatioCheck Check { get; } = RatioCheck.For(Required, Placed);
        public override Expr UtilizationExpr => Check.Eta;
        public override double UtilizationRatio => Check.Ratio;
    }
}
