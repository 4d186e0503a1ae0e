using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// The stage grid of one precast member. One row per kind of
/// datum, one cell per member stage, every value marked with where its
/// answer comes from. Each cell decides *how* it is edited and what it
/// shows; what an edit changes, whether it stands, and what happens to
/// the run go back to the member's store, so the cells do not say "store".
public sealed partial class StageGridViewModel : ReactiveObject
{
    private readonly PrecastProjectStore _store;
    private PrecastBasis? _basis;
    private StageGridReading? _reading;
    private StageGridItemViewModel? _refused;
    private string? _editRefusal;
    private RefusedAgeing? _refusedAgeing;
    private LoadEditorViewModel? _draft;
    private ImmutableList<PrecastLoad>? _shownLoads;
    private PrecastTransport? _shownTransport;
    private double? _typedSelfWeight;

    [Reactive]
    private PrecastMember? _member;

    [Reactive]
    private string? _refusal;

    [Reactive]
    private bool _isStale;

    [Reactive]
    private bool _isTyped;

    [Reactive]
    private bool _showsHumidity;

    [Reactive]
    private bool _isTopped;

    [Reactive]
    private bool _placesSlabsOnBothLedges;

    [Reactive]
    private string? _notionalSize;

    [Reactive]
    private int _hiddenStageColumn = -1;

    [Reactive]
    private Stage _drawnStage = Stage.FinalLong;

    [Reactive]
    private string _sourceLabel = "From inputs";

    [Reactive]
    private string? _cementClassNote = "";

    [Reactive]
    private string _window = "";

    [Reactive]
    private ImmutableArray<AgeingSourceOption> _sources = ImmutableArray<AgeingSourceOption>.Empty;

    [Reactive]
    private ImmutableArray<CementClassOption> _cementClasses = ImmutableArray<CementClassOption>.Empty;

    [Reactive]
    private ImmutableArray<LoadRowViewModel> _loadRows = ImmutableArray<LoadRowViewModel>.Empty;

    [Reactive]
    private string _selfWeightFigure = "not run";

    [Reactive]
    private string _selfWeightUnit = "";

    [Reactive]
    private string? _selfWeightAbsence = "The self-weight comes from the run: it shows once the member runs.";

    [Reactive]
    private string _selfWeightSource = "";

    [Reactive]
    private ImmutableArray<TextPart> _selfWeightSourceParts = ImmutableArray<TextPart>.Empty;

    [Reactive]
    private string? _selfWeightNote;

    [Reactive]
    private string? _jointGroutFigure;

    [Reactive]
    private string _jointGroutUnit = "";

    [Reactive]
    private string? _jointGroutSource;

    [Reactive]
    private ImmutableArray<TextPart> _jointGroutSourceParts = ImmutableArray<TextPart>.Empty;

    [Reactive]
    private string? _toppingWeightFigure;

    [Reactive]
    private ImmutableArray<TextPart> _toppingWeightSourceParts = ImmutableArray<TextPart>.Empty;

    public StageGridViewModel(Guid memberId, PrecastProjectStore store)
    {
        MemberId = memberId;
        _store   = store ?? throw new ArgumentNullException(nameof(store));

        // The cell arrays are built in Stages.InOrder, but they are also reached by (int)stage
        // (StartIn, CreepIn, Cell, the header links below). Both ways agree only while
        // Stages.InOrder lists the stages in the order of their enum values.
        Headers = [.. Stages.InOrder
                            .Select(stage => new StageHeaderCellViewModel(stage, this))];
        Starts = [.. Stages.InOrder
                           .Select(stage => stage == Stage.Transport
                                               ? (StageGridCellViewModel)ReadingCellViewModel.NotApplicable(
                                                     stage, this, StageGridCopy.TransportStartsWithErection)
                                               : new StageStartCellViewModel(stage, this))];

        // The transport age is set by drawing the storage stage: the
        // storage column's end is draggable, and is where erection starts.
        // Every other stage's start is drawn by its own column.
        Headers[(int)Stage.Storage].EditableEnd = StartIn(Stage.Erection);

        // The check box is the column's own, above its name: Transport is the
        // one stage whose column is a check box, and that is the only place it
        // says so. Its parts stay in the column's own grid cells below, which
        // stept the column four cells wide.
        Headers[(int)Stage.Transport].TransportCheck = new TransportCheckCellViewModel(Stage.Transport, this);

        Supports = [.. Stages.InOrder
                             .Select(stage => new SupportPositionsCellViewModel(stage, this))];
        BearingLengths = [.. Stages.InOrder
                                   .Select(stage => new BearingLengthsCellViewModel(stage, this))];
        FinalBearings = new FinalBearingsCellViewModel(this);

        // Only the supports the member finishes on show them: the same pair
        // again at every later stage is a column too wide to read.
        BearingOn = [.. Stages.InOrder
                              .Select(stage => stage == Stage.FinalLong
                                                  ? (StageGridCellViewModel)FinalBearings
                                                  : ReadingCellViewModel.NotApplicable(stage, this))];

        // The supports stop the member rotating, so they count for nothing on
        // a stage with no load from above on it to fall off under.
        HeldAgainstRotation = [.. Stages.InOrder
                                        .Select(stage => stage switch
                                        {
                                            Stage.Transfer        => (StageGridCellViewModel)ReadingCellViewModel.NotApplicable(
                                                                         stage, this, StageGridCopy.HeldFromStorage),
                                            Stage.Transport       => ReadingCellViewModel.NotApplicable(
                                                                         stage, this, StageGridCopy.NoSlabsOnTheTruck),
                                            Stage.Storage or Stage.Erection or Stage.FinalShort or Stage.FinalLong
                                                                  => new HeldAgainstRotationCellViewModel(stage, this)
                                        })];

        Strength = [.. Stages.InOrder
                             .Select(stage => new ReadingCellViewModel(stage, this))];

        Humidity = [.. Stages.InOrder
                             .Select(stage => stage == Stage.Transport
                                                 ? (StageGridCellViewModel)ReadingCellViewModel.NotApplicable(
                                                       stage, this, StageGridCopy.TransportAgesAsStorage)
                                                 : new StageHumidityCellViewModel(stage, this))];

        Creep = [.. Stages.InOrder
                          .Select(stage => stage == Stage.Transport
                                              ? (StageGridCellViewModel)ReadingCellViewModel.NotApplicable(
                                                    stage, this, StageGridCopy.TransportAgesAsStorage)
                                              : new CreepCellViewModel(stage, this))];
        Shrinkage = [.. Stages.InOrder
                              .Select(stage => stage == Stage.Transport
                                                  ? (StageGridCellViewModel)ReadingCellViewModel.NotApplicable(
                                                        stage, this, StageGridCopy.TransportAgesAsStorage)
                                                  : new ShrinkageCellViewModel(stage, this))];
        // The topping's own strains are typed at its two ages. Nothing is
        // offered at a stage with no topping to be aged, and no cell is laid
        // over the operations, so the stages between show themselves empty.
        ToppingCreep = [.. Stages.InOrder
                                 .Select(stage => PrecastToppingAgeing.Takes(stage)
                                                     ? (StageGridCellViewModel)new ToppingCreepCellViewModel(stage, this)
                                                     : ReadingCellViewModel.NotApplicable(
                                                           stage, this, StageGridCopy.ToppingAgesFromFinalShort))];
        ToppingShrinkage = [.. Stages.InOrder
                                     .Select(stage => PrecastToppingAgeing.Takes(stage)
                                                         ? (StageGridCellViewModel)new ToppingShrinkageCellViewModel(stage, this)
                                                         : ReadingCellViewModel.NotApplicable(
                                                               stage, this, StageGridCopy.ToppingAgesFromFinalShort))];

        Camber    = [.. Stages.InOrder.Select(stage => new CamberCellViewModel(stage, this))];
        Shortening = [.. Stages.InOrder
                               .Select(stage => new ReadingCellViewModel(stage, this))];
        Reactions  = [.. Stages.InOrder
                               .Select(stage => new ReadingCellViewModel(stage, this))];
        Frequent   = [.. Stages.InOrder
                               .Select(stage => new ReadingCellViewModel(stage, this))];

        Results = [.. Stages.InOrder
                            .Select(stage => new ResultCellViewModel(stage, this))];

        foreach (StageHeaderCellViewModel header in Headers)
        {
            // Each card's hover follows its own stage's conclusion, so the
            // card and the result cell below it never disagree.
            header.Result = Results[(int)header.Stage];
            // WhenAnyValue fires at once with the current tooltip, so the card's hover is set from
            // the start.
            _ = header.Result.WhenAnyValue(result => result.Tooltip)
                      .Subscribe(said => header.CardHover =
                            StageGridCopy.StageCardHover(header.Stage, said));
        }

        _ = this.WhenAnyValue(grid => grid.DrawnStage)
                .Subscribe(drawn =>
                {
                    foreach (StageHeaderCellViewModel cell in Headers)
                    {
                        // Exactly one header is marked drawn at any time.
                        cell.IsDrawn = cell.Stage == drawn;
                    }
                });
    }

