namespace ZalroNo.Section.WPF.Controls.Reinforcement;

public partial class BarTable
{
    /// <summary>
    /// Brings the view model's current selection into view in whichever grid is showing: the selected bar in the
    /// bars grid, the selected row in a rows grid. Nothing is shown when that grid has no selection.
    /// </summary>
    private void ShowSelectionInVisibleGrid()
    {
        if (ViewModel is null || GetVisibleDataGrid() is not { } grid) return;
        object? item = grid == BarsDataGrid ? ViewModel.Selection.SelectedBar : ViewModel.Selection.SelectedRow;
        if (item is not null) grid.ScrollIntoView(item);
    }
}
