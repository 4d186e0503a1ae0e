using ZalroNo.Section.Core.State;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// The chain from "this profile was corrected after the section was saved" to the sheet: the lines
/// the sheet shows, the action that rides on them, and the key a dismissal is remembered by.
/// </summary>
public sealed record ProfileCorrectionOffer
{
    public required string Heading { get; init; }

    public required string Message { get; init; }

    public required string? ActionLabel { get; init; }

    public required string DismissalKey { get; init; }

    /// <summary>The offer for the highlighted profile, or <see langword="null"/> when there is none to make.</summary>
    /// <remarks>
    /// The subject is the section as it stands rather than the highlight, so it follows the profile
    /// the results are based on and not the profile next hovered.
    /// </remarks>
    public static ProfileCorrectionOffer? ForCurrentSection(GeometryState section)
    {
        // Non-hollow-core sections never get a correction offer.
        if (section is not HollowCoreGeometryState hollowCore) return null;

        var cited = GeometryOriginStandings.CitedProfile(section);
        if (cited is null) return null;

        var citation = GeometryOriginStandings.CitationOf(section);
        // Without a citation there is no saved catalogue revision to compare against.
        if (citation is null) return null;

        return For(cited, hollowCore, citation.CatalogRevision);
    }

    /// <summary>The offer for a profile and the section's catalogue revision, or <see langword="null"/> when there is none to make.</summary>
    public static ProfileCorrectionOffer? For(HollowCoreProfile profile, HollowCoreGeometryState geometry, int savedRevision)
    {
        ArgumentNullException.ThrowIfNull(profile);
        ArgumentNullException.ThrowIfNull(geometry);

        var changes = ProfileGeometryHistory.Since(profile, savedRevision);
        // No geometry changes since the saved revision means nothing to offer.
        if (changes.IsEmpty) return null;

        // An abandoned profile has no corrected dimensions to offer.
        var offers = profile.Offering.Match(
            offered: () => true,
            withdrawnByProducer: () => true,
            withdrawnAsUnsound: () => false);
        if (!offers) return null;

        // If any change is a correction (a date cause), the message comes from the last
        // correction, not from a later producer revision. Last cannot throw, because some change
        // always matches ours.
        var ours = changes.Any(IsOurs);
        var latest = changes.Last(change => IsOurs(change) == ours);

        // The cut the saved section was made against, so the offer can tell whether the section
        // still has its saved shape and whether the profile still yields a slab for that cut.
        var cut = GeometryOriginStandings.CitationOf(geometry)?.Cut;

        // The section is compared with the boundary that the first listed change replaced. This is
        // the shape the section was saved with.
        var stillFits = GeometryOriginStandings.MatchesShape(geometry, changes[0].SupersededBoundary, cut);
        // With no cut recorded, the fit check is skipped and counts as fitting.
        var itFits = cut is null || FittingSlab.Of(profile, cut).SlabOrNull is not null;

        // The action appears only when the shape still matches and a slab fits; otherwise the
        // label is null. The key uses the last listed change's revision, so a newer change brings
        // back a dismissed offer.
        return new ProfileCorrectionOffer
        {
            Heading = ours
                ? (stillFits
                    ? "These dimensions were corrected after this section was saved. This section still uses the earlier ones."
                    : "These dimensions were corrected after this section was saved. This section has been edited, so it keeps the dimensions as saved.")
                : (stillFits
                    ? SectionPickerCopy.ProfileRevisedOffer(profile.Manufacturer)
                    : SectionPickerCopy.ProfileRevisedRefusal(profile.Manufacturer)),
            Message = latest.Note,
            ActionLabel = stillFits && itFits
                ? (ours ? "Use the corrected dimensions" : "Use the revised dimensions")
                : null,
            DismissalKey = $"{profile.Id}@{changes[changes.Length - 1].Revision}",
        };
    }

    /// <summary>
    /// A date cause counts as our own correction, and a file cause as the producer's revision.
    /// </summary>
    private static bool IsOurs(ProfileGeometryChange change) => change.Cause.Match(
        ourCorrection: () => true,
        producerRevision: () => false);
}
