/*
 * Shows one short-lived card at a time in a popup above a given element. Show builds an
 * icon-and-text card, opens it in a popup positioned by AboveElementPlacement, and starts a
 * two-second timer that calls HideCurrent. The two static fields track the live popup and its
 * timer, so each new Show first closes the previous popup instantly and stops its timer.
 * SubscribeCopyToast routes a CalculationInfoPopup's copy event into Show. HideCurrent either
 * closes the popup at once or fades its content out and closes it when the fade completes.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using ZalroNo.Desktop.Animations;
using ZalroNo.Desktop.Controls;
using ZalroNo.UI.Controls;
using JetBrains.Annotations;

namespace ZalroNo.Desktop.Notifications;

/// <summary>
/// Provides anchored toast notifications for inline UI feedback.
/// Shows a small popup near a target element (e.g., copy button) that auto-dismisses.
/// </summary>
[PublicAPI]
public static class AnchoredToastHelper
{
    /// <summary>
    /// Set by Show and cleared by HideCurrent. On the fade path it is cleared before the fade
    /// finishes, so a popup that is still fading is no longer tracked here.
    /// </summary>
    private static Popup? _currentPopup;
    private static DispatcherTimer? _hideTimer;

    /// <summary>
    /// Shows an anchored toast notification near the specified element.
    /// Previous toast is dismissed immediately.
    /// </summary>
    public static void Show(string message, FrameworkElement nearElement, ToastType type = ToastType.Success)
    {
        // A null or not-yet-loaded element produces no toast and leaves any current toast
        // untouched.
        if (nearElement is not { IsLoaded: true })
        {
            return;
        }

        // The previous popup closes with no fade and its timer is stopped. Without this, its
        // pending Tick, which reads the static field, could close the new toast early.
        HideCurrent(instant: true);

        // The same brush colours both the icon and the 3px accent bar on the card's left edge.
        var (iconGeometry, iconBrush) = type switch
        {
            ToastType.Success => (
                Icons.Checkmark,
                (Brush)Application.Current.FindResource("SystemFillColorSuccessBrush")),
            ToastType.Warning => (
                Icons.Warning,
                (Brush)Application.Current.FindResource("SystemFillColorCautionBrush")),
            ToastType.Info => (
                Icons.Info,
                (Brush)Application.Current.FindResource("SystemFillColorAttentionBrush"))
        };

        var icon = Icons.Draw(iconGeometry, iconBrush, 14);
        icon.Margin = new Thickness(0, 0, 8, 0);

        var card = new Border
        {
            Background = (Brush)Application.Current.FindResource("CardBackgroundFillColorDefaultBrush"),
            BorderBrush = (Brush)Application.Current.FindResource("ControlStrokeColorDefaultBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                BlurRadius = 12,
                ShadowDepth = 4,
                Opacity = 0.15,
                Color = Colors.Black
            },
            Child = new Grid
            {
                Children =
                {
                    // Accent bar
                    new Border
                    {
                        Width = 3,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Background = iconBrush,
                        CornerRadius = new CornerRadius(6, 0, 0, 6)
                    },
                    // Content
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Margin = new Thickness(14, 10, 14, 10),
                        Children =
                        {
                            icon,
                            new TextBlock
                            {
                                Text = message,
                                FontSize = 12,
                                Foreground = (Brush)Application.Current.FindResource("TextFillColorPrimaryBrush"),
                                VerticalAlignment = VerticalAlignment.Center
                            }
                        }
                    }
                }
            }
        };

        // Wrap in border carrying the entrance transform
        var wrapper = new Border
        {
            Child = card,
            RenderTransform = new TranslateTransform(0, 0)
        };

        // Custom placement hands positioning to AboveElementPlacement. StaysOpen keeps the popup
        // open when focus or clicks move elsewhere, so only the timer or the next Show closes it.
        _currentPopup = new Popup
        {
            Child = wrapper,
            AllowsTransparency = true,
            StaysOpen = true,
            IsOpen = false,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Custom,
            PlacementTarget = nearElement,
            CustomPopupPlacementCallback = AboveElementPlacement
        };

        _currentPopup.IsOpen = true;

        // Under reduced motion the wrapper appears at full opacity with no entrance animation.
        // Otherwise its opacity starts at 0 before PlayEntrance is applied.
        if (!AnimationHelper.IsReducedMotion)
        {
            wrapper.Opacity = 0;
            AnimationHelper.PlayEntrance(wrapper);
        }

        // Auto-dismiss
        _hideTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(2)
        };
        // The handler reads the static field when it fires. HideCurrent then stops and clears the
        // timer again, and takes the fade path because instant defaults to false.
        _hideTimer.Tick += (_, _) =>
        {
            _hideTimer.Stop();
            HideCurrent();
        };
        _hideTimer.Start();
    }

    /// <summary>
    /// Subscribes to the popup's <c>CopyCompleted</c> event and shows a toast
    /// near the popup's <c>CopyButton</c> each time it fires.
    /// Dispose the returned <see cref="IDisposable"/> to unsubscribe.
    /// </summary>
    /// <param name="popup">The <see cref="CalculationInfoPopup"/> instance to attach to.</param>
    public static IDisposable SubscribeCopyToast(this CalculationInfoPopup popup)
    {
        ArgumentNullException.ThrowIfNull(popup);

        // The conversion lambda adapts the observer's Action<EventArgs> into an EventHandler, so
        // each CopyCompleted raise pushes its EventArgs. Subscribing adds the handler and
        // disposing removes it. CopyButton is read on each event, not when subscribing.
        return Observable
            .FromEvent<EventHandler, EventArgs>(
                h => (_, e) => h(e),
                h => popup.CopyCompleted += h,
                h => popup.CopyCompleted -= h)
            .Subscribe(_ => Show("Copied to clipboard", popup.CopyButton));
    }

    /// <summary>
    /// Offsets are relative to the target's top-left corner. Example: a 40-wide target and a 120×36
    /// popup give x = (40 − 120) / 2 = −40 and y = −36 − 8 = −44. That centres the popup
    /// horizontally with an 8px gap above the target.
    /// </summary>
    private static CustomPopupPlacement[] AboveElementPlacement(Size popupSize, Size targetSize, Point offset)
    {
        var x = (targetSize.Width - popupSize.Width) / 2;
        var y = -popupSize.Height - 8; // 8px above target
        return
        [
            new CustomPopupPlacement(new Point(x, y), System.Windows.Controls.Primitives.PopupPrimaryAxis.Vertical)
        ];
    }

    /// <summary>
    /// Stopping and clearing the timer first means no pending Tick runs after a manual or replacing
    /// hide.
    /// </summary>
    private static void HideCurrent(bool instant = false)
    {
        _hideTimer?.Stop();
        _hideTimer = null;

        if (_currentPopup == null)
        {
            return;
        }

        if (instant || AnimationHelper.IsReducedMotion)
        {
            _currentPopup.IsOpen = false;
            _currentPopup = null;
            return;
        }

        // With no child there is nothing to fade, so the popup just closes.
        if (_currentPopup.Child is not { } child)
        {
            _currentPopup.IsOpen = false;
            _currentPopup = null;
            return;
        }

        // The local copy lets the Completed handler close this popup even though the field is
        // cleared right away and may be replaced by a later Show before the fade ends.
        var popup = _currentPopup;
        var fadeOut = AnimationHelper.FadeOut();
        fadeOut.Completed += (_, _) => popup.IsOpen = false;
        child.BeginAnimation(UIElement.OpacityProperty, fadeOut);
        _currentPopup = null;
    }
}
