/*
 * When keyboard focus leaves a DataGrid for an element outside it, or for nothing, the grid
 * commits any pending cell edit and then its row edit, leaving edit mode. Focus moving between
 * elements inside the grid leaves editing untouched.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalroNo.UI.Behaviors;

public static class DataGridCommitOnFocusLossBehavior
{
    public static readonly DependencyProperty EnableCommitOnFocusLossProperty =
        DependencyProperty.RegisterAttached("EnableCommitOnFocusLoss", typeof(bool), typeof(DataGridCommitOnFocusLossBehavior),
            new PropertyMetadata(false, OnEnableChanged));

    public static bool GetEnableCommitOnFocusLoss(DependencyObject obj)
        => (bool)obj.GetValue(EnableCommitOnFocusLossProperty);

    public static void SetEnableCommitOnFocusLoss(DependencyObject obj, bool value)
        => obj.SetValue(EnableCommitOnFocusLossProperty, value);

    private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            dataGrid.LostKeyboardFocus += OnLostKeyboardFocus;
        }
        else
        {
            dataGrid.LostKeyboardFocus -= OnLostKeyboardFocus;
        }
    }

    private static void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (sender is not DataGrid dataGrid)
        {
            return;
        }

        // LostKeyboardFocus bubbles up from the editing controls inside the grid, so moves between
        // cells also reach this handler; those are filtered out by checking where focus went.
        if (e.NewFocus is DependencyObject newFocus && IsDescendantOf(newFocus, dataGrid))
        {
            return;
        }

        // The cell is committed before the row so the edited value is in the item when the row
        // edit ends.
        dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
        dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
    }

    private static bool IsDescendantOf(DependencyObject element, DependencyObject ancestor)
    {
        var current = element;
        while (current is not null)
        {
            if (current == ancestor)
            {
                return true;
            }

            // When a visual has no visual parent, the logical parent is tried, so an element that
            // is only logically inside the grid still counts as inside.
            current = (current is System.Windows.Media.Visual or System.Windows.Media.Media3D.Visual3D ? System.Windows.Media.VisualTreeHelper.GetParent(current) : null) ?? System.Windows.LogicalTreeHelper.GetParent(current);
        }

        return false;
    }
}
