/*
 * Shows messages from a toast service as cards in ToastStack, each card dismissing itself after a
 * timer. Bind subscribes to the service's Messages on the main-thread scheduler and replaces any
 * earlier subscription, while Unbind or unloading drops it. For each message, OnToastRequested
 * builds a card with CreateToast, adds it to the stack, plays an entrance unless reduced motion is
 * on, and starts a timer. Either the timer tick or a click on the action button stops that timer
 * and calls DismissToast, which fades the card out and then removes it.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using ZalroNo.Desktop.Animations;
using ZalroNo.Desktop.Notifications;
using ZalroNo.UI.Controls;
using ReactiveUI;

namespace ZalroNo.Desktop.Controls;

public partial class ToastContainer : UserControl
{
    /// <summary>
    /// Auto-dismiss delays: a toast with an action stays 8 s, a plain one 3 s.
    /// </summary>
    public static readonly TimeSpan PassiveDismissDelay = TimeSpan.FromSeconds(3);
    public static readonly TimeSpan ActionableDismissDelay = TimeSpan.FromSeconds(8);

    /// <summary>
    /// Subscription to the bound service's messages; null while unbound.
    /// </summary>
    private IDisposable? _subscription;

    public ToastContainer()
    {
        InitializeComponent();
        // Unloading drops the subscription, so no cards are added to a control that has left the
        // tree.
        Unloaded += (_, _) => Unbind();
    }

    public void Bind(IToastService service)
    {
        // Unbinding first means a repeat Bind, or a Bind to another service, leaves one live
        // subscription, so each message yields one card.
        Unbind();
        // ObserveOn moves delivery to the UI thread, because the handler creates WPF elements and
        // adds them to the stack.
        _subscription = service.Messages.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(OnToastRequested);
    }

    public void Unbind()
    {
        _subscription?.Dispose();
        _subscription = null;
    }

    private void OnToastRequested(ToastMessage message)
    {
        var timer = new DispatcherTimer { Interval = message.Action is null ? PassiveDismissDelay : ActionableDismissDelay };
        // The variable is declared before CreateToast so the click callback can capture it; the
        // callback only runs after a click, when it already holds the built card.
        Border? toast = null;
        toast = CreateToast(message, () =>
        {
            timer.Stop();
            DismissToast(toast!);
        });
        ToastStack.Children.Add(toast);
        // Under reduced motion the card just appears; otherwise it fades in while rising 20 px
        // into place over the 250 ms Expand duration.
        if (!AnimationHelper.IsReducedMotion)
        {
            toast.Opacity = 0;
            toast.RenderTransform = new TranslateTransform();
            AnimationHelper.PlayEntrance(toast, fromY: 20, duration: AnimationHelper.Expand);
        }
        timer.Tick += (_, _) =>
        {
            // Stopping the timer makes the tick fire only once.
            timer.Stop();
            DismissToast(toast);
        };
        timer.Start();
    }

    private void DismissToast(Border toast)
    {
        // A card that is no longer in the stack is left alone, so a late tick or click does
        // nothing.
        if (!ToastStack.Children.Contains(toast))
        {
            return;
        }
        // With reduced motion the card is removed at once, with no fade.
        if (AnimationHelper.IsReducedMotion)
        {
            ToastStack.Children.Remove(toast);
            return;
        }
        var exit = AnimationHelper.FadeOut(AnimationHelper.Slow);
        // Removal waits for the 200 ms Slow fade to complete, so the card stays in the stack until
        // it is invisible.
        exit.Completed += (_, _) => ToastStack.Children.Remove(toast);
        toast.BeginAnimation(OpacityProperty, exit);
    }

    private static Border CreateToast(ToastMessage message, Action onActionInvoked)
    {
        // Each ToastType maps to an icon and its color; any other value throws
        // ArgumentOutOfRangeException.
        var (icon, color) = message.Type switch
        {
            ToastType.Success => (Icons.CheckmarkCircle, Color.FromRgb(14, 107, 14)),
            ToastType.Warning => (Icons.Warning, Color.FromRgb(160, 96, 0)),
            ToastType.Info => (Icons.Info, Color.FromRgb(0, 90, 158)),
            ToastType.Error => (Icons.ErrorCircle, Color.FromRgb(209, 52, 56)),
            _ => throw new ArgumentOutOfRangeException(nameof(message)),
        };
        var iconBrush = new SolidColorBrush(color);
        // A frozen brush is read-only and can be shared by the drawn icon without change tracking.
        iconBrush.Freeze();
        var icon16 = Icons.Draw(icon, iconBrush, 16);
        icon16.VerticalAlignment = VerticalAlignment.Center;
        icon16.Margin = new Thickness(0, 0, 10, 0);
        var text = new TextBlock
        {
            Text = message.Text,
            FontSize = 13,
            Foreground = (Brush)Application.Current.FindResource("TextFillColorPrimaryBrush"),
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            // No explicit width: the toast sizes to its text and only wraps once text exceeds the
            // 240px cap — so a 1-line message renders as one line instead of being forced narrow.
            MaxWidth = 240,
        };
        var stack = new StackPanel { Orientation = Orientation.Horizontal };
        stack.Children.Add(icon16);
        stack.Children.Add(text);
        // A message with an action gets a button after its text; otherwise a fixed "just now"
        // label takes that slot.
        stack.Children.Add(message.Action is { } action
            ? ActionButton(action, onActionInvoked)
            : new TextBlock
            {
                Text = "just now",
                FontSize = 11,
                Foreground = (Brush)Application.Current.FindResource("TextFillColorTertiaryBrush"),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0),
            });
        // Cards without an action are not hit-test visible, so clicks pass through them to what
        // lies beneath.
        return new Border
        {
            Background = (Brush)Application.Current.FindResource("CardBackgroundFillColorDefaultBrush"),
            BorderBrush = (Brush)Application.Current.FindResource("ControlStrokeColorDefaultBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = (CornerRadius)Application.Current.FindResource("RadiusMD"),
            Effect = (Effect)Application.Current.FindResource("ElevationMed"),
            Padding = new Thickness(14, 10, 14, 10),
            Margin = new Thickness(0, 6, 0, 0),
            MaxWidth = 320,
            HorizontalAlignment = HorizontalAlignment.Right,
            IsHitTestVisible = message.Action != null,
            Child = stack,
        };
    }

    private static Button ActionButton(ToastAction action, Action onActionInvoked)
    {
        var button = new Button
        {
            Content = action.Label,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 0, 0),
        };
        // A resource reference keeps the style resolved dynamically, so it follows later changes
        // to TertiaryButtonStyle.
        button.SetResourceReference(StyleProperty, "TertiaryButtonStyle");
        button.Click += (_, _) =>
        {
            // The card is dismissed and its timer stopped before the action itself runs.
            onActionInvoked();
            action.Perform();
        };
        return button;
    }
}
