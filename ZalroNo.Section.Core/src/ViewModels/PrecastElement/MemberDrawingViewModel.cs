using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Member;
using static ZalroNo.Section.Member.StageDeflection;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The member drawing's state: which member, drawn at which
/// stage, from which MemberReading, frozen while hidden.
/// </summary>
public sealed partial class MemberDrawingViewModel : ReactiveObject
{
    // The block grid: five centimetres along the member, ten millimetres across the slab.
    public const double BlockStep_m = 0.05;
    public const double BlockStep_mm = 10;

    // An edge within thirty millimetres of the slab's edge counts as touching it: the cut belongs on that edge, exactly.
    public const double EdgeSnap_mm = 30.0;
    public const double ShortestBlock_m = 0.1;
    public const double NarrowestBlock_mm = 30.0;

    private readonly Action<EditDescriptor, Func<PrecastMember, PrecastMember>> _edit;
    private PrecastMember? _member;
    private MemberReading? _reading;
    private PrecastFreeEdges? _freeEdges;

    // A block this view cut whose member has not arrived yet: held until it does, so the selection follows the new block.
    private PrecastCutBlock? _justCut;
    private Stage _drawn = Stage.FinalLong;
    private ImmutableArray<CutRefusal> _cutRefusals = ImmutableArray<CutRefusal>.Empty;

    [Reactive]
    private bool _isPlan;

    [Reactive]
    private bool _showsDiagrams;

    [Reactive]
    private bool _showsChartsHead;

    [Reactive]
    private bool _showsTable;

    [Reactive]
    private bool _showsDeflectionBlock;

    [Reactive]
    private bool _showsAxialBlock;

    [Reactive]
    private bool _isStale;

    [Reactive]
    private bool _isCutting;

    [Reactive]
    private MemberResultsTable _resultsTable = MemberResultsTable.None;

    [Reactive]
    private bool _showsAllLoads;

    [Reactive]
    private string _loadsHead = "";

    [Reactive]
    private int? _selectedBlock;

    [Reactive]
    private MemberPlan _plan;

    [Reactive]
    private string _planCaption = "";

    [Reactive]
    private string? _planRefusal;

    private string? _profileRefusal;

    [Reactive]
    private bool _showsUtilisation = true;

    [Reactive]
    private bool _showsLoads = true;

    [Reactive]
    private MemberElevation _elevation;

    [Reactive]
    private int? _pickedIndex;

    [Reactive]
    private SectionReading? _pickedSection;

    [Reactive]
    private double? _governingX_m;

    [Reactive]
    private ImmutableArray<TextPart> _governingLabel = ImmutableArray<TextPart>.Empty;

    [Reactive]
    private bool _hasReading;

    [Reactive]
    private ChartSpec _momentChart = ChartSpec.Empty;

    [Reactive]
    private ChartSpec _shearChart = ChartSpec.Empty;

    [Reactive]
    private ChartSpec _axialChart = ChartSpec.Empty;

    [Reactive]
    private ChartSpec _deflectionChart = ChartSpec.Empty;

    [Reactive]
    private CurveSeriesData _momentReading;

    [Reactive]
    private CurveSeriesData _shearReading;

    [Reactive]
    private CurveSeriesData _axialReading;

    [Reactive]
    private CurveSeriesData _deflectionReading;

    /// <summary>
    /// The inputs of the last diagram build: where they repeat,
    /// the charts already built are reused.
    /// </summary>
    private (MemberReading Reading, Stage Drawn, ChartCombination Shown, DiagramLoad? OneLoad)? _chartsDrawn;

    private MemberDiagramCharts _charts = MemberDiagramCharts.None;
    private ImmutableArray<ChartCombination> _combinations = ImmutableArray<ChartCombination>.Empty;

    /// <summary>
    /// Which combination or equation the diagrams are built from;
    /// empty where the member analysed none. Chosen with the member,
    /// so switching it never stages an edit.
    /// </summary>
    [Reactive]
    private ImmutableArray<CombinationChoice> _combinationChoices = ImmutableArray<CombinationChoice>.Empty;

    [Reactive]
    private string _shownCombination = "";
    private ImmutableArray<DiagramLoad> _loads = ImmutableArray<DiagramLoad>.Empty;

    /// <summary>The load picker's rows, "All loads" first.</summary>
    [Reactive]
    private ImmutableArray<LoadChoice> _loadChoices = ImmutableArray<LoadChoice>.Empty;

    [Reactive]
    private int _pickedLoadIndex;
    private ChartCombination? _chosenCombination;
    private bool _rendering;

    /// <summary>True with more than one combination to choose from.</summary>
    [Reactive]
    private bool _choosesCombination;

    /// <summary>True while the combination switch shows: more than one combination and no single load drawn.</summary>
    [Reactive]
    private bool _showsCombinationSwitch;

