namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// A family label on the section rail: a label, not a heading, since it names the
/// section's own type rather than the manufacturer.
/// </summary>
public sealed record SectionRailFamilyLabel : SectionRailItem
{
    public required string Label { get; init; }

    /// <summary>
    /// The label text is read as it stands, with nothing added.
    /// </summary>
    public override string Reads => Label;
}
