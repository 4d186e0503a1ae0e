using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ZalroNo.Desktop.Animations;
using ZalroNo.Desktop.Markup;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Views.Results.DesignCheckRow;
using ZalroNo.UI.Controls;
using ZalroNo.UI.Helpers;
using ZalroNo.UI.Models;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Results;

/// <summary>The inspector inside a DesignCheckRow popup: source, verdict, breakdown, disclosure.</summary>
public partial class DesignCheckDetailsView : ReactiveUserControl<DesignCheckRowViewModel>
{
    /// <summary>
    /// How far left the Assumptions pane reaches before the derivation pane gets the rest. Set on the
    /// pane's MaxWidth rather than read back from its laid-out width: the pane grows toward any
    /// spare room, so its actual width runs out to the window edge and is not what the
    /// pane-versus-popup decision should count against.</summary>
    private const double AssumptionsPaneMaxWidth = 240;

    // One pulse per changed step; the peak is blended below against the panel behind it.
    private static readonly Duration HighlightDuration = new(TimeSpan.FromMilliseconds(750));

    private static readonly CubicEase HighlightEase = new() { EasingMode = EasingMode.EaseOut };

    // The steps list from the last apply, and the row it belonged to. A different row is never
    // diffed against the previous row's steps.
    private ImmutableArray<CalculationStep> _previousSteps;
    private DesignCheckRowViewModel _previousStepsOf;

    /// <summary>The pane's share of the popup's height when it stacks above the derivation.</summary>
    private const double StackedAssumptionsHeightShare = 0.4;
    /// <summary>
    /// This is the gutter share the docked pane may take, before clamping to the minimum and
    /// maximum widths.
    /// </summary>
    private const double DockedAssumptionsPaneShare = 0.3;
    private const double DockedAssumptionsPaneMinWidth = 200;

    // Set once the status badge and counter have been moved into another verdict slot.
    private bool _verdictLent;

    /// <summary>When set, a hosting popup is kept invisible on open until its size has been applied.</summary>
    public bool RevealPopupAfterLayout { get; set; }

