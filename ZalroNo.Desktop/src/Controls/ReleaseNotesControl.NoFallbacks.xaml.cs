/*
 * Shows the release notes for the running version and earlier ones as one scrolling column of
 * Markdown sections, with a bookmark list to navigate them. When the control loads, it fetches the
 * release index from ReleaseNotesService and keeps releases whose version parses and is no newer
 * than the current one. If none qualify, it keeps all of them. The notes are downloaded
 * concurrently, and each release becomes a section in ContentPanel plus a bookmark. Picking a
 * bookmark scrolls to its section, while manual scrolling moves the bookmark selection to the
 * section at the top. _isScrollingFromBookmark and a temporary unsubscribe stop these two from
 * triggering each other.
 */
using ZalroNo.Desktop.Markdown;
using ZalroNo.Update;
using System.Windows;
using System.Windows.Controls;
using Markdig;
using Markdig.Wpf;
using WpfClipboard = System.Windows.Clipboard;
using WpfRect = System.Windows.Rect;
using WpfVisual = System.Windows.Media.Visual;
using WpfMouseWheelEventArgs = System.Windows.Input.MouseWheelEventArgs;
using WpfDispatcherPriority = System.Windows.Threading.DispatcherPriority;
using WpfFontStyles = System.Windows.FontStyles;
using WpfScrollChangedEventArgs = System.Windows.Controls.ScrollChangedEventArgs;
using WpfSelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using WpfUserControl = System.Windows.Controls.UserControl;
using WpfPoint = System.Windows.Point;
using WpfThickness = System.Windows.Thickness;
using WpfVisualBitmapScalingMode = System.Windows.Media.VisualBitmapScalingMode;

namespace ZalroNo.Desktop.Controls;

public partial class ReleaseNotesControl : WpfUserControl
{
    public static readonly DependencyProperty ReleaseNotesServiceProperty = DependencyProperty.Register(
        nameof(ReleaseNotesService),
        typeof(ReleaseNotesService),
        typeof(ReleaseNotesControl),
        new PropertyMetadata(null));

    /// <summary>
    /// One shared pipeline with math support is used by every section viewer.
    /// </summary>
    private static readonly MarkdownPipeline MarkdownPipeline = new MarkdownPipelineBuilder()
        .UseSupportedExtensions()
        .UseMathWpf()
        .Build();

    /// <summary>
    /// Set while a bookmark jump is scrolling the content, so OnContentScrollChanged ignores the
    /// scroll events it causes.
    /// </summary>
    private bool _isScrollingFromBookmark;

    public ReleaseNotesService? ReleaseNotesService
    {
        get => (ReleaseNotesService?)GetValue(ReleaseNotesServiceProperty);
        set => SetValue(ReleaseNotesServiceProperty, value);
    }

    /// <summary>
    /// Maps a version string to its section. If a version appears twice, the later section replaces
    /// the earlier one.
    /// </summary>
    private readonly Dictionary<string, FrameworkElement> _versionContainers = new();
    /// <summary>
    /// Holds versions in display order, which OnContentScrollChanged relies on to walk the sections
    /// top to bottom.
    /// </summary>
    private readonly List<string> _orderedVersions = new();

    public ReleaseNotesControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Failures inside LoadAllReleaseNotesAsync are caught there and shown in the error panel, so
    /// nothing escapes this async void handler.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (ReleaseNotesService == null)
        {
            ShowError("ReleaseNotesService not configured.");
            return;
        }

