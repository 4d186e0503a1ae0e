/*
 * Banner control for an application update, with a message, an action button, a dismiss button and
 * an optional manual-download hyperlink. BannerMode selects one of four looks: brushes from
 * resources, a title, an icon, and how the buttons and border appear. The look is applied once in
 * the constructor and again on every mode change. Button clicks are re-raised as RestartClicked
 * and DismissClicked with the banner as sender, leaving the action to the host. Following the link
 * opens its address through the operating system shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Wpf.Ui.Controls;

namespace ZalroNo.UI.Controls;

public partial class UpdateBanner : UserControl
{
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(string), typeof(UpdateBanner),
            new PropertyMetadata("A new version is ready. Restart to apply."));

    public static readonly DependencyProperty BannerModeProperty =
        DependencyProperty.Register(nameof(BannerMode), typeof(BannerMode), typeof(UpdateBanner),
            new PropertyMetadata(BannerMode.UpdateReady, OnBannerModeChanged));

    public static readonly DependencyProperty ActionButtonTextProperty =
        DependencyProperty.Register(nameof(ActionButtonText), typeof(string), typeof(UpdateBanner),
            new PropertyMetadata("Restart Now"));

    public static readonly DependencyProperty DismissButtonTextProperty =
        DependencyProperty.Register(nameof(DismissButtonText), typeof(string), typeof(UpdateBanner),
            new PropertyMetadata("Later"));

    /// <summary>
    /// The link's visibility and target are only set by OnLinkUrlChanged, which runs on a change
    /// away from the default null; until LinkUrl is set, the link shows as the XAML declares it.
    /// </summary>
    public static readonly DependencyProperty LinkUrlProperty =
        DependencyProperty.Register(nameof(LinkUrl), typeof(string), typeof(UpdateBanner),
            new PropertyMetadata(null, OnLinkUrlChanged));

    /// <summary>
    /// As with LinkUrl, the default text is not copied into LinkTextRun by the callback; the run
    /// only receives text when LinkText changes.
    /// </summary>
    public static readonly DependencyProperty LinkTextProperty =
        DependencyProperty.Register(nameof(LinkText), typeof(string), typeof(UpdateBanner),
            new PropertyMetadata("Download manually", OnLinkTextChanged));

    public event RoutedEventHandler? RestartClicked;
    public event RoutedEventHandler? DismissClicked;

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public BannerMode BannerMode
    {
        get => (BannerMode)GetValue(BannerModeProperty);
        set => SetValue(BannerModeProperty, value);
    }

    public string ActionButtonText
    {
        get => (string)GetValue(ActionButtonTextProperty);
        set => SetValue(ActionButtonTextProperty, value);
    }

    public string DismissButtonText
    {
        get => (string)GetValue(DismissButtonTextProperty);
        set => SetValue(DismissButtonTextProperty, value);
    }

    public string? LinkUrl
    {
        get => (string?)GetValue(LinkUrlProperty);
        set => SetValue(LinkUrlProperty, value);
    }

    public string LinkText
    {
        get => (string)GetValue(LinkTextProperty);
        set => SetValue(LinkTextProperty, value);
    }

    public UpdateBanner()
    {
        InitializeComponent();
        // The original RoutedEventArgs is passed on, so e.Source still refers to the inner button
        // while the sender is the banner.
        RestartButton.Click += (_, e) => RestartClicked?.Invoke(this, e);
        DismissButton.Click += (_, e) => DismissClicked?.Invoke(this, e);
        // Needed because the default UpdateReady value never raises OnBannerModeChanged.
        // FindResource throws when a key is missing, so the resource keys must be reachable at
        // construction time.
        ApplyBannerModeStyle(BannerMode);
    }

    private static void OnBannerModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is UpdateBanner banner && e.NewValue is BannerMode mode)
        {
            banner.ApplyBannerModeStyle(mode);
        }
    }

    private static void OnLinkUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UpdateBanner banner)
        {
            return;
        }

        string? linkUrl = e.NewValue as string;
        // An empty string counts as no link and collapses it, the same as null.
        bool hasLink = !string.IsNullOrEmpty(linkUrl);

        banner.LinkTextBlock.Visibility = hasLink ? Visibility.Visible : Visibility.Collapsed;

        // A string that is not an absolute URI leaves NavigateUri unchanged.
        if (hasLink && Uri.TryCreate(linkUrl, UriKind.Absolute, out Uri? uri))
        {
            banner.ManualDownloadLink.NavigateUri = uri;
        }
    }

    private static void OnLinkTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is UpdateBanner banner && e.NewValue is string text)
        {
            banner.LinkTextRun.Text = text;
        }
    }

    private void ManualDownloadLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute hands the URL to the shell so the system's default handler opens it;
        // marking the event handled stops the hyperlink's own navigation.
        System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    private void ApplyBannerModeStyle(BannerMode mode)
    {
        // Any value not listed falls through to the UpdateReady look. "as Brush" gives null only
        // when a resource exists but is not a Brush.
        var (backgroundResource, borderResource, iconResource, title, icon) = mode switch
        {
            BannerMode.UpdateWarning => (
                FindResource("UpdateWarningBackground") as Brush,
                FindResource("UpdateWarningBorder") as Brush,
                FindResource("UpdateWarningIcon") as Brush,
                "Update Recommended",
                SymbolRegular.Warning24),
            BannerMode.UpdateRequired => (
                FindResource("UpdateRequiredBackground") as Brush,
                FindResource("UpdateRequiredBorder") as Brush,
                FindResource("UpdateRequiredIcon") as Brush,
                "Update Required",
                SymbolRegular.ErrorCircle24),
            BannerMode.UpdateFailed => (
                FindResource("UpdateFailedBackground") as Brush,
                FindResource("UpdateFailedBorder") as Brush,
                FindResource("UpdateFailedIcon") as Brush,
                "Update Failed",
                SymbolRegular.DismissCircle24),
            _ => (
                FindResource("UpdateReadyBackground") as Brush,
                FindResource("UpdateReadyBorder") as Brush,
                FindResource("UpdateReadyIcon") as Brush,
                "Update Ready",
                SymbolRegular.CheckmarkCircle24),
        };

        // A null brush leaves the current value in place instead of clearing it.
        if (backgroundResource is not null)
        {
            RootBorder.Background = backgroundResource;
        }

        if (borderResource is not null)
        {
            RootBorder.BorderBrush = borderResource;
        }

        if (iconResource is not null)
        {
            BannerIcon.Foreground = iconResource;
        }

        BannerIcon.Symbol = icon;
        TitleText.Text = title;

        // Failed mode hides the action button. Required mode uses a transparent dismiss button and
        // a 3-unit left accent border instead of the 1-unit bottom line.
        RestartButton.Visibility = mode == BannerMode.UpdateFailed ? Visibility.Collapsed : Visibility.Visible;
        DismissButton.Appearance = mode == BannerMode.UpdateRequired ? ControlAppearance.Transparent : ControlAppearance.Secondary;

        RootBorder.BorderThickness = mode == BannerMode.UpdateRequired
            ? new Thickness(3, 0, 0, 0)
            : new Thickness(0, 0, 0, 1);
    }
}
