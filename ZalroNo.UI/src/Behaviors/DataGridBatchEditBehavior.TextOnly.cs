/*
 * When a committed text edit ends while several cells are selected, the typed text is copied into
 * the same column of every other selected row that is not flagged read-only. OnCellEditEnding
 * collects the target items while the event is being raised, then queues the writes on the
 * dispatcher. Each write binds a shared ValueProxy to one target item through the column's binding
 * path in two-way mode, sets the proxy value so the binding pushes it into that item, and removes
 * the binding before moving to the next item.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ZalroNo.UI.Behaviors;

public static class DataGridBatchEditBehavior
{
    public static readonly DependencyProperty EnableBatchEditProperty =
        DependencyProperty.RegisterAttached("EnableBatchEdit", typeof(bool), typeof(DataGridBatchEditBehavior),
            new PropertyMetadata(false, OnEnableBatchEditChanged));

    public static bool GetEnableBatchEdit(DependencyObject obj)
        => (bool)obj.GetValue(EnableBatchEditProperty);

    public static void SetEnableBatchEdit(DependencyObject obj, bool value)
        => obj.SetValue(EnableBatchEditProperty, value);

    /// <summary>
    /// Only DataGrid hosts are wired; true subscribes to CellEditEnding, false unsubscribes, and
    /// other element types are ignored.
    /// </summary>
    private static void OnEnableBatchEditChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            dataGrid.CellEditEnding += OnCellEditEnding;
        }
        else
        {
            dataGrid.CellEditEnding -= OnCellEditEnding;
        }
    }

    private static void OnCellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
    {
        if (sender is not DataGrid dataGrid)
        {
            return;
        }

        if (e.EditAction == DataGridEditAction.Cancel)
        {
            return;
        }

        // A single selected cell is an ordinary edit, so nothing is copied.
        if (dataGrid.SelectedCells.Count <= 1)
        {
            return;
        }

        // Only bound columns whose Binding is a plain Binding give a path that can be reapplied to
        // other rows; template columns and other binding kinds are left alone.
        if (e.Column is not DataGridBoundColumn boundColumn)
        {
            return;
        }

        if (boundColumn.Binding is not Binding binding)
        {
            return;
        }

        // FindTextBox looks at the editing element and its direct visual children only, so an
        // editor whose TextBox sits deeper gives no text and nothing is copied.
        var editedTextBox = FindTextBox(e.EditingElement);
        if (editedTextBox == null)
        {
            return;
        }

        var newValue = editedTextBox.Text;

        var editedItem = e.Row.Item;
        var editedColumn = e.Column;
        var bindingPath = binding.Path;

        var targetItems = new List<object>();

        // Selected cells in other columns are skipped. Example: cells of one column are selected
        // in rows 1, 3 and 5, and row 3 is edited to abc, so abc is written to rows 1 and 5.
        foreach (var cell in dataGrid.SelectedCells)
        {
            if (cell.Column != editedColumn)
            {
                continue;
            }

            if (cell.Item == editedItem)
            {
                continue;
            }

            // Skip read-only rows
            if (cell.Item is ZalroNo.UI.Controls.IConditionallyReadOnlyRow { IsRowReadOnly: true })
            {
                continue;
            }

            targetItems.Add(cell.Item);
        }

        if (targetItems.Count == 0)
        {
            return;
        }

        // The writes are queued at Input priority instead of being made inside the event, so they
        // run after the current edit-ending handling has finished.
        dataGrid.Dispatcher.BeginInvoke(new System.Action(() =>
        {
            var proxy = new ValueProxy();

            foreach (var item in targetItems)
            {
                var batchBinding = new Binding
                {
                    Path = bindingPath,
                    Source = item,
                    Mode = BindingMode.TwoWay,
                };

                // The binding is set per item and then cleared, so one proxy serves every target;
                // any conversion of the text to the target property's type is left to the binding.
                BindingOperations.SetBinding(proxy, ValueProxy.ValueProperty, batchBinding);

                proxy.SetValue(ValueProxy.ValueProperty, newValue);

                BindingOperations.ClearBinding(proxy, ValueProxy.ValueProperty);
            }
        }), System.Windows.Threading.DispatcherPriority.Input);
    }

    private sealed class ValueProxy : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(ValueProxy));
    }

    private static TextBox? FindTextBox(FrameworkElement? element)
    {
        if (element is TextBox textBox)
        {
            return textBox;
        }

        if (element is null)
        {
            return null;
        }

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
        {
            if (VisualTreeHelper.GetChild(element, i) is TextBox child)
            {
                return child;
            }
        }

        return null;
    }
}
