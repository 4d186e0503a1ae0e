using System;
using System.Windows;
using System.Windows.Data;

using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Copies an <see cref="InfoPopupContainer"/>'s pinned flag into <see cref="IsPinnedProperty"/>.
/// When the flag turns true inside a <see cref="PinnedPopupWindow"/>, that window is placed
/// relative to the window that opened the container.
/// </summary>
public static class PopupPinTracker
{
    /// <summary>
    /// Whether the container is pinned. Binds two-way by default.
    /// </summary>
    public static readonly DependencyProperty IsPinnedProperty =
        DependencyProperty.RegisterAttached(
            "IsPinned", typeof(bool), typeof(PopupPinTracker),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <inheritdoc cref="IsPinnedProperty"/>
    public static bool GetIsPinned(DependencyObject o) => (bool)o.GetValue(IsPinnedProperty);

    /// <inheritdoc cref="IsPinnedProperty"/>
    public static void SetIsPinned(DependencyObject o, bool value) => o.SetValue(IsPinnedProperty, value);

    /// <summary>Whether the container's pinned flag is copied into <see cref="IsPinnedProperty"/>.</summary>
    public static readonly DependencyProperty TrackProperty =
        DependencyProperty.RegisterAttached("Track", typeof(bool), typeof(PopupPinTracker),
            new PropertyMetadata(false, OnTrackChanged));

    /// <inheritdoc cref="TrackProperty"/>
    public static bool GetTrack(DependencyObject o) => (bool)o.GetValue(TrackProperty);

    /// <inheritdoc cref="TrackProperty"/>
    public static void SetTrack(DependencyObject o, bool value) => o.SetValue(TrackProperty, value);

    /// <summary>
    /// Remembers the window that opened the container and turns tracking on.
    /// </summary>
    internal static void RememberOwner(InfoPopupContainer container, Window owner)
    {
        // The opener is held through a weak reference, so a container that outlives its opener
        // does not keep that window alive.
        container.SetValue(OpenerProperty, new WeakReference<Window>(owner));

        // A second call only replaces the opener. The binding made when tracking first turned on
        // stays in place.
        if (!GetTrack(container))
            SetTrack(container, true);
    }

    /// <summary>
    /// Binds the container's pinned flag one-way into the private mirror while tracking is on.
    /// </summary>
    private static void OnTrackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a container carries the pinned flag, so Track set on any other element does
        // nothing.
        if (d is not InfoPopupContainer container)
            return;

        // The mirror binding is one-way, so writes to IsPinned never reach the container's flag.
        // Clearing the binding returns Mirror to false; if it was true, OnMirrorChanged then sets
        // IsPinned to false too.
        if ((bool)e.NewValue)
            BindingOperations.SetBinding(container, MirrorProperty,
                new Binding
                {
                    Source = container,
                    Path = new PropertyPath(InfoPopupContainer.IsPinnedProperty),
                    Mode = BindingMode.OneWay
                });
        else
            BindingOperations.ClearBinding(container, MirrorProperty);
    }

    /// <summary>The container's pinned flag, copied here by a one-way binding.</summary>
    private static readonly DependencyProperty MirrorProperty =
        DependencyProperty.RegisterAttached("Mirror", typeof(bool), typeof(PopupPinTracker),
            new PropertyMetadata(false, OnMirrorChanged));

    /// <summary>The window that opened the container, held weakly.</summary>
    private static readonly DependencyProperty OpenerProperty =
        DependencyProperty.RegisterAttached("Opener", typeof(WeakReference<Window>), typeof(PopupPinTracker));

    /// <summary>
    /// Copies the mirrored flag into <see cref="IsPinnedProperty"/> and, when it turns true inside a
    /// pin window, places that window.
    /// </summary>
    private static void OnMirrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // IsPinned binds two-way by default, so a binding on it carries this value back to its
        // source.
        d.SetValue(IsPinnedProperty, e.NewValue);

        // Unpinning never moves the window. Placement happens only when the flag turns true inside
        // a pin window.
        if ((bool)e.NewValue && Window.GetWindow(d) is PinnedPopupWindow window)
            PlacePinnedWindow(d, window);
    }

    /// <summary>
    /// Gives the pin window the opener as its owner and places it at its current position.
    /// </summary>
    private static void PlacePinnedWindow(DependencyObject container, PinnedPopupWindow window)
    {
        // Read before Left and Top are overwritten below, so the handler added at the end gets the
        // window's original position.
        Point screenPoint = new Point(window.Left, window.Top);

        // If the opener has been collected or has no presentation source, the window gets no owner
        // and keeps its Left and Top.
        if (container.GetValue(OpenerProperty) is WeakReference<Window> owner
            && owner.TryGetTarget(out Window? ownerWindow)
            && PresentationSource.FromVisual(ownerWindow)?.CompositionTarget is { } compositionTarget)
        {
            window.Owner = ownerWindow;

            // The position is taken as device pixels and converted to device-independent units.
            Point placed = compositionTarget.TransformFromDevice.Transform(screenPoint);
            // At 150% scaling, a device point of (300, 150) becomes (200, 100).
            window.Left = placed.X;
            window.Top = placed.Y;
        }

        // SourceInitialized is raised once per window, when its handle is created. A window that
        // already has a handle does not run this.
        window.SourceInitialized += (_, _) => AwayFromCursor.PlaceAtScreenPoint(window, screenPoint);
    }
}
