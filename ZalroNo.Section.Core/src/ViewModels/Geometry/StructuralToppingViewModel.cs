using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;

using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;

using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The props pane's view of the section's structural topping — the cast-in-place layer
/// whose interface the shear check crosses — as <see cref="IStructuralToppingEditor"/>.
/// Each scalar the topping section edits is this view's projection of one
/// <see cref="ApplicationState"/> slice: the layer's presence, its thickness, its casting
/// age, its interface roughness (<see cref="InterfaceRoughness"/>), its grade and its
/// optional mesh. An unstated casting age or roughness is the slice's <c>null</c>,
/// surfaced through <see cref="CastingAgeIsUnstated"/> and <see cref="RoughnessIsUnstated"/>.
///
/// <para>
/// Raising <see cref="IsCast"/> adds the layer (the seed layer, or the one last removed),
/// lowering it drops the layer (<see cref="EditDescriptors.RemoveStructuralTopping"/>) and
/// remembers it. Thickness, casting age and the mesh dimensions move on
/// <see cref="DispatchMode.Throttled"/> so a typed value reaches the state once per settled
/// stroke; the checkboxes and roughness commit at once.
/// </para>
/// </summary>
public sealed class StructuralToppingViewModel : ReactiveObject, IStructuralToppingEditor, IDisposable
{
    private readonly ConcreteGradeCatalog _catalog;
    private readonly ScalarSliceBinder<ToppingSlice> _binder;

    // Every scalar the topping section edits, bound to the state through the shared
    // ScalarField spine: each computes its next value off the freshest state at the moment
    // of the write; the unstated castingAge/roughness surface as read-only projections of
    // the slice's null.
    private readonly ReadOnlyScalarField<bool> _isShown;
    private readonly ScalarField<bool> _isCast;
    private readonly ScalarField<double?> _thickness;
    private readonly ScalarField<double?> _castingAge;
    private readonly ReadOnlyScalarField<bool> _castingAgeIsUnstated;
    private readonly ScalarField<InterfaceRoughness?> _roughness;
    private readonly ReadOnlyScalarField<bool> _roughnessIsUnstated;
    private readonly ScalarField<bool> _hasMesh;
    private readonly ScalarField<double?> _meshDiameter;
    private readonly ScalarField<double?> _meshSpacing;
    private readonly ScalarField<double?> _meshCover;
    private readonly CompositeDisposable _subscriptions = new();

    // The layer last removed, so raising it again restores the user's thickness, casting
    // age, roughness and grade rather than the state's seeded defaults.
    private StructuralToppingState? _removed;

    // And the mesh within it, so raising the mesh again restores the user's wires.
    private ToppingMeshState? _removedMesh;

