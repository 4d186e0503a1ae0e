using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ZalroNo.UI.Controls
{
    /// <summary>
    /// Update-alert banner hosting a single <see cref="StatusBanner"/>: the right severity chrome,
    /// the update message, and a primary action + dismiss button. Adapts by mode:
    /// <see cref="BannerMode.UpdateReady"/> (brand), <see cref="BannerMode.UpdateRequired"/> (warning),
    /// <see cref="BannerMode.UpdateFailed"/> (error).
    /// </summary>
    public partial class UpdateBanner : UserControl
    {
        /// <summary>
        /// Template part found in the StatusBanner template; null before the template is applied or
        /// if the template has no Control named "Glyph". It is looked up again on every template
        /// application.
        /// </summary>
        private Control? _glyph;

        /// <summary>The message text shown in the banner.</summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message), typeof(string), typeof(UpdateBanner),
            new PropertyMetadata("A new version is ready."));

        /// <summary>
        /// How the banner presents. Setting the mode applies the matching severity chrome and,
        /// for the brand modes, the brand glyph color.
        /// </summary>
        public static readonly DependencyProperty BannerModeProperty = DependencyProperty.Register(
            nameof(BannerMode), typeof(BannerMode), typeof(UpdateBanner),
            new PropertyMetadata(BannerMode.UpdateReady, OnBannerModeChanged));

        /// <summary>Label for the primary action. Defaults to <c>"Restart Now"</c>.</summary>
        public static readonly DependencyProperty ActionButtonTextProperty = DependencyProperty.Register(
            nameof(ActionButtonText), typeof(string), typeof(UpdateBanner),
            new PropertyMetadata("Restart Now"));

        /// <summary>Label for the secondary dismiss button. Defaults to <c>"Later"</c>.</summary>
        public static readonly DependencyProperty DismissButtonTextProperty = DependencyProperty.Register(
            nameof(DismissButtonText), typeof(string), typeof(UpdateBanner),
            new PropertyMetadata("Later"));

        /// <summary>Command invoked when the primary action button is clicked.</summary>
        public static readonly DependencyProperty ActionCommandProperty = DependencyProperty.Register(
            nameof(ActionCommand), typeof(ICommand), typeof(UpdateBanner),
            new PropertyMetadata(null));

        /// <summary>Command invoked when the secondary dismiss button is clicked.</summary>
        public static readonly DependencyProperty DismissCommandProperty = DependencyProperty.Register(
            nameof(DismissCommand), typeof(ICommand), typeof(UpdateBanner),
            new PropertyMetadata(null));

        /// <summary>The link destination. Null or empty hides the link.</summary>
        public static readonly DependencyProperty LinkUrlProperty = DependencyProperty.Register(
            nameof(LinkUrl), typeof(string), typeof(UpdateBanner),
            new PropertyMetadata(null, OnLinkUrlChanged));

        /// <summary>
        /// Install progress (0–100) shown inline in the banner: a negative value =
        /// indeterminate, null = no progress shown.
        /// </summary>
        public static readonly DependencyProperty DownloadProgressProperty = DependencyProperty.Register(
            nameof(DownloadProgress), typeof(int?), typeof(UpdateBanner),
            new PropertyMetadata(null, OnDownloadProgressChanged));

        /// <summary>Label for the link. Defaults to <c>"Download manually"</c>.</summary>
        public static readonly DependencyProperty LinkTextProperty = DependencyProperty.Register(
            nameof(LinkText), typeof(string), typeof(UpdateBanner),
            new PropertyMetadata("Download manually", OnLinkTextChanged));

        /// <summary>The release notes text shown behind a link; hidden when empty.</summary>
        public static readonly DependencyProperty ReleaseNotesTextProperty = DependencyProperty.Register(
            nameof(ReleaseNotesText), typeof(string), typeof(UpdateBanner),
            new PropertyMetadata(null, OnReleaseNotesTextChanged));

        /// <summary>Command invoked when the release-notes link is clicked.</summary>
        public static readonly DependencyProperty ReleaseNotesCommandProperty = DependencyProperty.Register(
            nameof(ReleaseNotesCommand), typeof(ICommand), typeof(UpdateBanner),
            new PropertyMetadata(null, OnReleaseNotesCommandChanged));

        /// <summary>The message text shown in the banner.</summary>
        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        /// <summary>The release notes text; hidden when empty.</summary>
        public string? ReleaseNotesText
        {
            get => (string?)GetValue(ReleaseNotesTextProperty);
            set => SetValue(ReleaseNotesTextProperty, value);
        }

        /// <summary>
        /// Copied onto the release-notes Hyperlink's Command by its change callback; null leaves
        /// the link with no command.
        /// </summary>
        public ICommand? ReleaseNotesCommand
        {
            get => (ICommand?)GetValue(ReleaseNotesCommandProperty);
            set => SetValue(ReleaseNotesCommandProperty, value);
        }

        /// <summary>How the banner presents — see <see cref="BannerModeProperty"/>.</summary>
        public BannerMode BannerMode
        {
            get => (BannerMode)GetValue(BannerModeProperty);
            set => SetValue(BannerModeProperty, value);
        }

        /// <summary>Label for the primary action button; defaults to <c>"Restart Now"</c>.</summary>
        public string ActionButtonText
        {
            get => (string)GetValue(ActionButtonTextProperty);
            set => SetValue(ActionButtonTextProperty, value);
        }

        /// <summary>Label for the secondary dismiss button; defaults to <c>"Later"</c>.</summary>
        public string DismissButtonText
        {
            get => (string)GetValue(DismissButtonTextProperty);
            set => SetValue(DismissButtonTextProperty, value);
        }

        /// <summary>The link destination; null hides the link.</summary>
        public string? LinkUrl
        {
            get => (string?)GetValue(LinkUrlProperty);
            set => SetValue(LinkUrlProperty, value);
        }

        /// <summary>Install progress (0–100, or negative for indeterminate) inline in the banner; null hides it.</summary>
        public int? DownloadProgress
        {
            get => (int?)GetValue(DownloadProgressProperty);
            set => SetValue(DownloadProgressProperty, value);
        }

        /// <summary>Label for the link; defaults to <c>"Download manually"</c>.</summary>
        public string LinkText
        {
            get => (string)GetValue(LinkTextProperty);
            set => SetValue(LinkTextProperty, value);
        }

        /// <summary>
        /// Reaches the StatusBanner's primary action only through the binding set in the
        /// constructor.
        /// </summary>
        public ICommand? ActionCommand
        {
            get => (ICommand?)GetValue(ActionCommandProperty);
            set => SetValue(ActionCommandProperty, value);
        }

        /// <summary>
        /// Reaches the StatusBanner's secondary action only through the binding set in the
        /// constructor.
        /// </summary>
        public ICommand? DismissCommand
        {
            get => (ICommand?)GetValue(DismissCommandProperty);
            set => SetValue(DismissCommandProperty, value);
        }

        public UpdateBanner()
        {
            // Must run first: Banner and the other named elements exist only after this call.
            InitializeComponent();

            // Bind the content into the StatusBanner from code.
            Banner.SetBinding(StatusBanner.MessageProperty, new Binding(nameof(Message)) { Source = this });
            Banner.SetBinding(StatusBanner.ActionLabelProperty, new Binding(nameof(ActionButtonText)) { Source = this });
            Banner.SetBinding(StatusBanner.SecondaryActionLabelProperty, new Binding(nameof(DismissButtonText)) { Source = this });
            Banner.SetBinding(StatusBanner.ActionCommandProperty, new Binding(nameof(ActionCommand)) { Source = this });
            Banner.SetBinding(StatusBanner.SecondaryActionCommandProperty, new Binding(nameof(DismissCommand)) { Source = this });

            // The glyph and action button live in the template; style them each time it is applied.
            Banner.TemplateApplied += (_, _) => WireTemplate();
            // The handler is attached before this call, so an application caused by it is not
            // missed.
            Banner.ApplyTemplate();
            // Apply the initial progress state.
            ApplyDownloadProgress(DownloadProgress);
        }

        private void WireTemplate()
        {
            // A new template brings a new glyph, so the mode styling below has to be reapplied to
            // it.
            _glyph = Banner.Template.FindName("Glyph", Banner) as Control;
            (Banner.Template.FindName("Action", Banner) as Button)
                ?.SetResourceReference(StyleProperty, "PrimaryButtonStyle");
            // The default BannerMode never raises OnBannerModeChanged, so this is also where the
            // default mode's chrome is first applied.
            ApplyMode(BannerMode);
        }

        private static void OnBannerModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UpdateBanner banner && e.NewValue is BannerMode mode)
                banner.ApplyMode(mode);
        }

        /// <summary>
        /// Applies the mode's severity to the banner and, for the brand modes, the brand
        /// foreground on the glyph; otherwise the glyph's foreground is reset.
        /// </summary>
        private void ApplyMode(BannerMode mode)
        {
            // ChromeOf throws SwitchExpressionException for a value outside the enum, for example
            // an integer cast to BannerMode.
            var (severity, brand) = ChromeOf(mode);
            Banner.Severity = severity;

            // A resource reference rather than a fixed brush, so the glyph follows later changes
            // to that resource. ClearValue hands the foreground back to the template and
            // inheritance.
            if (brand)
                _glyph?.SetResourceReference(Control.ForegroundProperty, "BrandPrimaryTextBrush");
            else
                _glyph?.ClearValue(Control.ForegroundProperty);
        }

        /// <summary>
        /// The chrome each banner mode presents with: its severity and whether the brand override
        /// applies on top of that severity. Only the Ready and Downloading modes use brand styling.
        /// </summary>
        internal static (StatusSeverity severity, bool brand) ChromeOf(BannerMode mode) => mode switch
        {
            BannerMode.UpdateReady or BannerMode.UpdateDownloading => (StatusSeverity.Info, true),
            BannerMode.UpdateWarning => (StatusSeverity.Info, false),
            BannerMode.UpdateRequired => (StatusSeverity.Warning, false),
            BannerMode.UpdateFailed => (StatusSeverity.Error, false),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(mode),
        };

        private static void OnDownloadProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UpdateBanner banner)
                banner.ApplyDownloadProgress(e.NewValue as int?);
        }

        /// <summary>
        /// Shows or hides the progress view (bar + percentage); a negative value = indeterminate.
        /// The Trailing container is shared with the links, so it shows if any is wanted.
        /// </summary>
        private void ApplyDownloadProgress(int? percent)
        {
            // Visibility is set before the null return so that null hides the panel. ApplyTrailing
            // reads this visibility, so it must run after it.
            ProgressPanel.Visibility = percent is null ? Visibility.Collapsed : Visibility.Visible;
            ApplyTrailing();

            if (percent is not int value)
                return;

            if (value < 0)
            {
                // The percentage is cleared so a number from an earlier determinate state does not
                // stay next to the moving bar.
                DownloadProgressBar.IsIndeterminate = true;
                ProgressPercentText.Text = "";
            }
            else
            {
                DownloadProgressBar.IsIndeterminate = false;
                // For example, 150 shows a full bar and "100%".
                var clamped = Math.Clamp(value, 0, 100);
                DownloadProgressBar.Value = clamped;
                ProgressPercentText.Text = $"{clamped}%";
            }
        }

        private static void OnLinkUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UpdateBanner banner)
                return;

            var url = e.NewValue as string;
            // An empty string hides the link, the same as null.
            var hasLink = !string.IsNullOrEmpty(url);

            banner.LinkTextBlock.Visibility = hasLink ? Visibility.Visible : Visibility.Collapsed;
            banner.ApplyTrailing();

            // Only a valid absolute URI is assigned; otherwise NavigateUri is left as it was.
            if (hasLink && Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                banner.ManualDownloadLink.NavigateUri = uri;
            }
        }

        /// <summary>
        /// Shows the trailing panel when the link, the progress view or the release notes are visible.
        /// </summary>
        private void ApplyTrailing()
        {
            // Each change handler updates its own part's visibility before calling this, so the
            // result reflects all three parts.
            Banner.Trailing = (LinkTextBlock.Visibility == Visibility.Visible ||
                               ProgressPanel.Visibility == Visibility.Visible ||
                               ReleaseNotesTextBlock.Visibility == Visibility.Visible)
                ? TrailingPanel
                : null;
        }

        private static void OnReleaseNotesTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UpdateBanner banner)
                return;

            var notes = e.NewValue as string;
            // Null becomes "" so the Run never holds a null text.
            banner.ReleaseNotesRun.Text = notes ?? "";
            banner.ReleaseNotesTextBlock.Visibility = string.IsNullOrEmpty(notes)
                ? Visibility.Collapsed
                : Visibility.Visible;
            banner.ApplyTrailing();
        }

        private static void OnReleaseNotesCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UpdateBanner banner)
                banner.ReleaseNotesLink.Command = e.NewValue as ICommand;
        }

        private static void OnLinkTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UpdateBanner banner)
                return;

            // A null LinkText leaves the previous label in place.
            if (e.NewValue is string text)
                banner.LinkTextRun.Text = text;
        }

        private void ManualDownloadLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Open the link in the default browser.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marks the navigation as done here so it is not passed on to a navigation host.
            e.Handled = true;
        }
    }
}