    public Guid MemberId { get; }

    public ImmutableArray<StageHeaderCellViewModel> Headers { get; }

    /// How the member stands at every stage, and where the first one that
    /// turns it out stops everything after. The member's own page sets it;
    /// the conclusions after the bending are not given until
    /// then. Null until the run is read.
    internal MemberVerdict? Verdict { get; set; }

    private readonly Subject<Stage> _stagePicked = new();

    /// Drawing a stage. The picker's opposite number is the
    /// results matrix: a cell is asked to draw its stage, and whoever else
    /// shows the verdict is kept in step with it.
    public IObservable<Stage> StagePicked => _stagePicked;

    internal void PickStage(Stage stage)
    {
        Draw(stage);
        // The stage is drawn before it is announced, so subscribers already see DrawnStage at the
        // new stage.
        _stagePicked.OnNext(stage);
    }

    public ImmutableArray<StageGridCellViewModel> Starts { get; }

    /// <summary>
    /// This throws InvalidCastException for Transport, whose start cell is a not-applicable
    /// reading.
    /// </summary>
    public StageStartCellViewModel StartIn(Stage stage) => (StageStartCellViewModel)Starts[(int)stage];

    /// The whole transport stage, from the column that opens above it.
    /// It has no row of its own: every other stage's start is a row, and
    /// the transport stage is entered in its column.
    public TransportCheckCellViewModel TransportCheck => Headers[(int)Stage.Transport].TransportCheck!;

    public ImmutableArray<SupportPositionsCellViewModel> Supports { get; }

    public ImmutableArray<BearingLengthsCellViewModel> BearingLengths { get; }

    public FinalBearingsCellViewModel FinalBearings { get; }

    public ImmutableArray<StageGridCellViewModel> BearingOn { get; }

    public ImmutableArray<StageGridCellViewModel> HeldAgainstRotation { get; }

    public ImmutableArray<ReadingCellViewModel> Strength { get; }

    public ImmutableArray<StageGridCellViewModel> Humidity { get; }

    public StageHumidityCellViewModel HumidityIn(Stage stage) =>
        (StageHumidityCellViewModel)Humidity[(int)stage];

    public ImmutableArray<StageGridCellViewModel> Creep { get; }

    /// <summary>
    /// This throws InvalidCastException for Transport, whose creep cell is a not-applicable
    /// reading. HumidityIn and ShrinkageIn behave the same way.
    /// </summary>
    public CreepCellViewModel CreepIn(Stage stage) =>
        (CreepCellViewModel)Creep[(int)stage];

    public ImmutableArray<StageGridCellViewModel> Shrinkage { get; }

    public ShrinkageCellViewModel ShrinkageIn(Stage stage) =>
        (ShrinkageCellViewModel)Shrinkage[(int)stage];

    public ImmutableArray<StageGridCellViewModel> ToppingCreep { get; }

    public ImmutableArray<StageGridCellViewModel> ToppingShrinkage { get; }

    public ImmutableArray<CamberCellViewModel> Camber { get; }

    public ImmutableArray<ReadingCellViewModel> Shortening { get; }

    public ImmutableArray<ReadingCellViewModel> Reactions { get; }

    public ImmutableArray<ReadingCellViewModel> Frequent { get; }

    public ImmutableArray<ResultCellViewModel> Results { get; }

    [ReactiveCommand]
    private void NextStage() => StepStage(+1);

    [ReactiveCommand]
    private void PreviousStage() => StepStage(-1);

    /// One step along the chain: left steps earlier, right steps later.
    internal void StepStage(int step)
    {
        ImmutableArray<Stage> chain = Stages.InOrder;

        // Stepping is clamped, not wrapped: left from transfer stays at transfer, and right from
        // final long stays at final long.
        DrawnStage = chain[Math.Clamp(Stages.InOrder.IndexOf(DrawnStage) + step, 0, Stages.InOrder.Length - 1)];
    }

    [ReactiveCommand]
    private void ChooseSource(AgeingSourceOption option)
    {
        // Choosing the source already in use sends nothing.
        if (Member is not { } current
            || option.Source == current.CreepShrinkage.Source)
        {
            return;
        }

        // The typed option starts from what this screen shows: where the run
        // offered a creep value of its own it is kept, so choosing the option
        // changes how the values are shown and no number.
        StageAgeingEntries prefilled = TypedPrefill();

        // A null cell puts any refusal at grid level. For the typed source, the prefill takes the
        // run's creep only where that creep was computed without calibration and offered a value
        // at the clock age. Otherwise, and always for shrinkage, the cell's own value is kept.
        TryEdit(null, EditDescriptors.SetPrecastMemberAgeingSource(current.Name, option.Label),
                member => option.Source switch
                {
                    AgeingSource.Typed => member.WithAgeingTypedFrom(prefilled, ToppingAgeingValues()),
                    _                  => member.WithAgeingSource(option.Source)
                });
    }

    /// The ageing values at each stage on the chain: the creep the run
    /// behind this screen computed, where it offered one, and the cells'
    /// own values otherwise.
    private StageAgeingEntries TypedPrefill() =>
        Stages.OnTheChain.Aggregate(StageAgeingEntries.None, (entries, stage) => entries.With(
            stage,
            new StageAgeingEntry(
                _reading?.Ageing[stage] is { Phi.Origin: AgeingOrigin.Computed } run
                   && run.Calibration is null
                   && run.PhiAtTheClockAge is { } offered
                        ? offered
                        : CreepIn(stage).Value,
                ShrinkageIn(stage).Value)));

    /// The topping's ageing values at its two ages, from the cells drawn
    /// here.
    private PrecastToppingAgeing ToppingAgeingValues()
    {
        StageAgeingEntry At(Stage stage) =>
            new(Cell(ToppingCreep, stage).Value, Cell(ToppingShrinkage, stage).Value);

        return new PrecastToppingAgeing
        {
            FinalShort = At(Stage.FinalShort),
            FinalLong  = At(Stage.FinalLong)
        };
    }

    /// Whether `cell` is the one whose committed value the store refused, so
    /// the refused value can stay in that cell until the definition is right
    /// against the basis.
    internal bool HoldsRefusedEdit(StageGridItemViewModel cell) => ReferenceEquals(cell, _refused);

    /// The stage of the creep cell the last edit came from; null when the
    /// last edit came from any other cell.
    internal Stage? CreepTypedIn { get; private set; }

    [ReactiveCommand]
    private void ChooseCementClass(CementClassOption option)
    {
        PrecastMember? member = Member;

        if (member is null
            || option.CementClass == member.CreepShrinkage.CementClass)
        {
            return;
        }

        // A null cement class clears the member's own class, under its own descriptor.
        TryEdit(null, option.CementClass is { } cls
                         ? EditDescriptors.SetPrecastMemberCementClass(member.Name, option.Label)
                         : EditDescriptors.ClearPrecastMemberCementClass(member.Name),
                current => current.WithCementClass(option.CementClass));
    }

    public void Show(PrecastMember member, PrecastBasis basis, StageGridRun run) =>
        Show(member, basis, run, again: false);

    /// Shows the run read a second time: the same member and the
    /// same basis, so every store notification is about a send rather than
    /// an edit and the refusal an edit left stays with the cell it belongs
    /// to. The run itself is new, and it replaces whatever it drove.
    public void ShowAgain(PrecastMember member, PrecastBasis basis, StageGridRun run) =>
        Show(member, basis, run, again: true);

    private void Show(PrecastMember member, PrecastBasis basis, StageGridRun run, bool again)
    {
        ArgumentNullException.ThrowIfNull(member);
        ArgumentNullException.ThrowIfNull(basis);
        ArgumentNullException.ThrowIfNull(run);

        if (member.Id != MemberId)
        {
            throw new ArgumentException($"Grid {MemberId} cannot show member {member.Id}.", nameof(member));
        }

        // A second read keeps the edit the run behind it was read for,
        // so a refusal standing over a cell survives its answer. Any other
        // send is about a different definition, and a refusal about the old
        // one belongs to nothing.
        bool differs = !again && (!ReferenceEquals(member, Member) || !Equals(basis, _basis));

        Member = member;
        _basis = basis;

        // Running only marks the grid stale, so the previous reading or refused-ageing record
        // stays and keeps being shown. A read clears the refused ageing, and an unread run clears
        // the reading.
        switch (run)
        {
            case StageGridRun.Running:
                IsStale = true;

                break;

            case StageGridRun.Read read:
                _reading       = read.Reading;
                _refusedAgeing = null;
                IsStale        = false;

                break;

            case StageGridRun.Unread unread:
                _reading       = null;
                _refusedAgeing = unread.Ageing;
                IsStale        = false;

                break;
        }

        if (differs)
        {
            // The refusal is dropped before the render, so the render below works out Refusal
            // without it.
            DropRefusal();
        }

        Render();
    }

