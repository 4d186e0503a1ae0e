// Stand-in for ToastNotifications' Notifier: shows each message in a small borderless window that
// the configured position provider places and the lifetime supervisor closes again.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToastNotifications.Core;

namespace ToastNotifications;

public class Notifier : IDisposable
{
    private readonly NotifierConfiguration _configuration = new();

    public Notifier(Action<NotifierConfiguration> configureAction) => configureAction(_configuration);

    internal void Notify(string message) => _configuration.Dispatcher.Invoke(() =>
    {
        var toast = new Window
        {
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            ShowInTaskbar = false,
            ShowActivated = false,
            SizeToContent = SizeToContent.Height,
            Width = _configuration.DisplayOptions.Width,
            Owner = _configuration.PositionProvider?.ParentWindow,
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0x1E, 0x5A, 0x9E)),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(10, 8, 10, 8),
                Child = new TextBlock { Text = message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap }
            }
        };
        toast.Loaded += (_, _) =>
        {
            if (_configuration.PositionProvider is { } provider)
            {
                Point at = provider.GetPosition(toast.ActualWidth, toast.ActualHeight);
                toast.Left = at.X;
                toast.Top = at.Y;
            }
        };
        _configuration.LifetimeSupervisor?.PushNotification(toast);
        toast.Show();
    });

    public void Dispose() => _configuration.LifetimeSupervisor?.Dispose();
}
