/*
 * Builds the reactive graph of the section preview view model. State-store, provider and page-tag
 * streams are deduplicated, moved onto the main thread, and then either passed to drawing methods
 * or turned into bindable properties through ToProperty helpers. The compression-zone and
 * strain-force pipelines work the same way: they merge many triggers, wait for a quiet period,
 * snapshot the current state on the UI thread, compute off-thread, and use Switch so only the
 * newest pass is applied. Owed-draw tickets pair each request with its application, which is what
 * IsInFlight reports per tab. Every subscription and child view model is added to _subscriptions,
 * so disposing it tears the graph down.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Loads;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Bending;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Visualization;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.Core.Visualization.StrainForce;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.WPF.Helpers;
using Splat;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Telemetry;
using DynamicData;
using ReactiveUI;
using UnitsNet.Units;
using ZalroNo.UI;
using ZalroNo.UI.Models;
using Serilog;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/**
 * View model for the section preview visualisation that manages all visual elements of the concrete section
 * including the section outline, reinforcement bars, strand pattern, stirrups, and compression zone.
 * 
 * Coordinates rendering of the section geometry with overlays for:
 * - Section outline and dimension labels
 * - Reinforcement bars and stirrups
 * - Prestressing strands with pattern code labels
 * - Compression zone and diagram visualisation
 * - Geometry annotations and measurement labels
 */

public partial class SectionVisualizationViewModel : ReactiveObject, IDisposable, INotifyDisposed
{
    /// <summary>
    /// When openUlsLoadPathSettings is null, OpenUlsLoadPathSettingsCommand stays unset. Order
    /// matters here: Viewport, Annotations, MeshField and StrainForceDiagram must exist before any
    /// WhenAnyValue chain below reaches into them, and the providers must be stored before any
    /// lambda reads their current values.
    /// </summary>
    public SectionVisualizationViewModel(StateStore stateStore, IPopoutWindowService popoutWindowService,
        IConcreteSectionProvider sectionProvider, ILoadCaseSelectionService loadCaseSelection, IObservable<string> activePageTag,
        IStressResultsProvider stressResultsProvider, IDesignCheckRunProvider designCheckRunProvider,
        ISelectedCaseBendingProvider selectedCaseBending, IReinforcementValidityProvider reinforcementValidityProvider,
        ICoverAdequacyService coverAdequacyService, ITelemetryService telemetryService,
        IAppSettingsService appSettings, Action openUlsLoadPathSettings = null)
    {
        // These fields are assigned before any subscription. Several pipelines below read
        // _stateStore.CurrentState and the providers' current values inside their lambdas, rather
        // than the values carried by the stream.
        _popoutWindowService = popoutWindowService;
        _sectionProvider = sectionProvider;
        _stressResultsProvider = stressResultsProvider;
        _stateStore = stateStore;
        _coverAdequacyService = coverAdequacyService;
        // The diagram starts in AwaitingInput, so the strain-force tab shows a prompt before any
        // load case or analysis arrives. It shares DrawnState with this view model.
        StrainForceDiagram = new StrainForceDiagramViewModel(
            DrawnState,
            new StrainForceDiagramState.AwaitingInput("Select a load case to view the strain and force diagram"));

        // BarInteraction owns subscriptions of its own. Adding it to _subscriptions ties its
        // disposal to this view model's disposal.
        BarInteraction = new BarInteractionViewModel(stateStore, reinforcementValidityProvider);
        _subscriptions.Add(BarInteraction);

        // FollowInspection gets the inspected check only while that check is shown in the current
        // UI state, and null otherwise. Clearing or hiding an inspection therefore passes null.
        // DistinctUntilChanged stops repeated UI-state ticks from following the same check again.
        _subscriptions.Add(
            stateStore.UiState
                .Select(ui =>
                {
                    var inspected = ui.InspectedCheck;
                    return inspected is null || !inspected.IsShownIn(ui) ? null : inspected;
                })
                .DistinctUntilChanged()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(FollowInspection));

        // The drawn state's phrase of the controlling ULS load path, rebuilt when that setting changes.

        _ulsLoadPathSummaryHelper = stateStore.State
            .Select(s => s.DesignCheckSettings.UlsFailureLoadPath)
            .DistinctUntilChanged()
            .Select(UlsLoadPathCopy.DrawnStateSummary)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.UlsLoadPathSummary, scheduler: null)
            .DisposeWith(_subscriptions);

        // The command exists only when an action was supplied. Its errors are registered through
        // the same _subscriptions bag so they are handled for the view model's lifetime.
        if (openUlsLoadPathSettings is not null)
        {
            OpenUlsLoadPathSettingsCommand = ReactiveCommand.Create(openUlsLoadPathSettings);
            _subscriptions.SubscribeCommandErrors(OpenUlsLoadPathSettingsCommand);
        }

        // The viewport refits whenever this subject emits. It is created before Viewport so it can
        // be passed in, and it is fed by the merged triggers set up after Annotations exists.
        var refitTriggers = new Subject<Unit>();

        // On each refit, the viewport asks ContributeActiveTabFitItems for the active tab's extra
        // fit items. The frame clock drives its per-frame work.
        Viewport = new SectionViewportViewModel(
            refitTriggers: refitTriggers,
            contributeAnnotations: ContributeActiveTabFitItems,
            frameClock: CompositionTargetFrameClock.Instance);

