using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// What <see cref="DesignCriteriaResolver.Resolve(DesignCriteriaPreferences, ConcreteRateTable, string, string)"/>
/// could make of stated intent: either criteria to run on, or the reason there are none.
/// </summary>
public sealed record DesignCriteriaResolution
{
    /// <summary>
    /// The criteria the search runs on; <c>null</c> when a rate the objective needs could not be resolved.
    /// </summary>
    public required DesignCriteria? Criteria { get; init; }

    /// <summary>
    /// Why no criteria could be built; <c>null</c> when resolved.
    /// </summary>
    public required string? UnresolvedReason { get; init; }

    /// <summary>
    /// The material rates as resolved, in either case.
    /// </summary>
    public required MaterialRateResolution Rates { get; init; }

    /// <summary>True when <see cref="Criteria"/> is present.</summary>
    public bool IsResolved => Criteria is not null;

    /// <summary>Resolved from stated intent.</summary>
    public static DesignCriteriaResolution Resolved(DesignCriteria criteria, MaterialRateResolution rates) =>
        new() { Criteria = criteria, UnresolvedReason = null, Rates = rates };

    /// <summary>
    /// A rate the objective needs is missing; the reason is the missing rate's
    /// <see cref="RateResolution.Missing.RunGateReason"/>.
    /// </summary>
    public static DesignCriteriaResolution Unresolved(RateResolution.Missing missing, MaterialRateResolution rates) =>
        new() { Criteria = null, UnresolvedReason = missing.RunGateReason, Rates = rates };
}

/// <summary>
/// Resolves DesignCriteriaPreferences into concrete DesignCriteria for the search.
/// </summary>
public static class DesignCriteriaResolver
{
    /// <summary>
    /// Resolve the preferences against the live state and build the criteria the engine runs on.
    /// </summary>
    /// <remarks>
    /// A thin wrapper over <see cref="Resolve(DesignCriteriaPreferences, ConcreteRateTable, string, string)"/>
    /// that reads the rate table and the two grade names off the state.
    /// </remarks>
    public static DesignCriteriaResolution Resolve(DesignCriteriaPreferences prefs, ApplicationState state) =>
        Resolve(prefs, state.ConcreteRates, state.Concrete.Grade.Name, state.Steel.Grade.Name);

    /// <summary>
    /// Resolve the preferences against a supplied rate table.
    /// </summary>
    /// <remarks>
    /// Resolves the rates with <see cref="ResolveRates"/>, then refuses with the first
    /// rate the objective needs but cannot resolve.
    /// </remarks>
    /// <param name="prefs">The stated intent.</param>
    /// <param name="rates">The concrete rate table.</param>
    /// <param name="concreteGrade">The concrete grade the active row's carbon and price are looked up for.</param>
    /// <param name="steelGrade">The steel grade a <see cref="SteelCostSource.Seeded"/> cost is looked up for.</param>
    public static DesignCriteriaResolution Resolve(DesignCriteriaPreferences prefs, ConcreteRateTable rates,
        string? concreteGrade, string? steelGrade)
    {
        // Every rate is resolved up front, whatever the objective. An unresolved result still
        // carries all four rates, each with either its value or the copy saying why it is missing,
        // so the caller can show every gap and not just the one that blocked the run.
        var resolved = ResolveRates(prefs, rates, concreteGrade, steelGrade);
        // The restrictions come from the preferences alone. The objective is derived from them on
        // the next line, so they must be built first.
        var restrictions = prefs.ToRestrictions();
        // The objective decides which of the four rates matter. A rate the objective does not need
        // can stay missing without blocking the run.
        var objective = restrictions.RankedOn(prefs.RankBy);

        // The first rate the objective needs but cannot resolve blocks the run.
        if (resolved.FirstMissing(objective) is { } missing)
            return DesignCriteriaResolution.Unresolved(missing, resolved);

        // Round size and algorithm are fixed here rather than taken from the preferences. The same
        // rate resolution goes into the criteria and into the result, so the rates the search
        // prices against are the ones the caller sees. This point is reached only when every rate
        // the objective needs has resolved.
        return DesignCriteriaResolution.Resolved(new DesignCriteria
        {
            Objective = objective,
            Restrictions = restrictions,
            RoundSize = DesignCriteriaPreferences.RunRoundSize,
            Rates = resolved,
            Algorithm = GeneticAlgorithm.Default,
        }, resolved);
    }

    /// <summary>
    /// Build the engine <see cref="MaterialRateResolution"/>, and nothing else.
    /// </summary>
    /// <remarks>
    /// Each of the four rates is either resolved or carries the copy that says why it is missing.
    /// </remarks>
    public static MaterialRateResolution ResolveRates(DesignCriteriaPreferences prefs, ConcreteRateTable rates, string? concreteGrade, string? steelGrade) =>
        new()
        {
            // The carbon source is chosen independently of the cost source.
            SteelCo2PerKg = prefs.SteelCo2Source.ResolveCo2PerKg() is { } co2
                ? new RateResolution.Resolved(co2) : DesignProposalsCopy.NoCustomSteelCo2,

            // `ActiveCo2PerM3For` declines when no row matches the grade.
            ConcreteCo2PerM3 = rates.ActiveCo2PerM3For(concreteGrade) is { } co2Rate
                ? new RateResolution.Resolved(co2Rate)
                : rates.Active is ConcreteRateRow.Engineer
                    ? DesignProposalsCopy.NoCo2OnTheActiveConcreteRate(ConcreteRateRowCopy.For(rates.Active))
                    : DesignProposalsCopy.NoConcreteCo2Default(concreteGrade),
            SteelCostPerKg = SteelCost(prefs.SteelCostSource, steelGrade),
            ConcreteCostPerM3 = rates.ActivePricePerM3For(concreteGrade) is { } priceRate
                ? new RateResolution.Resolved(priceRate)
                : rates.Active.PriceIsIndicative
                    ? DesignProposalsCopy.NoIndicativeConcretePrice(concreteGrade)
                    : DesignProposalsCopy.NoPriceOnTheActiveConcreteRate(ConcreteRateRowCopy.For(rates.Active)),
        };

    /// <remarks>
    /// <b>A switch, not a null test.</b> <see cref="SteelCostSource.CustomNotEntered"/>
    /// is a rate the user never gave, and
    /// <see cref="SteelCostSource.Seeded"/> deferring to a grade that declines to
    /// name one is a rate the seeded list does not carry; each gets its own copy.
    /// </remarks>
    private static RateResolution SteelCost(SteelCostSource source, string? steelGrade) =>
        source switch
        {
            SteelCostSource.Custom custom => new RateResolution.Resolved(custom.CostPerKg),
            SteelCostSource.CustomNotEntered => DesignProposalsCopy.NoCustomSteelCost,
            SteelCostSource.Seeded => source.ResolveCostPerKg(steelGrade) is { } cost
                ? new RateResolution.Resolved(cost)
                : DesignProposalsCopy.NoSeededSteelCost(steelGrade),
        };

}
