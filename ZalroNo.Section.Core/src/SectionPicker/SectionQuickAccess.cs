using System;
using System.Collections.Immutable;
using System.Linq;

using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.Materials.Services;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// Quick Access ranks a candidate by Frecency: a blend of how often and how recently the
/// user has used it, and a small static prior that orders the catalogue before any usage
/// has accrued - squared tube first, then rectangle and slab strip, then H, then I, T, inverted T,
/// C and angle, then circle, and last plate and custom outline. A prefab section is offered only
/// once it has been used.
/// </summary>
public static class SectionQuickAccess
{
    // A prefab carries no static prior; it ranks by its usage alone.
    private const double ProductPrior = 0.0;

    /// <summary>The <paramref name="count"/> entries to inline in Quick Access, best first.</summary>
    public static ImmutableList<SectionChoice> MostRelevant(
        Func<string, SectionUsageEntry?> usage,
        int count,
        DateTimeOffset now)
    {
        // Candidates is evaluated lazily, so without this check a null usage would fail only
        // during sorting.
        ArgumentNullException.ThrowIfNull(usage);

        var candidates = Candidates(usage);

        // Each candidate's catalogue position is captured before sorting, so equal scores keep
        // catalogue order. A count at or below zero yields an empty list, and a count beyond the
        // candidates yields them all.
        return candidates
            .Select((candidate, order) => (Choice: candidate.Choice, Order: order, Score: Score(candidate, usage, now)))
            .OrderByDescending(x => x.Score)
            .ThenBy(x => x.Order)
            .Take(count)
            .Select(x => x.Choice)
            .ToImmutableList();
    }

    /// <summary>
    /// Shaped profiles always qualify. A prefab qualifies only when usage returns an entry for its
    /// Id.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<SectionCandidate> Candidates(
        Func<string, SectionUsageEntry?> usage) =>
        SectionCatalog.All
            .Where(c => c.IsAvailable)
            .Where(c => c.Match(_ => true, p => usage(p.Id) is not null))
            .Select(c => new SectionCandidate(
                c,
                c.Match(p => ShapePrior(p.Shape), _ => ProductPrior)));

    private static double Score(SectionCandidate candidate, Func<string, SectionUsageEntry?> usage, DateTimeOffset now)
    {
        var entry = usage(candidate.Choice.Id);

        // A missing entry scores as zero uses and no last-used time, leaving only the prior.
        return FrecencyScorer.CalculateScore(candidate.DomainPrior, entry?.UseCount ?? 0, entry?.LastUsedTime, now);
    }

    // A squared Tube outranks a torsionally weaker Rectangle, so the rectangular
    // family sits just under it rather than at the head of the list.
    private static double ShapePrior(SectionShape shape) => shape switch
    {
        SectionShape.Tube      => 4.0,
        SectionShape.Rectangular => 2.0,
        SectionShape.SlabStrip => 2.0,
        SectionShape.HSection  => 1.5,
        SectionShape.IGirder  => 1.0,
        SectionShape.TSection  => 1.0,
        SectionShape.InvertedT => 1.0,
        SectionShape.CSection  => 1.0,
        SectionShape.Angle     => 1.0,
        SectionShape.Plate     => 0.0,
        SectionShape.CustomOutline => 0.0,
        SectionShape.Circular    => 0.5,
    };

    private sealed record SectionCandidate(SectionChoice Choice, double DomainPrior);
}
