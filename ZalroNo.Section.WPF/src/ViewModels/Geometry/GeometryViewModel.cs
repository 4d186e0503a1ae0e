using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using ZalroNo.DesignCodes.Eurocode2;
using System.Diagnostics;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.Core.ViewModels.Geometry.Import;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Telemetry;
using ZalroNo.UI.Models;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using UnitsNet;
using SectionShape = ZalroNo.Section.DomainObjects.Geometry.SectionShape;

namespace ZalroNo.Section.WPF.ViewModels.Geometry;

public partial class GeometryViewModel : RoutableViewModelBase, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ITelemetryService? _telemetryService;
    private readonly CompositeDisposable _subscriptions = new();
    [ObservableAsProperty] private PickedProfileSheet? _profileSheet;
    [ObservableAsProperty] private string? _currentConcreteGrade = "";

    /// <summary>The selected profile's finding against the concrete grade in play.</summary>
    [ObservableAsProperty] private string? _profileConcreteWarning;

    [ObservableAsProperty] private string? _profileStandingNote;

    /// <summary>Standing note for a withdrawn unit still on file — never a warning: the
    /// manufacturer pulled it, so it no longer carries a DoP.</summary>
    [ObservableAsProperty] private string? _profileWithdrawalNote;
    [ObservableAsProperty] private ProfileCorrectionOffer? _profileCorrectionOffer;
    [ObservableAsProperty] private ProfileAnnexOffer? _profileAnnexOffer;

    /// <summary>Shape-agnostic scalar dimensions. Each maps the dimension's projection
    /// and the matching edit constructor through the binder.</summary>
    private readonly ScalarSliceBinder<GeometryState> _binder;
    private readonly ScalarField<double?> _width;
    private readonly ScalarField<double?> _height;
    private readonly ScalarField<double?> _flangeWidth;
    private readonly ScalarField<double?> _flangeThickness;
    private readonly ScalarField<double?> _webWidth;
    private readonly ScalarField<double?> _webDepth;
    private readonly ScalarField<double?> _totalHeight;
    private readonly ScalarField<double?> _diameter;
    /// <summary>The current state's geometry slice.</summary>
    [Reactive] private GeometryState _currentGeometry;

    /// <summary>The envelope picker is the whole Sectional Dimensions surface — one
    /// viewmodel drives the inspector, dialogs, and past sections alike.</summary>
    public SectionPickerViewModel Picker { get; }

    /// <summary>The committed outline as the user stated it. Sibling of Picker, bound
    /// to the same geometry slice — the outline is geometry, not picker state.</summary>
    public StatedBoundaryViewModel Boundary { get; }

    /// <summary>The stated saw width W. Sibling of Picker and Boundary — a stated
    /// fact like the boundary, not picker state.</summary>
    public SawnWidthViewModel Sawing { get; }

    public StructuralToppingViewModel Topping { get; }

    /// <summary>The import flow — present only inside the desktop host, whose window
    /// owns the picker; the mobile host opens no flow, so its controller arrives
    /// null. Displaying the object is the capability — null displays nothing.</summary>
    public SectionImportViewModel? Import { get; }

    /// <summary>Applies the pending correction offer: Storage re-reads the detail,
    /// stamps the evaluated corrections, and stores the corrected geometry as a
    /// typed adaptation (origin kept); the offer clears with the next settled read.</summary>
    public ReactiveCommand<Unit, Unit> TakeProfileCorrectionCommand { get; }

    /// <summary>Declines the offer for the unit in play — a review state on Ui, read
    /// only through the offer's key so it can never outlive the offer's subject.</summary>
    public ReactiveCommand<Unit, Unit> DismissProfileCorrectionCommand { get; }

    /// <summary>Applies the pending annex offer: sets the document's national annex
    /// per the twin's record — the offer clears on the next settled read.</summary>
    public ReactiveCommand<Unit, Unit> TakeAnnexOfferCommand { get; }

    /// <summary>Declines the offer — a review state on Ui, read only through the
    /// offer's key.</summary>
    public ReactiveCommand<Unit, Unit> DismissAnnexOfferCommand { get; }

    /// <summary>
    /// Setting a dimension goes through the debounced edit. The getter reflects the binder's value.
    /// </summary>
    public double? Width
    {
        get => _width.Value;
        set => _width.Edit(value);
    }

    public double? Height
    {
        get => _height.Value;
        set => _height.Edit(value);
    }

    public double? FlangeWidth
    {
        get => _flangeWidth.Value;
        set => _flangeWidth.Edit(value);
    }

    public double? FlangeThickness
    {
        get => _flangeThickness.Value;
        set => _flangeThickness.Edit(value);
    }

    public double? WebWidth
    {
        get => _webWidth.Value;
        set => _webWidth.Edit(value);
    }

    public double? WebDepth
    {
        get => _webDepth.Value;
        set => _webDepth.Edit(value);
    }

    public double? TotalHeight
    {
        get => _totalHeight.Value;
        set => _totalHeight.Edit(value);
    }

    public double? Diameter
    {
        get => _diameter.Value;
        set => _diameter.Edit(value);
    }

    public string WidthLabel => Dimension.Width.DisplayName;
    public string HeightLabel => Dimension.Height.DisplayName;
    public string DiameterLabel => Dimension.Diameter.DisplayName;
    public string FlangeWidthLabel => Dimension.FlangeWidth.DisplayName;
    public string FlangeDepthLabel => Dimension.FlangeDepth.DisplayName;
    public string WebWidthLabel => Dimension.WebWidth.DisplayName;
    public string TotalHeightLabel => Dimension.TotalHeight.DisplayName;

    // --- The capped dimension's limit note: what it was, raised or lowered — one
    // phrase feeding both editors' support line, since a capped dimension surfaces
    // in whichever editor the section's shape uses.

    /// <summary>Notes the last capped commit on the slice — called from the
    /// commit's scheduler. The note shows until a later value no longer matches
    /// the clamp.</summary>
    public void NoteClamp(Dimension dimension, double to_mm, bool raised)
    {
        ArgumentNullException.ThrowIfNull(dimension);
        // The note is phrased against the geometry current at the call, and keyed on the dimension
        // so that ShowLimitsOf can later check whether it still applies.
        _clamped = (dimension, to_mm, SectionSizeCopy.Clamped(dimension, to_mm, raised, CurrentGeometry));
        ShowSizeNote();
    }

    /// <summary>Lower bound of the dimension limits, in mm.</summary>
    public const double PageFloor_mm = 100d;

    /// <summary>
    /// A clamp note outranks the shape's size note. The size note shows only when nothing is
    /// pending.
    /// </summary>
    private void ShowSizeNote() => DimensionSizeNote = _clamped?.Note ?? _sizeNote;

    /// <summary>Recomputes what the shape allows — called from the state stream's
    /// scheduler. Drops a pending clamp the value no longer matches.</summary>
    private void ShowLimitsOf(GeometryState geometry)
    {
        // A pending clamp note survives only while the dimension still holds the clamped value,
        // within the 1e-4 tolerance. Once the user moves it away, the shape's own size note
        // returns.
        if (_clamped is { } clamped
            && !DimensionTolerance.Equals(clamped.Dimension.Get(geometry), clamped.To))
            _clamped = null;
        _sizeNote = SectionSizeCopy.For(geometry);
        // Total height must clear the flange by 50 mm and never drop below the page floor. With a
        // 120 mm flange the minimum is 170; with a 30 mm flange, or no flange (read as 0), it is
        // 100.
        TotalHeightMinimum = Math.Max(PageFloor_mm, Dimension.FlangeDepth.Get(geometry).GetValueOrDefault() + 50);
        // Flange width may not be narrower than the web, nor below the floor. A 300 mm web gives
        // 300; an 80 mm web gives 100.
        FlangeWidthMinimum = Math.Max(PageFloor_mm, Dimension.WebWidth.Get(geometry).GetValueOrDefault());
        // With no flange width the web's ceiling falls back to 100000, the same value the property
        // starts with.
        WebWidthMaximum = Dimension.FlangeWidth.Get(geometry) ?? 100000;
        ShowSizeNote();
    }

    /// <summary>Gates dimension precision for float rounding; set and stored values
    /// stay within it of each other.</summary>
    private static readonly IEqualityComparer<double?> DimensionTolerance =
        EqualityComparer<double?>.Create((a, b) =>
            a is double x && b is double y ? Math.Abs(x - y) <= 1e-4 : a == b);

    /// <summary>
    /// These defaults match the floor and the no-flange fallback that ShowLimitsOf uses.
    /// </summary>
    [Reactive] private double _totalHeightMinimum = PageFloor_mm;
    [Reactive] private double _flangeWidthMinimum = PageFloor_mm;
    [Reactive] private double _webWidthMaximum = 100000;
    [ObservableAsProperty] private PopupContent _h0PopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _ixxPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _iyyPopupContent = PopupContent.Empty;
    [ObservableAsProperty] private PopupContent _weightPopupContent = PopupContent.Empty;

    public GeometryViewModel(
        IScreen hostScreen,
        StateStore stateStore,
        IConcreteSectionProvider sectionProvider,
        IDesignCodeEditService designCodeEditor,
        ICoordinateConventionSource coordinateConvention,
        ConcreteGradeCatalog toppingGrades,
        SectionUsageService? sectionUsage = null,
        FeedbackLauncher? feedbackLauncher = null,
        SectionImportViewModel? import = null)
        : base(hostScreen, "geometry")
    {
        // The import flow is disposed together with this page.
        Import = import?.DisposeWith(_subscriptions);


        _stateStore = stateStore;
        // Telemetry exists only under the main window host. Elsewhere it stays null and every
        // tracking call is skipped.
        _telemetryService = (hostScreen as MainWindowViewModel)?.Telemetry;

        // Wire field-level bindings
        _binder = ScalarSliceBinder.For(
            stateStore,
            s => s.Geometry,
            (s, g) => s.WithGeometry(g),
            this);
        // The binder is disposed with the page's other subscriptions.
        _subscriptions.Add(_binder);

        // BindDimension reads _binder, so these lines must follow its assignment. FlangeThickness
        // is bound to the FlangeDepth dimension.
        _width = BindDimension(nameof(Width), Dimension.Width, EditDescriptors.EditWidth);
        _height = BindDimension(nameof(Height), Dimension.Height, EditDescriptors.EditHeight);
        _flangeWidth = BindDimension(nameof(FlangeWidth), Dimension.FlangeWidth, EditDescriptors.EditFlangeWidth);
        _flangeThickness = BindDimension(nameof(FlangeThickness), Dimension.FlangeDepth, EditDescriptors.EditFlangeDepth);
        _webWidth = BindDimension(nameof(WebWidth), Dimension.WebWidth, EditDescriptors.EditWebWidth);
        _webDepth = BindDimension(nameof(WebDepth), Dimension.WebDepth, EditDescriptors.EditWebDepth);
        _totalHeight = BindDimension(nameof(TotalHeight), Dimension.TotalHeight, EditDescriptors.EditTotalHeight);
        _diameter = BindDimension(nameof(Diameter), Dimension.Diameter, EditDescriptors.EditSectionDiameter);

        var geometry = stateStore.CurrentState.Geometry;
        Picker = new SectionPickerViewModel(coordinateConvention, sectionUsage).DisposeWith(_subscriptions);
        Boundary = new StatedBoundaryViewModel(new ProjectGeometry(stateStore), coordinateConvention)
            .DisposeWith(_subscriptions);
        Sawing = new SawnWidthViewModel(stateStore, coordinateConvention).DisposeWith(_subscriptions);
        Topping = new StructuralToppingViewModel(stateStore, toppingGrades).DisposeWith(_subscriptions);
        var initial = stateStore.CurrentState;
        // The picker is shown the current selection at construction, before the state subscription
        // is wired.
        Picker.ShowSelected(geometry, initial.DesignCode, initial.ExposureClassParameters, initial.Prestressing);
        
        // Product requests from the picker go through the feedback launcher, when
        // one is present.
        var productLink = ReactiveCommand.CreateFromTask<string>(query =>
            feedbackLauncher is null ? Task.CompletedTask : feedbackLauncher.OpenAsync(FeedbackPrefill.ProductRequest(query)));
        // Failures from opening the feedback launcher go to the shared command error handling.
        _subscriptions.SubscribeCommandErrors(productLink);
        Observable.FromEvent<string>(h => Picker.ProductRequested += h, h => Picker.ProductRequested -= h)
            .InvokeCommand(productLink).DisposeWith(_subscriptions);
        
        // Drawing import is wired only when an import flow was supplied. Without one, the picker's
        // import requests go unanswered.
        if (Import is { } imports)
        {
            Observable.FromEvent<SectionDeclaration>(
                    h => Picker.DrawingImportRequested += h, h => Picker.DrawingImportRequested -= h)
                .Subscribe(imports.Open).DisposeWith(_subscriptions);
            // An imported section replaces the current one in the store.
            imports.Imported.Subscribe(result =>
            {
                // Imports are tracked under the same event name as picked sections, tagged with
                // the shape's display name.
                _telemetryService?.TrackFeatureUsage("SectionType.Selected", new Dictionary<string, string>{["Type"] = SectionShapes.DisplayName(result.Section.Geometry.Shape)});
                stateStore.SwitchToImportedSection(result.Section, result.FileName);
            }).DisposeWith(_subscriptions);
        }
        Observable.FromEvent<SectionPick>(
                h => Picker.SectionChosen += h,
                h => Picker.SectionChosen -= h)
            .Subscribe(pick =>
            {
                _telemetryService?.TrackFeatureUsage("SectionType.Selected", new Dictionary<string, string> { ["Type"] = pick.Choice.Id });
                // The first arm handles parametric and custom shapes, and the second handles
                // prefab profiles.
                pick.Choice.Switch(
                    p =>
                    {
                        // Custom is a build path, not a switchable shape — the
                        // picker's stated-outline arm carries the geometry.
                        switch (pick.StatedOutline)
                        {
                            // No stated outline means a plain parametric switch, carrying the
                            // picker's parametric geometry.
                            case null:
                                stateStore.SwitchSectionType(SectionShapes.DisplayName(p.Shape), null, pick.ParametricGeometry);
                                break;
                            case StatedOutlineCommit.Typed(var typed):
                                stateStore.SwitchToStatedOutline(typed);
                                break;
                            case StatedOutlineCommit.Seeded(var seeded):
                                stateStore.SwitchToSeededOutline(seeded);
                                break;
                            default:
                                // Any stated-outline commit kind not listed above stops here
                                // rather than being silently ignored.
                                throw new UnreachableException();
                        }
                    },
                    // A prefab switches to its profile, with the strand pattern
                    // chosen at the click.
                    x => stateStore.SwitchToPrefabProfile(x.Profile.Id, pick.StrandPattern));
            })
            .DisposeWith(_subscriptions);
        
        // Correction offer — clicking Apply replaces the session geometry with the
        // evaluated corrections (typed origin kept).
        TakeProfileCorrectionCommand =
            ReactiveCommand.Create(() => stateStore.TakeProfileCorrection());
        DismissProfileCorrectionCommand = ReactiveCommand.Create(() =>
        {
            // Does nothing when no offer is showing or it carries no key.
            if (ProfileCorrectionOffer?.DismissalKey is not { } key) return;
            stateStore.UpdateUi(ui => ui with { DismissedProfileCorrection = key });
        });
        
        TakeAnnexOfferCommand = ReactiveCommand.Create(() =>
        {
            // Does nothing when no offer is showing. The annex goes to the offer's own target, not
            // a fresh read of the document.
            if (ProfileAnnexOffer is not { } tendered) return;
            designCodeEditor.Apply(EditDescriptors.SetNationalAnnex(tendered.Annex.CountryName),
                tendered.AppliedTo);
        });
        DismissAnnexOfferCommand = ReactiveCommand.Create(() =>
        {
            if (ProfileAnnexOffer is not { } tendered) return;
            // The key is taken from the offer visible at the click.
            var key = tendered.DismissalKey;
            stateStore.UpdateUi(ui => ui with { DismissedAnnexOffer = key });
        });
        _subscriptions.SubscribeCommandErrors(TakeProfileCorrectionCommand, DismissProfileCorrectionCommand,
            TakeAnnexOfferCommand, DismissAnnexOfferCommand);
        
        // The backing fields are seeded directly so the page shows the current shape before any
        // state notification. ShowLimitsOf needs the geometry, so it runs here as well.
        UpdateSectionProperties(geometry);
        _currentGeometry = geometry;
        _isTSection = IsTSectionType(geometry.Shape);
        _isCircle = IsCircularType(geometry.Shape);
        _isSlabStrip = IsSlabStripType(geometry.Shape);
        _hasNoTypedDimensions = HasNoTypedDimensionsFor(geometry.Shape);
        ShowLimitsOf(geometry);
        // The bindings are wired only after Picker and the fields exist, since their handlers
        // write to both.
        SetupStateToViewModelBindings(stateStore);
        
        // The notional size depends on both geometry and drying exposure, so a change to either
        // recomputes it. The tuple's DistinctUntilChanged skips states that touch neither.
        stateStore.State
            .Select(s => (s.Geometry, s.CreepShrinkage.DryingExposure))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(t => RefreshNotionalSize(t.Geometry, t.DryingExposure))
            .DisposeWith(_subscriptions);
        
        sectionProvider.Section
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(c =>
            {
                // In-flight and error are taken from every emission, including ones whose Ghost is
                // null, so the page can show progress or failure while the values are blank.
                ArePropertiesInFlight = c.InFlight;
                SectionPropertiesError = c.Error;
                ApplySectionProperties(c.Ghost);
            })
            .DisposeWith(_subscriptions);
        
        // Only the hollow-core arm, seventh of the eight, yields a value, so every other shape
        // gives null. Replay(1).RefCount lets the profile sheet, warning, offer and notes share
        // one subscription, and each gets the latest geometry when it subscribes.
        var hollowCore = stateStore.State
            .Select(s => s.Geometry)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(g => g.Match<HollowCoreGeometryState?>(
                _ => null,
                _ => null,
                _ => null,
                _ => null,
                _ => null,
                _ => null,
                h => h,
                _ => null
            ))
            .Replay(1)
            .RefCount();
        
        var prestressing = stateStore.State
            .Select(s => s.Prestressing)
            .DistinctUntilChanged();

        // The sheet exists only for a hollow core. It is rebuilt when the prestressing changes as
        // well as the geometry.
        _profileSheetHelper = hollowCore.CombineLatest(prestressing,
                (h, p) => h is null
                    ? null
                    : PickedProfileSheet.ForCurrentSection(h, p))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.ProfileSheet);

        // Shared and replayed, because both the grade name and the profile warning read it.
        var concreteGrade = stateStore.State
            .Select(s => s.Concrete.Grade)
            .DistinctUntilChanged()
            .Replay(1)
            .RefCount();
        _currentConcreteGradeHelper = concreteGrade
            .Select(grade => grade.Name)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.CurrentConcreteGrade)
            .DisposeWith(_subscriptions);
        
        // A finding an independent witness draws against the concrete in play.
        _profileConcreteWarningHelper = hollowCore.CombineLatest(concreteGrade,
                (h, grade) => PickedProfileConcreteWarning.For(h, grade))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.ProfileConcreteWarning)
            .DisposeWith(_subscriptions);
        
        // The correction offer, unless dismissed for its key; when there is one,
        // it supersedes the standing note.
        var correctionOffer = hollowCore
            .Select(h => h is { } ? ProfileCorrectionOffer.ForCurrentSection(h) : null)
            .CombineLatest(
                stateStore.UiState.Select(static ui => ui.DismissedProfileCorrection)
                    .DistinctUntilChanged(),
                (offer, dismissed) => offer?.DismissalKey == dismissed ? null : offer)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Replay(1)
            .RefCount();
        _profileCorrectionOfferHelper = correctionOffer
            .ToProperty(this, x => x.ProfileCorrectionOffer);
        // The standing note shows only for a hollow core with no visible correction offer.
        // Dismissing the offer brings the note back.
        _profileStandingNoteHelper = hollowCore.CombineLatest(correctionOffer,
                (h, offer) => offer is null && h is not null
                    ? GeometryOriginStandings.Note(h)
                    : null)
            .ToProperty(this, x => x.ProfileStandingNote);
        // The annex offer, unless dismissed for its key.
        _profileAnnexOfferHelper = stateStore.State
            .Select(static s => ProfileAnnexOffer.ForCurrentSection(s.Geometry, s.DesignCode))
            .DistinctUntilChanged()
            .CombineLatest(
                stateStore.UiState.Select(static ui => ui.DismissedAnnexOffer).DistinctUntilChanged(),
                static (offer, dismissed) => offer?.DismissalKey == dismissed ? null : offer)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.ProfileAnnexOffer);
        _profileWithdrawalNoteHelper = hollowCore
            .Select(h => h is { } ? PickedProfileWithdrawalNote.ForCurrentSection(h) : null)
            .ToProperty(this, x => x.ProfileWithdrawalNote);
        
        _h0PopupContentHelper = stateStore.State
            .Select(s => (s.Geometry, s.CreepShrinkage.DryingExposure))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(t => GeometryPopupBuilder.BuildH0(t.Geometry, t.DryingExposure))
            .ToProperty(this, x => x.H0PopupContent);
        
        // Shared stream for the section property popups
        var sectionForPopups = sectionProvider.Section
            .Select(c => c.Ghost)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Publish()
            .RefCount();

        // Section properties popups
        _ixxPopupContentHelper = sectionForPopups
            .Select(s => s is not null
                ? GeometryPopupBuilder.BuildInertia(s.GeometricProps.I_xx.Expr, "I_{\\mathrm{xx}}")
                : EmptyPopupContent.WithMessage("Second moment of area",
                    "I_{\\mathrm{xx}}",
                    "Section geometry is unavailable. Check the section inputs."))
            .ToProperty(this, x => x.IxxPopupContent);
        _iyyPopupContentHelper = sectionForPopups
            .Select(s => s is not null
                ? GeometryPopupBuilder.BuildInertia(s.GeometricProps.I_yy.Expr, "I_{\\mathrm{yy}}")
                : EmptyPopupContent.WithMessage("Second moment of area",
                    "I_{\\mathrm{yy}}",
                    "Section geometry is unavailable. Check the section inputs."))
            .ToProperty(this, x => x.IyyPopupContent);
        _weightPopupContentHelper = sectionForPopups
            .Select(s => s is not null
                ? GeometryPopupBuilder.BuildWeight(s.GeometricProps.Mass.Expr)
                : EmptyPopupContent.WithMessage("Self-weight per metre",
                    "m",
                    "Section geometry is unavailable. Check the section inputs."))
            .ToProperty(this, x => x.WeightPopupContent);
    }

    /// <summary>Binds one scalar dimension of the geometry slice to its edit.</summary>
    private ScalarField<double?> BindDimension(string propertyName, Dimension dimension,
        Func<double?, EditDescriptor> edit) => _binder.Value(propertyName,
        (_, to) => edit(to),
        DispatchMode.Throttled,
        dimension.Get,
        (g, v) => v is { } value ? dimension.Set(g, value) : g,
        DimensionTolerance);

    private void SetupStateToViewModelBindings(StateStore stateStore)
    {
        // Subscribe to all state changes and update properties
        stateStore.State
            .Select(s => (s.Geometry, s.DesignCode, s.ExposureClassParameters, s.Prestressing))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(t =>
            {
                Picker.ShowSelected(t.Geometry, t.DesignCode, t.ExposureClassParameters, t.Prestressing);
                IsTSection = IsTSectionType(t.Geometry.Shape);
                IsCircle = IsCircularType(t.Geometry.Shape);
                IsSlabStrip = IsSlabStripType(t.Geometry.Shape);
                HasNoTypedDimensions = HasNoTypedDimensionsFor(t.Geometry.Shape);
                // The dimension surface re-arms with the shape — which inputs
                // the form carries is the shape's contract.
                EditableDimensions = Dimension.EditableFor(t.Geometry.Shape);
                // Limits are recomputed after the shape flags so the notes and bounds match the
                // new shape.
                ShowLimitsOf(t.Geometry);
            })
            .DisposeWith(_subscriptions);

        // A commit the store did not keep snaps the picker back to the current
        // state, so a refused commit is not left on screen.
        stateStore.Refusals
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // The current state is re-read here because a refusal carries no state of its own.
                var current = stateStore.CurrentState;
                Picker.ShowSelected(current.Geometry, current.DesignCode, current.ExposureClassParameters,
                    current.Prestressing);
            })
            .DisposeWith(_subscriptions);

        // Subscribe to geometry state for individual field updates
        _binder.Slice
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(geometry =>
            {
                // CurrentGeometry must be set before anything reads it. NoteClamp phrases its note
                // against it.
                CurrentGeometry = geometry;
                UpdateSectionProperties(geometry);
            })
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Updates the section properties list based on the current applied geometry.
    /// </summary>
    /// <param name="geometry">The current applied geometry state.</param>
    private void UpdateSectionProperties(GeometryState geometry)
    {
        // The perimeter is shown to whole millimetres.
        PerimeterText = FormatValue(geometry.Perimeter_mm, 0);
    }

    /// <summary>
    /// Updates the calculated section property values from the latest section analysis.
    /// </summary>
    /// <param name="section">The current computed concrete section, or <c>null</c> when analysis has not yet returned a section.</param>
    /// <remarks>
    /// This method runs on the UI scheduler and writes to UI-bound properties, which must be
    /// mutated from the UI thread. Resets all fields to empty strings when <paramref name="section"/> is <c>null</c>;
    /// otherwise formats each numeric property (area in mm², weight in kg/m, centroid in mm, second moments in mm⁴ × 10⁶).
    /// </remarks>
    private void ApplySectionProperties(ConcreteSection? section)
    {
        // With no computed section every value is blanked rather than left over from the previous
        // section.
        if (section is null)
        {
            AreaText = "";
            WeightText = "";
            CentroidYText = "";
            ElasticCentroidYText = "";
            IxxText = "";
            IyyText = "";
            return;
        }

        var projection = SectionPropertiesProjection.FromSection(section);

        AreaText = FormatValue(projection.Area.SquareMillimeters, 0);
        WeightText = FormatValue(projection.Weight.KilogramsPerMeter, 1);
        CentroidYText = FormatValue(projection.CentroidY.Millimeters, 1);
        ElasticCentroidYText = FormatValue(projection.ElasticCentroidY.Millimeters, 1);
        // Second moments are shown in units of 10⁶ mm⁴. For example, 2,500,000,000 mm⁴ displays as
        // 2,500.0.
        IxxText = FormatValue(projection.Ixx.MillimetersToTheFourth / 1_000_000, 1);
        IyyText = FormatValue(projection.Iyy.MillimetersToTheFourth / 1_000_000, 1);
    }

    private void RefreshNotionalSize(
        GeometryState geometry,
        DryingExposureSettings exposure)
    {
        var notionalSize = GeometryPopupBuilder.ComputeH0(geometry, exposure);
        // The notional size is shown to one decimal in mm.
        NotionalSizeText = FormatValue(notionalSize.Value.Millimeters, 1);
    }

    #region Input Data Tab Computed Properties

    // Section Properties
    [Reactive] private string _areaText = "";
    [Reactive] private string _weightText = "";
    [Reactive] private string _centroidYText = "";
    [Reactive] private string _elasticCentroidYText = "";
    [Reactive] private string _ixxText = "";
    [Reactive] private string _iyyText = "";
    [Reactive] private string _notionalSizeText = "";
    [Reactive] private string _perimeterText = "";
    [Reactive] private bool _arePropertiesInFlight;
    [Reactive] private string? _sectionPropertiesError;

    // Section Visibility Properties
    [Reactive] private bool _isTSection;
    [Reactive] private bool _isCircle;
    [Reactive] private bool _isSlabStrip;
    [Reactive] private bool _hasNoTypedDimensions;

    /// <summary>The scalar inputs the current shape carries as directly-set values.</summary>
    [Reactive] private IReadOnlyList<Dimension> _editableDimensions = [];

    /// <summary>The capped dimension's last note: what it was, raised or lowered,
    /// or else the shape's size note.</summary>
    [Reactive] private string? _dimensionSizeNote;

    /// <summary>The note awaiting its commit's value, keyed on the dimension whose
    /// cap clamped. <see cref="NoteClamp"/> sets it; it clears once the dimension's
    /// value no longer matches.</summary>
    private (Dimension Dimension, double To, string Note)? _clamped;

    private string? _sizeNote;

    #endregion

    /// <summary>
    /// "N" formatting adds group separators and fixes the decimals. For example, 2500 with 1
    /// decimal gives 2,500.0, with separators taken from the display format.
    /// </summary>
    private static string FormatValue(double value, int decimals) =>
        value.ToString($"N{decimals}", DisplayDecimals.TextNumberFormat);

    #region Predicates

    /// <summary>
    /// Every shape is listed explicitly. A shape added to SectionShape throws here until each
    /// predicate handles it.
    /// </summary>
    private static bool IsTSectionType(SectionShape shape) => shape switch
    {
        SectionShape.TSection or SectionShape.InvertedT => true,
        SectionShape.CustomOutline or SectionShape.Rectangular or SectionShape.Circular or SectionShape.SlabStrip or SectionShape.HollowCore or SectionShape.IGirder => false,
        _ => throw new SwitchExpressionException(shape)
    };

    private static bool IsCircularType(SectionShape shape) => shape switch
    {
        SectionShape.Circular => true,
        SectionShape.CustomOutline or SectionShape.Rectangular or SectionShape.TSection or SectionShape.InvertedT or SectionShape.SlabStrip or SectionShape.HollowCore or SectionShape.IGirder => false,
        _ => throw new SwitchExpressionException(shape)
    };

    private static bool IsSlabStripType(SectionShape shape) => shape switch
    {
        SectionShape.SlabStrip => true,
        SectionShape.CustomOutline or SectionShape.Rectangular or SectionShape.Circular or SectionShape.TSection
            or SectionShape.InvertedT or SectionShape.HollowCore or SectionShape.IGirder => false,
        _ => throw new SwitchExpressionException(shape)
    };

    /// <summary>True for the custom outline: nothing for the shape's typed editor
    /// to offer.</summary>
    private static bool HasNoTypedDimensionsFor(SectionShape shape) => shape switch
    {
        SectionShape.CustomOutline => true,
        SectionShape.Rectangular or SectionShape.Circular or SectionShape.TSection or SectionShape.InvertedT
            or SectionShape.SlabStrip or SectionShape.HollowCore or SectionShape.IGirder => false,
        _ => throw new SwitchExpressionException(shape)
    };

    #endregion

    /// <summary>
    /// Disposes every subscription and child viewmodel registered with _subscriptions.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
