/*
 * Clears a DataGrid's row and cell selection when the left mouse button goes down outside it. When
 * the grid loads, WireScope attaches a PreviewMouseLeftButtonDown handler to the nearest
 * UserControl above it, or to its window if there is none, and records that scope and any
 * enclosing DataGridContainer in private attached properties on the grid. UnwireScope reverses
 * this on unload or disable. The handler delegate is cached per grid so the same instance can be
 * removed later. Clicks inside the container, when one exists, or otherwise inside the grid
 * itself, keep the selection.
 */
using ZalroNo.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalroNo.UI.Behaviors;

public static class DataGridClickOutsideDeselectBehavior
{
    public static readonly DependencyProperty EnableClickOutsideDeselectProperty =
        DependencyProperty.RegisterAttached("EnableClickOutsideDeselect", typeof(bool), typeof(DataGridClickOutsideDeselectBehavior),
            new PropertyMetadata(false, OnEnableChanged));

    /// <summary>
    /// Private attached properties keep per-grid state on the grid itself: the element the handler
    /// is attached to, the cached delegate, and the optional container that widens the area counted
    /// as inside.
    /// </summary>
    private static readonly DependencyProperty ScopeProperty =
        DependencyProperty.RegisterAttached("Scope", typeof(UIElement), typeof(DataGridClickOutsideDeselectBehavior));

    private static readonly DependencyProperty HandlerProperty =
        DependencyProperty.RegisterAttached("Handler", typeof(MouseButtonEventHandler), typeof(DataGridClickOutsideDeselectBehavior));

    private static readonly DependencyProperty ContainerProperty =
        DependencyProperty.RegisterAttached("Container", typeof(DataGridContainer), typeof(DataGridClickOutsideDeselectBehavior));

    public static bool GetEnableClickOutsideDeselect(DependencyObject obj)
        => (bool)obj.GetValue(EnableClickOutsideDeselectProperty);

    public static void SetEnableClickOutsideDeselect(DependencyObject obj, bool value)
        => obj.SetValue(EnableClickOutsideDeselectProperty, value);

    private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        // Loaded has already fired for a grid that is loaded when the property is set, so wiring
        // is done at once in that case.
        if ((bool)e.NewValue)
        {
            dataGrid.Loaded += OnLoaded;
            dataGrid.Unloaded += OnUnloaded;
            if (dataGrid.IsLoaded)
            {
                WireScope(dataGrid);
            }
        }
        else
        {
            dataGrid.Loaded -= OnLoaded;
            dataGrid.Unloaded -= OnUnloaded;
            UnwireScope(dataGrid);
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is DataGrid dataGrid)
        {
            WireScope(dataGrid);
        }
    }

    private static void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is DataGrid dataGrid)
        {
            UnwireScope(dataGrid);
        }
    }

    private static void WireScope(DataGrid dataGrid)
    {
        // A stored scope means the handler is already attached, so a repeated Loaded does not add
        // it twice.
        if (dataGrid.GetValue(ScopeProperty) is not null)
        {
            return;
        }

        var scope = FindAncestor<UserControl>(dataGrid) as UIElement
            ?? Window.GetWindow(dataGrid);
        if (scope is null)
        {
            return;
        }

        dataGrid.SetValue(ScopeProperty, scope);
        // The tunneling preview event reaches the scope before any element inside it can mark the
        // click handled.
        scope.PreviewMouseLeftButtonDown += CreateHandler(dataGrid);

        var container = FindAncestor<DataGridContainer>(dataGrid);
        if (container is not null)
        {
            dataGrid.SetValue(ContainerProperty, container);
        }
    }

    private static void UnwireScope(DataGrid dataGrid)
    {
        if (dataGrid.GetValue(ScopeProperty) is not UIElement scope)
        {
            return;
        }

        // CreateHandler returns the cached delegate here, so the removal matches the instance
        // added in WireScope.
        scope.PreviewMouseLeftButtonDown -= CreateHandler(dataGrid);
        dataGrid.ClearValue(ScopeProperty);
        dataGrid.ClearValue(ContainerProperty);
    }

    private static MouseButtonEventHandler CreateHandler(DataGrid dataGrid)
    {
        if (dataGrid.GetValue(HandlerProperty) is MouseButtonEventHandler handler)
        {
            return handler;
        }

        handler = (_, e) => OnScopeMouseDown(dataGrid, e);
        dataGrid.SetValue(HandlerProperty, handler);
        return handler;
    }

    private static void OnScopeMouseDown(DataGrid dataGrid, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is not DependencyObject source)
        {
            return;
        }

        var container = dataGrid.GetValue(ContainerProperty) as DependencyObject;
        // With a container, clicks on its other parts, such as controls around the grid, do not
        // deselect.
        if (container is not null)
        {
            if (IsDescendantOf(source, container))
            {
                return;
            }

            dataGrid.UnselectAll();
            dataGrid.UnselectAllCells();
            return;
        }

        if (IsDescendantOf(source, dataGrid))
        {
            return;
        }

        dataGrid.UnselectAll();
        dataGrid.UnselectAllCells();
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

            // Visuals are walked by visual parent and other objects by logical parent; the walk
            // ends when a visual has no visual parent.
            current = current is Visual or System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(current)
                : System.Windows.LogicalTreeHelper.GetParent(current);
        }

        return false;
    }

    private static T? FindAncestor<T>(DependencyObject child)
        where T : DependencyObject
    {
        // The search starts at the parent, so the grid itself never matches, and it follows only
        // the visual tree.
        var current = VisualTreeHelper.GetParent(child);
        while (current is not null)
        {
            if (current is T match)
            {
                return match;
            }

            current = VisualTreeHelper.GetParent(current);
        }

        return null;
    }
}
