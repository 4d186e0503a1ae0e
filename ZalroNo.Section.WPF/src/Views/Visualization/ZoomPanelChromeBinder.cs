using System;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ReactiveUI;
using Serilog;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// Wires a <see cref="ZoomControlPanel"/> instance into a host view's viewport state +
/// pop-out / copy triggers.
///
/// The function takes the host view (<paramref name="view"/>), the panel, and the
/// bordered element and label used when copying the preview to the clipboard.
/// </summary>
internal static class ZoomPanelChromeBinder
{
    /// <summary>
    /// Every subscription made here goes into d, so disposing d unhooks all panel events and
    /// view-model observers together.
    /// </summary>
    public static void Bind(
        CompositeDisposable d,
        ReactiveUserControl<SectionVisualizationViewModel> view,
        ZoomControlPanel panel,
        Border copyTarget,
        string copyLabel)
    {
        // Viewport.ZoomLevel -> panel.ZoomScale.
        view.WhenAnyValue(x => x.ViewModel!.Viewport.ZoomLevel)
            .Subscribe(v => panel.ZoomScale = v)
            .DisposeWith(d);

        // The adapter drops the sender so the stream carries only the requested scale. A request
        // while ViewModel is null is dropped. SetZoomLevel's resulting ZoomLevel change flows back
        // into panel.ZoomScale through the subscription above.
        Observable.FromEvent<EventHandler<double>, double>(
                h => (_, v) => h(v),
                h => panel.ZoomScaleRequested += h,
                h => panel.ZoomScaleRequested -= h)
            .Subscribe(scale => view.ViewModel?.Viewport.SetZoomLevel(scale))
            .DisposeWith(d);

        // Viewport.IsAutoZoomEnabled -> panel.IsAutoZoomEnabled.
        view.WhenAnyValue(x => x.ViewModel!.Viewport.IsAutoZoomEnabled)
            .Subscribe(v => panel.IsAutoZoomEnabled = v)
            .DisposeWith(d);

        // User-driven Auto-toggle: panel.AutoZoomToggled -> Viewport (panel owns its state).
        Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                h => panel.AutoZoomToggled += h,
                h => panel.AutoZoomToggled -= h)
            .Subscribe(_ => view.ViewModel!.Viewport.IsAutoZoomEnabled = panel.IsAutoZoomEnabled)
            .DisposeWith(d);

        // Zoom button events -> ViewportViewModel commands.
        Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(
                h => (_, e) => h(e),
                h => panel.ZoomInClicked += h,
                h => panel.ZoomInClicked -= h)
            .Subscribe(_ => view.ViewModel?.Viewport.ZoomInCommand.Execute().Subscribe())
            .DisposeWith(d);

        // ReactiveCommand.Execute() does nothing until subscribed, so the trailing Subscribe() is
        // what runs the command. That inner subscription is not added to d.
        Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(
                h => (_, e) => h(e),
                h => panel.ZoomOutClicked += h,
                h => panel.ZoomOutClicked -= h)
            .Subscribe(_ => view.ViewModel?.Viewport.ZoomOutCommand.Execute().Subscribe())
            .DisposeWith(d);

        Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(
                h => (_, e) => h(e),
                h => panel.ZoomExtentsClicked += h,
                h => panel.ZoomExtentsClicked -= h)
            .Subscribe(_ => view.ViewModel?.Viewport.ZoomExtentsCommand.Execute().Subscribe())
            .DisposeWith(d);

        // Pop-out is passed as an action so the copy/pop-out wiring needs no view model; with
        // ViewModel null the click does nothing.
        WireCopyAndPopOut(d, panel, copyTarget, copyLabel,
            () => view.ViewModel?.PopOutCommand.Execute().Subscribe());
    }

    /// <summary>
    /// Copy + pop-out wiring used by <see cref="Bind"/>.
    /// </summary>
    public static void WireCopyAndPopOut(
        CompositeDisposable d,
        ZoomControlPanel panel,
        Border copyTarget,
        string copyLabel,
        Action popOut)
    {
        // The panel itself is the toast anchor, so the confirmation appears next to the zoom
        // toolbar.
        Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(
                h => (_, e) => h(e),
                h => panel.CopyClicked += h,
                h => panel.CopyClicked -= h)
            .Subscribe(_ => CopyPreviewToClipboard(copyTarget, copyLabel, panel))
            .DisposeWith(d);

        Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(
                h => (_, e) => h(e),
                h => panel.PopOutClicked += h,
                h => panel.PopOutClicked -= h)
            .Subscribe(_ => popOut())
            .DisposeWith(d);
    }

    /// <summary>
    /// Render the bordered preview element to a bitmap and place it on the clipboard,
    /// surfacing a transient toast anchored to the trigger button on success.
    /// </summary>
    public static void CopyPreviewToClipboard(Border border, string label, FrameworkElement triggerButton)
    {
        // The toast is shown only when CopyToClipboard reports success; a false result shows
        // nothing here.
        if (ClipboardHelper.CopyToClipboard(border))
        {
            AnchoredToastHelper.Show($"Copied {label} to clipboard", triggerButton, ToastType.Info);
        }
    }
}
