using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// An editable design force. Every field is a <see cref="ScalarField{T}"/>
/// whose commit writes the load combination's force row.
///
/// Direct-force bookkeeping combinations are the only combinations that
/// carry their own demand — for everything else the demand is derived
/// from the basic loads, so there is nothing to type into.
/// </summary>
public sealed class CalculationForceViewModel : ReactiveUI.ReactiveObject, IDisposable
{
    private readonly Guid _id;
    private readonly Forces _evaluated;
    private readonly ScalarSliceBinder<LoadCombinationsState> _binder;
    private readonly ScalarField<double> _n;
    private readonly ScalarField<double> _mx;
    private readonly ScalarField<double> _my;
    private readonly ScalarField<double> _vx;
    private readonly ScalarField<double> _vy;
    private readonly ScalarField<double> _t;

    private CalculationForceViewModel(StateStore store, LoadCombinationState combination,
        CoordinateConvention convention)
    {
        _id = combination.Id;
        // Kept as the displayed fallback once the combination is deleted or stops being
        // direct-force.
        _evaluated = combination.CachedForces;

        Name = combination.Name;
        // Fixed at construction; it does not follow later changes to the combination.
        CanEdit = combination.IsDirectForce;
        DisplayAxes axes = DisplayAxes.For(convention);
        Horizontal = axes.Horizontal.Subscript;
        Vertical = axes.Vertical.Subscript;
        // Mx is hidden only when My carries a value and Mx is zero; if both are zero both moment
        // columns show. For example, Mx = 0, My = 12 shows only My, and Mx = 0, My = 0 shows both.
        ShowsMx = _evaluated.Mx_kNm != 0 || _evaluated.My_kNm == 0;
        ShowsMy = _evaluated.My_kNm != 0 || _evaluated.Mx_kNm == 0;
        // Shear and torsion columns appear only for non-zero evaluated values, and stay fixed for
        // this view-model's lifetime.
        ShowsVx = _evaluated.Vx_kN != 0;
        ShowsVy = _evaluated.Vy_kN != 0;
        ShowsT = _evaluated.T_kNm != 0;

        // One binder for every force field. Its state type only has to be
        // the state every one of them shares; the selectors and updaters
        // are supplied per field.
        _binder = ScalarSliceBinder.For<LoadCombinationsState>(store, s => s.LoadCombinations,
            (s, v) => s with { LoadCombinations = v }, this, null);

        _n = Field(nameof(N_kN), f => f.N_kN,
            (f, v) => f with { N_kN = v }, (from, to) => EditDescriptors.EditDesignForceN(Name, from, to));
        _mx = Field(nameof(Mx_kNm), f => f.Mx_kNm,
            (f, v) => f with { Mx_kNm = v }, (from, to) => EditDescriptors.EditDesignForceMx(convention, Name, from, to));
        _my = Field(nameof(My_kNm), f => f.My_kNm,
            (f, v) => f with { My_kNm = v }, (from, to) => EditDescriptors.EditDesignForceMy(convention, Name, from, to));
        _vx = Field(nameof(Vx_kN), f => f.Vx_kN,
            (f, v) => f with { Vx_kN = v }, (from, to) => EditDescriptors.EditDesignForceVx(convention, Name, from, to));
        _vy = Field(nameof(Vy_kN), f => f.Vy_kN,
            (f, v) => f with { Vy_kN = v }, (from, to) => EditDescriptors.EditDesignForceVy(convention, Name, from, to));
        _t = Field(nameof(T_kNm), f => f.T_kNm,
            (f, v) => f with { T_kNm = v }, (from, to) => EditDescriptors.EditDesignForceT(Name, from, to));
    }

    /// <summary>
    /// Returns null when no combination with results has this id.
    /// </summary>
    public static CalculationForceViewModel? For(StateStore store, Guid combinationId,
        CoordinateConvention convention)
    {
        ApplicationState state = store.CurrentState;
        LoadCombinationState? combination = state.LoadCombinations
            .GetItemsWithResults(state.BasicLoads)
            .FirstOrDefault(c => c.Id == combinationId);

        return combination is null ? null : new CalculationForceViewModel(store, combination, convention);
    }

    public Guid CombinationId => _id;

    public string Name { get; }

    public bool CanEdit { get; }

    public string Horizontal { get; }
    public string Vertical { get; }

    public bool ShowsMx { get; }
    public bool ShowsMy { get; }
    public bool ShowsVx { get; }
    public bool ShowsVy { get; }
    public bool ShowsT { get; }

    public double N_kN { get => _n.Value; set => _n.Edit(value); }
    public double Mx_kNm { get => _mx.Value; set => _mx.Edit(value); }
    public double My_kNm { get => _my.Value; set => _my.Edit(value); }
    public double Vx_kN { get => _vx.Value; set => _vx.Edit(value); }
    public double Vy_kN { get => _vy.Value; set => _vy.Edit(value); }
    public double T_kNm { get => _t.Value; set => _t.Edit(value); }

    private ScalarField<double> Field(string propertyName, Func<Forces, double> get,
        Func<LoadCombinationState, double, LoadCombinationState> set,
        Func<double, double, EditDescriptor> edit) =>
        _binder.Double(propertyName, edit, DispatchMode.Throttled,
            slice =>
            {
                // Reads the live slice, not the construction snapshot, so edits made elsewhere
                // show up.
                LoadCombinationState? combination = Direct(slice);
                return combination is null ? get(_evaluated) : get(combination.CachedForces);
            },
            (slice, value) =>
            {
                LoadCombinationState? combination = Direct(slice);
                // When the combination is gone or no longer direct-force, the edit is dropped and
                // the slice returned unchanged.
                return combination is null ? slice : slice.UpdateLoadCombination(set(combination, value));
            },
            1e-09);

    /// <summary>
    /// The combination this field edits, if it still carries its own
    /// demand. The snapshot captured at construction is not trusted past
    /// this point: the combination may have been deleted or changed
    /// since, and writing into a stale copy would replace a real
    /// combination with a copy of itself.
    /// </summary>
    private LoadCombinationState? Direct(LoadCombinationsState slice) =>
        slice.Items.FirstOrDefault(c => c.Id == _id && c.IsDirectForce);

    /// <summary>
    /// Releases the shared binder, which stops all six fields.
    /// </summary>
    public void Dispose() => _binder.Dispose();

}
