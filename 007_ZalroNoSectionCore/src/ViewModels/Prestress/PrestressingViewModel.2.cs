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
    /// Owns every subscription, binder and child view model created in the constructor, so
    /// disposing it tears down the whole screen.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    private readonly Subject<ReinforcementPlacementRejection> _placementRejected = new();
    private double _ductDiameterShadow = 80;
    private double _strengthAtTransferShadow = 30;

    [ObservableAsProperty] private string _strandCountValidationMessage = string.Empty;
    [ObservableAsProperty] private PrestressLossProjection _lossProjection = PrestressLossProjection.Empty;
    [ObservableAsProperty] private PopupContent _sigmaP0PopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _elasticLossPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _sigmaPm0PopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _timeDependentPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _sigmaPmInfinityPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _percentLossPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _toppingShrinkagePopupContent = PopupContent.Empty;
    [ObservableAsProperty] private string _placementValidationMessage = string.Empty;
    [ObservableAsProperty] private IReadOnlyList<string> _gradeNames = KnownGradeNames;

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
        _stateStore = stateStore;
        _coverAdequacyService = coverAdequacyService;
        _patternLibrary = patternLibrary;
        _patternUsage = patternUsage;
        _toastService = toastService;
        // A supplied scheduler replaces both the main-thread and the background scheduler, so all
        // observing, throttling and loss projection then run on that one scheduler.
        _mainScheduler = scheduler ?? RxSchedulers.MainThreadScheduler;
        var background = scheduler ?? RxSchedulers.TaskpoolScheduler;

        // Adding the binder to the subscriptions ends its state-store binding when the view model
        // is disposed.
        _binder = ScalarSliceBinder.For(stateStore, SliceExtractors.Prestressing, SliceTransformers.Prestressing, this, _mainScheduler);
        _subscriptions.Add(_binder);

        // Discrete choices (grade, flags, enums) use Immediate dispatch; typed numeric fields use
        // Throttled dispatch, so each keystroke is not dispatched on its own.
        _strandGrade = _binder.Value<string>(
            nameof(StrandGrade),
            slice: EditDescriptor.PrestressOverrideStrandGrade,
            mode: DispatchMode.Immediate,
            get: p => p.StrandGrade,
            set: (p, v) => p with { StrandGrade = v });

        // The getter and setter are methods rather than inline lambdas.
        _defaultStrandArea = _binder.Value<double?>(
            nameof(DefaultStrandArea),
            slice: EditDescriptor.PrestressStrandArea,
            mode: DispatchMode.Throttled,
            get: DiscreteDefaultAreaOf,
            set: WithDiscreteDefaultArea);

        _individualStrandDiameter = _binder.Value<double?>(
            nameof(IndividualStrandDiameter),
            slice: EditDescriptor.PrestressStrandDiameter,
            mode: DispatchMode.Throttled,
            get: p => p.IndividualStrandDiameter,
            set: WithDiscreteDiameter);

        _defaultInitialStress = _binder.Double(
            nameof(DefaultInitialStress),
            slice: EditDescriptor.PrestressStrandStress,
            mode: DispatchMode.Throttled,
            get: p => p.DefaultInitialStress,
            set: (p, v) => p with { DefaultInitialStress = v });

        _distanceFromMemberEnd = _binder.Value<double?>(
            nameof(DistanceFromMemberEnd),
            slice: EditDescriptor.StrandDistanceFromMemberEnd,
            mode: DispatchMode.Throttled,
            get: p => p.DistanceFromMemberEnd,
            set: (p, v) => p with { DistanceFromMemberEnd = v });

        _releaseTensileStrength = _binder.Value<double?>(
            nameof(ReleaseTensileStrength),
            slice: EditDescriptor.PrestressReleaseTensileStrength,
            mode: DispatchMode.Throttled,
            get: p => p.ReleaseTensileStrength,
            set: (p, v) => p with { ReleaseTensileStrength = v });

        _ageAtTransfer = _binder.Double(
            nameof(AgeAtTransfer),
            slice: EditDescriptor.StrandAgeAtTransfer,
            mode: DispatchMode.Throttled,
            get: p => p.AgeAtTransfer,
            set: (p, v) => p with { AgeAtTransfer = v });

        _strengthAtTransfer = _binder.Double(
            nameof(StrengthAtTransfer),
            slice: EditDescriptor.StrandCompressiveStrengthAtTransfer,
            mode: DispatchMode.Throttled,
            get: static p => p.StrengthAtTransfer,
            set: (p, v) => p with { StrengthAtTransfer = v });

        _isTransferByStrength = _binder.Value<bool>(
            nameof(IsTransferByStrength),
            slice: EditDescriptor.StrandIsTransferByStrength,
            mode: DispatchMode.Immediate,
            get: p => p.IsTransferByStrength,
            set: static (p, v) => p with { IsTransferByStrength = v });

        _relaxationClass = _binder.Value<RelaxationClass>(
            nameof(RelaxationClass),
            slice: EditDescriptor.StrandRelaxationClass,
            mode: DispatchMode.Immediate,
            get: p => p.RelaxationClass,
            set: (p, v) => p with { RelaxationClass = v });

        _strandRelease = _binder.Value<StrandRelease>(
            nameof(StrandRelease),
            slice: EditDescriptor.StrandRelease,
            mode: DispatchMode.Immediate,
            get: p => p.StrandRelease,
            set: (p, v) => p with { StrandRelease = v });

        // A second binder is needed because AllowTransferCompressionIncrease lives in the
        // design-check settings slice, not in the prestressing slice.
        _designCheckSettingsBinder = ScalarSliceBinder.For(
            stateStore,
            SliceExtractors.DesignCheckSettings,
            SliceTransformers.DesignCheckSettings,
            this,
            _mainScheduler);
        _subscriptions.Add(_designCheckSettingsBinder);

        _allowTransferCompressionIncrease = _designCheckSettingsBinder.Value<bool>(
            nameof(AllowTransferCompressionIncrease),
            slice: EditDescriptor.PrestressAllowTransferCompressionIncrease,
            mode: DispatchMode.Immediate,
            get: p => p.AllowTransferCompressionIncrease,
            set: static (p, v) => p with { AllowTransferCompressionIncrease = v });

        _ductDiameter = _binder.Double(
            nameof(DuctDiameter),
            slice: EditDescriptor.PrestressDuctDiameter,
            mode: DispatchMode.Throttled,
            get: p => p.DuctDiameter,
            set: (p, v) => p with { DuctDiameter = v });

        _systemType = _binder.Value<TendonSystemKind>(
            nameof(SystemType),
            slice: EditDescriptor.PrestressTendonSystem,
            mode: DispatchMode.Immediate,
            get: p => p.TendonSystem,
            set: (p, v) => p with { TendonSystem = v });

        _manualElasticLoss = _binder.Double(
            nameof(ManualElasticLoss),
            slice: EditDescriptor.PrestressManualElasticLoss,
            mode: DispatchMode.Throttled,
            get: p => p.ManualElasticLoss,
            set: (p, v) => p with { ManualElasticLoss = v });

        _manualTimeDependentLoss = _binder.Double(
            nameof(ManualTimeDependentLoss),
            slice: EditDescriptor.PrestressManualTimeDependentLoss,
            mode: DispatchMode.Throttled,
            get: p => p.ManualTimeDependentLoss,
            set: (p, v) => p with { ManualTimeDependentLoss = v });

        _isManualLoss = _binder.Value<bool>(
            nameof(IsManualLoss),
            slice: EditDescriptor.PrestressIsManualLoss,
            mode: DispatchMode.Immediate,
            get: p => p.IsManualLoss,
            set: static (p, v) => p with { IsManualLoss = v });

        // The duct diameter is re-derived only when the tendon system or the strand diameter
        // changes; other edits to the slice do not reach UpdateDuctDiameterForSystem.
        _binder.Slice
            .Select(static p => (p.TendonSystem, p.IndividualStrandDiameter))
            .DistinctUntilChanged()
            .Subscribe(UpdateDuctDiameterForSystem)
            .DisposeWith(_subscriptions);

        // This and the next subscription differ only in the middle tuple member. Strength edits
        // reach only the stress adjuster, stress edits reach only the strength adjuster, and a
        // change of mode or release tensile strength reaches both.
        _binder.Slice
            .Select(static p => (p.IsTransferByStrength, p.StrengthAtTransfer, p.ReleaseTensileStrength))
            .DistinctUntilChanged()
            .Subscribe(AdjustStressOnTransferModeChanged)
            .DisposeWith(_subscriptions);

        _binder.Slice
            .Select(static p => (p.IsTransferByStrength, p.StressAtTransfer, p.ReleaseTensileStrength))
            .DistinctUntilChanged()
            .Subscribe(AdjustStrengthOnTransferModeChanged)
            .DisposeWith(_subscriptions);

        // The first emitted tendon system is skipped, so default friction coefficients are applied
        // only when the system changes after subscription, not to the value first read.
        _binder.Slice
            .Select(static p => p.TendonSystem)
            .DistinctUntilChanged()
            .Skip(1)
            .ObserveOn(_mainScheduler)
            .Subscribe(SetDefaultFrictionCoefficientsForSystem)
            .DisposeWith(_subscriptions);

        Cover = new StrandCoverViewModel(
            stateStore,
            coverAdequacyService,
            _mainScheduler);
        _subscriptions.Add(Cover);

        // Placement checks run on the background scheduler and treat every strand as a discrete
        // piece of kind PrestressStrand.
        Placement = new PrestressPlacementFeedbackViewModel(
            validityProvider,
            coordinateConvention,
            static () => ReinforcementRowOrdering.DuplicateRowIds,
            static () => ElementKind.PrestressStrand,
            background,
            PlacementDotVocabulary.DiscretePieces);
        _subscriptions.Add(Placement);

        // Rows are keyed by Id and capped at 25. Writes send the rows in ReinforcementRowOrdering
        // order, so the stored block order follows that sort, not the order shown on screen.
        _strandsBinder = ProjectedRowsBinder.Editable(
            static item => item.Id,
            stateStore.State.Select(static state => state.Prestressing.UserStrands).DistinctUntilChanged(),
            static state => state.Id,
            CreateStrandVm,
            static (vm, model) => vm.Apply(model),
            () => ReinforcementRowOrdering.Sort(Strands).Select(static vm => vm.ToModel()).ToImmutableList(),
            (descriptor, index, model) => _stateStore.Dispatch(new ReplacePrestressBlockAction(index, model, descriptor)),
            maxCount: 25,
            schedulerOverride: _mainScheduler);
        Strands = _strandsBinder.Items;
        _subscriptions.Add(_strandsBinder);
        // The rejection subject is disposed with the rest of the screen.
        _subscriptions.Add(_placementRejected);

        SubscribeCoverContext();

        // This must run after Strands is assigned, because it is given that collection to mark
        // invalid rows.
        Placement.DeliverTo(Strands, static vm => vm.Id, static (vm, text) => vm.MarkRowsInvalid(text))
            .DisposeWith(_subscriptions);

        _placementValidationMessageHelper = Placement.Dots
            .Select(static r => r.RejectionMessage)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(PlacementValidationMessage));

        // MergeMany fires when any row's chip flag changes. The flag is then re-read across all
        // rows, because one row clearing its chip does not mean no other row still shows one.
        _anyVisibleCoverViolationChipHelper = Strands.ToObservableChangeSet()
            .MergeMany(static vm => vm.AnyCoverViolationChip)
            .Select(_ => Strands.Any(static vm => vm.AnyCoverViolationChip))
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(AnyVisibleCoverViolationChip));

        // When the combination list is replaced, the selected transfer case is brought back to one
        // that is still available.
        _transferCombosBinder = ProjectedRowsBinder.ReadOnly(
            loadCaseSelection.Combos,
            static item => item.Id,
            LoadCaseItemViewModel.FromCombination,
            static (viewModel, combo) => viewModel.UpdateFromCombination(combo),
            schedulerOverride: _mainScheduler,
            resetWhenReplaced: SyncSelectedTransferCaseToAvailable);
        TransferCombinations = _transferCombosBinder.Items;
        _subscriptions.Add(_transferCombosBinder);

        _hasStrandsHelper = _stateStore.State
            .Select(static state => state.Prestressing.UserStrands.Count > 0)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(HasStrands));

        // The flag follows the concrete section currently referenced by the geometry's section
        // Guid, so switching sections updates it.
        _isPrestressedHelper = _stateStore.State
            .Select(static state => state.ConcreteSections.ByGuid(state.Geometry.ConcreteSectionGuid).IsPrestressed)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(IsPrestressed));

        _isSlabHelper = _stateStore.State
            .Select(static state => state.Geometry.MemberType == ZalroNo.Section.DesignCodes.Loads.MemberType.Slab)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(IsSlab));

        // Only pretensioned premises can ask for release tensile strength; any other premises
        // gives false.
        _readsReleaseTensileStrengthHelper = _stateStore.State
            .Select(static state => {
                var premises = PrestressPremises.For(state.Prestressing);
                return premises is PrestressPremises.Pretensioned && premises.ReadsReleaseTensileStrength;
            })
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(ReadsReleaseTensileStrength));

        _stateStore.State
            .Select(static state => state.Prestressing.StrandPatternOrigin as StrandPatternOrigin.Published)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .Subscribe(ApplyStrandPatternOrigin)
            .DisposeWith(_subscriptions);

        Patterns = new StrandPatternLibraryViewModel(
            this,
            patternLibrary,
            fileDialogs,
            toastService,
            patternUsage,
            _mainScheduler);

        // With no usage service this source never fires. StartWith supplies the one value that
        // CombineLatest needs before it emits, so the band does not wait on usage changes.
        var libraryNames = (_patternUsage is null
                ? Observable.Never<Unit>()
                : Observable.FromEvent(h => _patternUsage.Changed += h, h => _patternUsage.Changed -= h))
            .StartWith(Unit.Default);
        // The band is reclassified on changes to member type, geometry, prestressing, rung,
        // alternative, the pattern library or pattern usage. CombineLatest emits only after every
        // input has produced a value.
        var bandSource = _stateStore.State.Select(
                static state => (state.Geometry.MemberType, state.Geometry, state.Prestressing))
            .DistinctUntilChanged()
            .CombineLatest(this.WhenAnyValue(static x => x.StrandRung), this.WhenAnyValue(static x => x.StrandAlternative),
                patternLibrary.Patterns, libraryNames,
                (state, rung, alternative, _, _) =>
                {
                    var geometry = state.Geometry;
                    var prestressing = state.Prestressing;
                    var selection = StrandPatternSelection.For(prestressing);
                    // The current pattern is resolved against the key member type, while the
                    // library lookup below uses the geometry's own member type.
                    var keyGeometry = geometry with { MemberType = StrandPatternSelection.KeyMemberTypeOf(geometry) };
                    var currentPattern = CurrentStrandPatternOptionResolver.Resolve(prestressing, keyGeometry);
                    return StrandPatternBandClassifier.Classify(selection, currentPattern, rung, alternative,
                        _patternLibrary.ResolveSelectionForGeometry(geometry.MemberType, PatternAuthoringSelection.GeometryShape(geometry), rung, alternative));
                })
            .DistinctUntilChanged()
            .Replay(1)
            .RefCount();

        _strandPatternsHelper = bandSource
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(StrandPatterns)).DisposeWith(_subscriptions);
        // Rules for the note: no tendon system gives no note; a published origin with an authored
        // name names that source; the Verify, RefCheck and Reference bands give no note; any other
        // band uses the informer text.
        _strandPatternNoteHelper = _stateStore.State
            .Select(static state => (state.Prestressing, state.Prestressing.DuctDiameter))
            .DistinctUntilChanged()
            .CombineLatest(bandSource, patternLibrary.Patterns,
                static (input, band, _) =>
                {
                    var prestressing = input.Prestressing;
                    if (prestressing.TendonSystem == TendonSystemKind.None)
                    {
                        return string.Empty;
                    }

                    if (prestressing.StrandPatternOrigin is StrandPatternOrigin.Published published
                        && !string.IsNullOrWhiteSpace(published.Authored.Name))
                    {
                        return $"Coordinates authored in {published.Authored.Name}.";
                    }

                    return band switch
                    {
                        StrandPatternBand.Verify or StrandPatternBand.RefCheck or StrandPatternBand.Reference => string.Empty,
                        _ => StrandPatternStateInformer.ScreenInformerText(band)
                    };
                })
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(StrandPatternNote)).DisposeWith(_subscriptions);
        // The list is rebuilt for each distinct grade, so GradeNamesShowing can take the current
        // grade into account. KnownGradeNames is shown until the first value arrives.
        _gradeNamesHelper = _stateStore.State.Select(static state => state.Prestressing.StrandGrade)
            .DistinctUntilChanged().Select(GradeNamesShowing)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(GradeNames), KnownGradeNames).DisposeWith(_subscriptions);
        _strandGradeWarningHelper = _stateStore.State.Select(static state => StrandGradeWarning.For(state.Prestressing.StrandGrade))
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(StrandGradeWarning)).DisposeWith(_subscriptions);

        // PrestressPremises.For runs once per distinct prestressing slice. Both source properties
        // below are derived from that result.
        var prestressPremisesObs = stateStore.State
            .Select(static s => s.Prestressing)
            .DistinctUntilChanged()
            .Select(PrestressPremises.For);

        _initialStressSourceHelper = prestressPremisesObs
            .Select(static p => p.InitialStressSource)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(InitialStressSource));

        _strengthAtTransferSourceHelper = prestressPremisesObs
            .Select(static p => p.StrengthAtTransferSource)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(StrengthAtTransferSource));

        _allowsPostTensioningHelper = _stateStore.State
            .Select(static s => s.Prestressing.TransferCase == TransferCaseKind.PostTensioned)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(AllowsPostTensioning));

        // The count message depends only on the tendon system and on whether any strand exists,
        // not on how many strands there are.
        _strandCountValidationMessageHelper = _stateStore.State
            .Select(static state => (state.Prestressing.TendonSystem, HasStrands: state.Prestressing.UserStrands.Count > 0))
            .DistinctUntilChanged()
            .Select(static state => PrestressingInputValidator.CountErrorMessage(state.TendonSystem, state.HasStrands))
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(StrandCountValidationMessage));

        // Validation is set up after every property helper above exists.
        SetupTransferSelectionSync();

        SetupValidation(new PrestressingInputValidator(), _subscriptions, background);

        var recomputeResult = sectionProvider.Prestress;

        // Identical report/error pairs are dropped. A burst of recomputes is then throttled to the
        // value that stays unchanged for 200 ms, and the projection and popups are built on the
        // background scheduler.
        var lossResults = recomputeResult
            .Select(static artifacts => (artifacts.Report, artifacts.Error))
            .DistinctUntilChanged()
            .Throttle(TimeSpan.FromMilliseconds(200), background)
            .ObserveOn(background)
            .Select(static tuple =>
            {
                // A report is projected only when the error text is blank. Otherwise the empty
                // projection carries the message, and the popups explain it instead of the losses.
                if (string.IsNullOrWhiteSpace(tuple.Error) && tuple.Report is not null)
                {
                    var projection = PrestressLossProjection.For(tuple.Report);
                    var popups     = PrestressLossPopupCatalog.For(tuple.Report);
                    return (Projection: projection, Popups: popups);
                }

                // A null error with no report is shown as "Not computed".
                var msg         = tuple.Error ?? "Not computed";
                var lossPopups = PrestressLossPopups.For(msg);
                return (Projection: PrestressLossProjection.Empty with { Error = msg }, Popups: lossPopups);
            })
            .Publish()
            .RefCount();

        _lossProjectionHelper = lossResults
            .Select(static tuple => tuple.Projection)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(LossProjection));

        _sigmaP0PopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.CalculatedStress)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(SigmaP0PopupContent));

        _elasticLossPopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.ElasticLoss)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(ElasticLossPopupContent));

        _sigmaPm0PopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.RelaxationLoss)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(SigmaPm0PopupContent));

        _timeDependentPopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.TimeDependent)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(TimeDependentPopupContent));

        _sigmaPmInfinityPopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.FinalStress)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(SigmaPmInfinityPopupContent));

        _percentLossPopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.PercentageLoss)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(PercentLossPopupContent));

        _toppingShrinkagePopupContentHelper = lossResults
            .Select(static tuple => tuple.Popups.ToppingShrinkage)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(ToppingShrinkagePopupContent));

        // Progress is read from the raw recompute stream, without the throttle, so the in-flight
        // flag turns on as soon as a recompute starts.
        _lossesInFlightHelper = recomputeResult
            .Select(static computed => !computed.Completed)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(LossesInFlight));
    }
}
