/*
 * Finds the visual element in a WPF DataGrid for a given row item and column. It returns the cell
 * when one can be found, falls back to the row otherwise, and returns null when the row has no
 * generated container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Helpers;

public static class DataGridCellLocator
{
    public static FrameworkElement? ResolveCell(DataGrid grid, object rowItem, DataGridColumn? column)
    {
        if (grid.ItemContainerGenerator.ContainerFromItem(rowItem) is not DataGridRow row) return null;
        // When the column is null or no cell container is found, the row itself is returned.
        return (column != null ? GetCell(grid, row, column) : null) ?? (FrameworkElement)row;
    }

    private static DataGridCell? GetCell(DataGrid grid, DataGridRow row, DataGridColumn column)
    {
        // Returns null when the row's visual tree holds no cells presenter, which sends the caller
        // to the row fallback.
        var presenter = FindVisualChild<DataGridCellsPresenter>(row);
        // Cell containers follow the order of Columns, not DisplayIndex, so the lookup still works
        // after the user reorders columns.
        return presenter?.ItemContainerGenerator.ContainerFromIndex(grid.Columns.IndexOf(column)) as DataGridCell;
    }

    /// <summary>
    /// Walks the tree depth-first and returns the first T found, checking each child before going
    /// down into it.
    /// </summary>
    private static T? FindVisualChild<T>(System.Windows.DependencyObject parent) where T : System.Windows.DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T result) return result;
            if (FindVisualChild<T>(child) is { } nested) return nested;
        }
        return null;
    }
}
