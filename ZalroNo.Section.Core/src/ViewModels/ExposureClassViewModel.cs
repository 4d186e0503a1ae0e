/*
 * Shows the exposure-class durability inputs for a concrete section, keeps them in step with the
 * ExposureClassParameters slice of a StateStore, and derives national-annex values and requirement
 * checks from them. User edits go through the scalar fields into binder dispatches; changes to the
 * store, the slice and the cover service then come back through observable subscriptions, which
 * call RecomputeAutoValues, ApplyCoverResult and the Update…Compliance methods. Those methods set
 * reactive properties, and derived pipelines rebuild the RequirementChecks list and the popup
 * contents from them. Each subscription is collected in _subscriptions and ended by Dispose. The
 * constructor creates the fields, then the subscriptions and derived properties, and finally runs
 * one full recompute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Durability;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials;
using ZalroNo.UI.Models;
using ReactiveUI;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ReactiveUI.SourceGenerators;
using UnitsNet.Units;

namespace ZalroNo.Section.Core.ViewModels;

public partial class ExposureClassViewModel : RoutableViewModelBase, IDisposable
{
    /// <summary>
    /// Cover check row from ApplyCoverResult, or null while there are no main bars. When set, it is
    /// the first entry in RequirementChecks, and its flags feed CoverHasViolation and CanFixCover.
    /// </summary>
    [Reactive] private DetailingCheckDisplay? _coverRow;

    /// <summary>
    /// Backed by WhenCoverHasViolation, so it is recomputed each time the RequirementChecks list is
    /// rebuilt.
    /// </summary>
    [ObservableAsProperty]
    private bool _coverHasViolation;

    /// <summary>True when any requirement check shows a cover violation.</summary>
    private IObservable<bool> WhenCoverHasViolation() =>
        this.WhenAnyValue(x => x.RequirementChecks)
            .Select(checks => checks.Any(c => c.ShowsCoverViolation));

    /// <summary>
    /// Called for each result from the cover service and again when the presence of main bars
    /// changes. The automatic cover label, symbol, note and value are updated before the bar test,
    /// so the automatic display stays current even when no compliance can be judged.
    /// </summary>
    private void ApplyCoverResult(CoverAdequacyResult cover)
    {
        AutoNominalCover = cover.C_nom_required.Value.Millimeters;
        AutoNominalCoverLabel = ReinforcementCoverStrings.RequiredCoverLabel(cover.Piece);
        AutoNominalCoverSymbol = cover.C_nom_required.Symbol;
        // The second argument is true when BarSeat.BendOf returns a value for the current state.
        AutoNominalCoverNote = ReinforcementCoverStrings.WhereTheCoverIsSet(
            cover.Piece,
            BarSeat.BendOf(_stateStore.CurrentState) != null);

        // Assigned before the early return, so the cover popup can still be built while there are
        // no bars.
        CoverResult = cover;

        // With no main bars there is no provided cover yet, so there is nothing
        // to test: leave the compliance row undecided instead of reporting a
        // pass or a fail against a built-in default bar.
        if (!_hasReinforcementBars)
        {
            CoverComplianceStatus = ComplianceStatus.Unknown;
            // Zero follows the convention documented on the field for the case with no main bars.
            ActualCoverAtOutermost_mm = 0;
            CoverRow = null;
            return;
        }

        ActualCoverAtOutermost_mm = cover.C_nom_provided.Value.Millimeters;
        // Maps the three verdicts onto the three compliance states, so a result that was not
        // verified stays Unknown and is never shown as a pass.
        CoverComplianceStatus = cover.Verdict.Match(
            adequate: () => ComplianceStatus.Pass,
            inadequate: () => ComplianceStatus.Fail,
            notVerified: () => ComplianceStatus.Unknown);
        // The row comes from the adequacy display and is passed through CoverFixCommand.Offer with
        // the current state and the service. Its OffersFixCover flag is what CanFixCover looks for
        // in the checks list.
        CoverRow = CoverFixCommand.Offer(
            CoverAdequacyDisplay.Compute(cover).Row, _stateStore.CurrentState, _coverAdequacy);
    }

    /// <summary>
    /// FixCover is enabled only when CoverFixCommand.CanApply allows it for the store and at least
    /// one displayed check offers a cover fix.
    /// </summary>
    private IObservable<bool> CanFixCover =>
        CoverFixCommand.CanApply(
            _stateStore,
            this.WhenAnyValue(x => x.RequirementChecks)
                .Select(checks => checks.Any(c => c.OffersFixCover)));

    /// <summary>
    /// Hands the fix to CoverFixCommand.Apply. Errors raised by the generated FixCoverCommand are
    /// routed through SubscribeCommandErrors in the constructor.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(CanFixCover))]
    private void FixCover() => CoverFixCommand.Apply(_stateStore, _coverAdequacy);

    private readonly StateStore _stateStore;
    private readonly ICoverAdequacyService _coverAdequacy;
    /// <summary>
    /// Holds the binder and every subscription attached with DisposeWith, so that Dispose ends them
    /// together.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>
    /// State slice of the exposure-class parameters behind the view model.
    /// </summary>
    private readonly ScalarSliceBinder<ExposureClassParametersState> _binder;
    /// <summary>
    /// Each field maps one property of ExposureClassParametersState. The public properties read
    /// Value and write through Edit, which dispatches an edit to the store instead of storing the
    /// value locally.
    /// </summary>
    private readonly ScalarField<ExposureClass> _exposureClass;
    private readonly ScalarField<FreezeThawClass?> _freezeThawClass;
    /// <summary>
    /// Read-only because toggling goes through EditIsAutomatic, which can seed the manual values in
    /// the same dispatch.
    /// </summary>
    private readonly ReadOnlyScalarField<bool> _isAutomatic;
    private readonly ScalarField<LifeClass> _lifeClass;
    private readonly ScalarField<CorrosionSensitivity> _corrosionSensitivity;
    private readonly ScalarField<StructuralClass> _structuralClass;
    private readonly ScalarField<PCKlinker> _pcKlinkerValue;
    private readonly ScalarField<double> _maxVctEkv;
    private readonly ScalarField<double?> _manualMaxCrackWidth;
    private readonly ScalarField<double> _manualNominalCover;
    private readonly ScalarField<double> _manualZetaFactor;

    /// <summary>
    /// These starting values stay in place when the design code has no national annex, because
    /// RecomputeAutoValues then returns before it assigns any of them.
    /// </summary>
    [Reactive] private double? _autoMaxCrackWidth = 0.4;
    [Reactive] private ExposureCrackWidthRequirement _autoCrackWidthRequirement = ExposureCrackWidthRequirement.NoRequirement.Instance;
    [Reactive] private double _autoNominalCover = 30;
    [Reactive] private string _autoNominalCoverLabel = ReinforcementCoverStrings.RequiredCoverLabel(CoverPiece.None.Instance);
    [Reactive] private string _autoNominalCoverSymbol = @"c_{\mathrm{nom}}";
    [Reactive] private string _autoNominalCoverNote = null!;
    [Reactive] private string _autoMaxCrackWidthReference = "";
    [Reactive] private string _autoZetaReference = "";
    [Reactive] private string _autoMinConcreteGrade = "";
    [Reactive] private string _gradeClassBreakdown = "";
    [Reactive] private string _vctEkvClassBreakdown = "";
    [Reactive] private bool _isMinGradeRequired = true;
    [Reactive] private string _autoMinConcreteGradeReference = "";
    [Reactive] private string _autoMinConcreteGradeNote = "";
    [Reactive] private double _autoZetaFactor = 1.0;
    [Reactive] private double? _autoMaxVctEkvLimit;
    [Reactive] private string _autoMaxVctEkvLimitReference = "";
    /// <summary>
    /// The row-visibility flags are set by RecomputeAutoValues and reset to these defaults when
    /// there is no national annex.
    /// </summary>
    [Reactive] private bool _showMaxVctEkvRow = false;
    [Reactive] private bool _isStructuralClassUsed = true;
    [Reactive] private bool _showZetaRow = false;
    [Reactive] private bool _showPcKlinker = false;
    [Reactive] private NAImageSet _currentNAImages = NAImageSet.None;
    /// <summary>
    /// Rebuilt in full by the constructor pipeline whenever any of its source properties changes.
    /// </summary>
    [ObservableAsProperty] private IReadOnlyList<DetailingCheckDisplay> _requirementChecks = [];
    /// <summary>
    /// Each popup content is produced by its own WhenAnyValue pipeline in the constructor.
    /// </summary>
    [ObservableAsProperty] private PopupContent _coverPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _manualCoverPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _crackWidthPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _zetaPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _manualZetaPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _gradePopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _maxVctEkvPopupContent = PopupContent.Empty;

    /// <summary>
    /// Compliance status of the current input against the NA minimum concrete
    /// grade. Pass when the property grade meets or exceeds the minimum, Fail
    /// when it falls below.
    /// </summary>
    [Reactive] private ComplianceStatus _gradeComplianceStatus = ComplianceStatus.Unknown;

    /// <summary>
    /// Compliance status of the current outermost cover against the required
    /// nominal cover (C_nom,req). Pass when provided cover meets or exceeds the
    /// requirement, Fail when it falls below.
    /// </summary>
    [Reactive] private ComplianceStatus _coverComplianceStatus = ComplianceStatus.Unknown;

    /// <summary>
    /// Compliance status of the automatically derived maximum crack width
    /// against the currently selected maximum allowable crack width.
    /// </summary>
    [Reactive] private ComplianceStatus _crackWidthComplianceStatus = ComplianceStatus.Unknown;

    /// <summary>
    /// Compliance status of the current VCT/VCTEKV against the maximum allowed
    /// VCT/VCTEKV for the chosen exposure class.
    /// </summary>
    [Reactive] private ComplianceStatus _vctEkvComplianceStatus = ComplianceStatus.Unknown;

    /// <summary>
    /// Provided nominal cover at the outermost bar in mm; zero while there are
    /// no main bars.
    /// </summary>
    [Reactive] private double _actualCoverAtOutermost_mm;

    /// <summary>
    /// The selected grade name while grade compliance is decided, and empty otherwise. It is one of
    /// the inputs that trigger a rebuild of the checks list.
    /// </summary>
    [Reactive] private string _gradeComplianceText = "";

    /// <summary>
    /// The latest cover result. The cover popup stays empty while this is null.
    /// </summary>
    [Reactive] private CoverAdequacyResult _coverResult = null!;
    /// <summary>
    /// A plain field, not a reactive property. A change of grade reaches the checks list only
    /// through the GradeComplianceStatus and GradeComplianceText updates that follow it.
    /// </summary>
    private ConcreteGrade _selectedConcreteGrade = null!;
    /// <summary>
    /// Updated from the store and read by ApplyCoverResult to decide whether cover compliance can
    /// be judged.
    /// </summary>
    private bool _hasReinforcementBars;

    /// <summary>
    /// Combo-box selection. SetupComboBoxSync keeps it and ExposureClass in step in both
    /// directions.
    /// </summary>
    [Reactive] private ExposureClassItem _selectedExposureClassItem = null!;
    /// <summary>
    /// The setter dispatches an edit. The getter can still return the old class if the edit is not
    /// applied, which SetupComboBoxSync checks.
    /// </summary>
    public ExposureClass ExposureClass { get => _exposureClass.Value; set => _exposureClass.Edit(value); }
    public FreezeThawClass? FreezeThawClass { get => _freezeThawClass.Value; set => _freezeThawClass.Edit(value); }
    /// <summary>
    /// Setting this does nothing when the value is already current; otherwise it performs one
    /// combined dispatch.
    /// </summary>
    public bool IsAutomatic { get => _isAutomatic.Value; set => EditIsAutomatic(value); }
    public LifeClass LifeClass { get => _lifeClass.Value; set => _lifeClass.Edit(value); }
    public CorrosionSensitivity CorrosionSensitivity { get => _corrosionSensitivity.Value; set => _corrosionSensitivity.Edit(value); }
    public StructuralClass StructuralClass { get => _structuralClass.Value; set => _structuralClass.Edit(value); }
    public PCKlinker PcKlinkerValue { get => _pcKlinkerValue.Value; set => _pcKlinkerValue.Edit(value); }
    public double MaxVctEkv { get => _maxVctEkv.Value; set => _maxVctEkv.Edit(value); }
    public double? ManualMaxCrackWidth { get => _manualMaxCrackWidth.Value; set => _manualMaxCrackWidth.Edit(value); }
    public double ManualNominalCover { get => _manualNominalCover.Value; set => _manualNominalCover.Edit(value); }
    public double ManualZetaFactor { get => _manualZetaFactor.Value; set => _manualZetaFactor.Edit(value); }

    /// <summary>
    /// Must contain an item for every class that can be current, because the constructor and the
    /// combo-box sync call First, which throws when nothing matches.
    /// </summary>
    public IReadOnlyList<ExposureClassItem> ExposureClassItems => ExposureClassCopy.Items;

    public ExposureClassViewModel(IScreen hostScreen, StateStore stateStore, ICoverAdequacyService coverAdequacy)
        : base(hostScreen, "exposure-class")
    {
        _stateStore = stateStore;
        _coverAdequacy = coverAdequacy;
        // Reads and replaces the ExposureClassParameters slice of the whole state. The binder is
        // added to _subscriptions so that Dispose also releases it.
        _binder = ScalarSliceBinder.For(
            stateStore,
            s => s.ExposureClassParameters,
            (s, p) => s with { ExposureClassParameters = p },
            this);
        _subscriptions.Add(_binder);

        // Every scalar follows one edit-command shape from EditDescriptors.
        // MaxVctEkv and the three manual inputs are throttled; the rest
        // dispatch immediately.

        _exposureClass = _binder.Value<ExposureClass>(
            "ExposureClass",
            (_, to) => EditDescriptors.EditExposureClass(to),
            DispatchMode.Immediate,
            p => p.ExposureClass,
            (p, v) => p with { ExposureClass = v });

        _freezeThawClass = _binder.Value<FreezeThawClass?>(
            "FreezeThawClass",
            (_, to) => EditDescriptors.EditFreezeThawClass(to),
            DispatchMode.Immediate,
            p => p.FreezeThawClass,
            (p, v) => p with { FreezeThawClass = v });

        // `IsAutomatic` is toggled through its own command (EditIsAutomatic),
        // so the binder keeps it as a read-only mirror.
        _isAutomatic = _binder.ReadOnly<bool>(
            "IsAutomatic",
            p => p.IsAutomatic);

        _lifeClass = _binder.Value<LifeClass>(
            "LifeClass",
            (_, to) => EditDescriptors.EditLifeClass(to),
            DispatchMode.Immediate,
            p => p.LifeClass,
            (p, v) => p with { LifeClass = v });

        _corrosionSensitivity = _binder.Value<CorrosionSensitivity>(
            "CorrosionSensitivity",
            (_, to) => EditDescriptors.EditCorrosionSensitivity(to),
            DispatchMode.Immediate,
            p => p.CorrosionSensitivity,
            (p, v) => p with { CorrosionSensitivity = v });

        _structuralClass = _binder.Value<StructuralClass>(
            "StructuralClass",
            (_, to) => EditDescriptors.EditStructuralClass(to),
            DispatchMode.Immediate,
            p => p.StructuralClass,
            (p, v) => p with { StructuralClass = v });

        _pcKlinkerValue = _binder.Value<PCKlinker>(
            "PcKlinkerValue",
            (_, to) => EditDescriptors.EditPcKlinker(to),
            DispatchMode.Immediate,
            p => p.PCKlinker,
            (p, v) => p with { PCKlinker = v });

        _maxVctEkv = _binder.Double(
            "MaxVctEkv",
            (_, to) => EditDescriptors.EditMaxVctEkv(to),
            DispatchMode.Throttled,
            p => p.MaxVctEkv,
            (p, v) => p with { MaxVctEkv = v },
            1e-9);

        // Declared with Value<double?> instead of Double so that a missing manual crack width
        // stays null and is not replaced by a number.
        _manualMaxCrackWidth = _binder.Value<double?>(
            "ManualMaxCrackWidth",
            (_, to) => EditDescriptors.EditManualMaxCrackWidth(to),
            DispatchMode.Throttled,
            p => p.ManualMaxCrackWidth_mm,
            (p, v) => p with { ManualMaxCrackWidth_mm = v });

        // The getter falls back to 20 mm while the state holds null, so the field shows 20 even
        // though nothing is stored. EditIsAutomatic checks the raw state value, so turning
        // automatic off still seeds the manual cover from the cover service.
        _manualNominalCover = _binder.Double(
            "ManualNominalCover",
            (_, to) => EditDescriptors.EditManualNominalCover(to),
            DispatchMode.Throttled,
            p => p.ManualNominalCover_mm ?? 20,
            (p, v) => p with { ManualNominalCover_mm = v },
            1e-9);

        // The getter shows 1.0 while no manual factor is stored, in the same way as the manual
        // cover.
        _manualZetaFactor = _binder.Double(
            "ManualZetaFactor",
            (_, to) => EditDescriptors.EditManualZetaFactor(to),
            DispatchMode.Throttled,
            p => p.ManualZetaFactor ?? 1.0,
            (p, v) => p with { ManualZetaFactor = v },
            1e-9);

        // Must run after _exposureClass exists, because it reads ExposureClass to choose the
        // matching item.
        SelectedExposureClassItem = ExposureClassItems.First(i => i.Class == ExposureClass);

        SetupComboBoxSync();
        SetupAutoComputedValues();
        SetupComplianceChecks();

        // Split into two merged WhenAnyValue calls because the first one already uses twelve
        // properties, the largest overload ReactiveUI offers. Each call emits on subscription, so
        // the list is built more than once at start-up, and every later change rebuilds the whole
        // list.
        _requirementChecksHelper = this.WhenAnyValue(
                x => x.CoverRow,
                x => x.GradeComplianceStatus,
                x => x.VctEkvComplianceStatus,
                x => x.IsAutomatic,
                x => x.AutoMinConcreteGradeReference,
                x => x.AutoMaxVctEkvLimitReference,
                x => x.AutoMinConcreteGradeNote,
                x => x.ActualCoverAtOutermost_mm,
                x => x.AutoNominalCover,
                x => x.FreezeThawClass,
                x => x.GradeClassBreakdown,
                x => x.VctEkvClassBreakdown,
                (_, _, _, _, _, _, _, _, _, _, _, _) => Unit.Default)
            .Merge(
                this.WhenAnyValue(
                        x => x.AutoMinConcreteGrade,
                        x => x.IsMinGradeRequired,
                        x => x.GradeComplianceText,
                        x => x.AutoMaxVctEkvLimit,
                        x => x.MaxVctEkv,
                        (_, _, _, _, _) => Unit.Default))
            .Select(_ =>
            {
                var coverRow = CoverRow;
                var gradeComplianceStatus = GradeComplianceStatus;

                var vctEkvComplianceStatus = VctEkvComplianceStatus;

                var checks = new List<DetailingCheckDisplay>();
                if (coverRow is not null)
                    checks.Add(coverRow);

                // The grade row is added only once compliance is decided. For example, a selected
                // C25/30 against a required C30/37 gives the text "C25/30 < C30/37 required" with
                // a failing verdict. When the minimum is only recommended, the verdict is
                // Information whatever the comparison.
                if (gradeComplianceStatus != ComplianceStatus.Unknown)
                {
                    var ok = gradeComplianceStatus == ComplianceStatus.Pass;

                    var qualifier = IsMinGradeRequired ? "required" : "recommended";
                    var cmp = ok ? "≥" : "<";
                    var detailLines = new List<string>();
                    if (!string.IsNullOrEmpty(GradeClassBreakdown))
                        detailLines.Add(GradeClassBreakdown);
                    if (!string.IsNullOrEmpty(AutoMinConcreteGradeNote))
                        detailLines.Add(AutoMinConcreteGradeNote);

                    checks.Add(new DetailingCheckDisplay(
                        Name: "Concrete grade",
                        Clause: AutoMinConcreteGradeReference,
                        DetailSegments: [CheckDetailSegment.Text(
                            $"{_selectedConcreteGrade?.Name} {cmp} {AutoMinConcreteGrade} {qualifier}")],
                        Verdict: IsMinGradeRequired
                            ? DetailingCheckVerdicts.Of(ok)
                            : DetailingCheckVerdict.Information)
                    {
                        Note = string.Join("\n", detailLines)
                    });
                }

                // UpdateVctEkvCompliance sets Unknown whenever the limit is missing. The inner
                // HasValue check protects the Value read below.
                if (vctEkvComplianceStatus != ComplianceStatus.Unknown)
                {
                    if (AutoMaxVctEkvLimit.HasValue)
                    {
                        var ok = vctEkvComplianceStatus == ComplianceStatus.Pass;
                        var cmp = ok ? "≤" : ">";

                        // For example, a value of 0.45 against a limit of 0.50 gives " = 0.45 ≤
                        // 0.50 max". InvariantCulture keeps the decimal point a dot in every
                        // locale.
                        checks.Add(new DetailingCheckDisplay(
                            Name: "Equivalent w/c ratio",
                            Clause: AutoMaxVctEkvLimitReference,
                            DetailSegments: [
                                CheckDetailSegment.Latex(@"vct_{\mathrm{ekv}}"),
                                CheckDetailSegment.Text($" = {MaxVctEkv.ToString("F2", CultureInfo.InvariantCulture)} {cmp} {AutoMaxVctEkvLimit.Value.ToString("F2", CultureInfo.InvariantCulture)} max"),
                            ],
                            Verdict: DetailingCheckVerdicts.Of(ok))
                        {
                            Note = VctEkvClassBreakdown
                        });
                    }
                }

                return (IReadOnlyList<DetailingCheckDisplay>) checks;
            })
            .ToProperty(this, x => x.RequirementChecks);

        _coverHasViolationHelper = WhenCoverHasViolation()
            .ToProperty(this, x => x.CoverHasViolation)
            .DisposeWith(_subscriptions);

        // Subscribes to the errors thrown by the fix-cover command.
        ReactiveCommandErrorExtensions.SubscribeCommandErrors(_subscriptions, FixCoverCommand);

        // The popup stays empty until a cover result exists. Otherwise it is rebuilt whenever the
        // result or any of the eight descriptive inputs changes.
        _coverPopupContentHelper = this.WhenAnyValue(
                x => x.CoverResult,
                x => x.SelectedExposureClassItem,
                x => x.IsStructuralClassUsed,
                x => x.LifeClass,
                x => x.PcKlinkerValue,
                x => x.MaxVctEkv,
                x => x.StructuralClass,
                x => x.ShowPcKlinker,
                x => x.FreezeThawClass,
                (result, cls, useStruct, lc, pc, vct, sc, usesPc, xf) =>
                    result is not null
                        ? DurabilityPopupBuilder.BuildCover(
                            result,
                            (FormatExposureCode(cls?.Code, xf), useStruct, lc, pc, vct, sc, usesPc))
                        : PopupContent.Empty)
            .ToProperty(this, x => x.CoverPopupContent);

        _manualCoverPopupContentHelper = this
            .WhenAnyValue(x => x.ManualNominalCover)
            .Select(DurabilityPopupBuilder.BuildManualCover)
            .ToProperty(this, x => x.ManualCoverPopupContent);

        _manualZetaPopupContentHelper = this
            .WhenAnyValue(x => x.ManualZetaFactor)
            .Select(DurabilityPopupBuilder.BuildManualZeta)
            .ToProperty(this, x => x.ManualZetaPopupContent);

        // Chooses the popup by requirement kind: a numeric limit, no requirement, or decompression
        // governing. The switch has no default arm, so any other subtype would throw
        // SwitchExpressionException.
        _crackWidthPopupContentHelper = this.WhenAnyValue(
                x => x.AutoCrackWidthRequirement,
                x => x.SelectedExposureClassItem,
                x => x.IsStructuralClassUsed,
                x => x.LifeClass,
                x => x.CorrosionSensitivity,
                x => x.AutoMaxCrackWidthReference,
                x => x.FreezeThawClass,
                (req, cls, useStruct, lc, cs, caseNote, xf) =>
                    req switch
                    {
                        ExposureCrackWidthRequirement.Limit limit =>
                            DurabilityPopupBuilder.BuildCrackWidth(
                                (limit.WMax, FormatExposureCode(cls?.Code, xf), useStruct, lc, cs, caseNote)),
                        ExposureCrackWidthRequirement.NoRequirement =>
                            DurabilityPopupBuilder.BuildCrackWidthNotApplicable(FormatExposureCode(cls?.Code, xf)),
                        ExposureCrackWidthRequirement.DecompressionGoverns d =>
                            DurabilityPopupBuilder.BuildCrackWidthDecompressionGoverns(d.Requirement, FormatExposureCode(cls?.Code, xf)),
                    })
            .ToProperty(this, x => x.CrackWidthPopupContent);

        _zetaPopupContentHelper = this.WhenAnyValue(
                x => x.AutoZetaFactor,
                x => x.SelectedExposureClassItem,
                x => x.LifeClass,
                x => x.AutoZetaReference,
                x => x.FreezeThawClass)
            .Select(x => DurabilityPopupBuilder.BuildZeta((x.Item1, FormatExposureCode(x.Item2?.Code, x.Item5), x.Item3, x.Item4)))
            .ToProperty(this, x => x.ZetaPopupContent);

        _gradePopupContentHelper = this.WhenAnyValue(
                x => x.AutoMinConcreteGrade,
                x => x.IsMinGradeRequired,
                x => x.SelectedExposureClassItem,
                x => x.AutoMinConcreteGradeReference,
                x => x.AutoMinConcreteGradeNote,
                x => x.FreezeThawClass)
            .Select(x => DurabilityPopupBuilder.BuildGrade((x.Item1, x.Item2, FormatExposureCode(x.Item3?.Code, x.Item6), x.Item4, x.Item5)))
            .ToProperty(this, x => x.GradePopupContent);

        // A missing limit is passed to the popup builder as 0.0.
        _maxVctEkvPopupContentHelper = this.WhenAnyValue(
                x => x.AutoMaxVctEkvLimit,
                x => x.SelectedExposureClassItem,
                x => x.AutoMaxVctEkvLimitReference,
                x => x.FreezeThawClass)
            .Select(x => DurabilityPopupBuilder.BuildMaxVctEkv((x.Item1 ?? 0.0, FormatExposureCode(x.Item2?.Code, x.Item4), x.Item3)))
            .ToProperty(this, x => x.MaxVctEkvPopupContent);

        // Runs once here because the subscriptions in SetupAutoComputedValues skip their first
        // emission, so nothing else fills in the automatic values for the starting state.
        RecomputeAutoValues();
    }

    /// <summary>
    /// The two subscriptions guard against ping-pong: the first ignores repeated classes, and the
    /// second reassigns the selection only when it differs.
    /// </summary>
    private void SetupComboBoxSync()
    {
        this.WhenAnyValue(x => x.SelectedExposureClassItem)
            .WhereNotNull()
            .Select(item => item.Class)
            .DistinctUntilChanged()
            // Write through to the binder; when the edit did not take, put the
            // selection back on the current class.
            .Subscribe(ec =>
            {
                // Example: the user picks a new class but the edit is not applied. ExposureClass
                // still reads the old class, so the selection is put back on the item for the old
                // class.
                ExposureClass = ec;
                if (ExposureClass != ec)
                    SelectedExposureClassItem = ExposureClassItems.First(i => i.Class == ExposureClass);
            }).DisposeWith(_subscriptions);

        // Follows class changes that come from the store, such as undo or loading a file, and
        // moves the combo-box selection to match on the main thread.
        this.WhenAnyValue(x => x.ExposureClass)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(ec =>
            {
                var item = ExposureClassItems.FirstOrDefault(i => i.Class == ec);
                if (item != null && item != SelectedExposureClassItem)
                    SelectedExposureClassItem = item;
            }).DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Existing manual values are never overwritten; only nulls are filled. Example: with no stored
    /// manual cover and a required cover of 35 mm, turning automatic off stores 35. The manual
    /// crack width can remain null when the automatic requirement carries no width.
    /// </summary>
    private void EditIsAutomatic(bool value)
    {
        // Turning automatic off seeds each unset manual value with the value
        // derived from the annex, in the same edit.
        if (_binder.Current.IsAutomatic == value)
            return;

        _binder.Dispatch(
            EditDescriptors.SetExposureClassAutomatic(value),
            DispatchMode.Immediate,
            s =>
            {
                var p = s.ExposureClassParameters;
                if (value)
                    return s with { ExposureClassParameters = p with { IsAutomatic = true } };

                // Uses the state s passed to the updater, not the view model properties, so the
                // seeded values come from the state being edited.
                var annex = s.DesignCode.CreateDesignCode().NationalAnnex;
                var durability = p.ToDurabilityInput();
                return s with
                {
                    ExposureClassParameters = p with
                    {
                        IsAutomatic = false,
                        ManualNominalCover_mm = p.ManualNominalCover_mm
                            ?? CoverAdequacyService.Compute(s, annex).C_nom_required.Value.Millimeters,
                        ManualMaxCrackWidth_mm = p.ManualMaxCrackWidth_mm
                            ?? DesignCheckService.AutomaticCrackWidthRequirement(s, annex).Width?.Value.Millimeters,
                        ManualZetaFactor = p.ManualZetaFactor
                            ?? annex.GetCrackSafetyFactor(p.ExposureClass, durability),
                    },
                };
            });
    }

    /// <summary>
    /// Durability inputs for the national-annex queries, read from the current
    /// parameters.
    /// </summary>
    private DurabilityInputParameters BuildDurabilityInput() => new()
    {
        LifeClass = LifeClass,
        CorrosionSensitivity = CorrosionSensitivity,
        StructuralClass = StructuralClass,
        PCKlinker = PcKlinkerValue,
        MaxVctEkv = MaxVctEkv
    };

    /// <summary>
    /// The Skip(1) calls drop the first emission of each stream, because the constructor's closing
    /// RecomputeAutoValues call already covers the starting state.
    /// </summary>
    private void SetupAutoComputedValues()
    {
        _binder.Slice
            .Select(s => (s.ExposureClass, s.FreezeThawClass, s.LifeClass, s.CorrosionSensitivity, s.StructuralClass, s.PCKlinker, s.MaxVctEkv))
            .DistinctUntilChanged()
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => RecomputeAutoValues())
            .DisposeWith(_subscriptions);

        // Recompute when the design code changes.
        _stateStore.State
            .Select(s => s.DesignCode)
            .DistinctUntilChanged()
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => RecomputeAutoValues())
            .DisposeWith(_subscriptions);

        // Changes to geometry, reinforcement, member type or prestressing refresh only the crack
        // width, because it is the only automatic value here that is computed from the whole
        // state.
        _stateStore.State
            .Select(s => (s.Reinforcement, s.SlabReinforcement, s.Stirrups, s.Geometry, s.MemberType, s.Prestressing))
            .DistinctUntilChanged()
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                var na = _stateStore.CurrentState.DesignCode.CreateDesignCode().NationalAnnex;
                if (na is not null)
                    RecomputeAutoMaxCrackWidth(na);
            })
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// With no national annex, only the visibility flags and images are reset. The derived values
    /// keep whatever they last held.
    /// </summary>
    private void RecomputeAutoValues()
    {
        var designCode = _stateStore.CurrentState.DesignCode.CreateDesignCode();
        var na = designCode.NationalAnnex;
        if (na is null)
        {
            IsStructuralClassUsed = true;
            ShowZetaRow = false;
            ShowMaxVctEkvRow = false;
            ShowPcKlinker = false;
            CurrentNAImages = NAImageSet.None;
            return;
        }

        var durabilityInput = BuildDurabilityInput();

        RecomputeAutoMaxCrackWidth(na);

        AutoMaxCrackWidthReference = na.MaxCrackWidthReference;
        AutoZetaReference = na.CrackSafetyFactorReference;
        AutoMinConcreteGradeReference = na.MinimumConcreteGradeReference;
        AutoMinConcreteGradeNote = na.MinimumConcreteGradeNote;

        // The freeze-thaw class, when set, adds a second minimum grade.
        // ExposureRequirements.MinConcreteGrade merges the two results into the governing grade
        // and decides whether it is required.
        var (gradeName, grBound) = na.GetMinimumConcreteGrade(ExposureClass);
        (string Code, bool IsBound)? ftGrade = FreezeThawClass is { } fc1
            ? na.GetMinimumConcreteGrade(fc1)
            : null;
        var (grade, isMin) = ExposureRequirements.MinConcreteGrade((gradeName, grBound), ftGrade);
        AutoMinConcreteGrade = grade;
        IsMinGradeRequired = isMin;
        // Example: for XC3 with XF1 and minimums C30/37 and C35/45, the breakdown reads "XC3 → ≥
        // C30/37" and "XF1 → ≥ C35/45" on two lines.
        GradeClassBreakdown = BuildClassBreakdown("≥", gradeName, ftGrade?.Code);

        AutoZetaFactor = na.GetCrackSafetyFactor(ExposureClass, durabilityInput);

        var vctEkv = na.GetMaximumVctEkv(ExposureClass);
        double? ftVct = FreezeThawClass is { } fc2
            ? na.GetMaximumVctEkv(fc2)
            : null;
        // Merges the exposure-class and freeze-thaw limits. FormatVctEkv renders each limit with
        // two decimals, and a missing limit appears as "no limit" in the breakdown.
        AutoMaxVctEkvLimit = ExposureRequirements.MaxVctEkv(vctEkv, ftVct);
        VctEkvClassBreakdown = BuildClassBreakdown("≤", FormatVctEkv(vctEkv), FormatVctEkv(ftVct));
        AutoMaxVctEkvLimitReference = na.MaximumVctEkvReference;
        IsStructuralClassUsed = na.IsStructuralClassUsed;
        // The zeta, vct_ekv and PC klinker rows appear only for annexes that do not use the
        // structural class. The vct_ekv row also needs a limit to exist.
        ShowZetaRow = !na.IsStructuralClassUsed;
        ShowMaxVctEkvRow = !na.IsStructuralClassUsed && AutoMaxVctEkvLimit.HasValue;
        ShowPcKlinker = !na.IsStructuralClassUsed && ExposureClassRuleMap.GetRule(ExposureClass).UsesPcKlinker;

        CurrentNAImages = NationalAnnexImageCatalog.Get(na);
    }

    private void RecomputeAutoMaxCrackWidth(IEurocode2NationalAnnex na)
    {
        // AutoMaxCrackWidth becomes null when the requirement carries no width, for example when
        // there is no requirement or decompression governs.
        AutoCrackWidthRequirement = DesignCheckService.AutomaticCrackWidthRequirement(_stateStore.CurrentState, na);
        AutoMaxCrackWidth = AutoCrackWidthRequirement.Width?.Value.Millimeters;
    }

    /// <summary>
    /// The grade and bar-presence streams have no Skip, so their first values set the initial grade
    /// and bar state.
    /// </summary>
    private void SetupComplianceChecks()
    {
        // React to the concrete grade in the store.
        _stateStore.State
            .Select(s => s.Concrete.Grade)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(grade =>
            {
                // Stored before UpdateGradeCompliance runs, because that method reads the field.
                _selectedConcreteGrade = grade;
                UpdateGradeCompliance();
            })
            .DisposeWith(_subscriptions);

        // The live cover requirement comes from the cover service.
        _coverAdequacy.Result.ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(ApplyCoverResult).DisposeWith(_subscriptions);

        // Track whether main bars exist and reapply the current cover result
        // whenever that changes.
        _stateStore.State.Select(s => s.HasReinforcement())
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(hasBars =>
            {
                _hasReinforcementBars = hasBars;
                // Reapplies the service's current result so that the cover row appears or clears
                // at once, without waiting for the next result.
                ApplyCoverResult(_coverAdequacy.Current);
            }).DisposeWith(_subscriptions);

        // A change in the required minimum grade needs a fresh comparison even when the selected
        // grade stays the same.
        this.WhenAnyValue(x => x.AutoMinConcreteGrade)
            .Subscribe(_ => UpdateGradeCompliance())
            .DisposeWith(_subscriptions);

        this.WhenAnyValue(x => x.MaxVctEkv, x => x.AutoMaxVctEkvLimit)
            .Subscribe(_ => UpdateVctEkvCompliance())
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Example: a selected grade with fck 25 MPa against a minimum "C30/37" that resolves to 30
    /// fails. A missing grade, an empty minimum or a name that cannot be read gives Unknown with
    /// empty text.
    /// </summary>
    private void UpdateGradeCompliance()
    {
        if (_selectedConcreteGrade == null || string.IsNullOrEmpty(AutoMinConcreteGrade))
        {
            GradeComplianceStatus = ComplianceStatus.Unknown;
            GradeComplianceText = "";
            return;
        }

        var minFck = ResolveNationalAnnexMinimumFck(AutoMinConcreteGrade);
        if (minFck == null)
        {
            GradeComplianceStatus = ComplianceStatus.Unknown;
            GradeComplianceText = "";
            return;
        }

        GradeComplianceStatus = _selectedConcreteGrade.Fck_MPa >= minFck.Value
            ? ComplianceStatus.Pass
            : ComplianceStatus.Fail;
        GradeComplianceText = _selectedConcreteGrade.Name;
    }

    private void UpdateVctEkvCompliance()
    {
        if (!AutoMaxVctEkvLimit.HasValue)
        {
            VctEkvComplianceStatus = ComplianceStatus.Unknown;
            return;
        }

        // The comparison includes equality, so a value exactly at the limit passes.
        VctEkvComplianceStatus = MaxVctEkv <= AutoMaxVctEkvLimit.Value
            ? ComplianceStatus.Pass
            : ComplianceStatus.Fail;
    }

    /// <summary>
    /// Returns an empty string when no freeze-thaw class is set, which leaves the check note empty
    /// for a single class.
    /// </summary>
    private string BuildClassBreakdown(string cmp, string? primaryValue, string? freezeThawValue)
    {
        if (FreezeThawClass is not { } fc)
            return "";

        // A null or empty value is shown as "no limit" instead of a comparison against nothing.
        string Side(string side, string? value)
            => string.IsNullOrEmpty(value) ? "no limit" : $"{side} {value}";

        return $"{ExposureClass} → {Side(cmp, primaryValue)}\n{fc} → {Side(cmp, freezeThawValue)}";
    }

    private static string? FormatVctEkv(double? vctEkv)
        => vctEkv?.ToString("F2", CultureInfo.InvariantCulture);

    /// <summary>Builds the popup heading from the primary exposure class code
    /// plus the optional freeze-thaw class, e.g.
    /// <c>"XC2"</c> + <c>XF1</c> → <c>"XC2+XF1"</c>.</summary>
    private static string? FormatExposureCode(string? primary, FreezeThawClass? xf)
    {
        // A null primary code becomes empty, so a freeze-thaw class on its own gives "+XF1".
        var a = primary ?? "";
        return xf is { } fc ? $"{a}+{fc}" : a;
    }

    /// <summary>
    /// Characteristic strength (MPa) for a grade name: the published value when
    /// known, otherwise the number before the slash; null when it cannot be read.
    /// </summary>
    private static double? ResolveNationalAnnexMinimumFck(string gradeName)
    {
        // Example: "C30/37" has no published value in this branch, so it becomes "30/37" and then
        // parses to 30. Replace removes every "C", so a name such as "LC25/28" becomes "L25/28",
        // which does not parse and yields null.
        if (StandardMaterials.Concrete.PublishedFck(gradeName) is { } published)
            return published;

        var parts = gradeName.Replace("C", "").Split('/');
        if (parts.Length > 0 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var fck))
            return fck;

        return null;
    }

    /// <summary>
    /// Ends the binder and every subscription collected in _subscriptions.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
