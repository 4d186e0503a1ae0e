using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.Core.Visualization.StrainForce;
using ReactiveUI;
using ReactiveMarbles.ObservableEvents;
using ZalroNo.Section.WPF.ViewModels.Visualization;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// Pan and zoom for the strain–force diagram. The pan/zoom frame (a Canvas)
/// holds the diagram.
/// </summary>
internal static class StrainForceViewportBinder
{
    static public void Bind(CompositeDisposable d, StrainForceTabView view)
    {
        // ViewModel must already be set, because its viewport is read here.
        var vm = view.ViewModel;
        var viewport = vm.StrainForceViewport;
        var border = view.StrainForceBorder;
        var frame = view.StrainForcePanZoomContainer;
        var panel = view.StrainForceZoomPanel;

        var drag = new DragState();

        // A zoom change re-anchors the frame at the viewbox corner.
        view.WhenAnyValue(x => x.ViewModel.StrainForceViewport.Zoom)
            .Subscribe(_ => StrainForceDiagramLayout.RebuildIfNeeded(view))
            .DisposeWith(d);

        // The frame is empty until the layout engine has drawn, and pan bounds
        // need the finished layout — so re-anchor once the drawing lands. The
        // withheld rebuild after a settings change can land after this, so the
        // final artwork is sure to be re-anchored.
        view.WhenAnyValue(x => x.ViewModel.State, x => x.ViewModel.IsOnScreen)
            .Where(tuple => tuple.Item1 is StrainForceDiagramState.Drawn && tuple.Item2)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => view.Dispatcher.InvokeAsync(() => StrainForceDiagramLayout.RebuildIfNeeded(view),
                                                        System.Windows.Threading.DispatcherPriority.Loaded))
            .DisposeWith(d);

        // Resizing the diagram shifts the zoom window's origin, so the drawing
        // is re-anchored there, as does any change in size or visibility of the
        // info chip and the zoom panel chrome.
        border.Events().SizeChanged
            .Subscribe(_ => StrainForceDiagramLayout.RebuildIfNeeded(view))
            .DisposeWith(d);

        Observable.Merge(
            view.DiagramInfoChip.Events().SizeChanged.Select(_ => Unit.Default),
            view.DiagramInfoChip.Events().IsVisibleChanged.Select(_ => Unit.Default),
            panel.ChromeBounds.Events().SizeChanged.Select(_ => Unit.Default),
            panel.ChromeBounds.Events().IsVisibleChanged.Select(_ => Unit.Default))
            .Subscribe(_ => StrainForceDiagramLayout.RebuildIfNeeded(view))
            .DisposeWith(d);

