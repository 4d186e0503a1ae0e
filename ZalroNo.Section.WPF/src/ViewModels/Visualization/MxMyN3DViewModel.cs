/*
 * Turns the interaction surface from the surface provider into a 3D scene with surface and
 * wireframe meshes, a render model of load-case spheres, three slice tubes through the selected
 * case's N, Mx and My, and a utilization ray with capacity markers. Each output has its own Rx
 * pipeline, all built in the constructor. Heavy work runs on pool tasks, and Switch or Throttle
 * makes a newer input supersede older work; results return through the main-thread scheduler
 * before any property is set. Mesh builds and bending demand run only while SetViewerVisible or
 * SetPopoutOpen reports the view as shown. Settings, theme, grouping and design-check changes all
 * feed one shared refresh subject, and Dispose latches a flag that the apply methods check before
 * committing anything.
 */
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Bending;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.Section.WPF.Views.Charts;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Media.Media3D;
using Media3D = System.Windows.Media.Media3D;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Windows;
using ZalroNo.UI;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// ViewModel for the MxMyN 3D utilization visualization.
/// </summary>
public partial class MxMyN3DViewModel : ReactiveObject, IDisposable, INotifyDisposed
{
    private readonly StateStore _stateStore;
    private readonly IInteractionSurfaceProvider _surfaceProvider;
    private readonly IConcreteSectionProvider _sectionProvider;
    private readonly IPopoutWindowService _popoutWindowService;
    private readonly IChart3DSettingsService _chart3DSettings;
    private readonly ISelectedCaseBendingProvider _selectedCaseBending;
    private readonly INMMPointProvider _nmmPoints;
    private readonly IDesignCheckRunProvider _designCheckRunProvider;
    /// <summary>
    /// Holds every subscription the constructor makes, including the bending-demand handle and the
    /// command error hook, so one Dispose call tears all of them down.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = [];
    /// <summary>
    /// Set only by ApplySurfaceResult and cleared by ClearSurfaceVisuals, so it follows the last
    /// finished mesh build rather than the provider's latest tick.
    /// </summary>
    private Interaction3DSurface? _currentSurface;

    /// <summary>
    /// Each read of this property builds a new CombineLatest. It can emit at once because both
    /// subjects are BehaviorSubjects and WhenAnyValue starts with the current value; it is true
    /// only while something is in flight and the tab or a popout is showing.
    /// </summary>
    public IObservable<bool> ShowsComputingOverlay =>
        Observable.CombineLatest(
            _viewerVisible,
            _popoutOpen,
            this.WhenAnyValue(x => x.IsInFlight),
            (viewer, popout, inFlight) => (viewer | popout) && inFlight);
    /// <summary>
    /// These mesh properties and RenderModel are plain auto-properties with no change notification,
    /// so views must re-read them when SurfaceChanged fires.
    /// </summary>
    public MeshGeometry3D? SurfaceMesh { get; private set; }
    public MeshGeometry3D? WireframeMesh { get; private set; }
    public MeshGeometry3D? SliceConstantNMesh { get; private set; }
    public MeshGeometry3D? SliceConstantMxMesh { get; private set; }
    public MeshGeometry3D? SliceConstantMyMesh { get; private set; }
    /// <summary>
    /// Starts as Empty; the slice pipeline reads its ZScale so the slice tubes share the scale of
    /// the last applied model.
    /// </summary>
    public MxMyN3DRenderModel RenderModel { get; private set; } = MxMyN3DRenderModel.Empty;

    /// <summary>
    /// Fires from ApplyRenderModel and ApplySliceResult, after the mesh and model properties have
    /// been assigned.
    /// </summary>
    public IObservable<Unit> SurfaceChanged => _surfaceChangedSubject.AsObservable();
    internal IObservable<Unit> LoadCaseRefreshTriggered => _loadCaseRefreshTrigger.AsObservable();
    public Interaction3DSurface? CurrentSurface => _currentSurface;

    public ImmutableList<LoadCombinationState> GetAllLoadCombinationsWithResults()
        => _stateStore.CurrentState.GetAllLoadCombinationsWithResults();

