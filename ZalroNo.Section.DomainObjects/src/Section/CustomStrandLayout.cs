using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Section;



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
