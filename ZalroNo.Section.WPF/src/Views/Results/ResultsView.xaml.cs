namespace ZalroNo.Section.WPF.Views.Results;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ZalroNo.Desktop.Animations;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;
using ReactiveUI;

/// <summary>
/// The results panel: the limit-state strip, the check cards, the section-capacity block, the
/// "Not checked" card, the Insights section, the analysis error banner and the recompute bar.
/// </summary>
public partial class ResultsView : ReactiveUserControl<ResultsViewModel>
{
    public ResultsView()
    {
        this.InitializeComponent();

        // Everything registered here is disposed when the view deactivates.
        this.WhenActivated(disposables =>
        {
            // The DataContext is set so that XAML bindings inside the templates resolve against
            // the view model.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.Strip, v => v.LimitStateStrip.DataContext).DisposeWith(disposables);

            // A card request from the view model brings that card (or the "Not checked" section) into view.
            this.WhenAnyValue(v => v.ViewModel)
                .WhereNotNull()
                .Select(vm => vm.CardRequests)
                .Switch()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(this.BringCardIntoView)
                .DisposeWith(disposables);

            // Results settings: show the governing load case.
            this.Bind(this.ViewModel, vm => vm.ShowGoverningLoadCase, v => v.ShowGoverningLcCheckBox.IsChecked)
                .DisposeWith(disposables);

            // Results settings: hide the deactivated checks.
            this.Bind(this.ViewModel, vm => vm.HideDeactivatedChecks, v => v.HideDeactivatedCheckBox.IsChecked)
                .DisposeWith(disposables);

            this.OneWayBind(this.ViewModel, vm => vm.ShowGoverningLoadCase, v => v.CheckCardsItemsControl.Tag)
                .DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.Cards, v => v.CheckCardsItemsControl.ItemsSource)
                .DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.CapacityRows, v => v.CapacityListItemsControl.ItemsSource)
                .DisposeWith(disposables);
            this.OneWayBind(
                    this.ViewModel, vm => vm.ShowCapacityBlock,
                    v => v.CapacityCard.Visibility,
                    shown => shown.ToVisibility())
                .DisposeWith(disposables);

            // The section's stated design force.
            this.OneWayBind(this.ViewModel, vm => vm.CapacityStatedForce, v => v.CapacityStatedForceText.Text)
                .DisposeWith(disposables);

            // The axial force box of the section-capacity block.
            this.Bind(this.ViewModel, vm => vm.CapacityAxialForce_kN, v => v.CapacityAxialForceBox.Value)
                .DisposeWith(disposables);

            // Mouse-wheel support on the force box.
            NumberBoxHelper.SubscribeMouseWheel(this.CapacityAxialForceBox)
                .DisposeWith(disposables);

            // "Check design = stated".
            this.BindCommand(this.ViewModel, vm => vm.CheckDesignForceCommand, v => v.CheckDesignForceButton)
                .DisposeWith(disposables);

            // "Not checked" section - the catch-all grouping.
            this.OneWayBind(
                    this.ViewModel, vm => vm.NotChecked.Groups,
                    v => v.NotCheckedGroupsItemsControl.ItemsSource)
                .DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.NotChecked.Heading, v => v.NotCheckedHeadingText.Text)
                .DisposeWith(disposables);
            this.OneWayBind(
                    this.ViewModel, vm => vm.NotChecked.TotalCountLabel,
                    v => v.NotCheckedTotalText.Text)
                .DisposeWith(disposables);
            // Screen readers get the heading as the button's name. It is read each time a view
            // model is assigned.
            this.WhenAnyValue(v => v.ViewModel).Where(vm => vm is not null)
                .Subscribe(vm => AutomationProperties.SetName(this.NotCheckedHeaderButton, vm.NotChecked.Heading))
                .DisposeWith(disposables);
            this.OneWayBind(
                    this.ViewModel, vm => vm.NotChecked.IsVisible,
                    v => v.NotCheckedCard.Visibility,
                    shown => shown.ToVisibility())
                .DisposeWith(disposables);
            this.BindCommand(
                    this.ViewModel, vm => vm.NotChecked.ToggleCollapsedCommand,
                    v => v.NotCheckedHeaderButton)
                .DisposeWith(disposables);
            this.OneWayBind(
                    this.ViewModel, vm => vm.NotChecked.IsCollapsed,
                    v => v.NotCheckedChevron.Glyph,
                    collapsed => collapsed ? Icons.ChevronRight : Icons.ChevronDown)
                .DisposeWith(disposables);
            this.OneWayBind(
                    this.ViewModel, vm => vm.NotChecked.CollapsedSummary,
                    v => v.NotCheckedCollapsedSummaryText.Text)
                .DisposeWith(disposables);
            // The summary shows only while the card is collapsed, and the body only while it is
            // open, so exactly one of them is visible.
            this.OneWayBind(
                    this.ViewModel, vm => vm.NotChecked.IsCollapsed,
                    v => v.NotCheckedCollapsedSummaryText.Visibility,
                    collapsed => collapsed.ToVisibility())
                .DisposeWith(disposables);
            this.OneWayBind(
                    this.ViewModel, vm => vm.NotChecked.IsCollapsed,
                    v => v.NotCheckedBody.Visibility,
                    collapsed => (!collapsed).ToVisibility())
                .DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.NotChecked.RestoreLine, v => v.NotCheckedRestoreButton.Content)
                .DisposeWith(disposables);
            this.BindCommand(
                    this.ViewModel, vm => vm.NotChecked.ToggleRevealHiddenRowsCommand,
                    v => v.NotCheckedRestoreButton)
                .DisposeWith(disposables);
            // With no restore line there is nothing to restore, so the button is hidden.
            this.OneWayBind(
                    this.ViewModel, vm => vm.NotChecked.RestoreLine,
                    v => v.NotCheckedRestoreButton.Visibility,
                    restoreLine => (restoreLine is not null).ToVisibility())
                .DisposeWith(disposables);

            // The Insights rows.
            this.OneWayBind(this.ViewModel, vm => vm.Insights, v => v.InsightsItemsControl.ItemsSource)
                .DisposeWith(disposables);

            // Collapse the Insights section while it has no rows.
            var insightsShown = this.WhenAnyValue(v => v.ViewModel)
                .Select(vm => vm is null
                    ? Observable.Return(false)
                    : Observable
                        .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                            h => vm.Insights.CollectionChanged += h,
                            h => vm.Insights.CollectionChanged -= h)
                        .Select(_ => System.Reactive.Unit.Default)
                        .StartWith(System.Reactive.Unit.Default)
                        .ObserveOn(RxSchedulers.MainThreadScheduler)
                        .Select(_ => vm.Insights.Count > 0))
                .Switch();
            // The insights handler attaches to the Insights collection of the current view model
            // and moves to the new one when the view model changes. This subscription and the
            // combination below each attach a handler of their own.
            insightsShown
                .Subscribe(shown =>
                    this.InsightsSection.Visibility = shown.ToVisibility())
                .DisposeWith(disposables);

            // The "Not checked" header keeps its cog clearance only while no card, capacity block or
            // Insights section is shown.
            this.WhenAnyValue(v => v.ViewModel)
                .WhereNotNull()
                .Select(vm =>
                {
                    IEnumerable<IObservable<bool>> cards = vm.Cards.Select(card => card.WhenAnyValue(c => c.IsShown));
                    // The capacity flag and insightsShown are always in the list, so CombineLatest
                    // never gets an empty set of sources. Every source emits at once
                    // (WhenAnyValue, StartWith), so the first value arrives without waiting for a
                    // change. The card list is read when the view model is assigned.
                    return cards
                        .Append(vm.WhenAnyValue(x => x.ShowCapacityBlock))
                        .Append(insightsShown)
                        .CombineLatest()
                        .Select(cardsAbove => cardsAbove.Any(shown => shown));
                })
                .Switch()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(anyCardAbove =>
                {
                    // The cog clearance is shown only when nothing is shown above the "Not
                    // checked" card.
                    this.NotCheckedCogClearance.Visibility = (!anyCardAbove).ToVisibility();
                })
                .DisposeWith(disposables);

            // While a re-check is in flight the check rows fade to 45 % opacity and the recompute bar
            // goes to its active state; on the in-flight → done edge the results reveal plays.
            var isInFlightObs = this.WhenAnyValue(x => x.ViewModel.IsInFlight);
            isInFlightObs
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(inFlight =>
                {
                    // At 45 % opacity the old rows stay readable while they are out of date.
                    this.CheckRowsRegion.Opacity = inFlight ? 0.45 : 1.0;
                    this.RecomputeBar.IsActive = inFlight;
                })
                .DisposeWith(disposables);

            // A failed run shows the error banner and hides the stale check rows.
            this.OneWayBind(this.ViewModel, vm => vm.AnalysisErrorMessage, v => v.ResultsErrorBanner.Message)
                .DisposeWith(disposables);
            this.WhenAnyValue(x => x.ViewModel.AnalysisErrorMessage)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(error =>
                {
                    // A null or empty message counts as no error. The banner and the check rows
                    // are never visible together.
                    var hasError = string.IsNullOrEmpty(error) == false;
                    this.ResultsErrorBanner.Visibility = hasError.ToVisibility();
                    this.CheckRowsRegion.Visibility = (hasError == false).ToVisibility();
                })
                .DisposeWith(disposables);

            // Buffer(2, 1) pairs each IsInFlight value with the one before it, so the reveal plays
            // only on a true → false edge. The first value alone never fires, so activating the
            // view while idle plays nothing. The Count check drops the one-item buffer left when
            // the sequence completes.
            isInFlightObs
                .Buffer(2, 1)
                .Where(pair => pair.Count == 2 && pair[0] && pair[1] == false)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => this.PlayResultsRevealAnimation())
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Brings the card of <paramref name="category"/> into view; when that card is missing or hidden,
    /// the "Not checked" section is brought into view instead (if it is visible).
    /// </summary>
    private void BringCardIntoView(DesignCheckCategory category)
    {
        var card = this.ViewModel?.Card(category);
        // A card that is missing or hidden falls back to the "Not checked" card, and only while
        // that card is visible. ContainerFromItem gives null for a card with no generated
        // container, and then nothing scrolls.
        FrameworkElement? target = (card is null || card.IsShown == false)
            ? (this.NotCheckedCard.Visibility == Visibility.Visible ? this.NotCheckedCard : null)
            : this.CheckCardsItemsControl.ItemContainerGenerator.ContainerFromItem(card) as FrameworkElement;
        // The requested rect is at least one viewport tall (and no taller than one screen), so the
        // scroller shows the card together with what lies below it. For example, a 120 px card in
        // an 800 px viewport on a 1080 px screen requests a rect 800 px tall.
        var viewport = target is null ? 0 : (target.ParentOf().SelfAndAncestors().OfType<ScrollViewer>().FirstOrDefault()?.ViewportHeight ?? SystemParameters.PrimaryScreenHeight);
        target?.BringIntoView(new Rect(0, 0, target.ActualWidth,
            Math.Max(target.ActualHeight, Math.Min(viewport, SystemParameters.PrimaryScreenHeight))));
    }

    private void OnCardHeadingLoaded(object? sender, RoutedEventArgs e)
    {
        // Loaded can come from a TextBlock whose DataContext is not a card yet, and such a heading
        // is left alone.
        if (sender is not TextBlock host || host.DataContext is not CheckCardViewModel card)
        {
            return;
        }

        // Text is written only while the template has put no inlines in the heading. Writing Text
        // adds an inline, so a later Loaded, such as after the item is re-added to the tree,
        // leaves the heading as it is.
        if (host.Inlines?.Count == 0)
        {
            host.Text = card.Heading;
        }
    }

    /// <summary>
    /// Sweeps each utilisation meter of the check cards that has a width, staggered by 30 ms per meter,
    /// unless reduced motion is on.
    /// </summary>
    private void PlayResultsRevealAnimation()
    {
        // With reduced motion on, no meter is animated at all.
        if (AnimationHelper.IsReducedMotion)
        {
            return;
        }

        var index = 0;
        foreach (var bar in UtilizationBars(this.CheckCardsItemsControl))
        {
            // A meter with no width is skipped, but index still advances, so the delay follows the
            // meter's position. The meter at index 3 starts at 90 ms even if an earlier one was
            // skipped.
            if (bar.ActualWidth > 0)
            {
                UtilizationSweep.Play(
                    bar, TimeSpan.FromMilliseconds(index * 30), new Duration(AnimationHelper.Slow));
            }

            index++;
        }
    }

    /// <summary>
    /// Every <see cref="UtilisationMeter"/> in <paramref name="parent"/>'s visual subtree.
    /// </summary>
    private static IEnumerable<UtilisationMeter> UtilizationBars(DependencyObject parent)
    {
        // The search is depth-first and does not descend into a meter, so a meter nested inside
        // another meter is never returned.
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is UtilisationMeter bar)
            {
                yield return bar;
            }
            else
            {
                foreach (var found in UtilizationBars(child))
                {
                    yield return found;
                }
            }
        }
    }
}
