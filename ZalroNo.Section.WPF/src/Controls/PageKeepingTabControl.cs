using System.Collections.Specialized;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// A tab control that keeps the pages it has already shown. It shows one tab at a time, and
/// switching back to a tab shows its kept page again instead of building the tab anew, so typing
/// and scrolling done there stay as they were left. The number kept is <see cref="PagesPerKind"/>,
/// per kind of page. After a pause without input, a neighbouring tab of a kind already kept is
/// built ahead.
/// </summary>
public class PageKeepingTabControl : TabControl
{
  private const string SelectedContentHost = "PART_SelectedContentHost";

  private ContentPresenter _host;

  /// <summary>
  /// Ordered most recent first, so after ShowSelected the shown page is _pages[0]. A page built
  /// ahead sits here before a later dispatch puts it on the shelf.
  /// </summary>
  private readonly List<ContentPresenter> _pages = [];
  /// <summary>
  /// A Grid stacks every kept page in one cell, so visibility alone decides which page is seen.
  /// </summary>
  private readonly Grid _shelf = new();

  // A page is built ahead only after half a second without mouse or key input.
  private readonly DispatcherTimer _pause;
  private bool _buildsAhead;

  public static readonly DependencyProperty PagesPerKindProperty =
    DependencyProperty.Register(
        nameof(PagesPerKind),
        typeof(int),
        typeof(PageKeepingTabControl),
        new PropertyMetadata(4));

  public int PagesPerKind
  {
    get => (int)GetValue(PagesPerKindProperty);
    set => SetValue(PagesPerKindProperty, value);
  }

  public PageKeepingTabControl()
  {
    _pause = new DispatcherTimer(DispatcherPriority.ApplicationIdle) { Interval = TimeSpan.FromMilliseconds(500) };
    _pause.Tick += (_, _) => { _pause.Stop(); BuildAhead(); };
    // PostProcessInput is application-wide, so the handler is attached only while the control is
    // loaded; otherwise it would keep the control alive after leaving the tree.
    Loaded += (_, _) => InputManager.Current.PostProcessInput += OnInput;
    Unloaded += (_, _) => { InputManager.Current.PostProcessInput -= OnInput; _pause.Stop(); };
  }

  public override void OnApplyTemplate()
  {
    base.OnApplyTemplate();
    // The old host lets go of the shelf before the new one takes it.
    if (_host is not null) _host.Content = null;
    _host = GetTemplateChild(SelectedContentHost) as ContentPresenter;
    ShowSelected();
  }

  protected override void OnSelectionChanged(SelectionChangedEventArgs e)
  {
    base.OnSelectionChanged(e);
    ShowSelected();
  }

  protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
  {
    base.OnItemsChanged(e);
    // Only pages whose content no longer appears in any item are dropped. A page whose item merely
    // moved keeps its state.
    var contents = Items.Cast<object>().Select(ContentOf).ToHashSet();
    foreach (var page in _pages.Where(page => !contents.Contains(page.Content)).ToList())
    {
      _shelf.Children.Remove(page);
      _pages.Remove(page);
    }
  }

  private static object ContentOf(object item) => item is TabItem tab ? tab.Content : item;

  private ContentPresenter PageOf(object item)
  {
    var content = ContentOf(item);
    // Match on the content, never on the tab item.
    var page = _pages.FirstOrDefault(kept => ReferenceEquals(kept.Content, content));
    if (page is null)
    {
      // A kind is the runtime type of the content; null contents count as one kind together.
      var ofThisKind = _pages.Where(kept => kept.Content?.GetType() == content?.GetType()).ToList();
      // Math.Max keeps at least one page even for a PagesPerKind of zero or less. With 4, a fifth
      // content of a kind takes over the oldest of the four.
      if (ofThisKind.Count >= Math.Max(1, PagesPerKind))
      {
        // Kept as many of its kind already: the oldest one (_pages is most recent first)
        // takes the new content.
        page = ofThisKind[^1];
        page.Content = content;
      }
      else
        page = new ContentPresenter { Content = content };
    }
    if (!_shelf.Children.Contains(page))
      _shelf.Children.Add(page);
    // Moving the page to the front keeps the most-recent-first order that eviction relies on.
    _pages.Remove(page);
    _pages.Insert(0, page);

    return page;
  }

  private void ShowSelected()
  {
    if (_host is null) return;
    // The host shows the shelf itself, with no template.
    _host.ContentTemplate = null;
    _host.ContentTemplateSelector = null;
    _host.Content = _shelf;
    var shown = SelectedItem is { } selected ? PageOf(selected) : null;
    // With no selected item, every kept page is collapsed.
    foreach (var page in _pages)
      page.Visibility = ReferenceEquals(page, shown) ? Visibility.Visible : Visibility.Collapsed;
    _buildsAhead = shown is not null;
    Rearm();
  }

