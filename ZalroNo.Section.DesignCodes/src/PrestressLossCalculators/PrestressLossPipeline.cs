using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

public static class PrestressLossPipeline
{
    /// <summary>
    /// Resolves the three loss terms — from the EN 1992-1-1 derivation in
    /// <see cref="LossInputMode.Computed"/>, or straight from the user in
    /// <see cref="LossInputMode.Manual"/> — and runs the assembly below, which
    /// is identical for both.
    /// </summary>
    public static PrestressLossReport Compute(PrestressLossInputs inputs) =>
        inputs.Mode switch
        {
            LossInputMode.Computed computed => ComputeChain(inputs),
            LossInputMode.Manual manual => ComputeFromOverride(inputs, manual),
            _ => throw new ArgumentOutOfRangeException(nameof(inputs)),
        };

    /// <summary>
    /// The EN 1992-1-1 derivation (EC2 5.10.3–5.10.6). Recorded under the same
    /// symbols the <see cref="LossInputMode.Manual"/> path feeds from the user:
    /// σ_p0 − Δσ_el = σ_pm0; σ_pm0 − Δσ_p,c+s+r = σ_pm,∞.
    /// </summary>
    private static PrestressLossReport ComputeChain(PrestressLossInputs inputs)
    {
        // The same E_p from the grade, given in GPa, feeds both the elastic and the time-dependent
        // calculators, so the two stay consistent.
        var ep = Pressure.FromGigapascals(inputs.Grade.Ep_GPa);

        var sigmaP0 = SigmaP0Leaf(inputs);

        var elasticLoss = ElasticShorteningCalculator.Compute(
            inputs.ElasticShortening,
            ep,
            inputs.ConcreteModulusAtTransfer, inputs.ConcreteStressAtTendonTransfer,
            inputs.ConcreteStressAtTendonTransferBasis);

        // σ_pm0 is built from expressions rather than plain numbers, so the report shows σ_p0 −
        // Δσ_el in full. The manual path repeats this step under the same symbol and reference.
        var sigmaPm0 = (Expr.Step(
                "σ_pm0",
                sigmaP0 - elasticLoss.Expr,
                "Tendon stress immediately after transfer",
                UnitConversion.Megapascals) with
            {
                EurocodeRef = "EC2 5.10.3",
            })
            .AsCalcValue<Pressure>();

        // Relaxation depends on σ_pm0, so this has to follow the σ_pm0 step. The stress it starts
        // from is chosen from the elastic-shortening method, the entered σ_p0 and σ_pm0's value.
        var relaxation = EC2RelaxationCalculator.Compute(
            RelaxationInitialStress.For(
                inputs.ElasticShortening, inputs.InitialStress, sigmaPm0.Value),
            inputs.Grade,
            inputs.RelaxationClass);

        // Relaxation is passed in as a value, so Δσ_p,c+s+r already includes it. The separately
        // reported relaxation loss must never be subtracted again.
        var timeDependent = TimeDependentLossCalculator.Compute(
            inputs.ShrinkageStrain, ep, inputs.ConcreteModulusFinal,
            inputs.CreepCoefficient, relaxation.Value, inputs.ConcreteStressAtTendonQuasiPermanent,
            inputs.TendonArea, inputs.ConcreteArea, inputs.ConcreteSecondMoment,
            inputs.TendonEccentricity, inputs.ConcreteStressAtTendonQuasiPermanentBasis);

        var sigmaPmInf = (Expr.Step(
                "σ_pm,∞",
                sigmaPm0.Expr - timeDependent.Expr,
                "Effective prestress after all losses",
                UnitConversion.Megapascals) with
            {
                EurocodeRef = "EC2 5.10.6",
            })
            .AsCalcValue<Pressure>();

        // σ_p0 is a bare Var, so it is named through AsLeaf like the other directly supplied
        // terms.
        return new PrestressLossReport
        {
            InitialStress = AsLeaf("σ_p0", sigmaP0),
            ElasticShorteningLoss = elasticLoss,
            SigmaPm0 = sigmaPm0,
            RelaxationLoss = relaxation,
            TimeDependentLoss = timeDependent,
            SigmaPmInfinity = sigmaPmInf,
            Notes = WithToppingNote(BuildComputedNotes(inputs), inputs.ToppingShrinkage),
            ToppingShrinkage = inputs.ToppingShrinkage,
            Mode = inputs.Mode,
        };
    }

