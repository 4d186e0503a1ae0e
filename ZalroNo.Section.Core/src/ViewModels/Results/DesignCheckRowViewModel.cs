/*
 * Projects one design check result into the display state of a results row and its popup, and
 * carries edits made in that row back to whoever owns the check. The primary constructor wires
 * every derived property as a ReactiveUI pipeline over the row's inputs. UpdateFromResult and
 * ResetToNotCalculated change those inputs, and the pipelines recompute the display from them. The
 * longer constructor chains to the primary one, keeps only the editors that apply to the check
 * type, and stores the write-back callbacks. It also starts a details pipeline that rebuilds the
 * popup's derivation from the run provider while the popup is open or pinned. Every subscription,
 * editor and hosted lever set goes into one CompositeDisposable, which Dispose releases once.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.UI;
using ZalroNo.UI.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Models.DesignChecks.Restraint;
using DynamicData;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// ViewModel representing a single row in the design check results list,
/// displaying one EC2 design verification check and its outcome.
/// </summary>
public partial class DesignCheckRowViewModel : CapacityBlockRowViewModel, IDisposable, INotifyDisposed, IGoverningCandidate
{
    [Reactive] private bool _showRegionToggle;

    [Reactive] private bool _barsAreProfiled;

    [ObservableAsProperty] private bool _supportsProfiledBondSource;

    [Reactive] private bool _barsAreColdWorked;

    [ObservableAsProperty] private bool _supportsColdWorkedCompressionSource;

    [Reactive] private bool _beyondMidDepthCrackingDecides;

    [ObservableAsProperty] private bool _supportsBeyondMidDepthCracking;

    [ObservableAsProperty] private bool _crackWidthStrainLevelReached;

    /// <summary>
    /// Guard for Dispose. It is set before the Disposed event is raised, so a handler that calls
    /// Dispose again returns at once.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// The write-back callbacks are assigned only by the longer constructor. In rows built by the
    /// primary constructor they stay null, and every call site uses ?.Invoke for that case.
    /// </summary>
    private readonly Action<DesignCheckRowViewModel> _toggleActivation;
    private readonly Action<bool> _setRegion;
    private readonly Action<bool> _setChordAdequacy;
    private readonly Action<DesignCheckType, EvaluatedCombinationSetting> _setEvaluatedCombination;
    private readonly Action<DesignCheckType, AcknowledgedSituation> _setUnconservativeAck;
    private readonly Action<DesignCheckType, AcknowledgedSituation> _setFallbackTransitionAck;
    private readonly Action<RestraintCondition> _setRestraintCondition;

    [Reactive] private bool _isActivated;
    [Reactive] private bool _evaluateChordAdequacy;
    [Reactive] private bool _belongsToNotCheckedPanel;
    [Reactive] private bool _flaggedUtilization;
    /// <summary>
    /// Always non-null after construction, because the constructor stores the passed result.
    /// Several pipelines below dereference it with the null-forgiving operator on that basis.
    /// </summary>
    [Reactive] private DesignCheckResult? _result;
    [Reactive] private IPopupDesignResult? _popup;
    [Reactive] private bool _isAnyPopupOpen;
    [Reactive] private bool _isPinned;
    [Reactive] private DesignCheckDetails? _details;
    /// <summary>
    /// Null means the popup shows the governing case's derivation. A value asks the details
    /// pipeline for that load case's own derivation instead.
    /// </summary>
    [Reactive] private Guid? _openLoadCaseId;

    /// <summary>Where the row sits in the body: governed by the load cases, or beyond them.</summary>
    [Reactive] private DesignCheckCategory _category;

    [ObservableAsProperty] private PopupContent? _content;

    [ObservableAsProperty] private string? _headComparison;

    [ObservableAsProperty] private double _utilizationBarWidth;

    /// <summary>The fix hand-off for the result head, where a change by the page's own
    /// levers would bring the response back inside the envelope.</summary>
    [ObservableAsProperty] private FixLink? _fixLink;

    /// <summary>
    /// Hand-offs supplied by the owner after construction. While they are null,
    /// OffersTheDesignSearch, FixLink, and the page links in Notes are suppressed or stripped.
    /// </summary>
    [Reactive] private Action? _openTheDesignSearch;
    [Reactive] private Action<NavDestination>? _openPage;

    /// <summary>
    /// A new Guid is drawn for each instance and is not derived from the result. A row rebuilt for
    /// the same check therefore gets a different RowId.
    /// </summary>
    public Guid RowId { get; } = Guid.NewGuid();

    public event EventHandler? Disposed;

    /// <summary>
    /// Releases the subscriptions this row holds on the page's load-case source — the
    /// run provider, the fix levers, and the popup editors' write-backs — once, and
    /// announces the release to the owning tile. Idempotent: the causes may not
    /// coincide, and an ended row is released at most once.
    /// </summary>
    public void Dispose()
    {
        // Early return on a second call. The event is raised before the subscriptions are
        // released, so handlers still see the row's last state.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        Disposed?.Invoke(this, EventArgs.Empty);
        _subscriptions.Dispose();
    }

    /// <summary>
    /// Feeds UtilizationBands.Classify as its last argument, so changing it re-bands the row
    /// without a new result.
    /// </summary>
    [Reactive] private double _utilizationWarningThreshold = UtilizationBands.DefaultWarning;
    /// <summary>
    /// "-" is the placeholder also used by NotCalculated. CanShowInDrawing reads the result's copy
    /// of this name and treats "-" as no governing case.
    /// </summary>
    [Reactive] private string _governingLoadCaseName = "-";
    [Reactive] private Action<DesignCheckRowViewModel>? _showInDrawing;
    [Reactive] private bool _isShownInDrawing;

    [ObservableAsProperty] private bool _canShowInDrawing;

    [ObservableAsProperty] private bool _showsSelectionRail;

    [ObservableAsProperty] private bool _offersTheDesignSearch;
    [ReactiveCommand]
    private void Activate()
    {
        // CanShowInDrawing is true only when ShowInDrawing was non-null at its last recomputation,
        // which is why the delegate is invoked without a null check. The drawing is updated before
        // the popup flag is raised.
        if (CanShowInDrawing && !IsShownInDrawing)
        {
            ShowInDrawing!(this);
        }

        IsAnyPopupOpen = true;
    }

    [ReactiveCommand]
    private void TogglePopup()
    {
        // Sets the flag only when it is currently false. An open popup is left as it is, so this
        // command never closes it.
        if (IsAnyPopupOpen)
        {
            return;
        }

        IsAnyPopupOpen = true;
    }

    [ObservableAsProperty] private UtilizationBand _band;
    [ObservableAsProperty] private bool _couldNotBeChecked;
    [ObservableAsProperty] private bool _isInformation;
    [ObservableAsProperty] private LoadCaseDisplayMode _loadCaseDisplayMode;
    [ObservableAsProperty] private string? _openCaseText;
    [ObservableAsProperty] private bool _hasCalculationSteps;
    [ObservableAsProperty] private bool _showEmptyState;
    [ObservableAsProperty] private bool _showVerdictBlock;
    [ObservableAsProperty] private bool _showUtilization;
    [ObservableAsProperty] private bool _showUtilizationBar;
    [ObservableAsProperty] private bool _showsReasonInPlaceOfBar;
    [ObservableAsProperty] private bool _passesOnAnotherBasis;

    /// <summary>
    /// Both flags are set by the owner. CaveatStatedByCard feeds DesignCheckRowNotes.Of.
    /// NoteStatedByTheNextRow removes the information note from this row's own notes.
    /// </summary>
    [Reactive] private bool _caveatStatedByCard;
    [Reactive] private bool _noteStatedByTheNextRow;

    [ObservableAsProperty] private string _ec2Reference = "";
    [ObservableAsProperty] private string _clauseReference = "";
    [ObservableAsProperty] private string _narrativeSummary = "";

    [ObservableAsProperty] private string _chordAdequacyExplanation = "";

    [ObservableAsProperty] private string _emptyStateTitle = "";
    [ObservableAsProperty] private string _emptyStateMessage = "";

    [ObservableAsProperty] private string _statusText = "-";

    [ObservableAsProperty] private string _singleLoadCaseText = "";

    /// <summary>Widest of the observed ratios, never below 1: it scales every row's own
    /// envelope to the same span, so a figure reads the same wherever it sits.</summary>
    [ObservableAsProperty] private double _loadCaseMaxRatio = 1.0;

    /// <summary>
    /// Refilled wholesale by UpdateDetails. Each Clear and Add raises CollectionChanged, and the
    /// load-case projections below recompute on every one of those events.
    /// </summary>
    public ObservableCollection<LoadCaseUtilization> LoadCaseUtilizations { get; } = [];

    [ObservableAsProperty] private IReadOnlyList<RowNote> _notes = [];

    [ObservableAsProperty] private string? _popupVerdictNote;

    [ObservableAsProperty] private IReadOnlyList<string> _popupVerdictLines = [];
    [ObservableAsProperty] private bool _showsStatusInPlaceOfReason;

    [ObservableAsProperty] private string? _headlineValue;

    /// <summary>The calculated value split into its proper head and any residue.</summary>
    [ObservableAsProperty] private HeadlineParts? _headlineParts;

    [ObservableAsProperty] private string? _headlineCondition;
    /// <summary>
    /// Assigned only by HostFixLevers. The lever set's open state feeds ShowsFixLeversUnderTheRow.
    /// </summary>
    private FixLeversViewModel? _fixLevers;

    private bool _showsFixLeversUnderTheRow;

    /// <summary>
    /// The open layout's resistance the EC2 value was taken against, its instrument
    /// and divergence once the run has answered — whatever the popup rows below
    /// state in the same words; null while the check is derived from its inputs
    /// alone.
    /// </summary>
    [Reactive] private string? _publishedResistance;
    [Reactive] private string? _publishedResistanceSource;
    [Reactive] private string? _publishedResistanceDivergence;

    /// <summary>The governing load case's row's title names it; a separate label would
    /// say it twice, and the open popup names its own limit state instead.</summary>
    [ObservableAsProperty] private string _governingLoadCaseDisplay = "-";

    /// <summary>
    /// Hand-written rather than generated, with private setters. RaiseAndSetIfChanged notifies only
    /// when the reference actually changes.
    /// </summary>
    public FixLeversViewModel? FixLevers
    {
        get => _fixLevers;
        private set => this.RaiseAndSetIfChanged(ref _fixLevers, value);
    }

    public bool ShowsFixLeversUnderTheRow
    {
        get => _showsFixLeversUnderTheRow;
        private set => this.RaiseAndSetIfChanged(ref _showsFixLeversUnderTheRow, value);
    }

    /// <summary>
    /// Builds a row through the primary constructor only: no callbacks, no details pipeline. Each
    /// passed editor is kept only if its Offers predicate accepts the check type; for example, a
    /// strut-angle editor passed for a bending row is dropped.
    /// </summary>
    public static DesignCheckRowViewModel Hosting(
        DesignCheckResult result,
        StrutAngleEditorViewModel? strutAngle,
        WebFlangeShearAssumptionsEditorViewModel? webFlangeShear,
        HollowCoreWebShearMethodEditorViewModel? webShearMethod) => new(result)
        {
            StrutAngleEditor = OffersStrutAngle(result.CheckType) ? strutAngle : null,
            WebFlangeShearAssumptionsEditor = OffersWebFlangeShearAssumptions(result.CheckType) ? webFlangeShear : null,
            HollowCoreWebShearMethodEditor = OffersHollowCoreWebShearMethod(result.CheckType) ? webShearMethod : null
        };

    public StrutAngleEditorViewModel? StrutAngleEditor { get; init; }
    /// <summary>
    /// The Supports properties here are computed on each read and raise no change notification.
    /// They are stable only because the editors are init-only or set during construction.
    /// </summary>
    public bool SupportsWebFlangeShearAssumptions => WebFlangeShearAssumptionsEditor != null;

    private static bool OffersWebFlangeShearAssumptions(DesignCheckType checkType) =>
        checkType == DesignCheckType.UlsWebFlangeShear;

    public WebFlangeShearAssumptionsEditorViewModel? WebFlangeShearAssumptionsEditor { get; init; }
    public bool SupportsUlsLoadPath => UlsLoadPathEditor != null;

    private static bool OffersUlsLoadPath(DesignCheckType checkType) =>
        checkType == DesignCheckType.UlsBending;

    public UlsLoadPathEditorViewModel? UlsLoadPathEditor { get; init; }

    private static bool OffersProfiledBondSource(DesignCheckType checkType) =>
        checkType == DesignCheckType.SlsCrackWidth;

    public ProfiledBondSourceEditorViewModel? ProfiledBondSourceEditor { get; init; }

    private static bool OffersColdWorkedCompressionSource(DesignCheckType checkType) =>
        checkType == DesignCheckType.UlsBending;

    public ColdWorkedCompressionEditorViewModel? ColdWorkedCompressionEditor { get; init; }

    private static bool OffersBeyondMidDepthCracking(DesignCheckType checkType) =>
        checkType == DesignCheckType.SlsCrackWidth;

    public BeyondMidDepthCrackingEditorViewModel? BeyondMidDepthCrackingEditor { get; init; }

    private static bool OffersCrackWidthStrainLevel(DesignCheckType checkType) =>
        checkType == DesignCheckType.SlsCrackWidth;

    public CrackWidthStrainLevelEditorViewModel? CrackWidthStrainLevelEditor { get; init; }

    private static bool OffersHollowCoreWebShearMethod(DesignCheckType checkType) =>
        checkType == DesignCheckType.HollowCoreWebShear;

    public HollowCoreWebShearMethodEditorViewModel? HollowCoreWebShearMethodEditor { get; init; }

    private readonly CompositeDisposable _subscriptions = new();

    public RestraintConditionEditorViewModel? RestraintEditor { get; }
    public EvaluatedCombinationEditorViewModel? CombinationEditor { get; }

    public bool SupportsChordAdequacyToggle => CheckType == DesignCheckType.UlsLongitudinalChordAdequacy;
    /// <summary>
    /// The restraint condition applies only to the restraint crack width.
    /// </summary>
    public bool SupportsRestraintCondition => CheckType == DesignCheckType.SlsRestraintCrackWidth;

    /// <summary>
    /// The evaluated combination is set through a check's overrides, so only the checks that carry
    /// overrides offer it.
    /// </summary>
    public bool SupportsEvaluatedCombination => ZalroNo.Section.DesignCodes.OverridableChecks.For(CheckType) is not null;

    /// <summary>
    /// Recomputed on every read. SupportsEvaluatedCombination calls OverridableChecks.For each
    /// time.
    /// </summary>
    public bool ShowCheckSettings => SupportsEvaluatedCombination || SupportsRestraintCondition;

    /// <summary>
    /// True when any settings section, toggle or editor is available. It combines the computed
    /// flags above with the reactive ShowRegionToggle, which itself raises a notification on change
    /// while this property does not.
    /// </summary>
    public bool HasAdjustableAssumptions =>
        ShowCheckSettings || SupportsChordAdequacyToggle || ShowRegionToggle || SupportsUlsLoadPath
        || SupportsWebFlangeShearAssumptions || SupportsStrutAngle || SupportsHollowCoreWebShearMethod;

    public bool SupportsHollowCoreWebShearMethod => HollowCoreWebShearMethodEditor is not null;

    public bool SupportsStrutAngle => StrutAngleEditor is not null;

    private static bool OffersStrutAngle(DesignCheckType checkType) =>
        checkType == DesignCheckType.UlsShear;

    public DesignCheckType CheckType { get; }

    /// <summary>
    /// Maximum moment or concentrated-load region of the pinned layout,
    /// controlling flexural detailing and local shear reinforcement (6.2.3-6.2.5)
    /// </summary>
    [Reactive] private bool _maxMomentOrConcentratedLoadRegion = true;

    /// <summary>
    /// Defaults describe a not-calculated row with zero measured utilization and a judged standing.
    /// The constructor overwrites them through UpdateFromResult.
    /// </summary>
    [Reactive] private DesignCheckStatus _status = DesignCheckStatus.NotCalculated;

    [Reactive] private RowUtilization _utilization = new RowUtilization.Measured(0.0);

    [Reactive] private string _displayName = "";
    [Reactive] private string _ec2Paragraph = "";

    [ObservableAsProperty] private string _utilizationPercentage = "-";

    /// <summary>The percentage cell as the card renders it — the exact string, plus the
    /// rounded-up form under the rule it is read by, where that form names the verdict.
    /// Built over the same observables as the string three screens read via
    /// <see cref="UtilizationPercentage"/>.</summary>
    [ObservableAsProperty] private DesignCheckNarrativeProjection.PercentCell _utilizationCell
        = new("-", null);

    [ObservableAsProperty] private string _rowActionName = "";

    /// <summary>
    /// A Judged standing gives a verdict word; an Information standing shows "INFORMATION" and
    /// flips IsInformation.
    /// </summary>
    [Reactive] private RowStanding _standing = new RowStanding.Judged();

    public DesignCheckRowViewModel(DesignCheckResult result)
    {
        // The backing fields are written directly here, before any pipeline exists, so the first
        // WhenAnyValue emission of each pipeline already sees the result's values.
        CheckType = result.CheckType;
        _result = result;
        _category = result.Category;
        _displayName = result.DisplayName;
        _ec2Paragraph = result.Ec2Paragraph;
        _isActivated = result.IsActivated;

        // The editor lambda captures this and reads _setRestraintCondition at call time. Rows from
        // the longer constructor therefore forward edits once the field is assigned, and rows from
        // the primary constructor drop them.
        RestraintEditor = SupportsRestraintCondition
            ? new RestraintConditionEditorViewModel(c => _setRestraintCondition?.Invoke(c))
            : null;
        RestraintEditor?.DisposeWith(_subscriptions);

        CombinationEditor = SupportsEvaluatedCombination
            ? new EvaluatedCombinationEditorViewModel(
                CheckType,
                (t, s) => _setEvaluatedCombination?.Invoke(t, s),
                (t, a) => _setUnconservativeAck?.Invoke(t, a),
                (t, a) => _setFallbackTransitionAck?.Invoke(t, a))
            : null;
        CombinationEditor?.DisposeWith(_subscriptions);

        // Both reference strings are produced by ResultText.Clause from the same paragraph, so
        // they change together.
        _ec2ReferenceHelper = this.WhenAnyValue(x => x.Ec2Paragraph)
            .Select(ResultText.Clause)
            .ToProperty(this, x => x.Ec2Reference)
            .DisposeWith(_subscriptions);

        _clauseReferenceHelper = this.WhenAnyValue(x => x.Ec2Paragraph)
            .Select(ResultText.Clause)
            .ToProperty(this, x => x.ClauseReference)
            .DisposeWith(_subscriptions);

        // Shared by two helpers but not replayed. Each ToProperty subscribes on its own, so
        // RowPercentCell runs twice for every change of the four inputs.
        var percentCell = this.WhenAnyValue(x => x.Status, x => x.Utilization, x => x.FlaggedUtilization, x => x.Standing)
            .Select(t => DesignCheckNarrativeProjection.RowPercentCell(t.Item1, t.Item2, t.Item3, t.Item4));

        // UtilizationPercentage takes only the exact string; UtilizationCell below keeps the whole
        // cell, including the rounded form.
        _utilizationPercentageHelper = percentCell
            .Select(cell => cell.Exact)
            .ToProperty(this, x => x.UtilizationPercentage)
            .DisposeWith(_subscriptions);

        _utilizationCellHelper = percentCell
            .ToProperty(this, x => x.UtilizationCell)
            .DisposeWith(_subscriptions);

        _utilizationBarWidthHelper = this.WhenAnyValue(x => x.Utilization)
            .Select(utilization => utilization.BarFill)
            .ToProperty(this, x => x.UtilizationBarWidth)
            .DisposeWith(_subscriptions);

        // The design search is offered only for failed bending rows whose owner has supplied the
        // search action. CheckType is fixed, so only Status and the delegate drive this.
        _offersTheDesignSearchHelper = this.WhenAnyValue(x => x.Status, x => x.OpenTheDesignSearch)
            .Select(t => CheckType == DesignCheckType.UlsBending
                && t.Item1 == DesignCheckStatus.Fail
                && t.Item2 != null)
            .ToProperty(this, x => x.OffersTheDesignSearch)
            .DisposeWith(_subscriptions);

        // A fix link exists only for a failed result whose utilization does not already state its
        // cause, whose check type maps to a FixPage.On, and when OpenPage is set. Any other case
        // yields null, which hides the hand-off and makes OpenFixPage a no-op.
        _fixLinkHelper = this.WhenAnyValue(x => x.Result, x => x.OpenPage)
            .Select(t =>
            {
                if (t.Item2 != null
                    && t.Item1!.Status == DesignCheckStatus.Fail
                    && !DesignCheckNarrativeProjection.StatesItsCause(t.Item1.Utilization)
                    && FixPage.For(t.Item1.CheckType) is FixPage.On on)
                {
                    return new FixLink(on.Page, FixPage.RequiredAreaText(t.Item1));
                }

                return null;
            })
            .ToProperty(this, x => x.FixLink)
            .DisposeWith(_subscriptions);

        // Requires a ShowInDrawing delegate and a real governing case. A placeholder result from
        // NotCalculated has the name "-" and Guid.Empty, so it is never shown in the drawing.
        _canShowInDrawingHelper = this.WhenAnyValue(x => x.Result, x => x.ShowInDrawing)
            .Select(t => t.Item2 != null
                && t.Item1 is { } r
                && r.GoverningLoadCaseName != "-"
                && r.GoverningLoadCaseId != Guid.Empty)
            .ToProperty(this, x => x.CanShowInDrawing)
            .DisposeWith(_subscriptions);

        _rowActionNameHelper = this.WhenAnyValue(x => x.DisplayName)
            .Select(CheckRowActionCopy.OpenTheCalculation)
            .ToProperty(this, x => x.RowActionName)
            .DisposeWith(_subscriptions);

        // The selection rail shows while either the popup is open or the row is shown in the
        // drawing.
        _showsSelectionRailHelper = this.WhenAnyValue(x => x.IsAnyPopupOpen, x => x.IsShownInDrawing,
                (open, shown) => open || shown)
            .ToProperty(this, x => x.ShowsSelectionRail)
            .DisposeWith(_subscriptions);

        // Classify receives standing as its third argument and activation as its fourth, an order
        // that differs from the WhenAnyValue tuple.
        _bandHelper = this.WhenAnyValue(
                x => x.Status, x => x.Utilization, x => x.IsActivated, x => x.FlaggedUtilization,
                x => x.Standing, x => x.UtilizationWarningThreshold)
            .Select(t => UtilizationBands.Classify(t.Item1, t.Item2, t.Item5, t.Item3, t.Item4, t.Item6))
            .ToProperty(this, x => x.Band)
            .DisposeWith(_subscriptions);

        // Recomputed only when the Result reference changes. Setting Status or Utilization
        // directly, as ResetToNotCalculated does, reaches the summary only through its new
        // placeholder Result.
        _narrativeSummaryHelper = this.WhenAnyValue(x => x.Result)
            .Select(r => DesignCheckNarrativeProjection.Compute(r!.Status, r.Utilization, r.CheckType, r.DisplayName, r.Popup, r.Disclosure))
            .ToProperty(this, x => x.NarrativeSummary)
            .DisposeWith(_subscriptions);

        _chordAdequacyExplanationHelper = this.WhenAnyValue(x => x.EvaluateChordAdequacy)
            .Select(ChordAdequacyCopy.Explanation)
            .ToProperty(this, x => x.ChordAdequacyExplanation)
            .DisposeWith(_subscriptions);

        // An inactive row never counts as could-not-be-checked, whatever its result says.
        _couldNotBeCheckedHelper = this.WhenAnyValue(x => x.Result, x => x.IsActivated,
                (result, activated) => (result, activated))
            .Select(t => CouldNotBeCheckedFor(t.result, t.activated))
            .ToProperty(this, x => x.CouldNotBeChecked)
            .DisposeWith(_subscriptions);

        // The fixed title wins whenever CouldNotBeChecked is true; otherwise the projection picks
        // a title from status and check type.
        _emptyStateTitleHelper = this.WhenAnyValue(x => x.Status, x => x.CouldNotBeChecked)
            .Select(t => t.Item2
                ? "Could not be checked"
                : DesignCheckNarrativeProjection.EmptyStateTitle(t.Item1, CheckType))
            .ToProperty(this, x => x.EmptyStateTitle)
            .DisposeWith(_subscriptions);

        _emptyStateMessageHelper = this.WhenAnyValue(x => x.Result)
            .Select(r => DesignCheckNarrativeProjection.EmptyStateMessage(r!.Status, r.Disclosure))
            .ToProperty(this, x => x.EmptyStateMessage)
            .DisposeWith(_subscriptions);

        // Only the two RowStanding cases are matched.
        _isInformationHelper = this.WhenAnyValue(x => x.Standing)
            .Select(standing => standing switch
            {
                RowStanding.Information => true,
                RowStanding.Judged => false
            })
            .ToProperty(this, x => x.IsInformation)
            .DisposeWith(_subscriptions);

        // For a judged row that could not be checked, the verdict word is asked for as if the
        // status were Fail, whatever the actual status.
        _statusTextHelper = this.WhenAnyValue(x => x.Status, x => x.Standing, x => x.CouldNotBeChecked)
            .Select(t => t.Item2 switch
            {
                RowStanding.Information => "INFORMATION",
                RowStanding.Judged => DesignCheckNarrativeProjection.VerdictWord(
                    t.Item3 ? DesignCheckStatus.Fail : t.Item1, CheckType)
            })
            .ToProperty(this, x => x.StatusText)
            .DisposeWith(_subscriptions);

        // StartWith seeds one emission, so every load-case projection has a value before any
        // CollectionChanged event arrives: Hidden, an empty single-case line, and a max ratio of
        // 1.0.
        var loadCasesChanged = Observable
            .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                h => LoadCaseUtilizations.CollectionChanged += h,
                h => LoadCaseUtilizations.CollectionChanged -= h)
            .Select(_ => Unit.Default)
            .StartWith(Unit.Default);

        // Counts 0, 1 and 2+ map to Hidden, Single and Multi. Refilling three cases through
        // UpdateDetails emits four times: Clear gives Hidden, then the Adds give Single, Multi and
        // Multi.
        _loadCaseDisplayModeHelper = loadCasesChanged
            .Select(_ => LoadCaseUtilizations.Count switch
            {
                0 => LoadCaseDisplayMode.Hidden,
                1 => LoadCaseDisplayMode.Single,
                _ => LoadCaseDisplayMode.Multi
            })
            .ToProperty(this, x => x.LoadCaseDisplayMode)
            .DisposeWith(_subscriptions);

        // The single-case line is filled only when exactly one case is listed; any other count
        // gives an empty string.
        _singleLoadCaseTextHelper = loadCasesChanged
            .Select(_ => LoadCaseUtilizations.Count == 1
                ? LoadCaseLine(LoadCaseUtilizations[0].LoadCaseName)
                : string.Empty)
            .ToProperty(this, x => x.SingleLoadCaseText)
            .DisposeWith(_subscriptions);

        // A combination reads as "Load case: " plus its name, a pseudo-case shows its bare name,
        // and null details or no non-governing opening give null.
        _openCaseTextHelper = this.WhenAnyValue(x => x.Details)
            .Select(d => d?.NonGoverningOpened switch
            {
                OpenedCase.Combination combination => LoadCaseLine(combination.Name),
                OpenedCase.PseudoCase pseudoCase => pseudoCase.Name,
                null => null
            })
            .ToProperty(this, x => x.OpenCaseText)
            .DisposeWith(_subscriptions);

        // Non-finite ratios are ignored, and an empty set defaults to 0 before the floor of 1
        // applies. Ratios 0.4, 1.3 and NaN give 1.3; ratios 0.5 and 0.8 give 1.0; an empty list
        // also gives 1.0.
        _loadCaseMaxRatioHelper = loadCasesChanged
            .Select(_ => Math.Max(
                LoadCaseUtilizations
                    .Where(lc => double.IsFinite(lc.UtilizationRatio))
                    .Select(lc => lc.UtilizationRatio)
                    .DefaultIfEmpty(0.0)
                    .Max(),
                1.0))
            .ToProperty(this, x => x.LoadCaseMaxRatio)
            .DisposeWith(_subscriptions);

        // Content follows Details; HasCalculationSteps in turn follows Content, so a details
        // update ripples through both.
        _contentHelper = this.WhenAnyValue(x => x.Details)
            .Select(d => d?.Content)
            .ToProperty(this, x => x.Content)
            .DisposeWith(_subscriptions);

        // Null content and content with an empty Steps array both count as having no steps.
        _hasCalculationStepsHelper = this.WhenAnyValue(x => x.Content)
            .Select(c => c != null && c.Steps.Length > 0)
            .ToProperty(this, x => x.HasCalculationSteps)
            .DisposeWith(_subscriptions);

        // Empty state and verdict block are both chosen by the projection from the same status and
        // steps flag.
        _showEmptyStateHelper = this.WhenAnyValue(x => x.Status, x => x.HasCalculationSteps)
            .Select(t => DesignCheckNarrativeProjection.ShowEmptyState(t.Item1, t.Item2))
            .ToProperty(this, x => x.ShowEmptyState)
            .DisposeWith(_subscriptions);

        _showVerdictBlockHelper = this.WhenAnyValue(x => x.Status, x => x.HasCalculationSteps)
            .Select(t => DesignCheckNarrativeProjection.ShowVerdictBlock(t.Item1, t.Item2))
            .ToProperty(this, x => x.ShowVerdictBlock)
            .DisposeWith(_subscriptions);

        // Each of these three flags is computed from the same status, flag and standing triple by
        // its own projection call.
        _showUtilizationHelper = this.WhenAnyValue(x => x.Status, x => x.FlaggedUtilization, x => x.Standing)
            .Select(t => DesignCheckNarrativeProjection.ShowsUtilization(t.Item1, t.Item2, t.Item3))
            .ToProperty(this, x => x.ShowUtilization)
            .DisposeWith(_subscriptions);

        _showUtilizationBarHelper = this.WhenAnyValue(x => x.Status, x => x.FlaggedUtilization, x => x.Standing)
            .Select(t => DesignCheckNarrativeProjection.ShowsUtilizationBar(t.Item1, t.Item2, t.Item3))
            .ToProperty(this, x => x.ShowUtilizationBar)
            .DisposeWith(_subscriptions);

        _showsReasonInPlaceOfBarHelper = this.WhenAnyValue(x => x.Status, x => x.FlaggedUtilization, x => x.Standing)
            .Select(t => DesignCheckNarrativeProjection.ShowsReasonInPlaceOfBar(t.Item1, t.Item2, t.Item3))
            .ToProperty(this, x => x.ShowsReasonInPlaceOfBar)
            .DisposeWith(_subscriptions);

        // The projection named PassesOnTestEvidenceAlone supplies the PassesOnAnotherBasis
        // property.
        _passesOnAnotherBasisHelper = this.WhenAnyValue(x => x.Status, x => x.Standing)
            .Select(t => DesignCheckNarrativeProjection.PassesOnTestEvidenceAlone(t.Item1, t.Item2))
            .ToProperty(this, x => x.PassesOnAnotherBasis)
            .DisposeWith(_subscriptions);

        // Replay(1).RefCount() shares one DesignCheckRowNotes.Of computation among the three
        // subscribers below and hands the latest notes to each one that joins later.
        var rowNotes = this.WhenAnyValue(x => x.Result, x => x.CaveatStatedByCard)
            .Select(t => DesignCheckRowNotes.Of(t.Item1, t.Item2))
            .Replay(1)
            .RefCount();

        // Keeps only on-row notes. When the next row states the note, this row drops the note
        // whose text equals its own Information standing's RowNote. Without OpenPage every kept
        // note loses its page link, since there is nothing to open.
        _notesHelper = rowNotes
            .CombineLatest(
                this.WhenAnyValue(x => x.OpenPage, x => x.NoteStatedByTheNextRow, x => x.Result),
                (notes, t) => (IReadOnlyList<RowNote>)[
                    .. notes
                        .Where(note => note.OnRow
                            && !(t.Item2
                                && t.Item3!.Standing is RowStanding.Information information
                                && note.Text == information.RowNote))
                        .Select(note => t.Item1 == null ? note.WithoutPageLink() : note)
                ])
            .ToProperty(this, x => x.Notes)
            .DisposeWith(_subscriptions);

        // Only the first popup verdict note is shown; any further ones are ignored here.
        _popupVerdictNoteHelper = rowNotes
            .Select(notes => notes.FirstOrDefault(note => note.IsPopupVerdictNote)?.Text)
            .ToProperty(this, x => x.PopupVerdictNote)
            .DisposeWith(_subscriptions);

        _popupVerdictLinesHelper = rowNotes
            .Select(notes => (IReadOnlyList<string>)[
                .. notes.Where(note => note.IsPopupVerdictLine).Select(note => note.Text)
            ])
            .ToProperty(this, x => x.PopupVerdictLines)
            .DisposeWith(_subscriptions);

        // Recomputed only when the Result reference changes.
        _showsStatusInPlaceOfReasonHelper = this.WhenAnyValue(x => x.Result)
            .Select(DesignCheckRowNotes.ShowsStatusInPlaceOfReason)
            .ToProperty(this, x => x.ShowsStatusInPlaceOfReason)
            .DisposeWith(_subscriptions);

        // The editor is read inside the lambda at each emission. The first emission happens in the
        // primary constructor, before the longer constructor assigns the editor, so these three
        // flags stay false until their input value changes.
        _supportsProfiledBondSourceHelper = this.WhenAnyValue(x => x.BarsAreProfiled)
            .Select(profiled => profiled && ProfiledBondSourceEditor != null)
            .ToProperty(this, x => x.SupportsProfiledBondSource)
            .DisposeWith(_subscriptions);

        _supportsColdWorkedCompressionSourceHelper = this.WhenAnyValue(x => x.BarsAreColdWorked)
            .Select(coldWorked => coldWorked && ColdWorkedCompressionEditor != null)
            .ToProperty(this, x => x.SupportsColdWorkedCompressionSource)
            .DisposeWith(_subscriptions);

        _supportsBeyondMidDepthCrackingHelper = this.WhenAnyValue(x => x.BeyondMidDepthCrackingDecides)
            .Select(decides => decides && BeyondMidDepthCrackingEditor != null)
            .ToProperty(this, x => x.SupportsBeyondMidDepthCracking)
            .DisposeWith(_subscriptions);

        // Evaluated against the popup's UtilizationExpr; a row without a popup never reaches the
        // strain level.
        _crackWidthStrainLevelReachedHelper = this.WhenAnyValue(x => x.Popup)
            .Select(popup => popup != null && CrackWidthStrainLevelNotes.AreReachedBy(popup.UtilizationExpr))
            .ToProperty(this, x => x.CrackWidthStrainLevelReached)
            .DisposeWith(_subscriptions);

        // HeadlineValue is the Formula part of these parts, or null when the projection gives no
        // parts.
        _headlinePartsHelper = this.WhenAnyValue(x => x.Popup, x => x.Standing, x => x.Utilization)
            .Select(t => DesignCheckHeadlineValueProjection.Parts(CheckType, t.Item1, t.Item2, t.Item3))
            .ToProperty(this, x => x.HeadlineParts)
            .DisposeWith(_subscriptions);

        _headlineValueHelper = this.WhenAnyValue(x => x.HeadlineParts)
            .Select(parts => parts?.Formula)
            .ToProperty(this, x => x.HeadlineValue)
            .DisposeWith(_subscriptions);

        _headlineConditionHelper = this.WhenAnyValue(x => x.Popup)
            .Select(popup => DesignCheckHeadlineValueProjection.Condition(CheckType, popup))
            .ToProperty(this, x => x.HeadlineCondition)
            .DisposeWith(_subscriptions);

        // Without a combination editor a single null stands in for the label, so the CombineLatest
        // below still emits.
        IObservable<string?> stateClusterLabel = CombinationEditor is { } combinationEditor
            ? combinationEditor.WhenAnyValue(x => x.EvaluatedStateLabel)
            : Observable.Return<string?>(null);

        _headComparisonHelper = this.WhenAnyValue(x => x.Result)
            .Select(DemandLimitProjection.Head)
            .ToProperty(this, x => x.HeadComparison)
            .DisposeWith(_subscriptions);

        // Watches two properties through Result, so a new Result with a different governing limit
        // state or category reformats the line even when the name is unchanged.
        _governingLoadCaseDisplayHelper = this.WhenAnyValue(
                x => x.GoverningLoadCaseName,
                x => x.Result!.GoverningCaseLimitState,
                x => x.Result!.Category)
            .CombineLatest(stateClusterLabel,
                (governing, label) => GoverningLine(governing.Item1, governing.Item2, governing.Item3, label))
            .ToProperty(this, x => x.GoverningLoadCaseDisplay)
            .DisposeWith(_subscriptions);

        // Runs after every pipeline is wired, so the assignments it makes flow through them.
        UpdateFromResult(result);
    }

    /// <summary>
    /// The cluster label takes precedence. Otherwise the case limit state is appended unless the
    /// name already states it or the row's category states it. For example, "LC2" with limit state
    /// ULS in a ULS category stays "LC2"; in another category it becomes "LC2, " plus the limit
    /// state's display name.
    /// </summary>
    private static string GoverningLine(string name, LimitState? caseLimitState, DesignCheckCategory band, string? stateClusterLabel)
    {
        if (stateClusterLabel != null)
        {
            return name + ", " + stateClusterLabel;
        }

        if (caseLimitState is { } limitState
            && !LimitStateExtensions.IsStatedBy(limitState, name)
            && !BandStates(band, limitState))
        {
            return name + ", " + LimitStateExtensions.DisplayName(limitState);
        }

        return name;
    }

    /// <summary>
    /// Only the ULS category with the ULS limit state counts as the category stating the limit
    /// state.
    /// </summary>
    private static bool BandStates(DesignCheckCategory band, LimitState limitState) =>
        band == DesignCheckCategory.ULS && limitState == LimitState.ULS;

    /// <summary>
    /// Chains to the primary constructor, so every derived property exists before the editors,
    /// callbacks and details pipeline are added here.
    /// </summary>
    public DesignCheckRowViewModel(
        DesignCheckResult result,
        IDesignCheckRunProvider runProvider,
        IDesignCheckService designCheckService,
        Action<DesignCheckRowViewModel> toggleActivation,
        Action<bool> setRegion,
        Action<bool> setChordAdequacy,
        RestraintEditorCallbacks restraintCallbacks,
        CombinationEditorCallbacks combinationCallbacks,
        UlsLoadPathEditorViewModel? ulsLoadPathEditor = null,
        ProfiledBondSourceEditorViewModel? profiledBondSourceEditor = null,
        ColdWorkedCompressionEditorViewModel? coldWorkedCompressionEditor = null,
        WebFlangeShearAssumptionsEditorViewModel? webFlangeShearAssumptionsEditor = null,
        StrutAngleEditorViewModel? strutAngleEditor = null,
        BeyondMidDepthCrackingEditorViewModel? beyondMidDepthCrackingEditor = null,
        CrackWidthStrainLevelEditorViewModel? crackWidthStrainLevelEditor = null,
        HollowCoreWebShearMethodEditorViewModel? hollowCoreWebShearMethodEditor = null) : this(result)
    {
        // Each optional editor is kept only for the check type that offers it and is otherwise set
        // to null, so a caller may pass a full set regardless of type.
        UlsLoadPathEditor = OffersUlsLoadPath(CheckType) ? ulsLoadPathEditor : null;
        ProfiledBondSourceEditor = OffersProfiledBondSource(CheckType) ? profiledBondSourceEditor : null;
        ColdWorkedCompressionEditor = OffersColdWorkedCompressionSource(CheckType) ? coldWorkedCompressionEditor : null;
        WebFlangeShearAssumptionsEditor = OffersWebFlangeShearAssumptions(CheckType) ? webFlangeShearAssumptionsEditor : null;
        StrutAngleEditor = OffersStrutAngle(CheckType) ? strutAngleEditor : null;
        BeyondMidDepthCrackingEditor = OffersBeyondMidDepthCracking(CheckType) ? beyondMidDepthCrackingEditor : null;
        CrackWidthStrainLevelEditor = OffersCrackWidthStrainLevel(CheckType) ? crackWidthStrainLevelEditor : null;
        HollowCoreWebShearMethodEditor = OffersHollowCoreWebShearMethod(CheckType) ? hollowCoreWebShearMethodEditor : null;

        // The strut-angle editor proposes only while the popup is open or pinned; the returned
        // subscription is released with the row.
        StrutAngleEditor?
            .ProposeWhile(this.WhenAnyValue(x => x.IsAnyPopupOpen, x => x.IsPinned, (open, pinned) => open || pinned))
            .DisposeWith(_subscriptions);

        // Assigned after the editors were constructed, which is why the editor lambdas in the
        // primary constructor read these fields late rather than capturing them.
        _toggleActivation = toggleActivation;
        _setRegion = setRegion;
        _setChordAdequacy = setChordAdequacy;
        _setRestraintCondition = restraintCallbacks.SetRestraintCondition;
        _setEvaluatedCombination = combinationCallbacks.SetEvaluatedCombination;
        _setUnconservativeAck = combinationCallbacks.SetUnconservativeAck;
        _setFallbackTransitionAck = combinationCallbacks.SetFallbackTransitionAck;

        // Skip(1) drops the value already present when the subscription starts, so only a user's
        // change is written back; DistinctUntilChanged drops repeated values.
        this.WhenAnyValue(x => x.MaxMomentOrConcentratedLoadRegion)
            .Skip(1)
            .DistinctUntilChanged()
            .Subscribe(v => _setRegion?.Invoke(v))
            .DisposeWith(_subscriptions);

        this.WhenAnyValue(x => x.EvaluateChordAdequacy)
            .Skip(1)
            .DistinctUntilChanged()
            .Subscribe(v => _setChordAdequacy?.Invoke(v))
            .DisposeWith(_subscriptions);

        SetupDetailsPipeline(runProvider, designCheckService);
    }

    /// <summary>
    /// Builds a bare row around a not-calculated placeholder, with no callbacks and no details
    /// pipeline.
    /// </summary>
    public static DesignCheckRowViewModel CreateDefault(
        DesignCheckType checkType,
        DesignCheckCategory category,
        string displayName,
        string ec2Paragraph,
        bool isActivated = true) =>
        new(NotCalculated(checkType, category, displayName, ec2Paragraph, isActivated));

    /// <summary>
    /// Same placeholder start, but through the longer constructor, so the row gets its editors,
    /// callbacks and details pipeline.
    /// </summary>
    public static DesignCheckRowViewModel CreateDefaultWithDetails(
        DesignCheckType checkType,
        DesignCheckCategory category,
        string displayName,
        string ec2Paragraph,
        IDesignCheckRunProvider runProvider,
        IDesignCheckService designCheckService,
        Action<DesignCheckRowViewModel> toggleActivation,
        Action<bool> setRegion,
        Action<bool> setChordAdequacy,
        RestraintEditorCallbacks restraintCallbacks,
        CombinationEditorCallbacks combinationCallbacks,
        bool isActivated = true,
        UlsLoadPathEditorViewModel? ulsLoadPathEditor = null,
        ProfiledBondSourceEditorViewModel? profiledBondSourceEditor = null,
        ColdWorkedCompressionEditorViewModel? coldWorkedCompressionEditor = null,
        WebFlangeShearAssumptionsEditorViewModel? webFlangeShearAssumptionsEditor = null,
        StrutAngleEditorViewModel? strutAngleEditor = null,
        BeyondMidDepthCrackingEditorViewModel? beyondMidDepthCrackingEditor = null,
        CrackWidthStrainLevelEditorViewModel? crackWidthStrainLevelEditor = null,
        HollowCoreWebShearMethodEditorViewModel? hollowCoreWebShearMethodEditor = null) =>
        new(
            NotCalculated(checkType, category, displayName, ec2Paragraph, isActivated),
            runProvider,
            designCheckService,
            toggleActivation,
            setRegion,
            setChordAdequacy,
            restraintCallbacks,
            combinationCallbacks,
            ulsLoadPathEditor,
            profiledBondSourceEditor,
            coldWorkedCompressionEditor,
            webFlangeShearAssumptionsEditor,
            strutAngleEditor,
            beyondMidDepthCrackingEditor,
            crackWidthStrainLevelEditor,
            hollowCoreWebShearMethodEditor);

    /// <summary>
    /// Placeholder result: status NotCalculated, zero measured utilization, governing name "-" with
    /// Guid.Empty, and every optional part null or false.
    /// </summary>
    private static DesignCheckResult NotCalculated(
        DesignCheckType checkType,
        DesignCheckCategory category,
        string displayName,
        string ec2Paragraph,
        bool isActivated) =>
        new(
            checkType,
            category,
            displayName,
            ec2Paragraph,
            DesignCheckStatus.NotCalculated,
            new RowUtilization.Measured(0.0),
            "-",
            Guid.Empty,
            isActivated,
            null,
            null,
            null,
            null,
            null,
            false,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            false,
            null,
            null,
            null,
            null);

    /// <summary>
    /// Must run after the callbacks are stored. It is called only from the longer constructor, so
    /// rows made by the primary constructor never load details.
    /// </summary>
    private void SetupDetailsPipeline(IDesignCheckRunProvider runProvider, IDesignCheckService designCheckService)
    {
        // A fresh open that is not pinned returns the popup to the governing case by clearing any
        // chosen load case.
        this.WhenAnyValue(x => x.IsAnyPopupOpen)
            .Where(open => open && !IsPinned)
            .Subscribe(_ => OpenLoadCaseId = null)
            .DisposeWith(_subscriptions);

        // While open or pinned, each new run with results, combined with the chosen case, yields
        // details: async for a chosen case, built on the main thread for the governing one. The
        // inner Switch drops a pending case build once the run or the case changes. The outer
        // Switch moves to Observable.Empty when neither open nor pinned, so Details keeps its last
        // value.
        this.WhenAnyValue(x => x.IsAnyPopupOpen, x => x.IsPinned, (open, pinned) => open || pinned)
            .Select(live => live
                ? runProvider.Results
                    .StartWith(runProvider.Current)
                    .Select(computed => computed.Answer)
                    .Where(run => run?.Results is { Count: > 0 })
                    .CombineLatest(this.WhenAnyValue(x => x.OpenLoadCaseId), (run, open) => (run, open))
                    .Select(t => t.open is { } loadCaseId
                        ? CaseDetails(designCheckService, t.run!, loadCaseId)
                        : Observable.Return(t.run!)
                            .ObserveOn(RxSchedulers.MainThreadScheduler)
                            .Select(run => designCheckService.BuildCheckDetails(run, CheckType)))
                    .Switch()
                : Observable.Empty<DesignCheckDetails>())
            .Switch()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(UpdateDetails)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Builds the details for a load case the card did not derive on its own — restated
    /// against that case instead of the governing one, off the UI thread, so the popup
    /// opens on the card's own derivation and swaps once the case's own is ready.
    /// </summary>
    private IObservable<DesignCheckDetails> CaseDetails(
        IDesignCheckService designCheckService,
        DesignCheckRun run,
        Guid loadCaseId) => Observable
        .FromAsync(ct => Task.Run(
            () => designCheckService.BuildCaseDetailsAsync(run, CheckType, loadCaseId, ct),
            ct))
        .Catch<DesignCheckDetails, Exception>(ex =>
        {
            // A failure is logged and not rethrown, so the pipeline stays subscribed.
            Log.Error(ex, "{Check} could not derive load case {LoadCaseId} on its own",
                CheckType, loadCaseId);
            // Falls back to the governing derivation on the main thread and clears the chosen
            // case, so the popup stops asking for the case that failed.
            return Observable.Return(run)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Do(_ => OpenLoadCaseId = null)
                .Select(governingRun => designCheckService.BuildCheckDetails(governingRun, CheckType));
        });

    /// <summary>
    /// Dispatches on the note's action. The combination actions do nothing on rows without a
    /// combination editor, and an OpenInputPage note does nothing while OpenPage is null.
    /// </summary>
    [ReactiveCommand]
    private void ActOnNote(RowNote note)
    {
        switch (note.Action)
        {
            case RowNoteAction.OfferFallback:
                CombinationEditor?.CreateFallback();
                break;
            case RowNoteAction.DismissUnconservative:
                CombinationEditor?.DismissUnconservativeWarning();
                break;
            case RowNoteAction.DismissFallbackTransition:
                CombinationEditor?.DismissFallbackTransitionNote();
                break;
            case RowNoteAction.OpenInputPage open:
                OpenPage?.Invoke(open.Page.Destination);
                break;
        }
    }

    /// <summary>
    /// Only the governing row or a row that carries its own derivation case can be opened. Other
    /// rows return without changing the popup.
    /// </summary>
    [ReactiveCommand]
    private void OpenLoadCase(LoadCaseUtilization row)
    {
        if (!(row.IsGoverning || row.DerivationCaseId is not null))
        {
            return;
        }

        // Opening the governing row clears the id so the pipeline builds the governing details;
        // any other row's id triggers a CaseDetails build.
        OpenLoadCaseId = row.IsGoverning ? null : row.LoadCaseId;
    }

    private static string LoadCaseLine(string loadCaseName) => "Load case: " + loadCaseName;

    /// <summary>
    /// Each generated setter notifies only on change. Result is set after the scalar inputs, and
    /// the published resistance, popup, panel membership and combination editor follow it.
    /// </summary>
    public void UpdateFromResult(DesignCheckResult result)
    {
        Category = result.Category;
        DisplayName = result.DisplayName;
        Ec2Paragraph = result.Ec2Paragraph;
        Status = result.Status;
        Utilization = result.Utilization;
        FlaggedUtilization = result.FlaggedUtilization;
        Standing = result.Standing;
        GoverningLoadCaseName = result.GoverningLoadCaseName;
        Result = result;
        ShowPublishedResistance(result.PublishedComparison);
        Popup = result.Popup;
        // The row belongs to the not-checked panel exactly when the projection assigns the result
        // a group.
        BelongsToNotCheckedPanel = NotCheckedPanelProjection.GroupOf(result) is not null;
        CombinationEditor?.UpdateFrom(result);
    }

    /// <summary>
    /// A null comparison clears all three lines together, so no stale source or divergence outlives
    /// its resistance.
    /// </summary>
    private void ShowPublishedResistance(PublishedResistanceComparison? comparison)
    {
        if (comparison is null)
        {
            PublishedResistance = null;
            PublishedResistanceSource = null;
            PublishedResistanceDivergence = null;
            return;
        }

        // The projection splits one comparison into the resistance, source and divergence lines.
        var (resistance, source, divergence) = PublishedResistanceProjection.Lines(comparison);
        PublishedResistance = resistance;
        PublishedResistanceSource = source;
        PublishedResistanceDivergence = divergence;
    }

    /// <summary>The results panel's reset: no re-derivation behind the row and no
    /// activation change.</summary>
    public void ResetToNotCalculated()
    {
        // Details and the load-case list are left as they were, and so is OpenLoadCaseId.
        Status = DesignCheckStatus.NotCalculated;
        BelongsToNotCheckedPanel = false;
        Utilization = new RowUtilization.Measured(0.0);
        FlaggedUtilization = false;
        Standing = new RowStanding.Judged();
        GoverningLoadCaseName = "-";
        // The placeholder keeps the row's current category, name, paragraph and activation, so
        // identity and activation survive the reset.
        Result = NotCalculated(CheckType, Category, DisplayName, Ec2Paragraph, IsActivated);
        ShowPublishedResistance(null);
        Popup = null;
        BeyondMidDepthCrackingDecides = false;
        CombinationEditor?.Reset();
    }

    /// <summary>
    /// In rows built without a toggle callback this does nothing; CanToggleActivation exposes that
    /// state.
    /// </summary>
    [ReactiveCommand]
    private void ToggleActivation()
    {
        _toggleActivation?.Invoke(this);
    }

    /// <summary>
    /// Runs the design search only when the owner has supplied it; OffersTheDesignSearch decides
    /// whether the action is shown.
    /// </summary>
    [ReactiveCommand]
    private void FindALayoutThatPasses()
    {
        OpenTheDesignSearch?.Invoke();
    }

    /// <summary>A result that an activated row could not check at all.</summary>
    private static bool CouldNotBeCheckedFor(DesignCheckResult? result, bool activated) =>
        activated && result is not null && DesignRunVerificationProjection.CouldNotBeChecked(result);

    /// <summary>
    /// Reads FixLink at call time, so it does nothing once the link has gone back to null.
    /// </summary>
    [ReactiveCommand]
    private void OpenFixPage()
    {
        if (FixLink is { } fixLink)
        {
            OpenPage?.Invoke(fixLink.Page.Destination);
        }
    }

    public bool CanToggleActivation => _toggleActivation != null;

    /// <summary>
    /// Called on the main thread by the details pipeline, and may also be called directly.
    /// </summary>
    public void UpdateDetails(DesignCheckDetails details)
    {
        Details = details;
        // Clear and each Add raise their own CollectionChanged events, so the load-case
        // projections pass through intermediate counts before settling.
        LoadCaseUtilizations.Clear();
        foreach (var lc in details.LoadCaseUtilizations)
        {
            LoadCaseUtilizations.Add(lc);
        }
    }

    /// <summary>
    /// The lever set is disposed together with the row, so the caller hands over ownership.
    /// </summary>
    internal void HostFixLevers(FixLeversViewModel levers)
    {
        FixLevers = levers;
        levers.DisposeWith(_subscriptions);

        // Tells the levers whether the row is live (shown, open or pinned) and whether it is an
        // activated failure. For example, an activated row with status Fail, shown in the drawing,
        // reads (true, true).
        this.WhenAnyValue(
                x => x.Result, x => x.IsShownInDrawing, x => x.IsAnyPopupOpen, x => x.IsPinned,
                x => x.IsActivated)
            .Subscribe(t =>
            {
                levers.Read(
                    t.Item2 || t.Item3 || t.Item4,
                    t.Item5 && t.Item1!.Status == DesignCheckStatus.Fail);
            })
            .DisposeWith(_subscriptions);

        // Levers appear under the row only while the row is shown in the drawing and the levers
        // themselves are open.
        this.WhenAnyValue(x => x.IsShownInDrawing)
            .CombineLatest(levers.WhenAnyValue(x => x.IsOpen),
                (selected, open) => selected && open)
            .Subscribe(shows => ShowsFixLeversUnderTheRow = shows)
            .DisposeWith(_subscriptions);
    }
}
