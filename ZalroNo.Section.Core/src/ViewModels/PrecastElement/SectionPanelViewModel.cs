using System.Collections.ObjectModel;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Member;
using ZalroNo.UI.Models;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// THE section panel: one card, opened on a cut along the member. Nothing here is asynchronous,
/// and <see cref="Dispose"/> is the page's duty.
///
/// Open and close are pure; the card reads its section by the caller's hand.
/// </summary>
public sealed partial class SectionPanelViewModel : ReactiveObject, IDisposable
{
    private readonly Action<Stage> _draw;
    private readonly Action _close;
    private SectionResult<SectionStageState> _section;
    private PrecastStageChain _stages;
    private GoverningRow _lead;
    private bool _isStepOpen;
    private StrainForceDiagramData _plane;
    private StrainForceDiagramData _drawnPlane;
    private double _strandStrength_MPa;

    internal SectionPanelViewModel(Action<Stage> draw, Action close)
    {
        _draw = draw;
        _close = close;
        Checks = new ReadOnlyObservableCollection<DesignCheckRowViewModel>(_checks);
    }

    /// <summary>The check rows, one <see cref="DesignCheckRowViewModel"/> per check: a read-only window over
    /// one list, whose rows are moved in place and never rebuilt.</summary>
    public ReadOnlyObservableCollection<DesignCheckRowViewModel> Checks { get; }

    /// <summary>Just after the rows were arranged again (<see cref="Regroup"/>).</summary>
    public IObservable<Unit> Regrouped => _regrouped;
    private readonly Subject<Unit> _regrouped = new();
    private readonly ObservableCollection<DesignCheckRowViewModel> _checks = new();
    private Stage _drawn = Stage.FinalLong;
    /// <summary>
    /// _shown pairs the current rows with their VMs. _ran keeps the rows so that Govern can re-sort
    /// them without a new reading.
    /// </summary>
    private ImmutableArray<(GoverningRow Row, DesignCheckRowViewModel Check)> _shown = ImmutableArray<(GoverningRow, DesignCheckRowViewModel)>.Empty;
    private ImmutableArray<GoverningRow> _ran = ImmutableArray<GoverningRow>.Empty;
    internal MemberAssumptions Assumptions { get; set; }
    /// <summary>
    /// The subscriptions each row owns, disposed when the row is retired.
    /// </summary>
    private readonly Dictionary<DesignCheckRowViewModel, IDisposable> _rowDetails = new();
    /// <summary>Each row's instrument, made the first time the row is regrouped.</summary>
    private readonly Dictionary<DesignCheckRowViewModel, InspectorCheck> _inspected = new();

    /// <summary>The instruments on the figure now, in display order.</summary>
    public ObservableCollection<InspectorCheck> DisplayedChecks { get; } = new();
    [Reactive] private ImmutableArray<NotCheckedGroupViewModel> _notChecked = ImmutableArray<NotCheckedGroupViewModel>.Empty;
    /// <summary>Set with its neighbours in <see cref="Show"/>.</summary>
    [Reactive] private string _notCheckedHeading = "";
    [Reactive] private string _notCheckedLabel = "";
    [Reactive] private string _notCheckedCount = "";
    /// <summary>Heading of the by-test fold's own header: set with its neighbours in <see cref="Show"/>.</summary>
    [Reactive] private string _byTestHeading = "";
    /// <summary>Whether the by-test fold is open: closed by default, as every fold is.</summary>
    [Reactive] private bool _isByTestOpen;
    [Reactive] private StrainForceDiagramData _stressPlane;
    [Reactive] private string _figureMoment;
    /// <summary>Heading of the stress plane disclosure: set in <see cref="Show"/>.</summary>
    [Reactive] private string _stressPlaneHeading = "";
    [Reactive] private string _figureCaption = "";

    [Reactive] private string _here;
    [Reactive] private GoverningLink _governingElsewhere;
    [Reactive] private bool _isOpen;
    [Reactive] private bool _isStale;

