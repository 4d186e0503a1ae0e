/*
 * Runs the concrete material editor. Four scalar inputs (grade, diagram choice, largest aggregate
 * size and strong coarse aggregate) are bound to the Concrete slice of the shared state store
 * through one ScalarSliceBinder, and the readouts are Rx pipelines built from those inputs. The
 * selected grade drives the strength readouts, provenance labels, popups and two stress-strain
 * charts. The active design code is read from the store and shared as a replayed stream; it
 * supplies the national annex and Eurocode 2 version behind αcc, γc, λ, η, fcd and Ecm. A grade
 * picker and a custom grade editor write back into the selection, and the user material library
 * supplies custom grade definitions. Subscriptions and child viewmodels are collected in one
 * disposable bag, which Dispose releases.
 */
namespace ZalroNo.Section.Core.ViewModels.Materials;

using System.Collections.Immutable;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Materials.Services.PersistedLibraries;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.Telemetry;
using ZalroNo.UI.Models;

using DynamicData.Binding;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

/// <summary>
/// Concrete material viewmodel: each editor writes its scalar into the
/// <c>Concrete</c> slice of the application state through
/// <see cref="ScalarSliceBinder.For{S}"/>; the readouts and charts read that
/// one slice.
/// </summary>
public partial class ConcreteViewModel : RoutableViewModelBase, IDisposable
{
    // The editable inputs. Each is a scalar field holding one value of the
    // concrete slice; the grade selector and the aggregate size are throttled,
    // the rest dispatch immediately.
    private readonly StateStore _stateStore;
    /// <summary>
    /// Read only by the grade setter, which records one feature-usage event for each real grade
    /// change.
    /// </summary>
    private readonly ITelemetryService _telemetryService;
    private readonly global::ZalroNo.Desktop.Notifications.IToastService _toastService;
    /// <summary>
    /// Looks up the user-library grade whose definition matches a grade, and removes and restores
    /// user grades.
    /// </summary>
    private readonly MaterialLibraryService _libraryService;
    /// <summary>
    /// Resolves picker choices to library entries and maps a grade name to the standard table it is
    /// published in.
    /// </summary>
    private readonly ConcreteGradeCatalog _gradeCatalog;
    /// <summary>
    /// Backing field for SelectedConcreteGrade. It is created by the binder in the constructor, so
    /// the property must not be read before that point.
    /// </summary>
    private readonly ScalarField<ConcreteGrade> _selectedConcreteGrade;
    /// <summary>
    /// Owns the link between this viewmodel and the Concrete slice. It is also added to the
    /// disposable bag, so disposing the viewmodel ends its subscriptions.
    /// </summary>
    private readonly ScalarSliceBinder<ConcreteState> _binder;

    /// <summary>The design-library grade browser, panes, menu and wiring.</summary>
    public GradePickerViewModel GradePicker { get; }

    /// <summary>This session's standing against the shared grade library.</summary>
    public GradeLibraryStatus LibraryStatus { get; }

    /// <summary>The currently selected grade. Throttled dispatch.</summary>
    public ConcreteGrade SelectedConcreteGrade
    {
        // Reads the field's held value, not the store, so it reflects a throttled edit before that
        // edit is dispatched.
        get => _selectedConcreteGrade.Value;
        set
        {
            // An equal grade ends the setter here, so re-selecting the current grade records no
            // telemetry and sends no edit.
            if (value == _selectedConcreteGrade.Value) return;
            // The timer is disposed when the setter returns, so it measures the telemetry call
            // together with the edit.
            using var sw = PerformanceLogger.Time("Concrete.SelectedGrade.StateUpdate", value.Name);
            _telemetryService.TrackFeatureUsage(
                "Material.ConcreteGradeSelected",
                new Dictionary<string, string> { ["Grade"] = value.Name });
            // Hands the grade to its scalar field, registered in the constructor with
            // DispatchMode.Throttled and a SetConcreteGrade descriptor built from the grade name.
            _selectedConcreteGrade.Edit(value);
        }
    }

    /// <summary>Whether the parabolic rectangular stress-strain diagram is used for the ULS chart.</summary>
    public bool UseParabolicRectangular
    {
        get => _useParabolicRectangular.Value;
        // Registered with DispatchMode.Immediate. Apart from the binder, only the ULS chart reacts
        // to this flag, through its own subscription in the constructor.
        set => _useParabolicRectangular.Edit(value);
    }

    /// <summary>Largest aggregate size used in the concrete mix, in mm.</summary>
    public double MaxAggregateSize
    {
        get => _maxAggregateSize.Value;
        // Registered with DispatchMode.Throttled. Nothing in this class reads this value beyond
        // the binder.
        set => _maxAggregateSize.Edit(value);
    }

    /// <summary>Whether the mix uses strong coarse aggregate (only read by a stepped C_Rd,c model).</summary>
    public bool StrongCoarseAggregate
    {
        get => _strongCoarseAggregate.Value;
        // Registered with DispatchMode.Immediate. Whether the editor offers the flag at all comes
        // from OffersStrongCoarseAggregate.
        set => _strongCoarseAggregate.Edit(value);
    }

    /// <summary>
    /// Like the grade field, these three are created by the binder in the constructor; the
    /// properties above dereference them.
    /// </summary>
    private readonly ScalarField<bool> _useParabolicRectangular;
    private readonly ScalarField<double> _maxAggregateSize;
    private readonly ScalarField<bool> _strongCoarseAggregate;

    /// <summary>The custom design library grade whose definition sits under the dropdown, when one has been picked.</summary>
    [Reactive] private global::ZalroNo.Section.Materials.Models.ConcreteLibraryGrade _selectedCustomGradeDefinition;

    /// <summary>The inline form for adding a custom concrete grade.</summary>
    public CustomConcreteGradeEditorViewModel GradeEditor { get; }

