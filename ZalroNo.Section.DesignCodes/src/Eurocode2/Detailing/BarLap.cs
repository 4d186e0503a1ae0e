using System.Runtime.CompilerServices;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// The section's explicit bar-lap declaration. Established per bar — by the
/// reinforcement pattern, «reinscribe laps», or first use of a bar as lapping
/// in a detail. <see cref="Pairs"/> is the authored input; <see cref="IsEmpty"/>
/// is «no laps anywhere in the section».
/// </summary>
public sealed class SectionLaps
{
    public static readonly SectionLaps None = new([], new Dictionary<Guid, int>());

    private readonly IReadOnlyDictionary<Guid, int> _lapOf;

    private SectionLaps(IReadOnlyList<(Guid, Guid)> pairs, IReadOnlyDictionary<Guid, int> lapOf)
    {
        Pairs = pairs;
        _lapOf = lapOf;
    }

    /// <summary>The declared lapping pairs, as the author gave them.</summary>
    public IReadOnlyList<(Guid A, Guid B)> Pairs { get; }

    /// <summary>
    /// An empty input to Of also reports empty, but it is a different instance from None.
    /// </summary>
    public bool IsEmpty => Pairs.Count == 0;

    /// <summary>
    /// Builds the laps from declared pairs, joining chained bars into one lap
    /// group (A–B, B–C ⇒ A and C share a lap).
    /// </summary>
    public static SectionLaps Of(IEnumerable<(Guid First, Guid Second)> pairs)
    {
        // Materialized once, so Pairs keeps the author's order and the input is enumerated only
        // once.
        var ordered = pairs.ToList();
        var lapOf = new Dictionary<Guid, int>();
        var nextLap = 0;
        foreach (var (a, b) in ordered)
        {
            // The distinct groups a or b already belong to: none, one, or two when this pair
            // bridges two groups.
            var joined = new[] { a, b }
                    .Where(lapOf.ContainsKey)
                    .Select(id => lapOf[id])
                    .Distinct()
                    .ToList();
            // An unseen pair opens a new group. Otherwise the smallest joined id wins. Example:
            // (A,B)→0, (C,D)→1, then (B,C) relabels C and D to 0. Id 1 is left unused, so ids may
            // have gaps.
            var lap = joined.Count is not 0 ? joined.Min() : nextLap++;
            // ToList snapshots the keys before relabelling, because writing to a dictionary while
            // enumerating it throws.
            foreach (var member in lapOf.Where(kv => joined.Contains(kv.Value)).Select(kv => kv.Key).ToList())
            {
                lapOf[member] = lap;
            }

            lapOf[a] = lap;
            lapOf[b] = lap;
        }

        return new SectionLaps(ordered, lapOf);
    }

    /// <summary>The bar's lap group, or <c>null</c> when not lapped here.</summary>
    internal int? LapOf(Guid? bar) => bar is { } id && _lapOf.TryGetValue(id, out var lap) ? lap : null;
}

/// <summary>
/// How a bar pair relates, from the section's declared laps — the basis for
/// the adjacent-longitudinal exception of §9.5.3(2) and the
/// adjacent-vertical-lap exception of §9.6.3(1).
/// </summary>
public abstract record BarLapRelation
{
    public static readonly BarLapRelation NotLapped = new NotBothLapped();
    public static readonly BarLapRelation AdjacentLaps = new InAdjacentLaps();

    /// <summary>
    /// The private constructor limits subtypes to the nested records. Records compare by value, so
    /// a fresh NotBothLapped equals NotLapped.
    /// </summary>
    private BarLapRelation()
    {
    }

    public sealed record NotBothLapped : BarLapRelation;

    public sealed record InAdjacentLaps : BarLapRelation;
}
