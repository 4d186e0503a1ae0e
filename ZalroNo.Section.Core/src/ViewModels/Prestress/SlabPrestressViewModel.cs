/*
 * Edits the smeared strand layers of a slab's prestressing and derives per-metre totals from them.
 * Rows come from the state store's layer list through an editable binder, and row edits are
 * written back by replacing the item at the same index. Add and remove commands dispatch at once,
 * through the same WithLayers helper, so they need the layout to be smeared. Height, cover and
 * placement changes are pushed into the existing rows. Every child view model, subject, helper and
 * command goes into one CompositeDisposable, and Dispose releases them together.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.ViewModels.Slab;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

public partial class SlabPrestressViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Seed strand used by AddLayer. It is created at depth 0, and AddLayer then searches for a
    /// clear depth.
    /// </summary>
    private const double SeedArea_mm2 = 93;
    private const double SeedDiameter_mm = 12.5;
    private const double SeedSpacing_mm = 200;

    private readonly StateStore _stateStore;
    private readonly IScheduler _mainScheduler;
    private readonly CompositeDisposable _subscriptions = new();

    private readonly EditableProjectedRowsBinder<SlabPrestressLayer, SlabPrestressLayerViewModel> _binder;
    private readonly SlabPrestressLayerEditsViewModel _edits;
    public ReadOnlyObservableCollection<SlabPrestressLayerViewModel> Layers => _binder.Items;
    public IObservable<SlabLayerOverlapRejection> PlacementRejected => _edits.PlacementRejected;
    internal SlabPrestressLayerEditsViewModel Edits => _edits;
    /// <summary>
    /// Completed along with the other subscriptions on Dispose, because it is added to
    /// _subscriptions in the constructor.
    /// </summary>
    private readonly Subject<string> _addBlocked = new();
    public IObservable<string> AddBlocked => _addBlocked.AsObservable();

    [ObservableAsProperty] private double _totalAreaPerMetre;
    [ObservableAsProperty] private double _initialForcePerMetre;
    [ObservableAsProperty] private double _forceAtTransferPerMetre;
    [ObservableAsProperty] private double _forceFinalPerMetre;
    [ObservableAsProperty] private bool _hasEffectiveForces;
    [ObservableAsProperty] private int _layerCount;
    [ObservableAsProperty] private double _sectionHeightForPreview;
    [ObservableAsProperty] private string _placementValidationMessage = string.Empty;

    public ReactiveCommand<Unit, Unit> AddLayerCommand { get; }
    public ReactiveCommand<Guid, Unit> RemoveLayerCommand { get; }
    public SlabCoverViewModel Cover { get; }
    public PrestressPlacementFeedbackViewModel Placement { get; }

    public SlabPrestressViewModel(StateStore stateStore, ICoverAdequacyService coverAdequacyService,
        IReinforcementValidityProvider validityProvider, ICoordinateConventionSource conventionSource,
        IConcreteSectionProvider sectionProvider, IScheduler? scheduler = null)
    {
        _stateStore = stateStore;
        // An injected scheduler replaces both the main-thread scheduler here and the taskpool
        // scheduler passed to Placement, so everything then runs on that one scheduler.
        _mainScheduler = scheduler ?? RxSchedulers.MainThreadScheduler;

        _subscriptions.Add(_addBlocked);

        Cover = new SlabCoverViewModel(stateStore, coverAdequacyService, _mainScheduler, conventionSource);
        _subscriptions.Add(Cover);

        // The callbacks read the store's current state each time they run. This keeps the layer-id
        // set and strand kind current without a subscription.
        Placement = new PrestressPlacementFeedbackViewModel(validityProvider, conventionSource,
            () => LayersOf(_stateStore.CurrentState.Prestressing).Select(l => l.Id).ToHashSet(),
            () => ReinforcementOccupancy.StrandKind(_stateStore.CurrentState.Prestressing.System),
            scheduler ?? RxSchedulers.TaskpoolScheduler,
            PlacementDotVocabulary.SmearedLayers);
        _subscriptions.Add(Placement);

        // DistinctUntilChanged compares the list instances, so state changes that keep the same
        // layer list do not reach the rows or totals.
        var layers = _stateStore.State
            .Select<ApplicationState, IReadOnlyList<SlabPrestressLayer>>(state => LayersOf(state.Prestressing))
            .DistinctUntilChanged();
        var sectionHeight = _stateStore.State
            .Select(state => state.Geometry.OverallHeight)
            .DistinctUntilChanged();

        // Row view models are matched by layer Id. A row edit finds the layer's index in the
        // current state and swaps the updated layer into that slot. The trailing argument is
        // passed through as given.
        _binder = ProjectedRowsBinder.Editable<SlabPrestressLayer, SlabPrestressLayerViewModel>(
            row => row.Id, layers, layer => layer.Id,
            initial => SlabPrestressLayerViewModel.FromState(initial, SectionHeight(), owner: this),
            (vm, updated) => vm.UpdateFrom(updated, SectionHeight()),
            () => LayersOf(_stateStore.CurrentState.Prestressing),
            (edit, index, updated) => _stateStore.Dispatch(edit,
                s => s with
                {
                    Prestressing = WithLayers(s.Prestressing,
                        l => l.SetItem(index, updated)),
                }),
            25);
        _subscriptions.Add(_binder);

        // Must follow _binder's creation, since the edits view model receives the binder.
        _edits = new SlabPrestressLayerEditsViewModel(_stateStore, conventionSource, _binder, SectionHeight);
        _subscriptions.Add(_edits);

        // Depends on Layers, which reads _binder.Items, so it cannot run before the binder exists.
        Placement.DeliverTo(Layers, row => row.Id, (row, tooltip) => row.SetPlacementFault(tooltip))
            .DisposeWith(_subscriptions);
        _placementValidationMessageHelper = Placement.Dots
            .Select(result => result.GlobalMessage)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, x => x.PlacementValidationMessage)
            .DisposeWith(_subscriptions);

        // A height change alone does not change the layer list, so the binder would not refresh
        // the rows. Each row is rebuilt from its own state with the new height instead.
        sectionHeight.ObserveOn(_mainScheduler)
            .Subscribe(h =>
            {
                foreach (var row in Layers)
                    row.UpdateFrom(row.ToState(), h);
            })
            .DisposeWith(_subscriptions);

        // Each row is only told that the cover context changed. The rows' own values are left
        // untouched.
        Cover.CoverContextChanged
            .Subscribe(
                _ =>
                {
                    foreach (var row in Layers)
                        row.NotifyCoverChanged();
                })
            .DisposeWith(_subscriptions);

        var totalArea = layers.Select(layers => layers.Sum(l => l.ApPerMetre_mm2)).DistinctUntilChanged();
        _totalAreaPerMetreHelper = totalArea
            .ObserveOn(_mainScheduler)
            .ToProperty(this, x => x.TotalAreaPerMetre)
            .DisposeWith(_subscriptions);
        // The force is Ap × stress in mm²·MPa, which is newtons, divided by 1000 to give kN. For
        // example, 500 mm²/m at 1000 MPa gives 500 kN/m.
        _initialForcePerMetreHelper = layers.Select(layers => layers.Sum(l => l.ApPerMetre_mm2 * l.InitialStress_MPa) / 1000)
            .ObserveOn(_mainScheduler)
            .ToProperty(this, x => x.InitialForcePerMetre)
            .DisposeWith(_subscriptions);

        var prestressComputed = sectionProvider.Prestress;
        // Emits only after both the layer list and the computed prestress have produced a value.
        // After that it emits again whenever either one changes.
        var layersWithGhost = layers.CombineLatest(prestressComputed, (layers, computed) => (layers, ghost: computed.Ghost));

        _forceAtTransferPerMetreHelper = layersWithGhost
            .Select(t => SlabPrestressLayerEditsViewModel.PerMetreForce_kN(t.layers, t.ghost,
                chain => chain.SigmaPm0.Value))
            .ObserveOn(_mainScheduler)
            .ToProperty(this, x => x.ForceAtTransferPerMetre)
            .DisposeWith(_subscriptions);
        _forceFinalPerMetreHelper = layersWithGhost
            .Select(t => SlabPrestressLayerEditsViewModel.PerMetreForce_kN(t.layers, t.ghost,
                chain => chain.SigmaPmInfinity.Value))
            .ObserveOn(_mainScheduler)
            .ToProperty(this, x => x.ForceFinalPerMetre)
            .DisposeWith(_subscriptions);
        // False while the computed Ghost is null or has no losses.
        _hasEffectiveForcesHelper = prestressComputed.Select(c => c.Ghost?.Losses is not null)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .ToProperty(this, x => x.HasEffectiveForces)
            .DisposeWith(_subscriptions);

        _layerCountHelper = layers.Select(layers => layers.Count).ObserveOn(_mainScheduler).ToProperty(this, x => x.LayerCount)
            .DisposeWith(_subscriptions);
        _sectionHeightForPreviewHelper = sectionHeight.ObserveOn(_mainScheduler).ToProperty(this, x => x.SectionHeightForPreview).DisposeWith(_subscriptions);

        AddLayerCommand = ReactiveCommand.Create(AddLayer);
        RemoveLayerCommand = ReactiveCommand.Create<Guid>(RemoveLayer);

        _subscriptions.Add(AddLayerCommand);
        _subscriptions.Add(RemoveLayerCommand);
    }

    /// <summary>
    /// Reads the current state rather than the stream, so rows created or updated by the binder use
    /// the height in effect at that moment.
    /// </summary>
    private double SectionHeight() => _stateStore.CurrentState.Geometry.OverallHeight;

    /// <summary>
    /// Any layout other than SmearedSlabStrands reads as an empty list, but WithLayers throws for
    /// such layouts rather than writing to them.
    /// </summary>
    internal static ImmutableList<SlabPrestressLayer> LayersOf(PrestressingState ps) =>
        ps.Layout is SmearedSlabStrands s ? s.Layers : ImmutableList<SlabPrestressLayer>.Empty;

    internal static PrestressingState WithLayers(PrestressingState ps,
        Func<ImmutableList<SlabPrestressLayer>, ImmutableList<SlabPrestressLayer>> transform) =>
        ps.Layout switch
        {
            SmearedSlabStrands s => ps with { Layout = s with { Layers = transform(s.Layers) } },
            DiscreteStrands => throw new UnreachableException(
                $"{nameof(SlabPrestressViewModel)}.WithLayers was reached with a discrete strand layout - this editor is slab-only, and RememberedLayout should have restored a smeared layout before this VM's edit commands could run."
            ),
            _ => throw new UnreachableException(
                $"{ps.Layout.GetType().Name} is a prestress layout with no {nameof(WithLayers)} arm."
            ),
        };

    /// <summary>
    /// Builds the seed layer with the state's default initial stress. The specified strand cover
    /// for the exposure class, national annex and strand system sets the shallowest allowed strand
    /// centre, which is cover plus half the footprint height. The other arguments are the existing
    /// layers, the slab reinforcement as obstacles, the section width and height, and the render
    /// outline. If no depth fits, only AddBlocked fires and the state stays unchanged.
    /// </summary>
    private void AddLayer()
    {
        var state = _stateStore.CurrentState;
        var current = LayersOf(state.Prestressing);
        var annex = state.DesignCode.CreateDesignCode().NationalAnnex;
        var cover = CoverAdequacyService.GetSpecifiedStrandCover_mm(state.ExposureClassParameters, annex,
            state.Prestressing.System, SeedDiameter_mm);
        // Item1 of the footprint is used as the strand's vertical size. It also sets the spacing
        // argument of tendonHeight + 20.
        var tendonHeight = ReinforcementOccupancy.StrandFootprint(state.Prestressing.System, SeedDiameter_mm).Item1;
        var layer = SlabPrestressLayer.Create(SeedArea_mm2, SeedDiameter_mm, SeedSpacing_mm, 0) with
        {
            InitialStress_MPa = state.Prestressing.DefaultInitialStress_MPa,
        };

        var candidate = SlabLayerPlacement.FindFreeDepth(
            SlabLayerCover.Obstacles(
                SlabLayerCover.PieceOf(layer, state.Prestressing.System),
                current, state.SlabReinforcement.Layers, state.Prestressing.System),
            tendonHeight, state.Geometry.OverallWidth, state.Geometry.OverallHeight,
            SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon,
            cover + tendonHeight / 2, tendonHeight + 20);
        if (candidate is null)
        {
            _addBlocked.OnNext("No clear space to add a strand layer");

            return;
        }

        // Only the depth found by the search differs from the seed layer. The layer is appended to
        // the end of the list.
        var finalLayer = layer with { Depth_Y_mm = candidate.Value };
        _stateStore.DispatchImmediate(EditDescriptors.AddSlabStrandLayer(),
            s => s with
            {
                Prestressing = WithLayers(s.Prestressing, layers => layers.Add(finalLayer)),
            });
    }

    /// <summary>
    /// An id that matches no layer removes nothing, but an edit is still dispatched.
    /// </summary>
    private void RemoveLayer(Guid id) =>
        _stateStore.DispatchImmediate(EditDescriptors.RemoveSlabStrandLayer(),
            s => s with
            {
                Prestressing = WithLayers(s.Prestressing, l => l.RemoveAll(row => row.Id == id)),
            });

    /// <summary>
    /// Disposes the binder, edits, Cover, Placement, the AddBlocked subject, every property helper
    /// and both commands, since all were added to _subscriptions.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
