/*
 * Extends an edit of one DataGrid cell to the other selected cells in the same column when
 * EnableBatchEdit is set on the grid. When a cell enters edit mode, the other selected items in
 * that column are stored on the grid, and a popup shows how many rows will change. When the edit
 * ends, the popup closes and the stored list is cleared. On commit, the editor's text is written
 * into each stored row item through a short-lived TwoWay binding on the same property path. An
 * optional BeginEditScope callback wraps these writes and is disposed after them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using ZalroNo.UI.Controls;

namespace ZalroNo.UI.Behaviors;

public static class DataGridBatchEditBehavior
{
    /// <summary>
    /// The changed-callback runs only when the effective value changes, so setting true twice does
    /// not subscribe the handlers twice.
    /// </summary>
    public static readonly DependencyProperty EnableBatchEditProperty =
        DependencyProperty.RegisterAttached(
            "EnableBatchEdit",
            typeof(bool),
            typeof(DataGridBatchEditBehavior),
            new PropertyMetadata(false, OnEnableBatchEditChanged));

    /// <summary>
    /// Invoked only when at least one follower row exists; a null value means no scope is opened.
    /// The returned object is disposed after the deferred writes, even if one of them throws.
    /// </summary>
    public static readonly DependencyProperty BeginEditScopeProperty =
        DependencyProperty.RegisterAttached("BeginEditScope",
            typeof(Func<string, IDisposable>),
            typeof(DataGridBatchEditBehavior));

    /// <summary>
    /// Passed as the single argument to the BeginEditScope callback; defaults to "BatchEdit".
    /// </summary>
    public static readonly DependencyProperty BatchEditDescriptorProperty =
        DependencyProperty.RegisterAttached("BatchEditDescriptor",
            typeof(string),
            typeof(DataGridBatchEditBehavior),
            new PropertyMetadata("BatchEdit"));

    /// <summary>
    /// Set as the automation id of the popup's TextBlock so automation clients can locate the
    /// row-count text.
    /// </summary>
    public const string PillAutomationId = "DataGridBatchEditPill";

    // Non-public: a cell entering edit opens a floating popup showing how many rows the commit will
    // fan out to. The popup and the row list captured before the commit are bookkeeping between
    // the handlers.
    private static readonly DependencyProperty ActivePillProperty =
        DependencyProperty.RegisterAttached("ActivePill", typeof(Popup), typeof(DataGridBatchEditBehavior));

    /// <summary>
    /// Set only when at least one follower is found; cleared on every edit end, whether the edit is
    /// committed or cancelled.
    /// </summary>
    private static readonly DependencyProperty CapturedFollowersProperty =
        DependencyProperty.RegisterAttached("CapturedFollowers", typeof(List<object>), typeof(DataGridBatchEditBehavior));

    public static bool GetEnableBatchEdit(DependencyObject obj) => (bool)obj.GetValue(EnableBatchEditProperty);

    public static void SetEnableBatchEdit(DependencyObject obj, bool value) =>
        obj.SetValue(EnableBatchEditProperty, value);

    public static Func<string, IDisposable> GetBeginEditScope(DependencyObject obj) =>
        (Func<string, IDisposable>)obj.GetValue(BeginEditScopeProperty);

    public static void SetBeginEditScope(DependencyObject obj, Func<string, IDisposable> value) =>
        obj.SetValue(BeginEditScopeProperty, value);

    public static string GetBatchEditDescriptor(DependencyObject obj) =>
        (string)obj.GetValue(BatchEditDescriptorProperty);

    public static void SetBatchEditDescriptor(DependencyObject obj, string value) =>
        obj.SetValue(BatchEditDescriptorProperty, value);

    private static void OnEnableBatchEditChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
            return;

        if ((bool)e.NewValue)
        {
            dataGrid.PreparingCellForEdit += OnPreparingCellForEdit;
            dataGrid.CellEditEnding += OnCellEditEnding;
        }
        else
        {
            dataGrid.PreparingCellForEdit -= OnPreparingCellForEdit;
            dataGrid.CellEditEnding -= OnCellEditEnding;
            // Disabling mid-edit drops every follower capture; the pill must not outlive that.
            CloseActivePill(dataGrid);
            dataGrid.ClearValue(CapturedFollowersProperty);
        }
    }

    // Fires when a cell actually enters edit mode.
    private static void OnPreparingCellForEdit(object? sender, DataGridPreparingCellForEditEventArgs e)
    {
        if (sender is not DataGrid dataGrid)
            return;

        // Example: column A is selected on rows 1, 2 and 3, and row 2 is edited; the followers are
        // rows 1 and 3, and the popup reads "Editing 3 rows".
        var followers = CollectFollowers(dataGrid, e.Column, e.Row.Item);
        if (followers.Count == 0)
            return;

        // Capture before the user types.
        dataGrid.SetValue(CapturedFollowersProperty, followers);
        ShowPill(dataGrid, e.EditingElement, followers.Count);
    }

    private static void OnCellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
    {
        if (sender is not DataGrid dataGrid)
            return;

        CloseActivePill(dataGrid);

        var capturedFollowers = dataGrid.GetValue(CapturedFollowersProperty) as List<object>;
        // Cleared before EditAction is checked, so a cancelled edit also discards the capture.
        dataGrid.ClearValue(CapturedFollowersProperty);

        System.Diagnostics.Trace.WriteLine(
            $"[BatchEdit] CellEditEnding: action={e.EditAction}, column={e.Column?.GetType().Name}, " +
            $"editingElement={e.EditingElement?.GetType().Name}, selectedCells={dataGrid.SelectedCells.Count}, " +
            $"capturedFollowers={capturedFollowers?.Count ?? 0}");

        // A cancelled edit stops here, and no follower is written.
        if (e.EditAction != DataGridEditAction.Commit)
            return;

        // Resolve the binding and the edited value from the editing element itself.
        var editor = ResolveEditor(e.EditingElement);
        if (editor is null)
        {
            System.Diagnostics.Trace.WriteLine(
                "[BatchEdit] No editor found in EditingElement — aborting batch.");
            return;
        }

        var bindingPath = ResolveBindingPath(e.Column, editor);
        if (bindingPath is null)
        {
            System.Diagnostics.Trace.WriteLine(
                "[BatchEdit] No binding path resolved from column or editor — aborting batch.");
            return;
        }

        // Followers receive the editor's text as a string, not a typed value.
        var newValue = editor.Text;
        var editedItem = e.Row.Item;
        var column = e.Column;
        // Prefer the capture from PreparingCellForEdit; if the grid skipped that event, collect from
        // SelectedCells now.
        var targetItems = capturedFollowers ?? CollectFollowers(dataGrid, column, editedItem);

        System.Diagnostics.Trace.WriteLine(
            $"[BatchEdit] path={bindingPath.Path}, newValue=\"{newValue}\", followers={targetItems.Count}");

        // The scope is opened before the edited row's own source update, so that update falls
        // inside it too. With no followers, no scope is opened.
        var scope = targetItems.Count == 0 ? null : GetBeginEditScope(dataGrid)?.Invoke(GetBatchEditDescriptor(dataGrid));
        // Writes the edited row's value now, and a binding without an expression is skipped.
        editor.SourceBinding?.UpdateSource();

        // An edit with no followers ends after the edited row's own update.
        if (targetItems.Count == 0)
            return;

        // Deferred so the edited cell settles first. The scope stays open across the defer; the
        // finally disposes it.
        dataGrid.Dispatcher.BeginInvoke(new Action(() =>
        {
            try
            {
                // One proxy is reused for every item: each pass binds it, writes, then unbinds, so
                // no binding outlives its item.
                var proxy = new ValueProxy();
                foreach (var item in targetItems)
                {
                    // The PropertyChanged trigger makes the following SetValue write through to
                    // the source immediately, not on a later update.
                    var binding = new Binding
                    {
                        Path = bindingPath,
                        Source = item,
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    BindingOperations.SetBinding(proxy, ValueProxy.ValueProperty, binding);
                    // Setting the target value pushes it through the TwoWay binding: target -> source.
                    proxy.SetValue(ValueProxy.ValueProperty, newValue);
                    BindingOperations.ClearBinding(proxy, ValueProxy.ValueProperty);
                    System.Diagnostics.Trace.WriteLine($"[BatchEdit] Pushed \"{newValue}\" to follower item.GetType()={item?.GetType().Name}");
                }
            }
            finally
            {
                scope?.Dispose();
            }
        }), DispatcherPriority.Normal);
    }

    // The row that was edited is excluded by reference.
    private static List<object> CollectFollowers(DataGrid dataGrid, DataGridColumn? column, object editedItem)
    {
        var followers = new List<object>();
        foreach (DataGridCellInfo cellInfo in dataGrid.SelectedCells)
        {
            // Column equality and item identity are both checked by reference. Selected cells in
            // other columns are ignored.
            if (cellInfo.Column == column && !ReferenceEquals(cellInfo.Item, editedItem))
            {
                // An item can veto edits itself.
                if (cellInfo.Item is IConditionallyReadOnlyRow { IsRowReadOnly: true })
                    continue;

                followers.Add(cellInfo.Item);
            }
        }

        return followers;
    }

    /// <summary>
    /// Shows a small "Editing N rows" popup over the editing element. It is hit-test-invisible and not
    /// focusable, so it can never steal the edit.
    /// </summary>
    private static void ShowPill(DataGrid dataGrid, FrameworkElement editingElement, int followerCount)
    {
        // Closes any earlier popup, so a grid shows at most one at a time.
        CloseActivePill(dataGrid);

        // The edited row is added to the follower count.
        var editedRowCount = followerCount + 1;

        var textBlock = new TextBlock
        {
            Text = $"Editing {editedRowCount} rows",
            Foreground = Brushes.White,
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };

        AutomationProperties.SetAutomationId(textBlock, PillAutomationId);

        // If the resource is missing or the lookup throws, a fixed solid brush is used instead.
        var pillBackground = TryFindResource<Brush>(dataGrid, "BrandPrimaryBrush")
                            ?? new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33));

        var border = new Border
        {
            Background = pillBackground,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 3, 8, 3),
            Child = textBlock,
            SnapsToDevicePixels = true
        };

        // StaysOpen keeps the popup from closing on outside clicks. It closes only through
        // CloseActivePill.
        var popup = new Popup
        {
            PlacementTarget = editingElement,
            Placement = PlacementMode.Top,
            VerticalOffset = -4,
            AllowsTransparency = true,
            StaysOpen = true,
            Focusable = false,
            IsHitTestVisible = false,
            Child = border
        };
        popup.IsOpen = true;

        dataGrid.SetValue(ActivePillProperty, popup);
    }

    private static void CloseActivePill(DataGrid dataGrid)
    {
        if (dataGrid.GetValue(ActivePillProperty) is not Popup popup)
            return;

        // Blank the text while the popup is still open so a closing frame never paints a stale count.
        if (popup.Child is Border border && border.Child is TextBlock textBlock)
            textBlock.Text = string.Empty;

        // Drops the references to the editing element and the popup's visual before the attached
        // property is cleared.
        popup.PlacementTarget = null;
        popup.IsOpen = false;
        popup.Child = null;
        dataGrid.ClearValue(ActivePillProperty);
    }

    private static T? TryFindResource<T>(FrameworkElement element, object key) where T : class
    {
        // Any exception from the lookup becomes null, which callers treat as a missing resource.
        try { return element.TryFindResource(key) as T; }
        catch { return null; }
    }
    
    /// <summary>
    /// The editor's current text, plus the binding expression on its Text property. The expression
    /// is null when Text is unbound.
    /// </summary>
    private sealed record Editor(string Text, BindingExpression? SourceBinding);

    // The column's own binding path wins; otherwise the editor's binding path is used.
    private static PropertyPath? ResolveBindingPath(DataGridColumn? column, Editor editor)
    {
        // Matches only a bound column whose Binding has a non-null Path. Template columns and
        // other columns fall through to the editor's binding.
        if (column is DataGridBoundColumn { Binding: Binding { Path: { } } columnBinding })
            return columnBinding.Path;

        // Null when the editor's Text is unbound; the caller then skips the batch.
        return editor.SourceBinding?.ParentBinding.Path;
    }
    
    /// <summary>
    /// Finds the first editable ComboBox or TextBox in the editing element's visual tree.
    /// </summary>
    private static DataGridBatchEditBehavior.Editor? ResolveEditor(DependencyObject element) {
        // Depth-first search that returns the first match in child order.
        if (element is null) return null;
        // Only an editable ComboBox matches; any other element, including a non-editable ComboBox,
        // is searched through its visual children.
        if (element is ComboBox { IsEditable: true } comboBox) {
            return new Editor(comboBox.Text ?? string.Empty, BindingOperations.GetBindingExpression(comboBox, ComboBox.TextProperty));
        } else if (element is TextBox textBox) {
            return new Editor(textBox.Text, BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty));
        }

        var childrenCount = VisualTreeHelper.GetChildrenCount(element);
        for (var index = 0; index < childrenCount; index++) {
            var editor = ResolveEditor(VisualTreeHelper.GetChild(element, index));
            if (editor is not null) return editor;
        }

        return null;
    }

    /// <summary>
    /// A bare DependencyObject with one object-typed property. It serves as the binding target that
    /// writes a value into each follower item.
    /// </summary>
    private sealed class ValueProxy : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(ValueProxy));
    }
}