    /// <summary>The header: the position and the stage, set on every show.</summary>
    [Reactive] private string _title = "";
    [Reactive] private string _stageName = "";
    /// <summary>What happened at this stage, or why not — text the solver already wrote when it
    /// refused. The card never enumerates the reasons itself.</summary>
    [Reactive] private string _stateLine = "";
    [Reactive] private GeometryState _geometry;
    [Reactive] private ImmutableArray<StrandDisplayData> _strands = ImmutableArray<StrandDisplayData>.Empty;
    [Reactive] private ImmutableArray<SectionOutlineInput.Polygon> _pieces = ImmutableArray<SectionOutlineInput.Polygon>.Empty;
    [Reactive] private IReadOnlyList<BarDisplayData> _bars = [];
    [Reactive] private StirrupDisplayData _stirrups;
    [Reactive] private ImmutableArray<TextPart> _caption = ImmutableArray<TextPart>.Empty;
    [Reactive] private ImmutableArray<SectionValueRow> _valueRows = ImmutableArray<SectionValueRow>.Empty;
    /// <summary>The value columns the values table offers: a plain section has Transformed alone, a
    /// composite two to pick between.</summary>
    [Reactive] private ImmutableArray<string> _propertyColumns = ImmutableArray<string>.Empty;
    /// <summary>The column the user picked; resets to Transformed on a new section without a composite.</summary>
    [Reactive] private string _selectedPropertyColumn = "Transformed";
    [Reactive] private ImmutableArray<SelectedSectionValueRow> _selectedPropertyRows = ImmutableArray<SelectedSectionValueRow>.Empty;
    /// <summary>Whether the section HAS a composite value: hides the column's control for a plain beam.</summary>
    [Reactive] private bool _hasCompositeValues;
    [Reactive] private bool _isValuesOpen = true;
    [Reactive] private ImmutableArray<SectionFact> _identityFacts = ImmutableArray<SectionFact>.Empty;
    [Reactive] private ImmutableArray<SectionFact> _stateFacts = ImmutableArray<SectionFact>.Empty;
    [Reactive] private string _figureStageName = "";
    [Reactive] private string _figureStageAge = "";
    [Reactive] private string _figureReadNote;
    [Reactive] private string _figureNote;
    /// <summary>How many check rows this stage shows.</summary>
    [Reactive] private int _checksCount;
    [Reactive] private ImmutableArray<TextPart> _strandsHere = ImmutableArray<TextPart>.Empty;
    [Reactive] private bool _hasStrandsHere;
    [Reactive] private string _checksFailing;
    [Reactive] private string _checksRest;
    /// <summary>The line that takes the place of the checks. Null at a cut whose stage drew any check.</summary>
    [Reactive] private string _noChecks;
    [Reactive] private bool _hasNotChecked;
    [Reactive] private bool _isNotCheckedOpen;
    [Reactive] private NotCheckedGroup _byTest;
    [Reactive] private bool _hasByTest;
    /// <summary>The running stage's step card: built when the step is opened, cleared by <see cref="Hide"/>.</summary>
    [Reactive] private PopupContent _step;
    /// <summary>Question and link of the step disclosure: set in <see cref="Show"/>.</summary>
    [Reactive] private string _stepName = "";
    [Reactive] private string _stepLink = "";
    [Reactive] private bool _hasStep;

    private string _figure = "";
    private string _figureState = "";
    private NeutralAxisPlace _figureNeutralAxis;
    private (CheckedStressState State, StrainForceDiagramData Plane, NeutralAxisPlace NeutralAxis)? _read;

    /// <summary>Whether any fold (not checked, or by test) has rows.</summary>
    public bool HasFolded => HasNotChecked || HasByTest;

    /// <summary>Step open: only where the shown stage has a step; opening loads its content.</summary>
    public bool IsStepOpen
    {
        get => _isStepOpen;
        set
        {
            // The step can only open where the stage has one. Content loads only on a
            // closed-to-open change, never on a repeated true.
            var open = value && HasStep;
            if (open == _isStepOpen) return;
            this.RaiseAndSetIfChanged(ref _isStepOpen, open);
            if (open) LoadStep();
        }
    }