    /// <summary>True where a single combination is drawn without a switch.</summary>
    [Reactive]
    private bool _namesTheOnlyCombination;
    private DiagramLoad? _pickedLoad;

    /// <summary>True while one load's response is drawn.</summary>
    [Reactive]
    private bool _drawsOneLoad;

    [Reactive]
    private GoverningDemand.Moment? _momentGoverning;

    [Reactive]
    private GoverningDemand.Shear? _shearGoverning;

    [Reactive]
    private bool _shearGoverningOnPeak;

    [Reactive]
    private bool _showsMomentGoverning;

    [Reactive]
    private bool _showsShearGoverning;

    [Reactive]
    private string _oneLoadKey = "";

    [Reactive]
    private string _combinationNote = "";

    [Reactive]
    private string _chartsHead = "";

    /// <summary>
    /// The hover the diagram panes share. None is a real value,
    /// so a view that forgets the binding sees no marks rather
    /// than a null.
    /// </summary>
    public MemberDiagramHover Hover
    {
        get => _hover;
        private set => this.RaiseAndSetIfChanged(ref _hover, value);
    }

    private MemberDiagramHover _hover = MemberDiagramHover.None;

    /// <summary>The moment pane's reading scalar.</summary>
    [Reactive]
    private string _momentAt = "";

    /// <summary>The shear pane's reading scalar.</summary>
    [Reactive]
    private string _shearAt = "";

    /// <summary>The axial pane's reading scalar.</summary>
    [Reactive]
    private string _axialAt = "";

    /// <summary>The deflection pane's reading scalar.</summary>
    [Reactive]
    private string _deflectionAt = "";

    /// <summary>The moment pane's standing-figure gutter.</summary>
    [Reactive]
    private QuantityStanding _momentStanding;

    /// <summary>The shear pane's peak caption and standing figures.</summary>
    [Reactive]
    private QuantityStanding _shearStanding;

    /// <summary>The axial pane's title.</summary>
    [Reactive]
    private string _axialTitle = MemberDrawingCopy.AxialTitle(PerMetreUnits.Total);

    /// <summary>The panes' titles; units Total where no reading names any.</summary>
    [Reactive]
    private string _momentTitle = MemberDrawingCopy.MomentTitle(PerMetreUnits.Total);

    [Reactive]
    private string _shearTitle = MemberDrawingCopy.ShearTitle(PerMetreUnits.Total);

    [Reactive]
    private string _supportsAndLoadsHead = "";

    [Reactive]
    private string _axialKey = "";

    /// <summary>True where the elevation draws any cut block.</summary>
    [Reactive]
    private bool _showsCutBlockKey;

    /// <summary>True with a reading and no single load drawn, where a deflection chart exists or the deflection is beyond reach.</summary>
    [Reactive]
    private bool _hasDeflection;

    /// <summary>True with a reading while utilisation shows.</summary>
    [Reactive]
    private bool _showsUtilisationKey;

    [Reactive]
    private string _utilisationKey = "";

    [Reactive]
    private string _etaScope = "η";

    [Reactive]
    private bool _anyLoadActs;

    /// <summary>The drawing key's load kinds: what acts at the drawn stage, each kind once.</summary>
    [Reactive]
    private ImmutableArray<ChartLegendEntry> _legend = ImmutableArray<ChartLegendEntry>.Empty;

    [Reactive]
    private bool _showsCrackKey;

    [Reactive]
    private bool _showsNotSolvedKey;

    [Reactive]
    private bool _drawsMoment;
    [Reactive]
    private bool _drawsShear;
    [Reactive]
    private bool _drawsAxial;
    [Reactive]
    private bool _drawsDeflection;

    /// <summary>The deflection pane's caption; empty where none is computed.</summary>
    [Reactive]
    private string _deflectionKey = "";

    private readonly Subject<GoverningDemand> _reveals = new();

