/*
 * Loads the release index from the service, keeps the versions at or below a target version,
 * fetches every kept version's markdown concurrently, and stacks one rendered section per version
 * in a scrolling panel next to a bookmark list. The bookmark list and the scroll position drive
 * each other: choosing a bookmark brings its section into view, and scrolling selects the bookmark
 * of the last section whose top sits within 20 units of the viewer's top. `_orderedVersions` and
 * `_versionContainers` are rebuilt together on each load and read by both handlers.
 * `_isScrollingFromBookmark` stops scroll events caused by a bookmark jump from overriding that
 * choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Markdig;
using Markdig.Wpf;
using ZalroNo.Desktop.Markdown;
using ZalroNo.Update;
using ZalroNo.UI.Theming;

namespace ZalroNo.Desktop.Controls;

public partial class ReleaseNotesControl
{
	private static readonly Uri DesignTokens = new(
		"pack://application:,,,/ZalroNo.UI;component/Themes/DesignTokens.xaml");

	private static readonly Uri DefaultBrushes = new(
		"pack://application:,,,/ZalroNo.Desktop;component/Controls/ReleaseNotesBrushes.xaml");

	/// <summary>
	/// Built once and shared by every section's MarkdownViewer.
	/// </summary>
	private static readonly MarkdownPipeline MarkdownPipeline =
		new MarkdownPipelineBuilder().UseSupportedExtensions().UseMathWpf().Build();

	public static readonly DependencyProperty ReleaseNotesServiceProperty =
		DependencyProperty.Register(nameof(ReleaseNotesService), typeof(ReleaseNotesService), typeof(ReleaseNotesControl));

	public static readonly DependencyProperty OpenOnVersionProperty =
		DependencyProperty.Register(nameof(OpenOnVersion), typeof(string), typeof(ReleaseNotesControl));

	/// <summary>
	/// Keyed by the release's version string, so a version listed twice maps to its last section.
	/// </summary>
	private readonly Dictionary<string, FrameworkElement> _versionContainers = [];
	private readonly List<string> _orderedVersions = [];
	private bool _isScrollingFromBookmark;

	public ReleaseNotesService ReleaseNotesService
	{
		get => (ReleaseNotesService)GetValue(ReleaseNotesServiceProperty);
		set => SetValue(ReleaseNotesServiceProperty, value);
	}

	public string? OpenOnVersion
	{
		get => (string?)GetValue(OpenOnVersionProperty);
		set => SetValue(OpenOnVersionProperty, value);
	}

	public ReleaseNotesControl() => InitializeComponent();

	private async void OnLoaded(object sender, RoutedEventArgs e)
	{
		// Supply whichever design tokens and brushes the resource scope misses.
		HostFallback.SupplyMissing(this, DesignTokens,
			"FontSizeMD", "FontSizeLG", "FontSizeXL", "MonospaceFontFamily");
		HostFallback.SupplyMissing(this, DefaultBrushes,
			"ReleaseNotes.TextPrimaryBrush", "ReleaseNotes.TextSecondaryBrush", "ReleaseNotes.AccentBrush",
			"ReleaseNotes.HoverBrush", "ReleaseNotes.SelectedBrush", "ReleaseNotes.SeparatorBrush",
			"ReleaseNotes.CodeFillBrush", "ReleaseNotes.LinkBrush");

		if (ReleaseNotesService is null)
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
			var index = await ReleaseNotesService.GetReleaseIndexAsync();
			if (index is null || index.Releases.Count == 0)
			{
				ShowError("No release notes available.");
				return;
			}

			// `Version.Parse` throws on a malformed string; the catch below turns that into the
			// error panel.
			var openOn = OpenOnVersion ?? VersionHelper.GetCurrentVersion();
			var openOnParsed = Version.Parse(openOn);

			// Example: with target 2.1.0 and releases 2.0.0, 2.1.0, 3.0.0, the first two are kept;
			// entries whose version does not parse are dropped.
			var releases = index.Releases
				.Where(r => Version.TryParse(r.Version, out var v) && v <= openOnParsed)
				.ToList();

			// When no release is at or below the target, every release in the index is shown
			// instead.
			if (releases.Count == 0)
				releases = index.Releases;

			if (releases.Count == 0)
			{
				ShowError("No release notes available for this version.");
				return;
			}

			// `Task.WhenAll` returns results in input order, so `markdownResults[i]` belongs to
			// `releases[i]`; one failed fetch throws into the catch.
			var markdownTasks = releases.Select(r => ReleaseNotesService.GetReleaseNotesMarkdownAsync(r.Version));
			var markdownResults = await Task.WhenAll(markdownTasks);

			var entries = new List<BookmarkEntry>();
			// Clearing happens only after all markdown has arrived, so a failed load leaves the
			// previous content in place.
			_orderedVersions.Clear();
			_versionContainers.Clear();
			ContentPanel.Children.Clear();

			for (var i = 0; i < releases.Count; i++)
			{
				var release = releases[i];
				var markdown = markdownResults[i];

				_orderedVersions.Add(release.Version);
				entries.Add(new BookmarkEntry(release.Version, release.Date));

				var section = BuildVersionSection(release, markdown);
				_versionContainers[release.Version] = section;
				ContentPanel.Children.Add(section);
			}

			BookmarkList.ItemsSource = entries;
			BookmarkList.DisplayMemberPath = nameof(BookmarkEntry.Display);

			// If the target version is not among the kept releases, the first one is selected.
			var idx = releases.FindIndex(r => string.Equals(r.Version, openOn, StringComparison.OrdinalIgnoreCase));
			BookmarkList.SelectedIndex = idx >= 0 ? idx : 0;
			ShowContent();
		}
		catch (Exception ex)
		{
			ShowError($"Failed to load release notes: {ex.Message}");
		}
	}

	private FrameworkElement BuildVersionSection(ReleaseInfo release, string markdown)
	{
		var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };

		// Every section starts with a "# v" heading carrying its version.
		var content = $"# v{release.Version}\n\n{markdown}";

		// A null or empty markdown still gets the heading, followed by an italic notice.
		if (!string.IsNullOrEmpty(markdown))
		{
			var viewer = new MarkdownViewer { Pipeline = MarkdownPipeline, Markdown = content };
			viewer.PreviewMouseWheel += OnMarkdownViewerPreviewMouseWheel;
			panel.Children.Add(viewer);
		}
		else
		{
			var viewer = new MarkdownViewer { Pipeline = MarkdownPipeline, Markdown = $"# v{release.Version}" };
			viewer.PreviewMouseWheel += OnMarkdownViewerPreviewMouseWheel;
			panel.Children.Add(viewer);

			var notAvailable = new TextBlock
			{
				Text = "Release notes not available for this version.",
				FontStyle = FontStyles.Italic,
				Margin = new Thickness(0, 4, 0, 4)
			};
			notAvailable.SetResourceReference(TextBlock.ForegroundProperty, "ReleaseNotes.TextSecondaryBrush");
			panel.Children.Add(notAvailable);
		}

		var separator = new Border { Height = 1, Margin = new Thickness(0, 16, 0, 16) };
		separator.SetResourceReference(Border.BackgroundProperty, "ReleaseNotes.SeparatorBrush");
		panel.Children.Add(separator);

		return panel;
	}

	/// <summary>
	/// The MarkdownViewer would otherwise consume the wheel itself; marking it handled and
	/// re-raising it on `ContentScrollViewer` makes the outer viewer scroll the whole list.
	/// </summary>
	private void OnMarkdownViewerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
	{
		e.Handled = true;
		var newEvent = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
		{
			RoutedEvent = MouseWheelEvent,
			Source = sender
		};
		ContentScrollViewer.RaiseEvent(newEvent);
	}

	private void OnBookmarkSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (BookmarkList.SelectedItem is not BookmarkEntry entry)
			return;

		if (!_versionContainers.TryGetValue(entry.Version, out var container))
			return;

		_isScrollingFromBookmark = true;
		container.BringIntoView();
		// The flag is cleared at Loaded priority, which the dispatcher runs after pending layout
		// and render work, so scroll events raised by `BringIntoView` still see it set.
		Dispatcher.BeginInvoke(new Action(() => _isScrollingFromBookmark = false), System.Windows.Threading.DispatcherPriority.Loaded);
	}

	private void OnContentScrollChanged(object sender, ScrollChangedEventArgs e)
	{
		if (_isScrollingFromBookmark || _orderedVersions.Count == 0)
			return;

		string? topVersion = null;
		foreach (var version in _orderedVersions)
		{
			if (!_versionContainers.TryGetValue(version, out var container))
				continue;

			// This gives the section's top-left corner relative to the scroll viewer; sections
			// scrolled above the viewport have negative Y.
			var pos = container.TransformToAncestor(ContentScrollViewer).Transform(new Point(0, 0));
			// The loop stops at the first section lower than 20, so `topVersion` is the last one
			// that has reached the top. Example: Y values -300, 10, 400 pick the second section.
			if (pos.Y <= 20)
				topVersion = version;
			else
				break;
		}

		if (topVersion is null)
			return;

		// `ItemsSource` is the list assigned during loading; anything else yields index -1.
		var bookmarks = BookmarkList.ItemsSource as List<BookmarkEntry>;
		var bookmarkIndex = bookmarks?.FindIndex(b => b.Version == topVersion) ?? -1;

		if (bookmarkIndex >= 0 && BookmarkList.SelectedIndex != bookmarkIndex)
		{
			// The handler is detached so this selection does not call `BringIntoView` and pull the
			// content away from where the user scrolled.
			BookmarkList.SelectionChanged -= OnBookmarkSelectionChanged;
			BookmarkList.SelectedIndex = bookmarkIndex;
			BookmarkList.ScrollIntoView(BookmarkList.SelectedItem);
			BookmarkList.SelectionChanged += OnBookmarkSelectionChanged;
		}
	}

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

	/// <summary>
	/// The bookmark list shows `Display` through `DisplayMemberPath`; `Date` is carried along but
	/// not displayed.
	/// </summary>
	private record BookmarkEntry(string Version, string Date)
	{
		public string Display => $"v{Version}";
	}
}