    /// <summary>The section panel's permanent close ✕.</summary>
    [ReactiveCommand]
    private void Close() => _close();

    /// <summary>Step to the next stage, wrapping to the first after the last. The card then re-reads at the
    /// new stage through <see cref="Show"/>.</summary>
    [ReactiveCommand]
    private void NextStage() => _draw(Stages.InOrder[
        (Stages.InOrder.IndexOf(_drawn) + 1) % Stages.InOrder.Length]);

    /// <summary>The stage's solved state, or null on a stage that was not solved.</summary>
    private SectionStageState _state;

    /// <summary>Open the panel on <paramref name="reading"/> — the cut's chain of per-stage outcomes — and its
    /// <paramref name="section"/>, as it stands when the open arrives, drawn at the <paramref name="drawn"/> stage.</summary>
    internal void Show(
        SectionReading reading, SectionResult<SectionStageState> section, Stage drawn,
        SectionLook look, ImmutableArray<DesignCheckResult> oncePerMember)
    {
        ArgumentNullException.ThrowIfNull(reading);
        ArgumentNullException.ThrowIfNull(section);
        ArgumentNullException.ThrowIfNull(look);

        var topping = look.Topping;
        Geometry = topping != null ? StructuralToppingOf.With(look.Drawing.Geometry, topping) : look.Drawing.Geometry;

        Strands = look.Drawing.Strands;
        Bars = look.Bars ?? [];
        Stirrups = look.Stirrups;

        Pieces = look.Drawing switch
        {
            SectionDrawing.Whole => ImmutableArray<SectionOutlineInput.Polygon>.Empty,
            SectionDrawing.Pieces pieces => pieces.Outlines,
            _ => throw new SwitchExpressionException(look.Drawing),
        };
        Caption = look.Caption;
        // A default ImmutableArray throws when enumerated, so it is swapped for Empty.
        IdentityFacts = look.IdentityFacts.IsDefault ? ImmutableArray<SectionFact>.Empty : look.IdentityFacts;
        ValueRows = SectionValuesTable.Rows(look.Values);
        HasCompositeValues = look.Values.Composite != null;
        PropertyColumns = SectionValuesTable.Columns(HasCompositeValues);
        var preferred = HasCompositeValues ? "Composite" : "Transformed";
        // A pick the new section lacks falls back to the preferred column. A Transformed pick is
        // also lifted to Composite when a composite exists, so Transformed never carries over onto
        // a composite section.
        if (!PropertyColumns.Contains(SelectedPropertyColumn)) SelectedPropertyColumn = preferred; // new section
        else if (SelectedPropertyColumn == "Transformed" && HasCompositeValues)
            SelectedPropertyColumn = "Composite";
        // This runs after the column is settled, so the rows match the final pick.
        RefreshSelectedPropertyRows();
        _strandStrength_MPa = look.StrandStrength_MPa;
        _stages = look.Stages;
        StrandsHere = look.StrandsHere;
        HasStrandsHere = !look.StrandsHere.IsEmpty;
        // The look fields above are refreshed even when this returns. The match is by reference,
        // so a new result object with equal values still redoes the read. Hide clears IsOpen, so
        // the first Show after a hide always reads in full.
        if (IsOpen && ReferenceEquals(section, _section) && drawn == _drawn) return; // same read, nothing to redo
        _section = section;
        _drawn = drawn;
        IsOpen = true;
        Title = SectionPanelCopy.At(reading.X_m);
        StageName = ResultText.Stage(drawn);
        StateLine = StateLineOf(reading.Stages[drawn], drawn);
        var solved = section.Stages[drawn] as StageOutcome<SectionStageState>.Solved;
        _state = solved?.State;
        _read = null;
        if (solved == null) // no stress result: no plane figure
        {
            _plane = null;
            // With no stress result, the figure text falls back to the state line.
            _figure = StateLine;
            _figureState = StateLine;
            _figureNeutralAxis = null;
        }
        else
        {
            var (plane, neutralAxis) = SectionStressPlane.Of(solved.State);
            _plane = plane;
            _figureState = FigureStateOf(reading.Stages[drawn]);
            _figureNeutralAxis = neutralAxis;
            _figure = SectionPanelCopy.FigureCaption(_figureState, neutralAxis);
        }
        var rows = GoverningTable.AtSection(reading, drawn, oncePerMember);
        // The checks that ran: the by-test ones leave the list for their own disclosure; everything else
        // goes on the grid.
        var byTest = rows.Where(r => r.CanApply && NotCheckedPanelProjection.GroupOf(r.Check).GetValueOrDefault() == NotCheckedGroupKind.ByTest).ToImmutableArray();
        ByTest = NotCheckedPanelProjection.ByTestGroup(byTest.Select(r => r.Check));
        HasByTest = ByTest != null;
        var byTestGroup = ByTest;
        ByTestHeading = byTestGroup == null ? "" : byTestGroup.Heading + ", " + byTestGroup.CountLabel;
        // The grid takes exactly the applicable rows the by-test filter above left out, so no
        // applicable row lands in both places.
        ShowChecks([.. rows.Where(r => r.CanApply && NotCheckedPanelProjection.GroupOf(r.Check).GetValueOrDefault() != NotCheckedGroupKind.ByTest)]);
        // The not-checked section: every row that could not apply, bar those whose absence was never stated.
        var notChecked = rows.Where(r => !r.CanApply && r.Absent is not Absence.NotStated).ToImmutableArray();
        NotChecked = NotCheckedGroupViewModel.AtOneStage(notChecked);
        HasNotChecked = !notChecked.IsEmpty;
        // HasFolded is computed, so it needs its own notice once both HasByTest and HasNotChecked
        // are set.
        this.RaisePropertyChanged(nameof(HasFolded));
        NotCheckedHeading = GoverningTableCopy.NotCheckedGroup(notChecked);
        NotCheckedLabel = GoverningTableCopy.NotCheckedLabel(notChecked);
        NotCheckedCount = GoverningTableCopy.NotCheckedCount(notChecked);
        // This is null whenever the stage produced any row, even if every row went to a fold.
        NoChecks = rows.IsEmpty ? SectionPanelCopy.NoChecks(drawn) : null;
        // "not run" means the stage was not solved at this cut. "n/a" means it was solved but no
        // activated check or failing once-per-member check leads.
        Here = reading.Stages[drawn] is SectionAt.Solved at
            ? (MemberRowReach.Leading(at.Checks.Where(check => check.IsActivated)
                    .Concat(GoverningTable.FailingOncePerMemberIn(drawn, oncePerMember))) is { } worst
                ? ResultText.Eta(worst)
                : "n/a")
            : "not run";

        StressPlaneHeading = SectionPanelCopy.StressPlaneAt(drawn);
        // The step: the SHOWN stage's content. No solved stage, no content.
        HasStep = solved != null;
        StepName = SectionPanelCopy.StepName(drawn);
        StepLink = SectionPanelCopy.StepLink(drawn);
        // Clearing Step makes LoadStep read the new stage. The IsStepOpen setter does nothing when
        // the value is unchanged, so a step already open has to be reloaded here by hand.
        Step = null;
        if (!HasStep) IsStepOpen = false;
        else if (IsStepOpen) LoadStep();
    }

