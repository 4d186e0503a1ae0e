using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// One selectable tag on the banner rail, narrowing the section rail to the profiles
/// it recognises.
/// </summary>
public sealed record SectionPickerTag
{
    /// <summary>
    /// The spelling this tag recognises a profile by.
    /// </summary>
    public required string Key { get; init; }

    /// <summary>
    /// What the tag reads on the rail.
    /// </summary>
    public required string Label { get; init; }

    /// <summary>
    /// The country this tag narrows the rail to, or null where it narrows on no
    /// single country.
    /// </summary>
    public required ProfileCountry? Country { get; init; }

    /// <summary>
    /// Whether this tag is currently on.
    /// </summary>
    public required bool IsSelected { get; init; }
}

/// <summary>
/// One selectable family chip on the family strip: either a single
/// <see cref="SectionFamily"/>, or the chip standing in for every family at once.
/// </summary>
public sealed record SectionFamilyChip
{
    /// <summary>
    /// One concrete family, or null for the strip's chip that stands for all families.
    /// </summary>
    public required SectionFamily? Family { get; init; }

    /// <summary>
    /// What the chip reads.
    /// </summary>
    public required string Label { get; init; }

    /// <summary>
    /// Whether this chip is the strip's current selection.
    /// </summary>
    public required bool IsSelected { get; init; }
}
