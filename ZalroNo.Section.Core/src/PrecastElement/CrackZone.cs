using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.Member;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>A maximal run of sections cracked in the same member face, first cracked in the same stage.</summary>
/// <param name="FirstIn">The stage in which the run's cracking began.</param>
public sealed record CrackZone(CrackedFace Face, double From_m, double To_m, Stage FirstIn);

public static class CrackZones
{
    /// <summary>Partitions a member's run into consecutive zones of (cracked face, first-cracked stage).</summary>
    public static ImmutableArray<CrackZone> By(
        MemberReading reading,
        Stage stage)
    {
        ArgumentNullException.ThrowIfNull(reading);
        ImmutableArray<CrackZone>.Builder zones = ImmutableArray.CreateBuilder<CrackZone>();
        CrackZone? open = null;
        // Sorting by position means zones follow the member's length whatever order the readings
        // arrive in.
        foreach (SectionReading section in reading.Sections.OrderBy(section => section.X_m))
        {
            SectionCrack? crack = CrackBy(section, stage);
            // A section extends the open zone only if both its face and its first-cracked stage
            // match. A change in either starts a new zone, even at neighbouring sections.
            if (crack is not null && open is not null && open.Face == crack.Face && open.FirstIn == crack.FirstIn)
            {
                open = open with { To_m = section.X_m };
                continue;
            }
            if (open is not null)
            {
                zones.Add(open);
            }
            // An uncracked section closes the run, so a gap splits cracking into separate zones. A
            // zone of one section has From_m equal to To_m.
            open = crack is null
                ? null
                : new CrackZone(crack.Face, section.X_m, section.X_m, crack.FirstIn);
        }
        // Flushes the zone still open at the last section.
        if (open is not null)
        {
            zones.Add(open);
        }
        return zones.ToImmutable();
    }

    /// <summary>
    /// The crack the section carries in its latest solved stage up to the given one.
    /// </summary>
    public static SectionCrack? CrackBy(
        SectionReading section,
        Stage stage)
    {
        ArgumentNullException.ThrowIfNull(section);
        // Only the latest solved stage counts. If that stage has no crack, the result is null and
        // earlier stages are not consulted.
        return Stages.InOrder
            .Where(earlier => earlier <= stage)
            .Reverse()
            .Select(earlier => section.Stages[earlier])
            .OfType<SectionAt.Solved>()
            .FirstOrDefault()?.Crack;
    }
}
