// Stand-in for MahApps.Metro's MetroWindow: a plain WPF window that carries the title-bar height
// the BeamEC2 windows read to place their content.
using System.Windows;

namespace MahApps.Metro.Controls;

public class MetroWindow : Window
{
    public static readonly DependencyProperty TitleBarHeightProperty = DependencyProperty.Register(
        nameof(TitleBarHeight), typeof(int), typeof(MetroWindow), new PropertyMetadata(30));

    public int TitleBarHeight
    {
        get => (int)GetValue(TitleBarHeightProperty);
        set => SetValue(TitleBarHeightProperty, value);
    }
}