    /// Draws one stage of the chain: what is plotted at it, and
    /// what is shown at it instead of the unread markers.
    internal void Draw(Stage stage) => DrawnStage = stage;

    /// The midpoint along the member of a crack zone picked in a stage's
    /// header.
    public IObservable<double> ZonesPicked => _zonesPicked;

    /// <summary>
    /// For example, a zone from 2.0 m to 3.0 m is picked at 2.5 m.
    /// </summary>
    internal void PickZone(CrackZone zone) => _zonesPicked.OnNext((zone.From_m + zone.To_m) / 2);

    private readonly Subject<double> _zonesPicked = new();

    internal void EditStart(StageStartCellViewModel cell, double? value)
    {
        if (Member is not { } member)
        {
            return;
        }

        // An emptied start is not an edit; the render shows the stage's stored age again.
        if (value is not { } age)
        {
            Render();

            return;
        }

        if (cell.Stage == Stage.Transfer)
        {
            if (age <= 0)
            {
                Refuse(cell, "Transfer needs an age above 0 d.");

                return;
            }

            // Moving transfer moves every later stage with it.
            TryEdit(cell, EditDescriptors.SetPrecastMemberTransferBasis(member.Name), current =>
            {
                // The shift is taken from the member the store hands the edit, not from the grid's
                // copy, because the store runs this same function again on its own current member.
                // Moving transfer from 3 d to 5 d shifts every later stage by +2 d, so a storage
                // start of 10 d becomes 12 d.
                double was = current.Stages.Transfer.Basis.AgeAtTransfer_days;
                PrecastMember moved = current.WithTransferBasis(
                    current.Stages.Transfer.Basis with { AgeAtTransfer_days = age });

                return moved.WithStages(moved.Stages.ShiftingLater(Stage.Transfer, age - was));
            });

            return;
        }

        TryEdit(cell, EditDescriptors.SetPrecastMemberStageStart(member.Name, Stages.Name(cell.Stage)),
                current => current.WithStages(current.Stages.MovingStart(cell.Stage, age)));
    }

    internal void EditSupport(SupportPairCellViewModel cell, BearingEnd end, double? value)
    {
        if (Member is not { } member)
        {
            return;
        }

        if (value is not { } typed)
        {
            // When there is nothing to clear, the render only puts the cell back. Inside the
            // store, the same clear may find nothing, and then the stages stay as they were.
            if (cell.Cleared(member.Stages, end) is null)
            {
                Render();

                return;
            }

            TryEdit(cell, cell.Descriptor(member.Name),
                    current => current.WithStages(cell.Cleared(current.Stages, end) ?? current.Stages));

            return;
        }

        TryEdit(cell, cell.Descriptor(member.Name),
                current => current.WithStages(cell.Apply(current.Stages, end, typed)));
    }

    internal void EditHeldAgainstRotation(HeldAgainstRotationCellViewModel cell, bool held)
    {
        if (Member is not { } member)
        {
            return;
        }

        string stage = Stages.Name(cell.Stage);

        TryEdit(cell,
                held
                    ? EditDescriptors.HoldPrecastMemberAgainstRotation(member.Name, stage)
                    : EditDescriptors.FreePrecastMemberToRotate(member.Name, stage),
                current => current.WithStages(current.Stages.WithHeldAgainstRotation(cell.Stage, held)));
    }

    internal void EditTransportChecked(TransportCheckCellViewModel cell, bool isChecked)
    {
        if (Member is not { } member)
        {
            return;
        }

        TryEdit(cell,
                isChecked
                    ? EditDescriptors.CheckPrecastMemberInTransport(member.Name)
                    : EditDescriptors.StopCheckingPrecastMemberInTransport(member.Name),
                current => current.WithStages(current.Stages.WithTransportChecked(isChecked)));
    }

    internal void EditDynamicFactor(TransportCheckCellViewModel cell, double? factor)
    {
        if (Member is not { } member)
        {
            return;
        }

        if (factor is not { } typed)
        {
            Render();

            return;
        }

        TryEdit(cell,
                EditDescriptors.SetPrecastMemberDynamicFactor(member.Name, StageGridCopy.DynamicFactorFigure(typed)),
                current => current.WithStages(current.Stages.WithDynamicFactor(typed)));
    }

    internal void EditHumidity(StageHumidityCellViewModel cell, double? percent)
    {
        if (Member is not { } member)
        {
            return;
        }

        string stage = Stages.Name(cell.Stage);

        // The percent becomes a fraction: 65 becomes 0.65. A cleared cell passes null through,
        // since the division on a nullable stays null.
        TryEdit(cell,
                percent is null
                    ? EditDescriptors.ClearPrecastMemberHumidity(member.Name, stage)
                    : EditDescriptors.SetPrecastMemberHumidity(member.Name, stage),
                current => current.WithHumidity(cell.Stage, percent / 100));
    }

    internal void EditAgeing(AgeingCellViewModel cell, double? value)
    {
        if (Member is not { } member)
        {
            return;
        }

        StageAgeingEntry entry;

        try
        {
            // The entry is built from the member shown here, for the source in use, and this built
            // entry is what the store applies. A value the cell cannot take is refused here,
            // before any edit is tried.
            entry = cell.With(member.CreepShrinkage.EntriesOf(member.CreepShrinkage.Source).At(cell.Stage), value);
        }
        catch (ArgumentException refusal)
        {
            Refuse(cell, SectionPrecastMemberRunner.WithoutParameterName(refusal));

            return;
        }

        string stage = Stages.Name(cell.Stage);

        TryEdit(cell,
                value is null
                    ? EditDescriptors.ClearPrecastMemberAgeing(member.Name, cell.Quantity, stage)
                    : EditDescriptors.SetPrecastMemberAgeing(member.Name, cell.Quantity, stage),
                current => current.WithAgeingEntry(cell.Stage, entry));
    }

    internal void EditToppingAgeing(AgeingCellViewModel cell, double? value)
    {
        if (Member is not { } member)
        {
            return;
        }

        StageAgeingEntry entry;

        try
        {
            // This works as for the member's own ageing, but starts from the topping's typed
            // values.
            entry = cell.With(member.CreepShrinkage.ToppingTyped.At(cell.Stage), value);
        }
        catch (ArgumentException refusal)
        {
            Refuse(cell, SectionPrecastMemberRunner.WithoutParameterName(refusal));

            return;
        }

        string stage = Stages.Name(cell.Stage);

        TryEdit(cell,
                value is null
                    ? EditDescriptors.ClearPrecastMemberAgeing(member.Name, cell.Quantity, stage)
                    : EditDescriptors.SetPrecastMemberAgeing(member.Name, cell.Quantity, stage),
                current => current.WithToppingAgeingEntry(cell.Stage, entry));
    }

    internal void EditFinalBearing(BearingEnd end, Func<PrecastBearing> bearing)
    {
        if (Member is not { } member)
        {
            return;
        }

        PrecastBearing stated;

        try
        {
            stated = bearing();
        }
        catch (ArgumentException refusal)
        {
            Refuse(FinalBearings, SectionPrecastMemberRunner.WithoutParameterName(refusal));

            return;
        }

        // While both ends bear alike, the left end speaks for the pair.
        TryEdit(FinalBearings,
                EditDescriptors.SetPrecastMemberFinalBearing(member.Name, StageGridCopy.EndLabel(end)),
                current => end == BearingEnd.Left && current.FinalBearings.Right == current.FinalBearings.Left
                              ? current.WithFinalBearing(BearingEnd.Left, stated).WithFinalBearing(BearingEnd.Right, stated)
                              : current.WithFinalBearing(end, stated));
    }

    [ReactiveCommand]
    private void AddLoad()
    {
        PrecastMember? member = Member;

        if (member is null || LoadEditor is not null)
        {
            return;
        }

        DropRefusal();

        // A closed draft is put back, so what was typed into it is not lost
        // with the shut window.
        LoadEditorViewModel? draft = _draft;

        // A kept draft is reused only while it is still a draft for the current member; otherwise
        // a fresh window opens. The draft slot is emptied either way, so it is filled again only
        // when a window is closed.
        LoadEditor = draft is not null && draft.IsDraftFor(member)
                        ? draft
                        : new LoadEditorViewModel(this, member, null, LoadField.Name);
        _draft = null;
    }