    /// <summary>
    /// Binds to the running <see cref="StateStore"/> and references the materials
    /// <paramref name="catalog"/> the grade picker reads from. <paramref name="scheduler"/>
    /// drives the throttled strokes on the UI thread (injected for tests, which don't always
    /// run under ReactiveUI's main-thread scheduler).
    /// </summary>
    public StructuralToppingViewModel(StateStore stateStore, ConcreteGradeCatalog catalog,
        IScheduler? scheduler = null)
    {
        ArgumentNullException.ThrowIfNull(stateStore);
        ArgumentNullException.ThrowIfNull(catalog);

        _catalog = catalog;
        // Falls back to ReactiveUI's main-thread scheduler when none is injected.
        var ui = scheduler ?? RxSchedulers.MainThreadScheduler;

        // Every field's apply step yields a slice; this folds that slice's topping back into the
        // geometry of the state being written.
        _binder = ScalarSliceBinder.For(stateStore, ToppingSlice.Of,
            static (state, slice) => state.WithGeometry(
                StructuralToppingOf.With(state.Geometry, slice.Topping)), this, ui);
        _subscriptions.Add(_binder);

        // Visibility comes from the state's geometry, never from this view.
        _isShown = _binder.ReadOnly("IsShown", static slice => slice.Takes);

        // Raising the layer stamps the seed layer of the seed grade — or, once a strike
        // removed it, restores that layer's every field; lowering it drops the layer.
        _isCast = _binder.Value("IsCast",
            static (_, cast) => cast
                ? EditDescriptors.AddStructuralTopping()
                : EditDescriptors.RemoveStructuralTopping(),
            DispatchMode.Immediate, static slice => slice.Topping is not null,
            (slice, cast) => slice with
            {
                Topping = cast ? _removed ?? StructuralToppingState.Seed(ConcreteState.SeedGrade) : null
            });

        // The apply step goes through Revised, which returns the slice unchanged when no layer
        // stands. So a throttled stroke that settles after the layer was struck writes nothing to
        // it.
        _thickness = _binder.Value("Thickness",
            static (_, to) => EditDescriptors.EditToppingThickness(to),
            DispatchMode.Throttled,
            static slice => slice.Topping?.Thickness_mm,
            static (slice, to) =>
                slice.Revised(t => t with { Thickness_mm = to!.Value }));

        _castingAge = _binder.Value("CastingAge",
            static (_, to) => EditDescriptors.EditToppingCastingAge(to),
            DispatchMode.Throttled,
            static slice => slice.Topping?.CastingAge_days,
            static (slice, to) =>
                slice.Revised(t => t with { CastingAge_days = to }));

        _castingAgeIsUnstated = _binder.ReadOnly("CastingAgeIsUnstated",
            static slice => slice.Topping is { CastingAge_days: null });

        // The roughness the shear check's tabulated interface values are entered by.
        _roughness = _binder.Value("Roughness",
            static (_, to) => EditDescriptors.SetInterfaceRoughness(StructuralToppingCopy.Of(to!.Value)),
            DispatchMode.Immediate,
            static slice => slice.Topping?.Roughness,
            static (slice, to) =>
                slice.Revised(t => t with { Roughness = to }));

        _roughnessIsUnstated = _binder.ReadOnly("RoughnessIsUnstated",
            static slice => slice.Topping is { Roughness: null });

        // The optional mesh inside the cast-in-place layer: raising it restores the wires
        // last removed, or the seed mesh.
        _hasMesh = _binder.Value("HasMesh",
            static (_, mesh) => mesh
                ? EditDescriptors.AddToppingMesh()
                : EditDescriptors.RemoveToppingMesh(),
            DispatchMode.Immediate, static slice => slice.Topping?.Mesh is not null,
            (slice, mesh) => slice.Revised(
                t => t with { Mesh = mesh ? _removedMesh ?? ToppingMeshState.Seed : null }));

        // RevisedMesh is a no-op unless both a layer and its mesh stand, so a late diameter stroke
        // after a strike changes nothing.
        _meshDiameter = _binder.Value("MeshDiameter",
            static (_, to) => EditDescriptors.EditToppingMeshDiameter(to),
            DispatchMode.Throttled,
            static slice => slice.Topping?.Mesh?.Diameter_mm,
            static (slice, to) =>
                slice.RevisedMesh(m => m with { Diameter_mm = to!.Value }));

        _meshSpacing = _binder.Value("MeshSpacing",
            static (_, to) => EditDescriptors.EditToppingMeshSpacing(to),
            DispatchMode.Throttled,
            static slice => slice.Topping?.Mesh?.Spacing_mm,
            static (slice, to) =>
                slice.RevisedMesh(m => m with { Spacing_mm = to!.Value }));

        _meshCover = _binder.Value("MeshCover",
            static (_, to) => EditDescriptors.EditToppingMeshCover(to),
            DispatchMode.Throttled,
            static slice => slice.Topping?.Mesh?.Cover_mm,
            static (slice, to) =>
                slice.RevisedMesh(m => m with { Cover_mm = to!.Value }));

        // The grade picker, seeded with the catalogue; it shows whatever the topping's grade
        // is now: a match selects its row, a clash clears the selection.
        GradePicker = new GradePickerViewModel(catalog)
        {
            OffersLibraryActions = false,
            OffersQuickAccess = false
        };
        _subscriptions.Add(GradePicker);

        GradePicker.GradeSelected += PickGrade;
        // Unhooks the handler when the view is disposed, so the picker stops calling PickGrade
        // afterwards.
        Disposable.Create(() => GradePicker.GradeSelected -= PickGrade)
            .DisposeWith(_subscriptions);

        // The picker follows the state's grade by name; a null name stands for no layer.
        // DistinctUntilChanged skips re-selection while the name is unchanged, and ObserveOn keeps
        // the picker's updates on the UI scheduler.
        _binder.Slice.Select(static slice => slice.Topping?.Grade.Name)
            .DistinctUntilChanged()
            .ObserveOn(ui)
            .Subscribe(GradePicker.ShowSelectedByName)
            .DisposeWith(_subscriptions);
    }

