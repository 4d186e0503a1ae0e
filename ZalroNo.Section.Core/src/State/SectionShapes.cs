using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The names a section shape goes by: the section type the geometry reports and the picker lists (the
/// section choice's id), and the shapes a section type can be set to by name.
/// </summary>
public static class SectionShapes
{
    private static readonly ImmutableArray<(SectionShape Shape, string Name)> Names =
    [
        (SectionShape.Rectangular, "Rectangular"),
        (SectionShape.TSection, "T-Section"),
        (SectionShape.InvertedT, "Inverted T"),
        (SectionShape.Circular, "Circular"),
        (SectionShape.IGirder, "I-Section"),
        (SectionShape.SlabStrip, "Slab Strip"),
        (SectionShape.HollowCore, "Hollow Core"),
        (SectionShape.CustomOutline, "Custom Outline"),
    ];

    /// <summary>The shapes set by their name alone: a hollow core takes a profile and a custom outline its corners.</summary>
    private static readonly ImmutableArray<SectionShape> Selectable =
    [
        SectionShape.Rectangular, SectionShape.TSection, SectionShape.InvertedT,
        SectionShape.Circular, SectionShape.IGirder, SectionShape.SlabStrip,
    ];

    /// <summary>The names of the shapes that can be set by name.</summary>
    public static IReadOnlyList<string> SelectableDisplayNames { get; } = [.. Selectable.Select(DisplayName)];

    /// <summary>The section type a shape is shown and listed as.</summary>
    public static string DisplayName(SectionShape shape) =>
        Names.FirstOrDefault(n => n.Shape == shape).Name ?? shape.ToString();

    /// <summary>The shape a section type names, read without regard to case; null for a name of no shape.</summary>
    public static SectionShape? TryParse(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        foreach (var (shape, shown) in Names)
        {
            if (string.Equals(shown, name.Trim(), StringComparison.OrdinalIgnoreCase)) return shape;
        }

        return Enum.TryParse(name.Trim(), ignoreCase: true, out SectionShape parsed) ? parsed : null;
    }

    /// <summary>The shape a section type names.</summary>
    /// <exception cref="ArgumentException">The name is of no shape.</exception>
    public static SectionShape Parse(string name) =>
        TryParse(name) ?? throw new ArgumentException($"'{name}' is not a section type.", nameof(name));

    /// <summary>Whether a section can be set to the shape by its name alone.</summary>
    public static bool IsSelectable(SectionShape shape) => Selectable.Contains(shape);
}
