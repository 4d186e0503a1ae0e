/*
 * Shows a notice text in a fluent-chrome window, setting the given title and icon on both the
 * window and its custom title bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Wpf.Ui.Controls;

namespace ZalroNo.UI.Dialogs;

/// <summary>
/// Floating window showing licence and acknowledgement notices, with fluent chrome.
/// </summary>
public partial class AcknowledgementsWindow : FluentWindow
{
    public AcknowledgementsWindow(string title, string iconUri, string noticeText)
    {
        // Must run first, because TitleBarHost and NoticeText are only assigned when the XAML
        // loads.
        InitializeComponent();
        Title = title;
        TitleBarHost.Title = title;

        // Accepts relative or absolute URIs; the one bitmap serves as both the window icon and the
        // title bar image.
        BitmapImage icon = new(new Uri(iconUri, UriKind.RelativeOrAbsolute));
        Icon = icon;
        TitleBarHost.Icon = new ImageIcon { Source = icon };
        NoticeText.Text = noticeText;
    }
}