    /// <summary>
    /// fck as an input expression built from the grade in MPa. The mean, tensile and modulus
    /// readouts below are computed values instead.
    /// </summary>
    [ObservableAsProperty] private global::ZalroNo.Section.DomainObjects.Expressions.CalcInput<UnitsNet.Pressure> _fckInput;
    [ObservableAsProperty] private global::ZalroNo.Section.DomainObjects.Expressions.CalcValue<UnitsNet.Pressure> _fcmInput;
    [ObservableAsProperty] private global::ZalroNo.Section.DomainObjects.Expressions.CalcValue<UnitsNet.Pressure> _fctmInput;
    [ObservableAsProperty] private global::ZalroNo.Section.DomainObjects.Expressions.CalcValue<UnitsNet.Pressure> _fctkInput;
    [ObservableAsProperty] private global::ZalroNo.Section.DomainObjects.Expressions.CalcValue<UnitsNet.Pressure> _ecmInput;
    /// <summary>
    /// εcu3 from the grade's expression, as a plain number with no expression attached.
    /// </summary>
    [ObservableAsProperty] private double _ecu3Value;
    // The property table the grade's figures are quoted from.
    [ObservableAsProperty] private global::ZalroNo.Section.Core.Services.MaterialStandardTable _propertiesTable =
        global::ZalroNo.Section.Core.Services.MaterialStandardTables.Ec2Concrete;
    // The note shown when the grade's table states its own document; "" otherwise.
    [ObservableAsProperty] private string _derivedFromDesignCodeNote = "";
    /// <summary>
    /// Shown only when the grade's table states its own document, as the text of
    /// DerivedFromDesignCodeNote.
    /// </summary>
    private const string DerivedFromDesignCodeWording =
        "Properties this standard does not publish follow EN 1992-1-1 Table 3.1.";
    /// <summary>
    /// The EC2 concrete table figure, set alongside the note; null when the table does not state
    /// its own document.
    /// </summary>
    [ObservableAsProperty] private global::ZalroNo.Section.Core.Services.StandardTableFigure _derivedFromDesignCodeFigure;
    /// <summary>
    /// One provenance label per readout. Each starts empty and is filled from the grade and its
    /// table.
    /// </summary>
    [ObservableAsProperty] private string _fcmSourceLabel = "";
    [ObservableAsProperty] private string _fctmSourceLabel = "";
    [ObservableAsProperty] private string _fctkSourceLabel = "";
    [ObservableAsProperty] private string _ecmSourceLabel = "";
    [ObservableAsProperty] private string _ecu3SourceLabel = "";
    [ObservableAsProperty] private string _fckSourceLabel = "";
    // The spectrum position of this grade across the concrete strength classes —
    // 0 at C12/15, 1 at C90/105.
    [ObservableAsProperty] private double _strengthSpectrumPosition;
    /// <summary>
    /// λ and η come from the Eurocode 2 version in force. α and β come only from the grade's
    /// parabola projection.
    /// </summary>
    [ObservableAsProperty] private double _lambdaValue;
    [ObservableAsProperty] private double _etaValue;
    [ObservableAsProperty] private double _alphaValue;
    [ObservableAsProperty] private double _betaValue;
    [ObservableAsProperty] private double _fcdValue;
    // The grade's description line.
    [ObservableAsProperty] private string _gradeDescription = "";
    // αcc from the version in force and the National Annex.
    [ObservableAsProperty] private double? _alphaCCValue;
    /// <summary>
    /// γc as the national annex sets it.
    /// </summary>
    [ObservableAsProperty] private double _gammaCValue;
    /// <summary>
    /// True only when the annex's C_Rd,c model reads strong coarse aggregate. The hint is null when
    /// the model reads none.
    /// </summary>
    [ObservableAsProperty] private bool _offersStrongCoarseAggregate;
    [ObservableAsProperty] private string _strongCoarseAggregateHint;
    [ObservableAsProperty] private PopupContent _fcmPopupContent;
    [ObservableAsProperty] private PopupContent _fctmPopupContent;
    [ObservableAsProperty] private PopupContent _fctkPopupContent;
    [ObservableAsProperty] private PopupContent _ecmPopupContent;
    [ObservableAsProperty] private PopupContent _ecu3PopupContent;
    /// <summary>
    /// Starts empty so the fcd popup has content before the first fcd value arrives.
    /// </summary>
    [ObservableAsProperty] private PopupContent _fcdPopupContent = PopupContent.Empty;
    /// <summary>
    /// View-only expansion flags for the form's sections. Only the environment section starts
    /// expanded.
    /// </summary>
    [Reactive] private bool _isEnvironmentExpanded = true;
    [Reactive] private bool _isTimeExpanded;
    [Reactive] private bool _isNotionalSizeExpanded;
    /// <summary>
    /// Both charts start empty. The constructor replaces them with the first real charts before it
    /// returns.
    /// </summary>
    [Reactive] private ChartSpec _stressStrainChart = ChartSpec.Empty;
    [Reactive] private ChartSpec _ulsStressStrainChart = ChartSpec.Empty;
    /// <summary>
    /// Sets the stress at which the Ecm secant is drawn: 0.4 × fcm. For example, fcm 38 MPa gives
    /// 15.2 MPa.
    /// </summary>
    private const double SecantShareOfFcm = 0.4;
    [ObservableAsProperty] private string _profileConcreteWarning;

