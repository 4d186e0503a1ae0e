/*
 * Wraps a DataGrid, either TargetDataGrid or the first DataGrid found in its own visual subtree,
 * and mirrors the grid's cell selection into read-only properties (SelectedItems, HasSelection,
 * HasSingleRowSelection, DeleteButtonContent) plus a two-way SelectedItem taken from the current
 * cell. While loaded it watches left-button presses on the nearest UserControl ancestor or the
 * window, clearing the selection when a press lands outside the container or on content inside it
 * that is neither in the grid nor in a button. The _isSyncing flag keeps grid selection events
 * from being processed while selection is being written, and BeginExternalSync lets callers hold
 * that flag until the returned scope is disposed. While the pointer is over the delete button,
 * selected rows carry a preview tag and automation status. HasToolbarContent is derived from the
 * toolbar-related properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace ZalroNo.UI.Controls;

public class DataGridContainer : ContentControl
{
    /// <summary>
    /// Written to row Tag and to the automation item status of rows while the delete preview is
    /// shown.
    /// </summary>
    private const string DeletePreviewTag = "DeletePreview";

    private UIElement? _deselectionScope;
    private DataGrid? _dataGrid;
    /// <summary>
    /// Rows currently carrying the preview tag, kept so they can be untagged on mouse leave or on
    /// unload.
    /// </summary>
    private List<DataGridRow>? _deletePreviewRows;
    /// <summary>
    /// Set while this control writes selection, so SelectedCellsChanged events raised by those
    /// writes are ignored.
    /// </summary>
    private bool _isSyncing;

    public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(DataGridContainer),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSelectedItemChanged));

    /// <summary>
    /// Read-only properties are registered with keys; only the private setters below can write
    /// them, through the key.
    /// </summary>
    private static readonly DependencyPropertyKey SelectedItemsPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(SelectedItems), typeof(IReadOnlyList<object>), typeof(DataGridContainer),
            new PropertyMetadata(Array.Empty<object>()));

    public static readonly DependencyProperty SelectedItemsProperty = SelectedItemsPropertyKey.DependencyProperty;

    private static readonly DependencyPropertyKey HasSelectionPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(HasSelection), typeof(bool), typeof(DataGridContainer),
            new PropertyMetadata(false));

    public static readonly DependencyProperty HasSelectionProperty = HasSelectionPropertyKey.DependencyProperty;

    private static readonly DependencyPropertyKey HasSingleRowSelectionPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(HasSingleRowSelection), typeof(bool), typeof(DataGridContainer),
            new PropertyMetadata(false));

    public static readonly DependencyProperty HasSingleRowSelectionProperty =
        HasSingleRowSelectionPropertyKey.DependencyProperty;

    private static readonly DependencyPropertyKey DeleteButtonContentPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(DeleteButtonContent), typeof(string), typeof(DataGridContainer),
            new PropertyMetadata("Remove"));

    public static readonly DependencyProperty DeleteButtonContentProperty =
        DeleteButtonContentPropertyKey.DependencyProperty;

    private static readonly DependencyPropertyKey HasToolbarContentPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(HasToolbarContent), typeof(bool), typeof(DataGridContainer),
            new PropertyMetadata(false));

    public static readonly DependencyProperty HasToolbarContentProperty =
        HasToolbarContentPropertyKey.DependencyProperty;

    public static readonly DependencyProperty AddCommandProperty =
        DependencyProperty.Register(nameof(AddCommand), typeof(ICommand), typeof(DataGridContainer),
            new PropertyMetadata(null, OnToolbarPropertyChanged));

    public static readonly DependencyProperty DeleteCommandProperty =
        DependencyProperty.Register(nameof(DeleteCommand), typeof(ICommand), typeof(DataGridContainer),
            new PropertyMetadata(null));

    public static readonly DependencyProperty DuplicateCommandProperty =
        DependencyProperty.Register(nameof(DuplicateCommand), typeof(ICommand), typeof(DataGridContainer),
            new PropertyMetadata(null));

    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(DataGridContainer),
            new PropertyMetadata(null, OnToolbarPropertyChanged));

    public static readonly DependencyProperty ToolbarRightContentProperty =
        DependencyProperty.Register(nameof(ToolbarRightContent), typeof(object), typeof(DataGridContainer),
            new PropertyMetadata(null, OnToolbarPropertyChanged));

    public static readonly DependencyProperty ToolbarLeftContentProperty =
        DependencyProperty.Register(nameof(ToolbarLeftContent), typeof(object), typeof(DataGridContainer),
            new PropertyMetadata(null, OnToolbarPropertyChanged));

    public static readonly DependencyProperty DeleteButtonElementProperty =
        DependencyProperty.Register(nameof(DeleteButtonElement), typeof(UIElement), typeof(DataGridContainer),
            new PropertyMetadata(null));

    public static readonly DependencyProperty TargetDataGridProperty =
        DependencyProperty.Register(nameof(TargetDataGrid), typeof(DataGrid), typeof(DataGridContainer),
            new PropertyMetadata(null, OnTargetDataGridChanged));

    public static readonly DependencyProperty FooterProperty =
        DependencyProperty.Register(nameof(Footer), typeof(object), typeof(DataGridContainer),
            new PropertyMetadata(null));

    /// <summary>
    /// Points the default style key at this type so the theme style for DataGridContainer, and its
    /// template, is applied.
    /// </summary>
    static DataGridContainer()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridContainer),
            new FrameworkPropertyMetadata(typeof(DataGridContainer)));
    }

    public DataGridContainer()
    {
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Added here and removed in OnUnloaded; the removal matches because delegates to the same
        // method on the same target compare equal.
        AddHandler(RequestBringIntoViewEvent, new RequestBringIntoViewEventHandler(OnRequestBringIntoView));
        // The press-watching scope is the nearest UserControl ancestor in the visual tree, or the
        // window if there is none; if both are missing, outside clicks are not watched.
        _deselectionScope = FindAncestor<UserControl>(this) ?? (UIElement?)Window.GetWindow(this);

        if (_deselectionScope is not null)
            _deselectionScope.PreviewMouseLeftButtonDown += OnScopeMouseDown;

        // An explicit TargetDataGrid wins; otherwise a depth-first search of the visual subtree,
        // which needs the template to be applied by the time Loaded fires.
        var found = TargetDataGrid ?? FindDescendant<DataGrid>(this);
        // Rewiring only when the grid differs keeps repeated Loaded events from subscribing the
        // handler twice.
        if (found is not null && found != _dataGrid)
        {
            if (_dataGrid is not null)
                _dataGrid.SelectedCellsChanged -= OnDataGridSelectedCellsChanged;
            _dataGrid = found;
            _dataGrid.SelectedCellsChanged += OnDataGridSelectedCellsChanged;
        }

        // Deferred to ContextIdle so it runs after pending layout and rendering work has been
        // processed.
        Dispatcher.BeginInvoke(() => WireDeleteHoverPreview(), DispatcherPriority.ContextIdle);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        RemoveHandler(RequestBringIntoViewEvent, new RequestBringIntoViewEventHandler(OnRequestBringIntoView));

        if (_deselectionScope is not null)
        {
            _deselectionScope.PreviewMouseLeftButtonDown -= OnScopeMouseDown;
            _deselectionScope = null;
        }

        if (_dataGrid is not null)
        {
            _dataGrid.SelectedCellsChanged -= OnDataGridSelectedCellsChanged;
            _dataGrid = null;
        }

        // Rows still tagged at unload are cleared so they do not keep the preview look.
        if (_deletePreviewRows is not null)
        {
            foreach (var row in _deletePreviewRows)
                row.Tag = null;
            _deletePreviewRows = null;
        }
    }

    private static void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
        // Marking the bubbling request handled stops enclosing elements such as a ScrollViewer
        // from scrolling when something inside this control asks to be brought into view.
        e.Handled = true;
    }

    private void OnScopeMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is not DependencyObject element)
            return;

        // Any press outside this control clears the selection.
        if (!IsVisualDescendant(element))
        {
            ClearSelection();
            return;
        }

        // A button inside the container but outside the grid, such as a toolbar button, keeps the
        // selection so its command can act on it.
        if (HasAncestorOfType<ButtonBase>(element) && !HasAncestorOfType<DataGrid>(element))
            return;

        // Presses inside the grid are left to the grid; presses on other content in the container,
        // such as a label or footer, clear the selection.
        if (!HasAncestorOfType<DataGrid>(element) && !HasAncestorOfType<ButtonBase>(element))
            ClearSelection();
    }

    private void ClearSelection()
    {
        // The flag is raised before UnselectAll so the SelectedCellsChanged events it raises do
        // not re-enter OnDataGridSelectedCellsChanged; finally resets it even if a call throws.
        _isSyncing = true;
        try
        {
            // Setting null also runs OnSelectedItemChanged, which clears the flags before
            // SyncSelectedItems recomputes them from the grid.
            SelectedItem = null;
            if (_dataGrid is not null)
            {
                _dataGrid.UnselectAll();
                _dataGrid.UnselectAllCells();
            }
            SyncSelectedItems();
        }
        finally
        {
            _isSyncing = false;
        }
    }

    private void OnDataGridSelectedCellsChanged(object? sender, SelectedCellsChangedEventArgs e)
    {
        if (_dataGrid is null || _isSyncing)
            return;

        _isSyncing = true;
        try
        {
            // SelectedItem follows the current cell, not the selected cells; a missing item
            // (UnsetValue) becomes null.
            var current = _dataGrid.CurrentCell.Item;
            SelectedItem = current == DependencyProperty.UnsetValue ? null : current;
            SyncSelectedItems();
        }
        finally
        {
            _isSyncing = false;
        }
    }

    private void SyncSelectedItems()
    {
        if (_dataGrid is null)
        {
            SelectedItems = Array.Empty<object>();
            HasSelection = false;
            HasSingleRowSelection = false;
            DeleteButtonContent = "Remove";
            return;
        }

        // One entry per distinct item: three selected cells in row A and two in row B give [A, B],
        // so HasSingleRowSelection is false and the button reads "Remove (2)".
        var items = _dataGrid.SelectedCells
            .Select(c => c.Item)
            .Where(item => item != DependencyProperty.UnsetValue)
            .Distinct()
            .ToList();

        SelectedItems = items;
        HasSelection = items.Count > 0;
        HasSingleRowSelection = items.Count == 1;
        DeleteButtonContent = items.Count > 1 ? $"Remove ({items.Count})" : "Remove";
    }

    /// <summary>
    /// The caller must dispose the result; until then grid selection changes are ignored, and
    /// disposing re-reads the selection once.
    /// </summary>
    public IDisposable BeginExternalSync()
    {
        _isSyncing = true;
        return new ExternalSyncScope(this);
    }

    private sealed class ExternalSyncScope : IDisposable
    {
        private readonly DataGridContainer _owner;
        private bool _disposed;

        public ExternalSyncScope(DataGridContainer owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            // Dispose is idempotent; only the first call resets the flag and resyncs.
            if (_disposed) return;
            _disposed = true;
            _owner._isSyncing = false;
            // Without a wired grid only the flag is reset, and the selection properties keep their
            // values.
            if (_owner._dataGrid is not null)
            {
                var current = _owner._dataGrid.CurrentCell.Item;
                _owner.SelectedItem = current == DependencyProperty.UnsetValue ? null : current;
                _owner.SyncSelectedItems();
            }
        }
    }

    private void WireDeleteHoverPreview()
    {
        if (_dataGrid is null)
            return;

        // An explicitly supplied element wins over the template part named PART_DeleteButton.
        var deleteButton = DeleteButtonElement
            ?? Template.FindName("PART_DeleteButton", this) as UIElement;

        if (deleteButton is null)
            return;

        deleteButton.MouseEnter += (_, _) => ShowDeletePreview(deleteButton);
        deleteButton.MouseLeave += (_, _) => HideDeletePreview(deleteButton);
    }

    private void ShowDeletePreview(UIElement deleteButton)
    {
        if (_dataGrid is null)
            return;

        // Uses the last synced SelectedItems. Items without a realized row, for example under
        // virtualization, are skipped: with 5 selected and 3 realized, 3 rows are tagged but the
        // tooltip says "Delete 5 selected".
        var items = SelectedItems;
        if (items.Count == 0)
            return;

        var rows = new List<DataGridRow>(items.Count);
        foreach (var item in items)
        {
            if (_dataGrid.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
            {
                row.Tag = DeletePreviewTag;
                AutomationProperties.SetItemStatus(row, DeletePreviewTag);
                rows.Add(row);
            }
        }
        _deletePreviewRows = rows;

        if (deleteButton is FrameworkElement fe)
            fe.ToolTip = $"Delete {items.Count} selected";
    }

    private void HideDeletePreview(UIElement deleteButton)
    {
        if (_deletePreviewRows is not null)
        {
            foreach (var row in _deletePreviewRows)
            {
                row.Tag = null;
                // The automation status goes back to empty along with the Tag.
                AutomationProperties.SetItemStatus(row, string.Empty);
            }
            _deletePreviewRows = null;
        }

        if (deleteButton is FrameworkElement fe)
            fe.ToolTip = "Delete selected";
    }

    /// <summary>
    /// VisualTreeHelper.GetParent accepts only Visual or Visual3D, so other elements, such as
    /// content elements in text, are walked through their logical parent.
    /// </summary>
    private static DependencyObject? GetParent(DependencyObject element)
    {
        bool isVisualOrVisual3D = element is Visual or Visual3D;
        return isVisualOrVisual3D
            ? VisualTreeHelper.GetParent(element)
            : LogicalTreeHelper.GetParent(element);
    }

    /// <summary>
    /// The element itself counts, so a press directly on this control is treated as inside.
    /// </summary>
    private bool IsVisualDescendant(DependencyObject element)
    {
        for (var current = element; current is not null; current = GetParent(current))
        {
            if (current == this)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Starts at the parent, so the element itself is not tested against T.
    /// </summary>
    private static bool HasAncestorOfType<T>(DependencyObject element) where T : DependencyObject
    {
        for (var current = GetParent(element); current is not null; current = GetParent(current))
        {
            if (current is T)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Walks the visual tree only, starting from the parent of child.
    /// </summary>
    private static T? FindAncestor<T>(DependencyObject child) where T : DependencyObject
    {
        for (var current = VisualTreeHelper.GetParent(child);
             current is not null;
             current = VisualTreeHelper.GetParent(current))
        {
            if (current is T match)
                return match;
        }
        return null;
    }

    /// <summary>
    /// Depth-first, in child order; returns the first match, which may be nested inside another
    /// match's template. The starting element itself is not tested.
    /// </summary>
    private static T? FindDescendant<T>(DependencyObject parent) where T : DependencyObject
    {
        var count = VisualTreeHelper.GetChildrenCount(parent);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T match)
                return match;

            var nested = FindDescendant<T>(child);
            if (nested is not null)
                return nested;
        }
        return null;
    }

    private static T? FindDescendant<T>(DependencyObject parent, string name) where T : FrameworkElement
    {
        var count = VisualTreeHelper.GetChildrenCount(parent);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            // Both the type and the Name must match; a same-typed element with another name is
            // searched into, not returned.
            if (child is T match && match.Name == name)
                return match;

            var nested = FindDescendant<T>(child, name);
            if (nested is not null)
                return nested;
        }
        return null;
    }

    public object? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    /// <summary>
    /// Null resets all three selection properties; a non-null value only sets HasSelection, leaving
    /// SelectedItems and HasSingleRowSelection to SyncSelectedItems.
    /// </summary>
    private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGridContainer container)
            return;

        if (e.NewValue is null)
        {
            container.SelectedItems = Array.Empty<object>();
            container.HasSelection = false;
            container.HasSingleRowSelection = false;
        }
        else
        {
            container.HasSelection = true;
        }
    }

    public IReadOnlyList<object> SelectedItems
    {
        get => (IReadOnlyList<object>)GetValue(SelectedItemsProperty);
        private set => SetValue(SelectedItemsPropertyKey, value);
    }

    public bool HasSelection
    {
        get => (bool)GetValue(HasSelectionProperty);
        private set => SetValue(HasSelectionPropertyKey, value);
    }

    public bool HasSingleRowSelection
    {
        get => (bool)GetValue(HasSingleRowSelectionProperty);
        private set => SetValue(HasSingleRowSelectionPropertyKey, value);
    }

    public string DeleteButtonContent
    {
        get => (string)GetValue(DeleteButtonContentProperty);
        private set => SetValue(DeleteButtonContentPropertyKey, value);
    }

    public bool HasToolbarContent
    {
        get => (bool)GetValue(HasToolbarContentProperty);
        private set => SetValue(HasToolbarContentPropertyKey, value);
    }

    /// <summary>
    /// True when any of the four is non-null; DeleteCommand and DuplicateCommand have no change
    /// callback and do not count.
    /// </summary>
    private void UpdateHasToolbarContent()
    {
        HasToolbarContent = AddCommand is not null
            || Label is not null
            || ToolbarLeftContent is not null
            || ToolbarRightContent is not null;
    }

    private static void OnToolbarPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DataGridContainer container)
            container.UpdateHasToolbarContent();
    }

    public ICommand? AddCommand
    {
        get => (ICommand?)GetValue(AddCommandProperty);
        set => SetValue(AddCommandProperty, value);
    }

    public ICommand? DeleteCommand
    {
        get => (ICommand?)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }

    public ICommand? DuplicateCommand
    {
        get => (ICommand?)GetValue(DuplicateCommandProperty);
        set => SetValue(DuplicateCommandProperty, value);
    }

    public string? Label
    {
        get => (string?)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public object? ToolbarRightContent
    {
        get => GetValue(ToolbarRightContentProperty);
        set => SetValue(ToolbarRightContentProperty, value);
    }

    public object? ToolbarLeftContent
    {
        get => GetValue(ToolbarLeftContentProperty);
        set => SetValue(ToolbarLeftContentProperty, value);
    }

    public UIElement? DeleteButtonElement
    {
        get => (UIElement?)GetValue(DeleteButtonElementProperty);
        set => SetValue(DeleteButtonElementProperty, value);
    }

    public DataGrid? TargetDataGrid
    {
        get => (DataGrid?)GetValue(TargetDataGridProperty);
        set => SetValue(TargetDataGridProperty, value);
    }

    private static void OnTargetDataGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DataGridContainer container)
            container.RewireDataGrid(e.OldValue as DataGrid, e.NewValue as DataGrid);
    }

    /// <summary>
    /// Detaches from whichever grid is wired now, which may have been found by search rather than
    /// oldGrid.
    /// </summary>
    private void RewireDataGrid(DataGrid? oldGrid, DataGrid? newGrid)
    {
        if (_dataGrid is not null)
            _dataGrid.SelectedCellsChanged -= OnDataGridSelectedCellsChanged;

        // A null new value falls back to searching the subtree; if the template is not applied yet
        // nothing is found, and OnLoaded repeats the lookup.
        _dataGrid = newGrid ?? FindDescendant<DataGrid>(this);
        if (_dataGrid is not null)
            _dataGrid.SelectedCellsChanged += OnDataGridSelectedCellsChanged;

        // The old grid's selection no longer applies, so the mirrored properties are reset and
        // then synced with the new grid.
        ClearSelection();
    }

    public object? Footer
    {
        get => GetValue(FooterProperty);
        set => SetValue(FooterProperty, value);
    }
}