    public MemberDrawingViewModel(Action<EditDescriptor, Func<PrecastMember, PrecastMember>> edit)
    {
        // Every edit the drawing stages, including those of the link zones, goes through this
        // callback, so it is required.
        _edit = edit ?? throw new ArgumentNullException(nameof(edit));
        Inspector = new CutBlockInspectorViewModel(EditBlock, RemoveBlock, () => SelectedBlock = null);
        LinkZones = new LinkZonesViewModel(_edit);
        LinkZones.WhenAnyValue(x => x.Selected).Subscribe(selected =>
        {
            // An equal link zone is skipped, since a with-expression makes a new elevation and
            // would notify every binding.
            if (Elevation is { } elevation && elevation.PickedLinkZone != selected)
            {
                Elevation = elevation with { PickedLinkZone = selected };
            }
        });

        // The flags diagrams and elevation both read.
        this.WhenAnyValue(x => x.ShowsUtilisation, x => x.ShowsLoads)
            .Subscribe(_ => Render());

        // The plan follows its pane, the cut tool and the picked block.
        this.WhenAnyValue(x => x.IsPlan, x => x.IsCutting, x => x.SelectedBlock).Subscribe(_ => RenderPlan());
        // Items, in order: plan shown, reading, deflection, one load, table shown.
        this.WhenAnyValue(x => x.IsPlan, x => x.HasReading, x => x.HasDeflection, x => x.DrawsOneLoad, x => x.ShowsTable).Subscribe(state =>
        {
            ShowsChartsHead = !state.Item1 && state.Item2;
            ShowsDiagrams = ShowsChartsHead && !state.Item5;
            // HasDeflection already requires a reading and no single load, so these conditions
            // need not be repeated here.
            ShowsDeflectionBlock = !state.Item1 && state.Item3 && !state.Item5;
            ShowsAxialBlock = ShowsDiagrams && !state.Item4;
        });

        // The combination picker resolves its pick by name.
        this.WhenAnyValue(x => x.ShownCombination).Subscribe(ChooseCombination);

        // The load picker's index chooses which load the diagrams draw.
        this.WhenAnyValue(x => x.PickedLoadIndex).Subscribe(ChooseLoad);
        // Arming the cut tool clears the pick and opens the plan, so the drag draws on the slab
        // rather than on a picked block.
        this.WhenAnyValue(x => x.IsCutting).Where(cutting => cutting).Subscribe(_ =>
        {
            SelectedBlock = null;
            IsPlan = true;
        });
    }

    /// <summary>The inspector below the plan; its callbacks stage into the named member, as the drawing's do.</summary>
    public CutBlockInspectorViewModel Inspector { get; }

    /// <summary>The link zones section; its pick follows onto the elevation.</summary>
    public LinkZonesViewModel LinkZones { get; }

    /// <summary>A table row picks the section nearest its station.</summary>
    public void PickRow(ResultsRow row)
    {
        ArgumentNullException.ThrowIfNull(row);
        PickSectionAt(row.X_m);
    }

    [ReactiveCommand]
    private void ShowElevation()
    {
        LeavePlan();
        ShowsTable = false;
    }

    /// <summary>The elevation with its results table beneath.</summary>
    public void ShowResultsTable()
    {
        LeavePlan();
        ShowsTable = true;
    }

    /// <summary>Back from the plan: the cut tool stops and the picked block clears.</summary>
    private void LeavePlan()
    {
        IsCutting = false;
        SelectedBlock = null;
        IsPlan = false;
    }

    [ReactiveCommand]
    private void ShowPlan() => IsPlan = true;

    /// <summary>The cut tool's toggle.</summary>
    [ReactiveCommand]
    private void ToggleCutTool() => IsCutting = !IsCutting;

    /// <summary>
    /// A plan press picks the named block; pressing the picked one
    /// again, or nothing, clears the pick.
    /// </summary>
    public void PickBlock(int? index)
    {
        // While cutting, presses belong to the drag, so they pick nothing.
        if (_member is not { } member || IsCutting)
        {
            return;
        }

        // A repeated press, a null, or an index outside the member's blocks falls through and
        // clears the pick.
        if (index is { } picked && picked >= 0 && picked < member.CutBlocks.Count && picked != SelectedBlock)
        {
            SelectedBlock = picked;
            return;
        }

        SelectedBlock = null;
    }

    /// <summary>
    /// A finished drag: the snapped rectangle cuts a block, or picks
    /// the block the member already holds there. Anything else
    /// composes nothing.
    /// </summary>
    public void Cut(double fromX_m, double fromLeftEdge_mm, double toX_m, double toLeftEdge_mm)
    {
        if (_member is not { } member || !IsCutting)
        {
            return;
        }

        // The plan's vertical axis spans the slab's width.
        double width = SlabAcross.Of(member.Section).Width_mm;
        // Min and Max let a drag run in any direction. Each end is snapped and then clamped. For
        // example, 1.23 m becomes round(24.6) × 0.05 = 1.25 m, and 47 mm becomes 50 mm.
        double fromX = SnappedX(Math.Min(fromX_m, toX_m), member.Length_m);
        double toX = SnappedX(Math.Max(fromX_m, toX_m), member.Length_m);
        double fromY = SnappedY(Math.Min(fromLeftEdge_mm, toLeftEdge_mm), width);
        double toY = SnappedY(Math.Max(fromLeftEdge_mm, toLeftEdge_mm), width);

        // A left edge release inside the touch zone belongs on the slab's edge: the drag grabs the grid but the block reads as on the edge.
        if (fromY < EdgeSnap_mm)
        {
            fromY = 0;
        }

        if (toY > width - EdgeSnap_mm)
        {
            toY = width;
        }

        // A block under any limit composes nothing: the named picks stay.
        if (toX - fromX < ShortestBlock_m - 1e-9 || toY - fromY < NarrowestBlock_mm - 1e-9)
        {
            return;
        }

        PrecastCutBlock block = new(fromX, toX, fromY, toY);
        // The tool stops whether the drag picks an existing block or cuts a new one. It stays on
        // only when the drag is too small and composes nothing.
        IsCutting = false;

        // Drawing a block the member already holds never stages: the existing block is picked instead.
        int existing = member.CutBlocks.IndexOf(block);
        if (existing >= 0)
        {
            SelectedBlock = existing;
            return;
        }

        // Held before the edit is staged, so a Show that brings the new member can find the block
        // and pick it.
        _justCut = block;
        _edit(EditDescriptors.AddPrecastMemberCutBlock(member.Name), current => current.AddingCutBlock(block));
    }

