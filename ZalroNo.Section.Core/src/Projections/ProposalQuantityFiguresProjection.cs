using System.Collections.Immutable;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Every proposal's figures, each against the lowest of that figure over the proposals
/// listed — the projection the proposal cards bind to, kept out of the screen so tests
/// read it without one.
///
/// A figure a rate does not cover is absent rather than zero.
/// </summary>
public static class ProposalQuantityFiguresProjection
{
    /// <summary>The ranked list's cards, the lowest of each figure counted only over the
    /// proposals that built.</summary>
    public static ImmutableArray<ProposalCard> Over(ProposalRanking ranking)
    {
        // The ends are indexed by position in the ranked list, the same index that `at` carries
        // below.
        var ends = ProposalFigureEnds.Over(ranking.Ranked.Select(entry => entry.Proposal.Takeoff), ranking.Rates);
        // Ranks count from one.
        return [.. ranking.Ranked.Select((entry, at) => new ProposalCard(
            entry.Id,
            at + 1,
            entry.Proposal,
            entry.Priced,
            Headline(entry.Proposal.Takeoff, ranking.Rates, ranking.Objective),
            Secondary(entry.Proposal.Takeoff, ranking.Rates, ranking.Objective, ends, at)))];
    }

    /// <summary>A proposal's figure under the quantity the ranking weighs, the one the card
    /// leads with — no delta.</summary>
    public static ImmutableList<ProposalQuantityFigure> Headline(
        QuantityTakeoff takeoff,
        MaterialRateResolution rates,
        DesignObjective objective) =>
        [Figure(objective, objective.PriceRated(takeoff, rates), null)];

    /// <summary>The figures the card leaves behind — every one but <see cref="Headline"/>'s —
    /// each against the lowest of that figure.</summary>
    public static ImmutableList<ProposalQuantityFigure> Secondary(
        QuantityTakeoff takeoff,
        MaterialRateResolution rates,
        DesignObjective objective,
        ProposalFigureEnds? ends,
        int at) =>
        [.. DesignObjective.All.Where(o => o != objective).Select(o => For(takeoff, rates, o, Against(ends, at, o)))
            .OfType<ProposalQuantityFigure>()];

    /// <summary>A quantity no rate covers is absent.</summary>
    public static ProposalQuantityFigure? For(
        QuantityTakeoff takeoff,
        MaterialRateResolution rates,
        DesignObjective objective,
        CalcExpr? lowest) =>
        objective.Price(takeoff, rates) is not { } priced ? null : Figure(objective, priced, lowest);

    /// <summary>
    /// A null lowest gives no delta, which is how the headline figure goes without one.
    /// </summary>
    private static ProposalQuantityFigure Figure(DesignObjective objective, CalcExpr priced, CalcExpr? lowest) =>
        new(
            objective,
            priced,
            objective.FormatValue(priced.Value),
            objective.UnitLabel,
            ProposalFigureDelta.Of(priced, lowest, objective));

    /// <summary>The lowest of a figure, unless this card is the one that holds it — a figure
    /// against itself shows no delta.</summary>
    private static CalcExpr? Against(ProposalFigureEnds? ends, int at, DesignObjective objective) =>
        ends?.On(objective) is { } end && end.At != at ? end.Priced : null;
}

/// <summary>The lowest of each figure over the proposals that built.</summary>
public sealed record ProposalFigureEnds
{
    public required ProposalFigureEnd? Co2 { get; init; }

    public required ProposalFigureEnd? Cost { get; init; }

    /// <summary>
    /// Unlike CO2 and cost, the steel mass end is always present, because Over always fills it.
    /// </summary>
    public required ProposalFigureEnd SteelMass { get; init; }

    /// <summary>The ends over the takeoffs given, each figure priced at the rates given.
    /// <c>null</c> over no proposals.</summary>
    public static ProposalFigureEnds? Over(IEnumerable<QuantityTakeoff> listed, MaterialRateResolution rates)
    {
        var takeoffs = listed.ToArray();
        // No proposals gives null, and then no figure carries a delta.
        if (takeoffs.Length == 0)
            return null;

        ProposalFigureEnd? End(DesignObjective o)
        {
            // Positions are taken before unpriced takeoffs are dropped, so they still match the
            // ranking.
            var ends = takeoffs
                .Select((takeoff, at) => (at, priced: o.Price(takeoff, rates)))
                .Where(end => end.priced is not null)
                .Select(end => new ProposalFigureEnd(end.at, end.priced!.Value))
                .ToArray();
            // MinBy keeps the first of equal lows, so only that card drops its delta. A later card
            // that ties still shows a delta against an equal figure.
            return ends.Length == 0 ? null : ends.MinBy(end => o.SortKey(end.Priced.Value));
        }

        // Steel mass is expected to price for at least one takeoff, since `!.Value` throws if none
        // did.
        return new ProposalFigureEnds
        {
            Co2 = End(DesignObjective.MinimumCo2),
            Cost = End(DesignObjective.MinimumCost),
            SteelMass = End(DesignObjective.MinimumSteelMass)!.Value,
        };
    }

    /// <summary>The end of the figure the objective weighs, if any proposal has that
    /// figure.</summary>
    public ProposalFigureEnd? On(DesignObjective objective) => objective.Match(
        co2: _ => Co2,
        cost: _ => Cost,
        steelMass: _ => SteelMass);
}

/// <summary>A figure and where it sits across the proposals that built.</summary>
public readonly record struct ProposalFigureEnd(int At, CalcExpr Priced);
