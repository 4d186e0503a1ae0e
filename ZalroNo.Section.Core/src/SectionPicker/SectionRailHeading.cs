namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// The manufacturer heading of one manufacturer's group on the section rail.
/// <see cref="IsExpanded"/> tells whether that group is open; each heading answers
/// only for its own group.
/// </summary>
public sealed record SectionRailHeading : SectionRailItem
{
    public required string Key { get; init; }

    public required string Heading { get; init; }

    /// <summary>
    /// The rail reads the heading text alone; Key and Manufacturer never show.
    /// </summary>
    public override string Reads => Heading;

    /// <summary>
    /// Init-only, so toggling a group means building a new heading rather than editing this one.
    /// </summary>
    public required bool IsExpanded { get; init; }

    /// <summary>
    /// The manufacturer this group answers for: the key the rail's toggle flips for this group
    /// alone, leaving every other manufacturer's group as it stands.
    /// </summary>
    public required string Manufacturer { get; init; }
}