    /// <summary>
    /// Holds every subscription, ToProperty helper and child built in the constructor; Dispose
    /// releases them together.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>
    /// Builds the concrete viewmodel: the selected grade drives the spectrum
    /// position, the strength readouts, fcd and the two stress-strain charts,
    /// which are rebuilt under throttle when the grade changes; the ULS chart is
    /// also rebuilt when the stress-strain diagram toggles.
    /// </summary>
    public ConcreteViewModel(
        IScreen hostScreen,
        StateStore stateStore,
        MaterialLibraryService libraryService,
        ConcreteGradeCatalog gradeCatalog,
        ITelemetryService telemetryService,
        global::ZalroNo.Desktop.Notifications.IToastService toastService,
        IScheduler? scheduler = null)
        : base(hostScreen, "concrete")
    {
        // The services are stored first because lambdas created below, such as the one in
        // CurrentCodeFactors, read _stateStore when they run.
        _stateStore = stateStore;
        _libraryService = libraryService;
        _gradeCatalog = gradeCatalog;
        _telemetryService = telemetryService;
        _toastService = toastService;

        // The banner factory re-reads the library service's fault and refusal properties each time
        // it is called, so it reports their state at call time.
        LibraryStatus = new GradeLibraryStatus(
            gradeCatalog, libraryService, toastService,
            () => GradeLibraryBanner.For(
                libraryService.FileFault, libraryService.SavesAreNotLanding,
                libraryService.RefusedGrades, libraryService.RefusedLibraries));
        _subscriptions.Add(LibraryStatus);

        // A supplied scheduler replaces the main-thread scheduler for every ObserveOn and Throttle
        // in this constructor, and for the binder.
        var sched = scheduler ?? RxSchedulers.MainThreadScheduler;

        // Each editor writes into the one Concrete slice. The grade selector and
        // the aggregate size are throttled; the rest dispatch immediately.
        _binder = ScalarSliceBinder.For<ConcreteState>(
            stateStore,
            readSlice: s => s.Concrete,
            writeSlice: (s, c) => s with { Concrete = c },
            host: this,
            scheduler: sched);
        // The slice writer copies the whole state with only Concrete replaced, so other slices
        // pass through unchanged.
        _subscriptions.Add(_binder);

        // Each field pairs a property name, an edit-descriptor factory taking the old and new
        // value, a dispatch mode, and a read and a copy-with write on ConcreteState. These fields
        // must exist before any WhenAnyValue below, because the properties dereference them.
        _selectedConcreteGrade = _binder.Value<ConcreteGrade>(
            nameof(SelectedConcreteGrade),
            (_, to) => EditDescriptors.SetConcreteGrade(to.Name),
            DispatchMode.Throttled,
            c => c.Grade,
            (c, v) => c with { Grade = v });

        _useParabolicRectangular = _binder.Value<bool>(
            nameof(UseParabolicRectangular),
            (_, to) => EditDescriptors.SetUseParabolicRectangular(to),
            DispatchMode.Immediate,
            c => c.UseParabolicRectangular,
            (c, v) => c with { UseParabolicRectangular = v });

        _maxAggregateSize = _binder.Value<double>(
            nameof(MaxAggregateSize),
            (_, to) => EditDescriptors.EditMaxAggregateSize(to),
            DispatchMode.Throttled,
            c => c.MaxAggregateSize_mm,
            (c, v) => c with { MaxAggregateSize_mm = v });

        _strongCoarseAggregate = _binder.Value<bool>(
            nameof(StrongCoarseAggregate),
            (_, to) => EditDescriptors.SwitchStrongCoarseAggregate(to),
            DispatchMode.Immediate,
            c => c.StrongCoarseAggregate,
            (c, v) => c with { StrongCoarseAggregate = v });

        // The version is passed as a lambda, so the editor reads the design code in force each
        // time it asks, not the one present at construction.
        GradeEditor = new CustomConcreteGradeEditorViewModel(
            libraryService, gradeCatalog, () => CurrentCodeFactors().Version, telemetryService, toastService);
        // Added to the bag so the editor's own subscriptions end with this viewmodel.
        _subscriptions.Add(GradeEditor);

        // The picker, wired to the catalog, the grade editor and this viewmodel's selection.
        GradePicker = new GradePickerWiring<ConcreteLibraryGrade, ConcreteGrade>
        {
            Catalog = gradeCatalog,
            MaterialName = "concrete",
            ProjectGrade = _binder.Slice.Select(c => c.Grade),
            GradeOf = entry => entry.Grade,
            NameOf = grade => grade.Name,
            Refusals = stateStore.Refusals,
            MainScheduler = sched,
            Definition = choice => gradeCatalog.Definition(choice.Id),
            ChoiceFor = stored => gradeCatalog.Find(stored.Id),
            Pick = OnGradePickerGradeSelected,
            OffersQuickAccess = true,
            Saved = GradeEditor.Saved,
            RememberDefinition = entry => SelectedCustomGradeDefinition = entry,
            SelectDirectly = entry => SelectedConcreteGrade = entry.Grade,
            StartNewGrade = () => GradeEditor.ShowCustomGradeFormCommand
                .Execute()
                .Subscribe(),
            StartEditGrade = GradeEditor.StartEditGrade,
            StartDuplicateGrade = GradeEditor.StartDuplicateGrade,
            RemoveGrade = RemoveCustomGrade,
            DefineRecognisedDesignation = GradeEditor.StartGradeFromDesignation,
        }.Build(_subscriptions);

        // A grade that changes in the slice looks up its custom-grade definition,
        // unless the definition already held is for that grade.
        _binder.Slice
            .Select(c => c.Grade)
            .DistinctUntilChanged()
            .ObserveOn(sched)
            .Select(_ => _binder.Current.Grade)
            .Where(grade => SelectedCustomGradeDefinition?.Grade != grade)
            .Subscribe(grade => SelectedCustomGradeDefinition = _libraryService.FindUserGradeByDefinition(grade))
            .DisposeWith(_subscriptions);

        // The warning the picked profile raises against the concrete grade.
        _profileConcreteWarningHelper = ProfileConcreteWarningOf(stateStore, sched);

        // Code factors driven by the active EC2 selection (national annex + version). The latest
        // is replayed, so the readers subscribed further down also start from the current selection.
        var codeFactors = stateStore.State
            .Select(s => s.DesignCode)
            .DistinctUntilChanged()
            .Select(CodeFactorsOf)
            .ObserveOn(sched)
            .Replay(1)
            .RefCount();
        // codeFactors turns each distinct DesignCode into a national annex and version pair once,
        // moves it onto the scheduler, and is shared with Replay(1).RefCount(). Later subscribers
        // therefore get the latest pair at once, and CreateDesignCode is not called again for each
        // reader. αcc may be null.
        _alphaCCValueHelper = codeFactors.Select(f => f.Version.FcdReduction.AlphaCc(f.Na)).ToProperty(this, x => x.AlphaCCValue);
        _gammaCValueHelper = codeFactors.Select(f => f.Na.GammaConcrete).ToProperty(this, x => x.GammaCValue);
        _offersStrongCoarseAggregateHelper = codeFactors.Select(f => f.Na.CRdcModel.ReadsStrongCoarseAggregate).ToProperty(this, x => x.OffersStrongCoarseAggregate);
        // The first case of Match covers a model that reads no coarse aggregate, which gives a
        // null hint. The other case takes its wording from ShearResistanceCoefficientCopy.
        _strongCoarseAggregateHintHelper = codeFactors.Select(f => f.Na.CRdcModel.Match<string>(
            // The model reads no coarse aggregate — nothing to hint.
            _ => null,
            ShearResistanceCoefficientCopy.StrongCoarseAggregateHint)).ToProperty(this, x => x.StrongCoarseAggregateHint);

        // After the first emission, rebuild the charts. The first value is
        // covered by the initial chart setup further down.
        codeFactors
            .Skip(1)
            .Subscribe(_ =>
            {
                // Skip(1) above drops the replayed current pair, which the constructor's own chart
                // build already covers. Both charts read the design code through
                // CurrentCodeFactors, so they pick up the new national annex and version here.
                UpdateStressStrainChart();
                UpdateUlsStressStrainChart();
            })
            .DisposeWith(_subscriptions);

        // WhenAnyValue emits the current grade on subscription, so each readout built from it gets
        // a value during construction.
        var concreteGradeObs = this.WhenAnyValue(x => x.SelectedConcreteGrade);

        // The variable is given a LaTeX name, its value in MPa and a label, and is wrapped as a
        // pressure input in megapascals.
        _fckInputHelper = concreteGradeObs
            .Select(grade => new CalcInput<global::UnitsNet.Pressure>(
                Expr.Var("f_{\\mathrm{ck}}", grade.Fck_MPa, "MPa") with { Label = "characteristic concrete strength" },
                global::UnitsNet.Units.PressureUnit.Megapascal))
            .ToProperty(this, x => x.FckInput);

        _fcmInputHelper = concreteGradeObs
            .Select(grade => MaterialExprs.Fcm(grade))
            .ToProperty(this, x => x.FcmInput);

        _fctmInputHelper = concreteGradeObs
            .Select(grade => MaterialExprs.Fctm(grade))
            .ToProperty(this, x => x.FctmInput);

        // fcm, fctm and fctk come from the grade alone, so a change of design code leaves them
        // unchanged.
        _fctkInputHelper = concreteGradeObs
            .Select(grade => MaterialExprs.Fctk(grade))
            .ToProperty(this, x => x.FctkInput);

        // The Eurocode 2 version in force, seeded with the current one, so Ecm
        // follows the version selected.
        var ec2Version = codeFactors.Select(f => f.Version)
            .StartWith(CurrentCodeFactors().Version)
            .DistinctUntilChanged()
            .Replay(1).RefCount();

        // CombineLatest waits until both streams have a value. The ec2Version stream's StartWith
        // supplies the current version at once, so Ecm does not wait for the scheduled codeFactors
        // emission.
        _ecmInputHelper = concreteGradeObs
            .CombineLatest(ec2Version, (grade, version) => version.SecantModulus(grade).Calc)
            .ToProperty(this, x => x.EcmInput);

        _ecu3ValueHelper = concreteGradeObs
            .Select(grade => MaterialExprs.Ecu3(grade).Value)
            .ToProperty(this, x => x.Ecu3Value);

        // The standard table rides with the grade that is looked up in it, so
        // a saved library changes the table and the figure shown for it
        // together — never one ahead of the other.
        var gradeAndTable = concreteGradeObs
            .CombineLatest(LibraryStatus.ProvenanceStale, (grade, _) => grade)
            .Select(grade => (grade, table: _gradeCatalog.PublishedAs(grade.Name)))
            .Replay(1).RefCount();

        _propertiesTableHelper = gradeAndTable
            .Select(t => MaterialStandardTables.ForConcrete(t.table))
            .ToProperty(this, x => x.PropertiesTable);

        // DistinctUntilChanged makes the note and figure below change only when the flag flips,
        // not on every grade change.
        var derivesAFigure = gradeAndTable
            .Select(t => MaterialProvenanceCopy.StatesItsOwnDocument(t.table))
            .DistinctUntilChanged()
            .Replay(1).RefCount();

        // The note and the figure come from the same flag, so either both are shown or neither is.
        _derivedFromDesignCodeNoteHelper = derivesAFigure
            .Select(derives => derives ? DerivedFromDesignCodeWording : "")
            .ToProperty(this, x => x.DerivedFromDesignCodeNote);

        _derivedFromDesignCodeFigureHelper = derivesAFigure
            .Select(derives => derives
                ? MaterialStandardTables.Ec2Concrete.Figure
                : null)
            .ToProperty(this, x => x.DerivedFromDesignCodeFigure);

        // Each label passes the grade's value, the EC2 clause for both clause arguments, and
        // whether the table states its own document.
        _fcmSourceLabelHelper = gradeAndTable
            .Select(t => MaterialProvenanceCopy.Of(
                t.grade.Fcm_MPa, "EC2 Table 3.1", "EC2 Table 3.1",
                MaterialProvenanceCopy.StatesItsOwnDocument(t.table)))
            .ToProperty(this, x => x.FcmSourceLabel);

        _fctmSourceLabelHelper = gradeAndTable
            .Select(t => MaterialProvenanceCopy.Of(
                t.grade.Fctm_MPa, "EC2 Table 3.1", "EC2 Table 3.1",
                MaterialProvenanceCopy.StatesItsOwnDocument(t.table)))
            .ToProperty(this, x => x.FctmSourceLabel);

        _fctkSourceLabelHelper = gradeAndTable
            .Select(t => MaterialProvenanceCopy.Of(
                t.grade.Fctk005_MPa, "EC2 Table 3.1", "EC2 Table 3.1",
                MaterialProvenanceCopy.StatesItsOwnDocument(t.table)))
            .ToProperty(this, x => x.FctkSourceLabel);

        // The secant-modulus result is computed once for each grade, table and version, and shared
        // by the Ecm label and the Ecm popup.
        var ecmVersion = gradeAndTable.CombineLatest(ec2Version,
                (t, version) => (t.grade, t.table, secant: version.SecantModulus(t.grade)))
            .Replay(1).RefCount();

        // Unlike the other labels, the clause comes from the secant result, so it follows the
        // version in force.
        _ecmSourceLabelHelper = ecmVersion
            .Select(t => MaterialProvenanceCopy.Of(t.secant.Resolved, t.secant.Clause,
                "EC2 Table 3.1", MaterialProvenanceCopy.StatesItsOwnDocument(t.table)))
            .ToProperty(this, x => x.EcmSourceLabel);

        _ecu3SourceLabelHelper = gradeAndTable
            .Select(t => MaterialProvenanceCopy.Of(
                t.grade.EpsilonCu3_Permille, "EC2 Table 3.1", "EC2 Table 3.1",
                MaterialProvenanceCopy.StatesItsOwnDocument(t.table)))
            .ToProperty(this, x => x.Ecu3SourceLabel);

        // DistinctUntilChanged means the fck label is re-raised only when its text differs.
        _fckSourceLabelHelper = gradeAndTable
            .Select(t => MaterialProvenanceCopy.OfGrade(t.table))
            .DistinctUntilChanged()
            .ToProperty(this, x => x.FckSourceLabel);

        _gradeDescriptionHelper = gradeAndTable
            .Select(t => MaterialProvenanceCopy.GradeLine(t.grade.Name, t.grade.Description, t.table))
            .DistinctUntilChanged()
            .ToProperty(this, x => x.GradeDescription);

        // These readouts only emit after codeFactors has emitted; until then they hold their
        // default of zero.
        _lambdaValueHelper = concreteGradeObs
            .CombineLatest(codeFactors, (grade, f) => f.Version.GetLambda(grade.Fck_MPa.Megapascals()))
            .ToProperty(this, x => x.LambdaValue);

        _etaValueHelper = concreteGradeObs
            .CombineLatest(codeFactors, (grade, f) => f.Version.GetEta(grade.Fck_MPa.Megapascals()))
            .ToProperty(this, x => x.EtaValue);

        // α and β ignore the design code and change only with the grade.
        _alphaValueHelper = concreteGradeObs
            .Select(g => StressBlockFactorProjection.Parabola(g).Alpha)
            .ToProperty(this, x => x.AlphaValue);

        _betaValueHelper = concreteGradeObs
            .Select(g => StressBlockFactorProjection.Parabola(g).Beta)
            .ToProperty(this, x => x.BetaValue);

        // fcdInput keeps the version next to fcd so the popup can cite the version that produced
        // the value. It is replayed and shared, so the readout and the popup use one calculation.
        var fcdInput = concreteGradeObs
            .CombineLatest(codeFactors, (grade, f) =>
            {
                // γc is read from the national annex and passed in beside it.
                var calc = MaterialExprs.Fcd(f.Version, grade.Fck_MPa.Megapascals(), f.Na, f.Na.GammaConcrete);
                return (calc.F_cd, f.Version);
            })
            .Replay(1).RefCount();

        // The readout shows the design strength converted to MPa.
        _fcdValueHelper = fcdInput.Select(c => c.F_cd.Value.Megapascals).ToProperty(this, x => x.FcdValue);

        // Maps fck linearly from 12 to 90 MPa onto 0 to 1 and clamps the result. For example, fck
        // 30 gives 18/78 ≈ 0.23, fck 100 gives 1.13 clamped to 1, and fck 8 clamps to 0.
        _strengthSpectrumPositionHelper = concreteGradeObs.Select(g => (g.Fck_MPa - 12.0) / 78.0)
            .Select(v => Math.Clamp(v, 0.0, 1.0))
            .ToProperty(this, x => x.StrengthSpectrumPosition);
        // Builds the first charts synchronously, so the view has real charts before any throttled
        // or scheduled rebuild arrives.
        UpdateStressStrainChart();
        UpdateUlsStressStrainChart();

        // Each popup gets the grade's expression, the value cited to EC2 Table 3.1, and a
        // conversion note taken from the table.
        _fcmPopupContentHelper = gradeAndTable
            .Select(t => ConcretePopupBuilder.BuildFcm(MaterialExprs.Fcm(t.grade).Expr, t.grade.Fcm_MPa.CitedIn("EC2 Table 3.1"),
                MaterialProvenanceCopy.ConvertedFrom(t.grade.Fcm_MPa, t.table)))
            .ToProperty(this, x => x.FcmPopupContent);

        _fctmPopupContentHelper = gradeAndTable
            .Select(t => ConcretePopupBuilder.BuildFctm(MaterialExprs.Fctm(t.grade).Expr, t.grade.Fctm_MPa.CitedIn("EC2 Table 3.1"),
                MaterialProvenanceCopy.ConvertedFrom(t.grade.Fctm_MPa, t.table)))
            .ToProperty(this, x => x.FctmPopupContent);

        _fctkPopupContentHelper = gradeAndTable
            .Select(t => ConcretePopupBuilder.BuildFctk(MaterialExprs.Fctk(t.grade).Expr, t.grade.Fctk005_MPa.CitedIn("EC2 Table 3.1"),
                MaterialProvenanceCopy.ConvertedFrom(t.grade.Fctk005_MPa, t.table)))
            .ToProperty(this, x => x.FctkPopupContent);

        _ecmPopupContentHelper = ecmVersion
            .Select(t => ConcretePopupBuilder.BuildEcm(t.secant.Calc.Expr, t.secant.CitedIn,
                MaterialProvenanceCopy.ConvertedFrom(t.secant.Resolved, t.table)))
            .ToProperty(this, x => x.EcmPopupContent);

        _ecu3PopupContentHelper = gradeAndTable
            .Select(t => ConcretePopupBuilder.BuildEcu3(MaterialExprs.Ecu3(t.grade).Expr, t.grade.EpsilonCu3_Permille.CitedIn("EC2 Table 3.1"),
                MaterialProvenanceCopy.ConvertedFrom(t.grade.EpsilonCu3_Permille, t.table)))
            .ToProperty(this, x => x.Ecu3PopupContent);

        // The fcd popup is built from the version carried with fcd.
        _fcdPopupContentHelper = fcdInput
            .Select(c => ConcretePopupBuilder.BuildFcd(c.F_cd.Expr, c.Version))
            .ToProperty(this, x => x.FcdPopupContent);

        // The initial value also passes through this stream, so the charts are rebuilt once more
        // about 50 ms after construction. Rapid grade changes collapse into one rebuild after 50
        // ms of quiet; the log line runs for every trigger, before the throttle.
        this.WhenAnyValue(x => x.SelectedConcreteGrade)
            .Do(_ => PerformanceLogger.LogInfo("Concrete.StressStrain.Trigger fired"))
            .Throttle(TimeSpan.FromMilliseconds(50), sched)
            .ObserveOn(sched)
            .Subscribe(_ =>
            {
                using var sw = PerformanceLogger.Time("Concrete.StressStrain.Rebuild");
                UpdateStressStrainChart();
                UpdateUlsStressStrainChart();
            })
            .DisposeWith(_subscriptions);

        // Skip(1) drops the value WhenAnyValue emits on subscription. Only the ULS chart depends
        // on the diagram choice, so only that chart is rebuilt.
        this.WhenAnyValue(x => x.UseParabolicRectangular)
            .Skip(1)
            .ObserveOn(sched)
            .Subscribe(_ => UpdateUlsStressStrainChart())
            .DisposeWith(_subscriptions);
    }