    /// <summary>Close the card.</summary>
    internal void Hide()
    {
        if (!IsOpen) return;
        IsStepOpen = false;
        IsOpen = false;
        _section = null;
        // Only rows the user touched are retired. Untouched ones stay in the list to be claimed by
        // the next reading.
        foreach (var touched in _checks.Where(row => !InspectorCheck.IsUntouched(row)).ToList()) { _checks.Remove(touched); Retire(touched); }
        _shown = ImmutableArray<(GoverningRow, DesignCheckRowViewModel)>.Empty;
        // With nothing shown, this empties the figure's instruments and counts and still raises
        // Regrouped.
        Regroup();
        Here = null;
        _plane = null;
        _state = null;
        _read = null;
        StressPlane = null;
        Step = null;
        HasStep = false;
    }

    /// <summary>Close the open step, else the first row popup that is open. Returns whether anything closed.</summary>
    internal bool ClosePopover()
    {
        // The step closes before any row popup. Only one thing closes per call.
        if (IsStepOpen) { IsStepOpen = false; return true; }
        var open = Checks.FirstOrDefault(row => row.IsAnyPopupOpen);
        if (open == null) return false;
        open.IsAnyPopupOpen = false;
        return true;
    }

    public void Dispose()
    {
        // This retires every row, which also disposes its subscriptions and drops its instrument.
        foreach (var row in _checks) Retire(row);
        _checks.Clear();
    }

