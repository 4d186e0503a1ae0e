/*
 * Builds a small themed card with an accent bar, an icon and the message inside a WPF Popup placed
 * above a target element, and closes it after two seconds. The popup and timer live in static
 * fields shared by every call, so only one toast is tracked at a time, and Show first closes any
 * earlier one at once. SubscribeCopyToast turns a popup's CopyCompleted event into Show calls
 * through Rx. HideCurrent stops the timer and either fades the popup out or closes it immediately.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using ZalroNo.Desktop.Animations;
using ZalroNo.Desktop.Controls;
using Wpf.Ui.Controls;
using TextBlock = System.Windows.Controls.TextBlock;

namespace ZalroNo.Desktop.Notifications;

/// <summary>
/// Shows an anchored toast near a UI element using a WPF Popup.
/// Use for contextual feedback near buttons (e.g., "Copied!" near the copy button).
/// Auto-dismisses after 2 seconds with fade-out.
/// </summary>
public static class AnchoredToastHelper
{
    /// <summary>
    /// Holds the most recently shown toast so that the next Show or the timer can close it; it is
    /// null when no toast is tracked.
    /// </summary>
    private static Popup? _currentPopup;
    private static DispatcherTimer? _hideTimer;

    public static void Show(string message, FrameworkElement nearElement, ToastType type = ToastType.Success)
    {
        // A null or not-yet-loaded target returns before anything is built, and any earlier toast
        // is left as it is.
        if (nearElement is null || !nearElement.IsLoaded) return;

        // Cancel any previous pending toast
        HideCurrent(instant: true);

        // Success and Warning each get their own icon and brush; every other type falls to the
        // info icon with the attention brush.
        var (icon, accentBrush) = type switch
        {
            ToastType.Success => (SymbolRegular.Checkmark24, (Brush)Application.Current.FindResource("SystemFillColorSuccessBrush")),
            ToastType.Warning => (SymbolRegular.ErrorCircle24, (Brush)Application.Current.FindResource("SystemFillColorCautionBrush")),
            _ => (SymbolRegular.Info24, (Brush)Application.Current.FindResource("SystemFillColorAttentionBrush")),
        };

        // Build toast content: accent bar + icon + text
        var accentBar = new Border
        {
            Width = 3,
            HorizontalAlignment = HorizontalAlignment.Left,
            Background = accentBrush,
            CornerRadius = new CornerRadius(6, 0, 0, 6),
        };

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(14, 10, 14, 10),
            Children =
            {
                new SymbolIcon
                {
                    Symbol = icon,
                    FontSize = 14,
                    Foreground = accentBrush,
                    Margin = new Thickness(0, 0, 8, 0),
                },
                new TextBlock
                {
                    Text = message,
                    FontSize = 12,
                    Foreground = (Brush)Application.Current.FindResource("TextFillColorPrimaryBrush"),
                    VerticalAlignment = VerticalAlignment.Center,
                },
            },
        };

        var toast = new Border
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
                Color = Colors.Black,
            },
            Child = new Grid { Children = { accentBar, content } },
        };

        // Use a child Border with RenderTransform for entrance animation
        var animTarget = new Border { Child = toast };
        animTarget.RenderTransform = new System.Windows.Media.TranslateTransform(0, 0);

        // StaysOpen is true, so clicking elsewhere does not close the toast; closing depends on
        // the timer or on the next Show.
        _currentPopup = new Popup
        {
            Child = animTarget,
            AllowsTransparency = true,
            StaysOpen = true,
            IsOpen = false,
            Placement = PlacementMode.Custom,
            PlacementTarget = nearElement,
            CustomPopupPlacementCallback = AboveElementPlacement,
        };

        _currentPopup.IsOpen = true;

        // Entrance animation: slide up 20px + fade in
        if (!AnimationHelper.IsReducedMotion)
        {
            animTarget.Opacity = 0;
            AnimationHelper.PlayEntrance(animTarget, 20, AnimationHelper.Normal);
        }

        // Auto-dismiss after 2 seconds with fade-out
        _hideTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        _hideTimer.Tick += (_, _) =>
        {
            _hideTimer.Stop();
            HideCurrent(false);
        };
        _hideTimer.Start();
    }

    /// <summary>
    /// Subscribes to a <see cref="CalculationInfoPopup"/>'s <see cref="CalculationInfoPopup.CopyCompleted"/> event
    /// and shows an anchored toast when it fires.
    /// </summary>
    public static IDisposable SubscribeCopyToast(CalculationInfoPopup popup)
    {
        ArgumentNullException.ThrowIfNull(popup);
        // The conversion lambda adapts Rx's single-argument handler to the (sender, args)
        // delegate. Disposing the returned handle detaches from CopyCompleted.
        return Observable
            .FromEvent<EventHandler, System.EventArgs>(
                h => (s, e) => h(e),
                h => popup.CopyCompleted += h,
                h => popup.CopyCompleted -= h)
            .Subscribe(
                _ => Show("Copied to clipboard", popup.CopyButton, ToastType.Success));
    }
    /// <summary>
    /// Offsets are relative to the target. Example: a 100px-wide target and a 60x30 popup give x =
    /// 20 and y = -38, so the popup is centred over the target with an 8px gap above its top edge.
    /// </summary>
    private static CustomPopupPlacement[] AboveElementPlacement(System.Windows.Size popupSize, System.Windows.Size targetSize, System.Windows.Point offset)
    {
        double x = (targetSize.Width - popupSize.Width) / 2;
        double y = -popupSize.Height - 8; // 8px gap above the element
        return [new CustomPopupPlacement(new System.Windows.Point(x, y), PopupPrimaryAxis.Horizontal)];
    }

    /// <summary>
    /// With instant true, or when motion is reduced, the popup closes at once and no fade runs.
    /// </summary>
    private static void HideCurrent(bool instant)
    {
        _hideTimer?.Stop();
        _hideTimer = null;

        if (_currentPopup is null) return;

        // Fade out, then close the popup when the animation completes
        if (!instant && !AnimationHelper.IsReducedMotion && _currentPopup.Child is UIElement child)
        {
            // The local copy is needed because the field is cleared below before the fade ends.
            // The Completed handler must close this popup, not one that a later Show has stored in
            // the field.
            var popup = _currentPopup;
            var fadeOut = AnimationHelper.FadeOut(AnimationHelper.Normal);
            fadeOut.Completed += (_, _) => popup.IsOpen = false;
            child.BeginAnimation(UIElement.OpacityProperty, fadeOut);
        }
        else
        {
            _currentPopup.IsOpen = false;
        }

        // The field is cleared in both branches, so a new Show can start while an old toast is
        // still fading out.
        _currentPopup = null;
    }
}
