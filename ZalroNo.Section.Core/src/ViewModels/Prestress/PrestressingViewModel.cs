using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TransferComboVm = ZalroNo.Section.Core.ViewModels.LoadCases.LoadCaseItemViewModel;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

/// <summary>
/// The Prestressing input tab: the global prestressing system (strand / duct), the default
/// strand's grade, area, diameter and initial stress, the transfer settings, manual losses,
/// a list of strand overrides and the load combinations that apply at transfer.
/// </summary>
public partial class PrestressingViewModel : ValidatableViewModelBase, IStrandRowEdits, IStrandPatternHost, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ICoverAdequacyService _coverAdequacyService;
    private readonly StrandPatternLibraryService _patternLibrary;
    private readonly StrandPatternUsageService _patternUsage;
    private readonly IToastService _toastService;
    private readonly IScheduler _mainScheduler;

    /// <summary>Binds the strand state rows into <see cref="Strands"/>.</summary>
    private readonly EditableProjectedRowsBinder<StrandState, StrandRowViewModel> _strandsBinder;
    private readonly ProjectedRowsBinder<LoadCombinationState, TransferComboVm> _transferCombosBinder;
    private bool _isResolvingTransferSelection;

    /// <summary>Projects the prestressing slice into the scalar fields below.</summary>
    private readonly ScalarSliceBinder<PrestressingState> _binder;

    /// <summary>The Design Check Settings scalar sub-slice.</summary>
    private readonly ScalarSliceBinder<DesignCheckSettingsState> _designCheckSettingsBinder;
    /// <summary>
    /// The public properties read these fields' Value and write through Edit, so a read after a set
    /// returns what the field kept, which need not be the value assigned.
    /// </summary>
    private readonly ScalarField<string> _strandGrade;
    private readonly ScalarField<double?> _defaultStrandArea;
    private readonly ScalarField<double?> _individualStrandDiameter;
    private readonly ScalarField<double> _defaultInitialStress;
    private readonly ScalarField<double?> _distanceFromMemberEnd;
    private readonly ScalarField<double?> _releaseTensileStrength;
    private readonly ScalarField<double> _ageAtTransfer;
    private readonly ScalarField<double> _strengthAtTransfer;
    private readonly ScalarField<bool> _isTransferByStrength;
    private readonly ScalarField<RelaxationClass> _relaxationClass;
    private readonly ScalarField<StrandRelease> _strandRelease;
    // ── System selector + individual magnitudes ─
    private readonly ScalarField<TendonSystemKind> _systemType;
    private readonly ScalarField<double> _ductDiameter;
    private readonly ScalarField<bool> _isManualLoss;
    private readonly ScalarField<double> _manualElasticLoss;
    private readonly ScalarField<double> _manualTimeDependentLoss;
    private readonly ScalarField<bool> _allowTransferCompressionIncrease;

    /// <summary>
    /// Shadow of the manual-elastic-loss value, updated before and after each edit.
    /// </summary>
    private double _manualElasticLossShadow;

    /// <summary>Shadow of the manual-TD-loss value; see <see cref="_manualElasticLossShadow"/>.</summary>
    private double _manualTimeDependentLossShadow;

    [Reactive] private TransferComboVm _selectedTransferCombination;

    [Reactive] private StrandRowViewModel _selectedStrand;

    /// <summary>True while the section has at least one strand override.</summary>
    [ObservableAsProperty] private bool _hasStrands;

    /// <summary>True when the section is prestressed.</summary>
    [ObservableAsProperty] private bool _isPrestressed;

    /// <summary>True for a slab.</summary>
    [ObservableAsProperty] private bool _isSlab;

    /// <summary>True while the release tensile strength input applies.</summary>
    [ObservableAsProperty] private bool _readsReleaseTensileStrength;

    /// <summary>One-line note on the strand patterns.</summary>
    [ObservableAsProperty] private string _strandPatternNote;

    /// <summary>The committed strand pattern band.</summary>
    [ObservableAsProperty] private StrandPatternBand _strandPatterns;

    // ── Flexural rung picker ─────────────────
    // _strandRung and _strandAlternative are declared in PrestressingViewModel.ShadowsAndHandlers.cs.

    /// <summary>
    /// The warning shown next to the strand grade.
    /// </summary>
    [ObservableAsProperty] private string _strandGradeWarning;

    /// <summary>Where the default strand's initial stress comes from.</summary>
    [ObservableAsProperty] private string _initialStressSource;

    /// <summary>Where strength-at-transfer comes from.</summary>
    [ObservableAsProperty] private string _strengthAtTransferSource;

    /// <summary>
    /// True when post-tensioning is allowed; gates the tendon system selector's enabled state.
    /// </summary>
    [ObservableAsProperty] private bool _allowsPostTensioning;

    /// <summary>
    /// True while a loss calculation is in flight.
    /// </summary>
    [ObservableAsProperty] private bool _lossesInFlight;

    /// <summary>True while any visible strand carries a cover violation chip.</summary>
    [ObservableAsProperty] private bool _anyVisibleCoverViolationChip;

    /// <summary>
    /// Display names of the known strand grades.
    /// </summary>
    private static readonly IReadOnlyList<string> KnownGradeNames = ["Grade 250", "Grade 270"];

    /// <summary>
    /// AsObservable hides the source, so subscribers can only listen and cannot push rejections
    /// themselves.
    /// </summary>
    public IObservable<ReinforcementPlacementRejection> PlacementRejected => _placementRejected.AsObservable();

    public string StrandGrade
    {
        get => _strandGrade.Value;
        set => _strandGrade.Edit(value);
    }

    public double? DefaultStrandArea
    {
        get => _defaultStrandArea.Value;
        set => _defaultStrandArea.Edit(value);
    }

    public double? IndividualStrandDiameter
    {
        get => _individualStrandDiameter.Value;
        set => _individualStrandDiameter.Edit(value);
    }

    public double DefaultInitialStress
    {
        get => _defaultInitialStress.Value;
        set => _defaultInitialStress.Edit(value);
    }

    public double? DistanceFromMemberEnd
    {
        get => _distanceFromMemberEnd.Value;
        set => _distanceFromMemberEnd.Edit(value);
    }

    public double? ReleaseTensileStrength
    {
        get => _releaseTensileStrength.Value;
        set => _releaseTensileStrength.Edit(value);
    }

    public double AgeAtTransfer
    {
        get => _ageAtTransfer.Value;
        set => _ageAtTransfer.Edit(value);
    }

    public double StrengthAtTransfer
    {
        get => _strengthAtTransfer.Value;
        set
        {
            // The shadow holds the incoming value while Edit runs. It then takes the value the
            // field actually kept, so afterwards it always equals StrengthAtTransfer even if Edit
            // stored something else.
            _strengthAtTransferShadow = value;
            _strengthAtTransfer.Edit(value);
            _strengthAtTransferShadow = _strengthAtTransfer.Value;
        }
    }

    public bool IsTransferByStrength
    {
        get => _isTransferByStrength.Value;
        set => _isTransferByStrength.Edit(value);
    }

    public RelaxationClass RelaxationClass
    {
        get => _relaxationClass.Value;
        set => _relaxationClass.Edit(value);
    }

    public StrandRelease StrandRelease
    {
        get => _strandRelease.Value;
        set => _strandRelease.Edit(value);
    }

    public TendonSystemKind SystemType
    {
        get => _systemType.Value;
        set => _systemType.Edit(value);
    }

    public double DuctDiameter
    {
        get => _ductDiameter.Value;
        set
        {
            // Same shadow order as StrengthAtTransfer: the incoming value during Edit, the kept
            // value after it.
            _ductDiameterShadow = value;
            _ductDiameter.Edit(value);
            _ductDiameterShadow = _ductDiameter.Value;
        }
    }

    public bool IsManualLoss
    {
        get => _isManualLoss.Value;
        set => _isManualLoss.Edit(value);
    }

    public double ManualElasticLoss
    {
        get => _manualElasticLoss.Value;
        set
        {
            // Same shadow order as StrengthAtTransfer. The shadow must be set before Edit so that
            // anything running inside Edit sees the new value.
            _manualElasticLossShadow = value;
            _manualElasticLoss.Edit(value);
            _manualElasticLossShadow = _manualElasticLoss.Value;
        }
    }

    public double ManualTimeDependentLoss
    {
        get => _manualTimeDependentLoss.Value;
        set
        {
            // Same shadow order as ManualElasticLoss.
            _manualTimeDependentLossShadow = value;
            _manualTimeDependentLoss.Edit(value);
            _manualTimeDependentLossShadow = _manualTimeDependentLoss.Value;
        }
    }

    public StrandPatternLibraryViewModel Patterns { get; }

    /// <summary>
    /// This is computed on each read from AllowsPostTensioning and has no state of its own.
    /// </summary>
    public bool IsSystemSelectorEnabled => AllowsPostTensioning;

    public ReadOnlyObservableCollection<StrandRowViewModel> Strands { get; }

    public StrandCoverViewModel Cover { get; }

    /// <summary>
    /// This forwards to Cover on every read, so the view binds to the same command instance that
    /// Cover holds.
    /// </summary>
    public ICommand FixStrandCoverViolationCommand => Cover.FixStrandCoverViolationCommand;

    public ICommand IgnoreStrandCoverViolationCommand => Cover.IgnoreStrandCoverViolationCommand;

    public PrestressPlacementFeedbackViewModel Placement { get; }

    public ReadOnlyObservableCollection<TransferComboVm> TransferCombinations { get; }

    /// <summary>
    /// Keeps the current grade selectable when it is not a known name. For example, "Grade 300"
    /// gives ["Grade 300", "Grade 250", "Grade 270"]. A null grade is also put first. A known grade
    /// returns the shared static list itself.
    /// </summary>
    private static IReadOnlyList<string> GradeNamesShowing(string grade) =>
        KnownGradeNames.Contains(grade) ? KnownGradeNames : [grade, .. KnownGradeNames];

    /// <summary>True when a tendon system other than non-prestressed is selected (pretensioned
    /// or post-tensioned).</summary>
    public bool IsPostTensioned => SystemType != TendonSystemKind.PreTensioned;

    public bool AllowTransferCompressionIncrease
    {
        get => _allowTransferCompressionIncrease.Value;
        set => _allowTransferCompressionIncrease.Edit(value);
    }
}
