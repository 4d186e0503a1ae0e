/*
 * Keeps a slab's reinforcement layers in step with the shared immutable application state and
 * turns user edits into dispatched state changes. The constructor derives streams from
 * StateStore.State (layers, section height, the region flag and design-check results) and binds
 * them to row view models and read-only properties, moving them onto the main thread first. Row
 * edits pass through guard methods that check concrete placement, clear bar gap, bar-count ceiling
 * and distance to other layers. A failed check notifies the row and raises OverlapRejected; a
 * passing edit is written back through the binder. Add and remove dispatch immediately, and
 * Dispose tears down every subscription, the cover view model and both subjects.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Slab;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.UI.Models;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using UnitsNet;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

public partial class SlabReinforcementViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Used to turn area per metre into a weight per area.
    /// </summary>
    private const double SteelDensity_kg_m3 = 7850.0;
    /// <summary>
    /// Diameter and spacing given to every layer created by AddLayer; the diameter also sizes the
    /// nominal cover and the free-depth search.
    /// </summary>
    private const double SeedDiameter_mm = 16.0;
    private const double SeedSpacing_mm = 200.0;

    private readonly CompositeDisposable _subscriptions = new();
    private readonly StateStore _stateStore;
    private readonly EditableProjectedRowsBinder<SlabReinforcementLayer, SlabReinforcementLayerViewModel> _binder;
    private readonly ICoverAdequacyService _coverAdequacyService;
    private readonly IDesignCheckRunProvider _designCheckRunProvider;
    private readonly ICoordinateConventionSource _conventionSource;
    /// <summary>
    /// Slack allowed when comparing the clear bar gap with the minimum clearance, so a gap that
    /// falls short only by rounding still passes.
    /// </summary>
    private const double OverlapTolerance_mm = 0.000001;
    /// <summary>
    /// Emits one rejection per refused layer edit, carrying the layer id, the edited field and a
    /// message; completed and disposed with the view model.
    /// </summary>
    private readonly Subject<SlabLayerOverlapRejection> _overlapRejected = new();
    /// <summary>
    /// Emits a message when AddLayer finds no free depth for a new layer.
    /// </summary>
    private readonly Subject<string> _addBlocked = new();

    public IObservable<SlabLayerOverlapRejection> OverlapRejected => _overlapRejected.AsObservable();

    public IObservable<string> AddBlocked => _addBlocked.AsObservable();

    public ReadOnlyObservableCollection<SlabReinforcementLayerViewModel> Layers => _binder.Items;

    public ReactiveCommand<Unit, Unit> AddLayerCommand { get; }

    public ReactiveCommand<Guid, Unit> RemoveLayerCommand { get; }

    public ZalroNo.Section.Core.ViewModels.Slab.SlabCoverViewModel Cover { get; }

    public ReactiveCommand<Unit, Unit> FixCoverCommand => Cover.FixCoverCommand;

    [ObservableAsProperty]
    private double _totalAreaPerMetre;

    [ObservableAsProperty]
    private string _reinforcementRatioText = "";

    [ObservableAsProperty]
    private PopupContent _reinforcementRatioPopupContent = PopupContent.Empty;

    [ObservableAsProperty]
    private double _steelWeightPerArea;

    [ObservableAsProperty]
    private int _layerCount;

    [ObservableAsProperty]
    private IReadOnlyList<DetailingCheckDisplay> _detailingChecks = Array.Empty<DetailingCheckDisplay>();

    [Reactive] private bool _maxMomentOrConcentratedLoadRegion = true;

    public SlabReinforcementViewModel(
        StateStore stateStore,
        IDesignCheckRunProvider designCheckRunProvider,
        ICoordinateConventionSource conventionSource,
        ICoverAdequacyService coverAdequacyService)
    {
        _stateStore = stateStore;
        _coverAdequacyService = coverAdequacyService;

        _designCheckRunProvider = designCheckRunProvider;
        _conventionSource = conventionSource;

        // The cover view model is created here and added to _subscriptions, so disposing this view
        // model disposes it too.
        Cover = new ZalroNo.Section.Core.ViewModels.Slab.SlabCoverViewModel(stateStore, coverAdequacyService, RxSchedulers.MainThreadScheduler, conventionSource);
        _subscriptions.Add(Cover);
        _subscriptions.Add(_overlapRejected);
        _subscriptions.Add(_addBlocked);

        var slabReinforcement = _stateStore.State
            .Select(s => s.SlabReinforcement)
            .DistinctUntilChanged();

        var overallHeight = _stateStore.State
            .Select(s => s.Geometry.OverallHeight)
            .DistinctUntilChanged();

        // The binder keys rows by layer Id, builds a row for each new layer at the current height
        // and updates existing rows in place. It reads the live layer list when writing, then
        // dispatches an edit that replaces only the item at the row's index, so the other layers
        // keep their identity.
        _binder = ProjectedRowsBinder.Editable<SlabReinforcementLayer, SlabReinforcementLayerViewModel>(
            row => row.Id,
            slabReinforcement.Select(s => s.Layers).DistinctUntilChanged(),
            layer => layer.Id,
            initial => SlabReinforcementLayerViewModel.FromState(initial, SectionHeight(), this),
            (vm, updated) => vm.UpdateFrom(updated, SectionHeight()),
            () => _stateStore.CurrentState.SlabReinforcement.Layers,
            (edit, index, updated) => _stateStore.Dispatch(
                edit,
                s => s with
                {
                    SlabReinforcement = s.SlabReinforcement with
                    {
                        Layers = s.SlabReinforcement.Layers.SetItem(index, updated),
                    },
                }));
        _subscriptions.Add(_binder);

        // A height change alone leaves the layer list unchanged, so rows are re-projected here
        // from their own state with the new height; otherwise face-relative values such as cover
        // would be stale.
        _subscriptions.Add(overallHeight.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(h =>
        {
            foreach (var row in Layers)
            {
                row.UpdateFrom(row.ToState(), h);
            }
        }));

        // Buffer(2, 1) pairs each height with the one before it; the first single-item window is
        // dropped. For each layer the face is worked out at both heights, and the count of layers
        // that switch face goes into the cover message. For example, if the height goes from 300
        // to 200 and a layer at depth 160 was nearer one face before and the other after, the
        // count is 1. No message is set when the count is zero.
        _subscriptions.Add(overallHeight
            .Buffer(2, 1)
            .Where(window => window.Count == 2)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(window =>
            {
                var previousHeight = window[0];
                var currentHeight = window[1];
                var previousFaces = _stateStore.CurrentState.SlabReinforcement.Layers
                    .Select(layer => SlabReinforcementLayerProjection.FaceOf(layer.Depth_Y_mm, previousHeight));
                var currentFaces = _stateStore.CurrentState.SlabReinforcement.Layers
                    .Select(layer => SlabReinforcementLayerProjection.FaceOf(layer.Depth_Y_mm, currentHeight));
                var readsFromTheOtherFace = previousFaces.Zip(currentFaces).Count(faces => faces.First != faces.Second);
                if (readsFromTheOtherFace > 0)
                {
                    Cover!.CoverMessage = ReinforcementCoverStrings.LayersNowReadFromTheOtherFace(readsFromTheOtherFace);
                }
            }));

        var reinforcementSums = slabReinforcement
            .CombineLatest(overallHeight, (slab, h) => (Slab: slab, Height: h))
            .ObserveOn(RxSchedulers.MainThreadScheduler);

        _totalAreaPerMetreHelper = reinforcementSums
            .Select(t => t.Slab.TotalAreaPerMetre_mm2)
            .ToProperty(this, x => x.TotalAreaPerMetre)
            .DisposeWith(_subscriptions);

        // Replay(1).RefCount shares one ratio calculation between the text and the popup
        // properties and gives a late subscriber the latest value.
        var reinforcementRatio = reinforcementSums
            .Select(t => ReinforcementPopupBuilder.SlabRatio(t.Slab.TotalAreaPerMetre_mm2, t.Height))
            .Replay(1).RefCount();

        _reinforcementRatioTextHelper = reinforcementRatio
            .Select(ReinforcementPopupBuilder.RatioText)
            .ToProperty(this, x => x.ReinforcementRatioText)
            .DisposeWith(_subscriptions);

        _reinforcementRatioPopupContentHelper = reinforcementRatio
            .Select(rho => ReinforcementPopupBuilder.BuildRatio(rho, null))
            .ToProperty(this, x => x.ReinforcementRatioPopupContent)
            .DisposeWith(_subscriptions);

        _steelWeightPerAreaHelper = reinforcementSums
            .Select(t => t.Slab.TotalAreaPerMetre_mm2 * OverlapTolerance_mm * SteelDensity_kg_m3)
            .ToProperty(this, x => x.SteelWeightPerArea)
            .DisposeWith(_subscriptions);

        _layerCountHelper = slabReinforcement
            .Select(s => s.Layers.Count)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.LayerCount)
            .DisposeWith(_subscriptions);

        // Bundles every state part the detailing rows read, so any change to them recomputes the
        // rows even when the check results have not changed.
        var stateWithRegion = _stateStore.State
            .Select(s => (s.SlabReinforcement, s.Geometry, s.ExposureClassParameters, s.DesignCode))
            .DistinctUntilChanged();

        // The combined stream keeps only the latest design-check run; the rows themselves are
        // built from CurrentState at the time of computing, not from the tuple that triggered
        // them.
        _detailingChecksHelper = stateWithRegion
            .CombineLatest(
                _designCheckRunProvider.Results.Select(c => c.Ghost).DistinctUntilChanged(),
                (_, run) => run)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(run => ComputeDetailingChecks(_stateStore.CurrentState, run))
            .ToProperty(this, x => x.DetailingChecks)
            .DisposeWith(_subscriptions);

        Cover?.CoverContextChanged
            .Subscribe(_ =>
            {
                // Rows read cover-dependent values, so each is told to refresh when the cover
                // context changes.
                foreach (var row in Layers) row.NotifyCoverChanged();
            })
            .DisposeWith(_subscriptions);

        AddLayerCommand = ReactiveCommand.Create(AddLayer);
        RemoveLayerCommand = ReactiveCommand.Create<Guid>(RemoveLayer);
        AddLayerCommand.DisposeWith(_subscriptions);
        RemoveLayerCommand.DisposeWith(_subscriptions);

        // Mirrors the stored region flag into the bindable property. The next subscription then
        // sees a value equal to the state and SetRegionFlag returns early, so no dispatch loop
        // forms.
        _stateStore.State
            .Select(s => s.DesignCheckSettings.MaxMomentOrConcentratedLoadRegion)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(region => MaxMomentOrConcentratedLoadRegion = region)
            .DisposeWith(_subscriptions);

        // Skip(1) ignores the value present at subscription time, so only later changes are
        // written to state.
        this.WhenAnyValue(x => x.MaxMomentOrConcentratedLoadRegion)
            .Skip(1)
            .DistinctUntilChanged()
            .Subscribe(SetRegionFlag)
            .DisposeWith(_subscriptions);
    }
    
    /// <summary>
    /// Writes the region flag to state only when it differs from the stored value. If the immediate
    /// dispatch reports failure, the property is set back to the stored value so the toggle does
    /// not show a setting that was not applied.
    /// </summary>
    private void SetRegionFlag(bool region)
    {
        var current = _stateStore.CurrentState.DesignCheckSettings.MaxMomentOrConcentratedLoadRegion;
        if (current == region) return;
        if (!_stateStore.DispatchImmediate(
                EditDescriptors.SwitchMaxMomentRegion(region),
                s => s with
                {
                    DesignCheckSettings = s.DesignCheckSettings with { MaxMomentOrConcentratedLoadRegion = region },
                }))
            MaxMomentOrConcentratedLoadRegion = current;
    }

    private double SectionHeight() => _stateStore.CurrentState.Geometry.OverallHeight;

    internal string CurrentSteelGrade => _stateStore.CurrentState.SlabReinforcement.DefaultSteelGrade;

    /// <summary>
    /// Diameter, depth and cover edits can move a bar relative to the concrete, so they go through
    /// the placement guard. A change smaller than 1e-9 mm returns the same layer, which the overlap
    /// guard treats as no edit.
    /// </summary>
    internal void EditLayerDiameter(Guid id, double diameter) => EditLayerGuardingPlacement(EditDescriptors.EditSlabLayerDiameter(), id, nameof(SlabReinforcementLayerViewModel.DiameterText),
        layer => Math.Abs(layer.Diameter_mm - diameter) < 1e-9
            ? layer
            : SlabReinforcementLayerProjection.WithDiameter(layer, diameter, SectionHeight()));

    /// <summary>
    /// Spacing leaves depth and diameter unchanged, so only the overlap guard runs.
    /// </summary>
    internal void EditLayerSpacing(Guid id, double spacing) => EditLayerGuardingOverlap(EditDescriptors.EditSlabLayerSpacing(), id, "Spacing",
        layer => Math.Abs(layer.Spacing_mm - spacing) < 1e-9 ? layer : layer with { Spacing_mm = spacing });

    internal void EditLayerDepth(Guid id, double depth) => EditLayerGuardingPlacement(EditDescriptors.EditSlabLayerDepth(), id, "Depth",
        layer => Math.Abs(layer.Depth_Y_mm - depth) < 1e-9
            ? layer
            : SlabReinforcementLayerProjection.WithDepth(layer, depth));

    /// <summary>
    /// A cover value is converted to a depth at the current height; the edit counts as a change
    /// only if that depth moves by at least 1e-9 mm.
    /// </summary>
    internal void EditLayerCover(Guid id, double cover) => EditLayerGuardingPlacement(EditDescriptors.EditSlabLayerCover(), id, "Cover",
        layer =>
        {
            var atNewDepth = SlabReinforcementLayerProjection.WithCover(layer, cover, SectionHeight());
            return Math.Abs(atNewDepth.Depth_Y_mm - layer.Depth_Y_mm) < 1e-9 ? layer : atNewDepth;
        });

    /// <summary>
    /// Rejects the edit if the transformed bar conflicts with the concrete outline at the current
    /// width. If it fits, it hands the same transform to the overlap guard, which reads the state
    /// and applies the transform again.
    /// </summary>
    private void EditLayerGuardingPlacement(
        EditDescriptor edit,
        Guid id,
        string editedField,
        Func<SlabReinforcementLayer, SlabReinforcementLayer> transform)
    {
        var state = _stateStore.CurrentState;
        var layers = state.SlabReinforcement.Layers;
        var index = layers.FindIndex(l => l.Id == id);
        // An id no longer in the state, for example a row from a removed layer, is ignored.
        if (index < 0) return;

        var candidate = transform(layers[index]);

        var problem = SlabLayerPlacement.ConcreteProblem(
            candidate.Depth_Y_mm,
            candidate.Diameter_mm,
            state.Geometry.OverallWidth,
            SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon);
        if (problem.HasValue)
        {
            Layers.FirstOrDefault(r => r.Id == id)?.NotifyEditRejected(editedField);
            _overlapRejected.OnNext(new SlabLayerOverlapRejection(id, editedField, ReinforcementValidationStrings.ForCause(problem.Value)));
            return;
        }

        EditLayerGuardingOverlap(edit, id, editedField, transform);
    }

    private void EditLayerGuardingOverlap(
        EditDescriptor edit,
        Guid id,
        string editedField,
        Func<SlabReinforcementLayer, SlabReinforcementLayer> transform)
    {
        var layers = _stateStore.CurrentState.SlabReinforcement.Layers;
        var index = layers.FindIndex(l => l.Id == id);
        if (index < 0) return;

        var original = layers[index];
        var candidate = transform(original);
        // Layer equality here is by value, so an edit that produces the same values dispatches
        // nothing and raises no rejection.
        if (candidate == original) return;

        // Clear gap is spacing minus diameter. With spacing 200 and diameter 16 the gap is 184 mm,
        // which passes whenever it is at least the minimum clearance less the slack.
        if (candidate.Spacing_mm - candidate.Diameter_mm < PlacementEnvironment.MinimumClearance_mm - OverlapTolerance_mm)
        {
            Layers.FirstOrDefault(r => r.Id == id)?.NotifyEditRejected(editedField);
            _overlapRejected.OnNext(
                new SlabLayerOverlapRejection(id, editedField, ReinforcementValidationStrings.SlabBarSpacingBelowClearance));
            return;
        }

        var slabWidth = _stateStore.CurrentState.Geometry.OverallWidth;
        // Wide slabs with close spacing give too many representative bars; the message reports the
        // count the candidate spacing would produce.
        if (SlabRepresentativeBars.ExceedsCeiling(candidate.Spacing_mm, slabWidth))
        {
            Layers.FirstOrDefault(r => r.Id == id)?.NotifyEditRejected(editedField);
            _overlapRejected.OnNext(new SlabLayerOverlapRejection(
                id,
                editedField,
                ReinforcementValidationStrings.SlabBarCountAboveCeiling(SlabRepresentativeBars.CountFor(candidate.Spacing_mm, slabWidth))));
            return;
        }

        // The candidate is tested against every other layer; its own entry is skipped by index so
        // it cannot conflict with its old position. The message reports the depth of the
        // conflicting layer in the current coordinate convention.
        var candidateDisk = LayerDisk(candidate);
        var conflict = SlabLayerPlacement.ClearanceConflict(
            candidateDisk,
            layers.Where((_, i) => i != index).Select(LayerDisk));
        if (conflict.HasValue)
        {
            Layers.FirstOrDefault(r => r.Id == id)?.NotifyEditRejected(editedField);
            _overlapRejected.OnNext(
                new SlabLayerOverlapRejection(
                    id,
                    editedField,
                    ReinforcementValidationStrings.SlabLayerTooClose(_conventionSource.Current, conflict.Value.Y_mm)));
            return;
        }

        // Only reached after all checks pass; the binder's write-back replaces the layer at its
        // index in a single dispatch.
        _binder.UpdateRow(edit, id, _ => candidate);
    }

    private static OccupancyDisk LayerDisk(SlabReinforcementLayer layer) =>
        SlabLayerPlacement.DiskAt(layer.Id, layer.Depth_Y_mm, layer.Diameter_mm);

    private void AddLayer()
    {
        var state = _stateStore.CurrentState;
        var h = state.Geometry.OverallHeight;
        var designCode = state.DesignCode.CreateDesignCode();

        var layers = state.SlabReinforcement.Layers;

        var nominalCoverOfNewBar = CoverAdequacyService.GetSpecifiedNominalCover_mm(
            state.ExposureClassParameters,
            designCode.NationalAnnex,
            SeedDiameter_mm);

        // A new layer goes to the face that currently has fewer layers. With one top and two other
        // layers, 1 < 2 picks the top. With no layers, 0 < 0 is false and the bottom is picked.
        var topFaceCount = layers.Count(l => SlabReinforcementLayerProjection.FaceOf(l.Depth_Y_mm, h) == SlabFace.Top);
        var referencesTopFace = topFaceCount < layers.Count - topFaceCount;

        const double overlapTolerance = 36.0;
        // With height 250 and nominal cover 25, a top placement starts at depth 250 − 25 − 8 = 217
        // and searches downward in 36 mm steps. A bottom placement starts at 33 and searches
        // upward.
        var desiredDepth = referencesTopFace ? h - nominalCoverOfNewBar - 8.0 : nominalCoverOfNewBar + 8.0;
        var step = referencesTopFace ? -overlapTolerance : overlapTolerance;

        // Every existing layer is passed as an occupied disk, so the search avoids all of them.
        var occupied = new List<OccupancyDisk>();
        occupied.AddRange(layers.Select(LayerDisk));
        var geometry = SectionGeometryBuilder.BuildRenderOutline(state);
        var depth = SlabLayerPlacement.FindFreeDepth(occupied, SeedDiameter_mm, state.Geometry.OverallWidth, h, geometry?.Polygon, desiredDepth, step);

        // A null depth means the search found no clear position inside the section; nothing is
        // dispatched.
        if (depth is null)
        {
            _addBlocked.OnNext("No clear space to add a layer");
            return;
        }

        var layer = SlabReinforcementLayer.Create(SeedDiameter_mm, SeedSpacing_mm, depth.Value);
        _stateStore.DispatchImmediate(
            EditDescriptors.AddSlabLayer(),
            s => s with { SlabReinforcement = s.SlabReinforcement.AddLayer(layer) });
    }

    private void RemoveLayer(Guid id)
    {
        // The last remaining layer cannot be removed, so a slab always keeps at least one layer
        // once it has one.
        if (_stateStore.CurrentState.SlabReinforcement.Layers.Count <= 1)
            return;

        _stateStore.DispatchImmediate(
            EditDescriptors.RemoveSlabLayer(),
            s => s with { SlabReinforcement = s.SlabReinforcement.RemoveLayer(id) });
    }

    public void Dispose() => _subscriptions.Dispose();

    /// <summary>
    /// Builds the detailing rows in a fixed order: minimum reinforcement, minimum clear spacing,
    /// maximum spacing, then cover. Each check row is added only if the run has a result for it,
    /// but the cover row is always added. With no layers the list is empty and even the cover row
    /// is left out.
    /// </summary>
    private IReadOnlyList<DetailingCheckDisplay> ComputeDetailingChecks(ApplicationState state, DesignCheckRun? run)
    {
        var keys = new List<DetailingCheckDisplay>();

        if (state.SlabReinforcement.Layers.Count == 0) return keys;

        var min = run?.Rich.MinReinforcement;
        if (min != null)
        {
            keys.Add(DetailingCheckRowProjection.MinimumReinforcement(min));
        }

        // Only the first bar-spacing result that has a verdict is used. A warning whose analysis
        // stopped becomes a could-not-be-checked row; otherwise a row is built only when the popup
        // carries the measured spacing values.
        var barSpacing = run?.Results.FirstOrDefault(
            r => r.CheckType == DesignCheckType.DetailingBarSpacing && DesignCheckNarrativeProjection.HasVerdict(r.Status));
        if (barSpacing is { Status: DesignCheckStatus.Warning, Unanswered: Unanswered.AnalysisStopped })
        {
            keys.Add(DetailingCheckRowProjection.CouldNotBeChecked("Minimum clear spacing", "EC2 §8.2(2)", barSpacing));
        }
        else if (barSpacing?.Popup is MinimumBarSpacingResult spacingPopup)
        {
            var provided = spacingPopup.S_provided!.Value.Millimeters;
            var required = spacingPopup.S_min!.Value.Millimeters;
            var compliant = barSpacing.Status == DesignCheckStatus.Pass;
            keys.Add(new DetailingCheckDisplay(
                "Minimum clear spacing",
                "EC2 §8.2(2)",
                [
                    CheckDetailSegment.Latex(@"s_{\mathrm{clear}}"),
                    CheckDetailSegment.Text(FormattableString.Invariant($@" = {provided:F0} mm {(compliant ? "≥" : "<")} ")),
                    CheckDetailSegment.Latex(@"s_{\mathrm{min}}"),
                    CheckDetailSegment.Text(FormattableString.Invariant($@" = {required:F0} mm")),
                ],
                DetailingCheckVerdicts.Of(compliant)));
        }

        var maxSpacing = run?.Results.FirstOrDefault(
            r => r.CheckType == DesignCheckType.DetailingSlabMaxSpacing && DesignCheckNarrativeProjection.HasVerdict(r.Status));
        if (maxSpacing is { Status: DesignCheckStatus.Warning, Unanswered: Unanswered.AnalysisStopped })
        {
            keys.Add(DetailingCheckRowProjection.CouldNotBeChecked("Maximum bar spacing", "EC2 §9.3.1.1(3)", maxSpacing));
        }
        else if (maxSpacing != null)
        {
            // Layers is non-empty here, so Max cannot throw. The governing spacing is the widest
            // across all layers.
            var s = state.SlabReinforcement.Layers.Max(l => l.Spacing_mm);
            // The limit is recovered from the utilization ratio. For example, spacing 200 with a
            // ratio of 0.8 gives a limit of 250 mm. A zero ratio or an unbounded utilization shows
            // a limit of 0.
            var limit = maxSpacing.Utilization switch
            {
                RowUtilization.Measured m when m.Ratio > 0 => s / m.Ratio,
                RowUtilization.Measured or RowUtilization.Unbounded => 0.0,
            };
            var compliant = maxSpacing.Status == DesignCheckStatus.Pass;
            // This is the only row that shows the region toggle, since the maximum spacing depends
            // on that setting.
            keys.Add(new DetailingCheckDisplay(
                "Maximum bar spacing",
                "EC2 §9.3.1.1(3)",
                [
                    CheckDetailSegment.Latex("s"), CheckDetailSegment.Text(FormattableString.Invariant($@" = {s:F0} mm {(compliant ? "≤" : ">")} ")),
                    CheckDetailSegment.Latex(@"s_{\mathrm{max,slabs}}"), CheckDetailSegment.Text(FormattableString.Invariant($@" = {limit:F0} mm")),
                ],
                DetailingCheckVerdicts.Of(compliant)) { ShowRegionToggle = true });
        }

        // The cover row comes from the cover service's current result, not from the design-check
        // run.
        keys.Add(CoverAdequacyDisplay.Compute(_coverAdequacyService.Current).Row);

        return keys;
    }

}