    private void UpdateStressStrainChart()
    {
        using var perfSw = PerformanceLogger.Time("Concrete.UpdateStressStrainChart");
        // fck and fcm are in MPa; fcm.Value unwraps the grade's value holder.
        var fck = SelectedConcreteGrade.Fck_MPa;
        var fcm = SelectedConcreteGrade.Fcm_MPa.Value;
        // The grade's Ecm as the version in force sets it.
        var ecm = CurrentCodeFactors().Version.SecantModulus(SelectedConcreteGrade).Value.Megapascals;

        // Strains are scaled to per mille for plotting. εc1 is converted back to plain strain
        // before it is passed to k_sargin.
        var epsC1 = EC2Formulas.eps_c1(fcm) * 1000.0;
        var epsCu1 = EC2Formulas.eps_cu1(fck) * 1000.0;
        var kSargin = EC2Formulas.k_sargin(ecm, fcm, epsC1 / 1000.0);

        // The Sargin curve up to εcu1, capped at fcm, then a drop to zero.
        var curvePoints = ImmutableArray.CreateBuilder<CurvePoint>();
        // Steps in 0.05 ‰ from zero. εcu1 is usually not a whole number of steps, so the last
        // sample can fall short of it; that is why a closing point is added after the loop. When
        // εcu1 is not negative, the e = 0 sample always gives the list at least one point.
        for (var e = 0.0; e <= epsCu1; e += 0.05)
        {
            // x is the strain as a share of εc1. Each stress is clamped to the range 0 to fcm so
            // the curve never goes above its peak line or below zero.
            var x = e / epsC1;
            var y = fcm * (kSargin * x - x * x) / (1.0 + (kSargin - 2.0) * x);
            y = Math.Max(0.0, Math.Min(y, fcm));
            curvePoints.Add(new CurvePoint(e, y));
        }

        // Carries the last sampled stress out to εcu1 and then drops it vertically to zero, so the
        // curve ends in a clean edge.
        var lastPlateauY = curvePoints[curvePoints.Count - 1].Y;
        curvePoints.Add(new CurvePoint(epsCu1, lastPlateauY));
        curvePoints.Add(new CurvePoint(epsCu1, 0.0));

        var chartCurves = curvePoints.ToImmutable();

        // The Ecm secant: a chord from the origin to 0.4 fcm at the strain Ecm gives it.
        var responsePoint = new CurvePoint(SecantShareOfFcm * fcm / ecm * 1000.0, SecantShareOfFcm * fcm);

        // Besides the curve, the chart has dashed guides at fcm and εc1, a solid Ecm chord from
        // the origin to the 0.4 fcm point, and a note series at that point that prints Ecm in GPa.
        // For example, fcm 38 and Ecm 33000 MPa put the point at 15.2 MPa and 0.46 ‰.
        var curves = ImmutableArray.Create(
            new CurveSeriesData("curve", chartCurves, Role: CurveRole.Primary),
            new CurveSeriesData("fcm-line", ImmutableArray.Create(
                    new CurvePoint(0, fcm), new CurvePoint(epsC1, fcm)),
                Role: CurveRole.Reference, Style: CurveStyle.Dashed),
            new CurveSeriesData("εc1-line", ImmutableArray.Create(
                    new CurvePoint(epsC1, 0), new CurvePoint(epsC1, fcm)),
                Role: CurveRole.Reference, Style: CurveStyle.Dashed),
            new CurveSeriesData("Ecm-line",
                ImmutableArray.Create(new CurvePoint(0, 0), responsePoint),
                Role: CurveRole.Reference, Style: CurveStyle.Solid),
            new CurveSeriesData(FormattableString.Invariant($"$E_{{cm}}$ = {ecm / 1000:F1} GPa"),
                [responsePoint], Role: CurveRole.Note, Style: CurveStyle.Solid));

        // Tick text uses the invariant culture, so the decimal separator does not depend on the
        // machine's locale.
        var xTicks = ImmutableArray.Create(
            new AxisTick(0, "0"),
            new AxisTick(epsC1, FormattableString.Invariant($"$\\varepsilon_{{c1}}$ = {epsC1:F1}")),
            new AxisTick(epsCu1, FormattableString.Invariant($"$\\varepsilon_{{cu1}}$ = {epsCu1:F1} ‰")));
        var yTicks = ImmutableArray.Create(
            new AxisTick(0, "0"),
            new AxisTick(fcm, FormattableString.Invariant($"$f_{{cm}}$ = {fcm:F0} MPa")));

        // The strain axis is fixed at 0 to 4 ‰ whatever the grade. The stress axis leaves 15 %
        // headroom above fcm.
        StressStrainChart = new ChartSpec(
            new AxisSpec(string.Empty, "‰", 0, 4, false, xTicks, false, false),
            new AxisSpec(string.Empty, "MPa", 0, fcm * 1.15, false, yTicks, false, false),
            curves);
    }

