using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Projections;

/// <summary>Where the evaluation age came from.</summary>
public abstract record CreepEvaluationAgeOrigin
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so the three delegates of
    /// Match cover every case.
    /// </summary>
    private CreepEvaluationAgeOrigin()
    {
    }

    /// <summary>
    /// The evaluation age follows the design working life of the chosen life class.
    /// </summary>
    /// <param name="Sentence">The full description, replayed into the ribbon.</param>
    public sealed record FollowsLifeClass(string Sentence) : CreepEvaluationAgeOrigin
    {
        /// <inheritdoc />
        public override T Match<T>(
            Func<string, T> followsLifeClass,
            Func<string, T> baseline,
            Func<T> typed) =>
            followsLifeClass(Sentence);
    }

    /// <summary>
    /// The evaluation age follows the 50-year baseline working life, without a life class.
    /// </summary>
    public sealed record Baseline(string Sentence) : CreepEvaluationAgeOrigin
    {
        /// <inheritdoc />
        public override T Match<T>(
            Func<string, T> followsLifeClass,
            Func<string, T> baseline,
            Func<T> typed) =>
            baseline(Sentence);
    }

    /// <summary>A day count typed by the user.</summary>
    public sealed record Typed : CreepEvaluationAgeOrigin
    {
        /// <inheritdoc />
        public override T Match<T>(
            Func<string, T> followsLifeClass,
            Func<string, T> baseline,
            Func<T> typed) =>
            typed();
    }

    /// <summary>
    /// Where the days came from, or nothing for a value the user typed themselves.
    /// </summary>
    public string? Provenance => Match<string?>(
        followsLifeClass: sentence => sentence,
        baseline: sentence => sentence,
        typed: () => null);

    /// <summary>The follow note, or <see cref="ExprNote.None"/> for a value the user typed themselves.</summary>
    public ExprNote Note => Match<ExprNote>(
        followsLifeClass: sentence => new ExprNote.BehindGlyph(sentence),
        baseline: sentence => new ExprNote.Surface(sentence),
        typed: () => ExprNote.None);

    /// <summary>Collapses the closed union without leaking the concrete record shape to every caller.</summary>
    public abstract T Match<T>(
        Func<string, T> followsLifeClass,
        Func<string, T> baseline,
        Func<T> typed);
}

/// <summary>
/// A resolved evaluation age — days for the evaluation equation plus the origin for copy/prefill.
/// </summary>
public sealed record CreepEvaluationAgeResolution(double Days, CreepEvaluationAgeOrigin Origin);

/// <summary>
/// Resolves the stored evaluation age into a day count and its <see cref="CreepEvaluationAgeOrigin"/>,
/// so the equation, its length label and its provenance all read one
/// <see cref="CreepEvaluationAgeResolution"/>.
/// </summary>
public static class CreepEvaluationAgeProjection
{
    /// <summary>Calendar days per year of design working life.</summary>
    public const double DaysPerYear = 365;

    /// <summary>The baseline working life, in years, used when no life class applies.</summary>
    public const double BaselineLifeYears = 50;

    /// <summary>
    /// The life class's design working life in years.
    /// </summary>
    public static double LifeYears(LifeClass lifeClass) =>
        DesignWorkingLife.Years(lifeClass);

    /// <summary>
    /// Resolves a stored intent (or already-typed day count) for the given design-code context.
    /// </summary>
    /// <param name="age">The stored intent, or a typed count in days.</param>
    /// <param name="lifeClass">The stored life class, used when the National Annex follows it.</param>
    /// <param name="nationalAnnexUsesLifeClass">
    /// Whether the evaluation age follows the life class's design working life — <see cref="UsesLifeClass"/>.
    /// </param>
    public static CreepEvaluationAgeResolution Resolve(
        CreepEvaluationAge age,
        LifeClass lifeClass,
        bool nationalAnnexUsesLifeClass) =>
        age.Match(
            designWorkingLife: () => nationalAnnexUsesLifeClass
                ? new CreepEvaluationAgeResolution(
                    LifeYears(lifeClass) * DaysPerYear,
                    new CreepEvaluationAgeOrigin.FollowsLifeClass(
                        CreepShrinkageCopy.FollowsDesignWorkingLife(
                            lifeClass.ToString(), Years(LifeYears(lifeClass)))))
                : new CreepEvaluationAgeResolution(
                    BaselineLifeYears * DaysPerYear,
                    new CreepEvaluationAgeOrigin.Baseline(
                        CreepShrinkageCopy.FollowsDesignWorkingLifeWithoutLifeClass(Years(BaselineLifeYears)))),
            manual: days => new CreepEvaluationAgeResolution(days, new CreepEvaluationAgeOrigin.Typed()));

    /// <inheritdoc cref="Resolve(CreepEvaluationAge,LifeClass,bool)"/>
    /// <param name="creepShrinkage">The stored preference for the evaluation day count.</param>
    /// <param name="durability">Carries the stored <see cref="LifeClass"/>.</param>
    /// <param name="designCode">Decides whether the evaluation age follows the life class.</param>
    public static CreepEvaluationAgeResolution Resolve(
        CreepShrinkageState creepShrinkage,
        ExposureClassParametersState durability,
        DesignCodeState designCode) =>
        Resolve(creepShrinkage.EvaluationAge, durability.LifeClass, UsesLifeClass(designCode));

    /// <summary>Whether the evaluation age follows the life class under the effective National Annex.</summary>
    public static bool UsesLifeClass(DesignCodeState designCode) =>
        !designCode.CreateDesignCode().NationalAnnex.IsStructuralClassUsed;

    /// <summary>
    /// The dropdown's own item name for following the life class.
    /// </summary>
    public static string FollowLabel(LifeClass? lifeClass) =>
        $"Follow {lifeClass?.ToString() ?? "design life"}";

    /// <summary>Years beside a day count, or nothing when there are fewer than a year of days to show.</summary>
    /// <param name="days">Days since loading.</param>
    /// <remarks>Nothing when too short to state in years — <see cref="double.NaN"/> fails every comparison.</remarks>
    public static string? YearsLabel(double days) =>
        days >= DaysPerYear ? Years(days / DaysPerYear) : null;

    /// <summary>Whole years when within 0.05 of one, otherwise one decimal.</summary>
    private static string Years(double years)
    {
        // Math.Round rounds halves to even here, but a half never passes the 0.05 test, so it
        // prints with one decimal either way.
        var rounded = Math.Round(years);
        // 50.02 gives "50 years", 0.97 gives "1 year" and 12.5 gives "12.5 years". From
        // YearsLabel, 3650 days gives "10 years". These formats follow the current culture, unlike
        // the day labels.
        return Math.Abs(years - rounded) < 0.05
            ? rounded is 1 ? "1 year" : $"{rounded:0} years"
            : $"{years:0.0} years";
    }
}
