using System.Collections.Immutable;
using ZalroNo.Section.Materials.Models;

namespace ZalroNo.Section.Materials.Services;

/// <summary>
/// Ranks grade candidates for the "most relevant" list: by domain prior plus decayed
/// frecency, with ties kept in catalogue order.
/// Superseded candidates are excluded unless the user holds usage of them.
/// </summary>
public static class GradeRanking
{
    /// <summary>
    /// The top grades by descending frecency score; ties keep catalogue order.
    /// </summary>
    public static ImmutableList<GradeChoice> MostRelevant(
        IEnumerable<GradeCandidate> candidates, Func<string, GradeUsageEntry?> usage, int count, DateTimeOffset now)
    {
        // Order is the catalogue index taken before filtering and serves only as the tie-break. A
        // superseded grade stays only while it has a usage record. A count of zero or less yields
        // an empty list.
        var top = candidates
            .Select((candidate, order) => (Candidate: candidate, Order: order, Entry: usage(candidate.Choice.Id)))
            .Where(x => !x.Candidate.IsSuperseded || x.Entry is not null)
            .Select(x => (x.Candidate.Choice, x.Order, Score: Score(x.Candidate, x.Entry, now)))
            .OrderByDescending(x => x.Score)
            .ThenBy(x => x.Order)
            .Take(count)
            .Select(x => x.Choice);

        return [.. top];
    }

    /// <summary>
    /// With no usage entry, the score is the domain prior alone.
    /// </summary>
    private static double Score(GradeCandidate candidate, GradeUsageEntry? entry, DateTimeOffset now) =>
        FrecencyScorer.CalculateScore(candidate.DomainPrior, entry?.UseCount ?? 0, entry?.LastUsedTime, now);
}
