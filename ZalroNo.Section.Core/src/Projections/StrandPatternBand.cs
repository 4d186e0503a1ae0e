using System.Collections.Immutable;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The shop's choices about a strand layout: the published patterns from the maker's catalogue, with the
/// one the section wears among them (<see cref="Published"/>), and the patterns the shop saved for reuse
/// (<see cref="Saved"/>). Saved patterns are section-agnostic, so they are offered for any section whose
/// strand layout they fit.
/// </summary>
public sealed record StrandPatternBand
{
    /// <summary>
    /// The manufacturer whose catalogue the published patterns come from. <c>null</c> when the section is a
    /// captured drawing rather than a catalogue profile, so there is no published ladder.
    /// </summary>
    public required string? PublishedHeading { get; init; }

    /// <summary>Every pattern the section could wear, the one it wears among them - see <see cref="StrandLadderStrip"/>.</summary>
    public required StrandLadderStrip? Published { get; init; }

    /// <summary>Where the published ladder comes from, in plain words - see <see cref="StrandLadderStrip.ProvenanceWith"/>.</summary>
    public required string? Provenance { get; init; }

    /// <summary>The heading above the shop's saved patterns.</summary>
    public required string SavedHeading { get; init; }

    /// <summary>The saved patterns that suit this section, nearest first - empty shows the note after them.</summary>
    public required ImmutableArray<SavedStrandPatternRow> Saved { get; init; }

    /// <summary>
    /// Why there is nothing (or not everything) to choose: nothing saved at all, none of the saved patterns
    /// fit this section, or how many of them do not fit. Null when every saved pattern is on offer.
    /// </summary>
    public required string? SavedNote { get; init; }

    /// <summary>
    /// What the shop has to choose from for the section being shown - or null when the member type does not
    /// hold prestressing steel.
    /// </summary>
    public static StrandPatternBand? For(
        MemberType memberType,
        GeometryState geometry,
        PrestressingState prestressing,
        IReadOnlyList<SavedStrandPattern> saved,
        StrandRungChoice? rung = null,
        string? alternativeSymbol = null,
        Func<Guid, StrandPatternUsageEntry?>? usage = null,
        DateTimeOffset? now = null)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(prestressing);
        // An empty saved list is allowed and yields the nothing-saved note; only null throws.
        ArgumentNullException.ThrowIfNull(saved);

        // Member types without prestressing steel get no band at all rather than an empty one, and
        // nothing is looked up for them.
        if (!MemberTypeCapabilities.HoldsPrestressingSteel(memberType))
        {
            return null;
        }

        var profile = CatalogProfile(geometry);

        // A captured drawing has no catalogue profile, so nothing is published; the saved patterns are
        // filtered by the strand layout alone, so they are still on offer.
        var ladder = profile is null
            ? null
            : StrandLadderStrip.For(
                profile,
                rung,
                alternativeSymbol,
                memberType == MemberType.HollowCoreSlab ? prestressing : null);

        // Passing now keeps the usage ranking repeatable; the clock is read only when none is
        // given.
        var (savedOffered, savedNote) = SavedFor(prestressing.Layout, saved, usage, now ?? DateTimeOffset.UtcNow);

        // The heading names the manufacturer only when there is a published ladder.
        var appliedPattern = PickedProfileSheet.ForCurrentSection(geometry, prestressing)?.AppliedPattern;
        // The profile! below holds because ladder is set only when a catalogue profile was found.
        return new StrandPatternBand
        {
            PublishedHeading = ladder is null ? null : profile!.Manufacturer,
            Published = ladder,
            Provenance = ladder?.ProvenanceWith(appliedPattern),

            SavedHeading = SectionPickerCopy.SavedStrandPatternsHeading,
            Saved = savedOffered,
            SavedNote = savedNote,
        };
    }

    /// <summary>
    /// The shop's saved patterns that fit the section's layout (see
    /// <see cref="ZalroNo.Section.Core.StrandPatterns.SavedStrandPatternApply.FitsTheArmOf"/>), ordered by usage,
    /// together with the note on what is missing. Patterns that do not fit are counted rather than listed.
    /// </summary>
    public static (ImmutableArray<SavedStrandPatternRow> Offered, string? Note) SavedFor(
        PrestressLayout layout,
        IReadOnlyList<SavedStrandPattern> saved,
        Func<Guid, StrandPatternUsageEntry?>? usage,
        DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(layout);
        ArgumentNullException.ThrowIfNull(saved);

        // Fit is judged against the section's strand layout alone, so this runs the same for a
        // captured drawing. The list is materialised once, so the count and the ordered rows come
        // from the same filter.
        var suited = saved.Where(p => SavedStrandPatternApply.FitsTheArmOf(layout, p.Layout)).ToList();
        // Without usage the fitting patterns keep the store's order. With usage, a pattern that
        // has no record scores as zero uses and no last use, and equal scores fall back to the
        // store index, so the ranking is repeatable.
        var offered = Ordered(suited, usage, now)
            .Select(SavedStrandPatternRow.For)
            .ToArray();

        // The note counts against every saved pattern, not only the offered ones. With 5 saved and
        // 3 fitting it reports the 2 that do not fit; with none saved it asks the shop to save
        // one; with 4 saved and none fitting it says none suit.
        return (offered.ToImmutableArray(), SavedNoteFor(saved.Count, suited.Count));
    }

    /// <summary>The note over the list when something is missing from it - and null otherwise.</summary>
    private static string? SavedNoteFor(int held, int offered) => (held, offered) switch
    {
        (0, _) => "No patterns saved. Arrange the strands in a section, then Save as… to keep them.",
        (_, 0) => "None of your saved patterns suit this section's strand layout.",
        _ when held > offered => SectionPickerCopy.MoreSavedStrandPatternsDoNotFitThisSection(held - offered),
        _ => null,
    };

    /// <summary>
    /// The saved patterns nearest first - by recency and frequency of use
    /// (<see cref="ZalroNo.Section.Materials.Services.FrecencyScorer"/>), with the specificity weight at zero.
    /// Ties keep the store's own order; without usage the store's order is kept as it is.
    /// </summary>
    private static IEnumerable<SavedStrandPattern> Ordered(
        IReadOnlyList<SavedStrandPattern> offered,
        Func<Guid, StrandPatternUsageEntry?>? usage,
        DateTimeOffset now) => usage is null
        ? offered
        : offered.Select((pattern, order) => (pattern, order, record: usage(pattern.Id)))
            .OrderByDescending(x => FrecencyScorer.CalculateScore(0, x.record?.UseCount ?? 0, x.record?.LastUsedTime, now))
            .ThenBy(x => x.order)
            .Select(x => x.pattern);

    /// <summary>
    /// The section's designation: the catalogue profile's designation, or, for a captured section with no
    /// catalogue profile, its section type.
    /// </summary>
    public static string SectionDesignation(GeometryState geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        // This also falls back to the section type when the origin is missing or the profile id is
        // not in the catalogue.
        return CatalogProfile(geometry)?.Designation ?? geometry.SectionType;
    }

    /// <summary>
    /// The section's catalogue profile - or null when it is a captured drawing or has no origin.
    /// </summary>
    public static HollowCoreProfile? CatalogProfile(GeometryState geometry) =>
        geometry is HollowCoreGeometryState hollow && hollow.Origin is not null
            ? hollow.Origin.Match(
                profile => HollowCoreProfileCatalog.TryFind(profile.ProfileId),
                drawing => null)
            : null;
}