        await LoadAllReleaseNotesAsync();
    }

    private async Task LoadAllReleaseNotesAsync()
    {
        ShowLoading();

        try
        {
            var index = await ReleaseNotesService!.GetReleaseIndexAsync();
            if (index == null || index.Releases.Count == 0)
            {
                ShowError("No release notes available.");
                return;
            }

            var currentVersion = VersionHelper.GetCurrentVersion();
            // This parse sits inside the try, so a malformed current version ends in the error
            // panel.
            var currentVer = Version.Parse(currentVersion);

            var releases = index.Releases
                .Where(r => Version.TryParse(r.Version, out var v) && v <= currentVer)
                .ToList();

            if (releases.Count == 0)
            {
                // Fallback: show all releases if none are <= current version
                releases = index.Releases;
            }

            if (releases.Count == 0)
            {
                ShowError("No release notes available for this version.");
                return;
            }

            // Fetch all markdown in parallel
            var markdownTasks = releases.Select(r =>
                ReleaseNotesService!.GetReleaseNotesMarkdownAsync(r.Version));
            // Task.WhenAll returns results in the order of the tasks, so markdowns[i] belongs to
            // releases[i]. If any single fetch fails, the whole load fails.
            var markdowns = await Task.WhenAll(markdownTasks);

            var bookmarks = new List<BookmarkEntry>();
            // The previous contents are cleared only after every fetch has finished, so a failed
            // reload does not leave a half-built view.
            _orderedVersions.Clear();
            _versionContainers.Clear();
            ContentPanel.Children.Clear();

            for (var i = 0; i < releases.Count; i++)
            {
                var release = releases[i];
                var markdown = markdowns[i];

                _orderedVersions.Add(release.Version);
                bookmarks.Add(new BookmarkEntry(release.Version, release.Date));

                var section = BuildVersionSection(release, markdown);
                _versionContainers[release.Version] = section;
                ContentPanel.Children.Add(section);
            }

            BookmarkList.ItemsSource = bookmarks;
            BookmarkList.DisplayMemberPath = "Display";

            // Select the entry matching the current version
            var initialIndex = releases.FindIndex(r =>
                string.Equals(r.Version, currentVersion, StringComparison.OrdinalIgnoreCase));
            BookmarkList.SelectedIndex = initialIndex >= 0 ? initialIndex : 0;

            ShowContent();
        }
        catch (Exception ex)
        {
            ShowError($"Failed to load release notes: {ex.Message}");
        }
    }

    /// <summary>
    /// Each section starts with a "# v" heading for its version and ends with a separator line.
    /// Brushes are set as resource references so they follow theme changes.
    /// </summary>
    private FrameworkElement BuildVersionSection(ReleaseInfo release, string markdown)
    {
        var panel = new StackPanel
        {
            Margin = new WpfThickness(0, 0, 0, 8)
        };

        var combined = $"# v{release.Version}\n\n" + markdown;

        // An empty or null body gets only the heading, followed by an italic placeholder line.
        if (!string.IsNullOrEmpty(markdown))
        {
            var markdownViewer = new MarkdownViewer
            {
                Pipeline = MarkdownPipeline,
                Markdown = combined
            };
            markdownViewer.PreviewMouseWheel += OnMarkdownViewerPreviewMouseWheel;
            panel.Children.Add(markdownViewer);
        }
        else
        {
            // Version name only
            var header = new MarkdownViewer
            {
                Pipeline = MarkdownPipeline,
                Markdown = $"# v{release.Version}"
            };
            header.PreviewMouseWheel += OnMarkdownViewerPreviewMouseWheel;
            panel.Children.Add(header);

            var fallback = new TextBlock
            {
                Text = "Release notes not available for this version.",
                FontStyle = WpfFontStyles.Italic,
                Margin = new WpfThickness(0, 4, 0, 4)
            };
            fallback.SetResourceReference(TextBlock.ForegroundProperty, "ReleaseNotes.TextSecondaryBrush");
            panel.Children.Add(fallback);
        }

        // Separator
        var separator = new Border
        {
            Height = 1,
            Margin = new WpfThickness(0, 16, 0, 16)
        };
        separator.SetResourceReference(Border.BackgroundProperty, "ReleaseNotes.SeparatorBrush");
        panel.Children.Add(separator);

        return panel;
    }

    /// <summary>
    /// Marking the preview event handled keeps the viewer from consuming the wheel. A fresh
    /// MouseWheel event with the same delta is then raised on ContentScrollViewer, so the outer
    /// column scrolls even when the pointer is over a section.
    /// </summary>
    private void OnMarkdownViewerPreviewMouseWheel(object sender, WpfMouseWheelEventArgs e)
    {
        e.Handled = true;
        var scrollEvent = new WpfMouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
            RoutedEvent = UIElement.MouseWheelEvent,
            Source = sender
        };
        ContentScrollViewer.RaiseEvent(scrollEvent);
    }

    private void OnBookmarkSelectionChanged(object sender, WpfSelectionChangedEventArgs e)
    {
        if (BookmarkList.SelectedItem is not BookmarkEntry entry)
            return;

        if (!_versionContainers.TryGetValue(entry.Version, out var container))
            return;

        // The flag is cleared at Loaded priority, which the dispatcher runs after the pending
        // layout and render work. That way the scroll events caused by BringIntoView arrive while
        // it is still set.
        _isScrollingFromBookmark = true;
        container.BringIntoView();
        Dispatcher.BeginInvoke(WpfDispatcherPriority.Loaded, new Action(() => _isScrollingFromBookmark = false));
    }

    /// <summary>
    /// Picks the last section whose top is at most 20 units below the viewer's top, stopping at the
    /// first section that is lower. For example, with tops at -300, -10 and 150, the second section
    /// is chosen.
    /// </summary>
    private void OnContentScrollChanged(object sender, WpfScrollChangedEventArgs e)
    {
        if (_isScrollingFromBookmark || _orderedVersions.Count == 0)
            return;

        string? topVersion = null;

        foreach (var version in _orderedVersions)
        {
            if (!_versionContainers.TryGetValue(version, out var container))
                continue;

            var position = container.TransformToAncestor(ContentScrollViewer).Transform(new WpfPoint(0, 0));

            if (position.Y <= 20)
            {
                topVersion = version;
            }
            else
            {
                break;
            }
        }

        // When even the first section starts below the threshold, the current selection is left
        // unchanged.
        if (topVersion == null)
            return;

        var index = (BookmarkList.ItemsSource as List<BookmarkEntry>)?
            .FindIndex(b => b.Version == topVersion) ?? -1;

        if (index >= 0 && BookmarkList.SelectedIndex != index)
        {
            // The handler is detached while the index is set. Otherwise the selection change would
            // call BringIntoView and snap the content back to the section start.
            BookmarkList.SelectionChanged -= OnBookmarkSelectionChanged;
            BookmarkList.SelectedIndex = index;
            BookmarkList.ScrollIntoView(BookmarkList.SelectedItem);
            BookmarkList.SelectionChanged += OnBookmarkSelectionChanged;
        }
    }

    /// <summary>
    /// Loading, error and content panels are shown one at a time by these three methods.
    /// </summary>
    private void ShowLoading()
    {
        LoadingPanel.Visibility = Visibility.Visible;
        ErrorPanel.Visibility = Visibility.Collapsed;
        ContentGrid.Visibility = Visibility.Collapsed;
    }

    private void ShowContent()
    {
        LoadingPanel.Visibility = Visibility.Collapsed;
        ErrorPanel.Visibility = Visibility.Collapsed;
        ContentGrid.Visibility = Visibility.Visible;
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        LoadingPanel.Visibility = Visibility.Collapsed;
        ErrorPanel.Visibility = Visibility.Visible;
        ContentGrid.Visibility = Visibility.Collapsed;
    }

    private record BookmarkEntry(string Version, string Date)
    {
        /// <summary>
        /// The bookmark list displays this value through DisplayMemberPath.
        /// </summary>
        public string Display => $"v{Version}";
    }
}
