using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// One manufacturer group on the rail: a heading naming where a group of profiles comes
/// from, and those profiles gathered beneath it in sub-groups.
/// </summary>
public sealed record SectionPickerGroup
{
    /// <summary>
    /// The heading naming this group.
    /// </summary>
    public required string Heading { get; init; }

    /// <summary>
    /// The one country this group's own profiles were authored for, when they all
    /// agree: null otherwise, and null for a group that carries no country at all.
    /// </summary>
    public required ProfileCountry? Country { get; init; }

    /// <summary>
    /// The manufacturer name of this group, when it carries one.
    /// </summary>
    public required string? Manufacturer { get; init; }

    /// <summary>
    /// This group's sub-groups in order.
    /// </summary>
    public required ImmutableArray<SectionPickerSubGroup> SubGroups { get; init; }
}

/// <summary>
/// A labelled run of one manufacturer's own profiles: the unit a manufacturer group
/// is split into.
/// </summary>
public sealed record SectionPickerSubGroup
{
    /// <summary>
    /// The header this sub-group carries.
    /// </summary>
    public required string Label { get; init; }

    /// <summary>
    /// This sub-group's own profiles in order.
    /// </summary>
    public required ImmutableArray<SectionChoice> Choices { get; init; }
}