    /// <summary>
    /// Escape: the cut tool's walk first, whether drawing or only
    /// armed; then the picked block. False with neither set, so the
    /// shell's clear-the-view behaviour reads through.
    /// </summary>
    public bool Escape()
    {
        if (IsCutting)
        {
            IsCutting = false;
            return true;
        }

        if (SelectedBlock is null)
        {
            return false;
        }

        SelectedBlock = null;
        return true;
    }

    /// <summary>The cut schedule's refusals, painted on the elevation and the plan.</summary>
    internal void ShowCutRefusals(ImmutableArray<CutRefusal> refusals)
    {
        _cutRefusals = refusals;
        Render();
        RenderPlan();
    }

    internal void ShowProfileRefusal(string refusal)
    {
        _profileRefusal = refusal;
        Render();
    }

    private void EditBlock(int index, PrecastCutBlock block)
    {
        if (_member is not { } member || index >= member.CutBlocks.Count)
        {
            return;
        }

        // A block moved onto another's rectangle stages nothing: the plan redraws as it was.
        int coincident = member.CutBlocks.IndexOf(block);
        // Matching its own index is allowed, so re-applying an unchanged block still stages.
        if (coincident >= 0 && coincident != index)
        {
            RenderPlan();
            return;
        }

        _edit(EditDescriptors.EditPrecastMemberCutBlock(member.Name, PlanCopy.Name(index)), current => current.WithCutBlock(index, block));
    }

    private void RemoveBlock(int index)
    {
        if (_member is not { } member || index >= member.CutBlocks.Count)
        {
            return;
        }

        // Removing a block shifts the indices of the blocks after it, so the pick is cleared
        // before the edit rather than left naming a different block.
        SelectedBlock = null;
        _edit(EditDescriptors.RemovePrecastMemberCutBlock(member.Name, PlanCopy.Name(index)), current => current.WithoutCutBlock(index));
    }

    /// <summary>Snaps to the five-centimetre block grid, clamped to the member.</summary>
    private static double SnappedX(double x_m, double length_m) =>
        Math.Clamp(Math.Round(x_m / BlockStep_m) * BlockStep_m, 0, length_m);

    /// <summary>Snaps to the ten-millimetre block grid, clamped across the slab.</summary>
    private static double SnappedY(double y_mm, double width_mm) =>
        Math.Clamp(Math.Round(y_mm / BlockStep_mm) * BlockStep_mm, 0, width_mm);

    private void RenderPlan()
    {
        if (_member is not { } member)
        {
            Inspector.Hide();
            return;
        }

        // A pick beyond the member's blocks collapses rather than naming one the plan does not draw.
        if (SelectedBlock is { } selected && selected >= member.CutBlocks.Count)
        {
            SelectedBlock = null;
            return;
        }

        Plan = MemberPlan.Of(member, SelectedBlock, _cutRefusals, _drawn, _freeEdges ?? PrecastFreeEdges.NotStated);
        PlanCaption = IsCutting ? "Drag a rectangle over the slab to cut a block; Esc stops" : PlanCopy.Caption(member.CutBlocks.Count);

        // The inspected block's refusals show in the inspector; the plan shows the rest.
        int inspected = IsPlan && SelectedBlock is { } named ? named + 1 : 0;
        var refusals = _cutRefusals.Where(refusal => !refusal.Blocks.Contains(inspected)).Select(refusal => refusal.Reason).ToImmutableArray();
        PlanRefusal = refusals.IsEmpty ? null : string.Join(Environment.NewLine, refusals);
        if (IsPlan && SelectedBlock is { } picked)
        {
            Inspector.Show(
                picked,
                member.CutBlocks[picked],
                SlabAcross.Of(member.Section),
                member.Length_m,
                [.. _cutRefusals.Where(refusal => refusal.Blocks.Contains(picked + 1)).Select(refusal => refusal.Reason)]);
        }
        else
        {
            Inspector.Hide();
        }
    }

    public MemberReading? Reading => _reading;

