/*
 * Carries one stage's inputs into a staged sectional analysis and rejects bad values before any
 * are stored. The longer constructor does all the checks, and the shorter one forwards to it with
 * no later concretes. Stages form a chain: stage 0 starts with no inherited state, and each stage
 * n after it must carry the state that stage n − 1 returned, so stages are built in order.
 */
using System.Collections.Immutable;
using System.Linq;

using ZalroNo.Section.DomainObjects.Expressions;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>One stage of the sectional analysis: the state inherited from the stage before
/// (transfer has none), the stage's start age, and its inputs — concrete modulus, strength at
/// loading, effective tensile strength, load duration, ageing coefficient χ, creep coefficients
/// φ(t_end, t_start) (≥ 0) for the actions applied in each stage so far, the shrinkage increment,
/// relaxation losses, the sustained N and M, and the later concretes.</summary>
public sealed record StageStepInput
{
    /// <summary>
    /// Forwards with an empty LaterConcretes, so both constructors run the same checks.
    /// </summary>
    public StageStepInput(
        int stage,
        double startAge_days,
        CalcExpr concreteModulus_MPa,
        CalcExpr strengthAtLoading_MPa,
        CalcExpr effectiveTensileStrength_MPa,
        LoadDuration duration,
        CalcExpr ageingCoefficient,
        ImmutableArray<CalcExpr> creepCoefficients,
        CalcExpr shrinkageIncrement_permille,
        ImmutableArray<CalcValue<Pressure>> relaxationLosses,
        double n_kN,
        SustainedMoment moment,
        InheritedStageState inherited)
        : this(stage, startAge_days, concreteModulus_MPa, strengthAtLoading_MPa, effectiveTensileStrength_MPa,
            duration, ageingCoefficient, creepCoefficients, shrinkageIncrement_permille, relaxationLosses, n_kN,
            moment, inherited, ImmutableArray<LaterConcreteInput>.Empty)
    { }

    public StageStepInput(
        int stage,
        double startAge_days,
        CalcExpr concreteModulus_MPa,
        CalcExpr strengthAtLoading_MPa,
        CalcExpr effectiveTensileStrength_MPa,
        LoadDuration duration,
        CalcExpr ageingCoefficient,
        ImmutableArray<CalcExpr> creepCoefficients,
        CalcExpr shrinkageIncrement_permille,
        ImmutableArray<CalcValue<Pressure>> relaxationLosses,
        double n_kN,
        SustainedMoment moment,
        InheritedStageState inherited,
        ImmutableArray<LaterConcreteInput> laterConcretes)
    {
        if (stage < 0)
            throw new System.ArgumentException($"A stage ordinal starts at 0 (transfer); got {stage}.", nameof(stage));
        // One φ is needed per stage so far, counting this one: stage 0 takes one coefficient, and
        // stage 2 takes three, for the actions applied at stages 0, 1 and 2.
        if (creepCoefficients.Length != stage + 1)
            throw new System.ArgumentException(
                $"Stage {stage} needs φ(t_end, t_start) for the actions applied in each of its {stage + 1} stages so far; " +
                $"got {creepCoefficients.Length}.", nameof(creepCoefficients));
        // Written as !(φ >= 0) so that NaN, for which every comparison is false, is rejected along
        // with negatives, while φ = 0 passes.
        if (creepCoefficients.Any(phi => !(phi.Value >= 0)))
            throw new System.ArgumentException("A creep coefficient must be at least zero.", nameof(creepCoefficients));
        // Uses the same negated form, so zero, negative and NaN values of E_c, f_ck(t_0) and
        // f_ct,eff all fail.
        if (!(concreteModulus_MPa.Value > 0) || !(strengthAtLoading_MPa.Value > 0) || !(effectiveTensileStrength_MPa.Value > 0))
            throw new System.ArgumentException("E_c, f_ck(t_0) and f_ct,eff must each be above zero.");
        // NaN and χ ≤ 0 fail the first test and χ above 1 fails the second, so χ = 1 is accepted
        // and χ = 0 is not.
        if (!(ageingCoefficient.Value > 0) || ageingCoefficient.Value > 1)
            throw new System.ArgumentException($"The ageing coefficient χ lies in (0, 1]; got {ageingCoefficient.Value}.", nameof(ageingCoefficient));
        // Rejects NaN and both infinities, while any finite N, including zero and negative values,
        // passes.
        if (!double.IsFinite(n_kN))
            throw new System.ArgumentException($"The sustained axial force must be finite; got N = {n_kN} kN.", nameof(n_kN));
        // Compares two booleans, so it fails both ways: stage 0 with a From state, or stage 3 with
        // NoneAtTransfer.
        if ((stage == 0) != inherited is InheritedStageState.NoneAtTransfer)
            throw new System.ArgumentException("Transfer, and only transfer, starts with no inherited state.", nameof(inherited));
        // Reads the stage number of the inherited state, so stage 3 must receive stage 2's state.
        // If State is null the pattern does not match and this check is skipped.
        if (inherited is InheritedStageState.From { State.Stage: var s } && s != stage - 1)
            throw new System.ArgumentException(
                $"Stage {stage} inherits the state stage {stage - 1} returned; got stage {s}'s.", nameof(inherited));

        Stage = stage;
        StartAge_days = startAge_days;
        ConcreteModulus_MPa = concreteModulus_MPa;
        StrengthAtLoading_MPa = strengthAtLoading_MPa;
        EffectiveTensileStrength_MPa = effectiveTensileStrength_MPa;
        Duration = duration;
        AgeingCoefficient = ageingCoefficient;
        CreepCoefficients = creepCoefficients;
        ShrinkageIncrement_permille = shrinkageIncrement_permille;
        RelaxationLosses = relaxationLosses;
        N_kN = n_kN;
        Moment = moment;
        Inherited = inherited;
        LaterConcretes = laterConcretes;
    }

    public ImmutableArray<LaterConcreteInput> LaterConcretes { get; }
    public int Stage { get; }
    public double StartAge_days { get; }
    public CalcExpr ConcreteModulus_MPa { get; }
    public CalcExpr StrengthAtLoading_MPa { get; }
    public CalcExpr EffectiveTensileStrength_MPa { get; }
    public LoadDuration Duration { get; }
    public CalcExpr AgeingCoefficient { get; }
    public ImmutableArray<CalcExpr> CreepCoefficients { get; }
    public CalcExpr ShrinkageIncrement_permille { get; }
    public ImmutableArray<CalcValue<Pressure>> RelaxationLosses { get; }
    public double N_kN { get; }
    public SustainedMoment Moment { get; }
    /// <summary>M_kNm mirrors the total of <see cref="Moment"/>.</summary>
    public double M_kNm => Moment.Total_kNm;
    public InheritedStageState Inherited { get; }
}

/// <summary>
/// Holds only a modulus and an effective tensile strength, with none of the range checks that
/// StageStepInput applies to its own values.
/// </summary>
public sealed record LaterConcreteSurplus(
    CalcExpr ConcreteModulus_MPa,
    CalcExpr EffectiveTensileStrength_MPa);
