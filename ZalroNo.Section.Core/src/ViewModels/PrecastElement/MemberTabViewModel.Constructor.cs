/*
 * Runs one precast member's tab: the constructor builds the child view models (strand pattern
 * library, stage grid, drawing, topping editor, grade picker, governing table, section panel) and
 * wires reactive pipelines between them. The table's lead result, the section picked on the
 * drawing and the stage drawn on the grid are combined to decide what the panel and drawing mark
 * as governing. Changes to the member, reading, stage or basis redraw the drawing, and picks or
 * headline text changes refresh the panel. The remaining members switch the canvas view, reveal
 * stage inputs, clear member humidity, and set list placement and selection flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Member;
using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One prestressed member in a project of many.</summary>
public sealed partial class MemberTabViewModel : PrecastTabViewModel, IDisposable, IStrandRowEdits, IStrandPatternHost, IBuildsAhead
{
    private string _lastPageEdit = "";
    [Reactive]
    private string _barsChip = "none";
    [Reactive]
    private string _leftEndBarsChip = "none";
    [Reactive]
    private string _rightEndBarsChip = "none";
    [Reactive]
    private string _linksChip = "none";
    [Reactive]
    private bool _hasNoBars = true;
    [Reactive]
    private bool _hasNoLeftEndBars = true;
    [Reactive]
    private bool _hasNoRightEndBars = true;
    [Reactive]
    private bool _hasNoEndBars = true;
    [Reactive]
    private bool _hasNoLinks = true;
    [Reactive]
    private PrecastKind _kind = new PrecastKind.HollowCore();
    [Reactive]
    private string _fireMenuClause = PrecastElementCopy.FireClause;
    [Reactive]
    private string _fireMenuExplained = PrecastElementCopy.FireExplained;
    [Reactive]
    private string _topping = "none";
    [Reactive]
    private IReadOnlyList<BarDisplayData> _toppedSectionBars = Array.Empty<BarDisplayData>();
    [Reactive]
    private bool _hasNoTopping = true;

    public ObservableCollection<StrandRowViewModel> OwnStrandRows { get; } = new ObservableCollection<StrandRowViewModel>();

    private string _nameValue = "";
    private string _producerName = "";
    private double _statedStrengthShadow_MPa = StatedStrengthBeforeAnyIsTyped_MPa;
    [Reactive]
    private ImmutableArray<HumiditySourceOption> _humiditySources = ImmutableArray<HumiditySourceOption>.Empty;

    /// <summary>
    /// These strings must match those compared in CanvasView exactly; the setter ignores any other
    /// value.
    /// </summary>
    public IReadOnlyList<string> CanvasViews { get; } = ["Diagrams", "Plan", "Table"];

    [Reactive]
    private string _moveUpLabel = "";
    [Reactive]
    private string _moveDownLabel = "";
    [Reactive]
    private string _removeLabel = "";
    [Reactive]
    private string _length = "";
    [Reactive]
    private string _profile = "";
    [Reactive]
    private string _producerAfterProfile = "";
    [Reactive]
    private string _strands = "";
    [Reactive]
    private ImmutableArray<TextPart> _strandsParts = ImmutableArray<TextPart>.Empty;
    [Reactive]
    private ImmutableArray<TextPart> _strandsChipParts = ImmutableArray<TextPart>.Empty;
    [Reactive]
    private string _initialStressSource = "";
    [Reactive]
    private string _cement = "";
    [Reactive]
    private string _concrete = "";
    [Reactive]
    private string _cardTitle = "";
    [Reactive]
    private ImmutableArray<string> _cardLines = ImmutableArray<string>.Empty;
    [Reactive]
    private string _cementClassNote = "";
    [Reactive]
    private ImmutableArray<TextPart> _releaseChipParts = ImmutableArray<TextPart>.Empty;
    [Reactive]
    private string _transferNote = "";
    [Reactive]
    private string _freeEdges = "";
    [Reactive]
    private ImmutableArray<FreeEdgesOption> _freeEdgesOptions = ImmutableArray<FreeEdgesOption>.Empty;
    [Reactive]
    private string _fire = "";
    [Reactive]
    private ImmutableArray<FireOption> _fireClassOptions = ImmutableArray<FireOption>.Empty;
    [Reactive]
    private string _exposure = "";
    [Reactive]
    private ImmutableArray<ExposureClassOption> _exposureClassOptions = ImmutableArray<ExposureClassOption>.Empty;
    [Reactive]
    private ImmutableArray<CementClassOption> _cementClasses = ImmutableArray<CementClassOption>.Empty;
    [Reactive]
    private ImmutableArray<StrandReleaseOption> _releases = ImmutableArray<StrandReleaseOption>.Empty;
    [Reactive]
    private ImmutableArray<CreepCountedFromOption> _creepCountedFromOptions = ImmutableArray<CreepCountedFromOption>.Empty;
    [Reactive]
    private string _creepCountedFromNote = "Matured age is when the concrete reaches the stated strength at transfer.";
    [Reactive]
    private ImmutableArray<TransferBasisOption> _transferBases = ImmutableArray<TransferBasisOption>.Empty;
    [Reactive]
    private string _transferStrengthReading = "";
    [Reactive]
    private ChartSpec _transferStrengthGrowth = ChartSpec.Empty;
    [Reactive]
    private ImmutableArray<MemberProfileRefusal> _refusals = ImmutableArray<MemberProfileRefusal>.Empty;
    [Reactive]
    private ImmutableArray<string> _refusalReasons = ImmutableArray<string>.Empty;
    private bool _checksSpallingAtRelease = true;

    /// <summary>
    /// The store is required and a null store throws. The section pages factory may be null. Every
    /// child view model is built before any subscription, since the pipelines below read Drawing,
    /// Table, Grid and Panel.
    /// </summary>
    public MemberTabViewModel(Guid memberId, PrecastProjectStore store, StrandPatternServices strandPatterns, ConcreteGradeCatalog grades, Func<MemberSectionPages>? sectionPages = null)
    {
        MemberId = memberId;
        _sectionPagesFor = sectionPages;
        _store = store ?? throw new ArgumentNullException(nameof(store));
        // The library gets this tab as its host and runs its work on the main-thread scheduler.
        OwnStrandPatterns = new StrandPatternLibraryViewModel(this, strandPatterns, RxSchedulers.MainThreadScheduler);
        Grid = new StageGridViewModel(memberId, store);
        // The drawing stays hidden until the member is selected or built ahead.
        Drawing = new MemberDrawingViewModel(EditMember) { IsShown = false };
        ToppingEditor = new MemberToppingEditor(grades, () => Member, EditMember);
        _grades = grades;
        ConcreteGradePicker = new GradePickerViewModel(grades) { OffersLibraryActions = false };
        // A grade picked in the picker is routed to PickConcreteGrade, which edits this member.
        ConcreteGradePicker.GradeSelected += PickConcreteGrade;
        Table = new GoverningTableViewModel(PickRow);
        Panel = new SectionPanelViewModel(stage => Grid.Draw(stage), Drawing.ClearPick);
        // Only a lead placed at a section yields a marker; otherwise link, X and label are all
        // empty. The link appears only when a section is picked and it lies more than 1e-9 m from
        // the lead or the drawn stage differs: with the lead at 3.2 m on stage S, a pick at 3.2 m
        // on S gives no link, while a pick at 4.0 m links to the lead's failures.
        var picking = this.WhenAnyValue(x => x.Drawing.PickedSection, x => x.Table.Lead, x => x.Grid.DrawnStage,
            (picked, lead, drawn) => lead?.Place is GoverningPlace.AtSection at
                ? (Link: picked is not null && (Math.Abs(picked.X_m - at.X_m) > 1e-9 || drawn != at.Stage)
                          ? new GoverningLink(lead.Fails) : null,
                   X: (double?)at.X_m,
                   Label: MemberDrawingCopy.GoverningAt(lead.Name, lead.Percent, at.X_m))
                : (Link: null, X: null, Label: ImmutableArray<TextPart>.Empty));
        // Pushes one combined result so the panel's link and the drawing's marker never disagree.
        picking.Subscribe(governing =>
        {
            Panel.GoverningElsewhere = governing.Link;
            Drawing.GoverningX_m = governing.X;
            Drawing.GoverningLabel = governing.Label;
        });
        // The panel governs by the lead's check and place, or by nothing when the table has no
        // lead.
        this.WhenAnyValue(x => x.Table.Lead).Subscribe(lead => Panel.Govern(lead is null ? null : new GoverningRow(lead.Check, lead.Place)));
        // Redraws whenever member, reading, drawn stage or basis changes, and draws nothing while
        // the member is null. Free edges come from the basis when one is set, else from the member
        // itself. In the tuple, drawn.drawn is the stage.
        this.WhenAnyValue(x => x.Member, x => x.Reading, x => x.Grid.DrawnStage, x => x.Basis)
            .Subscribe(((PrecastMember? m, MemberReading? reading, Stage drawn, PrecastBasis? basis) drawn) =>
            {
                if (drawn.m is { } member)
                    Drawing.Show(member, drawn.reading, drawn.drawn, drawn.basis is { } b ? member.FreeEdgesOver(b) : member.FreeEdges);
            });
        // A table pick at a section is dropped once the drawing's pick is cleared or moves more
        // than 1e-9 m away; table picks of other kinds stay.
        this.WhenAnyValue(x => x.Drawing.PickedSection).Subscribe(picked =>
        {
            if (Table.Picked is { Place: GoverningPlace.AtSection at } && (picked is null || Math.Abs(picked.X_m - at.X_m) > 1e-9))
                Table.ClearPick();
        });
        Grid.StagePicked.Subscribe(PickStage);
        // Skip(1) drops the value WhenAnyValue sends on subscribing. The flag is or-assigned, so
        // once a stage change happens while not following the governing stage, it stays set.
        Grid.WhenAnyValue(x => x.DrawnStage).Skip(1).Subscribe(_ => _choseStage |= !_followingTheGoverning);

        // Three sources are mapped to one value and merged so that any of them refreshes the
        // panel. Each emits on subscribing, so ShowPanel runs during construction.
        Drawing.WhenAnyValue(x => x.PickedSection).Select(_ => 0)
            .Merge(Grid.WhenAnyValue(x => x.DrawnStage).Select(_ => 0))
            .Merge(this.WhenAnyValue(x => x.Profile, x => x.Strands, x => x.Concrete).Select(_ => 0))
            .Subscribe(_ => ShowPanel());
        // The card covers the drawing only when it is shown, the drawing is not in plan, and the
        // member is not refused.
        this.WhenAnyValue(x => x.ShowsCard, x => x.Drawing.IsPlan, x => x.IsRefused, (card, plan, refused) => card && !plan && !refused)
            .Subscribe(covers => CardCoversTheDrawing = covers);
        // HasResults and Envelope are read from Reading and raise no change themselves, so they
        // are raised here.
        this.WhenAnyValue(x => x.Reading).Subscribe(_ => { this.RaisePropertyChanged(nameof(HasResults)); this.RaisePropertyChanged(nameof(Envelope)); });
        // A new stage re-follows the governing result unless a placement is running, the engineer
        // placed it, or the reading has no sections.
        Grid.WhenAnyValue(x => x.DrawnStage).Skip(1).Subscribe(stage =>
        {
            if (!_placing && !PlacedByTheEngineer && Reading is { Sections: { IsEmpty: false } })
                FollowTheGoverning(Reading, stage);
        });
        Grid.ZonesPicked.Subscribe(PickOnStrip);
        // ShowsInspector is derived from ShowsCard, so it is raised whenever ShowsCard changes.
        this.WhenAnyValue(x => x.ShowsCard).Subscribe(_ => this.RaisePropertyChanged(nameof(ShowsInspector)));
        this.WhenAnyValue(x => x.Drawing.IsPlan, x => x.Drawing.ShowsTable)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CanvasView)));
        // These two chain: opening the length selects it, and selecting it shows the stage inputs.
        this.WhenAnyValue(x => x.SelectsLength).Where(selects => selects)
            .Subscribe(_ => ShowsStageInputs = true);
        this.WhenAnyValue(x => x.IsLengthOpen).Where(open => open)
            .Subscribe(_ => SelectsLength = true);
    }

    [ReactiveCommand]
    private void ShowInputs() => ShowsStageInputs = true;

    /// <summary>
    /// Brings the stage inputs into view when the named input is one they hold.
    /// </summary>
    public void ShowInput(AwaitedInput input)
    {
        // Only FinalBearings and SlabSpan reveal the inputs. The switch has no discard arm, so a
        // subtype not listed throws at runtime.
        ArgumentNullException.ThrowIfNull(input);
        var reveal = input switch
        {
            AwaitedInput.FinalBearings => true,
            AwaitedInput.SlabSpan => true,
            AwaitedInput.ReleaseTensileStrength => false,
            AwaitedInput.BeamEndBars => false,
            AwaitedInput.FireExposure => false,
            AwaitedInput.StrengthAtTransfer => false,
        };
        if (!reveal)
            return;
        ShowsStageInputs = true;
    }

    /// <summary>
    /// Turning editing off clears NeedsInputs unless _needsInputsNow holds; turning it on keeps
    /// NeedsInputs as it was. Then the card shows when the member cannot be drawn, or when editing
    /// and inputs are needed. With the member drawable, _needsInputsNow false and NeedsInputs true,
    /// setting true shows the card and setting false hides it.
    /// </summary>
    public bool EditsInputsCard
    {
        get => _editsInputsCard;
        set
        {
            // Setting the same value returns early, so neither flag is recomputed.
            if (_editsInputsCard == value)
                return;
            _editsInputsCard = value;
            NeedsInputs = _needsInputsNow || value && NeedsInputs;
            ShowsCard = !_drawable || value && NeedsInputs;
        }
    }

    /// <summary>What the floor is not — the two flip together.</summary>
    public bool ShowsInspector => !ShowsCard;

    /// <summary>
    /// The engineer chose where this member's humidity stands.
    /// Taking the project's humidity clears the member's own at every stage
    /// on the chain together.
    /// </summary>
    [ReactiveCommand]
    private void ChooseHumiditySource(HumiditySourceOption option)
    {
        // Choosing the member's own humidity only reveals the inputs. Choosing the project's
        // humidity edits the member only when it holds a humidity of its own.
        if (Member is not { } member)
            return;
        if (option.IsOwn)
        {
            ShowsStageInputs = true;
            return;
        }
        if (!HasOwnHumidity(member))
            return;
        // Folds over the chain's stages starting from the current member, setting each stage's
        // humidity to null.
        EditMember(EditDescriptors.TakePrecastProjectHumidity(member.Name), current =>
            Stages.OnTheChain.Aggregate(current, (taking, stage) =>
                taking.WithHumidity(stage, null)));
    }

    private static bool HasOwnHumidity(PrecastMember member) =>
        Stages.InOrder.Any(stage => member.CreepShrinkage.RelativeHumidity.At(stage) is not null);

    /// <summary>Whether the member has a reading.</summary>
    public bool HasResults => Reading is not null;

    /// <summary>The floor's view: the diagrams, the design on the member, or the plan.</summary>
    public string CanvasView
    {
        // Plan takes priority over Table, and Table over Diagrams. The setter raises nothing
        // itself; CanvasView is raised by the constructor's subscription to IsPlan and ShowsTable.
        get => Drawing.IsPlan ? "Plan" : Drawing.ShowsTable ? "Table" : "Diagrams";
        set
        {
            // Execute returns a cold observable; subscribing runs the command.
            if (value == "Plan") Drawing.ShowPlanCommand.Execute().Subscribe();
            else if (value == "Diagrams") Drawing.ShowElevationCommand.Execute().Subscribe();
            else if (value == "Table") Drawing.ShowResultsTable();
        }
    }

    [ReactiveCommand]
    private void NextFailure() => Table.PickNextFailure();

    /// <summary>Draws the stage at the index; an index out of range is ignored.</summary>
    public void DrawStage(int index)
    {
        // Both ends are checked, so a negative index or one at or past the stage count draws
        // nothing.
        if (index < 0 || index >= Stages.InOrder.Length)
            return;
        Grid.Draw(Stages.InOrder[index]);
    }

    public Guid MemberId { get; }

    /// <summary>Where this member sits in the project's list: first, middle, or last.</summary>
    internal void Place(int index, int count)
    {
        // A single member (index 0, count 1) can move neither way. For the last of three (index
        // 2), CanMoveDown is false because 2 is not below 2.
        CanMoveUp = index > 0;
        CanMoveDown = index < count - 1;
        MoveUpLabel = PrecastElementCopy.MoveMemberUp(Header);
        MoveDownLabel = PrecastElementCopy.MoveMemberDown(Header);
        RemoveLabel = PrecastElementCopy.RemoveListedMember(Header);
    }

    public MemberDrawingViewModel Drawing { get; }
    public GoverningTableViewModel Table { get; }
    /// <summary>Selected: the floor shows this member.</summary>
    public bool IsSelected
    {
        // The getter reads only Table.Inspects, so the drawing's shown flag is not read back.
        get => Table.Inspects;
        set
        {
            Table.Inspects = value;
            Drawing.IsShown = value; // only the inspected member draws
        }
    }
    /// <summary>Builds the table and the drawing ahead of the member being opened.</summary>
    public void BuildAhead()
    {
        // Sets the same two flags as selecting the member does.
        Table.Inspects = true;
        Drawing.IsShown = true;
    }

    public SectionPanelViewModel Panel { get; }
    public MemberAssumptions? Assumptions { get; private set; }
}
