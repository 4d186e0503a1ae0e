/*
 * Wires the prestressing editor to the shared state store so the state stays the single source of
 * truth. Scalar binders turn slices of the application state into two-way properties and send each
 * edit back as a descriptor-tagged dispatch. Row binders mirror the discrete strands and the load
 * combinations into row view models, and child view models cover strand cover, placement checks
 * and the pattern library. Read-only properties are derived from the state and marshalled to the
 * main scheduler. Loss results from the section provider are throttled, projected on the
 * background scheduler and split into one projection and seven popups. Every subscription and
 * child kept here goes into one disposable bag.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.UI.Models;
using DynamicData;
using DynamicData.Binding;
using DynamicData.PLinq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using StrandRowViewModel = ZalroNo.Section.Core.ViewModels.Strands.StrandRowViewModel;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

public partial class PrestressingViewModel
    : ValidatableViewModelBase, IStrandRowEdits, IStrandPatternHost, IDisposable
{
    /// <summary>
    /// Collects the binders, child view models and subscriptions created in the constructor so they
    /// can be released together when the view model is disposed.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Added to the subscription bag after the strand rows are bound, so it completes and is
    /// released together with the rest.
    /// </summary>
    private readonly Subject<ReinforcementPlacementRejection> _placementRejected = new();
    /// <summary>
    /// Starting value of the remembered duct diameter, held until the duct diameter subscription in
    /// the constructor sees the first tendon system from the state.
    /// </summary>
    private double _ductDiameterShadow = 80;
    /// <summary>
    /// Starting value of the remembered strength at transfer, held in the same way until the
    /// transfer-basis subscription sees the state.
    /// </summary>
    private double _strengthAtTransferShadow = 30;

    /// <summary>
    /// Each generated property reads the field's initial value here until its helper, assigned in
    /// the constructor, produces a value.
    /// </summary>
    [ObservableAsProperty] private string _strandCountValidationMessage = string.Empty;
    /// <summary>
    /// Loss results arrive throttled, so the loss projection stays at Empty until the first
    /// throttled result has been projected.
    /// </summary>
    [ObservableAsProperty] private PrestressLossProjection _lossProjection = PrestressLossProjection.Empty;
    /// <summary>
    /// The seven popup fields start empty and are later filled from the same shared loss pipeline
    /// as the projection.
    /// </summary>
    [ObservableAsProperty] private PopupContent _sigmaP0PopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _elasticLossPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _sigmaPm0PopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _timeDependentPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _sigmaPmInfinityPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _percentLossPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _toppingShrinkagePopupContent = PopupContent.Empty;
    /// <summary>
    /// Set from the placement feedback's global message, which is computed on the background
    /// scheduler.
    /// </summary>
    [ObservableAsProperty] private string _placementValidationMessage = string.Empty;
    /// <summary>
    /// Starts at the known grade names, and the same list is passed to ToProperty as its initial
    /// value.
    /// </summary>
    [ObservableAsProperty] private IReadOnlyList<string> _gradeNames = KnownGradeNames;

    /// <summary>
    /// The order below matters: each binder exists before its properties are bound, and Strands is
    /// assigned before anything reads it.
    /// </summary>
    public PrestressingViewModel(
        IScreen hostScreen,
        StateStore stateStore,
        ILoadCaseSelectionService loadCaseSelection,
        ICoverAdequacyService coverAdequacyService,
        IReinforcementValidityProvider validityProvider,
        StrandPatternLibraryService patternLibrary,
        IFileDialogService fileDialogs,
        ICoordinateConventionSource coordinateConvention,
        IConcreteSectionProvider sectionProvider,
        IToastService toastService,
        IScheduler? scheduler = null,
        StrandPatternUsageService? patternUsage = null)
        : base(hostScreen, "prestressing")
    {
        // Only the services that later methods use are stored in fields; the rest are handed
        // straight to binders or child view models.
        _stateStore = stateStore;
        _coverAdequacyService = coverAdequacyService;
        _patternLibrary = patternLibrary;
        _patternUsage = patternUsage;
        _toastService = toastService;
        // A single injected scheduler replaces both the main-thread and the task-pool scheduler,
        // so all work then runs on that one scheduler.
        _mainScheduler = scheduler ?? RxSchedulers.MainThreadScheduler;
        var background = scheduler ?? RxSchedulers.TaskpoolScheduler;

        // Binds the Prestressing slice. Its getter reads the slice, and its setter writes back a
        // new state with the slice replaced, so edits stay immutable.
        _binder = ScalarSliceBinder.For(stateStore, static s => s.Prestressing, static (s, p) => s with { Prestressing = p }, this, _mainScheduler);
        // The binder owns its own subscriptions, so disposing the bag releases them.
        _subscriptions.Add(_binder);

        // Each bound value takes a name, an edit descriptor built from the new value (the old
        // value is ignored), a dispatch mode and a getter and setter on the slice. Choice-like
        // fields use Immediate mode, and typed numbers use Throttled.
        _strandGrade = _binder.Value<string>(
            nameof(StrandGrade),
            (_, to) => EditDescriptors.SetStrandGrade(to),
            mode: DispatchMode.Immediate,
            get: p => p.StrandGrade,
            set: (p, v) => p with { StrandGrade = v });

        // The default area and the diameter go through helper methods, not direct record members,
        // because they live on the discrete strand data.
        _defaultStrandArea = _binder.Value<double?>(
            nameof(DefaultStrandArea),
            (_, to) => EditDescriptors.EditDefaultStrandArea(to),
            mode: DispatchMode.Throttled,
            get: DiscreteDefaultAreaOf,
            set: WithDiscreteDefaultArea);

        _individualStrandDiameter = _binder.Value<double?>(
            nameof(IndividualStrandDiameter),
            (_, to) => EditDescriptors.EditIndividualStrandDiameter(to),
            mode: DispatchMode.Throttled,
            get: DiscreteDiameterOf,
            set: WithDiscreteDiameter);

        _defaultInitialStress = _binder.Double(
            nameof(DefaultInitialStress),
            (_, to) => EditDescriptors.EditDefaultInitialStress(to),
            mode: DispatchMode.Throttled,
            get: p => p.DefaultInitialStress_MPa,
            set: (p, v) => p with { DefaultInitialStress_MPa = v });

        _distanceFromMemberEnd = _binder.Value<double?>(
            nameof(DistanceFromMemberEnd),
            (_, to) => EditDescriptors.EditDistanceFromMemberEnd(to),
            mode: DispatchMode.Throttled,
            get: p => p.DistanceFromMemberEnd_mm,
            set: (p, v) => p with { DistanceFromMemberEnd_mm = v });

        _releaseTensileStrength = _binder.Value<double?>(
            nameof(ReleaseTensileStrength),
            (_, to) => EditDescriptors.EditReleaseTensileStrength(to),
            mode: DispatchMode.Throttled,
            get: p => p.ReleaseTensileStrength_MPa,
            set: (p, v) => p with { ReleaseTensileStrength_MPa = v });

        // Age at transfer is nested inside TransferBasis, so the setter rebuilds TransferBasis
        // with only the age changed.
        _ageAtTransfer = _binder.Double(
            nameof(AgeAtTransfer),
            (_, to) => EditDescriptors.EditAgeAtTransfer(to),
            mode: DispatchMode.Throttled,
            get: p => p.TransferBasis.AgeAtTransfer_days,
            set: (p, v) => p with { TransferBasis = p.TransferBasis with { AgeAtTransfer_days = v } });

        // Editing the strength rebuilds TransferBasis and keeps both the current by-strength flag
        // and the current age, so changing only the number does not switch the basis.
        _strengthAtTransfer = _binder.Double(
            nameof(StrengthAtTransfer),
            (_, to) => EditDescriptors.EditStrengthAtTransfer(to),
            mode: DispatchMode.Throttled,
            get: StrengthAtTransferFor,
            set: (p, v) => p with { TransferBasis = ComposeTransfer(p.TransferBasis is TransferBasis.ByStrength, v, p.TransferBasis.AgeAtTransfer_days) });

        // Switching the basis goes through WithTransferByStrength and not a plain record copy, so
        // the helper decides which value the new basis carries.
        _isTransferByStrength = _binder.Value<bool>(
            nameof(IsTransferByStrength),
            (_, to) => EditDescriptors.SetTransferBasis(to),
            mode: DispatchMode.Immediate,
            get: p => p.TransferBasis is TransferBasis.ByStrength,
            set: WithTransferByStrength);

        _relaxationClass = _binder.Value<RelaxationClass>(
            nameof(RelaxationClass),
            (_, to) => EditDescriptors.SetRelaxationClass(to),
            mode: DispatchMode.Immediate,
            get: p => p.RelaxationClass,
            set: (p, v) => p with { RelaxationClass = v });

        _strandRelease = _binder.Value<StrandRelease>(
            nameof(StrandRelease),
            (_, to) => EditDescriptors.SetStrandRelease(to),
            mode: DispatchMode.Immediate,
            get: p => p.StrandRelease,
            set: (p, v) => p with { StrandRelease = v });

        // A second binder on the DesignCheckSettings slice. Properties bound to it write to that
        // slice and never touch Prestressing.
        _designCheckSettingsBinder = ScalarSliceBinder.For(
            stateStore,
            static s => s.DesignCheckSettings,
            static (s, d) => s with { DesignCheckSettings = d },
            this,
            _mainScheduler);
        // Added to the bag like the first binder, so its subscriptions are also released on
        // dispose.
        _subscriptions.Add(_designCheckSettingsBinder);

        // Although shown on the prestressing page, this switch is stored in the design check
        // settings and not in the prestressing state.
        _allowTransferCompressionIncrease = _designCheckSettingsBinder.Value<bool>(
            nameof(AllowTransferCompressionIncrease),
            (_, to) => EditDescriptors.SwitchTransferCompressionIncrease(to),
            mode: DispatchMode.Immediate,
            get: p => p.AllowPretensionedTransferCompressionIncrease,
            set: static (p, v) => p with { AllowPretensionedTransferCompressionIncrease = v });

        // The setter decomposes the current system to keep its kind and replaces only the
        // diameter. For example, a post-tensioned system stays post-tensioned when 80 becomes 90.
        _ductDiameter = _binder.Double(
            nameof(DuctDiameter),
            (_, to) => EditDescriptors.EditDuctDiameter(to),
            mode: DispatchMode.Throttled,
            get: DuctDiameterFor,
            set: (p, v) => p with { System = ComposeSystem(DecomposeSystem(p.System).Kind, v) });

        // Changing the kind goes through WithSystem, which composes a new system from the chosen
        // kind.
        _systemType = _binder.Value<TendonSystemKind>(
            nameof(SystemType),
            (_, to) => EditDescriptors.SetTendonSystem(to),
            mode: DispatchMode.Immediate,
            get: p => DecomposeSystem(p.System).Kind,
            set: WithSystem);

        // Each manual loss setter keeps the manual flag and the other loss as they are in the
        // state. Editing elastic loss reads the time-dependent value through its own getter and
        // writes both back together.
        _manualElasticLoss = _binder.Double(
            nameof(ManualElasticLoss),
            (_, to) => EditDescriptors.EditManualElasticLoss(to),
            mode: DispatchMode.Throttled,
            get: ManualElasticLossFor,
            set: (p, v) => p with { Losses = ComposeLosses(DecomposeLosses(p.Losses).Manual, v, ManualTimeDependentLossFor(p)) });

        // Mirrors the elastic-loss setter, reading the current elastic loss so the two values are
        // always written back as a pair.
        _manualTimeDependentLoss = _binder.Double(
            nameof(ManualTimeDependentLoss),
            (_, to) => EditDescriptors.EditManualTimeDependentLoss(to),
            mode: DispatchMode.Throttled,
            get: ManualTimeDependentLossFor,
            set: (p, v) => p with { Losses = ComposeLosses(DecomposeLosses(p.Losses).Manual, ManualElasticLossFor(p), v) });

        // Switching between manual and computed losses goes through WithManualLosses, not a plain
        // record copy.
        _isManualLoss = _binder.Value<bool>(
            nameof(IsManualLoss),
            (_, to) => EditDescriptors.SetLossDetermination(to),
            mode: DispatchMode.Immediate,
            get: p => DecomposeLosses(p.Losses).Manual,
            set: WithManualLosses);

        // The remembered duct diameter, strength at transfer and manual losses follow the state,
        // so switching a mode away and back restores the last value shown.
        _binder.Slice
            .Select(static p => DecomposeSystem(p.System))
            .DistinctUntilChanged()
            .Subscribe(t => RememberDuctDiameter(t))
            .DisposeWith(_subscriptions);

        // DistinctUntilChanged on the decomposed transfer basis means RememberStrengthAtTransfer
        // runs only when the basis or its values actually change.
        _binder.Slice
            .Select(static p => DecomposeTransfer(p.TransferBasis))
            .DistinctUntilChanged()
            .Subscribe(t => RememberStrengthAtTransfer(t))
            .DisposeWith(_subscriptions);

        // Works the same way for losses: RememberManualLosses runs only on a changed
        // decomposition.
        _binder.Slice
            .Select(static p => DecomposeLosses(p.Losses))
            .DistinctUntilChanged()
            .Subscribe(t => RememberManualLosses(t))
            .DisposeWith(_subscriptions);

        // The first emitted tendon system is skipped, so IsPostTensioned is re-announced only when
        // the system changes after subscription, not for the value first read.
        _binder.Slice
            .Select(static p => DecomposeSystem(p.System).Kind)
            .DistinctUntilChanged()
            .Skip(1)
            .ObserveOn(_mainScheduler)
            .Subscribe(OnSystemChanged)
            .DisposeWith(_subscriptions);

        // Cover is built from the store and the cover service and runs on the main scheduler. It
        // is added to the bag so it is disposed with this view model.
        Cover = new StrandCoverViewModel(
            stateStore,
            coverAdequacyService,
            _mainScheduler);
        // Cover is added to the bag here, so its subscriptions end when this view model is
        // disposed.
        _subscriptions.Add(Cover);

        // Placement checks run on the background scheduler and treat every strand as a discrete
        // piece of the current system's strand kind.
        Placement = new PrestressPlacementFeedbackViewModel(
            validityProvider,
            coordinateConvention,
            DiscreteStrandIds,
            CurrentStrandKind,
            background,
            PlacementDotVocabulary.DiscretePieces);
        // Placement is added to the bag, so its background checks stop on dispose.
        _subscriptions.Add(Placement);

        // Rows are keyed by Id; a batch of more than 25 changes resets the view. A row edit
        // replaces the strand at its index in the state list.
        _strandsBinder = ProjectedRowsBinder.Editable<StrandState, StrandRowViewModel>(
            static item => item.Id,
            stateStore.State.Select<ApplicationState, IReadOnlyList<StrandState>>(static state => DiscreteStrandsOf(state.Prestressing)).DistinctUntilChanged(),
            static state => state.Id,
            CreateStrandVm,
            static (vm, model) => vm.UpdateFrom(model),
            CurrentDiscreteStrands,
            (descriptor, index, model) => _stateStore.Dispatch(descriptor,
                s => s with { Prestressing = WithDiscreteStrands(s.Prestressing, strands => strands.SetItem(index, model)) }),
            resetThreshold: 25,
            scheduler: _mainScheduler);
        // Strands must be assigned before the placement delivery and the cover-chip observable
        // below, because both read this collection.
        Strands = _strandsBinder.Items;
        // The row binder and the rejection subject both go into the bag, so disposing stops row
        // updates and completes the subject.
        _subscriptions.Add(_strandsBinder);
        _subscriptions.Add(_placementRejected);

        // Called only after Cover and Strands are both assigned.
        SubscribeCoverContext();

        // Each placement fault is routed to the row with the matching Id and set there through
        // SetPlacementFault.
        Placement.DeliverTo(Strands, static vm => vm.Id, static (vm, text) => vm.SetPlacementFault(text))
            .DisposeWith(_subscriptions);

        // Only changes in the global message reach the property. It is computed on the background
        // scheduler and marshalled to the main scheduler.
        _placementValidationMessageHelper = Placement.Dots
            .Select(static r => r.GlobalMessage)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(PlacementValidationMessage));

        // MergeMany also subscribes to rows added later, so the flag is re-evaluated whenever any
        // current row's ShowCoverViolationChip changes. DistinctUntilChanged stops repeated equal
        // results.
        _anyVisibleCoverViolationChipHelper = Strands.ToObservableChangeSet()
            .MergeMany(static vm => vm.WhenAnyValue(x => x.ShowCoverViolationChip))
            .Select(HasCoverViolation)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(AnyVisibleCoverViolationChip));

        // A read-only binder keyed by combination Id. Rows are created from and updated by each
        // combination, and OnLoadCasesChanged sees every change set.
        _transferCombosBinder = ProjectedRowsBinder.ReadOnly(
            loadCaseSelection.Combos,
            static item => item.Id,
            static combo => new LoadCaseItemViewModel(combo),
            static (viewModel, combo) => viewModel.UpdateFrom(combo),
            onChangeset: OnLoadCasesChanged,
            scheduler: _mainScheduler);
        // Assigned before SetupTransferSelectionSync runs further down.
        TransferCombinations = _transferCombosBinder.Items;
        _subscriptions.Add(_transferCombosBinder);

        // HasStrands is true when the discrete strand list has at least one entry, so an empty
        // list gives false.
        _hasStrandsHelper = _stateStore.State
            .Select(static state => DiscreteStrandsOf(state.Prestressing).Count > 0)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(HasStrands));

        _isPrestressedHelper = _stateStore.State
            .Select(static state => state.Prestressing.IsPrestressed)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(IsPrestressed));

        // The member type is compared to the Slab value only, so any other member type gives
        // false.
        _isSlabHelper = _stateStore.State
            .Select(static state => state.MemberType == ZalroNo.Section.DesignCodes.Loads.MemberType.Slab)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(IsSlab));

        // Only pretensioned strands ask for the tensile strength at release; any other system
        // gives false.
        _readsReleaseTensileStrengthHelper = _stateStore.State
            .Select(static state => state.Prestressing is { IsPrestressed: true, System: TendonSystem.PreTensioned })
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(ReadsReleaseTensileStrength));

        // The `as` cast gives null for any pattern origin that is not Published, so
        // OnStrandPatternPublished also receives null when a published pattern is cleared.
        _stateStore.State
            .Select(static state => state.Prestressing.StrandPattern as StrandPatternOrigin.Published)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .Subscribe(OnStrandPatternPublished)
            .DisposeWith(_subscriptions);

        // The library view model gets this view model as its host, along with the same library,
        // dialog, toast and usage services.
        Patterns = new StrandPatternLibraryViewModel(
            this,
            patternLibrary,
            fileDialogs,
            toastService,
            patternUsage,
            _mainScheduler);

        // Without a usage service, only the single StartWith value is emitted. With one, every
        // usage change event adds a tick. The starting tick lets CombineLatest emit before any
        // event has fired.
        var libraryNames = (_patternUsage is null
                ? Observable.Never<Unit>()
                : Observable.FromEvent(SubscribeUsageChanged, UnsubscribeUsageChanged))
            .StartWith(Unit.Default);
        // The band is rebuilt from member type, geometry, prestressing, the chosen rung and
        // alternative, the library patterns and the name ticks. Replay(1).RefCount shares one
        // computation between the two properties below and replays the latest band to the second
        // subscriber.
        var bandSource = _stateStore.State.Select(
                static state => (state.MemberType, state.Geometry, state.Prestressing))
            .DistinctUntilChanged()
            .CombineLatest(this.WhenAnyValue(static x => x.StrandRung), this.WhenAnyValue(static x => x.StrandAlternative),
                patternLibrary.Patterns, libraryNames,
                StrandPatternBandFor)
            .DistinctUntilChanged()
            .Replay(1)
            .RefCount();

        // StrandPatterns and StrandPatternNote both read the shared band, so StrandPatternBandFor
        // runs once for each input change.
        _strandPatternsHelper = bandSource
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(StrandPatterns)).DisposeWith(_subscriptions);
        // The note names where the published patterns come from; a band without a published
        // ladder gives no note.
        _strandPatternNoteHelper = bandSource
            .Select(static band => band?.Provenance ?? string.Empty)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(StrandPatternNote)).DisposeWith(_subscriptions);
        // The names to show depend only on the current grade, so GradeNamesShowing runs again only
        // when the grade changes.
        _gradeNamesHelper = _stateStore.State.Select(static state => state.Prestressing.StrandGrade)
            .DistinctUntilChanged().Select(GradeNamesShowing)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(GradeNames), KnownGradeNames).DisposeWith(_subscriptions);
        // A null grade note from the premises becomes an empty string, so the warning text is
        // never null.
        _strandGradeWarningHelper = _stateStore.State.Select(static state => PrestressPremises.For(state.Prestressing).StrandGrade ?? string.Empty)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(StrandGradeWarning)).DisposeWith(_subscriptions);

        // Not published, so each of the two subscribers below runs its own PrestressPremises.For
        // on every distinct prestressing slice.
        var prestressPremisesObs = stateStore.State
            .Select(static s => s.Prestressing)
            .DistinctUntilChanged()
            .Select(PrestressPremises.For);

        // Both source properties emit only when their part of the premises changes.
        _initialStressSourceHelper = prestressPremisesObs
            .Select(static p => p.InitialStress)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(InitialStressSource));

        _strengthAtTransferSourceHelper = prestressPremisesObs
            .Select(static p => p.StrengthAtTransfer)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(StrengthAtTransferSource));

        // Whether post-tensioning is offered depends only on the member type.
        _allowsPostTensioningHelper = _stateStore.State
            .Select(static s => MemberTypeCapabilities.AllowsPostTensioning(s.MemberType))
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(AllowsPostTensioning));
        // WhenAnyValue emits the current value on subscription, so OnSystemSelectorEnabledChanged
        // also runs once for the starting value.
        this.WhenAnyValue(static x => x.AllowsPostTensioning)
            .Subscribe(OnSystemSelectorEnabledChanged)
            .DisposeWith(_subscriptions);

        // The message is derived from the pair of system kind and strand presence, and recomputed
        // only when that pair changes.
        _strandCountValidationMessageHelper = _stateStore.State
            .Select(static state => (TendonSystem: DecomposeSystem(state.Prestressing.System).Kind, HasStrands: DiscreteStrandsOf(state.Prestressing).Count > 0))
            .DistinctUntilChanged()
            .Select(static state => PrestressingInputValidator.CountErrorMessage(state.TendonSystem, state.HasStrands))
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(StrandCountValidationMessage));

        // Runs after TransferCombinations exists, which the transfer selection sync depends on.
        SetupTransferSelectionSync();

        // Validation is set up last, once all bound properties exist. It runs on the background
        // scheduler, and its subscriptions go into the same bag.
        SetupValidation(new PrestressingInputValidator(), _subscriptions, background);

        // One source feeds both the throttled loss pipeline and the in-flight flag.
        var recomputeResult = sectionProvider.Prestress;

        // Throttle passes a result only after 200 ms without a newer one. Three results 50 ms
        // apart yield only the third, 200 ms after it arrives. LossesOf then runs on the
        // background scheduler, and Publish().RefCount() shares that single call among the eight
        // properties below.
        var lossResults = recomputeResult
            .Select(static artifacts => (Report: artifacts.Answer?.Losses, artifacts.Error))
            .DistinctUntilChanged()
            .Throttle(TimeSpan.FromMilliseconds(200), background)
            .ObserveOn(background)
            .Select(tuple =>
            {
                // A report is projected only when the error text is blank. Otherwise the
                // projection carries the message, and the popups stay empty.
                var (projection, popups) = LossesOf(string.IsNullOrWhiteSpace(tuple.Error)
                    ? (tuple.Report, null)
                    : (null, tuple.Error));
                // The tuple pairs the projection with its popup set, so the eight properties below
                // always read values from the same result.
                return (Projection: projection, Popups: popups);
            })
            .Publish()
            .RefCount();

        // The projection and the seven popup properties each take one member of the shared tuple
        // and move it to the main scheduler.
        _lossProjectionHelper = lossResults
            .Select(static tuple => tuple.Projection)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(LossProjection));

        _sigmaP0PopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.InitialStress)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(SigmaP0PopupContent));

        _elasticLossPopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.ElasticShortening)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(ElasticLossPopupContent));

        _sigmaPm0PopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.SigmaPm0)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(SigmaPm0PopupContent));

        _timeDependentPopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.TimeDependent)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(TimeDependentPopupContent));

        _sigmaPmInfinityPopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.SigmaPmInfinity)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(SigmaPmInfinityPopupContent));

        _percentLossPopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.PercentLoss)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(PercentLossPopupContent));

        _toppingShrinkagePopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.ToppingShrinkage)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(ToppingShrinkagePopupContent));

        // Read straight from the unthrottled source, so LossesInFlight changes at once, while the
        // loss values wait for the throttle.
        _lossesInFlightHelper = recomputeResult
            .Select(static computed => computed.InFlight)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(LossesInFlight));
    }
}