        // Pan.
        view.WhenAnyValue(x => x.ViewModel.StrainForceViewport.PanX, x => x.ViewModel.StrainForceViewport.PanY)
            .Subscribe(_ => StrainForceDiagramLayout.ApplyPan(view))
            .DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.StrainForceViewport.Zoom)
            .Subscribe(z => border.Cursor = z > 1.0
                                            ? Cursors.SizeAll : null)
            .DisposeWith(d);

        // Cursor-anchored zoom with the mouse wheel.
        border.Events().MouseWheel.Subscribe(e =>
        {
            if (vm.State is not StrainForceDiagramState.Drawn) return;
            // The anchor is taken in frame coordinates, so the point under the cursor stays put as
            // the zoom changes.
            var mouse = e.GetPosition(frame);
            // One wheel notch scales zoom by 1.2, and the opposite notch by 1/1.2, so in then out
            // returns to the same zoom (1.2 × 1/1.2 = 1). A zero Delta counts as zoom-out.
            double factor = e.Delta > 0 ? 1.2 : 1.0 / 1.2;
            viewport.ZoomAt(mouse.X, mouse.Y, factor);
            e.Handled = true;
        }).DisposeWith(d);

        // Drag-pan — enabled only while zoomed in past the window.
        border.Events().MouseLeftButtonDown.Subscribe(e =>
            {
                // Below or at zoom 1 there is nothing to pan, so the press is left unhandled. This
                // matches the cursor rule above.
                if (viewport.Zoom <= 1.0) return;
                drag.Active = true;
                drag.Last = e.GetPosition(border);
                border.CaptureMouse();
                view.StrainForcePanIndicator.Visibility = Visibility.Visible;
                e.Handled = true;
            }).DisposeWith(d);
        border.Events().MouseMove.Where(_ => drag.Active).Subscribe(e =>
            {
                var p = e.GetPosition(border);
                viewport.PanBy(p.X - drag.Last.X, p.Y - drag.Last.Y);
                // Last moves with each step, so each move pans by the change since the previous
                // event rather than since the press.
                drag.Last = p;
            }).DisposeWith(d);
        border.Events().MouseLeftButtonUp.Subscribe(e => { EndDrag(); e.Handled = true; }).DisposeWith(d);
        // While the mouse is captured, leaving the border keeps the drag going. The drag ends here
        // only if capture was lost some other way.
        border.Events().MouseLeave.Subscribe(_ => { if (drag.Active && !border.IsMouseCaptured) EndDrag(); }).DisposeWith(d);

        // Zoom control panel.
        view.WhenAnyValue(x => x.ViewModel.StrainForceViewport.Zoom).Subscribe(z => panel.ZoomScale = z).DisposeWith(d);

        var showing = view.WhenAnyValue(x => x.ViewModel.State)
                          .Select(state => state is StrainForceDiagramState.Drawn);

        showing.Subscribe(showing => panel.IsZoomEnabled = showing).DisposeWith(d);
        // WhenAnyValue emits its current value first, so CombineLatest yields an enabled state at
        // once.
        view.WhenAnyValue(x => x.ViewModel.StrainForceViewport.CanFit)
            .CombineLatest(showing, (canFit, showing) => canFit && showing)
            .Subscribe(enabled => panel.IsFitEnabled = enabled)
            .DisposeWith(d);

        // Execute returns a cold observable, so the command runs only once it is subscribed.
        FromPanelEvent(h => panel.ZoomInClicked += h, h => panel.ZoomInClicked -= h)
            .Subscribe(_ => viewport.ZoomInCommand.Execute().Subscribe())
            .DisposeWith(d);
        FromPanelEvent(h => panel.ZoomOutClicked += h, h => panel.ZoomOutClicked -= h)
            .Subscribe(_ => viewport.ZoomOutCommand.Execute().Subscribe())
            .DisposeWith(d);
        FromPanelEvent(h => panel.ZoomExtentsClicked += h, h => panel.ZoomExtentsClicked -= h)
            .Subscribe(_ => viewport.FitCommand.Execute().Subscribe())
            .DisposeWith(d);
        System.Reactive.Linq.Observable
            .FromEvent<EventHandler<double>, double>(h => (_, value) => h(value), h => panel.ZoomScaleRequested += h, h => panel.ZoomScaleRequested -= h)
            .Subscribe(viewport.SetZoom)
            .DisposeWith(d);

        void EndDrag()
        {
            if (!drag.Active) return;
            // Clearing Active before releasing capture means any handler raised by the release
            // sees the drag as already ended and does not run EndDrag again.
            drag.Active = false;
            border.ReleaseMouseCapture();
            view.StrainForcePanIndicator.Visibility = Visibility.Collapsed;
        }
    }

    static internal IObservable<RoutedEventArgs> FromPanelEvent(Action<RoutedEventHandler> add, Action<RoutedEventHandler> remove) =>
        System.Reactive.Linq.Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(h => (_, e) => h(e), add, remove);

    /// <summary>
    /// One instance is shared by every drag handler of a single Bind call. Last is in border
    /// coordinates.
    /// </summary>
    private sealed class DragState
    {
        public bool Active;
        public Point Last;
    }
}