    internal void OpenLoad(LoadRowViewModel row)
    {
        if (Member is not { } member)
        {
            return;
        }

        // The member's own copy of the row's load is opened, so the window
        // starts from the stored declaration; the row's load only
        // when the member no longer has it.
        LoadEditor = new LoadEditorViewModel(
            this, member, member.FindLoad(row.Load.Id) ?? row.Load, LoadField.Name);
    }

    /// Opens the given load's own window — the slab line chart's opening for a
    /// load that places a slab — or nothing when the member has no
    /// load of that id.
    public void OpenLoad(Guid id)
    {
        if (Member is not { } member || member.FindLoad(id) is not { } load)
        {
            return;
        }

        LoadEditor = new LoadEditorViewModel(this, member, load, LoadField.Name);
    }

    /// Opens the first load still awaiting a slab span, at the field that
    /// awaits it, and says whether there was one.
    public bool OpenTheLoadAwaitingASlabSpan()
    {
        if (Member is not { } member)
        {
            return false;
        }

        foreach (PrecastLoad load in member.Loads)
        {
            if (LoadEditorViewModel.SlabSpanAwaitedBy(load) is { } awaits)
            {
                LoadEditor = new LoadEditorViewModel(this, member, load, awaits);

                return true;
            }
        }

        return false;
    }

    internal void CloseLoadEditor()
    {
        // Closing without saving keeps the draft this run of a new load's
        // window was working on, so opening it again brings it back.
        if (LoadEditor is { } editor && Member is { } member && editor.IsDraftFor(member))
        {
            _draft = editor;
        }

        LoadEditor = null;
    }

    /// Leaves a window — a window refused with `Cancel` goes with nothing kept,
    /// so its next open starts from the member's stored declarations.
    internal void DiscardLoadEditor()
    {
        _draft     = null;
        LoadEditor = null;
    }

    /// Puts the load on the member and closes its window, or says why it
    /// cannot, and the window stays open.
    internal string? SaveLoad(PrecastLoad load, bool isNew)
    {
        if (Member is not { } member)
        {
            return null;
        }

        PrecastMember edited;

        try
        {
            // When the member refuses the load, the window stays open with the reason, and nothing
            // reaches the store.
            edited = member.WithLoad(load);
        }
        catch (ArgumentException refusal)
        {
            return SectionPrecastMemberRunner.WithoutParameterName(refusal);
        }

        // A definition that runs but means nothing against this basis is
        // told here too, while the window is still open.
        string? refused = NewDefinitionRefusal(member, edited);

        if (refused is not null)
        {
            return refused;
        }

        // The window closes before any store edit. It also closes when the load leaves the member
        // unchanged, and then nothing is sent.
        LoadEditor = null;

        if (Equals(edited, member))
        {
            return null;
        }

        EditDescriptor descriptor = isNew
                                       ? EditDescriptors.AddPrecastMemberLoad(member.Name, load.Name)
                                       : EditDescriptors.EditPrecastMemberLoad(member.Name, load.Name);

        // The load is applied again to the store's copy of the member. If that member is gone, the
        // project stays as it was.
        _store.Edit(descriptor, current =>
        {
            PrecastMember? found = current.Find(MemberId);

            return found is null
                      ? current
                      : current.With(found.WithLoad(load));
        });

        return null;
    }

    internal void DeleteLoad(PrecastLoad load)
    {
        // The window closes first, even when there is no member to delete from.
        LoadEditor = null;

        if (Member is not { } member)
        {
            return;
        }

        _store.Edit(
            EditDescriptors.DeletePrecastMemberLoad(member.Name, load.Name),
            current =>
            {
                PrecastMember? found = current.Find(MemberId);

                return found is null
                          ? current
                          : current.With(found.WithoutLoad(load.Id));
            });
    }

    /// Keeps the load, and repoints it onto the window the chart was
    /// dragged to — so the run that follows prices it where the window now
    /// stands. A window that cannot be made leaves the edge where
    /// it was, with what is wrong with it under the row, and nothing changed.
    internal void MoveLoadWindow(LoadRowViewModel row, Stage start, Stage end)
    {
        if (Member is not { } member)
        {
            return;
        }

        StageWindow window;

        try
        {
            window = new StageWindow(start, end);
        }
        catch (ArgumentException refusal)
        {
            // The row's own fields end up showing where the load now is, so
            // the range that would not have applied is said on the row, and
            // under the chart.
            row.ShowWindow();
            // The row first shows where the load stands, then carries the refusal under it.
            Refuse(row, SectionPrecastMemberRunner.WithoutParameterName(refusal));

            return;
        }

        TryEdit(row,
                EditDescriptors.MovePrecastMemberLoadWindow(member.Name, row.Load.Name),
                current => current.WithLoadWindow(row.Load.Id, window),
                checksDefinition: true);

        // The type the store settled — an ageing load over a window it
        // declares is held in one — is what the row shows.
        row.ShowWindow();
    }

    /// The refusal the edited definition meets against the basis, when the
    /// member as it stood did not already meet the same one.
    private string? NewDefinitionRefusal(PrecastMember member, PrecastMember edited)
    {
        if (_basis is not { } basis)
        {
            return null;
        }

        string? refusal = DefinitionRefusalOf(edited, basis);

        // Only a refusal the edit brings in counts. A member already refused for the same reason
        // can still be edited, and an edit that removes a refusal passes. With no basis yet,
        // nothing is refused.
        return refusal is not null && refusal != DefinitionRefusalOf(member, basis)
                   ? refusal
                   : null;
    }

    private static string? DefinitionRefusalOf(PrecastMember member, PrecastBasis basis)
    {
        try
        {
            member.Definition(basis);

            return null;
        }
        catch (ArgumentException refusal)
        {
            return SectionPrecastMemberRunner.WithoutParameterName(refusal);
        }
    }

    private void TryEdit(
        StageGridItemViewModel? cell,
        EditDescriptor          descriptor,
        Func<PrecastMember, PrecastMember> edit,
        bool checksDefinition = false)
    {
        if (Member is not { } member)
        {
            return;
        }

        // This is set before any check, so a creep edit that is then refused still records its
        // stage. Any other edit, including one with no cell, resets it to null.
        CreepTypedIn = cell is CreepCellViewModel creep ? creep.Stage : null;

        PrecastMember edited;

        try
        {
            edited = edit(member);

            // Chain-shape refusals — the editable stages out of order, which is
            // the out-of-order invariant — are enforced synchronously,
            // as the load editor is told to be. Every other refusal is
            // the member's validation and reaches the cell through the run's
            // reason setter. Consult the property, not the resolved chain: the
            // declarations only turn into a chain on the run's worker.
            edited.Stages.ToChain();
        }
        catch (ArgumentException refusal)
        {
            Refuse(cell, SectionPrecastMemberRunner.WithoutParameterName(refusal));

            return;
        }

        // The definition is refused here too when it runs but its loads mean
        // nothing against the basis it is read against, so the value is
        // refused where it is typed, and the definition is not committed
        // above the standing run.
        if (checksDefinition && NewDefinitionRefusal(member, edited) is { } incompatible)
        {
            // A refusal the member already met before this edit does not stop it; see
            // NewDefinitionRefusal.
            Refuse(cell, incompatible);

            return;
        }

        DropRefusal();

        // An edit that leaves the member equal sends nothing to the store. The render puts the
        // member's value back into the cell.
        if (Equals(edited, member))
        {
            Render();

            return;
        }

        // The edit function runs a second time here, on the member the store holds when it applies
        // the edit; the copy built above is not committed. The checks above were made against the
        // grid's Member. If the store no longer has this member, the project comes back as it was.
        _store.Edit(descriptor, project =>
        {
            PrecastMember? current = project.Find(MemberId);

            return current is null ? project : project.With(edit(current));
        });
    }

    /// Refuses a change in the cell's own words, until a
    /// send is about a different definition, and every cell settled
    /// top to bottom (#refusals-shown).
    private void Refuse(StageGridItemViewModel? cell, string reason)
    {
        // A refusal for a different cell replaces the standing one, and that cell is cleared and
        // redrawn first. A second refusal for the same cell only updates the text. A null cell
        // leaves the refusal at grid level, with no cell flagged.
        if (!ReferenceEquals(cell, _refused))
        {
            DropRefusal();
        }

        _refused = cell;

        if (cell is not null)
        {
            cell.IsRefused = true;
        }

        // This is set after DropRefusal, whose Render would otherwise recompute Refusal without
        // this reason.
        _editRefusal = reason;
        Refusal      = reason;
    }

    private void DropRefusal()
    {
        _editRefusal = null;
        Refusal      = null;

        // The grid is redrawn only when a cell held a refusal, so that cell shows the member's
        // value again instead of the refused one.
        if (_refused is { } cell)
        {
            cell.IsRefused = false;
            _refused       = null;
            Render();
        }
    }