    private void UpdateUlsStressStrainChart()
    {
        using var perfSw = PerformanceLogger.Time("Concrete.UpdateUlsStressStrainChart");
        // Picks the diagram from the flag. Both builders read the grade and the design code in
        // force when they are called.
        UlsStressStrainChart = UseParabolicRectangular
            ? BuildUlsParabolicRectangularChart()
            : BuildUlsRectangularStressBlockChart();
    }

    /// <summary>
    /// Reads the store's current state synchronously rather than the codeFactors stream, so it
    /// works both during construction and inside chart rebuilds.
    /// </summary>
    private CodeFactors CurrentCodeFactors()
        => CodeFactorsOf(_stateStore.CurrentState.DesignCode);

    private readonly record struct CodeFactors(
        IEurocode2NationalAnnex Na,
        global::ZalroNo.Section.DesignCodes.Eurocode2.Versions.IEurocode2Version Version);

    /// <summary>
    /// Static, and depends only on the DesignCode slice. CreateDesignCode is called again on every
    /// call.
    /// </summary>
    private static CodeFactors CodeFactorsOf(DesignCodeState designCode)
    {
        var selection = designCode.CreateDesignCode();
        return new CodeFactors(selection.NationalAnnex, selection.Version);
    }

    private ChartSpec BuildUlsRectangularStressBlockChart()
    {
        // Draws the rectangular stress block: zero stress up to εcu3 × (1 − λ), then η × fcd out
        // to εcu3, then a drop to zero. For example, εcu3 3.5 ‰ and λ 0.8 put the step at 0.7 ‰.
        var grade = SelectedConcreteGrade;
        var fck = grade.Fck_MPa;
        var ecu3 = grade.EpsilonCu3_Permille.Value;
        var (na, version) = CurrentCodeFactors();
        var eta = version.GetEta(UnitsNetExtensions.Megapascals(fck));
        var lambda = version.GetLambda(UnitsNetExtensions.Megapascals(fck));
        // The chart multiplies η into the EC2Formulas.fcd value itself; the fcd readout comes from
        // MaterialExprs.Fcd instead.
        var fcd = eta * EC2Formulas.fcd(version, fck, na, na.GammaConcrete);
        var xStress = ecu3 * (1 - lambda);

        var points = ImmutableArray.Create(
            new CurvePoint(0, 0),
            new CurvePoint(xStress, 0),
            new CurvePoint(xStress, fcd),
            new CurvePoint(ecu3, fcd),
            new CurvePoint(ecu3, 0));

        var curves = ImmutableArray.Create(
            new CurveSeriesData("stress-block", points, Role: CurveRole.Primary),
            new CurveSeriesData("fcd-line", ImmutableArray.Create(
                    new CurvePoint(0, fcd), new CurvePoint(xStress, fcd)),
                Role: CurveRole.Reference, Style: CurveStyle.Dashed));

        var xTicks = ImmutableArray.Create(
            new AxisTick(xStress, FormattableString.Invariant($"$\\varepsilon_{{cu3}}(1-\\lambda)$ = {xStress:F1}")),
            new AxisTick(ecu3, FormattableString.Invariant($"$\\varepsilon_{{cu3}}$ = {ecu3:F1} ‰")));
        var yTicks = ImmutableArray.Create(
            new AxisTick(0, "0"),
            new AxisTick(fcd, FormattableString.Invariant($"$f_{{cd}}$ = {fcd:F1} MPa")));

        // The stress axis is scaled to 1.25 × the block height, and the fcd tick labels the block
        // height.
        return new ChartSpec(
            new AxisSpec(string.Empty, "‰", 0, 4, false, xTicks, false, false),
            new AxisSpec(string.Empty, "MPa", 0, fcd * 1.25, false, yTicks, false, false),
            curves);
    }

