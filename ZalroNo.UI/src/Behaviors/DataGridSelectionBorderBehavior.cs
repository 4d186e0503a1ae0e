/*
 * Draws outlines over a DataGrid that has the EnableSelectionBorder attached property set to true:
 * one around the combined bounds of the selected cells when more than one is selected, and a
 * thicker one around the current cell while focus is inside the grid. Each grid gets a
 * SelectionState, kept in a weak table keyed by the grid. The state is created when the property
 * turns true and torn down when it turns false or the grid unloads. Selection, current-cell,
 * focus, scroll and layout events all funnel into UpdateAdorner, which measures realized cell
 * containers in grid coordinates. It then passes both rectangles to a single lazily added
 * SelectionBorderAdorner, which redraws only when a rectangle changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZalroNo.UI.Behaviors
{
    /// <summary>
    /// Attached behavior that shows a dashed border only around multi-cell selections,
    /// leaving single-cell selections to rely on standard highlight colors.
    /// </summary>
    public static class DataGridSelectionBorderBehavior
    {
        /// <summary>
        /// Entries do not keep a grid alive; once a grid is collected its SelectionState goes with
        /// it.
        /// </summary>
        private static readonly ConditionalWeakTable<DataGrid, SelectionState> _states = new();

        /// <summary>
        /// Defaults to false; every change is routed to OnEnableSelectionBorderChanged, which
        /// ignores targets that are not DataGrids.
        /// </summary>
        public static readonly DependencyProperty EnableSelectionBorderProperty =
            DependencyProperty.RegisterAttached(
                "EnableSelectionBorder",
                typeof(bool),
                typeof(DataGridSelectionBorderBehavior),
                new PropertyMetadata(false, OnEnableSelectionBorderChanged));

        public static bool GetEnableSelectionBorder(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableSelectionBorderProperty);
        }

        public static void SetEnableSelectionBorder(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableSelectionBorderProperty, value);
        }

        private static void OnEnableSelectionBorderChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid dataGrid)
                return;

            if ((bool)e.NewValue)
            {
                var state = new SelectionState(dataGrid);
                // AddOrUpdate replaces any state already stored for this grid instead of throwing
                // on a duplicate key.
                _states.AddOrUpdate(dataGrid, state);
                dataGrid.Loaded += OnDataGridLoaded;
                dataGrid.Unloaded += OnDataGridUnloaded;
                // Loaded will not fire again for a grid that is already loaded, so initialization
                // happens here; otherwise OnDataGridLoaded does it.
                if (dataGrid.IsLoaded)
                    state.Initialize();
            }
            else
            {
                dataGrid.Loaded -= OnDataGridLoaded;
                dataGrid.Unloaded -= OnDataGridUnloaded;
                // The state is disposed before removal, so a later Loaded event finds nothing and
                // does not re-hook the grid.
                if (_states.TryGetValue(dataGrid, out var state))
                {
                    state.Dispose();
                    _states.Remove(dataGrid);
                }
            }
        }

        private static void OnDataGridLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is DataGrid dataGrid
                && _states.TryGetValue(dataGrid, out var state))
            {
                state.Initialize();
            }
        }

        private static void OnDataGridUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is DataGrid dataGrid
                && _states.TryGetValue(dataGrid, out var state))
            {
                // The state stays in the table, and Dispose resets its initialized flag, so the
                // next Loaded event re-subscribes and rebuilds the adorner.
                state.Dispose();
            }
        }

        /// <summary>
        /// Holds one grid's event subscriptions, adorner layer and adorner; Initialize and Dispose
        /// may alternate any number of times as the grid is loaded and unloaded.
        /// </summary>
        private sealed class SelectionState : IDisposable
        {
            private readonly DataGrid _dataGrid;
            private SelectionBorderAdorner? _adorner;
            private AdornerLayer? _adornerLayer;
            private bool _isInitialized;
            /// <summary>
            /// Set at the end of every update that shows the adorner, so each later layout pass
            /// re-measures the cells; the paths that hide the adorner leave it false, so layout
            /// passes are ignored until another event arrives.
            /// </summary>
            private bool _layoutDirty;

            public SelectionState(DataGrid dataGrid)
            {
                _dataGrid = dataGrid;
            }

            public void Initialize()
            {
                // Guards against double subscription when both the property callback and Loaded
                // reach here.
                if (_isInitialized)
                    return;

                // This can return null; UpdateAdorner retries the lookup before drawing.
                _adornerLayer = AdornerLayer.GetAdornerLayer(_dataGrid);
                _dataGrid.SelectedCellsChanged += OnSelectedCellsChanged;
                _dataGrid.CurrentCellChanged += OnCurrentCellChanged;
                _dataGrid.IsKeyboardFocusWithinChanged += OnFocusChanged;
                _dataGrid.LayoutUpdated += OnLayoutUpdated;
                // Passing true also delivers scroll events already handled by the grid's inner
                // ScrollViewer, so the outlines follow scrolling.
                _dataGrid.AddHandler(
                    ScrollViewer.ScrollChangedEvent,
                    new ScrollChangedEventHandler(OnScrollChanged),
                    true);
                _isInitialized = true;
            }

            private void OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e) => UpdateAdorner();
            private void OnCurrentCellChanged(object? sender, EventArgs e) => UpdateAdorner();
            private void OnFocusChanged(object sender, DependencyPropertyChangedEventArgs e) => UpdateAdorner();
            private void OnScrollChanged(object sender, ScrollChangedEventArgs e) => UpdateAdorner();

            private void OnLayoutUpdated(object? sender, EventArgs e)
            {
                if (!_layoutDirty)
                    return;

                // The flag is cleared before updating; UpdateAdorner sets it again only if a
                // rectangle is still shown.
                _layoutDirty = false;
                UpdateAdorner();
            }

            private void UpdateAdorner()
            {
                if (!_isInitialized)
                    return;

                if (_adornerLayer == null)
                {
                    _adornerLayer = AdornerLayer.GetAdornerLayer(_dataGrid);
                    if (_adornerLayer == null)
                        return;
                }

                if (_dataGrid.SelectedCells.Count == 0)
                {
                    HideAdorner();
                    return;
                }

                var selectionBounds = GetSelectionBounds();
                // Empty when none of the selected cells has a realized container, for example when
                // they are all scrolled out of view, so the outline is removed.
                if (selectionBounds == Rect.Empty)
                {
                    HideAdorner();
                    return;
                }

                var currentCellBounds = Rect.Empty;
                // The current-cell outline is drawn only while keyboard focus is inside the grid
                // and the current cell is valid.
                if (_dataGrid.IsKeyboardFocusWithin && _dataGrid.CurrentCell.IsValid)
                    currentCellBounds = GetCellBounds(_dataGrid.CurrentCell);

                // Created and added once; HideAdorner removes it and nulls the field, so the next
                // visible update adds a fresh one.
                if (_adorner == null)
                {
                    _adorner = new SelectionBorderAdorner(_dataGrid);
                    _adornerLayer.Add(_adorner);
                }

                var hasMultiCellSelection = _dataGrid.SelectedCells.Count > 1;
                // A single selected cell passes Rect.Empty as the selection, so only the focus
                // outline can appear. With cells at (0,0,50,20) and (50,0,50,20) both selected,
                // the union (0,0,100,20) is outlined.
                _adorner.Update(hasMultiCellSelection ? selectionBounds : Rect.Empty, currentCellBounds);
                // Re-measure on the next layout pass, since row and column sizes may still change.
                // Update ignores identical rectangles, so repeated passes do not keep redrawing.
                _layoutDirty = true;
            }

            /// <summary>
            /// Unions the bounds of every selected cell that has a container and skips the rest, so
            /// a partly scrolled-out selection is outlined only over its visible cells.
            /// </summary>
            private Rect GetSelectionBounds()
            {
                var unionRect = Rect.Empty;
                foreach (DataGridCellInfo cellInfo in _dataGrid.SelectedCells)
                {
                    var cellBounds = GetCellBounds(cellInfo);
                    if (cellBounds == Rect.Empty)
                        continue;
                    unionRect = unionRect == Rect.Empty
                        ? cellBounds
                        : Rect.Union(unionRect, cellBounds);
                }
                return unionRect;
            }

            /// <summary>
            /// Returns Rect.Empty at the first missing piece: no column, no generated row container
            /// (such as a virtualized row), no cells presenter, or no cell container.
            /// </summary>
            private Rect GetCellBounds(DataGridCellInfo cellInfo)
            {
                if (cellInfo.Column == null)
                    return Rect.Empty;

                var row = _dataGrid.ItemContainerGenerator.ContainerFromItem(cellInfo.Item) as DataGridRow;
                if (row == null)
                    return Rect.Empty;

                var cellsPresenter = FindVisualChild<DataGridCellsPresenter>(row);
                if (cellsPresenter == null)
                    return Rect.Empty;

                // Cell containers follow column collection order, so the collection index picks the
                // right cell after columns are reordered.
                var cell = cellsPresenter.ItemContainerGenerator.ContainerFromIndex(_dataGrid.Columns.IndexOf(cellInfo.Column)) as DataGridCell;
                if (cell == null)
                    return Rect.Empty;

                // The cell origin is mapped into the grid's coordinate space, which is the space
                // the adorner draws in because it adorns the grid itself.
                var topLeft = cell.TransformToAncestor(_dataGrid).Transform(new Point(0, 0));
                return new Rect(topLeft, new Size(cell.ActualWidth, cell.ActualHeight));
            }

            /// <summary>
            /// Depth-first search that descends into each child before checking its next sibling,
            /// returning the first element of type T or null.
            /// </summary>
            private static T? FindVisualChild<T>(DependencyObject parent)
                where T : DependencyObject
            {
                var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (var i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child is T typed)
                        return typed;

                    var nested = FindVisualChild<T>(child);
                    if (nested != null)
                        return nested;
                }
                return null;
            }

            private void HideAdorner()
            {
                // Nothing to remove until an adorner has been added to a known layer.
                if (_adorner != null && _adornerLayer != null)
                {
                    _adornerLayer.Remove(_adorner);
                    _adorner = null;
                }
            }

            public void Dispose()
            {
                HideAdorner();
                // Handlers are removed only if Initialize attached them, so Dispose is harmless on
                // a state that never initialized.
                if (_isInitialized)
                {
                    _dataGrid.SelectedCellsChanged -= OnSelectedCellsChanged;
                    _dataGrid.CurrentCellChanged -= OnCurrentCellChanged;
                    _dataGrid.IsKeyboardFocusWithinChanged -= OnFocusChanged;
                    _dataGrid.LayoutUpdated -= OnLayoutUpdated;
                    _dataGrid.RemoveHandler(
                        ScrollViewer.ScrollChangedEvent,
                        new ScrollChangedEventHandler(OnScrollChanged));
                }
                // Cleared so that the next Initialize looks the layer up again after a reload.
                _adornerLayer = null;
                _isInitialized = false;
            }
        }

        /// <summary>
        /// Draws up to two unfilled rectangles over the grid and never receives mouse input.
        /// </summary>
        private sealed class SelectionBorderAdorner : Adorner
        {
            private Rect _selectionBounds;
            private Rect _currentCellBounds;
            private readonly Pen _selectionPen;
            private readonly Pen _focusPen;

            public SelectionBorderAdorner(UIElement adornedElement)
                : base(adornedElement)
            {
                // Clicks pass through to the cells underneath.
                IsHitTestVisible = false;

                var selectionBrush = new SolidColorBrush(Color.FromArgb(0x60, 0x80, 0x00, 0x80));
                // Frozen brushes and pens cannot be modified later, and WPF does not track changes
                // to them during rendering.
                selectionBrush.Freeze();
                _selectionPen = new Pen(selectionBrush, 1);
                _selectionPen.Freeze();

                var focusBrush = new SolidColorBrush(Color.FromRgb(0x80, 0x00, 0x80));
                focusBrush.Freeze();
                _focusPen = new Pen(focusBrush, 2);
                _focusPen.Freeze();
            }

            /// <summary>
            /// Calls InvalidateVisual only when at least one rectangle differs from the previous
            /// call.
            /// </summary>
            public void Update(Rect selectionBounds, Rect currentCellBounds)
            {
                if (_selectionBounds == selectionBounds
                    && _currentCellBounds == currentCellBounds)
                {
                    return;
                }

                _selectionBounds = selectionBounds;
                _currentCellBounds = currentCellBounds;
                InvalidateVisual();
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                // Rect.Empty means the outline is absent; a null brush draws the outline without a
                // fill.
                if (_selectionBounds != Rect.Empty)
                    drawingContext.DrawRectangle(null, _selectionPen, _selectionBounds);

                if (_currentCellBounds != Rect.Empty)
                    drawingContext.DrawRectangle(null, _focusPen, _currentCellBounds);
            }
        }
    }
}
