/*
 * Wires a section tab view's canvas, inline edit popup and editor controls to the bar-interaction
 * part of its view model through Rx subscriptions. Bind fills the overlay item sources, turns
 * canvas clicks into selection changes, samples mouse moves into hover hit tests, chooses the
 * cursor and shows a header for multi-bar edits. It then calls BindInlineEditMenu, which places,
 * opens and closes the inline popup and binds its controls. Every subscription and binding goes
 * into the caller's CompositeDisposable, so disposing it removes all wiring and also closes the
 * popup. The view model is dereferenced without a null check at the start, so it must be set
 * before Bind runs.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Visualization;

internal static class BarInteractionBinder
{
    public static void Bind(
        CompositeDisposable d,
        SectionTabView view,
        SectionViewportController viewport)
    {
        // This instance is captured once. Later event handlers re-read view.ViewModel and
        // null-check it, but the inline-menu bindings and the diameter write-back use this
        // captured object.
        var vm = view.ViewModel;

        view.HighlightedBarsItemsControl.ItemsSource = vm.BarInteraction.HighlightedBars;
        view.HoveredBarsItemsControl.ItemsSource = vm.BarInteraction.HoveredBars;
        view.OutOfBoundsItemsControl.ItemsSource = vm.BarInteraction.OutOfBoundsPieces;

        // The Preview (tunnelling) event reaches the canvas before any child element under the
        // pointer. Because the handler marks it handled, children do not get ordinary click
        // handling for bar clicks.
        view.SectionCanvas.Events().PreviewMouseLeftButtonDown
            .Subscribe(args => OnSectionCanvasMouseDown(view, args))
            .DisposeWith(d);

        // Hover updates are skipped while the viewport is panning.
        view.VisualizationBorder.Events().MouseMove
            .Where(_ => !viewport.IsPanning)
            // Trailing sample at ~60 Hz (last move in each 16ms window) so hover stays responsive
            // but recompiles don't run on every OS-level move event.
            .Sample(TimeSpan.FromMilliseconds(16))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(args =>
            {
                var pos = args.GetPosition(view.SectionCanvas);
                // HitTestBar yields null when no bar is under the point, which clears the hover.
                view.ViewModel!.BarInteraction.HoveredBarId =
                    view.ViewModel.BarInteraction.HitTestBar(pos.X, pos.Y);
            })
            .DisposeWith(d);

        // Hover is cleared on leave because no further sampled moves arrive once the pointer is
        // outside the border.
        view.VisualizationBorder.Events().MouseLeave
            .Subscribe(_ =>
            {
                if (view.ViewModel is not null)
                    view.ViewModel.BarInteraction.HoveredBarId = null;
            })
            .DisposeWith(d);

        // Arrow by default; Hand while panning or over a bar. The event is marked handled.
        view.VisualizationBorder.Events().QueryCursor
            .Subscribe(args =>
            {
                if (view.ViewModel is null)
                    return;

                Cursor cursor = Cursors.Arrow;
                // The panning check comes first, so no hit test runs during a pan.
                if (viewport.IsPanning)
                {
                    cursor = Cursors.Hand;
                }
                else
                {
                    var pos = args.GetPosition(view.SectionCanvas);
                    if (view.ViewModel.BarInteraction.HitTestBar(pos.X, pos.Y) is not null)
                        cursor = Cursors.Hand;
                }

                args.Cursor = cursor;
                args.Handled = true;
            })
            .DisposeWith(d);

        view.WhenAnyValue(x => x.ViewModel!.BarInteraction.SelectedBarCount)
            .Subscribe(count =>
            {
                // The header is shown only for two or more bars. For example, a count of 3 shows
                // "Editing 3 bars", while 0 or 1 collapses the header and leaves the old text in
                // place.
                if (count > 1)
                {
                    view.InlineEditCountText.Text = $"Editing {count} bars";
                    view.InlineEditCountHeader.Visibility = Visibility.Visible;
                }
                else
                {
                    view.InlineEditCountHeader.Visibility = Visibility.Collapsed;
                }
            })
            .DisposeWith(d);

        BindInlineEditMenu(d, view, vm);
    }

    /// <summary>
    /// Drives the inline bar edit popup (diameter, position and Remove).
    /// </summary>
    private static void BindInlineEditMenu(
        CompositeDisposable d,
        SectionTabView view,
        SectionVisualizationViewModel vm)
    {
        // Move the placement anchor when the VM recomputes. If the popup is open, nudge
        // HorizontalOffset by a sub-pixel (0.001 → back) to force it to re-position.
        view.WhenAnyValue(x => x.ViewModel!.BarInteraction.InlineMenuAnchorX,
                x => x.ViewModel!.BarInteraction.InlineMenuAnchorY,
                (x, y) => (x, y))
            .Subscribe(p =>
            {
                Canvas.SetLeft(view.InlineEditAnchor, p.x);
                Canvas.SetTop(view.InlineEditAnchor, p.y);

                if (!view.InlineEditPopup.IsOpen)
                    return;

                // The nudge is deferred to Render priority so that the anchor's new Canvas
                // position has been laid out before the popup re-positions.
                view.Dispatcher.BeginInvoke(() =>
                {
                    view.InlineEditAnchor.UpdateLayout();
                    var original = view.InlineEditPopup.HorizontalOffset;
                    view.InlineEditPopup.HorizontalOffset = original + 0.001;
                    view.InlineEditPopup.HorizontalOffset = original;
                }, DispatcherPriority.Render);
            })
            .DisposeWith(d);

        // GetWindow returns null when the view is not yet hosted in a window. In that case the
        // host is treated as always active. Otherwise StartWith seeds the current IsActive, so
        // CombineLatest can emit before any Activated or Deactivated event.
        var host = System.Windows.Window.GetWindow(view);
        IObservable<bool> hostActive = host is null
            ? Observable.Return(true)
            : Observable.Merge(
                host.Events().Activated.Select(_ => true),
                host.Events().Deactivated.Select(_ => false)).StartWith(host.IsActive);

        IObservable<bool> hostVisible = view.Events().IsVisibleChanged
            .Select(_ => view.IsVisible)
            .StartWith(view.IsVisible);

        // The popup is open only while the view model asks for it, the host window is active and
        // the view is visible. Deactivating the window or hiding the tab closes it, and restoring
        // both reopens it. DistinctUntilChanged avoids repeated open or close calls.
        view.WhenAnyValue(x => x.ViewModel!.BarInteraction.IsInlineMenuOpen)
            .CombineLatest(
                hostActive,
                hostVisible,
                (menu, active, visible) => menu && active && visible)
            .DistinctUntilChanged()
            .Subscribe(open => SetInlineMenuOpen(view, open))
            .DisposeWith(d);

        // Close the diameter dropdown and the popup on teardown.
        Disposable.Create(() => SetInlineMenuOpen(view, false))
            .DisposeWith(d);

        view.BindCommand(vm, x => x.BarInteraction.RemoveSelectedBarsCommand, v => v.InlineRemoveButton)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.BarInteraction.InlineRemoveLabel, v => v.InlineRemoveLabel.Text)
            .DisposeWith(d);

        // The combo box follows the offers and text streams, and user edits are written back to
        // the captured view model's DiameterText.
        BarDiameterComboBoxBinding.Bind(
                view.InlineDiameterBox,
                view.WhenAnyValue(x => x.ViewModel!.BarInteraction.DiameterOffers),
                view.WhenAnyValue(x => x.ViewModel!.BarInteraction.DiameterText),
                text => vm.BarInteraction.DiameterText = text)
            .DisposeWith(d);

        view.Bind(vm, x => x.BarInteraction.InlineMenuY, v => v.InlineYBox.Value).DisposeWith(d);
        view.Bind(vm, x => x.BarInteraction.InlineMenuZ, v => v.InlineZBox.Value).DisposeWith(d);

        view.InlineYBox.SubscribeMouseWheel().DisposeWith(d);
        view.InlineZBox.SubscribeMouseWheel().DisposeWith(d);

        // The Y and Z editors appear only for a single selection. With several bars selected, only
        // diameter and Remove are offered.
        view.WhenAnyValue(x => x.ViewModel!.BarInteraction.IsInlineSingleSelection)
            .Subscribe(single =>
            {
                var vis = single.ToVisibility();
                view.InlineYLabel.Visibility = vis;
                view.InlineYBox.Visibility = vis;
                view.InlineZLabel.Visibility = vis;
                view.InlineZBox.Visibility = vis;
            })
            .DisposeWith(d);

        view.WhenAnyValue(x => x.ViewModel!.BarInteraction.IsInlineDiameterMixed)
            .Subscribe(mixed =>
                view.InlineDiameterVariesText.Visibility = mixed.ToVisibility())
            .DisposeWith(d);
    }

    private static void SetInlineMenuOpen(SectionTabView view, bool open)
    {
        // When closing, the diameter dropdown is shut before the popup. Opening leaves the
        // dropdown's state untouched.
        if (!open)
            view.InlineDiameterBox.IsDropDownOpen = false;

        view.InlineEditPopup.IsOpen = open;
    }

    /// <summary>
    /// Click on the Section canvas toggles the bar at that point (or clears the selection on
    /// empty canvas) and marks the event handled.
    /// </summary>
    private static void OnSectionCanvasMouseDown(
        SectionTabView view,
        MouseButtonEventArgs e)
    {
        var vm = view.ViewModel;
        if (vm is null) return;

        // Ignore clicks on the force-arrow label chip.
        if (ForceArrowLabelDrag.IsLabelChipClick(e.OriginalSource))
            return;

        var pos = e.GetPosition(view.SectionCanvas);
        var hit = vm.BarInteraction.HitTestBar(pos.X, pos.Y);
        if (hit is null)
        {
            // Clicking empty canvas clears the selection.
            vm.BarInteraction.ClearBarSelection();
        }
        else
            vm.BarInteraction.ToggleBarSelection(hit.Value);
        // The click is marked handled in both cases, including the empty-canvas clear.
        e.Handled = true;
    }
}
