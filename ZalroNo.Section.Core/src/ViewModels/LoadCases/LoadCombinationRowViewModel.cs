using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.UI.Controls;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// Excel-like row view model for a manual or generated load-combination entry.
/// Authoring properties delegate to the matching
/// <see cref="LoadCombinationsViewModel"/> command so the document stays the single
/// source of truth; the columns produced by the cell factory are dynamic per
/// registered basic load, generated from the open document.
/// </summary>
public partial class LoadCombinationRowViewModel : ReactiveObject, IDesignForceRow, IConditionallyReadOnlyRow, IDisposable {
    private readonly RowSource<LoadCombinationState> _source;
    private readonly LoadCombinationsViewModel _owner;

    [ObservableAsProperty]
    private Forces _forces;

    [Reactive]
    private bool _separatesGeneratedFromEntered;

    [Reactive]
    private bool _isExpanded;

    [Reactive]
    private bool _isCollapsedDuplicate;

    [Reactive]
    private int _collapsedDuplicateCount;

    [Reactive]
    private string _collapsedDuplicateTooltip;

    public Guid Id { get; }

    public string Name {
        get => _source.Value.Name;
        // The row never stores the name itself. The new value shows once the owner pushes the
        // updated state back through UpdateFrom.
        set => _owner.EditName(Id, value);
    }

    public override string ToString() => Name;

    public LimitState LimitState {
        get => _source.Value.LimitState;
        set => _owner.EditLimitState(Id, value);
    }

    public ImmutableDictionary<Guid, double> Factors => _source.Value.Factors;

    public bool IsGenerated => _source.Value.IsGenerated;

    public Guid? ParentEnvelopeId => _source.Value.ParentEnvelopeId;

    public bool IsDirectForce => _source.Value.IsDirectForce;

    /// <summary>
    /// Only generated rows are locked. Manual rows stay editable in every column.
    /// </summary>
    public bool IsRowReadOnly => IsGenerated;

    /// <summary>
    /// Combination datagrids are flat; the tree extension point is wired but
    /// nothing produces non-root kinds here.
    /// </summary>
    public DesignForceRowKind Kind => DesignForceRowKind.ManualGroup;

    public int Depth => 0;

    /// <summary>
    /// Combination rows (manual and generated) are tree roots, so they have no
    /// parent equation.
    /// </summary>
    public CombinationEquationKey? ParentEquationKey => null;

    public int EquationOrder => 0;

    public int CombinationOrder => 0;

    public int SubCombinationOrder => 0;

    // Combination rows are always self-contained scalar leaves; their value
    // lives on the row itself and never grows children, so the group
    // projector should read them as leaves even though they're tree roots.
    public bool HasChildren => false;

    public bool IsSwitchedOff => false;

    /// <summary>
    /// Combination rows are authored as exact field values; the editor never
    /// carries sweep bounds for these (the design-code dispatch decides sweep
    /// vs scalar on the basic-load row's behalf, not on the combination row).
    /// </summary>
    public bool HasSingleForceValues => true;

    public bool HasForceRange => false;

    /// <summary>
    /// The setter changes only the document through the owner. The getter keeps returning the old
    /// value until a new state arrives through UpdateFrom and Forces is re-evaluated.
    /// </summary>
    public double N_kN {
        get => Forces.N_kN;
        set => _owner.EditDirectForce(Id, Forces with { N_kN = value }, f => f.N_kN, (_, name, from, to) => EditDescriptors.EditDesignForceN(name, from, to));
    }

    public double Mx_kNm {
        get => Forces.Mx_kNm;
        set => _owner.EditDirectForce(Id, Forces with { Mx_kNm = value }, f => f.Mx_kNm, EditDescriptors.EditDesignForceMx);
    }

    public double My_kNm {
        get => Forces.My_kNm;
        set => _owner.EditDirectForce(Id, Forces with { My_kNm = value }, f => f.My_kNm, EditDescriptors.EditDesignForceMy);
    }

    public double Vx_kN {
        get => Forces.Vx_kN;
        set => _owner.EditDirectForce(Id, Forces with { Vx_kN = value }, f => f.Vx_kN, EditDescriptors.EditDesignForceVx);
    }

    public double Vy_kN {
        get => Forces.Vy_kN;
        set => _owner.EditDirectForce(Id, Forces with { Vy_kN = value }, f => f.Vy_kN, EditDescriptors.EditDesignForceVy);
    }

    public double T_kNm {
        get => Forces.T_kNm;
        set => _owner.EditDirectForce(Id, Forces with { T_kNm = value }, f => f.T_kNm, (_, name, from, to) => EditDescriptors.EditDesignForceT(name, from, to));
    }

    public ImmutableHashSet<string> RangeSettingKeys => ImmutableHashSet<string>.Empty;

