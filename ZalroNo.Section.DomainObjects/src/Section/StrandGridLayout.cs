using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Section;

/// <summary>
/// Defines a rectangular grid layout of strands.
/// </summary>
/// <param name="Rows">The number of horizontal rows in the grid.</param>
/// <param name="Columns">The number of vertical columns in the grid.</param>
/// <param name="RowSpacing">The vertical spacing between centers of consecutive rows.</param>
/// <param name="ColumnSpacing">The horizontal spacing between centers of consecutive columns.</param>
/// <param name="CenterX">The horizontal center of the grid.</param>
/// <param name="BottomY">The vertical position of the bottom row.</param>
public record StrandGridLayout(int Rows, int Columns, Length RowSpacing, Length ColumnSpacing, Length CenterX, Length BottomY) : StrandLayout
{
    /// <inheritdoc/>
    public override int StrandCount => Rows * Columns;
}