    /// <summary>Read the step content for the SHOWN stage, unless content is already there.</summary>
    private void LoadStep()
    {
        // The comment in this line applies only while Step is set. Show and Hide clear it, so a
        // new stage reads afresh.
        if (Step != null || _section is not { } section) return; // still open on this stage: keep it
        if (section.Stages[_drawn] is not StageOutcome<SectionStageState>.Solved solved) return;
        var index = Stages.InOrder.IndexOf(_drawn);
        // The first stage has no predecessor. An unsolved predecessor also gives null.
        var previous = index > 0 && section.Stages[Stages.InOrder[index - 1]] is StageOutcome<SectionStageState>.Solved before
            ? before.State : null;
        Step = MemberDerivations.StageStep(section.X_m, _drawn, solved.State, previous);
    }

    /// <summary>Record the row that governs, then arrange the rows again.</summary>
    internal void Govern(GoverningRow lead)
    {
        _lead = lead;
        // With no section the card is not showing, so only the current rows are re-annotated.
        // Otherwise the last rows are re-sorted, because the governing row sorts first within its
        // group.
        if (_section == null) Regroup(); // a first look: no rows yet, the settle suffices
        else ShowChecks(_ran);
    }

    /// <summary>Fill the check grid with the new reading's rows: a row keeps its VM while this reading still has
    /// a row it takes in place; rows left over are retired and disposed.</summary>
    private void ShowChecks(ImmutableArray<GoverningRow> rows)
    {
        _ran = rows;
        var ordered = CheckGroups.CrackingTogether(
            GoverningTable.ThenWorstFirst(
                rows.OrderBy(row => CheckGroups.Of(row)).ThenBy(row => IsGoverning(row) ? 0 : 1),
                row => row),
            row => row).ToImmutableArray();
        // Every current row starts free. Whatever Claim does not take is retired below.
        var free = _checks.ToList();
        var grid = ordered.Select(row => Claim(free, row.Check)).ToList();
        foreach (var untouched in free) { _checks.Remove(untouched); Retire(untouched); }
        // Rows are moved or inserted rather than rebuilt, so a row's open popup or pin survives a
        // new reading. After each pass the slots before target hold their final rows. For example,
        // [A,B,C] with grid [C,A,D]: B is already retired, leaving [A,C]; C moves to 0, A stays,
        // and D is inserted at 2.
        for (var target = 0; target < grid.Count; target++)
        {
            var at = _checks.IndexOf(grid[target]);
            if (at == target) continue;
            if (at < 0) _checks.Insert(target, grid[target]);
            else _checks.Move(at, target);
        }
        // Each row is paired with its VM by position, in the order of ordered.
        _shown = [.. ordered.Zip(grid)];
        Regroup();
    }

