/*
 * Draws a translucent outline around a DataGrid's selected cells and a thicker border around its
 * current cell, using an adorner on the grid's adorner layer. The attached flag creates a per-grid
 * SelectionState kept in a static dictionary. Loaded wires that state to the grid's selection,
 * current-cell, focus, scroll and layout events, and Unloaded or clearing the flag disposes it.
 * Each of those events leads to UpdateAdorner, which measures the realized cell containers in grid
 * coordinates and passes the rectangles to a SelectionBorderAdorner that only renders them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZalroNo.UI.Behaviors;

/// <summary>
/// DataGrid 셀 선택 시 선택 영역을 테두리로 표시하는 비헤이비어
/// </summary>
/// <remarks>
/// 상세 동작:
/// 1. 선택된 셀이 여러 개일 때 선택된 영역의 경계선(반투명 보라색) 표시
/// 2. DataGrid가 포커스를 가질 때 현재 셀에 강조 테두리(보라색) 표시
/// </remarks>
public static class DataGridSelectionBorderBehavior
{
    public static readonly DependencyProperty EnableSelectionBorderProperty =
        DependencyProperty.RegisterAttached(
            "EnableSelectionBorder",
            typeof(bool),
            typeof(DataGridSelectionBorderBehavior),
            new PropertyMetadata(false, OnEnableSelectionBorderChanged));

    /// <summary>
    /// Keyed by grid with strong references; Unloaded disposes and removes the entry, and a later
    /// Loaded creates it again, so a closed window's grid is not kept.
    /// </summary>
    private static readonly Dictionary<DataGrid, SelectionState> _states = new();

    public static bool GetEnableSelectionBorder(DependencyObject obj) => (bool)obj.GetValue(EnableSelectionBorderProperty);

    public static void SetEnableSelectionBorder(DependencyObject obj, bool value) => obj.SetValue(EnableSelectionBorderProperty, value);

    private static void OnEnableSelectionBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            // Stores a new state for this grid. Wiring it to the grid waits for Initialize, which
            // runs now only if the grid is already loaded and otherwise on the first Loaded.
            var state = new SelectionState(dataGrid);
            _states[dataGrid] = state;

            dataGrid.Loaded += OnDataGridLoaded;
            dataGrid.Unloaded += OnDataGridUnloaded;

            if (dataGrid.IsLoaded)
            {
                state.Initialize();
            }
        }
        else
        {
            // Detaching Loaded and Unloaded here keeps a grid that is later reloaded from creating
            // a new state after the flag has been cleared.
            dataGrid.Loaded -= OnDataGridLoaded;
            dataGrid.Unloaded -= OnDataGridUnloaded;

            if (_states.TryGetValue(dataGrid, out var state))
            {
                state.Dispose();
                _states.Remove(dataGrid);
            }
        }
    }

    private static void OnDataGridLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is DataGrid dataGrid)
        {
            // A state is missing here after an earlier Unloaded removed it, so a grid that leaves
            // and re-enters a visual tree gets a fresh state.
            if (!_states.TryGetValue(dataGrid, out var state))
            {
                state = new SelectionState(dataGrid);
                _states[dataGrid] = state;
            }

            // Initialize returns at once if the state is already wired, so a state that was
            // initialized by the flag's change handler is not subscribed twice.
            state.Initialize();
        }
    }

    private static void OnDataGridUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is DataGrid dataGrid && _states.TryGetValue(dataGrid, out var state))
        {
            state.Dispose();
            _states.Remove(dataGrid);
        }
    }

    /// <summary>
    /// Holds one grid's event subscriptions and its adorner. It does nothing until Initialize and
    /// returns to that inert condition after Dispose.
    /// </summary>
    private sealed class SelectionState : IDisposable
    {
        private readonly DataGrid _dataGrid;
        private SelectionBorderAdorner? _adorner;
        // DataGrid.Loaded 시점에 IsLoaded가 true여도 AdornerLayer는 아직 null일 수 있으므로
        // 첫 Update에서 다시 시도할 수 있도록 null 상태를 유지한다.
        private AdornerLayer? _adornerLayer;
        private bool _isInitialized;
        /// <summary>
        /// Set after each full update so that the next LayoutUpdated redraws once more; the early
        /// returns in UpdateAdorner do not set it.
        /// </summary>
        private bool _layoutDirty;

        public SelectionState(DataGrid dataGrid)
        {
            _dataGrid = dataGrid;
        }

        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _adornerLayer = AdornerLayer.GetAdornerLayer(_dataGrid);
            _dataGrid.SelectedCellsChanged += OnSelectedCellsChanged;
            _dataGrid.CurrentCellChanged += OnCurrentCellChanged;
            _dataGrid.IsKeyboardFocusWithinChanged += OnFocusChanged;
            _dataGrid.LayoutUpdated += OnLayoutUpdated;
            // Passing true for handledEventsToo lets this handler receive ScrollChanged from the
            // grid's inner ScrollViewer even after that event is marked handled.
            _dataGrid.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged), true);
            _isInitialized = true;
        }

        private void OnSelectedCellsChanged(object? sender, SelectedCellsChangedEventArgs e)
        {
            UpdateAdorner();
        }

        private void OnCurrentCellChanged(object? sender, EventArgs e)
        {
            UpdateAdorner();
        }

        private void OnFocusChanged(object? sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateAdorner();
        }

        private void OnScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            UpdateAdorner();
        }

        private void OnLayoutUpdated(object? sender, EventArgs e)
        {
            // LayoutUpdated fires after every layout pass, so without this flag each pass would
            // remeasure every selected cell; only a pass that follows an update is acted on.
            if (!_layoutDirty)
            {
                return;
            }

            _layoutDirty = false;
            UpdateAdorner();
        }

        private void UpdateAdorner()
        {
            if (!_isInitialized)
            {
                return;
            }

            // Loaded 시점에 AdornerLayer가 아직 없을 수 있으므로
            // _adornerLayer가 null이면 갱신 시 다시 시도한다.
            _adornerLayer ??= AdornerLayer.GetAdornerLayer(_dataGrid);
            if (_adornerLayer == null)
            {
                return;
            }

            // With nothing selected, the adorner is removed from the layer entirely rather than
            // drawn empty.
            if (_dataGrid.SelectedCells.Count == 0)
            {
                HideAdorner();
                return;
            }

            var selectionBounds = GetSelectionBounds();

            // This is empty when no selected cell has a realized container, for example when every
            // selected row has been scrolled out of a virtualized view.
            if (selectionBounds == Rect.Empty)
            {
                HideAdorner();
                return;
            }

            var currentCellBounds = Rect.Empty;
            // The current-cell border appears only while keyboard focus is inside the grid, so a
            // grid without focus shows at most the selection outline.
            if (_dataGrid.IsKeyboardFocusWithin)
            {
                var currentCell = _dataGrid.CurrentCell;
                if (currentCell.IsValid)
                {
                    currentCellBounds = GetCellBounds(currentCell);
                }
            }

            if (_adorner == null)
            {
                _adorner = new SelectionBorderAdorner(_dataGrid);
                _adornerLayer.Add(_adorner);
            }

            // A single selected cell gets no selection outline. For example, one selected cell in
            // a focused grid draws only the 2-pixel current-cell rectangle, while two or more
            // selected cells draw both borders.
            var isMultiCell = _dataGrid.SelectedCells.Count > 1;
            _adorner.Update(isMultiCell ? selectionBounds : Rect.Empty, currentCellBounds);

            // 행 가상화로 인한 스크롤 중 셀 컨테이너 지연 생성을 대비해
            // 실제 레이아웃 완료 후 한 번 더 갱신한다.
            _layoutDirty = true;
        }

        private Rect GetSelectionBounds()
        {
            var minBounds = Rect.Empty;
            foreach (var cellInfo in _dataGrid.SelectedCells)
            {
                var bounds = GetCellBounds(cellInfo);
                if (bounds == Rect.Empty)
                {
                    continue;
                }

                // Unions the bounds of the realized cells. For example, cells at (0,0,100,20) and
                // (100,20,80,20) give (0,0,180,40). Cells without a container were skipped above,
                // so the outline spans only the generated rows.
                minBounds = minBounds == Rect.Empty ? bounds : Rect.Union(minBounds, bounds);
            }

            return minBounds;
        }

        /// <summary>
        /// Returns Rect.Empty whenever the row or cell container is not generated, and callers
        /// treat that as nothing to draw.
        /// </summary>
        private Rect GetCellBounds(DataGridCellInfo cellInfo)
        {
            if (cellInfo.Column == null)
            {
                return Rect.Empty;
            }

            var row = _dataGrid.ItemContainerGenerator.ContainerFromItem(cellInfo.Item) as DataGridRow;
            if (row == null)
            {
                return Rect.Empty;
            }

            var presenter = FindVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null)
            {
                return Rect.Empty;
            }

            // The cells presenter's generator is indexed by position in Columns, not by display
            // order.
            var index = _dataGrid.Columns.IndexOf(cellInfo.Column);
            var cell = presenter.ItemContainerGenerator.ContainerFromIndex(index) as DataGridCell;
            if (cell == null)
            {
                return Rect.Empty;
            }

            // Translating the cell's top-left corner into grid coordinates puts the rectangle in
            // the adorner's own space, because the adorner adorns the grid itself.
            var offset = cell.TransformToAncestor(_dataGrid).Transform(new Point(0, 0));
            return new Rect(offset, new Size(cell.ActualWidth, cell.ActualHeight));
        }

        /// <summary>
        /// 지정된 타입의 시각적 자식 요소를 재귀적으로 찾아 반환한다.
        /// </summary>
        /// <typeparam name="T">찾을 자식 요소의 타입</typeparam>
        /// <param name="parent">탐색을 시작할 부모 의존성 객체</param>
        /// <returns>첫 번째로 발견된 지정 타입의 자식 요소, 없으면 null</returns>
        private static T? FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                {
                    return match;
                }
                var descendant = FindVisualChild<T>(child);
                if (descendant != null)
                {
                    return descendant;
                }
            }
            return null;
        }

        /// <summary>
        /// Clearing _adorner makes the next UpdateAdorner create and add a fresh adorner instead of
        /// reusing the removed one.
        /// </summary>
        private void HideAdorner()
        {
            if (_adorner != null && _adornerLayer != null)
            {
                _adornerLayer.Remove(_adorner);
                _adorner = null;
            }
        }

        public void Dispose()
        {
            // This runs before _adornerLayer is cleared, because HideAdorner needs the layer to
            // remove the adorner.
            HideAdorner();

            if (_isInitialized)
            {
                _dataGrid.SelectedCellsChanged -= OnSelectedCellsChanged;
                _dataGrid.CurrentCellChanged -= OnCurrentCellChanged;
                _dataGrid.IsKeyboardFocusWithinChanged -= OnFocusChanged;
                _dataGrid.LayoutUpdated -= OnLayoutUpdated;
                _dataGrid.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
            }

            // Resetting these lets a later Initialize on this instance look up the layer and
            // subscribe again.
            _adornerLayer = null;
            _isInitialized = false;
        }
    }

    private sealed class SelectionBorderAdorner : Adorner
    {
        private Rect _selectionBounds;
        private Rect _currentCellBounds;
        private readonly Pen _selectionPen;
        private readonly Pen _focusPen;

        public SelectionBorderAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // The adorner is not hit-testable, so clicks on the drawn borders reach the cells
            // beneath it.
            IsHitTestVisible = false;

            // An alpha of 96 out of 255 makes the 1-pixel selection outline translucent, while the
            // current-cell pen is opaque and 2 pixels wide. The brushes and pens are frozen, so
            // they stay read-only for the adorner's lifetime.
            var borderBrash = new SolidColorBrush(Color.FromArgb(96, 128, 0, 128));
            borderBrash.Freeze();
            _selectionPen = new Pen(borderBrash, 1);
            _selectionPen.Freeze();

            var focusBrash = new SolidColorBrush(Color.FromRgb(128, 0, 128));
            focusBrash.Freeze();
            _focusPen = new Pen(focusBrash, 2);
            _focusPen.Freeze();
        }

        public void Update(Rect selectionBounds, Rect currentCellBounds)
        {
            _selectionBounds = selectionBounds;
            _currentCellBounds = currentCellBounds;
            // Schedules OnRender with the new rectangles; an empty rectangle leaves its border
            // undrawn.
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Selection Border
            if (_selectionBounds != Rect.Empty)
            {
                drawingContext.DrawRectangle(null, _selectionPen, _selectionBounds);
            }

            // Focus Border (Current Cell)
            if (_currentCellBounds != Rect.Empty)
            {
                drawingContext.DrawRectangle(null, _focusPen, _currentCellBounds);
            }
        }
    }
}
