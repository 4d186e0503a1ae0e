/*
 * Wires the mesh tab's toolbar buttons, and their overflow-menu twins, to the visualization view
 * model's viewport and pop-out command. Zoom level and percentage flow one way into the picker and
 * the overflow text, while the picker's zoom requests go back through SetZoomLevel. Each button
 * pair, plus the picker's fit request, is merged into one subscription that runs the matching
 * command. Every subscription is added to the given CompositeDisposable, so disposing it detaches
 * them all.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.WPF.Views.Visualization;

using ReactiveMarbles.ObservableEvents;

using ReactiveUI;

namespace ZalroNo.Section.WPF.Helpers;

internal static class MeshToolbarBinder {
	public static void Bind(CompositeDisposable d, MeshTabView view, SectionVisualizationViewModel host, Action<FrameworkElement> copyToClipboard) {
		view.OneWayBind(host, x => x.Viewport.ZoomLevel, v => v.MeshZoomPicker.ZoomScale).DisposeWith(d);
		view.OneWayBind(host, x => x.Viewport.ZoomPercentage, v => v.MeshOverflowZoomPercentText.Text).DisposeWith(d);
		// The sender is dropped, so only the requested scale reaches SetZoomLevel.
		Observable.FromEvent<EventHandler<double>, double>(h => (_, scale) => h(scale), h => view.MeshZoomPicker.ZoomRequested += h, h => view.MeshZoomPicker.ZoomRequested -= h)
			.Subscribe(host.Viewport.SetZoomLevel)
			.DisposeWith(d);
		// The main and overflow auto-zoom toggles are both bound to the same IsAutoZoomEnabled
		// flag.
		RefusedEditBinding.Bind<SectionVisualizationViewModel, MeshTabView, bool?>(view, host, x => x.Viewport.IsAutoZoomEnabled, v => v.MeshAutoZoomToggle.IsChecked).DisposeWith(d);
		RefusedEditBinding.Bind<SectionVisualizationViewModel, MeshTabView, bool?>(view, host, x => x.Viewport.IsAutoZoomEnabled, v => v.MeshOverflowAutoZoomToggle.IsChecked).DisposeWith(d);
		// Execute returns an observable that does nothing until subscribed, hence the inner
		// Subscribe.
		Observable.Merge(
				view.MeshZoomExtentsButton.Events().Click,
				view.MeshOverflowZoomExtentsButton.Events().Click,
				Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(h => (_, e) => h(e), h => view.MeshZoomPicker.FitRequested += h, h => view.MeshZoomPicker.FitRequested -= h))
			.Subscribe(_ => host.Viewport.ZoomExtentsCommand.Execute().Subscribe())
			.DisposeWith(d);
		Observable.Merge(view.MeshZoomInButton.Events().Click, view.MeshOverflowZoomInButton.Events().Click)
			.Subscribe(_ => host.Viewport.ZoomInCommand.Execute().Subscribe())
			.DisposeWith(d);
		Observable.Merge(view.MeshZoomOutButton.Events().Click, view.MeshOverflowZoomOutButton.Events().Click)
			.Subscribe(_ => host.Viewport.ZoomOutCommand.Execute().Subscribe())
			.DisposeWith(d);
		Observable.Merge(view.MeshPopOutButton.Events().Click, view.MeshOverflowPopOutButton.Events().Click)
			.Subscribe(_ => host.PopOutCommand.Execute().Subscribe())
			.DisposeWith(d);
		// Each copy button passes itself to copyToClipboard.
		view.MeshCopyButton.Events().Click.Subscribe(_ => copyToClipboard(view.MeshCopyButton)).DisposeWith(d);
		view.MeshOverflowCopyButton.Events().Click.Subscribe(_ => copyToClipboard(view.MeshOverflowCopyButton)).DisposeWith(d);
	}
}
