using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The printing of the EN 1990 combination equations that a national annex edition follows.
/// </summary>
public enum CombinationEquationSet
{
    /// <summary>
    /// EN 1990's own printing, followed by every national annex without one of its own.
    /// </summary>
    En1990,
    /// <summary>
    /// BFS 2024:6's printing.
    /// </summary>
    Bfs2024_6,
    /// <summary>
    /// EKS 12 Avd. B's printing.
    /// </summary>
    Eks12,
    /// <summary>
    /// This is declared after Eks12, so ResolveAnywhere tries Eks12 before Eks11. Inserting or
    /// reordering members changes which set a fallback equation is attributed to.
    /// </summary>
    Eks11,
}

/// <summary>
/// The national annex edition alone decides the combination set.
/// </summary>
public static class CombinationEquationSets
{
    /// <summary>
    /// The set the design code's national annex edition follows: each Swedish edition its own printing,
    /// every other annex EN 1990's.
    /// </summary>
    public static CombinationEquationSet For(DesignCodeState designCode) => ByEdition.For(NationalAnnexFactory.Create(designCode.NationalAnnexCode, designCode.NationalAnnexVersionCode));

    /// <summary>
    /// Every non-Swedish annex follows EN 1990; only the three Swedish editions have printings of
    /// their own.
    /// </summary>
    private static readonly NationalAnnexEditionTable<CombinationEquationSet> ByEdition = new()
    {
        General = CombinationEquationSet.En1990,
        Norwegian = CombinationEquationSet.En1990,
        Danish = CombinationEquationSet.En1990,
        Finnish = CombinationEquationSet.En1990,
        SwedishEks11 = CombinationEquationSet.Eks11,
        SwedishEks12 = CombinationEquationSet.Eks12,
        SwedishBfs2024_6 = CombinationEquationSet.Bfs2024_6,
    };
}

/// <summary>
/// The combination equations the operator has selected. Their set follows the national annex
/// (<see cref="CombinationEquationSets.For"/>).
/// </summary>
public sealed record CombinationIntentState
{
    /// <summary>
    /// The selected equations, keyed as <see cref="CombinationEquations.All"/>'s members.
    /// </summary>
    public ImmutableSortedSet<CombinationEquationKey> SelectedEquationKeys { get; init; } = ImmutableSortedSet<CombinationEquationKey>.Empty;

    /// <summary>
    /// A new instance on each access, with no equations selected.
    /// </summary>
    public static CombinationIntentState Empty => new();

    /// <summary>
    /// A selection seeded with the default equations of the design code's combination set.
    /// </summary>
    public static CombinationIntentState SeededFor(DesignCodeState designCode) => new()
    {
        SelectedEquationKeys = DefaultEquationKeysFor(CombinationEquationSets.For(designCode)),
    };

    /// <summary>
    /// The default selection under <paramref name="set"/>: EN 1990's Eq. 6.10, or the Swedish sets' variable-dominant
    /// and permanent-only equations, plus the three serviceability combinations.
    /// </summary>
    public static ImmutableSortedSet<CombinationEquationKey> DefaultEquationKeysFor(CombinationEquationSet set)
    {
        // There is no discard arm, so a new set throws SwitchExpressionException here until it is
        // given defaults.
        var extra = set switch
        {
            CombinationEquationSet.En1990 => ImmutableArray.Create(CombinationEquationKey.Uls610),
            CombinationEquationSet.Bfs2024_6 or CombinationEquationSet.Eks11 or CombinationEquationSet.Eks12 =>
                ImmutableArray.Create(CombinationEquationKey.Uls610b, CombinationEquationKey.UlsPermanentOnly),
        };
        // The sorted builder drops duplicates and orders keys by enum value, so the same keys
        // always give the same set.
        var keys = ImmutableSortedSet.CreateBuilder<CombinationEquationKey>();
        keys.UnionWith(extra);
        keys.Add(CombinationEquationKey.Sls614);
        keys.Add(CombinationEquationKey.Sls615);
        keys.Add(CombinationEquationKey.Sls616);
        return keys.ToImmutable();
    }

    /// <summary>
    /// The selected keys <paramref name="set"/> doesn't offer, in <see cref="CombinationEquations.All"/> order.
    /// </summary>
    public ImmutableArray<CombinationEquationKey> EquationsNotOfferedBy(CombinationEquationSet set)
    {
        // Keys the set doesn't offer stay selected; the caller gets them back in All's order, each
        // once.
        var offered = CombinationEquations.OfferedBy(set);
        return [.. CombinationEquations.All.Where(key => SelectedEquationKeys.Contains(key) && !offered.Contains(key))];
    }

    /// <summary>
    /// Keys that aren't selected are ignored. WithEquations replaces the whole selection without
    /// checking it against any set's offered keys.
    /// </summary>
    public CombinationIntentState WithoutEquations(IEnumerable<CombinationEquationKey> equationKeys) => this with { SelectedEquationKeys = SelectedEquationKeys.Except(equationKeys) };
    public CombinationIntentState WithEquations(ImmutableSortedSet<CombinationEquationKey> equationKeys) => this with { SelectedEquationKeys = equationKeys };
    /// <summary>
    /// A hash of the selected equation keys.
    /// </summary>
    public int ComputeHash()
    {
        // Keys are added in sorted order, so equal selections hash alike. HashCode is seeded per
        // process, so the value isn't comparable across runs or fit to persist.
        var hash = new HashCode();
        foreach (var key in SelectedEquationKeys) hash.Add(key);
        return hash.ToHashCode();
    }
}
