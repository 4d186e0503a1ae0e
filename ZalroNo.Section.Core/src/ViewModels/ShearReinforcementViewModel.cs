/*
 * Drives the shear reinforcement panel by reading the stirrup slice and the design-check settings
 * slice of a shared state store through two binders. Each editable property is gated on the
 * slice's IsEnabled flag and writes back through an edit descriptor. Flags, cover text and
 * detailing rows are derived from the streamed state and from the latest design-check run. Shear
 * and torsion figures are computed into one published stream, which feeds four popups and the
 * formatted scalar texts. The constructor builds binders, then fields, then the streams that read
 * those fields, because WhenAnyValue reads a property as soon as it subscribes. Most disposables,
 * including the child view models and grade pickers, go into one CompositeDisposable that Dispose
 * releases.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Desktop.Notifications;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ZalroNo.UI.Models;
using UnitsNet;
using UnitsNet.Units;
using System.Threading.Tasks;

namespace ZalroNo.Section.Core.ViewModels;

public partial class ShearReinforcementViewModel : RoutableViewModelBase, IDisposable
{
    /// <summary>
    /// The state source for every slice binder and projection; several computations read its
    /// CurrentState directly instead of the value carried by the stream that triggered them.
    /// </summary>
    private readonly StateStore _stateStore;
    private readonly ICoverAdequacyService _coverAdequacyService;
    private readonly ReinforcementGradeCatalog _gradeCatalog;
    private readonly SteelGradeService _steelGradeService;
    private readonly IToastService _toastService;
    private readonly IConcreteSectionProvider _sectionProvider;
    private readonly IDesignCheckRunProvider _designCheckRunProvider;
    private readonly FeedbackLauncher? _feedbackLauncher;
    private readonly ICoordinateConventionSource _conventionSource;
    /// <summary>
    /// When the constructor is given a scheduler, this field and the background one both use it, so
    /// a single scheduler then drives the throttling and the marshalling.
    /// </summary>
    private readonly System.Reactive.Concurrency.IScheduler _mainScheduler;
    private readonly System.Reactive.Concurrency.IScheduler _backgroundScheduler;
    /// <summary>
    /// Collects the binders, child view models, property helpers and subscriptions the constructor
    /// creates, so that Dispose releases them together.
    /// </summary>
    private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Binds the Stirrups slice of the application state; the link, cover and zone fields below are
    /// built from it, and the enable/disable commands dispatch through it.
    /// </summary>
    private readonly ScalarSliceBinder<StirrupState> _stirrupBinder;
    /// <summary>
    /// Binds the DesignCheckSettings slice; the strut angle and uncracked shear fields edit this
    /// slice rather than the stirrup slice.
    /// </summary>
    private readonly ScalarSliceBinder<DesignCheckSettingsState> _designCheckSettingsBinder;
    /// <summary>
    /// Reads the design code together with whether the member is web-flange shaped, the two inputs
    /// FlattestStrutAngle.Of uses to bound cot θ.
    /// </summary>
    private readonly ScalarSliceBinder<(DesignCodeState DesignCode, bool HasWebFlangeShapedMember)> _flattestStrutAngleBinder;
    /// <summary>
    /// Read-only field computed from the flattest-strut-angle slice and surfaced as
    /// CotThetaMaximum.
    /// </summary>
    private readonly Helpers.ReadOnlyScalarField<double> _cotThetaMaximum;

    /// <summary>
    /// Lower bound (mm) enforced by the TransverseSpacing setter: 40 is refused, while 50 and above
    /// are accepted.
    /// </summary>
    public const double MinimumTransverseSpacing = 50.0;

    /// <summary>
    /// Starts false and is fed by SetupStateProjections; IsPrestressedSection reads its Value
    /// synchronously, so the property never waits on a stream.
    /// </summary>
    private readonly BehaviorSubject<bool> _isPrestressedSectionSource = new BehaviorSubject<bool>(false);

    /// <summary>
    /// Stirrup grade picker built in the constructor; a pick goes through SelectGrade and is
    /// therefore ignored while links are disabled.
    /// </summary>
    public GradePickerViewModel GradePicker { get; }
    public CustomSteelGradeEditorViewModel GradeEditor { get; }
    /// <summary>
    /// Second picker, wired to the junction assumptions: a pick writes FlangeTransverseGrade, not
    /// the stirrup grade.
    /// </summary>
    public GradePickerViewModel FlangeGradePicker { get; }
    public CustomSteelGradeEditorViewModel FlangeGradeEditor { get; }

    /// <summary>The inputs for the web-to-flange junction shear check.</summary>
    public WebFlangeShearAssumptionsEditorViewModel WebFlangeShearAssumptions { get; }

    /// <summary>The link fit editor.</summary>
    public LinkFitViewModel LinkFit { get; }

    /// <summary>
    /// Mirrors the stirrup slice's IsEnabled; the link, cover and zone setters check it before
    /// editing.
    /// </summary>
    private readonly Helpers.ReadOnlyScalarField<bool> _isEnabled;

    #region Editable fields (gated on IsEnabled)

    /// <summary>
    /// Edits to this field go through the stirrup binder with throttled dispatch; the getter
    /// returns the slice's current diameter.
    /// </summary>
    private readonly Helpers.ScalarField<double> _diameter;
    /// <summary>
    /// Longitudinal link spacing; the public setter refuses zero and negative values before they
    /// reach the binder.
    /// </summary>
    private readonly Helpers.ScalarField<double> _spacing;
    /// <summary>A link's leg count: genuine for a closed link, pinned to null across a
    /// transverse-smeared group.</summary>
    private readonly Helpers.ScalarField<int?> _legCount;
    /// <summary>A smeared group's transverse spacing (mm): genuine across a
    /// transverse-smeared group, pinned to null for a closed link.</summary>
    private readonly Helpers.ScalarField<double?> _transverseSpacing;
    /// <summary>
    /// Dispatched immediately, with the grade's Name recorded in the edit descriptor.
    /// </summary>
    private readonly Helpers.ScalarField<ReinforcementGrade> _selectedGrade;
    /// <summary>
    /// Per-stirrup bend diameter override; compared with DefaultBendDiameter to decide whether the
    /// reset command applies.
    /// </summary>
    private readonly Helpers.ScalarField<double> _bendDiameter;
    /// <summary>The column-link zone the link sits in.</summary>
    private readonly Helpers.ScalarField<ColumnLinkZone?> _columnZone;

    #endregion

    #region Link cover

    /// <summary>
    /// Projects the cover setting to Required or Custom; setting Custom seeds the custom value with
    /// the member's nominal cover.
    /// </summary>
    private readonly Helpers.ScalarField<LinkCoverKind> _coverKind;
    /// <summary>
    /// Null while the cover kind is Required, which is what stops CustomCover from being edited
    /// until Custom is chosen.
    /// </summary>
    private readonly Helpers.ScalarField<double?> _customCover;

    /// <summary>The member's nominal cover, formatted for the Required cover line.</summary>
    [ObservableAsProperty]
    private string _requiredCoverText = string.Empty;

    /// <summary>True when the stirrup cage insets the section's region, so the link
    /// cover can be set.</summary>
    [ObservableAsProperty]
    private bool _offersLinkCover;

    /// <summary>True when the latest design-check run carries a column-links result.</summary>
    [ObservableAsProperty]
    private bool _readsColumnZone;

    #endregion

    #region Web-to-flange junction

    /// <summary>True when the latest design-check run carries a web-to-flange junction
    /// shear result; gates the Junction reinforcement group.</summary>
    [ObservableAsProperty]
    private bool _hasWebFlangeJunction;

    /// <summary>True on an inverted-T section.</summary>
    [ObservableAsProperty]
    private bool _hasLedges;

    /// <summary>The figure of the junction's transverse bars.</summary>
    [ObservableAsProperty]
    private JunctionBarsFigure? _junctionBarsFigure;

    #endregion

    /// <summary>
    /// Kept in step with the stirrup grade by a constructor subscription, and also set by the grade
    /// picker's RememberDefinition callback.
    /// </summary>
    [Reactive]
    private SteelLibraryGrade? _selectedCustomGradeDefinition;

    /// <summary>
    /// Design-check setting, so its public setter is not gated on IsEnabled.
    /// </summary>
    private readonly Helpers.ScalarField<double> _cotTheta;
    /// <summary>
    /// Design-check setting, edited immediately and not gated on IsEnabled.
    /// </summary>
    private readonly Helpers.ScalarField<bool> _allowUncrackedShear;

    #region Validation and computed properties

    /// <summary>
    /// Set by Validate; an empty string means the current stirrup diameter fits the section or
    /// links are disabled.
    /// </summary>
    [Reactive] private string _validationMessage = string.Empty;
    /// <summary>
    /// "--" marks that no figure is available; ApplyScalarTexts overwrites these four texts each
    /// time shear data arrives.
    /// </summary>
    [Reactive] private string _aswPerS = "--";
    [Reactive] private string _aswMinPerS = "--";
    [Reactive] private string _tRdmax = "--";
    [Reactive] private string _bw = "--";
    /// <summary>Drives whether the shear check's torsion mini-calculation is drawn;
    /// true when the shear data carries a torsion outcome.</summary>
    [Reactive] private bool _hasTorsionDecomposition = true;
    /// <summary>Set when the axial stress is not below fcd — names the reason in
    /// place of a capacity that does not exist.</summary>
    [Reactive] private string? _torsionRefusal;

    #endregion

    #region Popup content

    /// <summary>
    /// Each popup is rebuilt from the shared shear data stream and falls back to PopupContent.Empty
    /// when no data is available.
    /// </summary>
    [ObservableAsProperty] private PopupContent _aswPerSPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _aswMinPerSPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _tRdmaxPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _bwPopupContent = PopupContent.Empty;

    #endregion

    #region Detailing checks

    /// <summary>
    /// The detailing rows: the link cover row and, from the latest design-check run,
    /// the column-link-zone row.
    /// </summary>
    [ObservableAsProperty]
    private IReadOnlyList<DetailingCheckDisplay> _detailingChecks = Array.Empty<DetailingCheckDisplay>();

    /// <summary>True when a detailing row shows a cover violation.</summary>
    [ObservableAsProperty]
    private bool _coverHasViolation;

    #endregion

    /// <summary>
    /// Defaults to true, but the constructor supplies the current member type's answer as the
    /// helper's initial value.
    /// </summary>
    [ObservableAsProperty]
    private bool _hostsStirrupCage = true;

    /// <summary>
    /// True for slab members; the constructor streams it from the state's IsSlab.
    /// </summary>
    [ObservableAsProperty]
    private bool _isSlab;

    /// <summary>
    /// Computed on each read rather than stored; the constructor raises its change whenever
    /// HostsStirrupCage changes after the first value.
    /// </summary>
    public string CageNotHostedMessage
    {
        get
        {
            // A member that does not host a stirrup cage has no shear reinforcement to
            // place, so the placeholder states it rather than leaving the screen blank.
            if (!HostsStirrupCage)
            {
                return "Shear reinforcement is not modelled for hollow core slabs. "
                    + "Shear is verified on the concrete alone.";
            }
            // An empty message when the member hosts a cage, so nothing is shown in that case.
            return "";
        }
    }

    /// <summary>
    /// The Silent default is replaced by the disclosure computed from the current state when the
    /// helper is created.
    /// </summary>
    [ObservableAsProperty]
    private StirrupCageDisclosure _cageDisclosure = StirrupCageDisclosure.Silent;

    /// <summary>
    /// Read from the stirrup slice; edit setters, validation and the stirrup figures all consult
    /// it.
    /// </summary>
    public bool IsEnabled => _isEnabled.Value;

    #region Diameter

    /// <summary>
    /// Writes are dropped while links are disabled; accepted values reach the state through
    /// throttled dispatch.
    /// </summary>
    public double Diameter
    {
        get => _diameter.Value;
        // The view model holds no local copy; the getter reads back whatever the binder's field
        // reports.
        set { if (IsEnabled) _diameter.Edit(value); }
    }

    /// <summary>The stirrup bar diameters on offer.</summary>
    public ImmutableArray<double> DiameterOffers => BarDiameterChoices.StirrupOffers_mm;

    /// <summary>The diameter as the field reads it.</summary>
    public string DiameterText
    {
        // Formats the current numeric diameter, so the text always reflects the applied value and
        // not the typed one.
        get => DisplayFormat.AsBarDiameter(Diameter);
        set
        {
            // Text that does not parse, or any edit while disabled, leaves the diameter unchanged.
            if (IsEnabled && BarDiameterChoices.TryParse(value, out var mm))
            {
                _diameter.Edit(mm);
            }

            // Raised even when the text was refused, so the field shows the applied value.
            this.RaisePropertyChanged(nameof(DiameterText));
        }
    }

    #endregion

    #region Link cage

    /// <summary>
    /// Spacing of links along the member.
    /// </summary>
    public double Spacing
    {
        get => _spacing.Value;
        // Only positive values pass; 0 and negative spacings are silently ignored.
        set { if (IsEnabled && value > 0) _spacing.Edit(value); }
    }

    /// <summary>The link's leg count; not edited across a transverse-smeared group,
    /// whose transverse spacing stands for it.</summary>
    public int? LegCount
    {
        // Null when the stirrup state is a transverse-smeared group.
        get => _legCount.Value;
        // Accepted only on a closed link (current value not null) and with at least two legs; a
        // null value fails the lifted comparison and is also refused, so 1 is dropped while 2 is
        // applied.
        set { if (IsEnabled && _legCount.Value is not null && value >= 2) _legCount.Edit(value); }
    }

    /// <summary>The smeared group's transverse spacing; not edited across a
    /// closed link, which carries no spacing.</summary>
    public double? TransverseSpacing
    {
        // Null on a closed link, so the setter refuses edits in that case.
        get => _transverseSpacing.Value;
        // Refused on a closed link, for null, and below MinimumTransverseSpacing; for example 40
        // is dropped and 75 is applied.
        set { if (IsEnabled && _transverseSpacing.Value is not null && value >= MinimumTransverseSpacing) _transverseSpacing.Edit(value); }
    }
    public ReinforcementGrade SelectedGrade
    {
        // Backed by the stirrup slice's Grade.
        get => _selectedGrade.Value;
        // Ignored while links are disabled; the grade pickers reach this setter through
        // SelectGrade.
        set { if (IsEnabled) _selectedGrade.Edit(value); }
    }

    /// <summary>
    /// The hook bend diameter (mm): the field carries the per-stirrup override;
    /// <see cref="DefaultBendDiameter"/> is the default for the current stirrup diameter.
    /// </summary>
    public double BendDiameter
    {
        // The per-stirrup override held in the slice.
        get => _bendDiameter.Value;
        // Zero and negative diameters are refused, and so is any edit while disabled.
        set { if (IsEnabled && value > 0) _bendDiameter.Edit(value); }
    }

    /// <summary>
    /// The default bend diameter (mm) for the current stirrup diameter.
    /// </summary>
    public double DefaultBendDiameter =>
        StirrupState.DefaultBendDiameterForStirrup(_stirrupBinder.Current.Diameter);

    /// <summary>
    /// True when the stirrup's bend diameter differs from <see cref="DefaultBendDiameter"/>.
    /// The reset command and its visibility on the bend-diameter field read this.
    /// </summary>
    public bool IsBendDiameterOverridden =>
        System.Math.Abs(_stirrupBinder.Current.BendDiameter - DefaultBendDiameter) > 0.000001;

    #endregion

    #region Cover editing
    /// <summary>
    /// Required uses the member's nominal cover; Custom keeps a value of its own.
    /// </summary>
    public LinkCoverKind CoverKind
    {
        // Derived from the slice's cover setting.
        get => _coverKind.Value;
        // Switching to Custom while already Custom keeps the existing value rather than reseeding
        // it.
        set { if (IsEnabled) _coverKind.Edit(value); }
    }

    /// <summary>
    /// Null unless the cover kind is Custom.
    /// </summary>
    public double? CustomCover
    {
        // Reads the custom value, or null under Required cover.
        get => _customCover.Value;
        // Refused under Required cover (current value null), for null input and for negatives;
        // zero is accepted.
        set { if (IsEnabled && _customCover.Value is not null && value >= 0) _customCover.Edit(value); }
    }
    #endregion

    #region Column zone

    /// <summary>The column zone the link sits in, where it sits in one.</summary>
    public ColumnLinkZone? ColumnZone
    {
        // Null for a smeared group, whose state carries no column zone.
        get => _columnZone.Value;
        // Immediate dispatch; the slice setter leaves a smeared group untouched.
        set { if (IsEnabled) _columnZone.Edit(value); }
    }

    #endregion

    #region Strut angle

    /// <summary>
    /// Shared with the design-check settings.
    /// </summary>
    public double CotTheta
    {
        // Reads the design-check settings value.
        get => _cotTheta.Value;
        // Not gated on IsEnabled because it edits the design-check settings slice; CotThetaMaximum
        // is exposed alongside for the editor's bound.
        set => _cotTheta.Edit(value);
    }

    /// <summary>
    /// Follows the flattest admissible strut angle computed from the design code and the web-flange
    /// flag.
    /// </summary>
    public double CotThetaMaximum => _cotThetaMaximum.Value;

    #endregion

    #region Uncracked shear

    /// <summary>Whether the design checks may use the uncracked shear resistance.</summary>
    public bool AllowUncrackedShear
    {
        // Design-check setting read from its slice.
        get => _allowUncrackedShear.Value;
        // Immediate dispatch, regardless of whether links are enabled.
        set => _allowUncrackedShear.Edit(value);
    }
    #endregion

    /// <summary>
    /// Its change notification is raised by SetupStateProjections, skipping the subject's replayed
    /// initial false.
    /// </summary>
    public bool IsPrestressedSection => _isPrestressedSectionSource.Value;

    /// <summary>
    /// A single supplied scheduler replaces both the main-thread and taskpool schedulers. Fields
    /// are created before any WhenAnyValue over their properties, because those subscriptions read
    /// the properties at once.
    /// </summary>
    public ShearReinforcementViewModel(
        IScreen hostScreen,
        StateStore stateStore,
        ICoverAdequacyService coverAdequacyService,
        SteelGradeService steelGradeService,
        ReinforcementGradeCatalog gradeCatalog,
        IDesignCheckRunProvider designCheckRunProvider,
        ICoordinateConventionSource conventionSource,
        IConcreteSectionProvider sectionProvider,
        IToastService toastService,
        System.Reactive.Concurrency.IScheduler? scheduler = null,
        FeedbackLauncher? feedbackLauncher = null)
        : base(hostScreen, "shear-reinforcement")
    {
        _stateStore = stateStore;
        _coverAdequacyService = coverAdequacyService;
        _gradeCatalog = gradeCatalog;
        _steelGradeService = steelGradeService;
        _toastService = toastService;
        _sectionProvider = sectionProvider;
        _designCheckRunProvider = designCheckRunProvider;
        _feedbackLauncher = feedbackLauncher;
        _conventionSource = conventionSource;

        // Shares the same store and convention source; disposed together with this view model.
        LinkFit = new LinkFitViewModel(stateStore, conventionSource);
        _subscriptions.Add(LinkFit);
        // With no scheduler given, UI work goes to the main thread and validation throttling to
        // the taskpool.
        _mainScheduler = scheduler ?? RxSchedulers.MainThreadScheduler;
        _backgroundScheduler = scheduler ?? RxSchedulers.TaskpoolScheduler;

        // Reads s.Stirrups and writes through WithStirrups; every stirrup field and both enable
        // commands depend on this binder.
        _stirrupBinder = ScalarSliceBinder.For(
            stateStore,
            readSlice: static s => s.Stirrups,
            writeSlice: static (s, st) => s.WithStirrups(st),
            host: this,
            scheduler: _mainScheduler);
        _subscriptions.Add(_stirrupBinder);

        // Writes the settings back with a record `with` copy of the state.
        _designCheckSettingsBinder = ScalarSliceBinder.For(
            stateStore,
            readSlice: static s => s.DesignCheckSettings,
            writeSlice: static (s, d) => s with { DesignCheckSettings = d },
            host: this,
            scheduler: _mainScheduler);
        _subscriptions.Add(_designCheckSettingsBinder);

        // The flattest admissible strut angle bounds the cot θ editor.
        _flattestStrutAngleBinder = FlattestStrutAngle.Binder(stateStore, this, _mainScheduler);
        // Registered for disposal before the read-only field below is derived from it.
        _subscriptions.Add(_flattestStrutAngleBinder);
        // Recomputed through FlattestStrutAngle.Of whenever the design code or the web-flange flag
        // changes.
        _cotThetaMaximum = _flattestStrutAngleBinder.ReadOnly(nameof(CotThetaMaximum), FlattestStrutAngle.Of);

        // Must exist before the edit fields, because their public setters check IsEnabled.
        _isEnabled = _stirrupBinder.ReadOnly(nameof(IsEnabled), st => st.IsEnabled);

        // The cage disclosure follows the state, so its message and request button follow too.
        _cageDisclosureHelper = stateStore.State
            .Select(StirrupCageDisclosure.For)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(CageDisclosure), StirrupCageDisclosure.For(stateStore.CurrentState))
            .DisposeWith(_subscriptions);
        // Skip(1) drops the value WhenAnyValue emits on subscribe; later changes re-raise the two
        // properties computed from CageDisclosure.
        this.WhenAnyValue(x => x.CageDisclosure)
            .Skip(1)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(CageMessage));
                this.RaisePropertyChanged(nameof(CanRequestOutlineCage));
            })
            .DisposeWith(_subscriptions);

        // Starts with the current member type's answer, so the enable command's CanExecute is
        // correct from the first read.
        _hostsStirrupCageHelper = stateStore.State
            .Select(s => MemberTypeCapabilities.HostsStirrupCage(s.MemberType))
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(HostsStirrupCage), initialValue: MemberTypeCapabilities.HostsStirrupCage(stateStore.CurrentState.MemberType))
            .DisposeWith(_subscriptions);
        // Skip(1) avoids raising on the initial value; only real member-type changes refresh the
        // placeholder message.
        this.WhenAnyValue(x => x.HostsStirrupCage)
            .Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CageNotHostedMessage)))
            .DisposeWith(_subscriptions);

        // The setter uses WithDiameterTrackingTheMinimumMandrel, so a diameter edit may carry the
        // bend diameter along with it; this is why the default/override notifications further down
        // watch both diameters.
        _diameter = _stirrupBinder.Double(
            nameof(Diameter),
            edit: (_, to) => EditDescriptors.EditShearStirrupDiameter(to),
            mode: DispatchMode.Throttled,
            get: static st => st.Diameter,
            set: static (st, v) => st.WithDiameterTrackingTheMinimumMandrel(v),
            tolerance: 0.000000001);

        // Plain record copy of Spacing, dispatched with throttling.
        _spacing = _stirrupBinder.Double(
            nameof(Spacing),
            edit: (_, to) => EditDescriptors.EditShearStirrupSpacing(to),
            mode: DispatchMode.Throttled,
            get: static st => st.Spacing,
            set: static (st, v) => st with { Spacing = v },
            tolerance: 0.000000001);

        // The getter maps a closed link to its count and a smeared group to null. The setter
        // leaves a smeared group unchanged. The edit descriptor unwraps n!.Value, relying on the
        // public setter having refused null.
        _legCount = _stirrupBinder.Value(
            nameof(LegCount),
            edit: (_, n) => EditDescriptors.EditShearStirrupLegCount(n!.Value),
            mode: DispatchMode.Throttled,
            get: static st => st.Match(closed => (int?)closed.LegCount, static _ => null),
            set: static (st, n) => st.Match(link => (StirrupState)(link with { LegCount = n!.Value }), static smeared => smeared));

        // Mirror image of the leg-count field: a value only on a smeared group, and a no-op setter
        // on a closed link.
        _transverseSpacing = _stirrupBinder.Value(
            nameof(TransverseSpacing),
            edit: (_, to) => EditDescriptors.EditShearStirrupTransverseSpacing(to!.Value),
            mode: DispatchMode.Throttled,
            get: static st => st.Match(static _ => (double?)null, static smeared => smeared.TransverseSpacing),
            set: static (st, v) => st.Match(static link => link, smeared => (StirrupState)(smeared with { TransverseSpacing = v!.Value })));

        // Initial value from the current state, so IsSlab is right before the first emission.
        _isSlabHelper = stateStore.State
            .Select(s => s.IsSlab)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(IsSlab), initialValue: stateStore.CurrentState.IsSlab)
            .DisposeWith(_subscriptions);

        // Immediate dispatch, unlike the throttled numeric fields.
        _selectedGrade = _stirrupBinder.Value(
            nameof(SelectedGrade),
            edit: (_, to) => EditDescriptors.EditShearStirrupSteelGrade(to.Name),
            mode: DispatchMode.Immediate,
            get: static st => st.Grade,
            set: static (st, v) => st with { Grade = v });

        // Writes only BendDiameter; unlike the diameter field, it does not touch the stirrup
        // diameter.
        _bendDiameter = _stirrupBinder.Double(
            nameof(BendDiameter),
            edit: (_, to) => EditDescriptors.EditShearStirrupBendDiameter(to),
            mode: DispatchMode.Throttled,
            get: static st => st.BendDiameter,
            set: static (st, v) => st with { BendDiameter = v },
            tolerance: 0.000000001);

        // The getter delegates to StirrupState.ColumnZoneOf; the setter only changes a closed
        // link.
        _columnZone = _stirrupBinder.Value(
            nameof(ColumnZone),
            edit: (_, to) => EditDescriptors.SetColumnLinkZone(to!.Value),
            mode: DispatchMode.Immediate,
            get: StirrupState.ColumnZoneOf,
            set: static (st, v) => st.Match(link => (StirrupState)(link with { ColumnZone = v!.Value }), static smeared => smeared));

        // Link cover: switching to Custom seeds the cover with the member's nominal cover.
        _coverKind = _stirrupBinder.Value(
            nameof(CoverKind),
            edit: (_, to) => EditDescriptors.SetLinkCover(to),
            mode: DispatchMode.Immediate,
            get: st => st.Cover.Match<LinkCoverKind>(
                () => LinkCoverKind.Required,
                _ => LinkCoverKind.Custom),
            set: (st, kind) => kind switch
            {
                LinkCoverKind.Required => st with { Cover = LinkCoverSetting.Default },
                LinkCoverKind.Custom => st.Cover is LinkCoverSetting.Custom
                    ? st
                    : st with { Cover = new LinkCoverSetting.Custom(
                        ReinforcementOccupancy.NominalCover_mm(_stateStore.CurrentState)) },
            });

        // The setter replaces the value only when the cover is already Custom and a value is
        // given; in every other case the state is returned unchanged.
        _customCover = _stirrupBinder.Value(
            nameof(CustomCover),
            edit: (_, to) => EditDescriptors.EditLinkCover(to!.Value),
            mode: DispatchMode.Throttled,
            get: st => st.Cover.Match<double?>(() => null, cover_mm => cover_mm),
            set: (st, v) => st.Cover is LinkCoverSetting.Custom && v is not null
                ? st with { Cover = new LinkCoverSetting.Custom(v.Value) }
                : st);

        // Nominal cover from the whole state, formatted by DisplayDecimals.WithDecimals;
        // DistinctUntilChanged keeps unrelated state edits from re-raising the text.
        _requiredCoverTextHelper = stateStore.State
            .Select(s => ZalroNo.Section.DomainObjects.Formatting.DisplayDecimals.WithDecimals(ReinforcementOccupancy.NominalCover_mm(s), 0, 1))
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(RequiredCoverText))
            .DisposeWith(_subscriptions);

        // Compares the second element of ResolveRegion's tuple with CagePlacement.InsetsTheRegion;
        // any other placement hides the link cover editor.
        _offersLinkCoverHelper = stateStore.State
            .Select(s => StirrupGeometry.ResolveRegion(s.Geometry).Item2 == CagePlacement.InsetsTheRegion)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(OffersLinkCover))
            .DisposeWith(_subscriptions);

        // False when there is no run (Ghost is null) or when no result's popup is a
        // ColumnLinksResult.
        _readsColumnZoneHelper = _designCheckRunProvider.Results
            .Select(c => c.Ghost is { } cr && cr.Results.Any(
                static r => r.Popup is ColumnLinksResult))
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(ReadsColumnZone))
            .DisposeWith(_subscriptions);

        // Matched on check type UlsWebFlangeShear; false when there is no run.
        _hasWebFlangeJunctionHelper = _designCheckRunProvider.Results
            .Select(c => c.Ghost is { } cr && cr.Results.Any(
                static r => r.CheckType == DesignCheckType.UlsWebFlangeShear))
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(HasWebFlangeJunction))
            .DisposeWith(_subscriptions);

        // True only for the InvertedTGeometryState geometry type.
        _hasLedgesHelper = stateStore.State
            .Select(s => s.Geometry is InvertedTGeometryState)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(HasLedges))
            .DisposeWith(_subscriptions);

        // Fires once on subscribe and again on every diameter change, keeping the formatted text
        // in step with the numeric value.
        this.WhenAnyValue(x => x.Diameter)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(DiameterText)))
            .DisposeWith(_subscriptions);

        // Passes the descriptor method group directly, and dispatches immediately.
        _cotTheta = _designCheckSettingsBinder.Double(
            nameof(CotTheta),
            edit: EditDescriptors.EditShearCotTheta,
            mode: DispatchMode.Immediate,
            get: static d => d.CotTheta,
            set: static (d, v) => d with { CotTheta = v },
            tolerance: 0.000000001);

        // Toggle for the uncracked resistance, applied immediately to the settings slice.
        _allowUncrackedShear = _designCheckSettingsBinder.Value(
            nameof(AllowUncrackedShear),
            edit: (_, to) => EditDescriptors.SwitchUncrackedShearResistance(to),
            mode: DispatchMode.Immediate,
            get: static d => d.AllowUncrackedShear,
            set: static (d, v) => d with { AllowUncrackedShear = v });

        // The default bend diameter and the override flag follow the stirrup's diameters.
        _stirrupBinder.Slice
            .Select(static st => (st.Diameter, st.BendDiameter))
            .DistinctUntilChanged()
            .Skip(1)
            .ObserveOn(_mainScheduler)
            .Subscribe(_ =>
            {
                // Both values are computed on read, so only their change notifications need
                // raising; Skip(1) drops the initial pair.
                this.RaisePropertyChanged(nameof(DefaultBendDiameter));
                this.RaisePropertyChanged(nameof(IsBendDiameterOverridden));
            })
            .DisposeWith(_subscriptions);

        // Created before GradePicker, which takes it as its Editor.
        GradeEditor = new CustomSteelGradeEditorViewModel(steelGradeService, gradeCatalog, toastService);
        _subscriptions.Add(GradeEditor);

        // Created before the junction figure and the flange picker, both of which observe its
        // properties.
        WebFlangeShearAssumptions = new WebFlangeShearAssumptionsEditorViewModel(stateStore);
        _subscriptions.Add(WebFlangeShearAssumptions);

        // CombineLatest recomputes the figure on any state change or any change to the flange bar
        // diameter or spacing, and DistinctUntilChanged drops repeated figures.
        _junctionBarsFigureHelper = stateStore.State
            .CombineLatest(
                WebFlangeShearAssumptions.WhenAnyValue(
                    x => x.FlangeTransverseDiameter,
                    x => x.FlangeTransverseSpacing),
                (s, entries) => JunctionBarsFigure.For(s, entries.Item1, entries.Item2))
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, nameof(JunctionBarsFigure));
        // Added separately because this helper is not chained with DisposeWith.
        _subscriptions.Add(_junctionBarsFigureHelper);

        // The link-group grade definition for the shared editor & for GradePicker.
        SelectedCustomGradeDefinition = _steelGradeService.FindCustomByDefinition(SelectedGrade);

        // The link-group picker — shared binding + per-design-check wiring.
        GradePicker = new ReinforcementGradeWiring.WithEntryPointer
        {
            Catalog = _gradeCatalog,
            Editor = GradeEditor,
            Library = _steelGradeService,
            Toasts = _toastService,
            ProjectGrade = _stirrupBinder.Slice.Select(static st => st.Grade),
            Refusals = _stateStore.Refusals,
            MainScheduler = _mainScheduler,
            Pick = OnGradePickerGradeSelected,
            OffersQuickAccess = false,
            RememberDefinition = entry => SelectedCustomGradeDefinition = entry,
            SelectDirectly = SelectGrade,
            ProjectGradeNow = () => SelectedGrade,
        }.Build(_subscriptions);

        // Keeps the remembered custom definition in step with the stirrup's grade.
        _stirrupBinder.Slice
            .Select(st => _steelGradeService.FindCustomByDefinition(st.Grade))
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .Subscribe(entry => SelectedCustomGradeDefinition = entry)
            .DisposeWith(_subscriptions);

        // A separate editor instance, so editing flange grades does not disturb the stirrup grade
        // editor.
        FlangeGradeEditor = new CustomSteelGradeEditorViewModel(steelGradeService, gradeCatalog, toastService);
        _subscriptions.Add(FlangeGradeEditor);

        // The stirrup's picker, wired flange-side; a pick writes the flange transverse
        // grade into the junction assumptions.
        FlangeGradePicker = new ReinforcementGradeWiring.WithoutEntryPointer
        {
            Catalog = _gradeCatalog,
            Editor = FlangeGradeEditor,
            Library = _steelGradeService,
            Toasts = _toastService,
            ProjectGrade = WebFlangeShearAssumptions.WhenAnyValue(x => x.FlangeTransverseGrade),
            Refusals = _stateStore.Refusals,
            MainScheduler = _mainScheduler,
            Pick = choice => SelectFlangeGrade(_gradeCatalog.Definition(choice.Id)),
            OffersQuickAccess = false,
            SelectDirectly = def => SelectFlangeGrade(def),
        }.Build(_subscriptions);

        // Run after the binders exist, because the projections raise property changes on this
        // instance.
        SetupStateProjections();
        // Validation reads IsEnabled and Diameter, so it must start after those fields are built.
        SetupValidation();

        // The detailing rows ride DetailingChecks; CoverHasViolation derives the hint
        // row's own-label tint from them.
        _detailingChecksHelper = BuildDetailingCheckStream()
            .ToProperty(this, nameof(DetailingChecks))
            .DisposeWith(_subscriptions);
        // Re-evaluated whenever the detailing rows change.
        _coverHasViolationHelper = this.WhenAnyValue(x => x.DetailingChecks)
            .Select(checks => checks.Any(static c => c.ShowsCoverViolation))
            .ToProperty(this, nameof(CoverHasViolation));

        // The shear and torsion figures the popups and scalar texts read.
        var shearPropertyData = BuildShearPropertyStream();

        // Web-width popup built from the shear part of the data.
        _bwPopupContentHelper = shearPropertyData
            .Select(data => data is null ? PopupContent.Empty : ShearReinforcementPopupBuilder.BuildWebWidth(data))
            .ToProperty(this, nameof(BwPopupContent))
            .DisposeWith(_subscriptions);

        // Present only when the data carries a torsion outcome; otherwise the popup is empty.
        _tRdmaxPopupContentHelper = shearPropertyData
            .Select(data => data?.Torsion is { } outcome ? ShearReinforcementPopupBuilder.BuildTRdmax(outcome) : PopupContent.Empty)
            .ToProperty(this, nameof(TRdmaxPopupContent))
            .DisposeWith(_subscriptions);

        // Asw/s popup from the same shared data; empty when data is null.
        _aswPerSPopupContentHelper = shearPropertyData
            .Select(data => data is null ? PopupContent.Empty : ShearReinforcementPopupBuilder.BuildAswPerS(data))
            .ToProperty(this, nameof(AswPerSPopupContent))
            .DisposeWith(_subscriptions);

        // Minimum Asw/s popup; empty when data is null.
        _aswMinPerSPopupContentHelper = shearPropertyData
            .Select(data => data is null ? PopupContent.Empty : ShearReinforcementPopupBuilder.BuildAswMinPerS(data))
            .ToProperty(this, nameof(AswMinPerSPopupContent))
            .DisposeWith(_subscriptions);

        // The scalar texts (formatted numbers / refusal copy) follow the same data.
        shearPropertyData
            .SubscribeResilient(ApplyScalarTexts)
            .DisposeWith(_subscriptions);

        // Routes thrown errors from these four commands to the shared error handling set up by
        // SubscribeCommandErrors.
        _subscriptions.SubscribeCommandErrors(EnableStirrupsCommand, DisableStirrupsCommand,
            ResetBendDiameterCommand, FixCoverCommand);
    }

    /// <summary>
    /// The cover result is discarded after combining (`(_, run) =&gt; run`), since CoverRow reads
    /// the service's Current value; it serves only to trigger a rebuild. CombineLatest emits
    /// nothing until both sources have produced a value.
    /// </summary>
    private IObservable<IReadOnlyList<DetailingCheckDisplay>> BuildDetailingCheckStream() =>
        _coverAdequacyService.Result
            .CombineLatest(_designCheckRunProvider.Results.Select(c => c.Ghost).DistinctUntilChanged(), (_, run) => run)
            .ObserveOn(_mainScheduler)
            .Select(BuildDetailingChecks);

    /// <summary>
    /// A null run yields at most the cover row.
    /// </summary>
    private IReadOnlyList<DetailingCheckDisplay> BuildDetailingChecks(DesignCheckRun? run)
    {
        // The column-link-zone row, where the latest run's stirrup detailing carries the column links.
        var linksResult = run?.Results.FirstOrDefault(r => r.CheckType == DesignCheckType.DetailingStirrups && r.Popup is ColumnLinksResult);
        // Only the first result that is both a stirrup detailing check and carries a
        // ColumnLinksResult popup is projected.
        var linkZoneCheck = linksResult is not null
            ? DetailingCheckRowProjection.Links(linksResult)
            : null;

        // The cover row first, then the column-link-zone row; absent rows are skipped.
        return [.. new[] { CoverRow(), linkZoneCheck }
            .OfType<DetailingCheckDisplay>()];
    }

    /// <summary>
    /// The cover-adequacy line: offered on an enabled link group whenever the section
    /// carries longitudinal bars, slab layers or discrete strands the link must wrap.
    /// </summary>
    private DetailingCheckDisplay? CoverRow()
    {
        // Reads the state at call time instead of the state that triggered the rebuild.
        var s = _stateStore.CurrentState;
        // No row when links are disabled, or when there are no longitudinal bars, no slab layers
        // and no non-empty discrete strand layout for the link to wrap.
        if (!s.Stirrups.IsEnabled
            || (s.Reinforcement.Bars.Count <= 0
                && s.SlabReinforcement.Layers.Count <= 0
                && s.Prestressing.Layout is not DiscreteStrands { Strands.IsEmpty: false }))
        {
            return null;
        }

        // Uses the service's current result, not the value carried by the combined stream.
        var row = CoverAdequacyDisplay.Compute(_coverAdequacyService.Current).Row;
        // CoverFixCommand.Offer decides whether this row offers the fix and builds the row that is
        // shown.
        return CoverFixCommand.Offer(row, s, _coverAdequacyService);
    }

    #region Cover fix

    /// <summary>
    /// True only while some detailing row offers the fix, combined by CoverFixCommand.CanApply with
    /// the store.
    /// </summary>
    private IObservable<bool> CanFixCover =>
        CoverFixCommand.CanApply(
            _stateStore,
            this.WhenAnyValue(x => x.DetailingChecks)
                .Select(checks => checks.Any(static c => c.OffersFixCover)));

    /// <summary>
    /// Applies the fix through the store and the cover service; the rows update once the service
    /// publishes a new result.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(CanFixCover))]
    private void FixCover() => CoverFixCommand.Apply(_stateStore, _coverAdequacyService);

    /// <summary>The current cage disclosure's message.</summary>
    public string CageMessage => CageDisclosure.Message;

    /// <summary>
    /// Also false without a feedback launcher, so the button cannot appear when there is nothing to
    /// open.
    /// </summary>
    public bool CanRequestOutlineCage => CageDisclosure.OffersAFeatureRequest
                                         && _feedbackLauncher != null;

    public string RequestOutlineCageLabel => "Request this";

    /// <summary>
    /// Returns a completed task when no launcher was supplied.
    /// </summary>
    [ReactiveCommand]
    private Task RequestOutlineCage()
        => _feedbackLauncher?.OpenAsync(StirrupCageDisclosure.FeatureRequest) ?? Task.CompletedTask;

    #endregion Cover fix

    #region Enable mode commands

    /// <summary>
    /// Links can only be enabled on members that host a stirrup cage.
    /// </summary>
    private IObservable<bool> CanEnableStirrups =>
        this.WhenAnyValue(x => x.HostsStirrupCage);

    /// <summary>
    /// Dispatched immediately through the stirrup binder, applying Enable to the current stirrups.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(CanEnableStirrups))]
    private void EnableStirrups() => _stirrupBinder.Dispatch(
        EditDescriptors.EnableShearReinforcement(),
        DispatchMode.Immediate,
        state => state.WithStirrups(state.Stirrups.Enable()));

    /// <summary>
    /// No CanExecute, so links can be disabled on any member.
    /// </summary>
    [ReactiveCommand]
    private void DisableStirrups() => _stirrupBinder.Dispatch(
        EditDescriptors.DisableShearReinforcement(),
        DispatchMode.Immediate,
        state => state.WithStirrups(state.Stirrups.Disable()));

    #endregion

    /// <summary>
    /// Feeds the prestressed flag from the section provider and raises IsPrestressedSection when it
    /// changes.
    /// </summary>
    private void SetupStateProjections()
    {
        // Subscribing the subject directly means a non-prestressed or null section pushes false.
        _sectionProvider.Section
            .Select(c => c.Ghost is PrestressedSection)
            .DistinctUntilChanged()
            .Subscribe(_isPrestressedSectionSource)
            .DisposeWith(_subscriptions);

        // Skip(1) ignores the value the BehaviorSubject replays on subscribe.
        _isPrestressedSectionSource
            .DistinctUntilChanged()
            .Skip(1)
            .ObserveOn(_mainScheduler)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(IsPrestressedSection)))
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Goes through the BendDiameter setter, so it is ignored while disabled and dispatched with
    /// throttling.
    /// </summary>
    [ReactiveCommand]
    private void ResetBendDiameter() =>
        BendDiameter = StirrupState.DefaultBendDiameterForStirrup(_stirrupBinder.Current.Diameter);

    /// <summary>
    /// The 100 ms throttle on the background scheduler means Validate runs only once state changes
    /// pause, and ObserveOn brings it back to the main scheduler before it sets ValidationMessage.
    /// </summary>
    private void SetupValidation()
    {
        _stateStore.State
            .Throttle(TimeSpan.FromMilliseconds(100), _backgroundScheduler)
            .ObserveOn(_mainScheduler)
            .Subscribe(Validate)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Mixes the throttled state's geometry with this view model's current IsEnabled and Diameter.
    /// For example, a 300 × 200 section gives minDim 200: diameter 100 gives 200 ≥ 200 and sets the
    /// message, while 12 gives 24 and clears it.
    /// </summary>
    private void Validate(ApplicationState state)
    {
        if (!IsEnabled)
        {
            ValidationMessage = string.Empty;
            return;
        }

        var minDim = Math.Min(state.Geometry.OverallWidth, state.Geometry.OverallHeight);
        if (2 * Diameter >= minDim)
        {
            ValidationMessage = "Stirrup diameter too large for this section";
            return;
        }

        ValidationMessage = string.Empty;
    }

    /// <summary>
    /// Only Grade and Aggregate of the state slice are forwarded; Geometry, Reinforcement and
    /// DesignCode, the property tuple and the convention act as triggers, because
    /// ComputeShearProperties reads the current values itself. CombineLatest emits only after every
    /// source has emitted once. Publish().RefCount() shares one upstream subscription among the
    /// popups and scalar texts.
    /// </summary>
    private IObservable<ShearPropertyData?> BuildShearPropertyStream() =>
        _sectionProvider.Section
            .Select(c => c.Ghost)
            .CombineLatest(
                _stateStore.State
                    .Select(s => (Grade: s.Concrete.Grade, Aggregate: s.Concrete.ShearAggregate(),
                        Geometry: s.Geometry, Reinforcement: s.Reinforcement, DesignCode: s.DesignCode))
                    .DistinctUntilChanged(),
                this.WhenAnyValue(
                    x => x.IsEnabled,
                    x => x.Diameter,
                    x => x.Spacing,
                    x => x.LegCount,
                    x => x.TransverseSpacing,
                    x => x.CotTheta,
                    x => x.SelectedGrade),
                GoverningShearProjection(),
                TorsionSectionProjection(),
                GoverningTorsionProjection(),
                _conventionSource.ConventionChanged,
                (section, stateSlice, _, governing, torsionSection, governingTorsion, convention) =>
                    (section, stateSlice.Grade, stateSlice.Aggregate, governing, torsionSection, governingTorsion, convention))
            .ObserveOn(_mainScheduler)
            .SelectResilient(args => ComputeShearProperties(args.section, args.Grade, args.Aggregate,
                args.governing, args.torsionSection, args.governingTorsion, args.convention), onError: null)
            .Publish()
            .RefCount();

    /// <summary>
    /// This returns a capacity only when the run's governing shear lever is Truss and the ULS
    /// shear check (its strut compression included) carries a ShearDesignResult. Any other case
    /// yields null, so the capacity is computed locally.
    /// </summary>
    private IObservable<ShearCapacityResult?> GoverningShearProjection() =>
        _designCheckRunProvider.Results
            .Select(c => c.Ghost
                is { Rich.GoverningShearLever: GoverningShearLever.Truss, Results: var results }
                ? results.FirstOrDefault(r => r.CheckType == DesignCheckType.UlsShear)?.Popup as ShearDesignResult
                : null)
            .Select(r => r?.Capacity)
            .DistinctUntilChanged();

    /// <summary>
    /// Null when there is no run; ComputeShearProperties then decomposes torsion on the current
    /// section.
    /// </summary>
    private IObservable<ConcreteSection?> TorsionSectionProjection() =>
        _designCheckRunProvider.Results
            .Select(c => c.Ghost?.Inputs.UlsBondedSection)
            .DistinctUntilChanged();

    /// <summary>
    /// Null without a run, or when the UlsTorsion result is missing or its popup is not a
    /// TorsionDesignResult.
    /// </summary>
    private IObservable<TorsionCapacityResult?> GoverningTorsionProjection() =>
        _designCheckRunProvider.Results
            .Select(c => c.Ghost is { Results: var results }
                ? results.FirstOrDefault(r => r.CheckType == DesignCheckType.UlsTorsion)?.Popup as TorsionDesignResult
                : null)
            .Select(r => r?.Capacity)
            .DistinctUntilChanged();

    /// <summary>
    /// Writes the four scalar texts, plus the torsion flag and refusal, from one data value.
    /// </summary>
    private void ApplyScalarTexts(ShearPropertyData? data)
    {
        // With no data, the torsion flag and refusal keep their previous values; only the four
        // texts reset to "--".
        if (data is null)
        {
            AswPerS = "--";
            AswMinPerS = "--";
            TRdmax = "--";
            Bw = "--";
            return;
        }
        // F0 rounds the web width, so 300.4 shows as "300".
        Bw = $"{data.Shear.B_w.Evaluate():F0}";
        // A null torsion outcome hides the torsion mini-calculation and gives an empty TRdmax and
        // no refusal; a refusal outcome shows "--" with the refusal copy.
        HasTorsionDecomposition = data.Torsion is not null;
        (string? TRdmax, string? Refusal) torsion = data.Torsion switch
        {
            TorsionCapacityOutcome.Stated stated =>
                ($"{((Torque)stated.Capacity.T_Rdmax).KilonewtonMeters:F1}", null),
            TorsionCapacityOutcome.AxialStressNotBelowFcd refusal =>
                ("--", TorsionCheckCopy.AxialStressNotBelowFcd(refusal)),
            null => ("", null),
        };
        (TRdmax, TorsionRefusal) = torsion;

        // Null stirrup data, from disabled links, shows "--" for both reinforcement ratios.
        if (data.Stirrups is { } stirrups)
        {
            // Three decimals: an Asw/s of 0.5027 shows as "0.503".
            AswPerS = $"{stirrups.AswPerS.Evaluate():F3}";
            AswMinPerS = $"{stirrups.AswMinPerS.Evaluate():F3}";
        }
        else
        {
            AswPerS = "--";
            AswMinPerS = "--";
        }
    }

    /// <summary>
    /// Prefers the design-check run's governing shear and torsion results and computes locally only
    /// where the run supplies none. The design code, slab flag, link ductility, wall steel and link
    /// cage are all read from the store's current state at call time.
    /// </summary>
    private ShearPropertyData? ComputeShearProperties(ConcreteSection? section, ConcreteGrade concreteGrade,
        ShearAggregate aggregate, ShearCapacityResult? governingCapacity,
        ConcreteSection? torsionSection, TorsionCapacityResult? governingTorsion,
        CoordinateConvention convention)
    {
        // With no section there is nothing to compute, so the caller shows "--" everywhere.
        if (section == null) return null;
        // A fresh design code is built on each call from the current state's design-code settings.
        var designCode = _stateStore.CurrentState.DesignCode.CreateDesignCode();
        var fck = Pressure.FromMegapascals(concreteGrade.Fck_MPa);
        // The shear axis is fixed to Vy, and the units follow whether the member is a slab.
        var options = new ShearCalculationOptions(
            DisplayAxes.For(convention).Letters,
            aggregate,
            ShearAxis.Vy,
            PerMetreUnits.For(_stateStore.CurrentState.IsSlab),
            CharacteristicConcreteStrength: fck,
            CotTheta: CotTheta)
        { LinkDuctility = DesignCheckService.LinkDuctilityOf(_stateStore.CurrentState) };
        // A governing truss capacity from the run replaces the local calculation entirely.
        var shear = governingCapacity ?? designCode.CalculateShearCapacity(section, options);
        // Torsion is decomposed on the checked section where a design check supplied one,
        // else on the current section.
        var torsionOptions = new TorsionCalculationOptions(
            CharacteristicConcreteStrength: fck,
            CotTheta: CotTheta)
        { LinkDuctility = DesignCheckService.LinkDuctilityOf(_stateStore.CurrentState),
            WallSteel = DesignCheckService.WallSteelOf(_stateStore.CurrentState) };
        // Uses the run's bonded ULS section where there is one.
        var sectionForTorsion = torsionSection ?? section;
        // The governing torsion result decides where there is one; otherwise the
        // capacity is computed from the section's torsion geometry, if it has one.
        var torsion = governingTorsion is not null
            ? new TorsionCapacityOutcome.Stated(governingTorsion)
            : designCode.ExtractTorsionGeometry(
                sectionForTorsion,
                DesignCheckService.LinkCoverOf(_stateStore.CurrentState),
                DesignCheckService.LinkCageOf(_stateStore.CurrentState)?.Outline) switch
            {
                { } torsionGeometry => designCode.CalculateTorsionCapacityOutcome(
                    sectionForTorsion,
                    torsionGeometry,
                    TorsionLinkCage.DistributionFor(
                        DesignCheckService.LinkCageOf(_stateStore.CurrentState),
                        torsionGeometry),
                    torsionOptions),
                null => null,
            };

        // Null when links are disabled. A closed link derives Asw/s from its leg count; a smeared
        // group uses the overall width and its transverse spacing. The minimum ratio uses B_w from
        // whichever shear capacity was chosen above, and `is var asw` only binds the tuple.
        var stirrups = IsEnabled
            ? _stateStore.CurrentState.Stirrups.Match(
                l => (
                    action: EC2StirrupPanelDerivations.AswPerS(l.LegCount, Diameter, Spacing),
                    description: ShearReinforcementCopy.AswPerSDescription(l.LegCount, Diameter, Spacing)),
                s => (
                    action: EC2StirrupPanelDerivations.SlabAswPerS(
                        _stateStore.CurrentState.Geometry.OverallWidth,
                        Diameter, Spacing, s.TransverseSpacing),
                    description: ShearReinforcementCopy.SlabAswPerSDescription(
                        Diameter, Spacing, s.TransverseSpacing)))
                is var asw
                ? new ShearStirrupData(
                    asw.action,
                    EC2StirrupPanelDerivations.AswMinPerS(
                        designCode.NationalAnnex.MinimumShearReinforcementCoefficient,
                        fck.Megapascals,
                        DesignCheckService.LinkGradeFykOf(
                            _stateStore.CurrentState).Megapascals,
                        shear.B_w.Evaluate()),
                    asw.description)
                : null
            : null;

        // Torsion and stirrup data may each be null independently of the shear result.
        return new ShearPropertyData(shear, torsion, stirrups);
    }

    /// <summary>
    /// Resolves the picked id through the catalog before applying it.
    /// </summary>
    private void OnGradePickerGradeSelected(GradeChoice choice) => SelectGrade(_gradeCatalog.Definition(choice.Id));

    /// <summary>
    /// A null definition is ignored; otherwise the grade goes through the SelectedGrade setter and
    /// is therefore dropped while disabled.
    /// </summary>
    private void SelectGrade(SteelLibraryGrade? definition)
    {
        if (definition is null)
            return;
        SelectedGrade = definition.Grade;
    }

    /// <summary>
    /// Unlike SelectGrade, this is not gated on IsEnabled.
    /// </summary>
    private void SelectFlangeGrade(SteelLibraryGrade? definition)
    {
        // The flange transverse bars take the picked grade.
        if (definition is null)
            return;
        // The junction assumptions own the flange grade; FlangeGradePicker observes it back
        // through ProjectGrade.
        WebFlangeShearAssumptions.FlangeTransverseGrade = definition.Grade;
    }

    /// <summary>
    /// Disposes the binders, child view models and the subscriptions registered in the composite.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