    // Combination rows are scalar-only; the range pseudo-columns render no
    // cell, so the per-leaf min/max stay at zero.
    public double N_max_kN => 0;
    public double N_min_kN => 0;
    public double Mx_max_kNm => 0;
    public double Mx_min_kNm => 0;
    public double My_max_kNm => 0;
    public double My_min_kNm => 0;
    public double Vx_max_kN => 0;
    public double Vx_min_kN => 0;
    public double Vy_max_kN => 0;
    public double Vy_min_kN => 0;
    public double T_max_kNm => 0;
    public double T_min_kNm => 0;

    public IReadOnlyList<GeneratedSubCombination> SubCombinations => Array.Empty<GeneratedSubCombination>();

    public IReadOnlyList<string> FactorColumnNames => Array.Empty<string>();

    public double this[string key] {
        // Keys are basic-load ids in Guid text form. A key that does not parse, or a load with no
        // factor on this row, reads as 0.
        get => Guid.TryParse(key, out var basicLoadId) ? Factors.GetValueOrDefault(basicLoadId, 0d) : 0d;
        set {
            // Generated rows are read-only, matching IsRowReadOnly, so factor writes are dropped
            // before they reach the owner.
            if (IsGenerated) {
                return;
            }
            if (Guid.TryParse(key, out var basicLoadId)) {
                _owner.EditFactor(Id, basicLoadId, value);
            }
        }
    }

    [ReactiveCommand]
    private void Remove(LoadCombinationRowViewModel row) => _owner.RemoveLoadCombinationCommand.Execute(row ?? this).Subscribe();

    private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = [];

    /// <summary>Per-column set of cell-keys (factor columns and force columns) where this row's value currently governs.</summary>
    [Reactive]
    private ImmutableHashSet<string> _governingCells = ImmutableHashSet.Create<string>();

    /// <summary>Per-column set of cell-keys where this row is the absolute maximum of any design force.</summary>
    [Reactive]
    private ImmutableHashSet<string> _columnMaxKeys = ImmutableHashSet.Create<string>();

    public LoadCombinationRowViewModel(LoadCombinationState initial, IObservable<IReadOnlyDictionary<Guid, BasicLoadState>> basicLoads, LoadCombinationsViewModel owner) {
        Id = initial.Id;
        _owner = owner;
        _source = new RowSource<LoadCombinationState>(initial);

        // Forces is re-evaluated whenever either the row state or the basic-load map emits.
        // DistinctUntilChanged stops an equal result from raising Forces and the six force columns
        // again.
        _forcesHelper = _source
            .CombineLatest(basicLoads, (state, loads) => state.Evaluate(loads))
            .DistinctUntilChanged()
            .ToProperty(this, x => x.Forces);

        // Forces is computed from the row state, so the six scalar force columns are re-raised
        // together whenever it changes. Skip(1) drops the value present at subscription, so
        // construction raises no change notifications.
        this.WhenAnyValue(x => x.Forces)
            .Skip(1)
            .Subscribe(_ => {
                this.RaisePropertyChanged(nameof(N_kN));
                this.RaisePropertyChanged(nameof(Mx_kNm));
                this.RaisePropertyChanged(nameof(My_kNm));
                this.RaisePropertyChanged(nameof(Vx_kN));
                this.RaisePropertyChanged(nameof(Vy_kN));
                this.RaisePropertyChanged(nameof(T_kNm));
            })
            .DisposeWith(_subscriptions);

        // Skip(1) drops the first projected value, so only later changes to the name raise Name.
        // The LimitState, Factors, IsGenerated and ParentEnvelopeId pipelines below follow the
        // same pattern.
        _source
            .Select(s => s.Name)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(Name)))
            .DisposeWith(_subscriptions);

        _source
            .Select(s => s.LimitState)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(LimitState)))
            .DisposeWith(_subscriptions);

        _source
            .Select(s => s.Factors)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ => {
                this.RaisePropertyChanged(nameof(Factors));
                // IsDirectForce has no subscription of its own. It is raised here and on
                // IsGenerated changes only.
                this.RaisePropertyChanged(nameof(IsDirectForce));
                // "Item[]" is the binding name for the indexer. Raising it refreshes every factor
                // column at once, since each column reads this[basicLoadId].
                this.RaisePropertyChanged("Item[]");
            })
            .DisposeWith(_subscriptions);

        _source
            .Select(s => s.IsGenerated)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ => {
                this.RaisePropertyChanged(nameof(IsGenerated));
                this.RaisePropertyChanged(nameof(IsRowReadOnly));
                this.RaisePropertyChanged(nameof(IsDirectForce));
            })
            .DisposeWith(_subscriptions);

        _source
            .Select(s => s.ParentEnvelopeId)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(ParentEnvelopeId)))
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Emitting a new state raises notifications only for the fields whose values changed, because
    /// of the DistinctUntilChanged in each pipeline.
    /// </summary>
    public void UpdateFrom(LoadCombinationState state) {
        DesignCodes.Common.PerformanceLogger.LogInfo($"LoadCombinationRow.UpdateFrom: {state.Name} (factors={state.Factors.Count})");
        _source.Emit(state);
    }

    public void Dispose() => _subscriptions.Dispose();
}
