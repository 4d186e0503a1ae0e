using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ZalroNo.UI.Behaviors;

/// <summary>
/// Commits the grid's pending edit when keyboard focus leaves it, and when the grid unloads.
/// </summary>
public static class DataGridCommitOnFocusLossBehavior
{
    public static readonly DependencyProperty EnableCommitOnFocusLossProperty =
        DependencyProperty.RegisterAttached(
            "EnableCommitOnFocusLoss",
            typeof(bool),
            typeof(DataGridCommitOnFocusLossBehavior),
            new PropertyMetadata(false, OnEnableChanged));

    public static bool GetEnableCommitOnFocusLoss(DependencyObject obj) => (bool)obj.GetValue(EnableCommitOnFocusLossProperty);
    public static void SetEnableCommitOnFocusLoss(DependencyObject obj, bool value) => obj.SetValue(EnableCommitOnFocusLossProperty, value);

    private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
            return;

        if ((bool)e.NewValue)
        {
            // LostKeyboardFocus is routed, so it also arrives when focus moves between cells
            // inside the grid.
            dataGrid.LostKeyboardFocus += OnLostKeyboardFocus;
            dataGrid.Unloaded += OnUnloaded;
        }
        else
        {
            dataGrid.LostKeyboardFocus -= OnLostKeyboardFocus;
            dataGrid.Unloaded -= OnUnloaded;
        }
    }

    private static void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (sender is not DataGrid dataGrid)
            return;

        // A move between cells within this DataGrid is not a departure from the row.
        if (e.NewFocus is DependencyObject element && IsDescendantOf(element, dataGrid))
            return;

        // A null NewFocus, meaning focus left the application, also commits.
        TryCommit(dataGrid);
    }

    // On unload, commits the grid's edit and settles any add or edit still pending in its items view.
    private static void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not DataGrid dataGrid)
            return;

        // The grid commits its own edit first; Settle then handles whatever is still pending in
        // the view.
        TryCommit(dataGrid);
        // Items is the grid's ItemCollection, used here as its IEditableCollectionView.
        Settle(dataGrid.Items);
    }

    /// <summary>
    /// Ends a pending add or edit on the view; a commit that throws falls back to cancel when the
    /// view supports it.
    /// </summary>
    private static void Settle(IEditableCollectionView view)
    {
        if (view.IsAddingNew)
            End(view.CommitNew, view.CancelNew, view.CanCancelEdit);

        if (view.IsEditingItem)
            End(view.CommitEdit, view.CancelEdit, view.CanCancelEdit);
    }

    private static void End(Action commit, Action cancel, bool canCancel)
    {
        try
        {
            commit();
        }
        catch (InvalidOperationException)
        {
            // Re-throws only when cancellation is unsupported.
            if (!canCancel)
                throw;
            cancel();
        }
    }

    /// <summary>
    /// Commits the current cell and row edit; an <see cref="InvalidOperationException"/> thrown
    /// during the commit counts as a refused commit.
    /// </summary>
    private static bool TryCommit(DataGrid dataGrid)
    {
        try
        {
            return dataGrid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true)
                && dataGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    private static bool IsDescendantOf(DependencyObject element, DependencyObject ancestor)
    {
        for (var node = element; node is not null; node = GetParent(node))
        {
            if (ReferenceEquals(node, ancestor))
                return true;
        }

        return false;
    }

    private static DependencyObject? GetParent(DependencyObject element)
    {
        // Same lookup as Parent in the click-outside behavior: visual parent first, then logical.
        if (element is Visual or Visual3D)
        {
            var parent = VisualTreeHelper.GetParent(element);
            if (parent is not null)
                return parent;
        }

        return LogicalTreeHelper.GetParent(element);
    }
}