    /// <summary>The loads toggle's list: what acts at the drawn stage, kind by kind, each load ticked while the loads show.</summary>
    public IReadOnlyList<LoadCategoryEntry> Loads
    {
        get => _loadKinds;
        private set => this.RaiseAndSetIfChanged(ref _loadKinds, value);
    }
    private IReadOnlyList<LoadCategoryEntry> _loadKinds = new List<LoadCategoryEntry>();

    /// <summary>
    /// False freezes the diagrams: a hidden document's
    /// view models must not follow the member they no
    /// longer show.
    /// </summary>
    public bool IsShown
    {
        get => _shown;
        set
        {
            _shown = value;
            // Only a render owed while hidden is replayed on showing. A visible view has none
            // pending.
            if (value && _owesRender)
            {
                Render();
            }
        }
    }
    private bool _shown = true;
    private bool _owesRender;

    /// <summary>The stage the member is drawn at.</summary>
    public Stage Drawn => _drawn;

    /// <summary>True once a combination was picked at the drawn stage.</summary>
    public bool ChoseCombination => _chosenCombination is not null;

    /// <summary>
    /// Shows the member's last reading. A changed reading picks the
    /// section nearest the previous pick, so the pick survives a
    /// recomputation; the same reading keeps the pick.
    /// </summary>
    public void Show(PrecastMember member, MemberReading? reading, Stage drawn, PrecastFreeEdges freeEdges)
    {
        ArgumentNullException.ThrowIfNull(member);
        var picked = PickedSection;
        _member = member;
        _freeEdges = freeEdges;
        LinkZones.Show(member);

        // An elevation choice made at another stage cannot hold at this one.
        if (drawn != _drawn)
        {
            // The chosen combination is dropped on a stage change, so ShownOf falls back to the
            // governing equation at the new stage.
            _chosenCombination = null;
        }

        _drawn = drawn;
        // Readings are compared by reference. A new reading object counts as changed even if its
        // content is equal, and the pick moves to its nearest section.
        if (!ReferenceEquals(reading, _reading))
        {
            _reading = reading;
            PickedIndex = picked is not null && reading is { Sections.IsEmpty: false } ? Nearest(reading, picked.X_m) : null;
        }

        Render();
        if (_justCut is { } just)
        {
            int index = member.CutBlocks.IndexOf(just);
            if (index >= 0)
            {
                _justCut = null;
                // Setting SelectedBlock fires the subscription that runs RenderPlan, so returning
                // skips the explicit call below. When the block is already picked, nothing fires
                // and the call below draws the plan.
                if (SelectedBlock != index)
                {
                    SelectedBlock = index;
                    return;
                }
            }
        }

        RenderPlan();
    }

    /// <summary>Switches to the elevation pane; the deflection block's headline uses it.</summary>
    public void RevealDeflection()
    {
        ShowElevation();

        // The deflection shows for the whole-load envelope only: a standing one-load pick is dropped.
        bool wasPicked = _pickedLoad is not null;
        _pickedLoad = null;
        if (wasPicked)
        {
            Render();
        }
    }

    public IObservable<GoverningDemand> Reveals => _reveals;

    /// <summary>Asks the view to reveal a governing demand.</summary>
    public void Reveal(GoverningDemand demand) => _reveals.OnNext(demand);

    /// <summary>
    /// An elevation click picks the nearest section; with no
    /// drawable reading, or on the picked section, nothing moves.
    /// </summary>
    public void PickSectionAt(double x_m)
    {
        var reading = Drawable();
        if (reading is null)
        {
            return;
        }

        int index = Nearest(reading, x_m);
        // Clicking the picked section again does not render.
        if (index == PickedIndex)
        {
            return;
        }

        PickedIndex = index;
        RenderPick(reading);
    }

    /// <summary>A second click on the picked section clears it; any other site picks the nearest, as <see cref="PickSectionAt"/>.</summary>
    public void PickOrClearAt(double x_m)
    {
        var reading = Drawable();
        // The nearest section is compared, not the exact x, so any click that lands on the picked
        // section clears it.
        if (reading is not null && Nearest(reading, x_m) == PickedIndex)
        {
            ClearPick();
            return;
        }

        PickSectionAt(x_m);
    }

    /// <summary>Clears the pick, back to the governing envelope.</summary>
    public void ClearPick()
    {
        if (PickedIndex is null)
        {
            return;
        }

        PickedIndex = null;
        RenderPick(Drawable());
    }