    /// <summary>Annotate each shown row's instrument, group by nature with the governing row first, and set the
    /// flags the template reads (NoteStatedByTheNextRow, DisplayOrder, GroupHeading) before the collection.</summary>
    private void Regroup()
    {
        // These keys must match the ordering in ShowChecks, so that DisplayOrder here agrees with
        // the order of rows in Checks.
        var ordered = CheckGroups.CrackingTogether(
            GoverningTable.ThenWorstFirst(
                _shown.OrderBy(shown => CheckGroups.Of(shown.Row)).ThenBy(shown => IsGoverning(shown.Row) ? 0 : 1),
                shown => shown.Row),
            shown => shown.Row).ToImmutableArray();
        List<InspectorCheck> Group(int group) =>
            ordered.Where(shown => CheckGroups.Of(shown.Row) == group).Select(Inspect).ToList();
        // Only group numbers 0 to 3 reach the display: failing, not run, passing and trailing, in
        // that order.
        var failing = Group(CheckGroups.Failing);
        var notRun = Group(CheckGroups.NotRun);
        var passing = Group(CheckGroups.Passing);
        var trailing = Group(CheckGroups.Information);
        var absence = CheckGroups.NoFigure(_shown.Select(shown => shown.Row));
        var heading = CheckGroups.NotRunHeading(failing.Count, notRun.Count, absence);
        var all = new List<InspectorCheck>(failing.Count + notRun.Count + passing.Count + trailing.Count);
        all.AddRange(failing);
        all.AddRange(notRun);
        all.AddRange(passing);
        all.AddRange(trailing);
        for (var i = 0; i < all.Count; i++)
        {
            // The last row never has a next row, so its flag is always false.
            all[i].Row.NoteStatedByTheNextRow = i + 1 < all.Count && CheckGroups.StatesTheSameNote(all[i].Row, all[i + 1].Row);
            all[i].DisplayOrder = i;
            // The heading goes on the first row after the failing ones: row 0 when none fail. When
            // every row fails, no row gets it.
            all[i].GroupHeading = i == failing.Count ? heading : null;
        }
        // Instruments that are kept stay where they are and new ones are appended, so position
        // here is not display order. DisplayOrder carries that.
        HoldInPlace(DisplayedChecks, all);
        ChecksCount = all.Count;
        ChecksFailing = SectionPanelCopy.Failing(failing.Count);
        // By-test checks are counted with the passing ones, although they are not on the grid.
        ChecksRest = SectionPanelCopy.CountsAfterFailing(absence, notRun.Count, passing.Count + (ByTest?.CheckCount ?? 0));
        Mark();
        _regrouped.OnNext(Unit.Default);
    }

    /// <summary>Tells the view that the shown checks, or which of them are open or pinned, changed.</summary>
    private void Mark() => this.RaisePropertyChanged(nameof(DisplayedChecks));

    private InspectorCheck Inspect((GoverningRow Row, DesignCheckRowViewModel Check) shown)
    {
        var governing = IsGoverning(shown.Row);
        // The instrument is cached per row VM and dropped in Retire, so it lives as long as the
        // row.
        if (!_inspected.TryGetValue(shown.Check, out var inspector))
            _inspected[shown.Check] = inspector = new InspectorCheck(shown.Check);
        var loadCase = shown.Row.Check.GoverningLoadCaseName;
        // An empty load case or "-" means no combination to name.
        var combination = !string.IsNullOrEmpty(loadCase) && loadCase != "-" ? MemberCombinationNames.CombinationOnly(loadCase) : null;
        inspector.Locate(combination, combination, null);
        inspector.Fails = shown.Row.FailsOrCouldNotBeChecked;
        inspector.ReadEndBars(shown.Row.Check);
        // Only the governing row states its basis.
        inspector.Basis = governing ? SectionPanelCopy.CheckBasis(_drawn, CheckedInstant.Of(_drawn), shown.Row.Check.Bond?.Characteristic) : null;
        inspector.ReadTorsion(shown.Row.Check);
        return inspector;
    }

    public void SelectPropertyColumn(string column)
    {
        // Unknown or empty column names are ignored, keeping the current pick.
        if (string.IsNullOrEmpty(column) || !PropertyColumns.Contains(column)) return;
        SelectedPropertyColumn = column;
        RefreshSelectedPropertyRows();
    }

    private void RefreshSelectedPropertyRows() =>
        SelectedPropertyRows = SectionValuesTable.SelectColumn(ValueRows, SelectedPropertyColumn);

