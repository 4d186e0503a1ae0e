/*
 * Binds one window session's section preview to the application state store through reactive
 * pipelines, all built in the constructor. Geometry, reinforcement and stirrup changes rebuild the
 * outline and the bar and link drawings. The selected load case, the section and stress-result
 * providers, basic loads, the design-check run and the tab index merge into one change signal.
 * That signal marks both the compression-zone draw and the strain/force draw as owed, and each
 * owed draw runs only while its own tab is selected. Force arrows are fed from their visibility,
 * eccentricity, viewport, forces, axis labels, label overrides and obstacles. Each subscription
 * joins one CompositeDisposable, which Dispose releases once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Desktop;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Loads;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.Core.Visualization.StrainForce;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.WPF;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Telemetry;
using ZalroNo.UI;
using ZalroNo.UI.Models;
using ReactiveUI;
using Splat;
using UnitsNet.Units;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// Section visualization ViewModel. Manages the 3D viewport, 2D preview,
/// geometry meshes, reinforcement, the compression zone and the strain/force diagram.
/// </summary>
public partial class SectionVisualizationViewModel : ReactiveObject, IDisposable, INotifyDisposed
{
    /// <summary>
    /// The constructor only stores these collaborators; of them, only the design-check run provider
    /// is read here, through its parameter, to feed the pipelines below.
    /// </summary>
    private readonly ITrailingDebounceScheduler _debounceScheduler;
    private readonly IDesignCheckRunProvider _designCheckRunProvider;
    private readonly IMaterialLibraryService _materialLibraryService;
    private readonly IManufacturerCatalogService _manufacturerCatalogService;
    private readonly IPrestressDesignsService _prestressDesignsService;
    private readonly IPrestressFitnessEvaluator _prestressFitnessEvaluator;
    /// <summary>
    /// Holds every subscription and ToProperty helper the constructor creates, so disposing it
    /// tears them all down together and none is unsubscribed on its own.
    /// </summary>
    private readonly CompositeDisposable _disposables = new();
    
    /// <summary>
    /// The aggregated state store for this section's isolated window.
    /// </summary>
    public ApplicationStateStore Store => _stateStore;

    /// <summary>
    /// Reads the UI slice from the store's current snapshot on each access; being a computed
    /// getter, it carries no change notification of its own.
    /// </summary>
    private UiState CurrentUiState => _stateStore.CurrentState.Ui;
    /// <summary>
    /// Inspection counts as active as soon as one probe line exists, and inactive when there are
    /// zero.
    /// </summary>
    public bool IsInspectionActive => CurrentUiState.ProbeLines.Count > 0;

    /// <summary>
    /// A domain view of the section with one shape type selected.
    /// </summary>
    public IGeometryPresetSlice GeometryPreset { get; }

    /// <summary>
    /// Creates a ViewModel isolated to a single window session.
    /// </summary>
    public SectionVisualizationViewModel(
        ApplicationStateStore stateStore,
        IInputOverrideService inputOverrides,
        ITelemetryService telemetryService,
        ILogger? logger,
        ITrailingDebounceScheduler debounceScheduler,
        IDesignCheckRunProvider designCheckRunProvider,
        IMaterialLibraryService materialLibraryService,
        IManufacturerCatalogService manufacturerCatalogService,
        IPrestressDesignsService prestressDesignsService,
        IPrestressFitnessEvaluator prestressFitnessEvaluator,
        ISessionUndoService undoService,
        ICalculatorAccess calculatorAccess,
        IGeometryPresetSlice geometryPresetSlice,
        ITableLayoutProjectionService? tableLayoutProjectionService = null)
    {
        // Fields are assigned before any pipeline is built because WhenAnyValue emits the current
        // value on subscription, so callbacks that read these fields can run during construction.
        _stateStore = stateStore;
        _inputOverrides = inputOverrides;
        _undoService = undoService;
        _calculatorAccess = calculatorAccess;
        _telemetryService = telemetryService;
        GeometryPreset = geometryPresetSlice;
        _debounceScheduler = debounceScheduler;
        _designCheckRunProvider = designCheckRunProvider;
        _materialLibraryService = materialLibraryService;
        _manufacturerCatalogService = manufacturerCatalogService;
        _prestressDesignsService = prestressDesignsService;
        _prestressFitnessEvaluator = prestressFitnessEvaluator;

        // Report tab changes to telemetry
        this.WhenAnyValue(x => x.SelectedTabIndex)
            .Subscribe(i => telemetryService.TrackFeatureUsage("Navigation.TabChanged", new Dictionary<string, string> { ["Group"] = "SectionPreview", ["Tab"] = PreviewTabName(i) }))
            .DisposeWith(_disposables);

        // One geometry stream is shared by the two dimension properties below.
        IObservable<GeometryState> geometry = _stateStore.Property(s => s.Geometry);

        // Match takes its handlers by position, so their order must follow Match's parameters;
        // each explicitly typed shape maps to None, and the remaining case is handed to
        // HollowCoreCoreDimensions.For.
        _hollowCoreDimensions = geometry
            .Select(g => g.Match<HollowCoreCoreDimensions>(
                (RectangularGeometryState _) => HollowCoreCoreDimensions.None,
                (CircularGeometryState _) => HollowCoreCoreDimensions.None,
                (TSectionGeometryState _) => HollowCoreCoreDimensions.None,
                (InvertedTGeometryState _) => HollowCoreCoreDimensions.None,
                (SlabStripGeometryState _) => HollowCoreCoreDimensions.None,
                (IGirderGeometryState _) => HollowCoreCoreDimensions.None,
                HollowCoreCoreDimensions.For,
                (CustomOutlineGeometryState _) => HollowCoreCoreDimensions.None))
            .ToProperty(this, x => x.HollowCoreDimensions)
            .DisposeWith(_disposables);

        // Only a TSectionGeometryState yields flange and web dimensions; inverted T, I-girder and
        // every other shape give null, so bindings must accept a null value.
        _flangeAndWebDimensions = geometry
            .Select(g => g is TSectionGeometryState t
                ? new FlangeAndWebDimensions(t.FlangeThickness, t.WebWidth)
                : (FlangeAndWebDimensions?)null)
            .ToProperty(this, x => x.FlangeAndWebDimensions)
            .DisposeWith(_disposables);

        // Rebuild the render outline whenever the geometry inputs change.
        _stateStore.Property(s => (s.Geometry, s.ShapeTypeName, s.IsSlab))
            .Select(_ =>
            {
                // Times each outline build under a named scope, and the using block stops the
                // timer even if the builder throws.
                using (PerformanceLogger.Time("SectionVis.BuildRenderOutline"))
                {
                    // The outline is built from the whole current state; the emitted tuple only
                    // decides when a rebuild happens.
                    return SectionGeometryBuilder.BuildRenderOutline(_stateStore.CurrentState);
                }
            })
            .Subscribe(geom =>
            {
                // The outline is cached so the neutral-axis dimension line can reuse it; it stays
                // null until the first build emits.
                _currentGeometry = geom;
                // IsSlab is read again from the current state rather than taken from the emitted
                // tuple.
                UpdateVisualization(geom, _stateStore.CurrentState.IsSlab);
            })
            .DisposeWith(_disposables);

        // The slab branch takes the lateral edge distance from the beam Reinforcement slice while
        // it draws the SlabReinforcement layers.
        _stateStore.Property(s => (s.IsSlab, s.Reinforcement, s.SlabReinforcement, s.Reinforcement.LateralEdgeDistance_mm, s.Reinforcement.MinimumFreeBarGap_mm))
            .Subscribe(t =>
            {
                // Slab and beam reinforcement are drawn exclusively; the return keeps a slab from
                // also drawing beam bars.
                if (t.IsSlab)
                {
                    UpdateSlabReinforcementVisualization(t.SlabReinforcement, t.LateralEdgeDistance_mm);
                    return;
                }

                // Non-slab sections draw only the beam bar set.
                UpdateReinforcementVisualization(t.Reinforcement);
            })
            .DisposeWith(_disposables);

        // Stirrups are redrawn when geometry, the slab flag or either reinforcement changes,
        // because all five values are passed to the update.
        _stateStore.Property(s => (s.Stirrups, s.Geometry, s.IsSlab, s.Reinforcement, s.SlabReinforcement))
            .Subscribe(t => UpdateStirrupVisualization(t.Stirrups, t.Geometry, t.IsSlab, t.Reinforcement, t.SlabReinforcement))
            .DisposeWith(_disposables);

        // For example, a closed link with 4 legs gives "4-leg " followed by SlabLayerLabel's text
        // for its diameter and spacing; smeared links give "Links " plus that text for diameter
        // and transverse spacing.
        _stirrupLabel = _stateStore.Property(s => s.Stirrups)
            .Select(stirrups => stirrups.Match(
                (StirrupState.ClosedLink link) => $"{link.LegCount}-leg {SlabLayerLabel.For(link.Diameter, link.Spacing)}",
                (StirrupState.SmearedLinks smeared) => "Links " + SlabLayerLabel.For(smeared.Diameter, smeared.TransverseSpacing)))
            .ToProperty(this, x => x.StirrupLabel)
            .DisposeWith(_disposables);

        // Track whether there are load cases to show
        this.WhenAnyValue(x => x.HasLoadCases)
            .Subscribe(hasLoadCases =>
            {
                // The strain/force tab's visibility follows HasLoadCases directly.
                IsStrainForceTabVisible = hasLoadCases;
                // If load cases disappear while the strain/force or compression tab is selected,
                // selection falls back to the Section tab, so no tab that depends on a load case
                // stays selected without one.
                if (!hasLoadCases && this.SelectedTab is SectionPreviewTab.StrainForce or SectionPreviewTab.Compression)
                {
                    this.SelectedTabIndex = SectionPreviewTabs.IndexOf(SectionPreviewTab.Section);
                }
            })
            .DisposeWith(_disposables);

        // Any change to the inputs of the compression zone or the diagram owes a redraw.
        IObservable<Unit> inputsChanged = Observable.Merge(
            this.WhenAnyValue(x => x.SelectedLoadCase).Select(_ => Unit.Default),
            _sectionProvider.WhenAnyValue(p => p.CurrentSection).Select(_ => Unit.Default),
            _stressResultsProvider.WhenAnyValue(p => p.CurrentResults).Select(_ => Unit.Default),
            _stateStore.Property(s => s.BasicLoads).Select(_ => Unit.Default),
            designCheckRunProvider.WhenAnyValue(p => p.Current).Select(_ => Unit.Default),
            this.WhenAnyValue(x => x.SelectedTabIndex).Select(_ => Unit.Default));

        // Each merged change marks the compression-zone draw as owed, and the work itself waits
        // for _compressionOwed.Due. Because SelectedTabIndex is one of the merged sources,
        // switching to the Compression tab itself requests a draw, which then passes the tab
        // filter.
        inputsChanged
            .Subscribe(_ => _compressionOwed.Requested())
            .DisposeWith(_disposables);

        // Effect: compression-zone projection — runs when the tab is active and a draw is owed.
        _compressionOwed.Due
            .Where(_ => SelectedTab == SectionPreviewTab.Compression)
            .Select(_ => (
                _compressionOwed.Scheduled(ProvidersSettled()),
                SelectedLoadCase,
                _sectionProvider.CurrentSection.Ghost,
                _currentGeometry,
                _sectionProvider.CurrentSection.InFlight,
                _stateStore.CurrentState.DesignCheckSettings.UlsFailureLoadPath,
                _stateStore.CurrentState.MemberType,
                _stateStore.CurrentState.DesignCheckSettings.MinimumEccentricityMode,
                ForceRegimeBasisOf.For(_stateStore.CurrentState),
                _stressResultsProvider.CurrentResults.Ghost?.Evaluated,
                _stressResultsProvider.CurrentResults.Ghost))
            .Select(ProjectCompressionZone)
            .Subscribe(t =>
            {
                // The first three result items are applied to the view, then the ticket taken at
                // Scheduled time is handed back through Applied.
                ApplyCompressionZoneResult(t.Item1, t.Item2, t.Item3);
                _compressionOwed.Applied(t.Item4);
            })
            .DisposeWith(_disposables);

        // Annotations receive the analysed section on every change, whichever tab is selected;
        // Ghost can be null when the section is incomplete.
        _sectionProvider.WhenAnyValue(p => p.CurrentSection)
            .Subscribe(c => Annotations.SetAnalysedSection(c.Ghost))
            .DisposeWith(_disposables);

        // The same merged signal separately marks the diagram draw as owed, so each effect keeps
        // its own pending request.
        inputsChanged
            .Subscribe(_ => _diagramOwed.Requested())
            .DisposeWith(_disposables);

        // Effect: strain/force diagram — runs when the tab is active and a draw is owed.
        _diagramOwed.Due
            .Where(_ => SelectedTab == SectionPreviewTab.StrainForce)
            .Select(_ => (
                _diagramOwed.Scheduled(ProvidersSettled()),
                SelectedLoadCase,
                _sectionProvider.CurrentSection.Ghost,
                _sectionProvider.CurrentSection.InFlight,
                _stateStore.CurrentState.Reinforcement.Bars,
                _stateStore.CurrentState.DesignCheckSettings.UlsFailureLoadPath,
                _stateStore.CurrentState.MemberType,
                _stateStore.CurrentState.DesignCheckSettings.MinimumEccentricityMode,
                ForceRegimeBasisOf.For(_stateStore.CurrentState),
                _sectionProvider.CurrentPrestress.Ghost,
                _stateStore.CurrentState.Concrete.Grade,
                _stateStore.CurrentState.BasicLoads.Items,
                _stressResultsProvider.CurrentResults.Ghost?.Evaluated,
                _stressResultsProvider.CurrentResults.Ghost,
                designCheckRunProvider.Current))
            .Select(x => Observable.Defer(() =>
                {
                    // Item4 is the section's in-flight flag; while the section analysis runs, a
                    // Hold is emitted and nothing new is computed.
                    if (x.Item4)
                    {
                        return Observable.Return<StrainForcePass>(new StrainForcePass.Hold());
                    }

                    // The load case is checked before the section, so with both missing the user
                    // sees the load-case prompt.
                    if (x.Item2 == null)
                    {
                        return SettledOn(new StrainForceDiagramState.AwaitingInput("Select a load case to view the strain and force diagram"));
                    }

                    // A null Ghost means no analysed section exists yet, which is reported as an
                    // incomplete section.
                    if (x.Item3 == null)
                    {
                        return SettledOn(new StrainForceDiagramState.AwaitingInput("Complete the section to view the strain and force diagram"));
                    }

                    LoadCombinationState loadCase = x.Item2;
                    ConcreteSection section = x.Item3;
                    ImmutableList<ReinforcementBarState> bars = x.Item5;

                    // The view kind is chosen from the section, the prestress (Item10), the load
                    // case and the design-check run (Item15). A withheld characteristic view
                    // settles on the fixed CrackedDiagramNotComputed state, and AwaitingTheRun
                    // holds like an in-flight section.
                    return StrainForceDiagramService.ViewOf(section, x.Item10, loadCase, x.Item15) switch
                    {
                        StrainForceView.Staged staged => StagedPass(staged, loadCase, section, bars, x),
                        StrainForceView.AtCharacteristic atCharacteristic => AtCharacteristicPass(atCharacteristic, loadCase, section, bars, x),
                        StrainForceView.WithheldAtCharacteristic => SettledOn(CrackedDiagramNotComputed),
                        StrainForceView.AwaitingTheRun => Observable.Return<StrainForcePass>(new StrainForcePass.Hold()),
                        StrainForceView.OnTheSection => OnTheSectionPass(loadCase, section, bars, x),
                    };
                })
                .Select(pass =>
                {
                    // A hold while the design-check run is still in flight leaves the draw owed.
                    DrawTicket ticket = x.Item1;
                    // Only Hold passes are affected; a drawn or awaiting-input pass keeps the
                    // settled flag computed by ProvidersSettled() at Scheduled time.
                    if (pass is StrainForcePass.Hold && x.Item15.InFlight)
                    {
                        // The modified ticket is the one returned in the tuple, so Applied sees
                        // the draw as unsettled.
                        ticket.ProvidersSettled = false;
                    }

                    return (pass, ticket);
                }))
            .Switch()
            .Subscribe(t =>
            {
                // Switch unsubscribes from an older pass once a newer request arrives, so only the
                // latest request's pass reaches here and is applied.
                ApplyStrainForceResult(t.Item1);
                _diagramOwed.Applied(t.Item2);
            })
            .DisposeWith(_disposables);

        // The crack matrix is the same run the Cracking tab reads.
        Observable.CombineLatest(
                this.WhenAnyValue(x => x.StrainForceDiagram.State),
                designCheckRunProvider.WhenAnyValue(p => p.Current).Select(c => c.Ghost?.Rich.Cracking),
                (state, cracking) => SlsVerdictLabels.Project((state as StrainForceDiagramState.Drawn)?.Data.Stage, cracking))
            .Subscribe(labels =>
            {
                // Any diagram state other than Drawn passes a null stage, so the verdict labels
                // then rest only on the cracking result of the current run.
                StrainForceDiagram.DiagramStressStateVerdict = labels.StressStateLabel;
                StrainForceDiagram.DiagramCrackRiskDisclosure = labels.CrackRiskDisclosure;
            })
            .DisposeWith(_disposables);

        // Subscribe to neutral axis changes
        this.WhenAnyValue(x => x.NeutralAxisDepth, x => x.NeutralAxisAngle, x => x.Annotations.Geometry.ActiveOverlayZ, (_, _, z) => z)
            .Subscribe(z => 
            {
                // The dimension line is recomputed only when an outline exists and the neutral
                // axis is shown; otherwise the previous DimensionLineData stays as it was.
                if (_currentGeometry != null && ShowNeutralAxis)
                {
                    // The active overlay's Z from the subscription is passed with the current
                    // depth, angle and viewport bounds.
                    DimensionLineData = CompressionZoneGeometryService.CalculateDimensionLine(
                        _currentGeometry, NeutralAxisDepth, NeutralAxisAngle,
                        ToRect(Viewport.ContentBounds), z,
                        "x", DrawnState.NeutralAxisSymbolSubscript);
                }
            })
            .DisposeWith(_disposables);

        // Rebuild the compression hatch against the active overlay's own Z.
        this.WhenAnyValue(x => x.Annotations.Geometry.ActiveOverlayZ)
            .Subscribe(_ => RebuildCompressionHatch())
            .DisposeWith(_disposables);

        // This one tag stream drives both the arrow default and the choice of force source.
        IObservable<string> forcesTag = this.WhenAnyValue(x => x.SelectedForcesTag);
        // The UI slice feeds the selected basic load and the arrow label overrides.
        IObservable<UiState> ui = _stateStore.Property(s => s.Ui);

        // The user's choice wins; otherwise arrows show on the forces view.
        _showForceArrows = Observable.CombineLatest(
                this.WhenAnyValue(x => x.UserShowForceArrows),
                forcesTag,
                (user, tag) => user ?? tag == "forces")
            .ToProperty(this, x => x.ShowForceArrows)
            .DisposeWith(_disposables);

        // Hold the global arrow-visibility flag in step with the checkbox.
        this.WhenAnyValue(x => x.ShowForceArrows)
            .Subscribe(on => ForceArrowVisibility = on
                ? ForceArrowVisibility.All
                : ForceArrowVisibility.None)
            .DisposeWith(_disposables);

        // Yields the selected basic load's six force components; no selection, or an id that
        // matches no basic load, gives DesignForceComponents.Zero.
        IObservable<DesignForceComponents> basicLoadForces = Observable.CombineLatest(
            _stateStore.Property(s => s.BasicLoads),
            ui.Select(u => u.SelectedBasicLoadId),
            (basicLoads, selectedId) =>
            {
                BasicLoadState? b = selectedId.HasValue
                    ? basicLoads.Items.FirstOrDefault(bl => bl.Id == selectedId.Value)
                    : null;
                if (b != null)
                {
                    return new DesignForceComponents(b.Mx_kNm, b.My_kNm, b.Vx_kN, b.Vy_kN, b.N_kN, b.T_kNm);
                }

                return DesignForceComponents.Zero;
            });

        // A tag of "basicloads" uses the basic-load forces; any other tag uses the selected load
        // case, or zero forces when no case is selected. For example, tag "forces" with a case of
        // Mx 120 kNm passes Mx 120 through.
        IObservable<DesignForceComponents> forces = Observable.CombineLatest(
            forcesTag,
            basicLoadForces,
            this.WhenAnyValue(x => x.SelectedLoadCase),
            (tag, basicLoad, selectedCase) => tag == "basicloads"
                ? basicLoad
                : selectedCase != null
                    ? new DesignForceComponents(selectedCase.Mx_kNm, selectedCase.My_kNm, selectedCase.Vx_kN, selectedCase.Vy_kN, selectedCase.N_kN, selectedCase.T_kNm)
                    : DesignForceComponents.Zero);

        // Re-emits on each convention change but discards the emitted value, reading the
        // horizontal and vertical labels from AxisLabels at that moment.
        IObservable<(string, string)> axes = _stateStore.Property(s => s.CoordinateConvention)
            .Select(_ => (AxisLabels.HorizontalAxis, AxisLabels.VerticalAxis));

        // If the horizontal axis label is x, the subscript becomes "Rd,x"; the vertical label
        // builds CapacityMySubscript the same way.
        _capacityMxSubscript = axes
            .Select(a => "Rd," + a.Item1)
            .ToProperty(this, x => x.CapacityMxSubscript)
            .DisposeWith(_disposables);
        _capacityMySubscript = axes
            .Select(a => "Rd," + a.Item2)
            .ToProperty(this, x => x.CapacityMySubscript)
            .DisposeWith(_disposables);

        // Builds one new list with dimension obstacles first and bar obstacles after, and re-emits
        // when either list changes.
        IObservable<IReadOnlyList<LabelObstacle>> obstacles = Observable.CombineLatest<IReadOnlyList<LabelObstacle>, IReadOnlyList<LabelObstacle>, IReadOnlyList<LabelObstacle>>(
            this.WhenAnyValue(x => x.Annotations.DimensionObstacles),
            this.WhenAnyValue(x => x.Annotations.BarObstacles),
            (dimensions, bars) => [.. dimensions, .. bars]);

        // CombineLatest emits nothing until all eight sources have emitted once; an empty override
        // map is passed as null.
        _forceArrowsInput = Observable.CombineLatest(
                this.WhenAnyValue(x => x.ForceArrowVisibility),
                this.WhenAnyValue(x => x.LoadEccentricity),
                this.WhenAnyValue(x => x.Viewport.ContentBounds).Select(ToRect),
                this.WhenAnyValue(x => x.Viewport.Zoom),
                forces,
                axes,
                ui.Select(u => u.ForceArrowLabelOverrides),
                obstacles,
                (vis, ec, bounds, zoom, f, a, overrides, obs) => new ForceArrowsInput(
                    vis, ec, bounds, zoom, f, a.Item1, a.Item2, obs,
                    overrides.IsEmpty ? null : overrides))
            .ToProperty(this, x => x.ForceArrowsInput)
            .DisposeWith(_disposables);

        // Keep the diagram's capacity-subscript labels in step with the drawn state's subscripts.
        this.WhenAnyValue(x => x.DrawnState.CapacityMDSubscript, x => x.DrawnState.CapacityMDyzSubscript)
            .Subscribe(subscripts =>
            {
                // Item1 feeds the x capacity subscript and Item2 the y one, matching the order of
                // the WhenAnyValue selectors.
                StrainForceDiagram.CapacityMRdxSubscript = subscripts.Item1;
                StrainForceDiagram.CapacityMRdySubscript = subscripts.Item2;
            })
            .DisposeWith(_disposables);

        // Diagram owns the title's visibility/state. Flipping SelectedTabIndex
        // is enough to make it appear.
        this.WhenAnyValue(x => x.SelectedTabIndex)
            .Subscribe(_ => StrainForceDiagram.IsOnScreen = SelectedTab == SectionPreviewTab.StrainForce)
            .DisposeWith(_disposables);
    }

    /// <summary>
    /// Converts geometry pan/zoom viewport bounds to the neutral-axis-service viewport DTO.
    /// </summary>
    private static Rect2D ToRect(PanZoomRectData rect) =>
        new(rect.X, rect.Y, rect.Width, rect.Height);

    /// <summary>
    /// One call disposes every pipeline the constructor registered.
    /// </summary>
    private void StopSubscriptions() => _disposables.Dispose();

    /// <summary>
    /// Called by MainViewModel when a tab becomes active.
    /// </summary>
    public void OnTabActivated()
    {
    }
    
    /// <summary>
    /// Called by MainViewModel when tab becomes hidden.
    /// </summary>
    public void OnTabDeactivated()
    {
    }

    /// <summary>
    /// Only the first call does any work.
    /// </summary>
    public void Dispose()
    {
        // The flag is set before teardown, so a call made again while disposal runs returns at
        // once.
        if (IsDisposed) return;
        IsDisposed = true;
        // Exceptions raised while disposing subscriptions are swallowed, so Dispose itself does
        // not throw.
        try
        {
            StopSubscriptions();
        }
        catch
        {
        }
    }
}
