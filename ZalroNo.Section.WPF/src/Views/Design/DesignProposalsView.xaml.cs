using System.Reactive.Disposables;
using System.Windows.Automation;

using ZalroNo.Section.Core.ViewModels.Design;
using ZalroNo.Section.WPF.Helpers;

using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Design;

public partial class DesignProposalsView : ReactiveUserControl<DesignViewModel>
{
    public DesignProposalsView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // Named elements in the XAML can bind against the view model through DataContext as
            // well as through these code-behind bindings.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(d);

            // the band endures across the whole moment -- only its word changes from "Proposals"
            // to "Searching"
            this.WhenAnyValue(x => x.ViewModel.IsInFlight)
                .Subscribe(busy =>
                {
                    ProposalsBand.Text = busy ? "Searching" : "Proposals";

                    // the bar exists only while the search does, and the List only once it's over
                    RunProgressBar.Visibility = busy.ToVisibility();
                    ProposalsItemsControl.Visibility = (!busy).ToVisibility();
                    BestSoFarItemsControl.Visibility = busy.ToVisibility();
                })
                .DisposeWith(d);

            // The List's band closes on its trailing text; while a search runs it shows the
            // tally of tried and passed instead.
            this.WhenAnyValue(x => x.ViewModel.ListTrailing, x => x.ViewModel.IsInFlight,
                    x => x.ViewModel.TriedSoFar, x => x.ViewModel.FeasibleSoFar)
                .Subscribe(t =>
                {
                    var (text, busy, tried, pass) = t;

                    ListTrailingText.Text = text ?? string.Empty;
                    // "N0" groups digits in the current culture with no decimals, e.g. 12345
                    // becomes "12,345".
                    TriedCount.Text = tried.ToString("N0");
                    PassCount.Text = pass.ToString("N0");
                    // With nothing passed yet the tally reads only "1,200 tried", not "1,200
                    // tried, 0 passed".
                    PassPart.Visibility = (pass > 0).ToVisibility();
                    AutomationProperties.SetName(RunCounts, text ?? string.Empty);

                    ListTrailingText.Visibility = (!busy).ToVisibility();
                    RunCounts.Visibility = busy.ToVisibility();
                    // With no trailing text the header drops the whole slot, so the tried and
                    // passed counts stay hidden even during a search.
                    ProposalsBand.Trailing = text is null ? null : TrailingSlot;
                })
                .DisposeWith(d);

            // indeterminate until a fraction arrives
            this.WhenAnyValue(x => x.ViewModel.ProgressFraction)
                .Subscribe(f =>
                {
                    RunProgressBar.IsIndeterminate = f is null;
                    // the bar runs from 0 to 1, so 0.25 fills a quarter; 0 is only a placeholder
                    // while indeterminate.
                    RunProgressBar.Value = f ?? 0;
                })
                .DisposeWith(d);

            // the claim line, its re-run link and the blind spots behind it follow the run
            this.WhenAnyValue(x => x.ViewModel.ClaimLine)
                .Subscribe(line =>
                {
                    ClaimLineText.Text = line?.Text ?? string.Empty;
                    // the ". " appears only when a re-run link follows, so a claim line without
                    // one has no dangling separator.
                    ClaimLineSeparator.Text = line?.ReRunLabel is null ? string.Empty : ". ";
                    ReRunWithSeedText.Text = line?.ReRunLabel ?? string.Empty;
                    ClaimLineBlock.Visibility = (line is not null).ToVisibility();

                    // the glyph opens the blind spots; with none to show it goes
                    var blindSpots = line?.BlindSpots ?? [];
                    BlindSpotGlyph.Visibility = (blindSpots.Count > 0).ToVisibility();
                    // an empty source clears blind spots left over from the previous claim line.
                    BlindSpotList.ItemsSource = blindSpots;
                })
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.ReRunWithSeedCommand, v => v.ReRunWithSeedLink)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Proposals, v => v.ProposalsItemsControl.ItemsSource)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ShowEveryProposalCommand, v => v.ShowMoreButton)
                .DisposeWith(d);

            // the empty-state panel shows only while the view model offers one
            this.WhenAnyValue(x => x.ViewModel.EmptyState)
                .Subscribe(state =>
                {
                    NoProposalsState.Heading = state?.Heading;
                    NoProposalsState.Description = state?.Description;
                    // Heading and Description are cleared too, so a hidden panel keeps no old
                    // text.
                    NoProposalsState.Visibility = (state is not null).ToVisibility();
                })
                .DisposeWith(d);

            // the stale note shows only while no search runs; the List and the claim line
            // dim under it
            this.WhenAnyValue(x => x.ViewModel.StaleNote, x => x.ViewModel.IsInFlight)
                .Subscribe(t =>
                {
                    // during a search the stale note and the dimming both lift, whatever StaleNote
                    // holds.
                    var showStale = t.Item1 is not null && !t.Item2;
                    StaleNote.Text = showStale ? t.Item1 : null;
                    StaleNote.Visibility = showStale.ToVisibility();
                    ProposalsItemsControl.Opacity = showStale ? SupersededOpacity : 1;
                    ClaimLineBlock.Opacity = showStale ? SupersededOpacity : 1;
                })
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.BestSoFar, v => v.BestSoFarItemsControl.ItemsSource)
                .DisposeWith(d);

            // while a search runs the best-so-far rows stand in for the List: "Nothing passes
            // yet" until one passes, then the foot under them
            this.WhenAnyValue(x => x.ViewModel.IsInFlight, x => x.ViewModel.BestSoFar.Count)
                .Subscribe(t =>
                {
                    // Neither shows outside a search, since both need IsInFlight.
                    NothingPassesYetText.Visibility = (t.Item1 && t.Item2 == 0).ToVisibility();
                    BestSoFarFoot.Visibility = (t.Item1 && t.Item2 > 0).ToVisibility();
                })
                .DisposeWith(d);
        });
    }

    // the stale note sits in front of the List -- the Proposals stay visible, only dimmed
    private const double SupersededOpacity = 0.45;
}