    private ChartSpec BuildUlsParabolicRectangularChart()
    {
        // Strains are scaled to per mille. n is the parabola exponent for this fck.
        var fck = SelectedConcreteGrade.Fck_MPa;
        var epsC2 = EC2Formulas.eps_c2(fck) * 1000.0;
        var epsCu2 = EC2Formulas.eps_cu2(fck) * 1000.0;
        var n = EC2Formulas.n_parabolic_rectangular(fck);
        var (na, version) = CurrentCodeFactors();
        var fcd = EC2Formulas.fcd(version, fck, na, na.GammaConcrete);

        var points = ImmutableArray.CreateBuilder<CurvePoint>();
        // The origin is added first and the loop starts one step in, so zero strain is not sampled
        // twice.
        points.Add(new CurvePoint(0, 0));
        for (var e = 0.05; e <= epsC2; e += 0.05)
        {
            // Gives fcd × (1 − (1 − ε/εc2)^n). For example, with εc2 2.0 ‰ and n 2, ε 1.0 ‰ gives
            // 0.75 fcd. The loop bound keeps ε at or below εc2, so the base of the power is never
            // negative.
            var y = fcd * (1 - Math.Pow(1 - e / epsC2, n));
            points.Add(new CurvePoint(e, y));
        }
        // Adds the peak at εc2 explicitly, because the 0.05 ‰ steps may stop short of it. Then
        // comes the plateau at fcd to εcu2 and the drop to zero.
        points.Add(new CurvePoint(epsC2, fcd));
        points.Add(new CurvePoint(epsCu2, fcd));
        points.Add(new CurvePoint(epsCu2, 0));

        var curves = ImmutableArray.Create(
            new CurveSeriesData("curve", points.ToImmutable(), Role: CurveRole.Primary),
            new CurveSeriesData("fcd-line", ImmutableArray.Create(
                    new CurvePoint(0, fcd), new CurvePoint(epsC2, fcd)),
                Role: CurveRole.Reference, Style: CurveStyle.Dashed),
            new CurveSeriesData("εc2-line", ImmutableArray.Create(
                    new CurvePoint(epsC2, 0), new CurvePoint(epsC2, fcd)),
                Role: CurveRole.Reference, Style: CurveStyle.Dashed));

        var xTicks = ImmutableArray.Create(
            new AxisTick(0, "0"),
            new AxisTick(epsC2, FormattableString.Invariant($"$\\varepsilon_{{c2}}$ = {epsC2:F1}")),
            new AxisTick(epsCu2, FormattableString.Invariant($"$\\varepsilon_{{cu2}}$ = {epsCu2:F1} ‰")));
        var yTicks = ImmutableArray.Create(
            new AxisTick(0, "0"),
            new AxisTick(fcd, FormattableString.Invariant($"$f_{{cd}}$ = {fcd:F1} MPa")));

        // Uses the same fixed 0 to 4 ‰ strain axis as the other charts, with 25 % headroom above
        // fcd.
        return new ChartSpec(
            new AxisSpec(string.Empty, "‰", 0, 4, false, xTicks, false, false),
            new AxisSpec(string.Empty, "MPa", 0, fcd * 1.25, false, yTicks, false, false),
            curves);
    }

