using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalroNo.UI.Behaviors;

/// <summary>
/// Window-level click handling that commits the grid's edit and clears its selection when a click
/// lands outside the grid.
/// </summary>
public static class DataGridClickOutsideDeselectBehavior
{
    public static readonly DependencyProperty EnableClickOutsideDeselectProperty =
        DependencyProperty.RegisterAttached(
            "EnableClickOutsideDeselect",
            typeof(bool),
            typeof(DataGridClickOutsideDeselectBehavior),
            new PropertyMetadata(false, OnEnableChanged));

    /// <summary>
    /// Keeps a clicked element inside the same selection group from causing the grid to be
    /// deselected, e.g. a dropdown's pop-up view.
    /// </summary>
    public static readonly DependencyProperty SelectionGroupProperty =
        DependencyProperty.RegisterAttached(
            "SelectionGroup",
            typeof(string),
            typeof(DataGridClickOutsideDeselectBehavior));

    /// <summary>
    /// The window the handler was added to. Its presence marks the grid as wired.
    /// </summary>
    private static readonly DependencyProperty ScopeProperty =
        DependencyProperty.RegisterAttached("Scope", typeof(Window), typeof(DataGridClickOutsideDeselectBehavior));

    private static readonly DependencyProperty HandlerProperty =
        DependencyProperty.RegisterAttached("Handler", typeof(MouseButtonEventHandler), typeof(DataGridClickOutsideDeselectBehavior));

    public static bool GetEnableClickOutsideDeselect(DependencyObject obj) => (bool)obj.GetValue(EnableClickOutsideDeselectProperty);
    public static void SetEnableClickOutsideDeselect(DependencyObject obj, bool value) => obj.SetValue(EnableClickOutsideDeselectProperty, value);

    public static string? GetSelectionGroup(DependencyObject obj) => (string?)obj.GetValue(SelectionGroupProperty);
    public static void SetSelectionGroup(DependencyObject obj, string? value) => obj.SetValue(SelectionGroupProperty, value);

    private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
            return;

        if ((bool)e.NewValue)
        {
            dataGrid.Loaded += OnLoaded;
            dataGrid.Unloaded += OnUnloaded;

            if (dataGrid.IsLoaded)
                Wire(dataGrid);
        }
        else
        {
            dataGrid.Loaded -= OnLoaded;
            dataGrid.Unloaded -= OnUnloaded;
            Unwire(dataGrid);
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e) => Wire((DataGrid)sender);
    private static void OnUnloaded(object sender, RoutedEventArgs e) => Unwire((DataGrid)sender);

