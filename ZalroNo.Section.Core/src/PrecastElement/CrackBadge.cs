using ZalroNo.Section.Member;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>What a Check row holds about cracking: nothing in the run, cracking that opens here, or cracking carried from before with no open.</summary>
public abstract record CrackBadge
{
    /// <summary>
    /// The private constructor keeps the badge cases closed to the three nested records.
    /// </summary>
    private CrackBadge() { }

    public sealed record None : CrackBadge;
    public sealed record Opens(int Opening, int Cracked) : CrackBadge;
    public sealed record Carried(int Cracked) : CrackBadge;

    /// <summary>Aggregates the run's zones by the Check's own stage.</summary>
    public static CrackBadge Of(
        ImmutableArray<CrackZone> zonesByStage,
        Stage stage)
    {
        // With three zones of which one first cracked in this stage, the result is Opens(1, 3).
        // With none first cracking here it is Carried(3), and with no zones it is None.
        int opening = zonesByStage.Count(zone => zone.FirstIn == stage);
        int cracked = zonesByStage.Length;
        return cracked == 0
            ? new CrackBadge.None()
            : opening == 0
                ? new CrackBadge.Carried(cracked)
                : new CrackBadge.Opens(opening, cracked);
    }
}
