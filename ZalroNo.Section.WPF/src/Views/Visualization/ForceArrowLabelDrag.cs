using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalroNo.Section.WPF.Helpers;
using ReactiveMarbles.ObservableEvents;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// Drag interaction for the force-arrow label chips. Press captures the chip's current
/// label position; the pointer movement maps directly to section units:
/// <c>label = start + pointer − pointer₀</c>. Escape restores the pre-drag state;
/// the chip's context menu resets it to its default placement.
/// </summary>
/// <remarks>
/// The canvas captures the mouse on press, so the drag's mouse events go to the canvas
/// for the whole drag.
/// </remarks>
internal sealed class ForceArrowLabelDrag(SectionTabView view)
{

    /// <summary>Id of the arrow label chip under drag; <see langword="null"/> when not dragging.</summary>
    private string? _draggingLabelId;

    /// <summary>Press point in canvas space; drag deltas add to the chip's start position.</summary>
    private System.Windows.Point _dragStartSectionPos;

    /// <summary>The chip's effective label position at press — Escape restores it.</summary>
    private ZalroNo.Section.Core.Models.Point2D _dragStartLabelPos;

    /// <summary>Whether an override existed at press; <see langword="false"/> means Escape just drops the override.</summary>
    private bool _dragStartHadOverride;

    /// <summary>Subscriptions live as long as the view is bound.</summary>
    public void Bind(CompositeDisposable d)
    {
        view.SectionCanvas.Events().MouseMove
            .Where(_ => _draggingLabelId is not null)
            .Subscribe(OnDragMove)
            .DisposeWith(d);
        view.SectionCanvas.Events().MouseLeftButtonUp
            .Where(_ => _draggingLabelId is not null)
            .Subscribe(_ => End())
            .DisposeWith(d);
        // Losing capture without MouseUp (focus loss, window deactivation)
        // would strand the chip and an OverrideCursor — end the drag as a plain drop.
        view.SectionCanvas.Events().LostMouseCapture
            .Where(_ => _draggingLabelId is not null)
            .Subscribe(_ => End())
            .DisposeWith(d);

        // Escape cancels only while a drag is in progress.
        if (Window.GetWindow(view) is { } window)
        {
            // This is hooked on the window so that Escape is seen whatever element has keyboard
            // focus.
            window.Events().PreviewKeyDown
                .Where(e => _draggingLabelId is not null && e.Key == Key.Escape)
                .Subscribe(e =>
                {
                    Cancel();
                    // Handling the preview stops Escape from reaching any other key handler in the
                    // window.
                    e.Handled = true;
                })
                .DisposeWith(d);
        }
    }

    /// <summary>Press on a label chip: capture the pointer and remember the start position.</summary>
    public void Begin(object sender, MouseButtonEventArgs e)
    {
        // Presses without an ArrowVisual that has a non-empty Id are left unhandled, so other
        // handlers still see them.
        if (sender is not FrameworkElement { DataContext: ZalroNo.Section.Core.Visualization.ArrowVisual arrow } ||
            string.IsNullOrEmpty(arrow.Id) ||
            view.ViewModel is not { } vm)
        {
            return;
        }

        // The id is set first because every drag subscription filters on it being non-null.
        _draggingLabelId = arrow.Id;
        _dragStartSectionPos = e.GetPosition(view.SectionCanvas);
        _dragStartLabelPos = arrow.LabelPosition;
        _dragStartHadOverride = vm.HasForceArrowLabelOverride(arrow.Id);
        // With the canvas capturing, moves and the release still arrive when the pointer leaves
        // the chip.
        view.SectionCanvas.CaptureMouse();
        Mouse.OverrideCursor = Cursors.SizeAll;
        // Marking the press handled keeps it from travelling on to other handlers.
        e.Handled = true;
    }

    private void OnDragMove(MouseEventArgs e)
    {
        if (_draggingLabelId is null || view.ViewModel is not { } vm)
        {
            return;
        }

        // Button released without a MouseUp reaching us: end, don't stick.
        if (e.LeftButton != MouseButtonState.Pressed)
        {
            End();
            return;
        }

        // The delta is always measured from the press point, not the previous move, so no rounding
        // drift builds up. Example: press (100, 50), pointer (112, 47), label start (20, 30) gives
        // label (32, 27).
        var pos = e.GetPosition(view.SectionCanvas);
        var deltaX = pos.X - _dragStartSectionPos.X;
        var deltaY = pos.Y - _dragStartSectionPos.Y;
        vm.SetForceArrowLabelOverride(
            _draggingLabelId,
            new ZalroNo.Section.Core.Models.Point2D(
                _dragStartLabelPos.X + deltaX,
                _dragStartLabelPos.Y + deltaY));
    }

    /// <summary>
    /// This can run from mouse-up, lost capture, a released button or Cancel. The capture check and
    /// plain resets keep a repeated call without effect.
    /// </summary>
    private void End()
    {
        if (Mouse.Captured == view.SectionCanvas)
        {
            view.SectionCanvas.ReleaseMouseCapture();
        }

        Mouse.OverrideCursor = null;
        _draggingLabelId = null;
    }

    /// <summary>Escape during drag: restore the press-time state, then end.</summary>
    private void Cancel()
    {
        if (_draggingLabelId is null || view.ViewModel is not { } vm)
        {
            return;
        }

        // Restoring the press-time position keeps an override that existed before the drag.
        if (_dragStartHadOverride)
        {
            vm.SetForceArrowLabelOverride(_draggingLabelId, _dragStartLabelPos);
        }
        else
        {
            // There was no override at press, so dropping it returns the chip to its default
            // placement.
            vm.ClearForceArrowLabelOverride(_draggingLabelId);
        }

        End();
    }

    /// <summary>Chip context-menu "Reset position": clear the chip's override, back to default.</summary>
    public void Reset(object sender, RoutedEventArgs e)
    {
        if (sender is not MenuItem { DataContext: ZalroNo.Section.Core.Visualization.ArrowVisual { Id: { Length: > 0 } arrowId } } ||
            view.ViewModel is not { } vm)
        {
            return;
        }

        vm.ClearForceArrowLabelOverride(arrowId);
        e.Handled = true;
    }

    /// <summary>
    /// Whether a press originated on a force-arrow label chip: checks the source and its
    /// ancestors for an element tagged <c>ForceArrowLabelChip</c>.
    /// </summary>
    public static bool IsLabelChipClick(object? source) =>
        ElementTree.SelfAndAncestors(source as DependencyObject)
            .Any(static el => el is FrameworkElement { Tag: "ForceArrowLabelChip" });
}