    private void Render()
    {
        // Nothing is drawn until both a member and a basis have been shown.
        if (Member is not { } member || _basis is not { } basis)
        {
            return;
        }

        PrecastStageChain chain = member.Stages;
        PrecastCreepShrinkage curves = member.CreepShrinkage;

        Window        = StageGridCopy.Window(member.Name);
        IsTyped       = curves.Source == AgeingSource.Typed;
        // This is set before NotionalSize and AgeingNote are worked out below, and both read it.
        // Moving it after them would make them use the previous render's value.
        ShowsHumidity = member.UsesHumidityForAgeing();
        IsTopped      = member.Topping is not null;

        PlacesSlabsOnBothLedges = Stages.InOrder.Any(member.PlacesSlabsOnBothLedgesIn);

        SourceLabel = AgeingSourceOption.LabelOf(curves.Source);
        Sources = [.. AgeingSourceOption.Offered
                                        .Select(source => new AgeingSourceOption(source, source == curves.Source))];

        CementClasses = CementClassOption.For(curves.CementClass, basis.CementClass);
        CementClassNote = PrecastElementCopy.CementClassNote(curves.CementClass, basis.CementClass);

        NotionalSize = _reading is { } persisted && ShowsHumidity
                           ? StageGridCopy.NotionalSize(persisted.NotionalSize_m)
                           : null;

        // The first refusal found wins: an edit's own, then the stage chain's, then the ageing
        // readiness note.
        Refusal = _editRefusal ?? ChainRefusal(member) ?? AgeingNote(member, basis);

        RenderLoads(member);
        RenderSelfWeight();

        // Only the truck leaves, so only the truck is missing. The header
        // says so, so there being no such column is not a hole in the
        // grid (#transport).
        HiddenStageColumn = chain.Transport is PrecastTransport.None
                               ? StageBar.ColumnOf(Stage.Transport)
                               : -1;

        foreach (Stage stage in Stages.InOrder)
        {
            int column = Stages.InOrder.IndexOf(stage);

            Headers[column].Show(chain);
            Headers[column].ShowCracks(_reading?.Cracks[stage] ?? ImmutableArray<CrackZone>.Empty);

            // Transport's start cell is a not-applicable reading, so it is skipped here.
            if (Starts[column] is StageStartCellViewModel start)
            {
                start.Show(chain.StartAge_days(stage));
            }

            // Only the Transport header carries a check cell.
            if (Headers[column].TransportCheck is { } truck)
            {
                truck.Show(chain.Transport);
            }

            ShowSupports(Supports[column], chain.SupportsAt(stage), member.Length_m);
            BearingLengths[column].Show(chain);

            // On any stage that carries something above it the supports
            // count; otherwise the supports are on nothing and the toggle
            // does not apply. The column is drawn only on the
            // stages it applies to.
            HeldAgainstRotationCellViewModel? held = HeldAgainstRotation[column] as HeldAgainstRotationCellViewModel;

            held?.Show(member.PlacesSlabsOnBothLedgesIn(stage), chain.IsHeldAgainstRotationIn(stage));

            Strength[column].Show(StrengthAt(member, basis, stage));
            (Humidity[column] as StageHumidityCellViewModel)?.Show(curves.RelativeHumidity, basis.RelativeHumidity);
            (Creep[column] as AgeingCellViewModel)?.Show(member, _reading, _refusedAgeing);
            (Shrinkage[column] as AgeingCellViewModel)?.Show(member, _reading, _refusedAgeing);
            (ToppingCreep[column] as AgeingCellViewModel)?.Show(member, _reading, _refusedAgeing);
            (ToppingShrinkage[column] as AgeingCellViewModel)?.Show(member, _reading, _refusedAgeing);

            // The camber's own curves: one per age the graph is read at.
            // A state the deformation is refused in — past reach, unsolved,
            // not run — names that state in every cell, rather than
            // showing a mark on one of several where there are none.
            Reading run = _reading is { } plotted ? CamberAt(plotted, stage, member.Length_m) : Reading.NotRun();

            // Curves are offered only when the reading is within reach, a run was read and the
            // stage reads at some age. The marked age is the stage's last one, so erection marks
            // the topped age.
            Camber[column].Show(
                run,
                run.IsBeyondReach || _reading is not { } read || CamberAgesIn(stage).IsEmpty ? [] : CamberAges(read, member),
                CamberAgesIn(stage).IsEmpty ? null : CamberAgesIn(stage)[^1],
                _reading is { } shown ? CamberCardOf(shown, member, basis) : null);
            Shortening[column].Show(_reading is { } reading ? ShorteningAt(reading, stage) : Reading.NotRun());
            // Reactions come from the stage's own diagrams, not from the named ages.
            Reactions[column].Show(_reading is { } response ? ReactionsAt(response.Diagrams[stage]) : Reading.NotRun());
            Frequent[column].Show(_reading is { } shownFrequent
                                     ? FrequentAt(shownFrequent, stage, member.Length_m)
                                     : FrequentBeforeARun(stage));

            // Only the final column names the resistance a failing member
            // could not answer.
            Results[column].Show(_reading?.Governing[stage], _reading?.MemberGoverning, _reading is not null, Verdict is MemberVerdict.Waiting,
                                 _reading?.NotRun[stage] ?? [], _reading?.CannotCarry_m[stage] ?? [],
                                 stage == Stage.FinalLong && _reading is not null ? UnansweredOf(Verdict) : null);
        }

        FinalBearings.Show(member.FinalBearings, member.Section.Geometry);
    }

    /// The resistance a failing verdict could not answer, when it stopped at
    /// the resistance; none when it stopped at a stress, or holds.
    private static string? UnansweredOf(MemberVerdict? verdict) =>
        verdict is MemberVerdict.Fails { Why: FailsOn.NoBendingResistance { Checks: [var limit, ..] } }
            ? limit
            : null;

    /// The two supports as the grid shows them, with a flag per support on
    /// whether the member has left the slab there.
    private static void ShowSupports(SupportPositionsCellViewModel cell, PrecastSupports supports, double length_m)
    {
        cell.Show(supports.Left.X_m, supports.Right.X_m);
        cell.IsLeftOffTheSlab  = !MemberDefinition.IsOnTheSlab(supports.Left.X_m,  length_m);
        cell.IsRightOffTheSlab = !MemberDefinition.IsOnTheSlab(supports.Right.X_m, length_m);
    }

    /// Closes the one floating thing an escape finds open and says whether it
    /// found one: the load editor, the open crack-zone picker, or
    /// the open camber.
    public bool ClosePopover()
    {
        // One popover closes per escape, in this order: the load editor, then the first header
        // showing crack zones, then the first open camber. Closing the editor this way keeps a new
        // load's draft.
        if (IsLoadEditorOpen)
        {
            IsLoadEditorOpen = false;

            return true;
        }

        if (Headers.FirstOrDefault(header => header.ShowsCrackZones) is { } zones)
        {
            zones.ShowsCrackZones = false;

            return true;
        }

        if (Camber.FirstOrDefault(cell => cell.IsOpen) is { } camber)
        {
            camber.IsOpen = false;

            return true;
        }

        return false;
    }

    /// The instants a stage's deformation is read at: the transfer
    /// stage at transfer; storage at dispatch; erection before and with the
    /// topping; the final stage at the end of the working life. A stage none
    /// of them reads at has no curves.
    private static ImmutableArray<NamedAge> CamberAgesIn(Stage stage) => stage switch
    {
        Stage.Transfer                   => [NamedAge.Transfer],
        Stage.Storage              => [NamedAge.Dispatch],
        Stage.Transport                  => [],
        Stage.Erection                   => [NamedAge.ErectionBeforeTopping, NamedAge.ErectionAfterTopping],
        Stage.FinalShort                 => [],
        Stage.FinalLong                  => [NamedAge.Final]
    };

    /// The instants through the member's life that a run sent ages exist for,
    /// each with its deformation.
    private static ImmutableArray<CamberAgeViewModel> CamberAges(StageGridReading reading, PrecastMember member) =>
    [
        .. NamedAges.InOrder
                    .Select(age => (age, deformation: reading.NamedAges[age]))
                    .Where(named => named.deformation is NamedAgeDeformation.Computed)
                    .Select(named =>
                    {
                        // This cast cannot fail, as the filter above keeps only computed
                        // deformations.
                        MemberCamber camber = ((NamedAgeDeformation.Computed)named.deformation).Camber;
                        (string label, string when) = CamberMoment(named.age, member);

                        return new CamberAgeViewModel(
                            named.age, label,
                            () => MemberDerivations.Camber(
                                named.age, camber, reading.Sections_m, reading.Diagrams[named.age.Stage()].Supports))
                        {
                            // The final age shows no day count; its time is given in years in
                            // When.
                            When        = when,
                            Days        = named.age == NamedAge.Final ? "" : SectionPanelCopy.CamberDays(CamberAge_days(named.age, member)),
                            Figure      = PrecastElementCopy.Camber(camber.Total.Value.Millimeters),
                            PartsHeading = named.age == NamedAge.Final
                                               ? "Parts of the final camber"
                                               : SectionPanelCopy.CamberPartsAt(label, when)
                        };
                    })
    ];

