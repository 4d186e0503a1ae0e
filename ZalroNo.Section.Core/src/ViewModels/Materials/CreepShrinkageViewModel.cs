using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DomainObjects.Materials;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using UnitsNet.Units;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
/// ViewModel for Creep and Shrinkage calculations (SLS time-dependent effects)
/// </summary>
public partial class CreepShrinkageViewModel : RoutableViewModelBase, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly IScheduler _mainScheduler;
    private readonly IScheduler _backgroundScheduler;
    private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();
    private readonly ScalarSliceBinder<CreepShrinkageState> _binder;
    /// <summary>
    /// Written from the resolved-age stream on whatever thread the store emits on, and read by
    /// TDays, TYearsLabel and TProvenance. It is seeded in the constructor, so those getters have a
    /// value before the stream first emits.
    /// </summary>
    private ZalroNo.Section.Core.Projections.CreepEvaluationAgeResolution _resolvedAge;
    /// <summary>
    /// Starts with the label for no life class. The life-class stream replaces it once it delivers
    /// on the main scheduler.
    /// </summary>
    [Reactive] private string _followDesignLifeLabel =
        ZalroNo.Section.Core.Projections.CreepEvaluationAgeProjection.FollowLabel(null);
    // Per-edit backing scalars: each edit takes its own record copy, so editing one no longer
    // discards a pending edit to another.
    private readonly ScalarField<bool> _isCreepAutoCalculation;
    private readonly ScalarField<bool> _isShrinkageAutoCalculation;
    private readonly ScalarField<double?> _manualCreepCoefficient;
    private readonly ScalarField<double?> _manualShrinkageStrainPermille;
    private readonly ScalarField<bool> _isEvaluationAgeAutomatic;
    private readonly ScalarField<double> _t0Days;
    private readonly ScalarField<double> _tsDays;
    private readonly ScalarField<double> _rhPercent;
    private readonly ScalarField<CementClass> _selectedCementClass;
    private readonly ScalarField<DryingExposureSettings> _dryingExposure;
    [Reactive] private GeometryState _currentGeometry;
    [Reactive] private CreepPanelResult<CalcExpr> _creepCoefficient;
    private IEurocode2Version _version;
    [Reactive] private CreepPanelClauses _panelClauses;
    [Reactive] private CreepPanelResult<CalcExpr> _shrinkageStrain;
    [Reactive] private CreepPanelResult<CalcExpr> _dryingShrinkage;
    [Reactive] private CreepPanelResult<CalcExpr> _autogenousShrinkage;
    [Reactive] private string? _oldDefaultNotice;

    /// <summary>
    /// Tolerance-aware equality for the nullable manual permille (v2.9.0). The plain
    /// <c>Nullable&lt;double&gt;</c> comparer compared exactly, so a manual value sitting between two
    /// distinct decimals - 0.2345679, which <c>t/1000 + 2e-7</c> produces and a "0.2345678" re-read
    /// does not reproduce - failed the guard forever and re-dispatched on every pass.
    /// </summary>
    private static readonly IEqualityComparer<double?> PermilleTolerance =
        EqualityComparer<double?>.Create(
            (a, b) => a.HasValue && b.HasValue
                ? Math.Abs(a.Value - b.Value) <= 1e-9
                : a == b);

    /// <summary>
    /// Follow = Default semantics: the active design working life of the current edition.
    /// </summary>
    public ReactiveCommand<Unit, Unit> FollowDesignWorkingLife { get; }

    /// <summary>
    /// Calculate by Annex B adopts the code's own default behaviour.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CalculateByAnnexB { get; }

    /// <summary>
    /// Calculated effective exposed perimeter in mm — drives the read-only display in Notional Size (h₀) group
    /// </summary>
    [Reactive] private double _effectiveExposedPerimeterMm;

    /// <summary>
    /// Calculated notional size h₀ in mm — combines effective perimeter with Ac (EN 1992-1-1 §3.1.4 Eq. 3.6)
    /// </summary>
    [Reactive] private double _effectiveH0Mm;


    /// <summary>
    /// Cement class choices shown in the UI.
    /// </summary>
    public IReadOnlyList<string> CementClassOptions { get; } = CreepShrinkageCopy.CementClassOptions;


    /// <summary>
    /// Calculated effective moduli: creep, long-term, short-term, modular ratios, decay factor
    /// </summary>
    [Reactive] private CreepPanelResult<EffectiveModuli> _effectiveModuli;

    /// <summary>
    /// Whether creep coefficient is automatically calculated (EN 1992-1-1, page 116, Annex B)
    /// </summary>
    public bool IsCreepAutoCalculation
    {
        get => _isCreepAutoCalculation.Value;
        set => _isCreepAutoCalculation.Edit(value);
    }

    /// <summary>
    /// Whether shrinkage strain is automatically calculated (EN 1992-1-1, page 116, Annex B)
    /// </summary>
    public bool IsShrinkageAutoCalculation
    {
        get => _isShrinkageAutoCalculation.Value;
        set => _isShrinkageAutoCalculation.Edit(value);
    }

    /// <summary>
    /// Manual creep coefficient value (used when IsCreepAutoCalculation is false)
    /// </summary>
    public double? ManualCreepCoefficient
    {
        get => _manualCreepCoefficient.Value;
        set => _manualCreepCoefficient.Edit(value);
    }

    /// <summary>
    /// Manual shrinkage strain value in ‰ (used when IsShrinkageAutoCalculation is false)
    /// </summary>
    public double? ManualShrinkageStrainPermille
    {
        get => _manualShrinkageStrainPermille.Value;
        set => _manualShrinkageStrainPermille.Edit(value);
    }

    /// <summary>
    /// True when the evaluation age follows the active design code's default; false when the user
    /// typed a t.
    /// </summary>
    public bool IsEvaluationAgeAutomatic
    {
        get => _isEvaluationAgeAutomatic.Value;
        set => _isEvaluationAgeAutomatic.Edit(value);
    }

    /// <summary>
    /// Evaluation age t in days: always reads the resolved value, whichever strategy is active;
    /// setting it pins a manual age.
    /// </summary>
    public double TDays
    {
        // There is no backing field. Once a typed value is set, the getter shows it only after the
        // store emits and _resolvedAge has been updated.
        get => _resolvedAge.Days;
        set => EditEnteredAge(value);
    }

    /// <summary>
    /// Years reading of the resolved evaluation age.
    /// </summary>
    public string TYearsLabel =>
        Projections.CreepEvaluationAgeProjection.YearsLabel(_resolvedAge.Days);

    /// <summary>
    /// Provenance sentence of the resolved evaluation age.
    /// </summary>
    public string TProvenance => _resolvedAge.Origin.Provenance;

    /// <summary>
    /// Load age t₀ in days - one edit field
    /// </summary>
    public double T0Days
    {
        get => _t0Days.Value;
        set => _t0Days.Edit(value);
    }

    /// <summary>Years label rendered right of the t₀ field.</summary>
    [ObservableAsProperty] private string _t0YearsLabel;

    /// <summary>Drying-start age tₛ in days - one edit field</summary>
    public double TsDays
    {
        get => _tsDays.Value;
        set => _tsDays.Edit(value);
    }

    /// <summary>Years label rendered right of the tₛ field.</summary>
    [ObservableAsProperty] private string _tsYearsLabel;

    /// <summary>
    /// Relative humidity of exposure, percent - one edit field
    /// </summary>
    public double RhPercent
    {
        get => _rhPercent.Value;
        set => _rhPercent.Edit(value);
    }

    /// <summary>
    /// Concrete binder class (EN 1992-1-1, clause 3.1.2, Table 3.1)
    /// </summary>
    public CementClass SelectedCementClass
    {
        get => _selectedCementClass.Value;
        set => _selectedCementClass.Edit(value);
    }

    /// <summary>
    /// §D.5 drying exposure - the state lives in the store; UpdateDryingExposure stays as the popup
    /// click handler's forwarding entry
    /// </summary>
    public DryingExposureSettings DryingExposure
    {
        get => _dryingExposure.Value;
        set => _dryingExposure.Edit(value);
    }
    
    [ObservableAsProperty]
    private CalcPopup _creepPopup = CalcPopup.Empty;

    [ObservableAsProperty]
    private CreepDevelopment _development = CreepDevelopment.Empty;

        [ObservableAsProperty]
    private CalcPopup _shrinkagePopup = CalcPopup.Empty;
    

    [ObservableAsProperty] private PopupContent _h0PopupContent = PopupContent.Empty;
    
    [ObservableAsProperty] private CalcPopup _ecEffPopup = CalcPopup.Empty;

    [ObservableAsProperty] private CalcPopup _nEffPopup = CalcPopup.Empty;

    public CreepShrinkageViewModel(
        IScreen hostScreen,
        StateStore stateStore,
        IScheduler? scheduler = null)
        : this(hostScreen, stateStore, Eurocode2EditionGate.Shipped, scheduler)
    {
    }

    internal CreepShrinkageViewModel(
        IScreen hostScreen,
        StateStore stateStore,
        Eurocode2EditionGate editionGate,
        IScheduler? scheduler)
        : base(hostScreen, "creep-shrinkage")
    {
        _stateStore = stateStore;
        _currentGeometry = stateStore.CurrentState.Geometry;
        _resolvedAge = Projections.CreepEvaluationAgeProjection.Resolve(
            stateStore.CurrentState.CreepShrinkage, stateStore.CurrentState.ExposureClassParameters,
            stateStore.CurrentState.DesignCode);

        // The version rule resolves the active Eurocode edition through the one gate.
        static IEurocode2Version GateVersion(Eurocode2EditionGate gate, DesignCodeState designCode) =>
            gate.Resolve(Eurocode2EditionCode.Parse(designCode.EurocodeVersionCode), designCode.DesignLoadingAge);

        _version = GateVersion(editionGate, stateStore.CurrentState.DesignCode);
        _panelClauses = _version.CreepPanelClauses;

        // When one scheduler is injected, it drives both the main and the background work. The
        // throttles and the ObserveOn hops then all run on that single scheduler.
        _mainScheduler = scheduler ?? RxSchedulers.MainThreadScheduler;
        _backgroundScheduler = scheduler ?? RxSchedulers.TaskpoolScheduler;

        // Save reflection needs the state's root to move when fields are edited here, or the
        // store's dedup drops the Save button's dispatch.
        _binder = ScalarSliceBinder.For(stateStore, s => s.CreepShrinkage,
            (s, cs) => s with { CreepShrinkage = cs }, this, _mainScheduler);
        // The binder is added to _subscriptions, so Dispose tears it down along with the stream
        // subscriptions.
        _subscriptions.Add(_binder);

        // Changing a panel toggle or a manual value also drops the state's stale-default flag: a
        // value the engineer has now seen is no longer a left-over default.
        _isCreepAutoCalculation = _binder.Value(
            "IsCreepAutoCalculation", (_, to) => EditDescriptors.SetCreepAutoCalculation(to),
            DispatchMode.Immediate, s => s.IsCreepAutoCalculation,
            (cs, v) => cs with { IsCreepAutoCalculation = v, CreepLeftAtOldDefault = false });
        // Only the two toggles and the two manual values clear CreepLeftAtOldDefault. The t0, ts,
        // RH, cement class and exposure edits leave the flag as it is.
        _isShrinkageAutoCalculation = _binder.Value(
            "IsShrinkageAutoCalculation", (_, to) => EditDescriptors.SetShrinkageAutoCalculation(to),
            DispatchMode.Immediate, s => s.IsShrinkageAutoCalculation,
            (cs, v) => cs with { IsShrinkageAutoCalculation = v, CreepLeftAtOldDefault = false });

        _manualCreepCoefficient = _binder.Value(
            "ManualCreepCoefficient", (_, to) => EditDescriptors.EditManualCreepCoefficient(to),
            DispatchMode.Throttled, s => s.ManualCreepCoefficient,
            (cs, v) => cs with { ManualCreepCoefficient = v, CreepLeftAtOldDefault = false });
        // The store keeps the strain as a plain ratio and the field shows it in permille. For
        // example, 0.00025 is stored and 0.25 is shown. Null stays null both ways through lifted
        // arithmetic. The ×1000 and /1000 round trip does not reproduce the value exactly, so the
        // comparison goes through PermilleTolerance.
        _manualShrinkageStrainPermille = _binder.Value(
            "ManualShrinkageStrainPermille", (_, to) => EditDescriptors.EditManualShrinkageStrain(to),
            DispatchMode.Throttled,
            s => s.ManualShrinkageStrain.HasValue ? s.ManualShrinkageStrain * 1000 : null,
            (cs, v) => cs with { ManualShrinkageStrain = v / 1000, CreepLeftAtOldDefault = false },
            PermilleTolerance);

        // Strategy is an enum edit: toggling to manual pins the resolved value under
        // the same EditDescriptor.
        _isEvaluationAgeAutomatic = _binder.Value(
            "IsEvaluationAgeAutomatic", (_, to) => EditDescriptors.SetEvaluationAgeMode(to),
            DispatchMode.Immediate, s => s.EvaluationAge is CreepEvaluationAge.DesignWorkingLife,
            (cs, v) => cs with
            {
                EvaluationAge = v ? CreepEvaluationAge.Default : new CreepEvaluationAge.Manual(_resolvedAge.Days)
            });
        // Per-field tolerances: 1e-9 days is below any age that reaches the calculation, so each
        // field dispatches alone.
        _t0Days = _binder.Double("T0Days", (_, to) => EditDescriptors.EditAgeAtLoading(to),
            DispatchMode.Throttled, s => s.t0_days,
            (cs, v) => cs with { t0_days = v }, 1e-9);
        // Both age fields use a 1e-9 day tolerance. A write-back of the value just shown therefore
        // does not dispatch again.
        _tsDays = _binder.Double("TsDays", (_, to) => EditDescriptors.EditAgeAtDrying(to),
            DispatchMode.Throttled, s => s.ts_days,
            (cs, v) => cs with { ts_days = v }, 1e-9);
        // RH is a 0..1 fraction in the store and a percent in the field. For example, 65 % is
        // stored as 0.65. The 1e-10 tolerance is in percent units.
        _rhPercent = _binder.Double("RhPercent", (_, to) => EditDescriptors.EditRelativeHumidity(to),
            DispatchMode.Throttled, s => s.RH * 100.0,                 // store 0..1, UI %
            (cs, v) => cs with { RH = v / 100.0 }, 1e-10);

        _selectedCementClass = _binder.Value("SelectedCementClass", (_, to) => EditDescriptors.SetCementClass(to),
            DispatchMode.Immediate, s => s.CementClass,
            (cs, v) => cs with { CementClass = v });

        // A single descriptor serves every exposure edit, whatever the old and new values are.
        _dryingExposure = _binder.Value("DryingExposure", EditDescriptors.SetDryingExposure(),
            DispatchMode.Immediate, s => s.DryingExposure,
            (cs, v) => cs with { DryingExposure = v });

        // The computation shows the geometry Save recorded, not the draft.
        _stateStore.State
            .Select(s => s.Geometry)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .Subscribe(g => CurrentGeometry = g)
            .DisposeWith(_subscriptions);

        // Whether the ACTIVE edition uses a life class at all.
        var usesLifeClassActive = _stateStore.State
            .Select(s => s.DesignCode)
            .DistinctUntilChanged()
            .Select(Projections.CreepEvaluationAgeProjection.UsesLifeClass)
            .Replay(1).RefCount();

        // The Follow label names the user's authored life class, only where the active edition
        // reads one.
        _stateStore.State
            .Select(s => s.ExposureClassParameters.LifeClass)
            .DistinctUntilChanged()
            .CombineLatest(usesLifeClassActive,
                (lifeClass, usesLife) => usesLife ? lifeClass : (LifeClass?)null)
            .DistinctUntilChanged()
            .Select(Projections.CreepEvaluationAgeProjection.FollowLabel)
            .ObserveOn(_mainScheduler)
            .Subscribe(label => FollowDesignLifeLabel = label)
            .DisposeWith(_subscriptions);

        // Default notice: shown while the engineer's stored creep state is left at an earlier
        // edition's default, keyed to the stored state's flag.
        _oldDefaultNotice = NoticeFor(stateStore.CurrentState.CreepShrinkage);
        // The constructor sets the backing field directly, so the notice shows before this stream
        // first reaches the main scheduler.
        _stateStore.State
            .Select(s => s.CreepShrinkage)
            .Select(NoticeFor)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .Subscribe(notice => OldDefaultNotice = notice)
            .DisposeWith(_subscriptions);

        // The whole CreepShrinkage slice is replaced in one dispatch by ByAnnexB(). It does not
        // pass through the per-field binder.
        CalculateByAnnexB = ReactiveCommand.Create(
            () => { _stateStore.Dispatch(EditDescriptors.CalculateCreepAndShrinkageByAnnexB(),
                s => s with { CreepShrinkage = s.CreepShrinkage.ByAnnexB() }); });
        CalculateByAnnexB.DisposeWith(_subscriptions);

        // This can execute only while the age is manual. It goes through the same binder field as
        // the IsEvaluationAgeAutomatic setter.
        FollowDesignWorkingLife = ReactiveCommand.Create(
            () => _isEvaluationAgeAutomatic.Edit(true),
            this.WhenAnyValue(x => x.IsEvaluationAgeAutomatic).Select(following => !following));
        FollowDesignWorkingLife.DisposeWith(_subscriptions);

        // One resolved evaluation age everywhere: the authored strategy, the user's life class and
        // whether the active edition reads a life class at all.
        var resolvedAge = _stateStore.State
            .Select(s => (s.CreepShrinkage.EvaluationAge, s.ExposureClassParameters.LifeClass))
            .DistinctUntilChanged()
            .CombineLatest(usesLifeClassActive,
                (age, usesLife) => Projections.CreepEvaluationAgeProjection.Resolve(age.EvaluationAge, age.LifeClass, usesLife))
            .Replay(1).RefCount();
        // This subscription has no ObserveOn, so _resolvedAge updates on the emitting thread. It
        // is subscribed before the notifier below, so the field already holds the new value when
        // TDays is re-read.
        resolvedAge
            .Subscribe(r => _resolvedAge = r)
            .DisposeWith(_subscriptions);
        // Skip(1) drops the replayed value present at subscription, which the getters already
        // reflect through the constructor's resolution. Only later changes raise notifications.
        resolvedAge
            .ObserveOn(_mainScheduler)
            .Skip(1)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(TDays));
                this.RaisePropertyChanged(nameof(TYearsLabel));
                this.RaisePropertyChanged(nameof(TProvenance));
            })
            .DisposeWith(_subscriptions);

        // Replay(1).RefCount runs the gate once per design-code change. It shares that single
        // result with the panel clauses, the report inputs and the moduli.
        var edition = _stateStore.State
            .Select(s => s.DesignCode)
            .DistinctUntilChanged()
            .Select(designCode => GateVersion(editionGate, designCode))
            .Replay(1).RefCount();
        edition
            .Subscribe(version =>
            {
                _version = version;
                PanelClauses = version.CreepPanelClauses;
            })
            .DisposeWith(_subscriptions);

        // This must run after the binder fields and _version exist, because its geometry
        // subscription reads them. It must also run before the initial Recalculate, because that
        // subscription sets EffectiveH0Mm synchronously and Recalculate needs the computed h₀.
        SetupCalculatedProperties(resolvedAge, edition);

        // The results are assigned to the backing fields, so construction raises no change
        // notifications. The throttled recalculation replaces them afterwards.
        var initial = Recalculate(stateStore.CurrentState.Concrete.Grade);
        _creepCoefficient = initial.Creep;
        _shrinkageStrain = initial.Shrinkage;
        _dryingShrinkage = initial.Drying;
        _autogenousShrinkage = initial.Autogenous;
        // The starting moduli come from the starting creep result. Later they follow
        // CreepCoefficient through panelState.
        _effectiveModuli = Projections.CreepPanelProjection.EffectiveModuli(
            _version, _version.SecantModulus(stateStore.CurrentState.Concrete.Grade).Calc,
            stateStore.CurrentState.Steel.Grade, initial.Creep);

        // Report inputs for the popups and the development chart, settled over 200 ms.
        var panelInputs = this.WhenAnyValue(
                x => x.T0Days,
                x => x.TsDays,
                x => x.RhPercent,
                x => x.SelectedCementClass,
                x => x.EffectiveH0Mm)
            .CombineLatest(
                this.WhenAnyValue(x => x.CurrentGeometry, x => x.DryingExposure),
                _stateStore.State.Select(state => state.Concrete.Grade).DistinctUntilChanged(),
                resolvedAge,
                edition,
                (inputs, geomExposure, grade, age, version) => (inputs, geomExposure, grade, age, version))
            .Throttle(System.TimeSpan.FromMilliseconds(200), _backgroundScheduler)
            .ObserveOn(_backgroundScheduler)
            .Select(x => BuildReportInputs(
                x.inputs,
                x.geomExposure.Item1,
                x.geomExposure.Item2,
                x.grade,
                x.age,
                x.version))
            .Publish().RefCount();

        // One shared report build feeds all three popups. Without Publish each popup would build
        // the reports separately.
        var reports = panelInputs
            .Select(CreepShrinkagePopupBuilder.BuildReports)
            .Publish().RefCount();

        // The chart reads the report inputs directly, not the built reports.
        _developmentHelper = panelInputs
            .Select(CreepDevelopmentChart.For)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, v => v.Development)
            .DisposeWith(_subscriptions);

        _creepPopupHelper = reports
            .Select(r => r.PhiCalc)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, x => x.CreepPopup)
            .DisposeWith(_subscriptions);

        _shrinkagePopupHelper = reports
            .Select(r => r.EpsCalc)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, x => x.ShrinkagePopup)
            .DisposeWith(_subscriptions);

        _h0PopupContentHelper = reports
            .Select(r => r.H0Calc)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, x => x.H0PopupContent)
            .DisposeWith(_subscriptions);

        // Effective moduli: Ec,eff = K(φ)·Ecm (clause 3.1.4(3)). The panels belong to the ACTIVE
        // edition, so a switch re-derives them off the edition's own port.
        var panelState = this
            .WhenAnyValue(x => x.CreepCoefficient)          // moduli follow — fixes stale ratios on manual-φ edits
            .CombineLatest(
                _stateStore.State.Select(state => state.Concrete.Grade).DistinctUntilChanged(),
                _stateStore.State.Select(state => state.Steel.Grade).DistinctUntilChanged(),
                edition,
                (phi, grade, steel, version) => (
                    Moduli: Projections.CreepPanelProjection.EffectiveModuli(
                        version, version.SecantModulus(grade).Calc, steel, phi),
                    Clauses: version.CreepPanelClauses))
            .Replay(1).RefCount();
        panelState
            .Subscribe(m => EffectiveModuli = m.Moduli)
            .DisposeWith(_subscriptions);
        _ecEffPopupHelper = panelState
            .Select(m => CreepShrinkagePopupBuilder.BuildEcEff(m.Moduli, m.Clauses))
            .ToProperty(this, x => x.EcEffPopup)
            .DisposeWith(_subscriptions);
        _nEffPopupHelper = panelState
            .Select(m => CreepShrinkagePopupBuilder.BuildNEff(m.Moduli, m.Clauses))
            .ToProperty(this, x => x.NEffPopup)
            .DisposeWith(_subscriptions);

        // The years label next to each age field tracks the field itself.
        _t0YearsLabelHelper = this.WhenAnyValue(v => v.T0Days)
            .Select(Projections.CreepEvaluationAgeProjection.YearsLabel)
            .ToProperty(this, x => x.T0YearsLabel);
        _tsYearsLabelHelper = this.WhenAnyValue(v => v.TsDays)
            .Select(Projections.CreepEvaluationAgeProjection.YearsLabel)
            .ToProperty(this, x => x.TsYearsLabel);
    }

    /// <summary>
    /// One resolved age everywhere. Typing a value pins a manual age through the store;
    /// switching strategy lets it float with the design life.
    /// </summary>
    private void EditEnteredAge(double days)
    {
        // A write-back of the displayed value is within 1e-9 days of the resolved age and is
        // dropped. Without this guard, every binding refresh would pin a manual age.
        if (System.Math.Abs(_resolvedAge.Days - days) <= 1e-9) return;
        // Typing always pins a Manual age, even while the strategy is automatic. That moves the
        // stored strategy to manual.
        _stateStore.Dispatch(EditDescriptors.EditConcreteAge(days),
            s => s with { CreepShrinkage = s.CreepShrinkage with { EvaluationAge = new CreepEvaluationAge.Manual(days) } });
    }

    /// <summary>
    /// The grade must carry Fcm_MPa. Nullable.Value throws InvalidOperationException when it is
    /// null.
    /// </summary>
    private ZalroNo.Section.Core.Services.Popups.CreepShrinkageReportInputs BuildReportInputs(
        (double T0Days, double TsDays, double RhPercent, CementClass CementClass, double EffectiveH0Mm) v,
        GeometryState geometry,
        DryingExposureSettings exposure,
        ConcreteGrade grade,
        Projections.CreepEvaluationAgeResolution age,
        IEurocode2Version version) =>
        new(
            v.EffectiveH0Mm,
            grade.Fck_MPa.Megapascals(),
            grade.Fcm_MPa!.Value.Megapascals(),
            v.RhPercent / 100.0,                              // store 0..1, calculate 0..1
            age.Days,
            v.T0Days,
            v.TsDays,
            v.CementClass,
            geometry,
            exposure,
            age.Origin,
            version);

    /// <summary>
    /// Notional size and the main creep + shrinkage recalculation.
    /// </summary>
    private void SetupCalculatedProperties(
        System.IObservable<Projections.CreepEvaluationAgeResolution> resolvedAge,
        System.IObservable<IEurocode2Version> edition)
    {
        // Effective geometry: the exposed perimeter and the notional size h₀ follow the geometry
        // and the §D.5 drying exposure synchronously.
        this.WhenAnyValue(
                x => x.CurrentGeometry,
                x => x.DryingExposure)
            .Subscribe(t =>
            {
                // This runs synchronously on every geometry or exposure change. It is not
                // throttled, so h₀ is current before the throttled pipelines read it.
                var (g, exposure) = t;
                EffectiveExposedPerimeterMm = DryingExposureCalculator.EffectiveExposedPerimeter_mm(
                    exposure, g);
                // The notional-size clause comes from the _version held at the time of the call.
                // An edition change alone does not re-run this subscription.
                EffectiveH0Mm = H0CalculationReport.Compute(g, exposure, _version.CreepPanelClauses.NotionalSize).Value.Millimeters;
            })
            .DisposeWith(_subscriptions);

        // Main creep + shrinkage recalculation (inputs, concrete grade, the manual/auto modes,
        // the resolved age and the edition), settled over 50 ms.
        this.WhenAnyValue(
                x => x.T0Days,
                x => x.TsDays,
                x => x.RhPercent,
                x => x.SelectedCementClass,
                x => x.EffectiveH0Mm)
            .CombineLatest(
                _stateStore.State.Select(s => s.Concrete.Grade).DistinctUntilChanged(),
                this.WhenAnyValue(
                    x => x.IsCreepAutoCalculation,
                    x => x.ManualCreepCoefficient,
                    x => x.IsShrinkageAutoCalculation,
                    x => x.ManualShrinkageStrainPermille),
                resolvedAge,
                edition,
                (inputs, grade, mode, age, version) => grade)
            .Throttle(System.TimeSpan.FromMilliseconds(50), _backgroundScheduler)
            .ObserveOn(_mainScheduler)
            .Subscribe(RecalculateValues)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Note for engineers visiting a project whose creep was left at an earlier edition's default.
    /// Null when the flag is not set: the notice collapses away.
    /// </summary>
    private static string? NoticeFor(CreepShrinkageState creep) =>
        creep.CreepLeftAtOldDefault
            ? "Creep was left at an earlier version's default, φ = 0, so the quasi-permanent checks and any prestress losses take no creep."
            : null;

    /// <summary>
    /// Forwards the drying-exposure settings the popup hands over into the store.
    /// </summary>
    public void UpdateDryingExposure(DryingExposureSettings settings)
    {
        // A null from the popup is ignored and the stored exposure stays unchanged.
        if (settings == null) return;
        DryingExposure = settings;
    }

    /// <summary>Applies a recalculation to the panel results.</summary>
    private void RecalculateValues(ConcreteGrade grade)
    {
        (CreepCoefficient, ShrinkageStrain, DryingShrinkage, AutogenousShrinkage) = Recalculate(grade);
    }

    /// <summary>
    /// Direct computation over the current inputs, the saved geometry and the state's
    /// evaluation age.
    /// </summary>
    private (CreepPanelResult<CalcExpr> Creep, CreepPanelResult<CalcExpr> Shrinkage, CreepPanelResult<CalcExpr> Drying, CreepPanelResult<CalcExpr> Autogenous)
        Recalculate(ConcreteGrade grade)
    {
        // All inputs are read at call time from the properties, _resolvedAge and _version.
        var inputs = BuildReportInputs(
            (T0Days, TsDays, RhPercent, SelectedCementClass, EffectiveH0Mm),
            CurrentGeometry, DryingExposure, grade, _resolvedAge, _version);
        // Only creep and total shrinkage switch to manual. Drying and autogenous shrinkage are
        // always computed from the inputs. The manual paths receive the nullable values as they
        // are, including null.
        return (
            IsCreepAutoCalculation
                ? Projections.CreepPanelProjection.CreepCoefficient(inputs)
                : Projections.CreepPanelProjection.ManualCreepCoefficient(ManualCreepCoefficient),
            IsShrinkageAutoCalculation
                ? Projections.CreepPanelProjection.ShrinkageStrain(inputs)
                : Projections.CreepPanelProjection.ManualShrinkageStrain(ManualShrinkageStrainPermille),
            Projections.CreepPanelProjection.DryingShrinkage(inputs),
            Projections.CreepPanelProjection.AutogenousShrinkage(inputs));
    }

    public void Dispose() => _subscriptions.Dispose();
}