    public DesignCheckDetailsView()
    {
        InitializeComponent();

        // The cap is set in code so the constant used in measuring and the pane's limit cannot
        // drift apart.
        AssumptionsPane.MaxWidth = AssumptionsPaneMaxWidth;
        // A change in the pane's width asks the popup for its size again.
        AssumptionsPane.SizeChanged += OnAssumptionsPaneSizeChanged;
        // Showing and hiding resets the held size and, for a reveal-after-layout host, hides it until sized.
        IsVisibleChanged += OnShownOrHidden;
        // The docked layout follows this view's own size.
        SizeChanged += (_, _) => LayOutTheDockedPanes();

        this.WhenActivated(d =>
        {
            // A swapped view builds a new tree with its transient state already clean.
            _previousSteps = default;

            // One binding per row: the hosting ContentControl keeps this view alive while the popup
            // is closed, so each ViewModel change re-binds rather than accumulating a dead pipe.
            this.OneWayBind(ViewModel, vm => vm.StatusText, v => v.StatusBadge.Text)
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.NarrativeSummary)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(s => InlineMath.SetText(NarrativeText, s!))
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.NarrativeSummary)
                .Subscribe(s => NarrativeText.Visibility = (!string.IsNullOrEmpty(s)).ToVisibility())
                .DisposeWith(d);
            // Caveat caption above Summary on a Pass.
            this.WhenAnyValue(x => x.ViewModel.PopupVerdictNote)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(note => PassCaveatNote.Text = note!)
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.PopupVerdictLines)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(lines =>
                {
                    VerdictLinesList.ItemsSource = lines;
                    VerdictLinesList.Visibility = (lines is { Count: > 0 }).ToVisibility();
                })
                .DisposeWith(d);
            // Detail note from the row's result disclosure and its content.
            this.WhenAnyValue(x => x.ViewModel.Result, x => x.ViewModel.Content)
                .Select(t => DesignCheckNarrativeProjection.PopupNote(t.Item1.Disclosure?.DetailNote, t.Item2))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(note =>
                {
                    InlineMath.SetText(DetailNoteText, note ?? "");
                    DetailNoteSection.Visibility = (!string.IsNullOrEmpty(note)).ToVisibility();
                })
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.Details)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(details =>
                {
                    BreakdownNote.Text = details?.BreakdownNote;
                    BreakdownNote.Visibility = (details?.BreakdownNote is not null).ToVisibility();
                })
                .DisposeWith(d);

            this.WhenAnyValue(
                    x => x.ViewModel.Result,
                    x => x.ViewModel.Content,
                    x => x.ViewModel.Details,
                    x => x.ViewModel.HasCalculationSteps,
                    x => x.ViewModel.LoadCaseDisplayMode)
                .Select(t => t.Item4 || t.Item5 == LoadCaseDisplayMode.Multi
                    || t.Item3?.BreakdownNote is not null
                    || !string.IsNullOrEmpty(DesignCheckNarrativeProjection.PopupNote(t.Item1.Disclosure?.DetailNote, t.Item2)))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(hasBody =>
                {
                    // With nothing below the band, its divider and the derivation's vertical
                    // padding collapse to zero.
                    VerdictBand.BorderThickness = hasBody ? new Thickness(0, 0, 0, 1) : new Thickness(0);
                    DerivationScroller.Padding = new Thickness(16, hasBody ? 16 : 0, 16, hasBody ? 16 : 0);
                })
                .DisposeWith(d);

            this.WhenAnyValue(
                    x => x.ViewModel.PublishedResistance,
                    x => x.ViewModel.PublishedResistanceDivergence,
                    x => x.ViewModel.PublishedResistanceSource)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(t =>
                {
                    var (figures, divergence, source) = t;
                    PublishedFigure.Figures = figures;
                    PublishedFigure.Divergence = divergence;
                    PublishedFigure.Source = source;
                })
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.ShowVerdictBlock)
                .Subscribe(show => VerdictBlock.Visibility = show.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.ShowEmptyState)
                .Subscribe(show => EmptyStatePanel.Visibility = show.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.HeadComparison)
                .Subscribe(comparison =>
                {
                    HeadComparisonFormula.Formula = comparison ?? "";
                    HeadComparisonFormula.Visibility = (comparison is not null).ToVisibility();
                })
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.ShowUtilization, x => x.ViewModel.ShowUtilizationBar)
                .Subscribe(show =>
                {
                    UtilizationCounter.Visibility = show.Item1.ToVisibility();
                    CounterMeter.Visibility = show.Item2.ToVisibility();
                })
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.UtilizationBarWidth, v => v.CounterMeter.Fill)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Band, v => v.CounterMeter.Band)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.EmptyStateTitle, v => v.EmptyStateTitleText.Text).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.EmptyStateMessage)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(m => InlineMath.SetText(EmptyStateMessageText, m!)).DisposeWith(d);

            // Information outranks could-not-be-checked, which outranks the status itself. The
            // switch has no default arm, so a new DesignCheckStatus member needs an arm here or it
            // throws at run time.
            this.WhenAnyValue(x => x.ViewModel.Status, x => x.ViewModel.IsInformation, x => x.ViewModel.CouldNotBeChecked)
                .Subscribe(t => StatusBadge.Status = t.Item2 ? BadgeStatus.Information
                    : t.Item3 ? BadgeStatus.Fail // A row that could not be carried out is never a Pass
                    : t.Item1 switch
                    {
                        DesignCheckStatus.Pass => BadgeStatus.Pass,
                        DesignCheckStatus.Fail => BadgeStatus.Fail,
                        DesignCheckStatus.Warning or DesignCheckStatus.Caveat => BadgeStatus.Warning,
                        DesignCheckStatus.NotRun or DesignCheckStatus.NotImplemented or DesignCheckStatus.NotCalculated => BadgeStatus.NotRun,
                        DesignCheckStatus.Accepted or DesignCheckStatus.NotApplicable or DesignCheckStatus.NotRequired => BadgeStatus.Neutral,
                    })
                .DisposeWith(d);

            // Information rows take the tertiary text colour; the others follow their status.
            this.WhenAnyValue(x => x.ViewModel.Status, x => x.ViewModel.Standing)
                .Subscribe(t => UtilizationCounter.SetResourceReference(Control.ForegroundProperty,
                    t.Item2 is RowStanding.Information ? "TextFillColorTertiaryBrush" : DesignCheckBrushHelper.UtilizationTextBrushKey(t.Item1)))
                .DisposeWith(d);

            // Switch on the kind rather than treating the number as optional: an unbounded row
            // counts up to a full 100.
            this.WhenAnyValue(x => x.ViewModel.Utilization)
                .Subscribe(utilization => UtilizationCounter.TargetValue = utilization switch
                {
                    RowUtilization.Measured { Ratio: var ratio } => ratio * 100,
                    RowUtilization.Unbounded => 100,
                })
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.UtilizationPercentage, v => v.UtilizationCounter.FinalText)
                .DisposeWith(d);

            // Beside the figure so the worst case the design rests on is named wherever it shows.
            this.OneWayBind(ViewModel, vm => vm.SingleLoadCaseText, v => v.SingleLoadCaseLabel.Text)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.LoadCaseUtilizations, v => v.LoadCaseList.ItemsSource)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.LoadCaseMaxRatio, v => v.LoadCaseList.Tag)
                .DisposeWith(d);

            // The single-case caption while the verdict is not lent, and the load-case list when all are expanded.
            this.WhenAnyValue(x => x.ViewModel.LoadCaseDisplayMode, x => x.ViewModel.Standing)
                .Subscribe(t =>
                {
                    // The caption is suppressed while lent, since the counter it sits beside has
                    // moved.
                    SingleLoadCaseLabel.Visibility = (!_verdictLent && t.Item1 == LoadCaseDisplayMode.Single
                        && DesignCheckNarrativeProjection.NamesTheLoadCaseInTheVerdict(t.Item2)).ToVisibility();
                    LoadCaseExpander.Visibility = (t.Item1 == LoadCaseDisplayMode.Multi).ToVisibility();
                })
                .DisposeWith(d);

            // While lent, the band shows only when the verdict block has something of its own to show.
            this.WhenAnyValue(
                    x => x.ViewModel.ShowVerdictBlock,
                    x => x.ViewModel.LoadCaseDisplayMode,
                    x => x.ViewModel.NarrativeSummary,
                    x => x.ViewModel.PopupVerdictLines,
                    x => x.ViewModel.PopupVerdictNote,
                    x => x.ViewModel.HeadComparison)
                .Subscribe(t =>
                {
                    var (show, mode, summary, verdictLines, verdictNote, headComparison) = t;
                    // While the verdict is not lent, the caption mode alone keeps the band. Once
                    // the badge and counter have moved out, the band needs summary, lines, note or
                    // comparison of its own.
                    var visible = !_verdictLent
                        ? show || mode == LoadCaseDisplayMode.Single
                        : show && (!string.IsNullOrEmpty(summary) || verdictLines is { Count: > 0 }
                            || !string.IsNullOrEmpty(verdictNote) || headComparison is not null);
                    VerdictBand.Visibility = visible.ToVisibility();
                })
                .DisposeWith(d);
            // This subscription has no ObserveOn, so ApplyContent, and with it HoldTheShownSize,
            // runs before the scheduled SizeToDerivation below. The on-screen width is therefore
            // captured before the new content is sized.
            this.WhenAnyValue(x => x.ViewModel.Content)
                .Subscribe(content => ApplyContent(content ?? PopupContent.Empty))
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.HasCalculationSteps)
                .Subscribe(has => CalcStepsSection.Visibility = has.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.Content)
                .Subscribe(content => CalculationsHeading.Visibility = DesignCheckNarrativeProjection.ShowsCalculationsHeading(content).ToVisibility())
                .DisposeWith(d);

            // An open case text wins. Otherwise the single-case text appears here only when the
            // verdict itself does not name the load case, which complements the caption rule
            // above.
            this.WhenAnyValue(x => x.ViewModel.OpenCaseText, x => x.ViewModel.LoadCaseDisplayMode, x => x.ViewModel.SingleLoadCaseText, x => x.ViewModel.Standing)
                .Select(t => t.Item1 ?? (t.Item2 == LoadCaseDisplayMode.Single && !DesignCheckNarrativeProjection.NamesTheLoadCaseInTheVerdict(t.Item4) ? t.Item3 : null))
                .Subscribe(text => { OpenCaseLabel.Text = text ?? ""; OpenCaseLabel.Visibility = (text is not null).ToVisibility(); })
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.CombinationEditor, v => v.CombinationEditorView.ViewModel).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.RestraintEditor, v => v.RestraintEditorView.ViewModel).DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.UlsLoadPathEditor)
                .Subscribe(e => LoadPathEditorView.ViewModel = e).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.ProfiledBondSourceEditor)
                .Subscribe(e => BondSourceEditorView.ViewModel = e).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.ColdWorkedCompressionEditor)
                .Subscribe(e => ColdWorkedCompressionEditorView.ViewModel = e).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.BeyondMidDepthCrackingEditor)
                .Subscribe(e => BeyondMidDepthCrackingEditorView.ViewModel = e).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.CrackWidthStrainLevelEditor)
                .Subscribe(e => CrackWidthStrainLevelEditorView.ViewModel = e).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.HollowCoreWebShearMethodEditor)
                .Subscribe(e => HollowCoreWebShearMethodEditorView.ViewModel = e).DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.WebFlangeShearAssumptionsEditor,
                v => v.WebFlangeShearEditorView.ViewModel).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.StrutAngleEditor,
                v => v.StrutAngleEditorView.ViewModel).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.FixLevers,
                v => v.FixLeversGutterView.ViewModel).DisposeWith(d);

            // Switch follows the IsOpen of whichever FixLevers is current, for CombineLatest below.
            IObservable<bool> fixLeversOpen = this.WhenAnyValue(x => x.ViewModel.FixLevers)
                .Select(levers => levers?.WhenAnyValue(x => x.IsOpen) ?? Observable.Return(false))
                .Switch();
            fixLeversOpen
                .Subscribe(open => FixLeversSection.Visibility = open.ToVisibility())
                .DisposeWith(d);
            // The pane also shows when the fix levers are open, even on a row without adjustable
            // assumptions.
            this.WhenAnyValue(x => x.ViewModel.HasAdjustableAssumptions)
                .CombineLatest(fixLeversOpen, (has, open) => has || open)
                .Subscribe(has => AssumptionsPane.Visibility = has.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SupportsEvaluatedCombination)
                .Subscribe(on => CombinationSection.Visibility = on.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SupportsRestraintCondition)
                .Subscribe(on => RestraintSection.Visibility = on.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SupportsWebFlangeShearAssumptions)
                .Subscribe(on => WebFlangeShearSection.Visibility = on.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SupportsStrutAngle)
                .Subscribe(on => StrutAngleSection.Visibility = on.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.ShowRegionToggle)
                .Subscribe(on => RegionSection.Visibility = on.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SupportsChordAdequacyToggle)
                .Subscribe(on => ChordSection.Visibility = on.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SupportsUlsLoadPath)
                .Subscribe(on => LoadPathSection.Visibility = on.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SupportsProfiledBondSource)
                .Subscribe(on => BondSourceSection.Visibility = on.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SupportsColdWorkedCompressionSource)
                .Subscribe(on => ColdWorkedCompressionSection.Visibility = on.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SupportsBeyondMidDepthCracking)
                .Subscribe(on => BeyondMidDepthCrackingSection.Visibility = on.ToVisibility())
                .DisposeWith(d);
            // The strain-level selector shows only once the level is reached and its editor exists.
            this.WhenAnyValue(x => x.ViewModel.CrackWidthStrainLevelReached,
                    x => x.ViewModel.CrackWidthStrainLevelEditor,
                    (reached, editor) => reached && editor is not null)
                .Subscribe(on => CrackWidthStrainLevelSection.Visibility = on.ToVisibility())
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.SupportsHollowCoreWebShearMethod)
                .Subscribe(on => HollowCoreWebShearMethodSection.Visibility = on.ToVisibility())
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.MaxMomentOrConcentratedLoadRegion,
                v => v.RegionToggle.IsChecked).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.EvaluateChordAdequacy,
                v => v.ChordToggle.IsChecked).DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.ChordAdequacyExplanation)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(s => InlineMath.SetText(ChordExplanationText, s ?? ""))
                .DisposeWith(d);
            this.WhenAnyValue(x => x.ViewModel.Content)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(content => SizeToDerivation(content ?? PopupContent.Empty))
                .DisposeWith(d);

            // Deactivation stops any wait for the hosting popup.
            Disposable.Create(StopWaitingForHost).DisposeWith(d);
        });
    }

    /// <summary>The assumptions pane width the last applied popup size was computed with.</summary>
    private double _reservedPaneWidth;

    private void OnAssumptionsPaneSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Only a width that differs from the one the size was computed with asks again.
        if (e.WidthChanged && Math.Abs(e.NewSize.Width - _reservedPaneWidth) > 0.5)
            TryApplyPopupSize();
    }

    /// <summary>The content the popup is owed a size for, for later attempts.</summary>
    private PopupContent _sizeOwedFor = PopupContent.Empty;

    /// <summary>Records the content the popup is sized for and applies the size now, or on a later layout pass once hosted.</summary>
    private void SizeToDerivation(PopupContent content)
    {
        _sizeOwedFor = content;

        // A successful apply also ends any earlier wait on layout passes.
        if (TryApplyPopupSize())
        {
            StopWaitingForHost();
            return;
        }

        if (_waitingForHost)
            return;     // A refresh's answer rides the attempt already waiting out its layout pass.

        // Not hosted yet: retry on each layout pass until the popup is there.
        LayoutUpdated += OnLayoutUpdatedBeforeHosted;
        // This flag keeps a second content change from subscribing LayoutUpdated a second time.
        _waitingForHost = true;
    }

    /// <summary>
    /// Widest popup width seen while the popup is on screen, and kept for every later computation in
    /// that run, so a recompute does not narrow a running popup. A hide drops the hold.
    /// </summary>
    private double _heldWidthSinceShown;

    /// <summary>Whether the popup has been laid out since it was last shown.</summary>
    private bool _laidOutSinceShown;

    private void HoldTheShownSize()
    {
        // Nothing is held before the first layout after a show, while hidden, or when docked,
        // where the gutter decides the size.
        if (!_laidOutSinceShown || !IsVisible ||
            this.FindAncestor<DockedCalculationView>() is not null)
            return;

        // The container, not this view's width: the view is stretched to whatever the popup
        // spares and also to a narrower host's width, so the view is not the popup's math.
        var container = this.FindAncestor<InfoPopupContainer>();
        if (container is null || container.ActualWidth <= 0 || container.ActualHeight <= 0)
            return;

        // The held width only grows while shown. It is reset to zero only on hide.
        _heldWidthSinceShown = Math.Max(_heldWidthSinceShown, container.ActualWidth);

        // Height is held the same way, capped at what the room can spare.
        container.MinHeight = Math.Min(container.ActualHeight,
            PopupSizeBudget.Available(container, 0).Height);
    }

    /// <summary>
    /// On show, a reveal-after-layout host is held invisible until its size is applied, so its
    /// first appearance is the settled width. Any hide drops the pending reveal, the held width and
    /// the height floor.
    /// </summary>
    private void OnShownOrHidden(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Every show or hide starts from not laid out, so nothing is held until the popup has
        // rendered again.
        _laidOutSinceShown = false;

        if (IsVisible)
        {
            // A pinned popup is never hidden for sizing.
            if (RevealPopupAfterLayout &&
                this.FindAncestor<InfoPopupContainer>() is { IsPinned: false } container)
            {
                container.Opacity = 0;
                container.IsHitTestVisible = false;
                // The reveal is driven through the sizing path, and the Loaded marker below is
                // skipped. RevealAfterLayout marks the popup as laid out once it is shown.
                SizeToDerivation(ViewModel?.Content ?? PopupContent.Empty);
                return;
            }

            // Marks the first pass after the popup has actually been rendered and laid out,
            // so a widening that fires during the open itself is not read back as a resize.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                () => _laidOutSinceShown = IsVisible);
        }
        else
        {
            // A hide cancels a reveal that has not run yet. Otherwise a later show could find a
            // popup already made visible at a stale size.
            _popupReveal?.Abort();
            _popupReveal = null;
            _heldWidthSinceShown = 0;
            // This drops the height floor set by HoldTheShownSize, so the next opening sizes its
            // height afresh.
            this.FindAncestor<InfoPopupContainer>()?.ClearValue(FrameworkElement.MinHeightProperty);
        }
    }

    /// <summary>The pending reveal of a popup held invisible, run once layout has settled.</summary>
    private DispatcherOperation _popupReveal;

    private void RevealAfterLayout(InfoPopupContainer container, DesignCheckRowViewModel vm)
    {
        // This skips when the host doesn't reveal after layout, when the view is hidden, when the
        // popup is already shown, or when a reveal is pending. It also waits while content is
        // still missing, unless the check never ran, since a row that did not run has no content
        // to wait for.
        if (!RevealPopupAfterLayout || !IsVisible || container.Opacity != 0 || _popupReveal is not null ||
            (vm.Content is null && vm.Result.Status != DesignCheckStatus.NotRun))
            return;

        // ContextIdle runs after the layout and render priorities, so the container has settled
        // its size before it becomes visible and hit-testable.
        _popupReveal = Dispatcher.InvokeAsync(() =>
        {
            if (IsVisible)
            {
                container.UpdateLayout();
                container.Opacity = 1;
                container.IsHitTestVisible = true;
                _laidOutSinceShown = true;
            }

            // The pending handle is cleared even when the view was hidden meanwhile, so the next
            // show can schedule a reveal of its own.
            _popupReveal = null;
        }, DispatcherPriority.ContextIdle);
    }

    /// <summary>Whether LayoutUpdated is subscribed, waiting for a hosting popup.</summary>
    private bool _waitingForHost;

    private void OnLayoutUpdatedBeforeHosted(object sender, EventArgs e)
    {
        if (TryApplyPopupSize())
            StopWaitingForHost();
    }

    /// <summary>
    /// Removing a handler that is not attached does nothing, so this can run whether or not a wait
    /// is in progress.
    /// </summary>
    private void StopWaitingForHost()
    {
        LayoutUpdated -= OnLayoutUpdatedBeforeHosted;
        _waitingForHost = false;
    }

    /// <summary>
    /// Sizes the hosting popup for the current content: the width the derivation reads at, beside or
    /// below the assumptions pane, and at least the widest width held since shown. Returns false while
    /// not hosted or while the pane has not measured yet.
    /// </summary>
    private bool TryApplyPopupSize()
    {
        var vm = ViewModel;
        if (vm is null)
            return false;

        var container = this.FindAncestor<InfoPopupContainer>();
        if (container is null)
            return false;    // not hosted: nothing to ask

        // Docked hosts are laid out from the gutter's width instead. Returning true ends any wait
        // for a host.
        if (this.FindAncestor<DockedCalculationView>() is not null)
        {
            LayOutTheDockedPanes();
            return true;
        }

        var paneWidth = 0.0;
        // The pane is measured whenever it could show, either because the row has adjustable
        // assumptions or because it is already visible with the fix levers open.
        if (vm.HasAdjustableAssumptions || AssumptionsPane.Visibility == Visibility.Visible)
        {
            // Measured at the pane's maximum width for its natural width.
            AssumptionsPane.Measure(new Size(AssumptionsPaneMaxWidth, double.PositiveInfinity));
            // A desired width of zero is treated as not yet measured and is retried on a later
            // pass, not sized around.
            paneWidth = AssumptionsPane.DesiredSize.Width;
            // Zero means the pane has not measured yet; a later pass retries.
            if (paneWidth <= 0)
                return false;
        }

        var minimum = MinimumWidthForAssumptionsBeside(paneWidth);
        var available = PopupSizeBudget.Available(container, minimum);
        // When stacked, the pane no longer takes a column, so the reading width is computed with
        // no pane beside it.
        var stack = StackTheAssumptionsWhereTheyDoNotFitBeside(available.Width, paneWidth,
            available.Height, AssumptionsPaneMaxWidth);
        // The held width can widen the result but never past the room. For example, with room 900,
        // reading width 600 and held width 700, the popup gets 700; with room 650 it gets 650.
        var width = Math.Min(available.Width,
            Math.Max(ReadingWidth(available.Width, stack ? 0 : paneWidth), _heldWidthSinceShown));

        // This records the pane width the size was computed with. A later SizeChanged within half
        // a pixel of it does not trigger another attempt, which keeps a rounding difference from
        // looping.
        _reservedPaneWidth = paneWidth;
        // MinWidth and MaxWidth are set equal, so the popup is pinned to this exact width.
        container.MinWidth = width;
        container.MaxWidth = width;
        container.MaxHeight = available.Height;
        // The reveal is scheduled only after the size is set, so a held popup never appears at a
        // stale width.
        RevealAfterLayout(container, vm);

        return true;
    }

    /// <summary>The popup width the derivation pane reads from, plus the pane beside it.</summary>
    private double ReadingWidth(double room, double paneWidth) =>
        CalcPopupWidthCalculator.ComputeIdealWidth(_sizeOwedFor.Steps, Capped(room - paneWidth),
            CalcStepCaptionMetrics.MeasurerFor(this)) + paneWidth;

    /// <summary>
    /// The reading cap never squeezes the derivation below its narrowest fair width, because the
    /// larger of the two wins before the room clamps it. For example, with cap 520, narrowest 580
    /// and room 700, the result is 580.
    /// </summary>
    private double Capped(double room) => Math.Min(room,
        Math.Max(CalcPopupWidthCalculator.ReadingCap((double)FindResource("ReferencePopupContentWidth")),
            CalcPopupWidthCalculator.ComputeNarrowestWidth(_sizeOwedFor.Steps)));

    /// <summary>The width the narrowest fair rendering of the derivation needs, with the pane beside it.</summary>
    private double MinimumWidthForAssumptionsBeside(
        double paneWidth) =>
        paneWidth > 0 ? paneWidth + CalcPopupWidthCalculator.ComputeNarrowestWidth(_sizeOwedFor.Steps) : 400;

    /// <summary>
    /// Lays the panes out for the docked view's width: side by side when they fit, stacked when
    /// they do not. Re-run on size changes.
    /// </summary>
    internal void LayOutTheDockedPanes()
    {
        // The docked layout waits until the gutter has been laid out with a positive width.
        if (this.FindAncestor<DockedCalculationView>() is not { ActualWidth: > 0 } gutter)
            return;

        var container = this.FindAncestor<InfoPopupContainer>();
        if (container is null)
            return;

        var available = gutter.ActualWidth;
        // Math.Clamp throws when its minimum exceeds its maximum, so DockedAssumptionsPaneMinWidth
        // must stay at or below AssumptionsPaneMaxWidth. For example, a 1000 gutter gives 300
        // clamped to 240, and a 500 gutter gives 150 raised to 200.
        var ceiling = Math.Clamp(available * DockedAssumptionsPaneShare, DockedAssumptionsPaneMinWidth, AssumptionsPaneMaxWidth);
        var paneWidth = AssumptionsPane.Visibility == Visibility.Visible
            ? AssumptionsPaneWidthBeside(ceiling)
            : 0;

        StackTheAssumptionsWhereTheyDoNotFitBeside(available, paneWidth, ActualHeight, ceiling);
        // The popup is pinned to the gutter's full width.
        container.MaxWidth = available;
        container.MinWidth = available;
    }

    /// <summary>Moves the status badge and utilization counter into the given slot and marks the verdict as lent.</summary>
    internal void ShowTheVerdictIn(Panel slot)
    {
        // The band and caption subscriptions read this flag the next time their inputs emit.
        _verdictLent = true;
        // The controls themselves move, so their automation peers and animation targets stay the same.
        ((Panel)StatusBadge.Parent).Children.Remove(StatusBadge);
        ((Panel)CounterStack.Parent).Children.Remove(CounterStack);
        StatusBadge.VerticalAlignment = VerticalAlignment.Center;
        CounterStack.Margin = new Thickness(12, 0, 12, 0);
        // The element must already be out of its old panel before it is added here. A panel
        // refuses a child that still has another parent.
        slot.Children.Add(StatusBadge);
        slot.Children.Add(CounterStack);
    }

    /// <summary>
    /// "Dividing": the assumptions stand beside the derivation only while the narrowest fair
    /// rendering of it still fits the room that would be left — `height` is the popup's height, of
    /// which the stacked assumptions take a share.
    /// </summary>
    /// <param name="ceiling">
    /// The width the pane would reserve beside the derivation: the popup's own MaxWidth when it asks,
    /// the gutter's share of its ratio when the dock asks.
    /// </param>
    private bool StackTheAssumptionsWhereTheyDoNotFitBeside(double room, double paneWidth,
        double height, double ceiling = AssumptionsPaneMaxWidth)
    {
        // No pane, or a pane whose width plus the narrowest derivation fits the room, stays side
        // by side.
        if (paneWidth <= 0 || MinimumWidthForAssumptionsBeside(paneWidth) <= room)
        {
            // Side by side: the pane in the first column up to its ceiling, the derivation in the second.
            Panes.RowDefinitions.Clear();
            Panes.ColumnDefinitions[0].Width = GridLength.Auto;
            AssumptionsPane.ClearValue(Grid.ColumnSpanProperty);
            // This clears the height cap the stacked layout put on the pane.
            AssumptionsPane.ClearValue(FrameworkElement.MaxHeightProperty);
            AssumptionsPane.MaxWidth = ceiling;
            AssumptionsPane.BorderThickness = new Thickness(0, 0, 1, 0);
            DerivationPane.ClearValue(Grid.RowProperty);
            DerivationPane.ClearValue(Grid.ColumnSpanProperty);
            Grid.SetColumn(DerivationPane, 1);
            return false;
        }

        // Two rows, built once: the row heights track the children's own extents every recompute anyway.
        if (Panes.RowDefinitions.Count == 0)
        {
            // The Auto row fits the pane up to its height cap, and the star row gives the
            // derivation the rest.
            Panes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Panes.RowDefinitions.Add(new RowDefinition());
        }

        Panes.ColumnDefinitions[0].Width = new GridLength(0); // No gap column above the divider.
        Grid.SetColumnSpan(AssumptionsPane, 2);
        // When stacked, the pane spans both columns at full width.
        AssumptionsPane.MaxWidth = double.PositiveInfinity;
        // The stacked pane takes at most 40 percent of the height; for example, a 600 high popup
        // gives it 240.
        AssumptionsPane.MaxHeight = height * StackedAssumptionsHeightShare;
        AssumptionsPane.BorderThickness = new Thickness(0, 0, 0, 1);
        Grid.SetRow(DerivationPane, 1);
        Grid.SetColumn(DerivationPane, 0);
        Grid.SetColumnSpan(DerivationPane, 2);
        return true;
    }

    private double AssumptionsPaneWidthBeside(double ceiling)
    {
        // Measured without arranging, so the pane's arranged state is left as it is.
        AssumptionsPane.Measure(new Size(ceiling, double.PositiveInfinity));
        return AssumptionsPane.DesiredSize.Width;
    }

    private void ApplyContent(PopupContent content)
    {
        // The shown size must be held before the new snapshot changes the layout. Otherwise a
        // shorter derivation could shrink a popup that is already on screen.
        HoldTheShownSize();
        Body.ContentSnapshot = content;
        HighlightChangedSteps(content.Steps);
    }

    /// <summary>
    /// Pulses the steps whose figures changed since the last delivery for the same row. A new row,
    /// a first delivery or reduced motion pulses nothing.
    /// </summary>
    private void HighlightChangedSteps(ImmutableArray<CalculationStep> current)
    {
        // An empty or default delivery returns before recording anything. The next non-empty
        // delivery is then diffed against the steps from before the empty one.
        if (current.IsDefaultOrEmpty)
            return;

        // The diff baseline is matched to the row by reference. A different ViewModel, including a
        // re-used view handed a new row, starts with no baseline and pulses nothing this time.
        var previous = ReferenceEquals(_previousStepsOf, ViewModel) ? _previousSteps : default;
        _previousSteps = current;
        _previousStepsOf = ViewModel;

        if (previous.IsDefaultOrEmpty || AnimationHelper.IsReducedMotion)
            return;

        var changed = ChangedStepDetector.ChangedStepIndices(previous, current);
        if (changed.Count is 0)
            return;

        // This waits until Loaded priority so the presenters for the snapshot just set on Body
        // exist before they are searched.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => PulseSteps(changed));
    }

    private void PulseSteps(ImmutableHashSet<int> changedIndices)
    {
        // The step list binds CalculationStep items, one ContentPresenter each, in list order. The
        // presenter's child is the step's panel, and the highlight is that panel's background.
        var presenters = Body.FindDescendants<ContentPresenter>()
            .Where(cp => cp.Content is CalculationStep).ToList();

        foreach (var index in changedIndices)
        {
            // Indices past the realised presenters, or presenters with no visual child yet, are
            // skipped rather than read out of range.
            if (index < 0 || index >= presenters.Count || VisualTreeHelper.GetChildrenCount(presenters[index]) == 0)
                continue;

            // Only a step whose root is a Panel has a Background to pulse. Any other root is left
            // alone.
            if (VisualTreeHelper.GetChild(presenters[index], 0) is Panel column)
                PulseBackground(column);
        }
    }

    // Fades the peak tint to transparent; on completion the step's own background is restored.
    private static void PulseBackground(Panel stepRoot)
    {
        // A gradient or other non-solid brand brush gives no peak colour, so the step is not
        // pulsed.
        if (HighlightPeakColor(stepRoot) is not { } peakColor)
            return;

        // Each pulse gets its own brush, so the animations of two changed steps never share a
        // target. The brand resource itself is never animated.
        var brush = new SolidColorBrush(peakColor);
        stepRoot.Background = brush;
        // The fade ends at the same RGB with zero alpha, so only the opacity changes and the tint
        // never passes through another hue. For example, a brand colour at 0x33 fades to that
        // colour at 0x00.
        var animation = new ColorAnimation(peakColor, Color.FromArgb(0, peakColor.R, peakColor.G, peakColor.B), HighlightDuration) { EasingFunction = HighlightEase };
        // FillBehavior.Stop returns the colour to the brush's base value when the fade ends, and
        // that base value is the peak tint. Without the Completed handler clearing the background,
        // the step would snap back to the highlight.
        animation.FillBehavior = FillBehavior.Stop;
        animation.Completed += (_, _) => stepRoot.ClearValue(Panel.BackgroundProperty);
        brush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
    }

    /// <summary>The brand colour at 0x33 alpha, or null when the brand brush is not a solid colour.</summary>
    private static Color? HighlightPeakColor(FrameworkElement scope)
    {
        if (scope.TryFindResource("BrandPrimaryBrush") is not SolidColorBrush brand)
            return null;

        var color = brand.Color;
        // 0x33 is 51 of 255, so the peak is about a fifth of the brand colour's strength.
        return Color.FromArgb(0x33, color.R, color.G, color.B);
    }
}