    /// <summary>Left and Right: the neighbouring section; from no pick Right takes the first and Left the last.</summary>
    public void StepSection(int step)
    {
        var reading = Drawable();
        if (reading is null)
        {
            return;
        }

        int last = reading.Sections.Length - 1;
        // For example, with ten sections (last = 9), Right from 9 stays at 9, and Left from no
        // pick takes 9.
        PickedIndex = PickedIndex is { } picked ? Math.Clamp(picked + step, 0, last) : step > 0 ? 0 : last;
        RenderPick(reading);
    }
    private void RenderPick(MemberReading? reading)
    {
        // Where the charts were drawn from this reading only the pick's marks and readings move; otherwise everything renders.
        if (Elevation is not { } elevation || _chartsDrawn is not { } drawn
            || !ReferenceEquals(drawn.Reading, reading))
        {
            Render();
            return;
        }

        // The charts were built from this reading, so PickedIndex lies within its sections.
        PickedSection = reading is not null && PickedIndex is { } index ? reading.Sections[index] : null;
        Elevation = elevation.WithPick(PickedSection, _drawn, reading);
        ShowReadings(_charts, drawn.Shown);
    }

    /// <summary>The reading where it has sections and matches the member's length; null otherwise.</summary>
    private MemberReading? Drawable()
    {
        // A reading whose length differs from the member's by more than a micrometre belongs to
        // another geometry and is not drawn. An empty reading is not drawn either.
        return _reading is { Sections.IsEmpty: false } reading
            && _member is { } member
            && Math.Abs(reading.Length_m - member.Length_m) <= 1e-6
                ? reading
                : null;
    }

    /// <summary>
    /// On a tie, MinBy keeps the first section. For example, with sections at 0.00 and 0.10 m, a
    /// click at 0.05 m picks index 0.
    /// </summary>
    private static int Nearest(MemberReading reading, double x_m) =>
        reading.Sections
            .Select((section, i) => (gap: Math.Abs(section.X_m - x_m), i))
            .MinBy(pair => pair.gap).i;