    /// <summary>Selects a custom design library grade together with its definition.</summary>
    public void SelectCustomGrade(global::ZalroNo.Section.Materials.Models.ConcreteLibraryGrade grade)
    {
        // The definition is set before the grade. The slice subscription skips its lookup when the
        // held definition already matches the new grade, so this entry is kept rather than
        // replaced by a lookup.
        SelectedCustomGradeDefinition = grade;
        SelectedConcreteGrade = grade.Grade;
    }

    /// <summary>Clears the custom grade in force.</summary>
    public void ClearCustomGradeDefinition()
    {
        // Only the held definition is cleared; the selected grade stays as it is.
        SelectedCustomGradeDefinition = null;
    }

    // Removes a custom grade from the user library and offers to undo the removal.
    private void RemoveCustomGrade(global::ZalroNo.Section.Materials.Models.ConcreteLibraryGrade grade)
    {
        // Removal returns nothing when no user grade has that id, and then the method does
        // nothing.
        var removed = _libraryService.RemoveUserGrade(grade.Id);
        if (removed is not { } found)
        {
            return;
        }

        // The removed grade may be the one held as the definition, so the definition is looked up
        // again for the grade still selected.
        SelectedCustomGradeDefinition = _libraryService.FindUserGradeByDefinition(SelectedConcreteGrade);
        // The toast offers an undo that restores the removed grade and then repeats the same
        // definition lookup.
        UndoableGradeDeletion.Announce(_toastService, found.Entry.Grade.Name, found,
            () => _libraryService.RestoreRemovedGrade(found),
            () => SelectedCustomGradeDefinition = _libraryService.FindUserGradeByDefinition(SelectedConcreteGrade));
    }

