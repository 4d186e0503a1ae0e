using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.StageSteps
{
    /// <summary>
    /// The duration of a load's action, which fixes the coefficient β.
    /// </summary>
    public abstract record LoadDuration
    {
        /// <summary>
        /// The private constructor lets only the nested records derive, so the switch default in
        /// Beta cannot be reached by any instance.
        /// </summary>
        private LoadDuration() { }

        public sealed record ShortTerm : LoadDuration;

        public sealed record Sustained : LoadDuration;

        public sealed record Repeated : LoadDuration;

        /// <summary>β is 1.0 for a short-term load and 0.5 for a sustained or repeated one.</summary>
        public double Beta => this switch
        {
            ShortTerm => 1.0,
            Sustained or Repeated => 0.5,
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(this)
        };
    }

    /// <summary>
    /// The state a member carries into a stage it was not built in.
    /// </summary>
    public abstract record InheritedStageState
    {
        /// <summary>
        /// Only the two nested records can derive, so a match on NoneAtTransfer and From covers
        /// every case.
        /// </summary>
        private InheritedStageState() { }

        /// <summary>
        /// The member carries over no stage state and starts from its state at transfer.
        /// </summary>
        public sealed record NoneAtTransfer : InheritedStageState;

        /// <summary>
        /// The member carries over the given stage state.
        /// </summary>
        public sealed record From(StageState State) : InheritedStageState;
    }

    /// <summary>
    /// The sustained moment a member carries, split into the moment of its self-weight, of the loads of
    /// earlier stages and of the loads new in the stage, plus the moments of the topping.
    /// </summary>
    public sealed record SustainedMoment
    {
        /// <summary>
        /// All parts zero, toppings included.
        /// </summary>
        public static SustainedMoment None { get; } = new(0.0, 0.0, 0.0);
        
        public SustainedMoment(double selfWeight_kNm, double earlierLoads_kNm, double newLoads_kNm)
        {
            // Only NaN and infinities are rejected; zero and negative moments pass.
            if (!double.IsFinite(selfWeight_kNm) || !double.IsFinite(earlierLoads_kNm) || !double.IsFinite(newLoads_kNm))
                throw new System.ArgumentException(
                    $"A sustained moment must be finite; got {selfWeight_kNm} kNm from the self-weight, {earlierLoads_kNm} kNm " +
                    $"from the loads of earlier stages and {newLoads_kNm} kNm from the loads new in the stage.");

            SelfWeight_kNm   = selfWeight_kNm;
            EarlierLoads_kNm = earlierLoads_kNm;
            NewLoads_kNm     = newLoads_kNm;
        }

        /// <summary>
        /// The moment of the member's self-weight.
        /// </summary>
        public double SelfWeight_kNm { get; }

        /// <summary>
        /// The moment of the loads of earlier stages.
        /// </summary>
        public double EarlierLoads_kNm { get; }

        /// <summary>
        /// The moment of the loads new in the stage.
        /// </summary>
        public double NewLoads_kNm { get; }
        
        /// <summary>
        /// Set through an initializer or a with-expression; zero when left unset, and not covered
        /// by the finiteness check.
        /// </summary>
        public double EarlierTopping_kNm { get; init; } = 0.0;

        public double NewTopping_kNm { get; init; } = 0.0;

        /// <summary>
        /// The moment of the topping, earlier and new together.
        /// </summary>
        public double Topping_kNm => EarlierTopping_kNm + NewTopping_kNm;
        
        public double AddedLoads_kNm => EarlierLoads_kNm + NewLoads_kNm;

        /// <summary>
        /// Topping moments are not part of the total: self-weight 10, earlier 5 and new 3 give
        /// AddedLoads 8 and Total 18, whatever the toppings hold.
        /// </summary>
        public double Total_kNm => SelfWeight_kNm + AddedLoads_kNm;
    }

    /// <summary>
    /// The material data of a concrete cast in a later stage.
    /// </summary>
    public sealed record LaterConcreteInput
    {
        public LaterConcreteInput(CalcExpr concreteModulus_MPa, CalcExpr effectiveTensileStrength_MPa, 
            CalcExpr ageingCoefficient,
            ImmutableArray<CalcExpr> creepCoefficients, CalcExpr shrinkageIncrement_permille)
        {
            // Written as negated comparisons so that NaN, which fails every comparison, is
            // rejected along with zero and negative values.
            if (!(concreteModulus_MPa.Value > 0.0) || !(effectiveTensileStrength_MPa.Value > 0.0))
                throw new System.ArgumentException("E_c and f_ct,eff of a later concrete must each be above zero.");
            // The pattern fails for NaN as well, so only a value with 0 < χ ≤ 1 passes.
            if (ageingCoefficient.Value is not (> 0.0 and <= 1.0))
                throw new System.ArgumentException(
                    $"The ageing coefficient χ lies in (0, 1]; got {ageingCoefficient.Value}.", nameof(ageingCoefficient));
            // An empty array fails, and each φ must compare as at least zero, which rules out NaN.
            if (creepCoefficients.IsEmpty || creepCoefficients.Any(phi => !(phi.Value >= 0.0)))
                throw new System.ArgumentException(
                    "A later concrete needs a creep coefficient of at least zero for the actions of each stage it has acted in.",
                    nameof(creepCoefficients));

            ConcreteModulus_MPa         = concreteModulus_MPa;
            EffectiveTensileStrength_MPa = effectiveTensileStrength_MPa;
            AgeingCoefficient           = ageingCoefficient;
            CreepCoefficients           = creepCoefficients;
            ShrinkageIncrement_permille = shrinkageIncrement_permille;
        }

        public CalcExpr ConcreteModulus_MPa { get; }

        public CalcExpr EffectiveTensileStrength_MPa { get; }

        public CalcExpr AgeingCoefficient { get; }

        /// <summary>One coefficient for the actions of each stage from which this concrete has been acting.</summary>
        public ImmutableArray<CalcExpr> CreepCoefficients { get; }
        
        public CalcExpr ShrinkageIncrement_permille { get; }
    }
}