    private void Render()
    {
        if (_member is not { } member)
        {
            return;
        }

        var reading = Drawable();
        HasReading = reading is not null;

        // With nothing drawable, no section is picked.
        if (reading is null)
        {
            // Without a drawable reading, a stale index could overrun the next reading's sections.
            PickedIndex = null;
        }

        PickedSection = reading is not null && PickedIndex is { } index ? reading.Sections[index] : null;
        var stage = reading?.Diagrams[_drawn];
        var combinations = stage is null ? ImmutableArray<ChartCombination>.Empty : MemberDiagrams.ChoicesIn(stage);
        var governed = reading is null ? null : SectionCells.Governing(reading, _drawn);
        CombinationEquationKey? governingEquation = governed is { } found ? MemberCombinationNames.EquationOf(found.Check.GoverningLoadCaseName) : null;
        var shown = ShownOf(combinations, governingEquation);
        ShowCombinations(combinations, shown);

        var loads = reading is null ? ImmutableArray<DiagramLoad>.Empty : MemberDiagrams.LoadsIn(reading, member.Loads.Select(load => new DiagramLoad(load.Id, load.Name)));

        // The held pick follows the same id into each rebuild; a load the member no longer carries, or none, draws the envelope.
        _pickedLoad = _pickedLoad is { } held ? loads.FirstOrDefault(load => load.Id == held.Id) : null;
        ShowLoads(loads, _pickedLoad);

        var oneLoad = reading is null ? null : _pickedLoad;
        DrawsOneLoad = oneLoad is not null;
        ShowsCombinationSwitch = ChoosesCombination && oneLoad is null;

        // A single combination drawn without a switch names itself.
        NamesTheOnlyCombination = !ChoosesCombination && oneLoad is null;

        // A hidden document owes the render until it shows again.
        _owesRender = !_shown;
        // While hidden, the pickers and flags above still follow the member. The elevation, charts
        // and keys wait until IsShown turns true again.
        if (_owesRender)
        {
            return;
        }

        Elevation = MemberElevation.Of(member, _drawn, reading, new ElevationShown(ShowsUtilisation), PickedIndex, _cutRefusals, _profileRefusal) with
        {
            PickedLinkZone = LinkZones.Selected,
        };
        OneLoadKey = reading is null || oneLoad is null
            ? ""
            : MemberDiagrams.NotActing(reading, _drawn, oneLoad) ?? MemberDrawingCopy.OneLoadKey(oneLoad.Name);
        // A governing demand is marked only on the envelope. A single load's response has none.
        var demand = oneLoad is null && reading is not null && SectionCells.Governing(reading, _drawn) is { } governing
            ? GoverningDemand.Of(governing.Check, governing.X)
            : null;

        // The charts and both panes' governing marks read the same demand.
        var charts = ChartsOf(reading, shown, oneLoad, demand as GoverningDemand.Shear);
        MomentGoverning = demand as GoverningDemand.Moment;
        ShearGoverning = demand as GoverningDemand.Shear;
        ShearGoverningOnPeak = charts.ShearPeakGoverns;
        ShowsMomentGoverning = MomentGoverning is not null;
        // Where the shear peak governs, the shear chart carries the mark, so the separate shear
        // mark is hidden.
        ShowsShearGoverning = ShearGoverning is not null && !charts.ShearPeakGoverns;
        MomentChart = charts.Moment;
        ShearChart = charts.Shear;
        AxialChart = charts.Axial;
        DeflectionChart = charts.Deflection ?? ChartSpec.Empty;
        ResultsTable = reading is null ? MemberResultsTable.None : MemberResultsTable.Of(reading, _drawn, charts);
        ShowReadings(charts, shown);
        CombinationNote = MemberDrawingCopy.Enveloped(shown, stage is null ? 1 : MemberDiagrams.CountOf(stage, shown), MemberDiagrams.DeflectionFollows(shown));
        ChartsHead = MemberDrawingCopy.ChartsIn(_drawn);
        var memberUnits = reading?.Units ?? PerMetreUnits.Total;
        MomentTitle = MemberDrawingCopy.MomentTitle(memberUnits);
        ShearTitle = MemberDrawingCopy.ShearTitle(memberUnits);
        AxialTitle = MemberDrawingCopy.AxialTitle(memberUnits);
        AxialKey = MemberDrawingCopy.AxialIn(_drawn);
        SupportsAndLoadsHead = PrecastElementCopy.SupportsAndLoadsIn(_drawn);
        DeflectionKey = charts.DeflectionIsBeyondReach
            ? "beyond L/50"
            : stage?.Deflection is Computed computed
                ? MemberDrawingCopy.DeflectionKey(computed.Age, MemberDiagrams.DeflectionFollows(shown))
                : "";
        Hover = charts.Hover with { Events = MemberDiagramHover.EventsOf(Elevation) };
        MomentStanding = charts.MomentStanding;
        ShearStanding = charts.ShearStanding;
        DrawsMoment = reading is not null && !charts.Moment.Series.IsEmpty;
        DrawsShear = reading is not null && !charts.Shear.Series.IsEmpty;
        DrawsAxial = reading is not null && !charts.Axial.Series.IsEmpty;
        DrawsDeflection = reading is not null && charts.Deflection is not null;

        // Hidden loads take their labels with them.
        if (!ShowsLoads)
        {
            // Turning loads off also turns off the all-loads labels. Turning loads back on leaves
            // them off.
            ShowsAllLoads = false;
        }

        HasDeflection = reading is not null && oneLoad is null && (charts.Deflection is not null || charts.DeflectionIsBeyondReach);
        // The utilisation key and η scope always name the last stage in Stages.InOrder, whatever
        // stage is drawn.
        UtilisationKey = MemberDrawingCopy.UtilisationKey(Stages.InOrder[^1]);
        EtaScope = MemberDrawingCopy.EtaScope(Stages.InOrder[^1]);
        ShowsUtilisationKey = reading is not null && ShowsUtilisation;
        AnyLoadActs = Elevation.Loads.AnyActs;
        LoadsHead = Elevation.Loads.Head;
        // A list the view counts, so a List: its Count is public.
        Loads = Elevation.Loads.Acting.GroupBy(load => MemberDrawingCopy.LoadLegend(load.Category))
            .Select(kind => new LoadCategoryEntry(kind.Key, [.. kind.Select(load => new LoadRow(load.Label) { IsChecked = ShowsLoads })])).ToList();
        Legend = [.. Elevation.Loads.Kinds.Select(kind => new ChartLegendEntry { Label = kind.Name })];
        ShowsCrackKey = Elevation.Cells.Any(cell => cell.Crack is not null);
        ShowsCutBlockKey = !Elevation.Blocks.IsEmpty;
        ShowsNotSolvedKey = Elevation.Cells.Any(cell => cell.NotSolved);
    }

    private void ShowReadings(MemberDiagramCharts charts, ChartCombination shown)
    {
        var readings = charts.ReadingsAt(PickedSection?.X_m);

        // Where the governing mark repeats a reading, the reading drops its label.
        MomentReading = MomentGoverning is { } momentGoverning && momentGoverning.RepeatedBy(readings.Moment, shown) ? readings.Moment with { Label = string.Empty } : readings.Moment;
        // The shear reading drops its label only while the shear mark shows. When the peak governs
        // instead, the label stays.
        ShearReading = ShowsShearGoverning is true && ShearGoverning is { } shearGoverning && shearGoverning.RepeatedBy(readings.Shear, shown) ? readings.Shear with { Label = string.Empty } : readings.Shear;
        AxialReading = readings.Axial;
        DeflectionReading = readings.Deflection;
        MomentAt = readings.MomentAt;
        ShearAt = readings.ShearAt;
        AxialAt = readings.AxialAt;
        DeflectionAt = readings.DeflectionAt;
    }

