using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// A <see cref="SectionRailItem"/> for one profile row, along with what makes it
/// selectable: the candidate to pick, whether it is highlighted, and why the producer
/// will not cast it (null when it casts cleanly).
/// </summary>
public sealed record SectionRailRow : SectionRailItem
{
    /// <summary>
    /// What is picked when this row is tapped.
    /// </summary>
    public required SectionChoice Choice { get; init; }

    /// <summary>
    /// Reads, Country, Subtitle, NoLongerOfferedNote and SelfWeight are all worked out from Choice
    /// on every read, so a row built with a new Choice stays consistent. A parametric choice gives
    /// null for all but Reads and Subtitle. A catalogue profile with no plant still gets a
    /// subtitle, with "Plant not stated" in its place.
    /// </summary>
    public override string Reads => Choice.Title;

    /// <summary>
    /// Whether this row is shown in the highlight colour.
    /// </summary>
    public required bool IsHighlighted { get; init; }

    /// <summary>
    /// Why the producer will not cast this choice, or null when it casts
    /// cleanly.
    /// </summary>
    public required string? ProducerCannotCastNote { get; init; }

    /// <summary>
    /// The profile's country of origin, on a catalogue row only: null for a
    /// parametric section.
    /// </summary>
    public ProfileCountry? Country => Choice.Match<ProfileCountry?>(
        parametric: _ => null,
        prefab: x => x.Profile.Country);

    /// <summary>
    /// The row's subtitle: a catalogue row's drawing number and plant, or a parametric
    /// section's description.
    /// </summary>
    public string? Subtitle => Choice.Match<string?>(
        parametric: p => p.Description,
        prefab: x => SectionPickerCopy.RowSubtitle(x.Profile.DrawingNumber, x.Profile.Plant ?? "Plant not stated"));

    /// <summary>
    /// The "no longer offered" note, on a catalogue row only.
    /// </summary>
    /// <remarks>
    /// Read off the profile's offering rather than stored. Null for a parametric section
    /// and for a profile still offered.
    /// </remarks>
    public string? NoLongerOfferedNote => Choice.Match<string?>(
        parametric: _ => null,
        prefab: x => x.Profile.Offering.IsOffered ? null : "NO LONGER OFFERED");

    /// <summary>
    /// The profile's self-weight as the rail's weight column formats it. Null for a
    /// parametric section, which has no catalogue weight.
    /// </summary>
    public string? SelfWeight => Choice.Match<string?>(
        parametric: _ => null,
        prefab: x => RailSelfWeightColumn.For(x.Profile.SelfWeight));
}