  private void OnInput(object sender, ProcessInputEventArgs e)
  {
    // Mouse moves do not count as input here, so a resting pointer does not hold off the build.
    if (e.StagingItem.Input is MouseButtonEventArgs or KeyEventArgs or MouseWheelEventArgs) Rearm();
  }

  /// <summary>
  /// Sends the build ahead back to the start of its pause.
  /// </summary>
  private void Rearm()
  {
    if (!_buildsAhead) return;
    _pause.Stop();
    // The restart waits for ApplicationIdle, so the pause counts from when the dispatcher went
    // idle after the input.
    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, CountPause);
  }

  /// <summary>Restarts the count toward the build, unless there is nothing to build.</summary>
  private void CountPause()
  {
    if (!_buildsAhead) return;
    _pause.Stop();
    _pause.Start();
  }

  private void BuildAhead()
  {
    if (!_buildsAhead || _host is null || SelectedItem is not { } building) return;
    // Only one page is built per selection; the flag is set again only by ShowSelected.
    _buildsAhead = false;
    // The tab after the selected one first, then the one before it: only a page not kept yet,
    // of a kind already kept.
    var index = Items.IndexOf(building);
    var next = new[] { index + 1, index - 1 }
      .Where(i => i >= 0 && i < Items.Count).Select(i => ContentOf(Items[i]))
      .FirstOrDefault(content => content is not null
        && _pages.All(kept => !ReferenceEquals(kept.Content, content))
        && _pages.Any(kept => kept.Content?.GetType() == content.GetType()));
    if (next is null) return;
    // The number kept holds: at its number, the oldest page of the kind makes way, unless
    // that page is the one shown.
    var ofItsKind = _pages.Where(kept => kept.Content?.GetType() == next.GetType()).ToList();
    if (ofItsKind.Count >= Math.Max(1, PagesPerKind))
    {
      // When the oldest of its kind is the shown page, as with PagesPerKind 1, nothing is built,
      // so the shown page is never evicted.
      if (ReferenceEquals(ofItsKind[^1], _pages[0])) return;
      _shelf.Children.Remove(ofItsKind[^1]);
      _pages.Remove(ofItsKind[^1]);
    }
    (next as ZalroNo.Section.Core.ViewModels.IBuildsAhead)?.BuildAhead();
    // Hidden rather than Collapsed, so the page is still measured and arranged while unseen.
    var page = new ContentPresenter { Content = next, Visibility = Visibility.Hidden };
    // Right after the shown page, which is first in _pages.
    _pages.Insert(Math.Min(1, _pages.Count), page);

    void PutOnShelf()
    {
      // The page may have been dropped by an items change, or already put on the shelf by PageOf,
      // before this dispatch runs.
      if (!_pages.Contains(page) || _shelf.Children.Contains(page)) return;
      _shelf.Children.Add(page);
      // Applying the template now builds the page's visual tree during the pause instead of on its
      // first showing.
      page.ApplyTemplate();
    }

    Dispatcher.BeginInvoke(DispatcherPriority.Background, PutOnShelf);
  }

  protected override AutomationPeer OnCreateAutomationPeer() => new ShownPagePeer(this);

  /// <summary>
  /// Exposes only the shown page to UI Automation: the other kept pages stay in the shelf as
  /// hidden children and would otherwise be reported as well.
  /// </summary>
  private sealed class ShownPagePeer(PageKeepingTabControl owner) : TabControlAutomationPeer(owner)
  {
    private readonly Dictionary<UIElement, AutomationPeer> _pagePeers = [];

    protected override List<AutomationPeer> GetChildrenCore()
    {
      var children = base.GetChildrenCore() ?? [];
      // Only a Visible page counts, so a page built ahead (Hidden) is not reported.
      if (owner._shelf.Children.OfType<FrameworkElement>()
        .FirstOrDefault(page => page.Visibility == Visibility.Visible) is { } shown)
      {
        // Each page keeps one peer across calls, so UI Automation sees the same peer each time.
        if (!_pagePeers.TryGetValue(shown, out var peer))
          peer = _pagePeers[shown] = new FrameworkElementAutomationPeer(shown);
        children.Add(peer);
      }
      // Peers of pages no longer on the shelf are dropped, so the cache does not hold them.
      foreach (var page in _pagePeers.Keys.Where(page => !owner._shelf.Children.Contains(page)).ToList())
        _pagePeers.Remove(page);
      return children;
    }
  }
}
