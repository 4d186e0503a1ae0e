using ZalroNo.Section.Core.State;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// What the picked-profile sheet says when the profile its results are based on has been pulled
/// from the catalogue — for the producer's own reason, or because the catalogue had to abandon it —
/// and says which of the two.
/// </summary>
public static class PickedProfileWithdrawalNote
{
    /// <summary>
    /// The note for the profile the table is showing, or <see langword="null"/> when there is none
    /// to say. Only the profile the section cites can get a note.
    /// </summary>
    public static string? For(SectionChoice highlighted, GeometryState section)
    {
        if (highlighted is null || section is null) return null;
        // Only the profile the section cites gets a note. A highlighted profile that the section
        // does not cite returns null even if it has been withdrawn.
        if (GeometryOriginStandings.CitedProfileId(section) != highlighted.Id) return null;

        return ForCurrentSection(section);
    }

    /// <summary>
    /// The note for the section as it stands, independent of the rail's highlight.
    /// </summary>
    public static string? ForCurrentSection(GeometryState section)
    {
        ArgumentNullException.ThrowIfNull(section);

        // Only hollow-core sections carry a catalogue standing, so any other geometry gets no
        // note. A null section throws here, where For returns null.
        if (section is not HollowCoreGeometryState hollowCore) return null;

        var cited = GeometryOriginStandings.CitedProfile(section);
        return cited is null ? null : Note(cited, GeometryOriginStandings.For(hollowCore));
    }

    /// <summary>
    /// The note for a profile whose catalogue standing is known from the caller: nothing while the
    /// profile is on offer, the producer's withdrawal worded by whether the section follows the
    /// dimensions as published, or the abandonment.
    /// </summary>
    public static string? Note(HollowCoreProfile profile, CatalogOriginStanding? standing)
    {
        ArgumentNullException.ThrowIfNull(profile);

        // For a superseded profile, only an AsPublished standing gets the as-published wording. A
        // null or any other standing falls back to the plain withdrawal sentence.
        return profile.Offering.Match<string?>(
            offered: () => null,
            withdrawnByProducer: () => standing is CatalogOriginStanding.AsPublished
                ? SectionPickerCopy.WithdrawnByProducerAsPublished(profile.Manufacturer)
                : SectionPickerCopy.WithdrawnByProducer(profile.Manufacturer),
            withdrawnAsUnsound: () => "This profile's published dimensions were found to be wrong, and no corrected version exists. Every result here is based on the dimensions as saved.");
    }
}