    private void OnGradePickerGradeSelected(GradeChoice choice)
    {
        // Choices with no definition in the catalog are ignored.
        var entry = _gradeCatalog.Definition(choice.Id);
        if (entry is null)
            return;

        // A custom choice keeps its library definition alongside the grade.
        if (choice.IsCustom)
        {
            SelectCustomGrade(entry);
            return;
        }

        // For a catalog grade, the definition is cleared before the grade is set. The slice
        // subscription may still attach a user-library definition if one matches the new grade.
        ClearCustomGradeDefinition();
        SelectedConcreteGrade = entry.Grade;
    }

    /// <summary>Disposes the reactive subscriptions this viewmodel owns.</summary>
    public void Dispose()
    {
        // Ends every pipeline and child registered in the constructor, including the binder, the
        // library status and the grade editor.
        _subscriptions.Dispose();
    }

    // The warning the picked profile raises against the concrete grade.
    private ObservableAsPropertyHelper<string> ProfileConcreteWarningOf(StateStore stateStore, IScheduler mainScheduler) =>
        stateStore.State
            .Select(s => (s.Geometry, s.Concrete.Grade))
            .DistinctUntilChanged()
            .Select(t => PickedProfileConcreteWarning.For(t.Geometry, t.Grade))
            .DistinctUntilChanged()
            .ObserveOn(mainScheduler)
            .ToProperty(this, x => x.ProfileConcreteWarning)
            .DisposeWith(_subscriptions);
}