    private static (string label, string when) CamberMoment(NamedAge age, PrecastMember member)
    {
        bool topped = member.Topping is not null;

        return age switch
        {
            NamedAge.Transfer                => ("Transfer",   "release"),
            NamedAge.Dispatch                => ("Storage",    "delivery"),
            NamedAge.ErectionBeforeTopping   => ("Erection",   topped ? "before topping" : "before new loads"),
            NamedAge.ErectionAfterTopping     => (topped ? "Topped" : "Erection",
                                                 topped ? "with topping" : "with new loads"),
            NamedAge.Final                   => ("Final",      StageGridCopy.CamberYears(DesignWorkingLife.Years(member.Stages.DesignWorkingLife)))
        };
    }

    /// The age at which a named age's moment acts, for the prestress on its
    /// derivation: transfer at transfer; dispatch and erection
    /// each at erection; the final at the end of the working life.
    private static double CamberAge_days(NamedAge age, PrecastMember member) => age switch
    {
        NamedAge.Transfer               => member.Stages.Transfer.Basis.AgeAtTransfer_days,
        NamedAge.Dispatch
            or NamedAge.ErectionBeforeTopping
            or NamedAge.ErectionAfterTopping
                                       => member.Stages.StartAge_days(Stage.Erection),
        NamedAge.Final                 => DesignWorkingLife.Age_days(member.Stages.DesignWorkingLife)
    };

    /// The final curve's read on the camber, with the concrete and
    /// ageing its moment was carried on.
    private static CamberCard CamberCardOf(
        StageGridReading reading, PrecastMember member, PrecastBasis basis)
    {
        // A final age that was not computed gives no figure and no range sources. The age and what
        // the camber rests on are still shown.
        NamedAgeDeformation.Computed? final = reading.NamedAges.Final as NamedAgeDeformation.Computed;
        CamberRange?                  range = final?.Camber.Range;

        return new CamberCard(
            Final:               final is null ? null : PrecastElementCopy.Camber(final.Camber.Total.Value.Millimeters),
            FinalAt:             SectionPanelCopy.CamberFinalAt(DesignWorkingLife.Years(member.Stages.DesignWorkingLife)),
            Range:               range is null ? null : SectionPanelCopy.CamberRange(
                                     range.Low.Value.Millimeters, range.High.Value.Millimeters),
            RangeDerivation:     final is null ? null : MemberDerivations.CamberRange(final.Camber),
            RestsOn:             CamberRestsOn(reading, member, basis));
    }

    /// What the camber rests on, named rather than drawn: the strength at
    /// transfer, where the creep is counted from, and when the topping
    /// starts to act with the slab.
    private static ImmutableArray<CamberRestsOn> CamberRestsOn(
        StageGridReading reading, PrecastMember member, PrecastBasis basis)
    {
        TransferBasis transfer = member.Stages.Transfer.Basis;
        ConcreteGrade concrete = member.Section.Concrete.Grade;

        ImmutableArray<CamberRestsOn>.Builder rests = ImmutableArray.CreateBuilder<CamberRestsOn>();

        // By age, the strength needs the cement class the member and basis resolve between them;
        // without one, the strength line is left out. A stated transfer always has its line.
        string? strength = transfer.Match(
            byAge => member.CementClassOver(basis) is { } cls
                         ? SectionPanelCopy.CamberGradeStrength(
                               ConcreteAtAge.After(transfer, concrete, ZalroNo.Section.DesignCodes.Eurocode2.EC2Formulas.s_time_development(cls), byAge.AgeAtTransfer_days, statedSource: null).Fck(concrete).Value,
                               byAge.AgeAtTransfer_days)
                         : null,
            stated => SectionPanelCopy.CamberStatedStrength(stated.CharacteristicStrength_MPa, stated.AgeAtTransfer_days));

        if (strength is not null)
        {
            rests.Add(new CamberRestsOn("Strength at transfer", strength));
        }

        // For a stated transfer, creep is counted from the matured age the run computed when there
        // is one, and otherwise from release at the stated age.
        rests.Add(new CamberRestsOn("Creep counted from", transfer.Match(
            byAge => SectionPanelCopy.CamberAtRelease(byAge.AgeAtTransfer_days),
            stated => reading.Ageing.Transfer.MaturedAgeAtTransfer is { } computed
                         ? SectionPanelCopy.CamberMaturedAge(
                               computed.Evaluate(), concrete.Name, stated.CharacteristicStrength_MPa)
                         : SectionPanelCopy.CamberAtRelease(stated.AgeAtTransfer_days))));

        if (member.Topping is not null)
        {
            // For example, erection at 28 d and final short at 42 d read as the topping acting
            // from 42 d, 14 d after erection.
            double erectedAt = member.Stages.StartAge_days(Stage.Erection);
            double toppedAt  = member.Stages.StartAge_days(Stage.FinalShort);

            rests.Add(new CamberRestsOn(
                "Topping acts with the slab",
                SectionPanelCopy.CamberToppingFrom(toppedAt, toppedAt - erectedAt)));
        }

        return rests.ToImmutable();
    }

    /// The shortening at a stage, read at the same instants as the camber;
    /// a stage with nothing to read says so.
    private static Reading ShorteningAt(StageGridReading reading, Stage stage) => stage switch
    {
        Stage.Transfer                   => ShorteningOf(reading.NamedAges.Transfer, null),
        Stage.Storage              => ShorteningOf(reading.NamedAges.Dispatch, "end"),
        Stage.Transport                  => reading.Diagrams[Stage.Transport].Deflection is StageDeflection.NotChecked
                                                ? Reading.NotApplicable(StageGridCopy.NoSlabsOnTheTruck)
                                                : ShorteningOf(reading.NamedAges.Dispatch, "end"),
        Stage.Erection                   => reading.NamedAges.ErectionBeforeTopping is
                                            NamedAgeDeformation.Computed before
                                         && reading.NamedAges.ErectionAfterTopping is
                                            NamedAgeDeformation.Computed after
                                                ? new Reading(
                                                      StageGridCopy.Shortened(before.Shortening_m),
                                                      "new loads",
                                                      StageGridCopy.Topped(
                                                          StageGridCopy.Shortened(before.Shortening_m),
                                                          StageGridCopy.Shortened(after.Shortening_m),
                                                          "mm"),
                                                      StageGridCopy.Shortened(after.Shortening_m))
                                                : ShorteningOf(reading.NamedAges.ErectionBeforeTopping, null),
        Stage.FinalShort                 => Reading.NotComputed(StageGridCopy.ShorteningNotRead),
        Stage.FinalLong                  => ShorteningOf(reading.NamedAges.Final, "final")
    };

    private static Reading ShorteningOf(NamedAgeDeformation? deformation, string? note) => deformation switch
    {
        NamedAgeDeformation.Computed computed              => new Reading(
                                                                  StageGridCopy.Shortened(computed.Shortening_m),
                                                                  note),
        // The cells name the state, in the same words as the camber's.
        NamedAgeDeformation.NotComputed notComputed         => Reading.NotRun(StageGridCopy.NotSolved(notComputed.UnsolvedSections_m)),
        NamedAgeDeformation.NoLoadStartsInErection          => Reading.NotApplicable(StageGridCopy.NoLoadStartsInErection)
    };

    /// The end reactions at a stage: the characteristic
    /// combinations' reactions, as the table's reaction route shows them,
    /// or why the stage has none.
    private static Reading ReactionsAt(StageDiagrams diagrams)
    {
        // One characteristic combination is solved per stage, so the line
        // under the governing cell is the governing (and only) combination
        // over the member's own declared supports.
        List<CombinationDiagram> solved = diagrams.Combinations
                                                  .Where(diagram =>
                                                      diagram.Combination.Equation
                                                          == CombinationEquationKey.Sls614).ToList();

        // The combination's own name, where the shared formatter knows it.
        ImmutableArray<string> named = [.. solved.Select(diagram => MemberCombinationNames.Of(diagram.Combination.Equation))];
        // The names are read by index, one per solved combination, in the order they were solved.
        IEnumerable<string> lines = solved.Select((diagram, i) => ReactionLine(named[i], diagram));

        // Empty is checked before Max, which would throw on no combinations. With several
        // combinations, each end shows its largest reaction.
        return solved.Count == 0
                   ? Reading.NotApplicable("This stage has no characteristic combination.")
                   : Reading.Paired(
                       solved.Max(diagram => diagram.Reactions.Left_kN),
                       solved.Max(diagram => diagram.Reactions.Right_kN),
                       string.Join(Environment.NewLine, lines));
    }