    /// <summary>Drop what is no longer shown and add what is new, leaving the rest in place.</summary>
    private static void HoldInPlace(ObservableCollection<InspectorCheck> shown, List<InspectorCheck> next)
    {
        // The loop walks backwards so that RemoveAt does not shift rows still to be visited.
        for (var i = shown.Count - 1; i >= 0; i--)
        {
            if (!next.Contains(shown[i])) shown.RemoveAt(i);
        }
        foreach (var check in next)
        {
            if (!shown.Contains(check)) shown.Add(check);
        }
    }

    /// <summary>Whether <paramref name="row"/> is the governing row: the same place and the same check.</summary>
    private bool IsGoverning(GoverningRow row)
    {
        var lead = _lead;
        if (lead == null) return false;
        var samePlace = (lead.Place, row.Place) switch
        {
            (GoverningPlace.AtSection leading, GoverningPlace.AtSection here) =>
                here.Stage == leading.Stage && Math.Abs(here.X_m - leading.X_m) <= 1e-9,
            (GoverningPlace.OncePerMember, GoverningPlace.OncePerMember) => true,
            _ => false,
        };
        // The match is on check type and name, not instance, so the governing row is still found
        // after a new reading replaces the results.
        return samePlace && row.Check.CheckType == lead.Check.CheckType && row.Check.DisplayName == lead.Check.DisplayName;
    }

    /// <summary>Take a free row that can show <paramref name="check"/> in place, or make a new one.</summary>
    private DesignCheckRowViewModel Claim(List<DesignCheckRowViewModel> free, DesignCheckResult check)
    {
        // A claimed row leaves the free list, so one VM never shows two checks.
        var at = free.FindIndex(row => InspectorCheck.TakesInPlace(row, check));
        if (at < 0) return RowOf(check);
        var row = free[at];
        free.RemoveAt(at);
        row.UpdateFromResult(check);
        // Only rows whose details are on screen are re-derived now. Other rows load details when
        // opened.
        if (row.IsAnyPopupOpen || row.IsPinned) row.UpdateDetails(MemberDerivations.Check(check));
        return row;
    }

    private DesignCheckRowViewModel RowOf(DesignCheckResult check)
    {
        var row = Assumptions?.RowOf(check) ?? new DesignCheckRowViewModel(check);
        _rowDetails[row] = new CompositeDisposable(
            InspectorCheck.LoadsDetailsWhenOpened(row),
            InspectorCheck.Opened(row).Skip(1).Subscribe(_ => Mark()));
        return row;
    }

    private void Retire(DesignCheckRowViewModel row)
    {
        // The row's subscriptions are disposed before the row itself.
        if (_rowDetails.Remove(row, out var details)) details.Dispose();
        _inspected.Remove(row);
        row.Dispose();
    }

    /// <summary>
    /// This differs from StateLineOf only for solved stages, where it gives the short wording used
    /// in the figure caption.
    /// </summary>
    private static string FigureStateOf(SectionAt at) => at switch
    {
        SectionAt.Solved { Crack: { } crack } => SectionPanelCopy.FigureState(crack.Face, crack.FirstIn),
        SectionAt.Solved => "uncracked",
        SectionAt.NotSolved notSolved => notSolved.Reason,
        SectionAt.Skipped skipped => SectionPanelCopy.SkippedLine(skipped.FailedIn),
        SectionAt.NotChecked => SectionPanelCopy.NotCheckedLine,
        _ => throw new SwitchExpressionException(at),
    };

    private static string StateLineOf(SectionAt at, Stage drawn) => at switch
    {
        SectionAt.Solved { Crack: { } crack } => SectionPanelCopy.CrackedLine(crack.Face, crack.FirstIn),
        SectionAt.Solved => SectionPanelCopy.UncrackedLine(drawn),
        SectionAt.NotSolved notSolved => notSolved.Reason,
        SectionAt.Skipped skipped => SectionPanelCopy.SkippedLine(skipped.FailedIn),
        SectionAt.NotChecked => SectionPanelCopy.NotCheckedLine,
        _ => throw new SwitchExpressionException(at),
    };
}