    /// <summary>
    /// Read from the store on every access and raises no change notification.
    /// </summary>
    public MemberType MemberType => _stateStore.CurrentState.MemberType;
    public void SelectLoadCase(Guid id)
    {
        // Only writes the selection into UI state; SelectedLoadCase itself is set solely by the
        // loadCaseSelection stream in the constructor.
        _stateStore.UpdateUi(ui => ui with { SelectedLoadCombinationId = id });
    }
    /// <summary>
    /// The camera starts in the positive x, y and z octant, looks back along (-0.5, -0.5, -1), and
    /// uses Z as the up direction.
    /// </summary>
    public Media3D.Point3D DefaultCameraPosition { get; } = new(800, 800, 1500);
    public Media3D.Vector3D DefaultCameraLookDirection { get; } = new(-0.5, -0.5, -1);
    public Media3D.Vector3D DefaultCameraUpDirection { get; } = new(0, 0, 1);

    public MxMyN3DViewModel(
        StateStore stateStore,
        IInteractionSurfaceProvider surfaceProvider,
        IConcreteSectionProvider sectionProvider,
        ISelectedCaseBendingProvider selectedCaseBending,
        ILoadCaseSelectionService loadCaseSelection,
        IPopoutWindowService popoutWindowService,
        IChart3DSettingsService chart3DSettings,
        ISectionChartTheme chartTheme,
        INMMPointProvider nmmPoints,
        IDesignCheckRunProvider designCheckRunProvider)
    {
        _stateStore = stateStore;
        _chart3DSettings = chart3DSettings;
        _surfaceProvider = surfaceProvider;
        _sectionProvider = sectionProvider;
        _selectedCaseBending = selectedCaseBending;
        _nmmPoints = nmmPoints;
        _designCheckRunProvider = designCheckRunProvider;
        _popoutWindowService = popoutWindowService;

        // ObserveOn means SelectedLoadCase always changes on the main thread, even when the
        // service emits elsewhere.
        _selectedLoadCaseHelper = loadCaseSelection.SelectedLoadCase
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.SelectedLoadCase);

        // Centralized in-flight aggregation.
        ZalroNo.Section.Core.Extensions.ObservableExtensions.CombineInFlight(
                _sectionProvider.Section.Select(c => c.InFlight).StartWith(_sectionProvider.CurrentSection.InFlight),
                this.WhenAnyValue(x => x.IsComputing))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(v => IsInFlight = v)
            .DisposeWith(_subscriptions);

        // Drive the status line from the aggregated signal — no branch juggling.
        this.WhenAnyValue(x => x.IsInFlight)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(inFlight =>
            {
                // The status returns to "Ready" only if it still reads "Computing...", so an error
                // text or "No reinforcement" survives the in-flight signal dropping to false.
                if (inFlight)
                    StatusMessage = "Computing...";
                else if (StatusMessage == "Computing...")
                    StatusMessage = "Ready";
            })
            .DisposeWith(_subscriptions);