    // How far the load and the two reactions may differ before the line
    // says they are out of balance.
    public const double Balance_kN = 0.1;

    private static string ReactionLine(string combination, CombinationDiagram diagram)
    {
        string line = StageGridCopy.WithLoads(StageGridCopy.ReactionLine(combination, diagram.Reactions), diagram.Load_kN);

        // A load of 120.00 kN against reactions summing to 119.95 kN differs by 0.05 kN and
        // passes. Against 119.80 kN it differs by 0.20 kN and adds an out-of-balance line.
        return Math.Abs(diagram.Load_kN - diagram.Reactions.Total_kN) <= Balance_kN
                  ? line
                  : line + Environment.NewLine + StageGridCopy.OutOfBalance(diagram.Load_kN, diagram.Reactions.Total_kN);
    }

    private static Reading StrengthAt(PrecastMember member, PrecastBasis basis, Stage stage)
    {
        // Resolved as the basis's own by the runner, so the cell agrees
        // with the run below it.
        if (member.CementClassOver(basis) is not { } cls)
        {
            return Reading.NotRun("The strength at each stage needs the cement class.");
        }

        // With transfer at 3 d, a stage starting at 3 d shows the transfer strength, and one
        // starting at 2 d shows not applicable.
        double age = member.Stages.StartAge_days(stage);

        // The stages before the concrete exists are not strength zero
        // days old, unlike the transfer stage, which is that
        // moment itself.
        return age < member.Stages.Transfer.Basis.AgeAtTransfer_days
                   ? Reading.NotApplicable(StageGridCopy.StartsBeforeTransfer)
                   : StrengthOf(
                         ConcreteAtAge.After(
                             member.Stages.Transfer.Basis, member.Section.Concrete.Grade,
                             ZalroNo.Section.DesignCodes.Eurocode2.EC2Formulas.s_time_development(cls), age, statedSource: null),
                         member.Section.Concrete.Grade);
    }

    private static Reading StrengthOf(ConcreteAtAge concrete, ConcreteGrade grade) =>
        new(StageGridCopy.Strength(concrete.Fck(grade).Value))
        {
            Tag     = concrete.StrengthIsStated ? "stated" : null,
            Tooltip = concrete.StrengthIsStated ? StageGridCopy.StatedStrengthHover : null
        };

    private string? AgeingNote(PrecastMember member, PrecastBasis basis)
    {
        // A refused read carries the run's own reasons.
        if (_refusedAgeing is { } refused)
        {
            // The run's reasons are joined into one line, separated by single spaces.
            return string.Join(" ", refused.Reasons);
        }

        // With no record, the owning members' readiness is the truth:
        // the typed values still missing, the cement class the
        // member and the basis between them leave unresolved, and the
        // humidity the member's own run will need.
        if (member.CreepShrinkage.Source != AgeingSource.Typed)
        {
            return null;
        }

        // The data the member's own run acts on is read off the member, as the
        // runner reads it — not off grouping stages this grid draws.
        ImmutableArray<Stage> incomplete = member.CreepShrinkage.Typed.Missing();
        PerStage<double?> humidity = member.CreepShrinkage.RelativeHumidity.Over(basis.RelativeHumidity);

        // Only the parts that apply are joined. The humidity line appears only while humidity is
        // in use and some stage has none.
        string? readiness = string.Join(" ",
            new[]
            {
                incomplete.IsEmpty ? null : PrecastCreepShrinkageCopy.TypedMissing(incomplete),
                member.CementClassOver(basis) is null ? StageGridCopy.TypedNeedsCementClass : null,
                ShowsHumidity && Stages.InOrder.Any(stage => humidity[stage] is null)
                    ? "Enter relative humidity to calculate creep from loads and changes in support after Transfer."
                    : null
            }.OfType<string>());

        // With nothing missing the join is empty, and that comes back as null so Render falls
        // through to no refusal.
        return readiness.Length > 0 ? readiness : null;
    }

    /// The stage chain's own refusal, so the value is refused where it is
    /// entered, not once the run's worker has had its say.
    private static string? ChainRefusal(PrecastMember member)
    {
        try
        {
            member.Stages.ToChain();

            return null;
        }
        catch (ArgumentException refusal)
        {
            return SectionPrecastMemberRunner.WithoutParameterName(refusal);
        }
    }

    /// The camber at a stage: storage is read at dispatch,
    /// transport and final short at midspan under their own loads, erection
    /// before and after the topping, and the final stage at the end of the
    /// working life.
    private static Reading CamberAt(StageGridReading reading, Stage stage, double length_m) => stage switch
    {
        Stage.Transfer            => CamberOf(reading.NamedAges.Transfer, length_m, null),
        Stage.Storage       => CamberOf(reading.NamedAges.Dispatch, length_m, "end"),
        Stage.Transport           => CamberAtMidspan(reading, Stage.Transport, length_m, "end"),
        Stage.Erection            => reading.NamedAges.ErectionBeforeTopping is
                                     NamedAgeDeformation.Computed before
                                  && reading.NamedAges.ErectionAfterTopping is
                                     NamedAgeDeformation.Computed after
                                         ? DeflectionReading(
                                               Millimetres(after), length_m, "new loads",
                                               StageGridCopy.Topped(CamberText(Millimetres(before), length_m), CamberText(Millimetres(after), length_m), "mm"))
                                         : CamberOf(reading.NamedAges.ErectionBeforeTopping, length_m, null),
        // Final short reads the deflection at midspan under its own stage's
        // load.
        Stage.FinalShort          => CamberAtMidspan(reading, Stage.FinalShort, length_m, "sustained"),
        Stage.FinalLong           => CamberOf(reading.NamedAges.Final, length_m, "final")
    };

    /// The deflection at a stage, read at the member's midspan under the
    /// stage's own load, or why it is not there. Upward is
    /// positive, so the downward sag is negated.
    private static Reading CamberAtMidspan(StageGridReading reading, Stage stage, double length_m, string? note) =>
        reading.Diagrams[stage].Deflection switch
        {
            StageDeflection.Computed computed            => DeflectionReading(
                                                                -computed.Downward_m[
                                                                    MidspanIndex(reading, reading.Diagrams[stage].Supports.Statics)] * 1000,
                                                                length_m, note),
            StageDeflection.NotComputed notComputed      => Reading.NotRun(StageGridCopy.NotSolved(notComputed.UnsolvedSections_m)),
            StageDeflection.NotChecked                  => Reading.NotApplicable(StageGridCopy.NoSlabsOnTheTruck)
        };

    /// The response's section closest to the midspan of the two supports.
    private static int MidspanIndex(StageGridReading reading, TwoSupports supports)
    {
        // The midspan is that of the supports, not of the member: supports at 0.3 m and 9.7 m give
        // 5.0 m. The nearest section wins, and of two equally near, the first. Sections_m must
        // hold at least one section, because MinBy over an empty range of ints throws.
        double midspan_m = (supports.Left_m + supports.Right_m) / 2;

        return Enumerable.Range(0, reading.Sections_m.Length)
                         .MinBy(i => Math.Abs(reading.Sections_m[i] - midspan_m));
    }

    /// The frequent deflection at a stage. Only the two final
    /// checks carry a value; an earlier stage has none to show, and says so.
    private static Reading FrequentAt(StageGridReading reading, Stage stage, double length_m) => stage switch
    {
        Stage.Transfer or Stage.Storage
                               or Stage.Transport
                               or Stage.Erection          => Reading.NotComputed(StageGridCopy.FrequentNotYet),
        Stage.FinalShort       => FrequentOf(reading.Frequent.FinalShort, length_m),
        Stage.FinalLong        => FrequentOf(reading.Frequent.FinalLong, length_m)
    };

    private static Reading FrequentBeforeARun(Stage stage) => stage switch
    {
        Stage.Transfer or Stage.Storage
                               or Stage.Transport
                               or Stage.Erection          => Reading.NotComputed(StageGridCopy.FrequentNotYet),
        Stage.FinalShort or Stage.FinalLong              => Reading.NotRun()
    };

    private static Reading FrequentOf(FrequentDeflection frequent, double length_m) => frequent switch
    {
        FrequentDeflection.Computed computed      => DeflectionReading(
                                                         computed.Total.Value.Millimeters, length_m, "no verdict",
                                                         "The frequent deflection has no limit; the sag and the movement after the finishes are checked in Final long."),
        FrequentDeflection.NoFrequentCombination  => Reading.NotComputed("No load has a frequent value."),
        FrequentDeflection.NotComputed notComputed => Reading.NotRun(StageGridCopy.NotSolved(notComputed.UnsolvedSections_m))
    };

