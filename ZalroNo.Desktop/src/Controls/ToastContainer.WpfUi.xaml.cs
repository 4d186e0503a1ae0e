/*
 * Shows toast cards for messages from an IToastService. Bind subscribes to the service stream on
 * the UI thread, and each message becomes a card that is appended to ToastStack and slides in. A
 * one-shot timer then fades the card out and removes it three seconds later. Only one subscription
 * is held at a time: rebinding replaces it, and unloading the control drops it.
 */
using ZalroNo.Desktop.Animations;

using ZalroNo.Desktop.Notifications;

using ReactiveUI;

using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Wpf.Ui.Controls;
using TextBlock = System.Windows.Controls.TextBlock;

namespace ZalroNo.Desktop.Controls;

public partial class ToastContainer : UserControl
{
    private IDisposable? _subscription;

    public ToastContainer()
    {
        InitializeComponent();
        // Unloading disposes the subscription so the service stops pushing toasts into a detached
        // control.
        Unloaded += (_, _) => Unbind();
    }

    public void Bind(IToastService service)
    {
        // Dropping the previous subscription first keeps a second Bind from showing each toast
        // twice.
        Unbind();
        // Messages are moved onto the UI thread before OnToastRequested builds elements; the
        // message timestamp is not used.
        _subscription = service.Messages
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(msg => OnToastRequested(msg.Text, msg.Type));
    }

    public void Unbind()
    {
        _subscription?.Dispose();
        _subscription = null;
    }

    private void OnToastRequested(string message, ToastType type)
    {
        Border toast = CreateToast(message, type);
        _ = ToastStack.Children.Add(toast);

        if (!AnimationHelper.IsReducedMotion)
        {
            // The card is hidden and reset before the entrance, so it rises 20 px into place over
            // the 250 ms Expand span; with reduced motion it simply appears.
            toast.Opacity = 0;
            toast.RenderTransform = new TranslateTransform(0, 0);
            AnimationHelper.PlayEntrance(toast, fromY: 20, AnimationHelper.Expand);
        }

        // Auto-dismiss after 3 seconds
        var timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(3),
        };
        // Each toast has its own timer, which is stopped on the first tick so the toast is
        // dismissed only once.
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            DismissToast(toast);
        };
        timer.Start();
    }

    private void DismissToast(Border toast)
    {
        if (!ToastStack.Children.Contains(toast))
        {
            return;
        }

        if (AnimationHelper.IsReducedMotion)
        {
            ToastStack.Children.Remove(toast);
            return;
        }

        // The exit is a 200 ms opacity fade only, with no slide; the card leaves the stack when
        // the fade completes.
        DoubleAnimation fade = AnimationHelper.FadeOut(AnimationHelper.Slow);
        fade.Completed += (_, _) => ToastStack.Children.Remove(toast);
        toast.BeginAnimation(OpacityProperty, fade);
    }

    /// <summary>
    /// Success and Warning get their own icon and colour; Info and any other value fall through to
    /// the blue info icon.
    /// </summary>
    private static Border CreateToast(string message, ToastType type)
    {
        (SymbolRegular icon, Color fg) = type switch
        {
            ToastType.Success => (SymbolRegular.CheckmarkCircle20, Color.FromRgb(14, 107, 14)),
            ToastType.Warning => (SymbolRegular.Warning20, Color.FromRgb(160, 96, 0)),
            _ => (SymbolRegular.Info20, Color.FromRgb(0, 90, 158)),
        };

        var iconBrush = new SolidColorBrush(fg);
        iconBrush.Freeze();

        var iconElement = new SymbolIcon
        {
            Symbol = icon,
            FontSize = 16,
            Foreground = iconBrush,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0),
        };

        // Theme brushes are read once at creation, so a later theme switch does not recolour an
        // open toast.
        var textBlock = new TextBlock
        {
            Text = message,
            FontSize = 13,
            Foreground = (System.Windows.Media.Brush)Application.Current.FindResource("TextFillColorPrimaryBrush"),
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 240,
        };

        var timeText = new TextBlock
        {
            Text = "just now",
            FontSize = 11,
            Foreground = (System.Windows.Media.Brush)Application.Current.FindResource("TextFillColorTertiaryBrush"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 0, 0),
        };

        var contentPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
        };
        contentPanel.Children.Add(iconElement);
        contentPanel.Children.Add(textBlock);
        contentPanel.Children.Add(timeText);

        // Cards ignore hit testing, so they never take mouse input from the content beneath.
        return new Border
        {
            Background = (System.Windows.Media.Brush)Application.Current.FindResource("CardBackgroundFillColorDefaultBrush"),
            BorderBrush = (System.Windows.Media.Brush)Application.Current.FindResource("ControlStrokeColorDefaultBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = (CornerRadius)Application.Current.FindResource("RadiusMD"),
            Effect = (System.Windows.Media.Effects.DropShadowEffect)Application.Current.FindResource("ElevationMed"),
            Padding = new Thickness(14, 10, 14, 10),
            Margin = new Thickness(0, 6, 0, 0),
            MaxWidth = 320,
            HorizontalAlignment = HorizontalAlignment.Right,
            IsHitTestVisible = false,
            Child = contentPanel,
        };
    }
}