        // Flip IsComputing on instantly when the surface input begins computing.
        _surfaceProvider.Surface
            .Where(c => c.InFlight)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // Setting IsComputing here feeds the in-flight aggregate above. It is reset by
                // ApplySurfaceResult, by the clear branch below, or by the build error handlers.
                IsComputing = true;
                StatusMessage = "Computing...";
            })
            .DisposeWith(_subscriptions);

        // Clear the mesh on the committed no-visual transitions — a new computation
        // starting, or a genuinely empty surface. Faulted/cancelled ticks leave the
        // last good meshes up: the status line still reports the error, and an
        // empty tab is not a user-approved outcome.
        _surfaceProvider.Surface
            .Where(SurfaceVisualGate.ShouldClear)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(c =>
            {
                // This clears the slices, render model and ray as well as the surface meshes.
                ClearSurfaceVisuals();
                IsComputing = false;
                // A clear with no error text reports "No reinforcement".
                StatusMessage = c.Error ?? "No reinforcement";
            })
            .DisposeWith(_subscriptions);

        // The mesh build runs only while some view actually shows this viewmodel;
        // Switch cancels any in-flight build when a newer surface arrives.
        IObservable<bool> viewerVisible = Observable.CombineLatest(
            _viewerVisible,
            _popoutOpen,
            (viewer, popout) => viewer || popout).DistinctUntilChanged();

        // Bending demand is requested only while the combined visibility is true, and the returned
        // handle ends with the view model.
        _selectedCaseBending.RequestDemandWhile(viewerVisible, "MxMyN3D")
            .DisposeWith(_subscriptions);

        // A null surface maps to an empty inner observable, and under Switch that also drops any
        // older build still pending. Switch unsubscribing cancels the token given to
        // BuildMeshesAsync; that cancellation is swallowed, while other failures are reported.
        _surfaceProvider.Surface
            .Select(c => c.Ghost)
            .GateLatestWhen(viewerVisible)
            .Select(surface => surface is null ? Observable.Empty<SurfaceComputeResult>() : Observable.Defer(() =>
                Observable.FromAsync(ct => BuildMeshesAsync(surface!, ct))
                    .Catch<SurfaceComputeResult, OperationCanceledException>(_ => Observable.Empty<SurfaceComputeResult>())
                    .Catch<SurfaceComputeResult, Exception>(ex =>
                    {
                        // This handler can run off the UI thread, so the status write is
                        // marshalled synchronously through the WPF dispatcher.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            StatusMessage = $"Error: {ex.Message}";
                            IsComputing = false;
                        });
                        return Observable.Empty<SurfaceComputeResult>();
                    })))
            .Switch()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(result =>
            {
                // Wrapping the apply step turns a failure while binding meshes into a status
                // message instead of letting it escape the subscriber.
                try { ApplySurfaceResult(result); }
                catch (Exception ex)
                {
                    StatusMessage = $"Error: {ex.Message}";
                    IsComputing = false;
                }
            })
            .DisposeWith(_subscriptions);

        // The render model rebuilds when its own inputs change — scene points, the
        // surface, the selected load case, or a design-check watermark correction —
        // never on its own output.
        IObservable<ImmutableList<NMMPoint>> nmmPointLists = nmmPoints.Points;
        // Null surfaces are dropped here, so the CombineLatest below cannot start until some
        // surface exists.
        IObservable<Interaction3DSurface> surfaceAsAvailable = _surfaceProvider.Surface
            .Select(c => c.Ghost)
            .Where(s => s is not null)
            .Select(s => s!);
        // Emits only when the comparer sees the new selection as different, so reselecting an
        // equal case does not rebuild.
        IObservable<Unit> loadCaseChanged = this.WhenAnyValue(x => x.SelectedLoadCase)
            .DistinctUntilChanged(LoadCaseForceComparer.Instance)
            .Select(_ => Unit.Default);
        // In-flight bending ticks are ignored; only settled values that differ from the previous
        // one count.
        IObservable<Unit> bendingChanged = _selectedCaseBending.Bending
            .Where(c => !c.InFlight)
            .DistinctUntilChanged()
            .Select(_ => Unit.Default);

        // CombineLatest waits until points, surface and load case have each emitted once. Its
        // values are then ignored, and the surface is re-read from the provider. The refresh
        // trigger and bending ticks merge in, a 150 ms throttle coalesces bursts, and Switch drops
        // the result of a Task.Run that has been superseded, though that task still runs to the
        // end.
        Observable.CombineLatest(
                nmmPointLists.Select(_ => Unit.Default),
                surfaceAsAvailable.Select(_ => Unit.Default),
                loadCaseChanged,
                (_, _, _) => _surfaceProvider.CurrentSurface.Ghost)
            .Where(s => s is not null)
            .Select(s => s!)
            .Merge(_loadCaseRefreshTrigger
                .Select(_ => _surfaceProvider.CurrentSurface.Ghost)
                .Where(s => s is not null)
                .Select(s => s!))
            .Merge(bendingChanged
                .Select(_ => _surfaceProvider.CurrentSurface.Ghost)
                .Where(s => s is not null)
                .Select(s => s!))
            .Throttle(TimeSpan.FromMilliseconds(150))
            .Select(surface => Observable.Defer(() =>
            {
                // Defer snapshots points, cloud and settings when Switch subscribes, so each build
                // uses the inputs current at the throttled emission.
                ImmutableList<NMMPoint> loadCases = _nmmPoints.CurrentPoints;
                GroupingCloud? cloud = CurrentCloud(loadCases);
                MxMyN3DRenderer.Settings settings = CurrentRenderSettings();

                // A failed build yields the Empty model, which clears the spheres and both
                // HasLoadCases flags instead of leaving stale markers up.
                return Observable
                    .FromAsync(() => Task.Run<MxMyN3DRenderModel>(() => MxMyN3DRenderer.Build(surface, loadCases, cloud, settings)))
                    .Catch<MxMyN3DRenderModel, Exception>(_ => Observable.Return(MxMyN3DRenderModel.Empty));
            }))
            .Switch()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(ApplyRenderModel)
            .DisposeWith(_subscriptions);

        // Slices: three constant-cut tube meshes per refresh, built off the UI thread.
        this.WhenAnyValue(x => x.SelectedLoadCase)
            .DistinctUntilChanged(LoadCaseForceComparer.Instance)
            .CombineLatest(_surfaceProvider.Surface.Select(c => c.Ghost), (loadCase, surface) => (loadCase, surface))
            .Throttle(TimeSpan.FromMilliseconds(50))
            .Select(x =>
            {
                // Without a load case or a surface, a null result flows through and
                // ApplySliceResult clears all three slices.
                if (x.Item1 is null || x.Item2 is null)
                    return Observable.Return<MxMyN3DMeshFactory.SliceMeshes?>(null);

                LoadCombinationState loadCase = x.Item1;
                Interaction3DSurface surface = x.Item2;
                // The scale comes from the last applied render model, so it can lag a render model
                // that is still being built.
                double zScale = RenderModel.ZScale;

                return Observable.Defer(() => Observable
                    .FromAsync(() => BuildSliceMeshesAsync(surface, loadCase, zScale))
                    .Catch<MxMyN3DMeshFactory.SliceMeshes?, Exception>(_ => Observable.Return<MxMyN3DMeshFactory.SliceMeshes?>(null)));
            })
            .Switch()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(ApplySliceResult)
            .DisposeWith(_subscriptions);

        // The ray depends on the load selection / NMM grid and on the surface, and
        // nothing recorded here ever feeds back into it.
        IObservable<Unit> nmmPointChanges = nmmPointLists
            .DistinctUntilChanged(NMMPointProjection.ForcesComparer)
            .Select(_ => Unit.Default);
        // Unlike surfaceAsAvailable, this counts every surface tick, including in-flight and null
        // ones, so a cleared surface also clears the ray.
        IObservable<Unit> surfaceChanges = _surfaceProvider.Surface
            .Select(_ => Unit.Default);
        IObservable<Unit> selectedCaseBendingChanges = _selectedCaseBending.Bending
            .Where(c => !c.InFlight)
            .DistinctUntilChanged()
            .Select(_ => Unit.Default);
        // The 16 ms throttle coalesces bursts from the five sources. The Select body runs on the
        // throttle's scheduler rather than the UI thread, and results are only applied after
        // ObserveOn.
        Observable.Merge(nmmPointChanges, surfaceChanges, loadCaseChanged, _loadCaseRefreshTrigger, selectedCaseBendingChanges)
            .Throttle(TimeSpan.FromMilliseconds(16))
            .Select(_ =>
            {
                LoadCombinationState? selected = SelectedLoadCase;
                Interaction3DSurface? c = _surfaceProvider.CurrentSurface.Ghost;
                // A missing case or surface produces an all-null result, which ApplyRay turns into
                // cleared markers and no label.
                if (selected is null || c is null)
                    return new RayPipelineResult(null, null, 1.0);

                // The NMM point is matched by the case Id; a case with no point clears the ray the
                // same way.
                var nmm = _nmmPoints.CurrentPoints.FirstOrDefault(p => p.Id == selected.Id);
                if (nmm is null)
                    return new RayPipelineResult(null, null, 1.0);

                // The scale is recomputed from the surface here instead of being read from
                // RenderModel.ZScale.
                double zScale = UtilizationMath.CalculateZScale(c);
                var load = MxMyN3DRenderer.LoadPoint(nmm);
                UtilizationRay? ray = UtilizationMath.TryComputeRay(
                    load, c, zScale, _chart3DSettings.WarningThreshold, _chart3DSettings.FailureThreshold);
                SelectedCaseBending? currentBending = _selectedCaseBending.Current.Ghost;
                // Bending is attached only if it was computed for this same case; otherwise the
                // ray shows the plain surface ratio.
                SelectedCaseBending? selectedBending = currentBending?.LoadCaseId == nmm.Id ? currentBending : null;
                return new RayPipelineResult(ray, selectedBending, zScale);
            })
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(r => ApplyRay(r.Ray, r.Bending, r.ZScale))
            .DisposeWith(_subscriptions);

        // Hiding the ray clears its label; turning the toggle on recomputes the
        // held ray + bending against the current marker scale (ApplyRay).
        // `Skip(1)` ignores the initial value.
        this.WhenAnyValue(x => x.IsRayVisible)
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(visible =>
            {
                // Turning the ray back on replays the stored ray, bending and scale, without
                // waiting for the pipeline above to fire.
                if (visible)
                    ApplyRay(CurrentRay, _currentBending, _rayZScale);
                else
                    RayLabel = null;
            })
            .DisposeWith(_subscriptions);

        // Settings, theme, grouping and design-check changes are not handled here directly; each
        // one fires the shared trigger that the render-model and ray pipelines merge.
        _chart3DSettings.Changed
            .Subscribe(_ => RequestMarkerRefresh())
            .DisposeWith(_subscriptions);
        chartTheme.ThemeChanged
            .Subscribe(_ => RequestMarkerRefresh())
            .DisposeWith(_subscriptions);
        // Only a grouping that differs from the previous one, or a design-check run with a
        // non-null answer, asks for a refresh.
        Observable.Merge(
            _stateStore.UiState
                .Select(u => u.SelectedLoadGrouping)
                .DistinctUntilChanged()
                .Select(_ => Unit.Default),
            _designCheckRunProvider.Results
                .Select(c => c.Answer)
                .Where(r => r is not null)
                .Select(_ => Unit.Default))
            .Subscribe(_ => RequestMarkerRefresh())
            .DisposeWith(_subscriptions);

        // PopOutCommand is generated from the PopOut method by the ReactiveCommand attribute; its
        // error subscription joins the others so it is disposed with them.
        _subscriptions.SubscribeCommandErrors(PopOutCommand);
    }

    private void RequestMarkerRefresh()
    {
        // After disposal the trigger is not pushed, so no pipeline rebuild starts.
        if (_disposed)
            return;
        _loadCaseRefreshTrigger.OnNext(Unit.Default);
    }

    private MxMyN3DRenderer.Settings CurrentRenderSettings()
    {
        double warning  = _chart3DSettings.WarningThreshold;
        double failure  = _chart3DSettings.FailureThreshold;
        // SLS cases never get a recoloured sphere. The load-group cloud is
        // favourable-side only, so rendering another case's number on an SLS
        // marker paints it "safe" from a positive moment even where the case is
        // unsafe. The colour is owned by the SLS panel's limit circles instead.
        LoadCombinationState? selected = SelectedLoadCase;
        // An SLS selection gives a null id, so no sphere is recoloured for it and correctedRatio
        // below also becomes null.
        Guid? selectedId = selected is not null && selected.LimitState.IsSls() ? null : SelectedLoadCase?.Id;
        // The correction applies only to the case the bending was computed for.
        double? correctedRatio = _selectedCaseBending.Current.Ghost is { } current
                                 && selectedId is { } id
                                 && current.LoadCaseId == id
                                     ? current.Result.UtilizationRatio
                                     : null;
        // Bundles thresholds, the selected id, the corrected ratio and the cracked-case set from
        // the current design-check run. Both build paths take this as a snapshot.
        return new MxMyN3DRenderer.Settings(
            warning,
            failure,
            selectedId,
            correctedRatio,
            CrackedCaseMarkers.Cases(_designCheckRunProvider.Current.Ghost));
    }

    // The cloud the markers of `points` were classified into, resolved through the
    // run that also stamped `CaseClassification`. Null without a run — the markers
    // then carry no classification and keep their under-reinforced scaling.
    private GroupingCloud? CurrentCloud(IReadOnlyList<NMMPoint> points)
    {
        var run = _designCheckRunProvider.Current.Ghost;
        // With no run there is no cloud; otherwise the run, the current UI state and the given
        // points resolve the cloud the markers were classified into.
        return run is null ? null : SelectedGroupingCloudProjection.Resolve(run, _stateStore.CurrentUiState, points);
    }

    internal void ApplyRenderModel(MxMyN3DRenderModel model)
    {
        if (_disposed)
            return;

        RenderModel = model;

        // Example: zero spheres with two SLS context entries makes both flags true; spheres alone
        // set only HasLoadCases.
        HasLoadCases = model.Spheres.Count > 0 || model.SlsContext.Count > 0;
        HasSlsContext = model.SlsContext.Count > 0;
        // This is raised after RenderModel and the flags are set, so listeners read a consistent
        // model.
        _surfaceChangedSubject.OnNext(Unit.Default);
    }

    /// <summary>
    /// Takes the snapshots on the calling thread, then builds the render model and the meshes
    /// together on a pool task. The token can only stop the task before it starts; once running,
    /// the build finishes and Switch discards the outcome.
    /// </summary>
    private async Task<SurfaceComputeResult> BuildMeshesAsync(Interaction3DSurface surface, CancellationToken ct)
    {
        PerformanceLogger.LogInfo("MxMyN3D: BuildMeshesAsync START");

        ImmutableList<NMMPoint> loadCases = _nmmPoints.CurrentPoints;
        GroupingCloud? cloud = CurrentCloud(loadCases);
        MxMyN3DRenderer.Settings settings = CurrentRenderSettings();
        var (model, meshes) = await Task.Run(() =>
        {
            using var __perf = PerformanceLogger.Time("MxMyN3D.BuildMeshes");
            var m = MxMyN3DRenderer.Build(surface, loadCases, cloud, settings);
            // The meshes are built with the model's own ZScale, so the surface and spheres match
            // in height.
            return (m, MxMyN3DMeshFactory.BuildSurfaceAndWireframe(surface, m.ZScale));
        }, ct);

        PerformanceLogger.LogInfo("MxMyN3D: BuildMeshesAsync END");
        return new SurfaceComputeResult(surface, model, meshes);
    }

    private void ApplySurfaceResult(SurfaceComputeResult result)
    {
        if (_disposed) return;

        using var __perf = PerformanceLogger.Time("MxMyN3D.ApplySurfaceResult");

        // The surface, both meshes and the render model are committed together from a single
        // result, so they always describe the same surface.
        _currentSurface   = result.Surface;
        SurfaceMesh    = result.Meshes.Surface;
        WireframeMesh  = result.Meshes.Wireframe;
        // This is called after the meshes are assigned, so the SurfaceChanged it raises already
        // sees the new meshes.
        ApplyRenderModel(result.RenderModel);
        StatusMessage  = "Ready";
        IsComputing    = false;
    }

    private void ClearSurfaceVisuals()
    {
        if (_disposed) return;

        using var __perf = PerformanceLogger.Time("MxMyN3D.ClearSurfaceVisuals");

        _currentSurface = null;
        SurfaceMesh = null;
        WireframeMesh = null;
        SliceConstantNMesh = null;
        SliceConstantMxMesh = null;
        SliceConstantMyMesh = null;
        ApplyRenderModel(MxMyN3DRenderModel.Empty);
        // The ray is cleared but keeps the last scale, so a later toggle replays a consistent
        // scale.
        ApplyRay(null, null, _rayZScale);
    }

    // Off-thread wrapper for MxMyN3DMeshFactory.BuildSliceTubes — three constant-
    // cut extractions plus three tube builds per refresh.
    private static async Task<MxMyN3DMeshFactory.SliceMeshes> BuildSliceMeshesAsync(
        Interaction3DSurface surface, LoadCombinationState loadCase, double zScale)
        => await Task.Run(() => MxMyN3DMeshFactory.BuildSliceTubes(
            SurfaceMeshCuts.AtConstantN(surface,  loadCase.N_kN),
            SurfaceMeshCuts.AtConstantMx(surface, loadCase.Mx_kNm),
            SurfaceMeshCuts.AtConstantMy(surface, loadCase.My_kNm),
            loadCase.N_kN, loadCase.Mx_kNm, loadCase.My_kNm, zScale));

    // Apply a slice-tick result on the UI thread: rebind the three mesh properties.
    // A null result (failed extraction, or no resolved load case) clears the slices.
    private void ApplySliceResult(MxMyN3DMeshFactory.SliceMeshes? result)
    {
        if (_disposed) return;

        // A null result sets all three slices to null together.
        SliceConstantNMesh  = result?.ConstantN;
        SliceConstantMxMesh = result?.ConstantMx;
        SliceConstantMyMesh = result?.ConstantMy;
        // The change is signalled even when nothing was built, so views drop stale tubes.
        _surfaceChangedSubject.OnNext(Unit.Default);
    }

    private void ApplyRay(UtilizationRay? ray, SelectedCaseBending? bending, double zScale)
    {
        // The scale and bending are stored so the IsRayVisible toggle can replay this call with
        // the same inputs.
        _rayZScale = zScale;
        _currentBending = bending;
        // The checked load point and the capacity point may be adjusted by the bending result; the
        // leg below exists only if both are present.
        CheckedLoadPoint = ray is not null
            ? CapacityMarkerProjection.LoadPoint(ray.LoadPoint, bending?.Result)
            : null;
        CapacityPoint = ray is null ? null : CapacityMarkerProjection.For(ray.SurfaceIntersection, bending);
        CapacityPointExplanation = CapacityMarkerProjection.Explanation(bending?.Result);
        CapacityColourRatio = CapacityMarkerProjection.ColourRatio(bending);
        RayLeg =
            CheckedLoadPoint is { } loadPoint &&
            CapacityPoint is { } capacityPoint
                ? CapacityMarkerProjection.Leg(loadPoint, capacityPoint, bending?.Result)
                : null;
        CurrentRay = ray;
        // Markers and the leg stay assigned when the ray is hidden; only the label is withheld.
        if (ray is null || !IsRayVisible || RayLeg is null)
        {
            RayLabel = null;
            return;
        }

        // A count-eligible bending overrides the ray's surface ratio — the label
        // reads the same number as the select-case status line.
        double rayRatio = bending?.Result.UtilizationRatio ?? ray.Ratio;
        var rayColor = UtilizationCalculator.GetUtilizationColor(
            rayRatio, _chart3DSettings.WarningThreshold, _chart3DSettings.FailureThreshold);
        // The line ends fall back to the raw ray points when the projection returned no marker,
        // and both are scaled with the same zScale.
        Media3D.Point3D rayStart = MxMyN3DSceneFactory.ToPoint3D(CheckedLoadPoint ?? ray.LoadPoint, zScale);
        Media3D.Point3D rayEnd   = MxMyN3DSceneFactory.ToPoint3D(CapacityPoint ?? ray.SurfaceIntersection, zScale);
        RayLabel = new RayLabelData(
            rayStart,
            rayEnd,
            LoadGroupingCopy.Eta(rayRatio),
            rayColor,
            10,
            MxMyN3DSceneFactory.ToRayLine(RayLeg, zScale));
    }

    // Views call this on show/hide so the pipelines gate with the tab.
    public void SetViewerVisible(bool visible)
    {
        // Combined with the popout flag by OR, so hiding the tab while a popout is open keeps the
        // pipelines running.
        _viewerVisible.OnNext(visible);
    }

    // Popouts change the visible tree without changing tab selection.
    public void SetPopoutOpen(bool open)
    {
        _popoutOpen.OnNext(open);
    }

    [ReactiveCommand]
    private void PopOut()
    {
        // Opens the MxMyN3D content in a popout through the service, passing no extra argument.
        _popoutWindowService.PopOut(PopoutContentType.MxMyN3D, null);
    }

    public event EventHandler? Disposed;

    public void Dispose()
    {
        if (_disposed) return;
        // Disposed is raised before the flag is set, so handlers run while the view model still
        // accepts commits.
        Disposed?.Invoke(this, EventArgs.Empty);
        _disposed = true;
        // `_subscriptions` holds every pipeline subscription; 3D meshes are transient.
        _subscriptions.Dispose();
    }

    // Latch-on, never reset: late chain callbacks from a cancelled FromAsync
    // tick must not commit visuals onto a disposed ViewModel.
    private volatile bool _disposed;
    /// <summary>
    /// Raised only from ApplyRenderModel and ApplySliceResult.
    /// </summary>
    private readonly Subject<Unit> _surfaceChangedSubject = new();
    /// <summary>
    /// Both visibility subjects start false, so no mesh build or bending demand happens until a
    /// view reports itself shown.
    /// </summary>
    private readonly BehaviorSubject<bool> _viewerVisible = new(false);
    private readonly BehaviorSubject<bool> _popoutOpen = new(false);

    /// <summary>
    /// The Reactive attribute generates a notifying property for each of these fields.
    /// </summary>
    [Reactive] private bool _isSurfaceVisible;
    [Reactive] private bool _isWireframeVisible;
    [Reactive] private bool _isSlicesVisible;
    [Reactive] private bool _isRayVisible;
    [Reactive] private bool _hasLoadCases;
    [Reactive] private bool _hasSlsContext;
    /// <summary>
    /// The ray is kept even while hidden, so the visibility toggle can replay it.
    /// </summary>
    [Reactive] private UtilizationRay? _currentRay;
    [Reactive] private RayLabelData? _rayLabel;

    /// <summary>
    /// Feeds both the render-model and ray pipelines, and is exposed as LoadCaseRefreshTriggered.
    /// </summary>
    private readonly Subject<Unit> _loadCaseRefreshTrigger = new();

    /// <summary>Backing field for SelectedLoadCase observable property.</summary>
    [ObservableAsProperty] private LoadCombinationState? _selectedLoadCase;
    /// <summary>
    /// IsComputing feeds the in-flight aggregate; IsInFlight is its combined result and drives the
    /// status line and the overlay.
    /// </summary>
    [Reactive] private bool _isComputing;
    [Reactive] private bool _isInFlight;
    [Reactive] private string? _statusMessage;
    [Reactive] private Interaction3DPoint? _capacityPoint;
    // Shared with the equal-eta sphere scan — see CapacityMarkerProjection.
    [Reactive] private InlineMathProse? _capacityPointExplanation;
    [Reactive] private double? _capacityColourRatio;
    [Reactive] private Interaction3DPoint? _checkedLoadPoint;
    /// <summary>
    /// This stays 0 until ApplyRay first runs and is not notifying, because it only feeds replays
    /// of the ray.
    /// </summary>
    private double _rayZScale;
    [Reactive] private LoadPathLeg? _rayLeg;
    private SelectedCaseBending? _currentBending;

    /// <summary>
    /// Carries a surface with the model and meshes built from it, so ApplySurfaceResult commits
    /// them as one unit.
    /// </summary>
    private sealed record SurfaceComputeResult(
        Interaction3DSurface Surface,
        MxMyN3DRenderModel RenderModel,
        MxMyN3DMeshFactory.SurfaceMeshes Meshes);

    /// <summary>
    /// Carries the ray step's outputs from the background thread to ApplyRay on the UI thread.
    /// </summary>
    private readonly record struct RayPipelineResult(UtilizationRay? Ray, SelectedCaseBending? Bending, double ZScale);
}
