using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;

namespace ZalroNo.Section.DesignCodes.Loads;

/// <summary>
/// How one loading condition's composite demand was supplied. The split between the slab
/// alone and the composite section is given under <see cref="Stated"/>; an
/// <see cref="Unstated"/> condition names the loads that leave it without one, and an
/// <see cref="EnteredAsForces"/> condition names the combination typed in as forces.
/// </summary>
public abstract record LoadingConditionSplit
{
    /// <summary>
    /// The private constructor closes the hierarchy, so the three nested records are the only kinds
    /// of split and a switch over them covers every case.
    /// </summary>
    private LoadingConditionSplit()
    {
    }

    public sealed record Stated(DesignActions SlabAlone, DesignActions Composite) : LoadingConditionSplit
    {
        public ElasticActions SlabAloneElastic => Elastic(SlabAlone);
        public ElasticActions CompositeElastic => Elastic(Composite);

        private static ElasticActions Elastic(DesignActions a) => new(a.N, a.Mx, a.My);
    }

    public sealed record Unstated(ImmutableArray<string> Loads) : LoadingConditionSplit;

    /// <summary>
    /// The demand is typed straight in as forces (<c>N</c>, <c>M<sub>x</sub></c>,
    /// <c>M<sub>y</sub></c>) for the named combination, so it carries no split of its own.
    /// </summary>
    public sealed record EnteredAsForces(string Combination) : LoadingConditionSplit;

    /// <summary>
    /// The loads of the <see cref="Unstated"/> splits and the combinations of the
    /// <see cref="EnteredAsForces"/> splits among <paramref name="splits"/>, or <c>null</c>
    /// when there are none.
    /// </summary>
    public static UnstatedLoadingConditions? UnstatedAmong(IEnumerable<LoadingConditionSplit> splits)
    {
        // Materialised once so the two OfType passes below don't enumerate the source twice.
        var ordered = splits.ToList();
        // Distinct keeps the first occurrence of each name in input order and compares names by
        // default string equality.
        var loads = ordered.OfType<Unstated>().SelectMany(u => u.Loads).Distinct().ToImmutableArray();
        var combinations = ordered.OfType<EnteredAsForces>().Select(e => e.Combination).Distinct().ToImmutableArray();
        return loads.IsEmpty && combinations.IsEmpty ? null : new(loads, combinations);
    }
}

/// <summary>
/// The loading conditions whose composite split did not come out <em>stated</em>: the loads
/// that leave it unstated and the combinations entered as forces. <see cref="Caveat"/> gives
/// the message for them.
/// </summary>
public sealed record UnstatedLoadingConditions(ImmutableArray<string> Loads,
    ImmutableArray<string> Combinations)
{
    /// <summary>
    /// Loads take precedence: when any load leaves a condition unstated, the caveat names only the
    /// loads and leaves out the combinations entered as forces.
    /// </summary>
    public string Caveat => Loads.IsEmpty
        ? ToppingCopy.DirectForces(Combinations)
        : ToppingCopy.UnstatedLoads(Loads);
}

/// <summary>
/// The <see cref="LoadingConditionSplit"/>s of <em>every</em> loading condition, or the
/// <see cref="UnstatedLoadingConditions"/> that keep them from all being stated.
/// </summary>
public abstract record LoadingConditionSplits
{
    private LoadingConditionSplits()
    {
    }

    public sealed record Stated(ImmutableDictionary<Guid, LoadingConditionSplit.Stated> ByCase)
        : LoadingConditionSplits
    {
        /// <summary>
        /// An id with no split throws KeyNotFoundException.
        /// </summary>
        public LoadingConditionSplit.Stated this[Guid caseId] => ByCase[caseId];
    }

    public sealed record Unstated(UnstatedLoadingConditions Conditions) : LoadingConditionSplits;

    /// <summary>
    /// Splits keyed by each <see cref="LoadCombination.Id"/> — either every condition's split came
    /// out <see cref="LoadingConditionSplit.Stated"/>, or it's <see cref="Unstated"/> with why.
    /// </summary>
    public static LoadingConditionSplits Of(
        IEnumerable<KeyValuePair<Guid, LoadingConditionSplit>> splits)
    {
        var stated = ImmutableDictionary.CreateBuilder<Guid, LoadingConditionSplit.Stated>();
        var unstated = new List<LoadingConditionSplit>();

        foreach ((Guid id, LoadingConditionSplit split) in splits)
        {
            switch (split)
            {
                case LoadingConditionSplit.Stated s:
                    // A repeated id keeps the later split.
                    stated[id] = s;
                    break;
                case LoadingConditionSplit.Unstated or LoadingConditionSplit.EnteredAsForces:
                    unstated.Add(split);
                    break;
            }
        }

        // A single unstated or forces-entered condition makes the whole result Unstated and drops
        // every stated split. An empty input gives Stated with an empty dictionary.
        return LoadingConditionSplit.UnstatedAmong(unstated) is { } conditions
            ? new Unstated(conditions)
            : new Stated(stated.ToImmutable());
    }
}
