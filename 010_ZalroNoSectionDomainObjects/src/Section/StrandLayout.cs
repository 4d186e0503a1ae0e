using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Section;



/// <summary>
/// Represents the spatial arrangement of strands within a cross-section.
/// Provides type-safe strategies for different bundle patterns (e.g., rows, grids, or symmetric pairs).
/// </summary>
public abstract record StrandLayout
{
    /// <summary>
    /// Gets the total number of strands defined by this layout.
    /// </summary>
    public abstract int StrandCount { get; }
}

/// <summary>
/// Defines a custom arrangement where each strand is placed at an explicit spatial coordinate.
/// </summary>
public record CustomStrandLayout(IReadOnlyList<(Length X, Length Y)> Positions) : StrandLayout
{
    /// <inheritdoc/>
    public override int StrandCount => Positions.Count;

    /// <summary>
    /// Factory helper for straight lines of points.
    /// </summary>
    public CustomStrandLayout(params Geometry.Point[] points) : this(points.Select(pt => (pt.X, pt.Y)).ToList()) { }
}
