namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// One display item for the section rail: a manufacturer heading, a family label or a
/// profile row.
///
/// Every member is a required init: constructed rather than edited.
/// </summary>
public abstract record SectionRailItem
{
    /// <summary>
    /// What this row reads.
    /// </summary>
    public abstract string Reads { get; }
}
