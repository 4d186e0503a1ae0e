using System.Collections.Immutable;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement
{
    /// <summary>
    /// A column of the results grid, with its header and tool tip. Figure columns are
    /// <see cref="FigureColumn"/>s, columns that carry text only are <see cref="TextColumn"/>s.
    /// </summary>
    public abstract record ResultsColumn(string Header, string ToolTip);

    /// <summary>
    /// A figure column: its formula states what the figures in its cells are.
    /// </summary>
    public sealed record FigureColumn(string Header, string Formula, string ToolTip) : ResultsColumn(Header, ToolTip)
    {
        /// <summary>
        /// What the header states the figure as.
        /// </summary>
        public string Formula { get; init; } = Formula;
    }

    /// <summary>
    /// A text column: its cells carry text only.
    /// </summary>
    public sealed record TextColumn(string Header, string ToolTip) : ResultsColumn(Header, ToolTip);

    /// <summary>
    /// One cell: its text (the rendered figure, or the axis's name) and its figure, <see langword="null"/>
    /// where a cell carries none or the figure was declined.
    /// </summary>
    public sealed record ResultsCell(string Text, double? Number = null)
    {
        /// <summary>
        /// Only Text is restated here. Number keeps its positional form and its null default.
        /// </summary>
        public string Text { get; init; } = Text;
    }

    /// <summary>
    /// One row of the grid: its index, its longitudinal position and its cells.
    /// </summary>
    public sealed record ResultsRow(int Index, double X_m, ImmutableArray<ResultsCell> Cells)
    {
        /// <summary>
        /// A row shows as its first cell's text. A default or empty cell array gives an empty
        /// string instead of an indexing failure.
        /// </summary>
        public override string ToString() => this.Cells.IsDefaultOrEmpty ? string.Empty : this.Cells[0].Text;
    }
}
