/*
 * Shows the reinforcing steel material page. The chosen grade and the hardening flag live in the
 * Steel slice of a shared StateStore, reached through a ScalarSliceBinder, and most displayed
 * values are reactive projections of them. The partial factor γs comes from the design code in
 * state and feeds the design strength, yield strain, compressive strength, popups and chart.
 * Source labels pair the grade with what the grade catalog publishes for it, and they refresh when
 * the library reports stale provenance. Grade picks are dispatched as throttled state edits, and
 * the stress-strain chart is rebuilt after grade, hardening or γs changes. Subscriptions and child
 * view models are collected in one CompositeDisposable that Dispose releases.
 */
using System.Diagnostics.CodeAnalysis;
using ZalroNo.Desktop.Notifications;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Projections;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.UI.Models;
using UnitsNet;

namespace ZalroNo.Section.Core.ViewModels.Materials;

public partial class SteelViewModel : RoutableViewModelBase, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly IToastService _toastService;
    private readonly SteelGradeService _steelGradeService;
    private readonly ReinforcementGradeCatalog _gradeCatalog;
    /// <summary>
    /// Lens onto AppState.Steel: it reads the slice, writes it back with a `with` copy, and
    /// dispatches edits; it is disposed through _subscriptions.
    /// </summary>
    private readonly ScalarSliceBinder<SteelState> _binder;

    /// <summary>
    /// Mirrors Steel.Grade; it has no edit path, so grade changes go through SelectGrade and the
    /// binder's Dispatch.
    /// </summary>
    private readonly ReadOnlyScalarField<ReinforcementGrade> _selectedGrade;
    private readonly ScalarField<bool> _includeHardening;

    public GradePickerViewModel GradePicker { get; }
    public GradeLibraryStatus LibraryStatus { get; }

    public ReinforcementGrade SelectedGrade => _selectedGrade.Value;

    public bool IncludeHardening
    {
        get => _includeHardening.Value;
        set => _includeHardening.Edit(value);
    }

    /// <summary>
    /// Library entry whose definition matches the current grade, or whatever FindCustomByDefinition
    /// returns when none matches; it is set both from the grade stream and by the picker's
    /// RememberDefinition callback.
    /// </summary>
    [Reactive]
    private SteelLibraryGrade _selectedCustomGradeDefinition;

    public CustomSteelGradeEditorViewModel GradeEditor { get; }

    [ObservableAsProperty]
    private double _fykValue;
    [ObservableAsProperty]
    private double _fydValue;
    [ObservableAsProperty]
    private SteelCompressiveStrength _compressiveStrength;
    [ObservableAsProperty]
    private double _esValue;
    [ObservableAsProperty]
    private double _gammaSValue;
    /// <summary>
    /// Owns every subscription and disposable child created in the constructor; releasing it tears
    /// down the whole page.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    [ObservableAsProperty]
    private double _yieldStrainPermille;
    [ObservableAsProperty]
    private string _ductilityDescription = "";
    [ObservableAsProperty]
    private string _fractureStrainDisplay = "";
    [ObservableAsProperty]
    private string _hardeningRatioDisplay = "";
    [Reactive]
    private ChartSpec _stressStrainChart = ChartSpec.Empty;
    [Reactive]
    private string _stressStrainModelRefusal = "";
    [ObservableAsProperty]
    private MaterialStandardTable _propertiesTable = MaterialStandardTables.Ec2Reinforcement;
    [ObservableAsProperty]
    private MaterialStandardTable _ductilityTable = MaterialStandardTables.Ec2Reinforcement;
    [ObservableAsProperty]
    private string _esSourceLabel = "";
    [ObservableAsProperty]
    private string _fractureStrainSourceLabel = "";
    [ObservableAsProperty]
    private string _hardeningRatioSourceLabel = "";
    [ObservableAsProperty]
    private string _fykSourceLabel = "";
    [ObservableAsProperty]
    private string _annexCScopeNote = "";
    [ObservableAsProperty]
    private string _gradeDescription = "";
    [ObservableAsProperty]
    private string _bondDescription = "";
    [ObservableAsProperty]
    private string _bondCoefficientDisplay = "";
    [ObservableAsProperty]
    private string _bondReference = "";
    [ObservableAsProperty]
    private PopupContent _fydPopupContent = PopupContent.Empty;
    [ObservableAsProperty]
    private PopupContent _epsYPopupContent = PopupContent.Empty;

    /// <summary>
    /// Used both as the clause text and as the band table label for the fracture strain and
    /// hardening ratio rows.
    /// </summary>
    private const string TableC1 = "EC2 Table C.1";

    public SteelViewModel(IScreen hostScreen, StateStore stateStore, SteelGradeService steelGradeService,
        ReinforcementGradeCatalog gradeCatalog, IToastService toastService, IScheduler? scheduler = null) : base(
        hostScreen,
        "steel")
    {
        _stateStore = stateStore;
        _steelGradeService = steelGradeService;
        _gradeCatalog = gradeCatalog;
        _toastService = toastService;
        // The banner factory reads the steel service's fault, save and refused-entry state at each
        // call, so it reflects the current library condition; the trailing list is always empty
        // here.
        LibraryStatus = new GradeLibraryStatus(gradeCatalog, steelGradeService, toastService,
            () => GradeLibraryBanner.For(steelGradeService.FileFault, steelGradeService.SavesAreNotLanding,
                steelGradeService.RefusedEntries, []));
        _subscriptions.Add(LibraryStatus);

        // When a scheduler is injected it serves as both main and background scheduler, so
        // throttling and marshalling run on that one scheduler.
        var mainScheduler = scheduler ?? RxSchedulers.MainThreadScheduler;
        var backgroundScheduler = scheduler ?? RxSchedulers.TaskpoolScheduler;

        _binder = ScalarSliceBinder.For(
            stateStore,
            s => s.Steel,
            (s, st) => s with {Steel = st},
            this,
            mainScheduler);
        _subscriptions.Add(_binder);

        _selectedGrade = _binder.ReadOnly("SelectedGrade", st => st.Grade);

        // Edits are sent with DispatchMode.Immediate, so toggling hardening reaches state at once,
        // unlike grade picks, which are throttled.
        _includeHardening = _binder.Value(
            "IncludeHardening",
            (_, to) => EditDescriptors.SetIncludeSteelHardening(to),
            DispatchMode.Immediate,
            st => st.IncludeHardening,
            (st, v) => st with {IncludeHardening = v});

        GradeEditor = new CustomSteelGradeEditorViewModel(steelGradeService, gradeCatalog, toastService);
        _subscriptions.Add(GradeEditor);

        // Seeds the matching library entry from the grade already in state before the picker is
        // built and before the grade stream below starts.
        SelectedCustomGradeDefinition = _steelGradeService.FindCustomByDefinition(SelectedGrade);

        // Routes picker selections to OnGradePickerGradeSelected, direct library selections to
        // SelectGrade, and lets the picker follow the project grade from the slice stream.
        GradePicker = new ReinforcementGradeWiring.WithEntryPointer
        {
            Catalog = gradeCatalog,
            Editor = GradeEditor,
            Library = _steelGradeService,
            Toasts = _toastService,
            ProjectGrade = _binder.Slice.Select(st => st.Grade),
            Refusals = stateStore.Refusals,
            MainScheduler = mainScheduler,
            Pick = OnGradePickerGradeSelected,
            OffersQuickAccess = true,
            RememberDefinition = entry => SelectedCustomGradeDefinition = entry,
            SelectDirectly = SelectGrade,
            ProjectGradeNow = () => SelectedGrade
        }.Build(_subscriptions);

        // Keeps the remembered library entry in step with the grade whenever the slice changes,
        // not only after a picker choice; DistinctUntilChanged skips reassigning the same entry.
        _binder.Slice
            .Select(st => _steelGradeService.FindCustomByDefinition(st.Grade))
            .DistinctUntilChanged()
            .ObserveOn(mainScheduler)
            .Subscribe(entry => SelectedCustomGradeDefinition = entry)
            .DisposeWith(_subscriptions);

        // DistinctUntilChanged limits design-code construction to real design-code changes, and
        // Publish().RefCount() shares one upstream subscription among the many consumers of γs
        // below.
        IObservable<double> gammaS = stateStore.State
            .Select(s => s.DesignCode)
            .DistinctUntilChanged()
            .Select(GammaSteelOf)
            .ObserveOn(mainScheduler)
            .Publish()
            .RefCount();

        _fykValueHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .Select(g => g.Fyk_MPa)
            .ToProperty(this, x => x.FykValue);

        // CombineLatest stays silent until both the grade and γs have produced a value, then
        // recomputes on a change to either.
        _fydValueHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .CombineLatest(gammaS, (g, gs) => (g, gs))
            .Select(t => MaterialExprs.Fyd(t.g.Fyk_MPa.Megapascals(), t.gs).Value.Megapascals)
            .ToProperty(this, x => x.FydValue);

        // Also depends on the cold-worked compression source setting. This is the only ToProperty
        // helper that is added to _subscriptions explicitly.
        _compressiveStrengthHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .CombineLatest(gammaS,
                stateStore.State.Select(static s => s.DesignCheckSettings.ColdWorkedCompressionSource)
                    .DistinctUntilChanged().ObserveOn(mainScheduler),
                SteelCompressiveStrength.For)
            .ToProperty(this, x => x.CompressiveStrength)
            .DisposeWith(_subscriptions);

        _esValueHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .Select(g => g.Es_GPa.Value)
            .ToProperty(this, x => x.EsValue);

        _gammaSValueHelper = gammaS
            .ToProperty(this, x => x.GammaSValue);

        _ductilityDescriptionHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .Select(g => GradeWording.DuctilityShort(g.Ductility))
            .ToProperty(this, x => x.DuctilityDescription);

        _fractureStrainDisplayHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .Select(g => GradeWording.FractureStrainRow(g.EpsilonUk_Percent))
            .ToProperty(this, x => x.FractureStrainDisplay);

        _hardeningRatioDisplayHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .Select(g => GradeWording.HardeningRatioRow(g.HardeningRatio))
            .ToProperty(this, x => x.HardeningRatioDisplay);

        // The CombineLatest with ProvenanceStale re-runs the catalog lookup for the same grade
        // whenever the library signals that published data may have changed. Replay(1).RefCount()
        // shares one lookup, and late subscribers get the latest pair.
        IObservable<(ReinforcementGrade Grade, ImmutableList<GradeChoice> Published)> grade =
            this.WhenAnyValue(x => x.SelectedGrade)
                .CombineLatest(LibraryStatus.ProvenanceStale,
                    (grade, _) =>
                        grade) // provenance depends on the grade AND on what the catalog now says about it
                .Select(grade => (grade, _gradeCatalog.PublishedAs(grade.Name)))
                .Replay(1)
                .RefCount();

        // Adds the reinforcement properties table from the published choices and a Table C.1
        // ductility band table from εuk and the hardening ratio, replayed so that each label below
        // reads the same tuple.
        IObservable<(ReinforcementGrade Grade, ImmutableList<GradeChoice> Published, MaterialStandardTable
            PropertiesTable, MaterialStandardTable DuctilityTable)> source = grade
                .Select(t => (t.Grade, t.Published,
                    PropertiesTable: MaterialStandardTables.ForReinforcement(t.Published),
                    DuctilityTable: MaterialStandardTables.ForDuctilityBand(t.Grade.EpsilonUk_Percent,
                        t.Grade.HardeningRatio, TableC1)))
                .Replay(1)
                .RefCount();

        _propertiesTableHelper = source.Select(b => b.PropertiesTable)
            .ToProperty(this, x => x.PropertiesTable);

        _ductilityTableHelper = source.Select(b => b.DuctilityTable)
            .ToProperty(this, x => x.DuctilityTable);

        // Es is cited to its EC2 clause with the properties table badge, while the fracture strain
        // and hardening ratio rows use Table C.1 with the ductility table badge.
        _esSourceLabelHelper = source
            .Select(b => Provenance(b.Grade.Es_GPa, "EC2 §3.2.7(4)", b.Published, b.PropertiesTable.Badge))
            .ToProperty(this, x => x.EsSourceLabel);

        _fractureStrainSourceLabelHelper = source
            .Select(b => Bounded(b.Grade.EpsilonUk_Percent, TableC1, b.Published, b.DuctilityTable.Badge))
            .ToProperty(this, x => x.FractureStrainSourceLabel);

        _hardeningRatioSourceLabelHelper = source
            .Select(b => Bounded(b.Grade.HardeningRatio, TableC1, b.Published, b.DuctilityTable.Badge))
            .ToProperty(this, x => x.HardeningRatioSourceLabel);

        // DistinctUntilChanged suppresses repeat notifications when a provenance refresh produces
        // the same text.
        _fykSourceLabelHelper = grade
            .Select(t => MaterialProvenanceCopy.OfGrade(t.Published))
            .DistinctUntilChanged()
            .ToProperty(this, x => x.FykSourceLabel);

        _gradeDescriptionHelper = grade
            .Select(t => MaterialProvenanceCopy.GradeLine(t.Grade.Name, t.Grade.Description, t.Published))
            .DistinctUntilChanged()
            .ToProperty(this, x => x.GradeDescription);

        _bondDescriptionHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .Select(g => BondTypeCopy.Row(g.Bond))
            .ToProperty(this, x => x.BondDescription);

        // Combines the grade's bond type with the profiled bar bond source setting; equal
        // conditions in a row, by BondCondition's equality, are dropped. The shared replay feeds
        // both the coefficient row and its reference.
        IObservable<BondCondition> bondCondition = this
            .WhenAnyValue(x => x.SelectedGrade)
            .CombineLatest(
                stateStore.State.Select(static s => s.DesignCheckSettings.ProfiledBarBondSource)
                    .DistinctUntilChanged(),
                (grade, source) => new BondCondition(grade.Bond, source))
            .DistinctUntilChanged()
            .ObserveOn(mainScheduler)
            .Replay(1)
            .RefCount();

        _bondCoefficientDisplayHelper = bondCondition
            .Select(BondCoefficientCopy.Row)
            .ToProperty(this, x => x.BondCoefficientDisplay);

        _bondReferenceHelper = bondCondition
            .Select(BondCoefficientCopy.Reference)
            .ToProperty(this, x => x.BondReference);

        _annexCScopeNoteHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .Select(AnnexCScopeCopy.For)
            .ToProperty(this, x => x.AnnexCScopeNote);

        // Computed through SteelPopupBuilder with γs, so the yield strain uses the same inputs as
        // the εy popup.
        _yieldStrainPermilleHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .CombineLatest(gammaS, (g, gs) => SteelPopupBuilder.YieldStrain(g, gs).Value)
            .ToProperty(this, x => x.YieldStrainPermille);

        _fydPopupContentHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .CombineLatest(gammaS, (g, gs) => (g, gs))
            .Select(t => SteelPopupBuilder.BuildFyd(t.g, t.gs))
            .ToProperty(this, x => x.FydPopupContent);

        _epsYPopupContentHelper = this
            .WhenAnyValue(x => x.SelectedGrade)
            .CombineLatest(gammaS, (g, gs) => (g, gs))
            .Select(t => SteelPopupBuilder.BuildEpsY(t.g, t.gs))
            .ToProperty(this, x => x.EpsYPopupContent);

        // Builds the chart synchronously, so it is populated before the throttled stream below
        // first emits.
        UpdateStressStrainChart();

        // A 50 ms throttle merges bursts of grade or hardening changes into one rebuild, and
        // ObserveOn brings the rebuild back to the main scheduler, where the chart properties are
        // set.
        this.WhenAnyValue(x => x.SelectedGrade, x => x.IncludeHardening)
            .Throttle(TimeSpan.FromMilliseconds(50), backgroundScheduler)
            .ObserveOn(mainScheduler)
            .Subscribe(_ => UpdateStressStrainChart())
            .DisposeWith(_subscriptions);
        // Skip(1) drops γs's initial value, which the synchronous build above already used; gammaS
        // is already observed on the main scheduler.
        gammaS.Skip(1).Subscribe(_ => UpdateStressStrainChart()).DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Picker ids that the catalog cannot resolve to a definition are ignored without a dispatch.
    /// </summary>
    private void OnGradePickerGradeSelected(GradeChoice choice)
    {
        if (_gradeCatalog.Definition(choice.Id) is not { } definition) return;

        SelectGrade(definition);
    }

    /// <summary>
    /// A single throttled dispatch writes the grade into the Steel slice and its name into
    /// Reinforcement.DefaultSteelGrade, so both change in the same state update.
    /// </summary>
    private void SelectGrade(SteelLibraryGrade definition)
    {
        if (definition is null) return;

        var grade = definition.Grade;
        _binder.Dispatch(
            EditDescriptors.SetReinforcementSteelGrade(grade.Name),
            DispatchMode.Throttled,
            s => s with {Steel = s.Steel with {Grade = grade}, Reinforcement = s.Reinforcement with {DefaultSteelGrade = grade.Name}});
    }

    /// <summary>
    /// Reads the current store state and current γs instead of stream values, so a rebuild
    /// triggered by any stream sees the latest design code and settings. A null ULS model, when no
    /// inclined-branch end can be tabulated, yields a refusal message and an empty chart; otherwise
    /// the refusal text is cleared.
    /// </summary>
    private void UpdateStressStrainChart()
    {
        var appState = _stateStore.CurrentState;
        var gammaS = CurrentGammaSteel();
        var model = SectionGeometryBuilder.SteelUlsModelFor(SelectedGrade, IncludeHardening,
            appState.DesignCode.CreateDesignCode().NationalAnnex.InclinedBranchStrainLimit);
        StressStrainModelRefusal = model is null ? InclinedBranchCopy.NoTabulatedBranchEnd(SelectedGrade.Name) : "";
        StressStrainChart = model is null
            ? ChartSpec.Empty
            : SteelStressStrainChart.For(SelectedGrade, gammaS,
                StandardMaterials.Reinforcement.Create(model, appState.DesignCheckSettings.ColdWorkedCompressionSource, gammaS)
                    .StressStrainProfile);
    }

    private double CurrentGammaSteel() => GammaSteelOf(_stateStore.CurrentState.DesignCode);

    /// <summary>
    /// A new design code object is created from state on each call, and γs is taken from its
    /// national annex.
    /// </summary>
    private static double GammaSteelOf(Section.Core.State.DesignCodeState designCode) =>
        designCode.CreateDesignCode().NationalAnnex.GammaSteel;

    /// <summary>
    /// For εuk and the hardening ratio, whose bound is stated in the value itself; it differs from
    /// Provenance only in which MaterialProvenanceCopy formatter it calls.
    /// </summary>
    internal static string Bounded(MaterialValue<double> quantity, string clause, IReadOnlyList<GradeChoice> published, string band)
    {
        return MaterialProvenanceCopy.OfBoundStatedInTheValue(quantity, clause, band, MaterialProvenanceCopy.StatesItsOwnDocument(published));
    }

    internal static string Provenance(
        MaterialValue<double> quantity,
        string clause,
        IReadOnlyList<GradeChoice> published,
        string band) =>
        MaterialProvenanceCopy.Of(quantity, clause, band, MaterialProvenanceCopy.StatesItsOwnDocument(published));

    /// <summary>
    /// Disposes the binder, the library status, the grade editor, the picker wiring and all stream
    /// subscriptions held in _subscriptions.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
