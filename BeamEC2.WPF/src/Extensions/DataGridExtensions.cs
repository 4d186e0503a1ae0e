/*
 * Attached properties for DataGrid and DataGridRow. They commit a row as soon as a cell edit ends,
 * and commit a pending row edit when the grid unloads, cancelling it and reporting to telemetry if
 * the commit is refused. They also paint editable text cells white while the mouse is over their
 * row. The GetCell extension finds a row's cell by column index, scrolling it into view when the
 * cell is not yet generated, and the hover handlers use it. The telemetry service comes from the
 * Splat locator, with a null implementation used when none is registered.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ZalroNo.Telemetry;
using Splat;

#nullable enable
namespace BeamEC2.WPF.Extensions;

/// <summary>
/// Commit the modifications to the data grid when losing the focus.
/// </summary>
public static class DataGridExtensions
{
    public static readonly DependencyProperty CommitOnCellEditEndingProperty =
        DependencyProperty.RegisterAttached(
            "CommitOnCellEditEnding",
            typeof(bool),
            typeof(DataGridExtensions),
            new UIPropertyMetadata(false, OnCommitOnCellEditEndingChanged)
        );

    public static bool GetCommitOnCellEditEnding(DependencyObject obj)
    {
        return (bool)(obj.GetValue(CommitOnCellEditEndingProperty));
    }

    public static void SetCommitOnCellEditEnding(
        DependencyObject obj,
        bool value
    )
    {
        obj.SetValue(CommitOnCellEditEndingProperty, value);
    }

    private static void OnCommitOnCellEditEndingChanged(
        DependencyObject sender,
        DependencyPropertyChangedEventArgs e
    )
    {
        // Non-DataGrid targets are ignored.
        var dg = sender as DataGrid;
        if (dg is null)
        {
            return;
        }

        // The flag is captured by the closure below, so each subscription has its own flag.
        var isForcedCommitEdit = false;
        // When a cell edit ends without being cancelled, the whole row is committed, so values reach the bound item
        // without waiting for the row to lose focus. The row commit raises CellEditEnding again,
        // and the flag makes that nested call return instead of recursing.
        dg.CellEditEnding += delegate(object? s, DataGridCellEditEndingEventArgs args)
        {
            if (isForcedCommitEdit || args.EditAction == DataGridEditAction.Cancel)
                return;

            // The flag must be set before CommitEdit, because the nested CellEditEnding fires
            // synchronously inside that call. Resetting it afterward lets the next cell edit
            // commit again.
            isForcedCommitEdit = true;
            dg.CommitEdit(DataGridEditingUnit.Row, true);
            isForcedCommitEdit = false;
        };
    }

    public static readonly DependencyProperty CommitOnUnloadedProperty =
        DependencyProperty.RegisterAttached(
            "CommitOnUnloaded",
            typeof(bool),
            typeof(DataGridExtensions),
            new UIPropertyMetadata(false, OnCommitOnUnloadedChanged)
        );

    public static bool GetCommitOnUnloaded(DependencyObject obj)
    {
        return (bool)(obj.GetValue(CommitOnUnloadedProperty));
    }

    public static void SetCommitOnUnloaded(DependencyObject obj, bool value)
    {
        obj.SetValue(CommitOnUnloadedProperty, value);
    }

    private static void OnCommitOnUnloadedChanged(
        DependencyObject sender,
        DependencyPropertyChangedEventArgs e
    )
    {
        // The Unloaded handler is attached when the property changes on a DataGrid.
        if (sender is DataGrid dataGrid)
        {
            dataGrid.Unloaded += DataGrid_Unloaded;
        }
    }

    private static void DataGrid_Unloaded(object sender, RoutedEventArgs e)
    {
        var dg = (DataGrid)sender;
        // A successful row commit ends the handler. When the commit is refused, for example by
        // failed row validation, the pending edit is cancelled so the grid does not unload
        // mid-edit.
        if (dg.CommitEdit(DataGridEditingUnit.Row, true))
        {
            return;
        }

        dg.CancelEdit(DataGridEditingUnit.Row);

        // Falls back to NullTelemetryService when no ITelemetryService is registered.
        var telemetry =
            Locator.Current.GetService<ITelemetryService>()
            ?? new NullTelemetryService();
        // The event records the DataContext's type name (empty when there is none) and the grid's
        // Name.
        telemetry.TrackEvent(
            "DataGrid.RefusedEditCancelled",
            new Dictionary<string, string>()
            {
                { "viewModel", dg.DataContext?.GetType().Name ?? "" },
                { "grid", dg.Name },
            }
        );
    }

    public static readonly DependencyProperty HoverEditingProperty =
        DependencyProperty.RegisterAttached(
            "HoverEditing",
            typeof(bool),
            typeof(DataGridExtensions),
            new UIPropertyMetadata(false, OnHoverEditingChanged)
        );

    public static bool GetHoverEditing(DependencyObject obj)
    {
        return (bool)obj.GetValue(HoverEditingProperty);
    }

    public static void SetHoverEditing(DependencyObject obj, bool value)
    {
        obj.SetValue(HoverEditingProperty, value);
    }

    private static void OnHoverEditingChanged(
        DependencyObject sender,
        DependencyPropertyChangedEventArgs e
    )
    {
        // HoverEditing applies only to DataGridRow, where GetHoverEditing already returns the new
        // value.
        if (sender is DataGridRow dr)
        {
            if (GetHoverEditing(dr))
            {
                dr.MouseEnter += DataGridCell_MouseEnter;
                dr.MouseLeave += DataGridCell_MouseLeave;
            }
            else
            {
                dr.MouseEnter -= DataGridCell_MouseEnter;
                dr.MouseLeave -= DataGridCell_MouseLeave;
            }
        }
    }

    private static void DataGridCell_MouseEnter(
        object sender,
        RoutedEventArgs e
    )
    {
        SetBackgroundProperty(e, Brushes.White);
    }

    private static void DataGridCell_MouseLeave(
        object sender,
        RoutedEventArgs e
    )
    {
        SetBackgroundProperty(e, Brushes.Transparent);
    }

    private static void SetBackgroundProperty(
        RoutedEventArgs e,
        Brush backgroundBrush
    )
    {
        // Nothing happens unless the event's original source is the row itself.
        if (e.OriginalSource is DataGridRow dataGridRow)
        {
            var element = VisualTreeHelpers.GetParent<DataGrid>(dataGridRow);
            // A missing grid is treated as read-only through ?? true, so the loop below never sees
            // a null grid.
            if (element?.IsReadOnly ?? true)
            {
                return;
            }

            // GetCell may call ScrollIntoView for a column whose cell has not been generated.
            for (var i = 0; i < element.Columns.Count; i++)
            {
                var cell = element.GetCell(dataGridRow, i);
                // Only editable, enabled cells whose Content is a TextBlock are painted. A cell
                // showing another kind of element, such as an editing control, is skipped.
                if (
                    cell is not null
                    && !cell.IsReadOnly
                    && cell.IsEnabled
                    && cell.Content is TextBlock text
                )
                {
                    // SetCurrentValue changes the value without replacing a binding or style
                    // setter on Background with a local value.
                    text.SetCurrentValue(
                        TextBlock.BackgroundProperty,
                        backgroundBrush
                    );
                }
            }
        }
    }

    public static DataGridCell? GetCell(
        this DataGrid grid,
        DataGridRow? row,
        int columnIndex = 0
    )
    {
        if (row is null)
        {
            return null;
        }

        // Without a cells presenter the row has no cells to return.
        var presenter = VisualTreeHelpers.FindVisualChild<DataGridCellsPresenter>(row);
        if (presenter is null)
        {
            return null;
        }

        // try to get the cell (unmaterialized if virtualized)
        var cell = (DataGridCell)(
            presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex)
        );
        // The first lookup succeeds when the cell is already generated, avoiding any scrolling.
        if (cell is not null)
        {
            return cell;
        }

        // now try to bring into view and retrieve the cell (materialized)
        grid.ScrollIntoView(row, grid.Columns[columnIndex]);
        // No layout pass is forced after scrolling, so this second lookup can still return null.
        // The hover code above checks for that.
        cell = (DataGridCell)(
            presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex)
        );
        return cell;
    }
}
