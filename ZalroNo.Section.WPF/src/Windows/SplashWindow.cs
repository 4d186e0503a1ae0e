using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZalroNo.Section.WPF.Windows.Splash;

namespace ZalroNo.Section.WPF.Windows;

/// <summary>
/// The start-up placeholder: a borderless window over the mesh backdrop with the product name and version. It
/// closes with a short fade, or at once when the system asks for no animation.
/// </summary>
public sealed class SplashWindow : Window
{
    private static readonly Duration FadeOut = new(TimeSpan.FromMilliseconds(200));
    private readonly bool _animate;

    public SplashWindow(string version, bool animate)
    {
        _animate = animate;
        Title = "ZalroNo Section";
        Width = 520;
        Height = 300;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ShowInTaskbar = false;
        Topmost = true;
        Background = new SolidColorBrush(Color.FromRgb(0x1E, 0x1F, 0x24));

        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(28) };
        text.Children.Add(new TextBlock { Text = "ZalroNo Section", FontSize = 26, FontWeight = FontWeights.SemiBold, Foreground = Brushes.White });
        text.Children.Add(new TextBlock { Text = $"v{version}", FontSize = 13, Foreground = Brushes.LightGray, Margin = new Thickness(0, 4, 0, 0) });
        Content = new Grid { Children = { new MeshBackdrop { Animate = animate }, text } };
    }

    /// <summary>Fades the window out, then closes it; without animation it closes straight away.</summary>
    public void FadeOutAndClose()
    {
        if (!_animate)
        {
            Close();
            return;
        }

        var fade = new DoubleAnimation(1, 0, FadeOut);
        fade.Completed += (_, _) => Close();
        BeginAnimation(OpacityProperty, fade);
    }
}