    /// <summary>The grade picker seated in this view.</summary>
    public GradePickerViewModel GradePicker { get; }

    /// <summary>
    /// Whether the hosting view shows the topping's input fields.
    /// </summary>
    public bool IsShown => _isShown.Value;

    /// <inheritdoc/>
    public bool IsCast
    {
        get => _isCast.Value;
        set
        {
            // Inert while the panel is hidden — the set reads back as its last-known state
            // rather than dispatching.
            if (IsShown is false)
            {
                // Raising the change without a dispatch makes the bound checkbox snap back to the
                // value the state holds.
                this.RaisePropertyChanged(nameof(IsCast));
                return;
            }

            // Remember the layer before a strike ends it, so it comes back whole.
            if (value is false)
                _removed = _binder.Current.Topping ?? _removed;

            // Runs only after the layer is captured above: the edit drops it from the state, and
            // capturing later would find nothing to remember. If a second strike finds no layer,
            // the earlier memory is kept.
            _isCast.Edit(value);
        }
    }

    /// <inheritdoc/>
    public double? Thickness
    {
        get => _thickness.Value;
        set
        {
            // Only a positive value dispatches. Null, zero, negatives and NaN (which fails > 0)
            // re-raise the change instead, so the field reads back the state's thickness. This
            // guard is what lets the apply step use to!.Value.
            if (value is { } mm && mm > 0)
                _thickness.Edit(value);
            else
                this.RaisePropertyChanged();
        }
    }

    /// <inheritdoc/>
    public double? CastingAge
    {
        get => _castingAge.Value;
        set
        {
            // A null never reaches the state from here. Once an age is stated, this property
            // cannot make it unstated again; only positive days dispatch.
            if (value is { } days && days > 0)
                _castingAge.Edit(value);
            else
                this.RaisePropertyChanged();
        }
    }

    /// <inheritdoc/>
    public bool OffersCastingAge => true;

    /// <summary>Never offered by this editor.</summary>
    public bool OffersDaysBeforeItActs => false;

    /// <summary>Never carries a value (see <see cref="OffersDaysBeforeItActs"/>).</summary>
    public double? DaysBeforeItActs
    {
        // Always reads null; a set only re-raises, so any input reads back empty.
        get => null;
        set => this.RaisePropertyChanged();
    }

    /// <inheritdoc/>
    public bool CastingAgeIsUnstated => _castingAgeIsUnstated.Value;

    /// <inheritdoc/>
    public InterfaceRoughness? Roughness
    {
        get => _roughness.Value;
        set
        {
            // Rejecting null keeps to!.Value in the roughness descriptor from meeting a null. As
            // with casting age, this property cannot return roughness to unstated.
            if (value is not null)
                _roughness.Edit(value);
            else
                this.RaisePropertyChanged();
        }
    }

    /// <inheritdoc/>
    public bool RoughnessIsUnstated => _roughnessIsUnstated.Value;

    /// <inheritdoc/>
    /// <remarks>Not offered by this editor.</remarks>
    public bool OffersLinksAcrossTheInterface => false;

    /// <inheritdoc/>
    /// <remarks>Never carries a value.</remarks>
    public bool LinksCrossTheInterface
    {
        get => false;
        // Any set re-raises, so the control reads back false.
        set => this.RaisePropertyChanged();
    }

