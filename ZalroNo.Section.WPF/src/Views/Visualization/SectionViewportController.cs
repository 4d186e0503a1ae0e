/*
 * Handles mouse zoom and panning for the section preview tabs, and runs the automatic fit of the
 * section into view. Bind subscribes to wheel, button, move and leave events on the shared tab
 * borders. A wheel turn zooms the view model's viewport around the cursor. A left press starts a
 * pan that follows the pointer until release. The pan handlers share the active border, the
 * indicator and the last position. RequestFit merges calls into one dispatcher callback. That
 * callback lays out, centres the canvases, measures the overlay panels as obstacles and animates
 * the viewport to the solved zoom and pan.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.Core.ViewModels.Visualization;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ReactiveMarbles.ObservableEvents;
using Serilog;

namespace ZalroNo.Section.WPF.Views.Visualization;

internal sealed class SectionViewportController
{
    /// <summary>
    /// Pixel margin passed to SectionFitMath.Solve as its breathing margin.
    /// </summary>
    private const double BreathingMarginPx = 8.0;

    private readonly SectionVisualizationView _view;
    private readonly SectionPreviewChrome _chrome;

    /// <summary>
    /// Border-relative position of the previous move, so each move pans only by the increment since
    /// then.
    /// </summary>
    private Point _lastPanPosition;
    private bool _isPanning;
    private Border? _activePanningBorder;
    private FrameworkElement? _activePanIndicator;

    /// <summary>
    /// Only the latest list is kept, and the flag limits the queue to one solve callback at a time.
    /// </summary>
    private IReadOnlyList<GatedFitItem>? _pendingFitItems;
    private bool _fitSolveScheduled;

    public SectionViewportController(SectionVisualizationView view)
    {
        _view = view;
        _chrome = SectionPreviewChrome.For(view);
    }

    public bool IsPanning => _isPanning;

    public void Bind(System.Reactive.Disposables.CompositeDisposable d)
    {
        // Subscriptions go to the borders present when Bind runs, and every one is disposed with
        // d.
        var interactionTabs = _chrome.SharedViewportTabs.Select(tab => tab.Border).ToArray();
        interactionTabs.Select(b => b.Events().MouseWheel).Merge()
            .Subscribe(HandleMouseWheel).DisposeWith(d);
        // The event is paired with its border so HandleMouseDown knows which element to capture
        // and measure against.
        interactionTabs.Select(b => b.Events().MouseLeftButtonDown.Select(e => (e, b))).Merge()
            .Subscribe(t => HandleMouseDown(t.Item1, t.Item2)).DisposeWith(d);
        interactionTabs.Select(b => b.Events().MouseLeftButtonUp).Merge()
            .Subscribe(HandleMouseUp).DisposeWith(d);
        interactionTabs.Select(b => b.Events().MouseMove).Merge()
            .Where(_ => _isPanning).Subscribe(HandleMouseMove).DisposeWith(d);
        interactionTabs.Select(b => b.Events().MouseLeave).Merge()
            .Subscribe(HandleMouseLeave).DisposeWith(d);
    }

    /// <summary>
    /// Tabs lacking a container or canvas are skipped.
    /// </summary>
    public void CenterCanvases()
    {
        foreach (var tab in _chrome.All)
        {
            if (tab is null) continue;
            var container = tab.PanZoomContainer;
            if (container is null) continue;
            var canvas = tab.DrawingCanvas;
            if (canvas is null) continue;
            CenterCanvasIn(container, canvas);
        }
    }

    /// <summary>
    /// Offsets the canvas so the section rectangle sits at the container's centre. For example, an
    /// 800x600 container and a 200x100 section give left 300 and top 250. Nothing changes before
    /// layout or while the section size is zero or unknown.
    /// </summary>
    private void CenterCanvasIn(Canvas container, Canvas canvas)
    {
        if (container.ActualWidth <= 0 || container.ActualHeight <= 0) return;

        var containerCenterX = container.ActualWidth / 2.0;
        var containerCenterY = container.ActualHeight / 2.0;
        var sectionWidth = _view.ViewModel?.SectionWidth ?? 0d;
        var sectionHeight = _view.ViewModel?.SectionHeight ?? 0d;

        if (sectionWidth <= 0 || sectionHeight <= 0) return;

        Canvas.SetLeft(canvas, containerCenterX - sectionWidth / 2.0);
        Canvas.SetTop(canvas, containerCenterY - sectionHeight / 2.0);
    }

    private void HandleMouseWheel(MouseWheelEventArgs e)
    {
        if (_view.ViewModel is not { } vm) return;
        if (vm.SelectedTab is not { } previewTab) return;

        // Each event scales by 1.2 or by 1/1.2 (about 0.833) whatever the delta's size, and a zero
        // delta zooms out.
        double zoomFactor = e.Delta > 0 ? 1.2 : 1 / 1.2;

        var panZoomBorder = _chrome.For(previewTab).Border;
        var mousePosition = e.GetPosition(panZoomBorder);
        double centerX = panZoomBorder.ActualWidth / 2.0;
        double centerY = panZoomBorder.ActualHeight / 2.0;
        // ZoomAtPoint gets the cursor relative to the border's centre. For example, on a 400-wide
        // border, mouse x 300 becomes 100.
        var windowMouse = new Point(mousePosition.X - centerX, mousePosition.Y - centerY);

        vm.Viewport.ZoomAtPoint(new Point2D(windowMouse.X, windowMouse.Y), zoomFactor);
        e.Handled = true;
    }

    private void HandleMouseDown(MouseButtonEventArgs e, Border border)
    {
        if (_view.ViewModel is not { } vm) return;
        if (vm.SelectedTab is not { } previewTab) return;

        // Pressing on the Section tab first clears any bar selection.
        if (previewTab == SectionPreviewTab.Section)
            vm.BarInteraction.ClearBarSelection();

        _isPanning = true;
        _activePanningBorder = border;
        _lastPanPosition = e.GetPosition(border);
        // Capture keeps moves and the button-up arriving after the pointer leaves the border.
        border.CaptureMouse();

        _activePanIndicator = _chrome.For(previewTab).PanIndicator;
        if (_activePanIndicator is not null) _activePanIndicator.Visibility = Visibility.Visible;

        e.Handled = true;
    }

    private void HandleMouseUp(MouseButtonEventArgs e)
    {
        StopPanning();
        e.Handled = true;
    }

    private void HandleMouseMove(MouseEventArgs e)
    {
        if (!_isPanning || _view.ViewModel is null || _activePanningBorder is null) return;
        var currentPosition = e.GetPosition(_activePanningBorder);
        var delta = currentPosition - _lastPanPosition;
        _view.ViewModel.Viewport.PanBy(delta.X, delta.Y);
        _lastPanPosition = currentPosition;
    }

    private void HandleMouseLeave(MouseEventArgs _)
    {
        // While capture is held, leaving does not end the pan; only a lost capture does.
        if (_isPanning && _activePanningBorder is not null && !_activePanningBorder.IsMouseCaptured)
            StopPanning();
    }

    private void StopPanning()
    {
        _isPanning = false;
        // Capture is released before the border reference is cleared.
        _activePanningBorder?.ReleaseMouseCapture();
        if (_activePanIndicator is not null) _activePanIndicator.Visibility = Visibility.Collapsed;
        _activePanIndicator = null;
        _activePanningBorder = null;
    }

    public void RequestFit(IReadOnlyList<GatedFitItem> items)
    {
        // An empty list is ignored and does not replace pending items.
        if (items.Count == 0) return;

        _pendingFitItems = items;
        // Calls made before the callback runs only overwrite the items, so only the last list is
        // solved.
        if (_fitSolveScheduled) return;

        _fitSolveScheduled = true;
        // Loaded priority lets higher-priority dispatcher work run before the solve.
        _ = _view.Dispatcher.InvokeAsync(SolvePendingFit,
            System.Windows.Threading.DispatcherPriority.Loaded);
    }

    private void SolvePendingFit()
    {
        // The flag and pending items are cleared before any early return, so a later RequestFit
        // can schedule again.
        _fitSolveScheduled = false;
        var items = _pendingFitItems;
        _pendingFitItems = null;

        if (_view.ViewModel is not { } vm) return;
        if (vm.SelectedTab is not { } tab) return;
        if (items is null || items.Count == 0) return;

        var chrome = _chrome.For(tab);

        // Forces layout so the actual sizes used for centring and measuring are current.
        _view.UpdateLayout();
        CenterCanvases();

        // Prefers the pan-zoom container and falls back to the tab border.
        var viewport = (FrameworkElement?)chrome.PanZoomContainer ?? chrome.Border;
        if (viewport.ActualWidth <= 0 || viewport.ActualHeight <= 0) return;

        try
        {
            var obstacles = OverlayObstacles(chrome, viewport);
            var result = SectionFitMath.Solve(
                items,
                obstacles,
                viewport.ActualWidth,
                viewport.ActualHeight,
                vm.SectionWidth,
                vm.SectionHeight,
                BreathingMarginPx,
                SectionViewportViewModel.MinZoom,
                SectionViewportViewModel.MaxZoom);

            vm.Viewport.AnimateTo(result.Zoom, result.PanX, result.PanY);
        }
        catch (Exception ex)
        {
            // A failed solve leaves the viewport unchanged for this pass.
            Log.Error(ex, "Section preview auto-fit solve failed; skipping re-fit this pass");
        }
    }

    /// <summary>
    /// Each visible overlay panel with a size becomes a rectangle in viewport coordinates, through
    /// TranslatePoint of its top-left corner.
    /// </summary>
    private static List<Rect2D> OverlayObstacles(TabChrome chrome, FrameworkElement viewport)
    {
        var obstacles = new List<Rect2D>(4);
        Collect(chrome.InfoPanel);
        Collect(chrome.ZoomPanel);
        Collect(chrome.AxisIndicator);
        return obstacles;

        void Collect(FrameworkElement? element)
        {
            if (element is null || !element.IsVisible || element.ActualWidth <= 0 || element.ActualHeight <= 0) return;
            var origin = element.TranslatePoint(new Point(0, 0), viewport);
            obstacles.Add(new Rect2D(origin.X, origin.Y, element.ActualWidth, element.ActualHeight));
        }
    }
}