    /// <summary>
    /// Losses supplied directly by the user. The same chain — σ_pm0 =
    /// σ_p0 − Δσ_el, σ_pm,∞ = σ_pm0 − Δσ_p,c+s+r — recorded under the same
    /// symbols as the computed path, so both reports share one shape. No
    /// relaxation is derived, and the notes say the values came from the user.
    /// </summary>
    private static PrestressLossReport ComputeFromOverride(
        PrestressLossInputs inputs,
        LossInputMode.Manual manual)
    {
        var sigmaP0 = SigmaP0Leaf(inputs);

        // A user value is only a Var. AsLeaf wraps it in a named identity step, so the report has
        // the same CalcValue shape as on the computed path.
        var elasticLoss = AsLeaf(
            "Δσ_el",
            Expr.Var("Δσ_el", manual.ElasticLoss, PressureUnit.Megapascal) with
            {
                Label = "elastic shortening loss",
            });

        var timeDependent = AsLeaf(
            "Δσ_p,c+s+r",
            Expr.Var("Δσ_p,c+s+r", manual.TimeDependentLoss, PressureUnit.Megapascal) with
            {
                Label = "time-dependent loss",
            });

        var sigmaPm0 = (Expr.Step(
                "σ_pm0",
                sigmaP0 - elasticLoss.Expr,
                "Tendon stress immediately after transfer",
                UnitConversion.Megapascals) with
            {
                EurocodeRef = "EC2 5.10.3",
            })
            .AsCalcValue<Pressure>();

        var sigmaPmInf = (Expr.Step(
                "σ_pm,∞",
                sigmaPm0.Expr - timeDependent.Expr,
                "Effective prestress after all losses",
                UnitConversion.Megapascals) with
            {
                EurocodeRef = "EC2 5.10.6",
            })
            .AsCalcValue<Pressure>();

        // No relaxation is derived here, so RelaxationLoss is always null on this path. Mode keeps
        // the user's values.
        return new PrestressLossReport
        {
            InitialStress = AsLeaf("σ_p0", sigmaP0),
            ElasticShorteningLoss = elasticLoss,
            SigmaPm0 = sigmaPm0,
            RelaxationLoss = null,
            TimeDependentLoss = timeDependent,
            SigmaPmInfinity = sigmaPmInf,
            Notes = WithToppingNote(
                ImmutableArray.Create(
                    "Losses are user-supplied overrides; the EN 1992-1-1 " +
                    "derivation was not performed."),
                inputs.ToppingShrinkage),
            ToppingShrinkage = inputs.ToppingShrinkage,
            Mode = manual,
        };
    }

    /// <summary>
    /// NotComputable adds its reason to the notes, and the other two states add nothing. Any other
    /// state throws, so a new topping state has to be handled here.
    /// </summary>
    private static ImmutableArray<string> WithToppingNote(
        ImmutableArray<string> notes, ToppingShrinkageStress topping) =>
        topping switch
        {
            ToppingShrinkageStress.NotComputable blocked => notes.Add(blocked.Reason),
            ToppingShrinkageStress.NoTopping or ToppingShrinkageStress.Released => notes,
            _ => throw new ArgumentOutOfRangeException(nameof(topping)),
        };

    private static ImmutableArray<string> BuildComputedNotes(PrestressLossInputs inputs)
    {
        var builder = ImmutableArray.CreateBuilder<string>();

        // With no quasi-permanent combination, the note records that the conservative
        // prestress-only stress was used.
        builder.Add(inputs.GoverningQuasiPermanentCombination is null
            ? "No quasi-permanent combination defined; the concrete stress at " +
              "the tendon is taken from prestress alone (conservative)."
            : $"Governing quasi-permanent combination: " +
              $"{inputs.GoverningQuasiPermanentCombination}.");

        // This only applies to post-tensioning with more than one strand, where sequential
        // stressing matters. For example, n = 4 gives j = 3/8.
        if (inputs.ElasticShortening is ElasticShorteningMethod.PostTensioned pt &&
            pt.StrandCount > 1)
        {
            builder.Add("Elastic shortening assumes tendons are stressed " +
                        "sequentially (j = (n-1)/2n).");
        }

        if (inputs.ElasticShortening is ElasticShorteningMethod.Pretensioned)
        {
            builder.Add("Pre-transfer relaxation of the pre-tensioned strands " +
                        "(EC2 5.10.4) is not included.");
        }

        return builder.ToImmutable();
    }

    /// <summary>
    /// The EC2 σ_p0 the user entered (§5.10.2.2(5)), labelled and annotated
    /// with the source the user gave for it.
    /// </summary>
    private static Var SigmaP0Leaf(PrestressLossInputs inputs) =>
        Expr.Var(
                "σ_p0",
                inputs.InitialStress,
                PressureUnit.Megapascal) with
        {
            Label = "tendon stress at tensioning",
            Annotation = inputs.InitialStressSource,
        };

    /// <summary>
    /// A directly supplied leaf carries no formula, so it needs an identity
    /// expression to name it for the handle it feeds.
    /// </summary>
    private static CalcValue<Pressure> AsLeaf([NaturalNotation] string symbol, Expr value) =>
        Expr.Named(symbol, value, UnitConversion.Megapascals)
            .AsCalcValue<Pressure>();
}
