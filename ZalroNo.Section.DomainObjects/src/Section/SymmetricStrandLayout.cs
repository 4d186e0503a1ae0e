using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Section;


/// <summary>
/// Defines a symmetric layout where strands are placed in pairs around a center line.
/// </summary>
/// <param name="TotalCount">The total number of strands (must be even).</param>
/// <param name="Spacing">The spacing between pairs (center-to-center distance between strands in a pair width).</param>
/// <param name="CenterX">The horizontal center line.</param>
/// <param name="YPosition">The vertical position of the strand row.</param>
public record SymmetricStrandLayout(int TotalCount, Length Spacing, Length CenterX, Length YPosition) : StrandLayout
{
    /// <inheritdoc/>
    public override int StrandCount => TotalCount;
}
