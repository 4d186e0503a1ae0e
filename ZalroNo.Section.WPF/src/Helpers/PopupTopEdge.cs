using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Keeps a popup's top edge where it opened while its child's height changes:
/// once the popup has laid out, the child's height is taken, and each later
/// size change shifts the vertical offset by the difference. Closing the popup
/// resets the offset.
/// </summary>
public static class PopupTopEdge {
	public static IDisposable Hold(Popup popup) {
		// Child must be a FrameworkElement, or this cast throws.
		var content = (FrameworkElement)popup.Child;
		bool shown = false;
		double? openedHeight = null;
		// Size changes before the opened height is taken are skipped. Later ones set offset = new
		// height − opened height, e.g. 300 → 360 gives 60.
		return new CompositeDisposable(
			Observable.FromEventPattern(h => popup.Opened += h, h => popup.Opened -= h).Subscribe(_ => {
				shown = true;
				// Loaded priority reads the height after layout. The shown check drops the reading
				// if the popup closed before it ran.
				popup.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => { if (shown) openedHeight = content.ActualHeight; }));
			}),
			Observable.FromEventPattern(h => popup.Closed += h, h => popup.Closed -= h).Subscribe(_ => {
				shown = false;
				openedHeight = null;
				popup.VerticalOffset = 0;
			}),
			Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
					h => content.SizeChanged += h, h => content.SizeChanged -= h)
				.Where(_ => openedHeight is not null)
				.Subscribe(e => popup.VerticalOffset = e.EventArgs.NewSize.Height - openedHeight!.Value));
	}
}