    private static string CamberText(double up_mm, double length_m) =>
        !CamberReach.IsBeyond(up_mm, length_m) ? PrecastElementCopy.Camber(up_mm) : "beyond L/50";

    private static Reading DeflectionReading(double up_mm, double length_m, string? note, string? tooltip = null) =>
        CamberReach.IsBeyond(up_mm, length_m)
            ? new Reading("beyond L/50", note,
                          "Beyond L/50 the deflection is outside what this calculation can state. The member fails before it gets there.")
              { IsBeyondReach = true }
            : new Reading(PrecastElementCopy.Camber(up_mm), note, tooltip);

    private static Reading CamberOf(NamedAgeDeformation? deformation, double length_m, string? note) => deformation switch
    {
        NamedAgeDeformation.Computed computed      => DeflectionReading(
                                                          computed.Camber.Total.Value.Millimeters, length_m, note),
        // The cells state their deformation's own verdict:
        NamedAgeDeformation.NotComputed notComputed => Reading.NotRun(StageGridCopy.NotSolved(notComputed.UnsolvedSections_m)),
        NamedAgeDeformation.NoLoadStartsInErection => Reading.NotApplicable(StageGridCopy.NoLoadStartsInErection)
    };

    private static double Millimetres(NamedAgeDeformation.Computed computed) =>
        computed.Camber.Total.Value.Millimeters;

    private LoadEditorViewModel? _loadEditor;

    public LoadEditorViewModel? LoadEditor
    {
        get => _loadEditor;
        private set
        {
            // IsLoadEditorOpen is derived from LoadEditor, so it is raised on every set, even when
            // the editor did not change.
            _ = this.RaiseAndSetIfChanged(ref _loadEditor, value);
            this.RaisePropertyChanged(nameof(IsLoadEditorOpen));
        }
    }

    // settable so an OnPopoverClosed rebinding never throws where there is
    // no load editor to close: set true does nothing
    public bool IsLoadEditorOpen
    {
        get => LoadEditor is not null;
        set { if (!value) { CloseLoadEditor(); } }
    }

    /// "Joint grout", the name of the joint-grout row's bar.
    public static string JointGroutName => "Joint grout";
    public static string ToppingWeightName => "Structural topping";
    public static string ToppingWeightActs => LoadCopy.ToppingWeightActs;
    public static string ToppingWeightUnit => "kN/m wet";
    public static string JointGroutActs => LoadCopy.JointGroutActs;

    /// "Self-weight", the name the bar carries declaration or not.
    public static string SelfWeightName => "Self-weight";
    public static string SelfWeightCategory => "G";
    public static string SelfWeightActs => LoadCopy.SelfWeightActs;

    /// The self-weight bar runs the member's whole life, from transfer.
    public static StageBar SelfWeightBar { get; } = StageBar.StartingIn(Stage.Transfer);

    /// The joint-grout bar runs from final short to the end of the working
    /// life.
    public static StageBar JointGroutBar { get; } = StageBar.StartingIn(Stage.FinalShort);

    /// The structural topping's bar runs from erection to the end of the
    /// working life.
    public static StageBar ToppingWeightBar { get; } = StageBar.StartingIn(Stage.Erection);

    /// The member's own typed self-weight in kN/m, or null for the run's
    /// figure.
    public double? TypedSelfWeight
    {
        get => _typedSelfWeight;
        set
        {
            // With no member, the value is not taken at all, and no change is raised.
            if (Equals(value, _typedSelfWeight) || Member is not { } member)
            {
                return;
            }

            // The refused value is raised first so that the reset below counts as a change. A
            // binding that showed the typed text is then told to show the member's weight again.
            // Setting the old value straight back would raise nothing, and the cell would keep the
            // refused text.
            _ = this.RaiseAndSetIfChanged(ref _typedSelfWeight, value);

            // Null passes and clears the typed weight. Zero, negative, NaN and infinite values are
            // refused.
            if (value is { } n && !(double.IsFinite(n) && n > 0))
            {
                // A weight that is not a finite positive number is refused,
                // and the cell goes back to the member's own.
                _ = this.RaiseAndSetIfChanged(ref _typedSelfWeight, member.TypedSelfWeight_kNPerM);

                return;
            }

            // The figure uses the invariant culture and up to three decimals. For example,
            // 12.34567 reads "12.346 kN/m" and 12 reads "12 kN/m", whatever the machine's locale.
            _store.Edit(value is { } weight
                            ? EditDescriptors.SetPrecastMemberSelfWeight(
                                  member.Name,
                                  weight.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " kN/m")
                            : EditDescriptors.ClearPrecastMemberSelfWeight(member.Name),
                    current => current.Find(MemberId) is { } found
                                   ? current.With(found.WithTypedSelfWeight(value))
                                   : current);
        }
    }
    public static string SelfWeightTypeOver => "own, kN/m";

    private void RenderSelfWeight()
    {
        if (_reading is not { } reading)
        {
            SelfWeightFigure  = "not run";
            SelfWeightUnit    = "";
            SelfWeightAbsence = "The self-weight comes from the run: it shows once the member runs.";
        }
        else
        {
            SelfWeightFigure  = LoadCopy.SelfWeightFigure(reading.SelfWeight);
            SelfWeightUnit    = LoadCopy.SelfWeightUnit(reading.SelfWeight);
            SelfWeightAbsence = null;
        }

        SelfWeightSource      = Member is { } sourced ? LoadCopy.SelfWeightSource(sourced.SelfWeightOrigin()) : "";
        SelfWeightSourceParts = Member is { } parted
                                    ? LoadCopy.SelfWeightSourceParts(parted.SelfWeightOrigin())
                                    : ImmutableArray<TextPart>.Empty;
        SelfWeightNote        = Member is { Section.Kind.LaysJointConcrete: true } jointed
                                    ? LoadCopy.SelfWeightNote(jointed.SelfWeightOrigin())
                                    : null;

        // The joint-grout figures show only when the run produced a grout weight; otherwise they
        // are all cleared.
        if (_reading?.JointGrout is { } grout && Member is { } grouted)
        {
            JointGroutFigure = LoadCopy.SelfWeightFigure(grout);
            JointGroutUnit   = LoadCopy.SelfWeightUnit(grout);
            JointGroutSource = LoadCopy.JointGroutSource(grouted.SelfWeightOrigin(), grout);
        }
        else
        {
            JointGroutFigure = null;
            JointGroutUnit   = "";
            JointGroutSource = null;
        }

        JointGroutSourceParts = _reading?.JointGrout is { } laid && Member is { } laying
                                    ? LoadCopy.JointGroutSourceParts(laying.SelfWeightOrigin(), laid)
                                    : ImmutableArray<TextPart>.Empty;

        // This writes the backing field and raises under TypedSelfWeight's name, bypassing the
        // setter. Showing the member's weight therefore never sends an edit to the store.
        _ = this.RaiseAndSetIfChanged(ref _typedSelfWeight, Member?.TypedSelfWeight_kNPerM, nameof(TypedSelfWeight));

        // A topped member not yet run says so; a member without a topping
        // shows no bar at all.
        (ToppingWeightFigure, ToppingWeightSourceParts) = (_reading?.Topping, Member?.Topping) switch
        {
            ({ } weight, { } topping) => (LoadCopy.ToppingWeightFigure(weight),
                                          LoadCopy.ToppingWeightSourceParts(weight, topping.Mesh is not null)),
            (null, { })               => ("not run", ImmutableArray<TextPart>.Empty),
            _                         => (null, ImmutableArray<TextPart>.Empty)
        };
    }

    /// The load rows, rebuilt only when the loads or whether the transport
    /// is checked have changed.
    private void RenderLoads(PrecastMember member)
    {
        // The rows are rebuilt when the loads list is a different instance (compared by
        // reference), or when the transport flips between checked and not. Other transport
        // changes, such as the dynamic factor, keep the rows. The first call always rebuilds,
        // since nothing has been recorded yet.
        if (ReferenceEquals(member.Loads, _shownLoads)
            && (member.Stages.Transport is PrecastTransport.Checked) == (_shownTransport is PrecastTransport.Checked))
        {
            return;
        }

        _shownLoads     = member.Loads;
        _shownTransport = member.Stages.Transport;

        LoadRows = [.. member.Loads.Select(load => new LoadRowViewModel(load, member.Stages.Transport, this))];
    }

    /// <summary>
    /// Only for a stage whose cell in that row is an ageing cell; a not-applicable cell there
    /// throws InvalidCastException.
    /// </summary>
    internal static AgeingCellViewModel Cell(System.Collections.Immutable.ImmutableArray<StageGridCellViewModel> row, Stage stage) =>
        (AgeingCellViewModel)row[(int)stage];
}