    private MemberDiagramCharts ChartsOf(MemberReading? reading, ChartCombination shown, DiagramLoad? oneLoad, GoverningDemand.Shear? shearGoverning)
    {
        if (reading is null)
        {
            _chartsDrawn = null;
            return _charts = MemberDiagramCharts.None;
        }

        // The cache key is reading by reference, drawn stage, shown combination and the one load.
        // Any change among them rebuilds the charts.
        if (_chartsDrawn is { } drawn
            && ReferenceEquals(drawn.Reading, reading)
            && drawn.Drawn == _drawn
            && drawn.Shown == shown
            && drawn.OneLoad == oneLoad)
        {
            return _charts;
        }

        // The key is stored before the build. A single load returns early with its own charts.
        _chartsDrawn = (reading, _drawn, shown, oneLoad);
        if (oneLoad is not null)
        {
            return _charts = MemberDiagrams.OneLoadOf(reading, _drawn, oneLoad);
        }

        // One name per load id: two loads may share one.
        var loadNames = (_member?.Loads ?? ImmutableList<PrecastLoad>.Empty).GroupBy(load => load.Id).ToDictionary(group => group.Key, group => group.First().Name);
        return _charts = MemberDiagrams.Of(
            reading,
            _drawn,
            shown,
            shearGoverning,
            SectionCells.Governing(reading, _drawn)?.X,
            loadNames);
    }

    /// <summary>The combination the diagrams show: the user's own pick while still offered, else the governing section's equation where offered, else a fixed default equation.</summary>
    private ChartCombination ShownOf(ImmutableArray<ChartCombination> combinations, CombinationEquationKey? governing)
    {
        if (_chosenCombination is { } picked && combinations.Contains(picked))
        {
            return picked;
        }

        // The fixed default is returned even where combinations does not offer it, for example
        // when the stage has none.
        return governing is { } equation && combinations.Contains(new ChartCombination.Equation(equation))
            ? new ChartCombination.Equation(equation)
            : new ChartCombination.Equation(CombinationEquationKey.Sls616);
    }

    private void ShowCombinations(ImmutableArray<ChartCombination> combinations, ChartCombination shown)
    {
        // Setting ShownCombination fires ChooseCombination through its subscription. The flag
        // makes that call return, so a value written during a render is not taken for the user's
        // pick and does not start a nested Render.
        _rendering = true;
        try
        {
            // The choices are replaced only when the combinations differ, so the picker keeps its
            // rows across renders that change nothing.
            if (!combinations.SequenceEqual(_combinations))
            {
                _combinations = combinations;
                CombinationChoices = [.. combinations.Select(combination => new CombinationChoice(MemberDiagrams.NameOf(combination)))];
            }

            ShownCombination = MemberDiagrams.NameOf(shown);
            ChoosesCombination = combinations.Length > 1;
        }
        finally
        {
            _rendering = false;
        }
    }

    private void ShowLoads(ImmutableArray<DiagramLoad> loads, DiagramLoad? picked)
    {
        // PickedLoadIndex likewise fires ChooseLoad. The flag keeps a render-time write from
        // reading as a pick.
        _rendering = true;
        try
        {
            // The choices rebuild only when the loads change or none exist yet.
            if (!loads.SequenceEqual(_loads) || LoadChoices.IsEmpty)
            {
                _loads = loads;
                var choices = new List<LoadChoice> { new("All loads", true) };
                choices.AddRange(loads.Select(load => new LoadChoice(load.Name, false)));
                LoadChoices = [.. choices];
            }

            // Row 0 is "All loads", so a load sits one row below its place in _loads. For example,
            // the second load, at index 1, is row 2. picked comes from the current loads, so it is
            // found here.
            PickedLoadIndex = picked is null ? 0 : _loads.IndexOf(picked) + 1;
        }
        finally
        {
            _rendering = false;
        }
    }

    /// <summary>
    /// A picker pick renders: 0 is the first choice's "All loads" row, every later one the load itself.
    /// </summary>
    private void ChooseLoad(int index)
    {
        // Rows run from 0 to _loads.Length inclusive, because of the "All loads" row. Anything
        // outside that range is ignored.
        if (_rendering || index < 0 || index > _loads.Length)
        {
            return;
        }

        var load = index == 0 ? null : _loads[index - 1];
        // Picking the row already drawn does not render again.
        if (Equals(load, _pickedLoad))
        {
            return;
        }

        _pickedLoad = load;
        Render();
    }

    private void ChooseCombination(string name)
    {
        if (_rendering)
        {
            return;
        }

        // A name not offered changes nothing.
        int index = CombinationChoices.IndexOf(new CombinationChoice(name));
        // CombinationChoices is built from _combinations in the same order and in the same step,
        // so an index into one names the same combination in the other.
        if (index < 0 || Equals(_combinations[index], _chosenCombination))
        {
            return;
        }

        _chosenCombination = _combinations[index];
        Render();
    }
}
