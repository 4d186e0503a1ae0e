/*
 * Draws an animated dashed rectangle around a DataGrid's selected rows after Ctrl+C or Ctrl+X and
 * removes it on Ctrl+V or Esc. A static dictionary maps each enabled grid to a CopyState, which
 * holds the grid's adorner layer and the current MarchingAntsAdorner. The entry is created on
 * enable or Loaded, and disposed and removed on Unloaded or disable. The adorner advances its dash
 * offset on every rendering frame until StopAnimation detaches it, which HideCopySelection does
 * before removing it from the layer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalroNo.UI.Behaviors;

/// <summary>
/// DataGrid复制高亮行为 - 复制瞬间显示动态虚线框，粘贴或按Esc时隐藏
/// </summary>
public static class DataGridCopyBehavior
{
    public static readonly DependencyProperty EnableCopyHighlightProperty =
        DependencyProperty.RegisterAttached("EnableCopyHighlight", typeof(bool), typeof(DataGridCopyBehavior),
            new PropertyMetadata(false, OnEnableCopyHighlightChanged));

    public static bool GetEnableCopyHighlight(DependencyObject obj)
        => (bool)obj.GetValue(EnableCopyHighlightProperty);

    public static void SetEnableCopyHighlight(DependencyObject obj, bool value)
        => obj.SetValue(EnableCopyHighlightProperty, value);

    // 状态存储
    private static readonly Dictionary<DataGrid, CopyState> _states = new();

    private static void OnEnableCopyHighlightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            // The adorner layer is not looked up here; Initialize fetches it on Loaded or on the
            // first show.
            _states[dataGrid] = new CopyState(dataGrid);

            dataGrid.PreviewKeyDown += OnPreviewKeyDown;
            dataGrid.Loaded += OnDataGridLoaded;
            dataGrid.Unloaded += OnDataGridUnloaded;
        }
        else
        {
            dataGrid.PreviewKeyDown -= OnPreviewKeyDown;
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
            if (!_states.TryGetValue(dataGrid, out var state))
            {
                state = new CopyState(dataGrid);
                _states[dataGrid] = state;
            }

            state.Initialize();
        }
    }

    private static void OnDataGridUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is DataGrid dataGrid && _states.TryGetValue(dataGrid, out var state))
        {
            // Unload resets the state and drops the entry; a later Loaded creates it again.
            state.Dispose();
            _states.Remove(dataGrid);
        }
    }

    /// <summary>
    /// No branch sets e.Handled, so the grid's own copy, cut and paste handling still runs.
    /// </summary>
    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (sender is not DataGrid dataGrid || !_states.TryGetValue(dataGrid, out var state))
        {
            return;
        }

        // 按Esc隐藏框
        if (e.Key == Key.Escape)
        {
            state.HideCopySelection();
            return;
        }

        // 检测Ctrl+C / Ctrl+X复制
        if (Keyboard.Modifiers == ModifierKeys.Control)
        {
            // The show is queued at Input priority so it runs after this key event has finished
            // routing. Modifiers must equal Control exactly, so Ctrl+Shift+C is ignored, while Esc
            // above works with any modifiers.
            if (e.Key == Key.C || e.Key == Key.X)
            {
                // 直接在Dispatcher中执行，避免async void异常
                dataGrid.Dispatcher.BeginInvoke(() => state.ShowCopySelection(), System.Windows.Threading.DispatcherPriority.Input);
            }
            else if (e.Key == Key.V)
            {
                // 粘贴时隐藏框
                state.HideCopySelection();
            }
        }
    }

    /// <summary>
    /// DataGrid复制状态管理 - 避免静态事件处理器
    /// </summary>
    private sealed class CopyState : IDisposable
    {
        private readonly DataGrid _dataGrid;
        private MarchingAntsAdorner? _adorner;
        private AdornerLayer? _adornerLayer;
        private bool _isInitialized;

        public CopyState(DataGrid dataGrid)
        {
            _dataGrid = dataGrid;
        }

        public void Initialize()
        {
            // Repeat calls do nothing until Dispose resets the flag; a null layer is still
            // recorded as initialized, and ShowCopySelection then returns without drawing.
            if (_isInitialized)
            {
                return;
            }

            _adornerLayer = AdornerLayer.GetAdornerLayer(_dataGrid);
            _isInitialized = true;
        }

        /// <summary>
        /// 显示复制选择区域（瞬间显示虚线框）
        /// </summary>
        public void ShowCopySelection()
        {
            if (!_isInitialized)
            {
                Initialize();
            }

            if (_adornerLayer is null)
            {
                return;
            }

            // Clearing first keeps at most one adorner per grid, so a repeated copy replaces the
            // box instead of stacking a second one.
            HideCopySelection();

            var bounds = GetSelectionBounds();
            if (bounds == Rect.Empty)
            {
                return;
            }

            _adorner = new MarchingAntsAdorner(_dataGrid, bounds);
            _adornerLayer.Add(_adorner);
        }

        /// <summary>
        /// 隐藏复制选择区域（按Esc或粘贴时调用）
        /// </summary>
        public void HideCopySelection()
        {
            if (_adorner is not null && _adornerLayer is not null)
            {
                _adorner.StopAnimation();
                _adornerLayer.Remove(_adorner);
                _adorner = null;
            }
        }

        /// <summary>
        /// 获取所有选中行的边界矩形
        /// </summary>
        private Rect GetSelectionBounds()
        {
            if (_dataGrid.SelectedItems.Count == 0)
            {
                return Rect.Empty;
            }

            // 使用ItemContainerGenerator获取行实际位置
            double minY = double.MaxValue;
            double maxY = 0;

            // Only rows with a generated container are measured; selected rows scrolled out of a
            // virtualized view have none and are left out. Example: selected rows at Y 30 and 90,
            // each 20 high, give Rect(0, 30, grid width, 80).
            foreach (var item in _dataGrid.SelectedItems)
            {
                if (_dataGrid.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
                {
                    var position = row.TransformToAncestor(_dataGrid).Transform(new Point(0, 0));
                    minY = Math.Min(minY, position.Y);
                    maxY = Math.Max(maxY, position.Y + row.ActualHeight);
                }
            }

            // No selected row had a container, so there is nothing on screen to outline.
            if (minY == double.MaxValue)
            {
                return Rect.Empty;
            }

            var height = maxY - minY;
            // The box spans the full grid width, whichever columns the selection covers.
            return new Rect(0, minY, _dataGrid.ActualWidth, height);
        }

        public void Dispose()
        {
            HideCopySelection();
            _adornerLayer = null;
            // Resetting the flag makes the next Initialize fetch the adorner layer again.
            _isInitialized = false;
        }
    }

    /// <summary>
    /// 动态虚线蚂蚁行进动画装饰器
    /// </summary>
    private sealed class MarchingAntsAdorner : Adorner
    {
        private readonly Rect _bounds;
        private readonly Brush _brush;
        private double _dashOffset;
        private DateTime _lastUpdate;
        private const double AnimationSpeed = 12; // 蚂蚁行进速度(像素/秒)

        /// <summary>
        /// Construction starts the animation at once and needs AccentFillColorDefaultBrush in
        /// application resources; FindResource throws if the key is missing.
        /// </summary>
        public MarchingAntsAdorner(UIElement adornedElement, Rect bounds)
            : base(adornedElement)
        {
            _bounds = bounds;
            // Clicks pass through the box to the grid underneath.
            IsHitTestVisible = false;

            // 使用主题的AccentFillColorDefaultBrush
            _brush = (Brush)Application.Current.FindResource("AccentFillColorDefaultBrush");
            // The first frame's elapsed time is measured from construction.
            _lastUpdate = DateTime.Now;

            // 启动动画
            CompositionTarget.Rendering += OnRendering;
        }

        private void OnRendering(object? sender, EventArgs e)
        {
            // 计算距上一帧的时间差
            var now = DateTime.Now;
            // The offset grows by real elapsed time rather than by a fixed step per frame, so
            // speed does not depend on frame rate; at 60 frames per second each frame adds about
            // 12 × 0.0167 ≈ 0.2.
            var elapsed = (now - _lastUpdate).TotalSeconds;
            _lastUpdate = now;

            // 更新虚线偏移：每秒移动AnimationSpeed像素
            _dashOffset += AnimationSpeed * elapsed;

            // 循环：dash变化时重置，保持连续移动效果
            if (_dashOffset >= 6)
            {
                // 6 is one dash plus one gap of the 4, 2 pattern, so subtracting it leaves the
                // drawn pattern unchanged; for example 5.9 + 0.2 = 6.1 becomes 0.1.
                _dashOffset -= 6;
            }

            InvalidateVisual();
        }

        public void StopAnimation()
        {
            // CompositionTarget.Rendering is static and keeps this adorner reachable through its
            // handler, so without this call a removed adorner would still be invalidated every
            // frame.
            CompositionTarget.Rendering -= OnRendering;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A new pen is built on each render so the current dash offset is used.
            var pen = new Pen(_brush, 2)
            {
                DashStyle = new DashStyle([4, 2], _dashOffset)
            };

            drawingContext.DrawRectangle(null, pen, _bounds);
        }
    }
}