        // Annotations is built on Viewport, so it must come after it. It is also disposed with the
        // view model.
        Annotations = new SectionAnnotationsViewModel(Viewport);
        _subscriptions.Add(Annotations);

        // WhenAnyValue emits the current value on subscription, so each property source skips one
        // value; otherwise construction alone would fire a burst of refits. The geometry/grade
        // source does not skip, so the first state gives exactly one initial refit. The bounds
        // source takes the union of outline and drawn-piece bounds and drops updates that leave
        // that union unchanged.
        _subscriptions.Add(
            Observable.Merge(
                    stateStore.State
                        .Select(s => (s.Geometry, Grade: s.Concrete.Grade.Name))
                        .DistinctUntilChanged()
                        .Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedTabIndex)
                        .Skip(1)
                        .Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.Annotations.ShowSectionDimensions)
                        .Skip(1)
                        .Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.Annotations.ShowCentroid)
                        .Skip(1)
                        .Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.Annotations.ShowElasticCentroid)
                        .Skip(1)
                        .Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ShowNeutralAxis)
                        .Skip(1)
                        .Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.SelectedLoadCase)
                        .Skip(1)
                        .Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.Viewport.ContentBounds, x => x.DrawnPiecesBounds,
                            (outline, pieces) => outline.Union(pieces))
                        .DistinctUntilChanged()
                        .Skip(1)  // initial emission, not a change
                        .Select(_ => Unit.Default),
                    this.WhenAnyValue(x => x.ShowForceArrows)
                        .Skip(1)  // initial emission, not a change
                        .Select(_ => Unit.Default))
                .Subscribe(refitTriggers));

        // Skip(1) drops the starting tab index, so only tab switches made afterwards are reported.
        // For example, moving to index 2 sends "Navigation.TabChanged" with Group "SectionPreview"
        // and Tab set to PreviewTabName(2).
        _subscriptions.Add(
            this.WhenAnyValue(x => x.SelectedTabIndex)
                .Skip(1)
                .DistinctUntilChanged()
                .Subscribe(i => telemetryService.TrackFeatureUsage(
                    "Navigation.TabChanged",
                    new Dictionary<string, string> { ["Group"] = "SectionPreview", ["Tab"] = PreviewTabName(i) })));

        // The comparison ignores case, so a tag of "Reinforcement" also sets
        // IsReinforcementPageActive to true. Any other tag, or null, gives false.
        _isReinforcementPageActiveHelper = activePageTag
            .Select(tag => string.Equals(tag, "reinforcement", StringComparison.OrdinalIgnoreCase))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.IsReinforcementPageActive, scheduler: null)
            .DisposeWith(_subscriptions);

        // The outline is rebuilt only when geometry, grade name or the slab flag changes. The
        // builder reads _stateStore.CurrentState rather than the tuple, so it uses whatever state
        // is current when it runs. Replay(1).RefCount() shares one build among subscribers and
        // hands the latest outline to a late one.
        _subscriptions.Add(
            stateStore.State
                .Select(s => (s.Geometry, Grade: s.Concrete.Grade.Name, s.IsSlab))
                .DistinctUntilChanged()
                .Do(_ => PerformanceLogger.LogInfo("SectionVis.Sub.RenderOutline tick"))
                .Select(_ =>
                {
                    using (PerformanceLogger.Time("SectionVis.BuildRenderOutline"))
                        return SectionGeometryBuilder.BuildRenderOutline(_stateStore.CurrentState);
                })
                .Replay(1)
                .RefCount()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(geom =>
                {
                    // _currentGeometry is stored before drawing because the compression-zone
                    // snapshot and the neutral-axis dimension line read it later. While it is
                    // still null, both skip their work.
                    _currentGeometry = geom;
                    UpdateVisualization(geom, _stateStore.CurrentState.IsSlab);
                }));

        // Bar placement depends on the overall dimensions, so width and height are part of the
        // key. A slab draws its slab reinforcement across the overall width, and a beam draws its
        // bar set. A change to the set that isn't being drawn still triggers a redraw of the one
        // that is.
        _subscriptions.Add(
            stateStore.State
                .Select(s => (s.IsSlab,
                    s.Reinforcement,
                    s.SlabReinforcement,
                    s.Geometry.OverallWidth,
                    s.Geometry.OverallHeight))
                .DistinctUntilChanged()
                .Do(_ => PerformanceLogger.LogInfo("SectionVis.Sub.Reinforcement tick"))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(t =>
                {
                    if (t.IsSlab)
                        UpdateSlabReinforcementVisualization(t.SlabReinforcement, t.OverallWidth);
                    else
                        UpdateReinforcementVisualization(t.Reinforcement);
                }));

        // Strands are redrawn whenever the Prestressing value changes, compared by
        // DistinctUntilChanged's default equality.
        _subscriptions.Add(
            stateStore.State
                .Select(s => s.Prestressing)
                .DistinctUntilChanged()
                .Do(_ => PerformanceLogger.LogInfo("SectionVis.Sub.Prestressing tick"))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(UpdateStrandVisualization));

        // Stirrups are keyed on geometry and both reinforcement sets as well as the stirrups
        // themselves, because their drawing receives all of them and the slab flag.
        _subscriptions.Add(
            stateStore.State
                .Select(s => (s.Stirrups, s.Geometry, s.IsSlab, s.Reinforcement, s.SlabReinforcement))
                .DistinctUntilChanged()
                .Do(_ => PerformanceLogger.LogInfo("SectionVis.Sub.Stirrup tick"))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(t => UpdateStirrupVisualization(t.Stirrups, t.Geometry, t.IsSlab, t.Reinforcement, t.SlabReinforcement)));

        // Junction bars appear only while the page tag is "shear-reinforcement"; elsewhere null is
        // passed, which the update receives as the cleared case. StartWith(false) lets
        // CombineLatest emit on the first state before any page tag arrives. The state stream is
        // not deduplicated here, so every state tick rebuilds the figure while it is shown.
        _subscriptions.Add(
            stateStore.State
                .CombineLatest(
                    activePageTag
                        .Select(tag => string.Equals(tag, "shear-reinforcement", StringComparison.OrdinalIgnoreCase))
                        .StartWith(false)
                        .DistinctUntilChanged(),
                    (state, shown) => shown ? JunctionBarsFigure.OnSection(state) : null)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(UpdateJunctionBarsVisualization));

        // The analysed mesh is applied only while the Mesh tab is selected. Because the tab index
        // is part of CombineLatest, switching to Mesh re-emits the latest section.
        // DistinctUntilChanged, which sits after the filter, stops the same section from being
        // applied again when the user returns to the tab.
        _subscriptions.Add(
            sectionProvider.Section
                .CombineLatest(this.WhenAnyValue(x => x.SelectedTabIndex))
                .Where(tuple => SectionPreviewTabs.OfIndex(tuple.Item2) == SectionPreviewTab.Mesh)
                .Select(tuple => tuple.Item1)
                .DistinctUntilChanged()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(ApplyMeshFromAnalysedSection));

    // MeshField gets the selected load case and a flag for whether the Mesh tab is active, and is
    // disposed with the view model. Its owed state feeds IsInFlight below.
    MeshField = new MeshFieldViewModel(sectionProvider, stressResultsProvider,
        this.WhenAnyValue(x => x.SelectedLoadCase),
        this.WhenAnyValue(x => x.SelectedTabIndex).Select(i => SectionPreviewTabs.OfIndex(i) == SectionPreviewTab.Mesh),
        appSettings);
    _subscriptions.Add(MeshField);

        // The busy indicator depends on the active tab. The Section tab, or an index that maps to
        // no tab, shows busy while the section or stress analysis is in flight; every other tab
        // shows its own owed draw. For example, on Compression with the section computing but no
        // compression draw owed, the indicator is off. StartWith on both providers lets
        // CombineLatest emit before either provider ticks.
        _isInFlightHelper = sectionProvider.Section
                .Select(c => c.InFlight)
                .StartWith(sectionProvider.CurrentSection.InFlight)
                .CombineLatest(
                    stressResultsProvider.StressResults
                        .Select(c => c.InFlight)
                        .StartWith(stressResultsProvider.CurrentResults.InFlight),
                    this.WhenAnyValue(x => x.SelectedTabIndex),
                    MeshField.Owed.IsOwed,
                    _compressionOwed.IsOwed,
                    _diagramOwed.IsOwed,
                    (section, stresses, tab, mesh, compression, diagram) =>
                        SectionPreviewTabs.OfIndex(tab) switch
                        {
                            null or SectionPreviewTab.Section => section || stresses,
                            SectionPreviewTab.Mesh => mesh,
                            SectionPreviewTab.Compression => compression,
                            SectionPreviewTab.StrainForce => diagram,
                        })
                .DistinctUntilChanged()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, x => x.IsInFlight,
                    initialValue: sectionProvider.CurrentSection.InFlight, scheduler: null)
                .DisposeWith(_subscriptions);

        // The combos stream is used below to work out whether any load case exists.
        var loadCombinations = loadCaseSelection.Combos;

        // The picker is built from the store, the design-check run and the selected case's
        // bending, and is disposed with the view model.
        Picker = new LoadGroupingPickerViewModel(stateStore, designCheckRunProvider, selectedCaseBending);
        _subscriptions.Add(Picker);

        // SelectedLoadCase only mirrors the selection service's stream on the main thread.
        // Choosing a case happens through that service, not here.
        _selectedLoadCaseHelper = loadCaseSelection.SelectedLoadCase
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.SelectedLoadCase, scheduler: null)
            .DisposeWith(_subscriptions);

        // A selected case with no axial force and no moment counts the same as no case. The
        // property starts true, so the empty state shows until a case with demand arrives.
        _noLoadCaseSelectedHelper = this.WhenAnyValue(x => x.SelectedLoadCase)
            .Select(lc => lc is null || lc.HasNoAxialOrMomentDemand)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.NoLoadCaseSelected, initialValue: true, scheduler: null)
            .DisposeWith(_subscriptions);

        // The message tells "nothing selected" apart from "selected but all forces zero". Both
        // cases set NoLoadCaseSelected, but only the first has a null case.
        _compressionEmptyStateMessageHelper = this.WhenAnyValue(x => x.SelectedLoadCase)
            .Select(lc => lc is null
                ? "Select a load case to view the compression zone"
                : "Enter forces to view the compression zone")
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.CompressionEmptyStateMessage,
                initialValue: "Select a load case to view the compression zone", scheduler: null)
            .DisposeWith(_subscriptions);

        // The starting value comes from CurrentCombos, so HasLoadCases is correct before the
        // stream's first emission.
        _hasLoadCasesHelper = loadCombinations
            .Select(list => list.Count > 0)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.HasLoadCases, initialValue: loadCaseSelection.CurrentCombos.Count > 0, scheduler: null)
            .DisposeWith(_subscriptions);

        // Without any load case the strain-force tab is hidden, and a selected compression or
        // strain-force tab falls back to the Section tab.

        _subscriptions.Add(
            this.WhenAnyValue(x => x.HasLoadCases)
                .Subscribe(hasLoadCases =>
                {
                    // This runs on the initial value too, so the tab's visibility is set right
                    // from construction.
                    IsStrainForceTabVisible = hasLoadCases;

                    // For example, deleting the last combination while on Compression moves the
                    // selection to the Section tab's index. Mesh and Section selections are left
                    // as they are.
                    if (!hasLoadCases
                        && SelectedTab is SectionPreviewTab.Compression or SectionPreviewTab.StrainForce)
                        SelectedTabIndex = SectionPreviewTabs.IndexOf(SectionPreviewTab.Section);
                }));

        // The compression zone is computed off the UI thread for the selected case and drawn through
        // the owed-draw ticket, so a drawing in flight before a state change still owes one.

        _subscriptions.Add(
            Observable.Merge(
                    this.WhenAnyValue(x => x.SelectedLoadCase).Select(_ => Unit.Default),
                    _sectionProvider.Section.Select(_ => Unit.Default),
                    _stressResultsProvider.StressResults.Select(_ => Unit.Default),
                    UlsFailureStateSettingChanges(),
                    this.WhenAnyValue(x => x.SelectedTabIndex).Select(_ => Unit.Default))
                .Do(_ => _compressionOwed.Requested())
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Where(_ => SelectedTab is SectionPreviewTab.Compression)
                .Select(_ => (ticket: _compressionOwed.Scheduled(ProvidersSettled()), SelectedLoadCase,
                    section: _sectionProvider.CurrentSection.Ghost, geometry: _currentGeometry,
                    sectionInFlight: _sectionProvider.CurrentSection.InFlight,
                    controlling: _stateStore.CurrentState.DesignCheckSettings.UlsFailureLoadPath,
                    memberType: _stateStore.CurrentState.MemberType,
                    rest: (_stateStore.CurrentState.DesignCheckSettings.MinimumEccentricityMode,
                        ForceRegimeBasisOf.For(_stateStore.CurrentState),
                        _stressResultsProvider.CurrentResults.Ghost?.Evaluated,
                        _stressResultsProvider.CurrentResults.Ghost)))
                .Select(x => Observable.Defer<(CompressionZoneProjection? Envelope, bool NotCalculated, string? Unavailable)>(() =>
                    {
                        // Every merged trigger marks a compression draw as owed straight away,
                        // before the 100 ms throttle, so IsOwed turns on at once. After the quiet
                        // period the snapshot, including the ticket, is taken on the UI thread,
                        // and only on the Compression tab. Defer builds each pass when Switch
                        // subscribes, and Switch discards any older pass still running. A section
                        // still in flight reports NotCalculated, which is the "pending" result.
                        if (x.sectionInFlight)
                            return Observable.Return((default(CompressionZoneProjection?), true, (string?)null));

                        // A missing case, analysed section or outline, or a case with no axial or
                        // moment demand, gives an empty result with NotCalculated false, so the
                        // empty-state message shows instead.
                        if (x.SelectedLoadCase is null || x.section is null || x.geometry is null ||
                            x.SelectedLoadCase.HasNoAxialOrMomentDemand)
                        {
                            return Observable.Return((default(CompressionZoneProjection?), false, (string?)null));
                        }

                        // These locals are captured by the task-pool work below, which then sees
                        // the snapshot rather than any later state.
                        var loadCase = x.SelectedLoadCase;
                        var section = x.section;

                        // sls is filled only on the SLS path, and only when the result was found,
                        // which is why it can be dereferenced with ! further down.
                        StressAnalysisResult? sls = null;

                        // Item4 is the stress results snapshot and Item3 its evaluated map keyed
                        // by load case id.
                        if (loadCase.LimitState.IsSls())
                        {
                            // A case withheld from the stress run owes nothing; one missing from the
                            // results is shown as not calculated.

                            if (x.rest.Item4?.IsWithheld(loadCase.Id) ?? false)
                                return Observable.Return((default(CompressionZoneProjection?), false, (string?)null));

                            // A missing evaluated map, or one without this case, reports
                            // NotCalculated, because the stresses may still arrive.
                            if (x.rest.Item3 is null || !x.rest.Item3.TryGetValue(loadCase.Id, out sls))
                                return Observable.Return((default(CompressionZoneProjection?), true, (string?)null));
                        }

                        // SLS cases are drawn from their stress result; ULS cases from the failure state of the
                        // controlling load path, with the minimum eccentricity and force regime of the state.

                        return Observable.Start<(CompressionZoneProjection? Envelope, bool NotCalculated, string? Unavailable)>(
                                () =>
                                {
                                    // This runs on the task-pool scheduler, so the projection
                                    // doesn't block the UI thread. Its duration is logged under
                                    // SectionVis.ComputeCompressionZone.
                                    using (PerformanceLogger.Time("SectionVis.ComputeCompressionZone"))
                                    {
                                        // SLS cases return before the ULS path and never report
                                        // Unavailable.
                                        if (loadCase.LimitState.IsSls())
                                        {
                                            return (CompressionZoneProjection.FromSls(
                                                    section, loadCase, x.memberType, sls!),
                                                false,
                                                null);
                                        }

                                        // Item1 is the minimum-eccentricity mode and Item2 the
                                        // force-regime basis. Both, like the controlling load
                                        // path, are taken from the snapshot state.
                                        var envelope = CompressionZoneProjection.FromUls(
                                            section, loadCase, x.memberType, x.rest.Item1, x.controlling, x.rest.Item2);

                                        // A null envelope means the ULS projection found no
                                        // failure state, and that is shown as the Unavailable
                                        // message rather than as an empty zone.
                                        return (envelope,
                                            false,
                                            envelope is null
                                                ? "With N held at the design value, the section has no moment resistance " +
                                                  "in the direction of the applied moment, so there is no failure state " +
                                                  "to draw."
                                                : null);
                                    }
                                }, RxSchedulers.TaskpoolScheduler)
                            .Catch<(CompressionZoneProjection? Envelope, bool NotCalculated, string? Unavailable), Exception>(ex =>
                            {
                                // The Catch sits on the inner observable, so a failed computation
                                // only logs a warning and yields an empty result. An exception
                                // that escaped would end the whole merged pipeline and stop every
                                // later redraw.
                                Log.Warning(ex, "Compression zone analysis failed");

                                // An empty result with NotCalculated false shows the same empty
                                // state as having no demand.
                                return Observable.Return((default(CompressionZoneProjection?), false, (string?)null));
                            });
                    })
                    .Select(t => (t.Envelope, t.NotCalculated, t.Unavailable, x.ticket)))
                .Switch()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(t =>
                {
                    // The result is applied first, then its ticket is marked applied, so the owed
                    // flag clears only after the drawing has changed. The ticket came from the
                    // same snapshot as the result.
                    ApplyCompressionZoneResult(t.Envelope, t.NotCalculated, t.Unavailable);
                    _compressionOwed.Applied(t.ticket);
                }));

        // Annotations get each analysed section's Ghost as it arrives, whether or not the section
        // is still in flight.
        _subscriptions.Add(
            _sectionProvider.Section
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(c => Annotations.SetAnalysedSection(c.Ghost)));

        // Only hollow-core geometry yields core dimensions; every other variant passes None, so
        // annotations drop core dimensions after a geometry switch.
        _subscriptions.Add(
          stateStore.State
              .Select(s => s.Geometry)
              .DistinctUntilChanged()
              .Select(g => g.Match(
                  rectangular: _ => HollowCoreCoreDimensions.None,
                  circular: _ => HollowCoreCoreDimensions.None,
                  tSection: _ => HollowCoreCoreDimensions.None,
                  invertedT: _ => HollowCoreCoreDimensions.None,
                  slabStrip: _ => HollowCoreCoreDimensions.None,
                  iGirder: _ => HollowCoreCoreDimensions.None,
                  hollowCore: HollowCoreCoreDimensions.For,
                  customOutline: _ => HollowCoreCoreDimensions.None))
              .ObserveOn(RxSchedulers.MainThreadScheduler)
              .Subscribe(Annotations.SetCores));

        // Flange and web dimensions come only from TSectionGeometryState. For any other geometry
        // null is passed, clearing them.
        _subscriptions.Add(
          stateStore.State
              .Select(s => s.Geometry)
              .DistinctUntilChanged()
              .Select(g => g is TSectionGeometryState t
                  ? new FlangeAndWebDimensions(t.FlangeThickness, t.WebWidth)
                  : (FlangeAndWebDimensions?)null)
              .ObserveOn(RxSchedulers.MainThreadScheduler)
              .Subscribe(Annotations.SetFlangeAndWeb));

        // The strain-force pipeline works like the compression one, with extra triggers for
        // changes to basic loads and design-check results. It runs only on the StrainForce tab,
        // and its snapshot also carries prestress, grade, basic loads, the evaluated stresses and
        // the current design run.
        _subscriptions.Add(
            Observable.Merge(
                    this.WhenAnyValue(x => x.SelectedLoadCase).Select(_ => Unit.Default),
                    _sectionProvider.Section.Select(_ => Unit.Default),
                    _stressResultsProvider.StressResults.Select(_ => Unit.Default),
                    stateStore.State.Select(s => s.BasicLoads).DistinctUntilChanged()
                        .Select(_ => Unit.Default),
                    designCheckRunProvider.Results.Select(_ => Unit.Default),
                    UlsFailureStateSettingChanges(),
                    this.WhenAnyValue(x => x.SelectedTabIndex).Select(_ => Unit.Default))
                .Do(_ => _diagramOwed.Requested())
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Where(_ => SelectedTab is SectionPreviewTab.StrainForce)
                .Select(_ => (ticket: _diagramOwed.Scheduled(ProvidersSettled()), SelectedLoadCase,
                    section: _sectionProvider.CurrentSection.Ghost,
                    sectionInFlight: _sectionProvider.CurrentSection.InFlight,
                    barsToDraw: _stateStore.CurrentState.Reinforcement.Bars,
                    controlling: _stateStore.CurrentState.DesignCheckSettings.UlsFailureLoadPath,
                    memberType: _stateStore.CurrentState.MemberType,
                    rest: (_stateStore.CurrentState.DesignCheckSettings.MinimumEccentricityMode,
                        ForceRegimeBasisOf.For(_stateStore.CurrentState),
                        _sectionProvider.CurrentPrestress.Ghost,
                        _stateStore.CurrentState.Concrete.Grade,
                        _stateStore.CurrentState.BasicLoads.Items,
                        _stressResultsProvider.CurrentResults.Ghost?.Evaluated,
                        _stressResultsProvider.CurrentResults.Ghost,
                        designCheckRunProvider.Current)))
                .Select(x => Observable.Defer<StrainForcePass>(() =>
                    {
                        // Unlike the compression pipeline this does not check the outline; a
                        // missing case, missing section or zero demand settles straight away on
                        // the prompt.
                        if (x.SelectedLoadCase is null || x.section is null ||
                            x.SelectedLoadCase.HasNoAxialOrMomentDemand)
                        {
                            return Settled(new StrainForceDiagramState.AwaitingInput(
                                "Select a load case to view the strain and force diagram"));
                        }

                        // In the rest tuple, Item3 is the prestress, Item4 the grade, Item5 the
                        // basic loads, Item6 the evaluated stresses, Item7 the stress results and
                        // Item8 the design run. ViewOf uses them to choose the kind of view.
                        // AwaitingTheRun returns Hold, which keeps the current diagram until the
                        // run ends.
                        var loadCase = x.SelectedLoadCase;
                        var section = x.section;
                        // These are the beam reinforcement bars from the snapshot state. They are
                        // read even for slabs, because only Reinforcement.Bars is captured.
                        var bars = x.barsToDraw;

                        // There is no discard arm, so a new StrainForceView case throws
                        // SwitchExpressionException here until it gets its own arm.
                        return StrainForceDiagramService.ViewOf(section, x.rest.Item3, loadCase, x.rest.Item8) switch
                        {
                            StrainForceView.Staged staged => SettledTask(() => new StrainForcePass.Settled(
                                staged.Draw(x.rest.Item4, x.rest.Item5, x.memberType, bars) switch
                                {
                                    StagedStrainForceDiagram.Drawn drawn =>
                                        new StrainForceDiagramState.Drawn(drawn.Data),
                                    StagedStrainForceDiagram.NoDemand =>
                                        new StrainForceDiagramState.AwaitingInput("Enter forces to view the strain and force diagram"),
                                    StagedStrainForceDiagram.WaitingOn waiting =>
                                        new StrainForceDiagramState.AwaitingInput(waiting.Reason),
                                    StagedStrainForceDiagram.PastTheTensileStrength =>
                                        new StrainForceDiagramState.Withheld(
                                            "The staged stresses exceed the tensile strength of a concrete, so the uncracked reading does not hold."),
                                }, null)),
                            StrainForceView.AtCharacteristic at => SettledTask(() => new StrainForcePass.Settled(
                                StrainForceDiagramState.Of(at.Draw(x.memberType, x.rest.Item1, bars, x.controlling, x.rest.Item2), loadCase),
                                null)),
                            StrainForceView.WithheldAtCharacteristic => Settled(CrackedDiagramNotComputed),
                            StrainForceView.AwaitingTheRun => Observable.Return<StrainForcePass>(new StrainForcePass.Hold()),
                            StrainForceView.OnTheSection => OnTheSection(),
                        };

                        // This local function captures the snapshot, loadCase, section and bars,
                        // so its deferred work sees the state as it was when the pass was
                        // scheduled.
                        IObservable<StrainForcePass> OnTheSection()
                        {
                            // slsStress stays null for ULS and ACC cases; for SLS it holds the
                            // evaluated stress that Compute receives.
                            StressAnalysisResult? slsStress = null;
                            // Item7 is the stress results snapshot and Item6 its evaluated map
                            // keyed by load case id.
                            if (loadCase.LimitState.IsSls())
                            {
                                // A withheld case has no cracked diagram; a missing stress result
                                // holds the current diagram until the stresses arrive.
                                if (x.rest.Item7?.IsWithheld(loadCase.Id) ?? false)
                                    return Settled(CrackedDiagramNotComputed);
                                // A missing map or entry returns Hold rather than an empty
                                // diagram, so the previous drawing stays on screen while the
                                // stresses compute.
                                if (x.rest.Item6 == null || !x.rest.Item6.TryGetValue(loadCase.Id, out slsStress))
                                    return Observable.Return<StrainForcePass>(new StrainForcePass.Hold());
                            }

                            // The work is wrapped in SettledTask, and its result reaches the UI
                            // only through the Switch, so a newer pass replaces it.
                            return SettledTask(() =>
                            {
                                // At an ULS case the applied moment's direction is traced to the
                                // section's M_Rd; a direction with no moment resistance has no
                                // failure state to draw.
                                bool tracesUntilCapacity = loadCase.LimitState is LimitState.ULS or LimitState.ACC;
                                // SLS cases skip the projection, so they draw without a capacity
                                // point.
                                CompressionZoneProjection? projection = tracesUntilCapacity
                                    ? CompressionZoneProjection.FromUls(section, loadCase, x.memberType,
                                        x.rest.Item1, x.controlling, x.rest.Item2)
                                    : null;
                                // For example, a ULS case whose moment direction has no resistance
                                // at the design axial force is withheld instead of drawn.
                                if (tracesUntilCapacity && projection is null)
                                    return new StrainForcePass.Settled(new StrainForceDiagramState.Withheld(
                                        "With N held at the design value, the section has no moment resistance in the direction of the applied moment, so there is no failure state to draw."), null);

                                // The projection's capacity point travels with the diagram state
                                // and is null for SLS cases.
                                return new StrainForcePass.Settled(
                                    StrainForceDiagramState.Of(
                                        StrainForceDiagramService.Compute(section, loadCase, x.memberType,
                                            x.rest.Item1, bars, x.controlling, x.rest.Item2, slsStress),
                                        loadCase),
                                    projection?.CapacityPoint);
                            });
                        }
                    })
                    .Select(pass => (pass, x.ticket)))
                .Switch()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(t =>
                {
                    // The pass is applied before the ticket, so the diagram's owed flag clears
                    // only once the result is on screen. A Hold pass still marks its ticket
                    // applied.
                    ApplyStrainForceResult(t.pass);
                    // This ticket belongs to the snapshot whose pass was just applied.
                    _diagramOwed.Applied(t.ticket);
                }));

        // The diagram's stress-state verdict and crack-risk disclosure follow its state and the
        // latest cracking check of the design run.

        _subscriptions.Add(
            this.WhenAnyValue(x => x.StrainForceDiagram.State)
                .CombineLatest(
                    designCheckRunProvider.Results
                        .StartWith(designCheckRunProvider.Current)
                        .Select(c => c.Ghost?.Rich.Cracking)
                        .DistinctUntilChanged(),
                    (diagram, cracking) => SlsVerdictLabels.Project((diagram as StrainForceDiagramState.Drawn)?.Data.Stage, cracking))
                .DistinctUntilChanged()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(labels =>
                {
                    // The stage is taken only from a Drawn diagram; any other state passes null.
                    // The cracking input starts from the run's current result, so the labels
                    // appear without waiting for a new run.
                    StrainForceDiagram.DiagramStressStateVerdict = labels.StressStateLabel;
                    StrainForceDiagram.DiagramCrackRiskDisclosure = labels.CrackRiskDisclosure;
                }));

        // The neutral-axis dimension line is re-fitted to each zoom level.

        _subscriptions.Add(
            this.WhenAnyValue(x => x.Viewport.ZoomLevel)
                .Subscribe(z =>
                {
                    // Nothing changes when the outline hasn't been built yet or the neutral axis
                    // is hidden, and the last DimensionLineData stays as it was.
                    if (_currentGeometry is not null && ShowNeutralAxis)
                        DimensionLineData = CompressionZoneGeometryService.CalculateDimensionLine(
                            _currentGeometry, NeutralAxisDepth, NeutralAxisAngle,
                            ToRect(Viewport.ContentBounds), z, "x",
                            DrawnState.NeutralAxisSymbolSubscript);
                }));

        // The compression hatch is rebuilt once per zoom step, not per zoom frame.

        _subscriptions.Add(
            this.WhenAnyValue(x => x.Viewport.ZoomLevel)
                .Select(HatchGeometry.HatchZoomStep)
                .DistinctUntilChanged()
                .Subscribe(_ => RebuildCompressionHatch()));

        // Replay(1) so a late subscriber — the gating page, subscribing while the view model is
        // already live — still gets the current page's tag.

        var pageTags = activePageTag.Replay(1);
        // Without Connect the replayed stream would emit nothing. Connecting here also subscribes
        // to the page tags, and the connection is disposed with the view model.
        _subscriptions.Add(pageTags.Connect());

        // The user's toggle wins; without one, the arrows show on the forces page.

        _showForceArrowsHelper = this.WhenAnyValue(x => x.UserForceArrowsToggle)
            .CombineLatest(
                pageTags.StartWith((string?)null),
                (user, tag) => user ?? tag == "forces")
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.ShowForceArrows, scheduler: null)
            .DisposeWith(_subscriptions);

        // All is the arrows' visible state, and None removes them.
        _subscriptions.Add(
            this.WhenAnyValue(x => x.ShowForceArrows)
                .Subscribe(on => ForceArrowVisibility = on
                    ? ForceArrowVisibility.All
                    : ForceArrowVisibility.None));

        // The selected basic load is looked up by id. When none is selected, or the id is no
        // longer among the items, the components fall back to Zero.
        var designForceInput = stateStore.State
            .Select(s => s.BasicLoads)
            .DistinctUntilChanged()
            .CombineLatest(
                stateStore.UiState
                    .Select(ui => ui.SelectedBasicLoadId)
                    .DistinctUntilChanged(),
                (basicLoads, selectedId) =>
                {
                    var basicLoad = selectedId is { } id
                        ? basicLoads.Items.FirstOrDefault(bl => bl.Id == id)
                        : null;

                    return basicLoad is not null
                        ? new DesignForceComponents(basicLoad.Mx_kNm, basicLoad.My_kNm, basicLoad.Vx_kN, basicLoad.Vy_kN, basicLoad.N_kN, basicLoad.T_kNm)
                        : DesignForceComponents.Zero;
                });

        // On the basic-loads page the arrows follow the selected basic load; elsewhere they follow
        // the selected load case.

        var forceArrowDesign = Observable.CombineLatest(
            pageTags,
            designForceInput,
            this.WhenAnyValue(x => x.SelectedLoadCase),
            (tag, basicLoad, selectedCase) =>
                tag == "basicloads"
                    ? basicLoad
                    : selectedCase is not null
                        ? new DesignForceComponents(selectedCase.Mx_kNm, selectedCase.My_kNm, selectedCase.Vx_kN, selectedCase.Vy_kN, selectedCase.N_kN, selectedCase.T_kNm)
                        : DesignForceComponents.Zero);

        // The axis names are re-read on every convention change and start with the current names,
        // so subscribers get them straight away.
        var bendingAxes = AxisLabels.ConventionChanged
            .Select(_ => (Horizontal: AxisLabels.HorizontalAxis, Vertical: AxisLabels.VerticalAxis))
            .StartWith((Horizontal: AxisLabels.HorizontalAxis, Vertical: AxisLabels.VerticalAxis));

        // The subscript joins "Rd," with the horizontal axis name; a horizontal axis named "x"
        // gives "Rd,x". The initial value matches the first emission.
        _capacityMRdxSubscriptHelper = bendingAxes
            .Select(axes => $"Rd,{axes.Horizontal}")
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.CapacityMRdxSubscript,
                initialValue: $"Rd,{AxisLabels.HorizontalAxis}", scheduler: null)
            .DisposeWith(_subscriptions);

        // This is built the same way from the vertical axis name, so the pair changes together on
        // each convention change.
        _capacityMRdySubscriptHelper = bendingAxes
            .Select(axes => $"Rd,{axes.Vertical}")
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.CapacityMRdySubscript,
                initialValue: $"Rd,{AxisLabels.VerticalAxis}", scheduler: null)
            .DisposeWith(_subscriptions);

        // The subscripts are pushed into the diagram here, because the child view model has no
        // stream of its own for them.
        _subscriptions.Add(
            this.WhenAnyValue(x => x.CapacityMRdxSubscript, x => x.CapacityMRdySubscript)
                .Subscribe(subscripts =>
                {
                    StrainForceDiagram.CapacityMRdxSubscript = subscripts.Item1;
                    StrainForceDiagram.CapacityMRdySubscript = subscripts.Item2;
                }));

        // The placement-override map — the single user-editable piece of the force-arrows projection.

        var forceArrowLabelOverrides = stateStore.UiState
            .Select(ui => ui.ForceArrowLabelOverrides)
            .DistinctUntilChanged()
            .StartWith(stateStore.CurrentUiState.ForceArrowLabelOverrides);

        // Throttling the zoom by 50 ms on the main scheduler means arrow layout is rebuilt once a
        // zoom gesture pauses, not every frame. StartWith gives CombineLatest a zoom value right
        // away.
        var arrowZoom = this.WhenAnyValue(x => x.Viewport.ZoomLevel)
            .Throttle(TimeSpan.FromMilliseconds(50), RxSchedulers.MainThreadScheduler)
            .StartWith(Viewport.ZoomLevel);

        // Dimension-label obstacles are deduplicated with SameObstacles, so a redraw that leaves
        // them the same doesn't rebuild the arrows. No arrows are drawn until _barLabelObstacles
        // has emitted at least once.
        var combinedBarObstacles = Observable.CombineLatest(
            this.WhenAnyValue(x => x.Annotations.DrawnDimensions)
                .Select(DimensionLabelObstacles.Of)
                .DistinctUntilChanged(DimensionLabelObstacles.SameObstacles),
            _barLabelObstacles,
            (dimensions, bars) => (IReadOnlyList<LabelObstacle>)dimensions.Concat(bars).ToArray());

        // CombineLatest waits until each of the eight inputs has emitted; until then the property
        // holds ForceArrowsRenderModel.Empty. An empty overrides map is passed as null.
        // Deduplicating both the input and the built model skips rebuilding and re-rendering when
        // nothing has changed.
        _forceArrowsHelper = Observable.CombineLatest(
                this.WhenAnyValue(x => x.ForceArrowVisibility),
                this.WhenAnyValue(x => x.Annotations.ElasticCentroid),
                this.WhenAnyValue(x => x.Viewport.ContentBounds),
                arrowZoom,
                forceArrowDesign,
                bendingAxes,
                forceArrowLabelOverrides,
                combinedBarObstacles,
                (vis, ec, bounds, zoom, forces, axes, overrides, obstacles) =>
                    new ForceArrowsInput(vis, ec, bounds, zoom, forces, axes.Horizontal, axes.Vertical, obstacles,
                        overrides.IsEmpty ? null : overrides))
            .DistinctUntilChanged()
            .Select(ForceArrowsRenderer.Build)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.ForceArrows, ForceArrowsRenderModel.Empty, scheduler: null)
            .DisposeWith(_subscriptions);

        // The bar-label obstacles source is disposed along with the rest of the view model.
        _subscriptions.Add(_barLabelObstacles);

        // Errors from the pop-out command are handled for the view model's lifetime.
        _subscriptions.SubscribeCommandErrors(PopOutCommand);

        // A pop-out request from the diagram runs the same command as this view model's own
        // pop-out.
        _subscriptions.Add(StrainForceDiagram.PopOutRequested.InvokeCommand(PopOutCommand));

        // IsOnScreen is true only on the StrainForce tab. It is set on the initial tab index as
        // well as on later changes.
        _subscriptions.Add(
            this.WhenAnyValue(x => x.SelectedTabIndex)
                .Subscribe(_ =>
                    StrainForceDiagram.IsOnScreen = SelectedTab is SectionPreviewTab.StrainForce));
    }
}
