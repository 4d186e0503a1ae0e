using ZalroNo.Section.Core.ViewModels.Design;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.Design;

/// <summary>Section - Design tab — proposal-list layout, in the ReactiveUI shape (code-behind) — a one-way summary of the criteria and the LRFD ladder with an editor, a Run / Cancel control that drives the proposal exploration (disabled with a reason while the inputs are incomplete; run locked while a proposal is open — a banner names the open proposal), and the bounded proposal list (up to three proposals, narrowest-feasible first, each expanding the same per-check trace — plus a pinned, clearly labelled current-section card). The cost seed is a planning AUTO-QTO reference that travels with the design to quantities; a one-shot banner (shown once per design, dismissible) carries its indicative-market-default note (not a project rate card); the seed rates sit on the Quantities tab.</summary>
public partial class DesignView : ReactiveUserControl<DesignViewModel>
{
    public DesignView()
        : base()
    {
        // Must run before the activation block, because every binding below reaches named elements
        // created from the markup.
        InitializeComponent();

        // Every subscription below is disposed on deactivation and rebuilt on the next activation.
        this.WhenActivated(d =>
        {
            // Re-prime the single editor surface (inputs + ladders) on adopt and activation.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(d);

            // Re-prime the host ranking editor when the design is adopted; the host re-primes the current
            // order on its own. The proposal list rehomes too — list, completeness, input keys.
            this.WhenAnyValue(x => x.ViewModel)
                .Subscribe(vm =>
                {
                    // A null view model clears both hosts, so they drop their old design rather
                    // than keep showing it. The ranking editor gets only the RankBy slice, while
                    // the proposal list gets the whole design view model.
                    RankByHost.ViewModel = vm?.RankBy;      // Criterion editing moved here from Results
                    ProposalsHost.ViewModel = vm;
                })
                .DisposeWith(d);

            // The current-design card renders from the VM's projection (null = hidden).
            this.WhenAnyValue(x => x.ViewModel.CurrentDesign)
                .Subscribe(card =>
                {
                    // A null card collapses the card and returns early, leaving the previous badge
                    // and text in place. They are not shown again until a non-null card overwrites
                    // every field.
                    CurrentDesignCard.Visibility = (card != null).ToVisibility();
                    if (card == null) return;
                    CurrentDesignBadge.Text = card.Badge;
                    // The tone is mapped through the shared verdict helper, so the card's badge
                    // matches the colouring used by proposals.
                    CurrentDesignBadge.Status = DesignCheckBrushHelper.VerdictBadgeStatus(card.Tone);
                    CurrentDesignLayoutText.Text = card.Layout;
                    CurrentDesignFootText.Text = card.FootLine;
                })
                .DisposeWith(d);

            // The current design's checks — the stored section re-evaluated, stepped like a proposal, scaled and
            // verdicted by its own governing ratio, each row meetings a target.
            this.OneWayBind(ViewModel, vm => vm.CurrentDesignChecks, v => v.CurrentDesignChecks.ItemsSource)
                .DisposeWith(d);

            // The vary-count toggles — reinforcement varies on a toggle, each geometry
            // dimension varies when its bound ladder has two or more steps (groups act only when their axis
            // is free, and a group with no free toggle is hidden). Section width heads the dimensions.
            this.Bind(ViewModel, vm => vm.VaryLongitudinalBars, v => v.VaryBarsToggle.IsChecked,
                b => b, b => b == true).DisposeWith(d);
            // The converters map an indeterminate (null) check state to false, so the view model
            // only ever receives true or false.
            this.Bind(ViewModel, vm => vm.VaryStirrups, v => v.VaryStirrupsToggle.IsChecked,
                b => b, b => b == true).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.VarySectionWidth, v => v.VaryWidthToggle.IsChecked,
                b => b, b => b == true).DisposeWith(d);
            // Two-way binding, so typed bounds reach the view model directly. Ordering between the
            // min and max values is left to the view model.
            this.Bind(ViewModel, vm => vm.SectionWidthMin_mm, v => v.WidthMinBox.Value)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SectionWidthMax_mm, v => v.WidthMaxBox.Value)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.VarySectionHeight, v => v.VaryHeightToggle.IsChecked,
                b => b, b => b == true).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SectionHeightMin_mm, v => v.HeightMinBox.Value)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SectionHeightMax_mm, v => v.HeightMaxBox.Value)
                .DisposeWith(d);

            // Enabled state and visibility move together, so a bounds row that comes back into
            // view is already editable.
            this.WhenAnyValue(x => x.ViewModel.VarySectionWidth)
                .Subscribe(free =>
                {
                    WidthBoundsRow.IsEnabled = free;
                    WidthBoundsRow.Visibility = free.ToVisibility();
                }).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.VarySectionHeight)
                .Subscribe(free =>
                {
                    HeightBoundsRow.IsEnabled = free;
                    HeightBoundsRow.Visibility = free.ToVisibility();
                }).DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.SectionWidthLadder, v => v.WidthLadderText.Text)
                .DisposeWith(d);
            // Only null hides the ladder line. An empty string keeps it visible, unlike the
            // search-method note, which also hides on an empty string.
            this.WhenAnyValue(x => x.ViewModel.SectionWidthLadder)
                .Subscribe(text => WidthLadderText.Visibility = (text != null).ToVisibility())
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SectionHeightLadder, v => v.HeightLadderText.Text)
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SectionHeightLadder)
                .Subscribe(text => HeightLadderText.Visibility = (text != null).ToVisibility())
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.LongitudinalBarsLadder, v => v.LongitudinalBarsLadderText.Text)
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.LongitudinalBarsLadder)
                .Subscribe(text => LongitudinalBarsLadderText.Visibility = (text != null).ToVisibility())
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.StirrupsLadder, v => v.StirrupsLadderText.Text)
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.StirrupsLadder)
                .Subscribe(text => StirrupsLadderText.Visibility = (text != null).ToVisibility())
                .DisposeWith(d);

            // The cost seed's indicative-market-default note is carried once (a one-shot banner
            // shown while its revision waits dismissal).
            CostSeedNoteBanner.Message = "Indicative market defaults - review the rates for your project and region.";
            // The banner's action is the dismissal. Once dismissed, ShowCostSeedNote drives the
            // banner hidden below.
            this.OneWayBind(ViewModel, vm => vm.DismissCostSeedNoteCommand, v => v.CostSeedNoteBanner.ActionCommand)
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.ShowCostSeedNote)
                .Subscribe(show => CostSeedNoteBanner.Visibility = show.ToVisibility())
                .DisposeWith(d);

            // Run toggles in place with Cancel over the same fixed-width dock; the gated-reason surface names
            // the run gate only when the design alone isn't the blocker — while designing with a proposal
            // open, that message owns the slot (the open proposal is the fix; both lines held).
            // A gate may publish multi-line sentences, one paragraph per line.
            this.BindCommand(ViewModel, vm => vm.RunCommand, v => v.RunButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.CancelButton).DisposeWith(d);
            // Run and Cancel share one grid cell in the fixed-width dock, and exactly one of them
            // is visible at a time. Anything keyed to Run's visibility is therefore also keyed to
            // the in-flight state.
            this.WhenAnyValue(x => x.ViewModel.IsInFlight)
                .Subscribe(busy => { RunButton.Visibility = (!busy).ToVisibility(); CancelButton.Visibility = busy.ToVisibility(); })
                .DisposeWith(d);
            // While a proposal is open, Run (Suggest again) steps back to secondary beside Apply; on
            // close it reads as the lead again — the style follows design state, not only presence.
            this.WhenAnyValue(x => x.ViewModel.IsAProposalOpen)
                .Subscribe(open => RunButton.SetResourceReference(Button.StyleProperty,
                    open ? "SecondaryButtonStyle" : "PrimaryButtonStyle"))
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CannotRunReasonBesideRun, v => v.CannotRunMessage.Text)
                .DisposeWith(d);
            // Shown only when idle, with a non-empty reason and no section refusal. A refusal has
            // its own header note, so this slot stays collapsed rather than showing two blockers
            // at once.
            this.WhenAnyValue(x => x.ViewModel.CannotRunReasonBesideRun, x => x.ViewModel.IsInFlight,
                              x => x.ViewModel.SectionRefusal)
                .Subscribe(t => CannotRunMessage.Visibility =
                    (!t.Item2 && !string.IsNullOrEmpty(t.Item1) && t.Item3 is null).ToVisibility())
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SearchMethodNote, v => v.SearchMethodNote.Text).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SearchMethodNote)
                .Subscribe(note => SearchMethodNote.Visibility =
                    string.IsNullOrEmpty(note) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SectionRefusal, v => v.SectionRefusalMessage.Text).DisposeWith(d);
            // A group whose axis is offered but whose toggle is suppressed (a single-candidate ladder) collapses
            // together with its toggle. Offer only — a refusal empties the ladders too, and
            // collapsing on them would flip the row's height in the middle of the navigation's own exit
            // animation; the lifetime story wears the groups here (editable only post-navigation, dimmed while
            // in flight — the clearance stays reachable).
            this.WhenAnyValue(x => x.ViewModel.OffersStirrups)
                .Subscribe(offered => StirrupsAxis.Visibility = offered.ToVisibility())
                .DisposeWith(d);
            // While a run is in flight or a refusal stands, the whole criteria stack is disabled
            // but stays laid out. The row heights never change, and the refusal clearance remains
            // visible above.
            this.WhenAnyValue(x => x.ViewModel.IsInFlight, x => x.ViewModel.SectionRefusal)
                .Subscribe(t => CriteriaGroups.IsEnabled = !t.Item1 && t.Item2 == null)
                .DisposeWith(d);
        });
    }
}