    // Click interception is window-scoped. The handler is stashed in a dependency property on the
    // grid so it can be removed from the owner window again. Wire/Unwire sit on Loaded/Unloaded,
    // so a grid whose window only appears later is still picked up.
    private static void Wire(DataGrid dataGrid)
    {
        // Loaded can fire again, for example after re-parenting, so an already wired grid is
        // skipped to avoid a second handler.
        if (dataGrid.GetValue(ScopeProperty) is Window)
            return;

        var window = Window.GetWindow(dataGrid);
        // A grid not yet in a window is left for a later Loaded.
        if (window is null)
            return;

        MouseButtonEventHandler handler = (_, e) => OnWindowMouseDown(dataGrid, window, e);
        dataGrid.SetValue(ScopeProperty, window);
        dataGrid.SetValue(HandlerProperty, handler);
        // handledEventsToo lets clicks that other controls mark as handled still reach this
        // handler.
        window.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, handler, handledEventsToo: true);
    }

    private static void Unwire(DataGrid dataGrid)
    {
        if (dataGrid.GetValue(ScopeProperty) is not Window window ||
            dataGrid.GetValue(HandlerProperty) is not MouseButtonEventHandler handler)
        {
            return;
        }

        window.RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, handler);
        dataGrid.ClearValue(ScopeProperty);
        dataGrid.ClearValue(HandlerProperty);
    }

    /// <summary>
    /// Commits pending cell and row edits on a click outside the grid and, unless the click passes
    /// through, releases focus and clears the selection.
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>A click on the grid itself or on a ScrollBar is ignored.</item>
    /// <item>A refused commit keeps everything as it is.</item>
    /// <item>A click through an <see cref="ICommandSource"/> inside the grid's host UserControl
    /// (or anywhere, when the grid has none) commits but keeps focus and selection.</item>
    /// <item>A click on an element sharing the grid's SelectionGroup releases focus but keeps
    /// the selection.</item>
    /// </list>
    /// </remarks>
    private static void OnWindowMouseDown(DataGrid dataGrid, Window window, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is not DependencyObject element)
            return;

        var host = Ancestor<UserControl>(dataGrid);
        var group = GetSelectionGroup(dataGrid);
        var hasCommandRoot = false;
        // When there is no host UserControl, every click counts as inside the host.
        var isInHost = host is null;
        var isInGroup = false;

        // Walks visual parents and falls back to logical ones, so content inside a Popup, which
        // has its own visual tree, still reaches its owner.
        for (var node = element; node is not null; node = Parent(node))
        {
            // Clicks inside the grid or on any ScrollBar return before anything is committed.
            if (ReferenceEquals(node, dataGrid) || node is ScrollBar)
                return;

            hasCommandRoot |= node is ICommandSource;
            isInHost |= ReferenceEquals(node, host);
            isInGroup |= group is not null && Equals(GetSelectionGroup(node), group);
        }

        if (!TryCommit(dataGrid))
            return;

        if (hasCommandRoot && isInHost)
            return;

        ReleaseFocus(dataGrid, window);

        if (isInGroup)
            return;

        // Resetting CurrentCell and clearing both row and cell selection covers every selection
        // unit.
        dataGrid.CurrentCell = default;
        dataGrid.UnselectAll();
        dataGrid.UnselectAllCells();
    }

    /// <summary>
    /// Commits the current cell and row edit; an <see cref="InvalidOperationException"/> thrown
    /// during the commit counts as a refused commit.
    /// </summary>
    private static bool TryCommit(DataGrid dataGrid)
    {
        try
        {
            // If the cell commit is refused, the row commit is never attempted.
            return dataGrid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true)
                && dataGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
        }
        catch (InvalidOperationException)
        {
            // Treated like a validation refusal.
            return false;
        }
    }

    // Only focus held inside the grid is cleared; keyboard focus moves to the window, or is cleared
    // when the window refuses it.
    private static void ReleaseFocus(DataGrid dataGrid, Window window)
    {
        var scope = FocusManager.GetFocusScope(dataGrid);
        var focused = FocusManager.GetFocusedElement(scope) as DependencyObject;
        if (focused is not null && IsWithin(focused, dataGrid))
            FocusManager.SetFocusedElement(scope, null);

        if (dataGrid.IsKeyboardFocusWithin && !window.Focus())
            Keyboard.ClearFocus();
    }

    private static bool IsWithin(DependencyObject node, DependencyObject ancestor)
    {
        for (var walk = node; walk is not null; walk = Parent(walk))
            if (ReferenceEquals(walk, ancestor)) return true;
        return false;
    }

    private static T? Ancestor<T>(DependencyObject node) where T : DependencyObject
    {
        for (var walk = VisualTreeHelper.GetParent(node); walk is not null; walk = VisualTreeHelper.GetParent(walk))
            if (walk is T t) return t;
        return null;
    }

    /// <summary>
    /// Visuals use their visual parent first; other elements, and visuals with no visual parent,
    /// use the logical parent.
    /// </summary>
    private static DependencyObject? Parent(DependencyObject node) =>
        (node is Visual or System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(node) : null)
        ?? LogicalTreeHelper.GetParent(node);
}