    /// <inheritdoc/>
    public bool HasMesh
    {
        get => _hasMesh.Value;
        set
        {
            // Reachable only with the layer in place; remember the wires before a strike
            // ends them, so they come back whole.
            if (_binder.Current.Topping is not { } topping)
            {
                // With no layer there is no mesh to toggle, so the control is simply read back.
                this.RaisePropertyChanged();
                return;
            }

            if (value is false)
                _removedMesh = topping.Mesh ?? _removedMesh;

            // Runs after the mesh is captured above, for the same reason as IsCast. A repeated
            // strike with no mesh keeps the wires remembered earlier.
            _hasMesh.Edit(value);
        }
    }

    /// <inheritdoc/>
    public double? MeshDiameter
    {
        get => _meshDiameter.Value;
        set
        {
            if (value is { } diameter && diameter > 0)
                _meshDiameter.Edit(value);
            else
                this.RaisePropertyChanged();
        }
    }

    /// <inheritdoc/>
    public double? MeshSpacing
    {
        get => _meshSpacing.Value;
        set
        {
            if (value is { } spacing && spacing > 0)
                _meshSpacing.Edit(value);
            else
                this.RaisePropertyChanged();
        }
    }

    /// <inheritdoc/>
    public double? MeshCover
    {
        get => _meshCover.Value;
        set
        {
            // Cover may be zero, unlike diameter and spacing, which must be positive. Negatives
            // and NaN are rejected and read back.
            if (value is { } cover && cover >= 0)
                _meshCover.Edit(value);
            else
                this.RaisePropertyChanged();
        }
    }

    private void PickGrade(GradeChoice choice)
    {
        // With no layer, a pick has nothing to apply to and is ignored.
        if (_binder.Current.Topping is not { } topping)
            return;

        // An id the catalogue cannot resolve is dropped, and the picker's row is reset to the
        // state's grade.
        if (_catalog.Definition(choice.Id) is not { } definition)
        {
            // A grade the catalogue doesn't hold — show the state's own grade again.
            GradePicker.ShowSelectedByName(topping.Grade.Name);
            return;
        }

        // Picking the grade already held dispatches nothing.
        if (Equals(topping.Grade, definition.Grade))
            return;

        // The write recomputes the slice from the freshest state. If the layer vanished between
        // the pick and the dispatch, Revised leaves the geometry's topping as it stands.
        _binder.Dispatch(
            EditDescriptors.SetToppingConcrete(definition.Grade.Name),
            DispatchMode.Immediate,
            s => s.WithGeometry(StructuralToppingOf.With(s.Geometry,
                ToppingSlice.Of(s).Revised(t => t with { Grade = definition.Grade }).Topping)));
    }

    /// <summary>
    /// Disposes the binder, the picker, the handler hook and the grade subscription, in the order
    /// they were added.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();

    /// <summary>
    /// The view's slice of state — whether the topping is shown, and the topping itself
    /// (or <c>null</c> while there is none).
    /// </summary>
    private sealed record ToppingSlice(bool Takes, StructuralToppingState? Topping)
    {
        public static ToppingSlice Of(ApplicationState state) =>
            new(StructuralToppingOf.Takes(state.Geometry), StructuralToppingOf.Geometry(state.Geometry));

        /// <summary>This slice with its layer rewritten by <paramref name="revise"/>, where one stands.</summary>
        public ToppingSlice Revised(Func<StructuralToppingState, StructuralToppingState> revise) =>
            Topping is { } t ? this with { Topping = revise(t) } : this;

        /// <summary>
        /// This slice with its layer's mesh rewritten by <paramref name="revise"/>, where a
        /// layer and its mesh stand.
        /// </summary>
        public ToppingSlice RevisedMesh(Func<ToppingMeshState, ToppingMeshState> revise) =>
            Revised(t => t.Mesh is { } m ? t with { Mesh = revise(m) } : t);
    }
}
