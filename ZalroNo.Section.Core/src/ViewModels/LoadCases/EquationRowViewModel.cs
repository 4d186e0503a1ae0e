using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.UI.Controls;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// Root row of the Loads grid: one combination equation. Its absorbed combination is held in
/// <see cref="AbsorbedCombination"/>. Read-only.
/// </summary>
public partial class EquationRowViewModel : ReactiveObject, IDesignForceRow, IConditionallyReadOnlyRow,
    ISubCombinationDetailRow, IDisposable
{
    [Reactive] private EnvelopeCombinationRowViewModel? _absorbedCombination;

    /// <summary>
    /// Lazily built caches, cleared in RaiseMergedShapeChanged. A null result is not cached,
    /// because ??= retries on each read.
    /// </summary>
    private ResolvedFactorExpression? _expression;
    private SubCombinationBreakdown? _breakdown;
    [Reactive] private bool _separatesGeneratedFromEntered;
    [Reactive] private bool _isExpanded;

    public Guid Id { get; }

    public CombinationEquationKey EquationKey { get; }

    public bool IsRowReadOnly => true;

    /// <summary>
    /// Depends on IsMergedLeaf, so it is re-raised in RaiseMergedShapeChanged.
    /// </summary>
    public DesignForceRowKind Kind => IsMergedLeaf ? DesignForceRowKind.MergedLeaf : DesignForceRowKind.EquationLeaf;

    public int Depth => 0;

    public CombinationEquationKey? ParentEquationKey => null;

    /// <summary>
    /// A root row orders by the equation's declaration order. Combination and sub-combination
    /// orders are -1 because a root has neither.
    /// </summary>
    public int EquationOrder => _source.Value.DeclarationOrder;

    public int CombinationOrder => -1;

    public int SubCombinationOrder => -1;

    /// <summary>
    /// With an absorbed combination, children exist only for two or more sub-combinations, since a
    /// single one is merged into this row. Without one, the equation's own count decides.
    /// </summary>
    public bool HasChildren => AbsorbedCombination is { } absorbed
        ? absorbed.SubCombinationCount > 1
        : CombinationCount > 0;

    /// <summary>
    /// True when the absorbed combination has exactly one sub-combination, so this row stands in
    /// for it directly.
    /// </summary>
    public bool IsMergedLeaf => SoleSubCombination is not null;

    /// <summary>
    /// Non-null only when the absorbed combination has exactly one sub-combination. Zero or two or
    /// more both give null.
    /// </summary>
    private GeneratedSubCombination? SoleSubCombination =>
        AbsorbedCombination is { SubCombinationCount: 1 } absorbed ? absorbed.SubCombinations[0] : null;

    public ResolvedFactorExpression? Expression =>
        _expression ??= SoleSubCombination is { } sole
            ? ResolvedFactorExpressionProjection.For(sole.FactorEntries)
            : null;

    public SubCombinationBreakdown? Breakdown =>
        _breakdown ??= SoleSubCombination is { } sole && AbsorbedCombination is { } absorbed
            ? SubCombinationBreakdown.For(sole, absorbed.ToRow())
            : null;

    /// <summary>
    /// Range columns read 0 when no range is known. HasForceRange tells a real zero from a missing
    /// one.
    /// </summary>
    public double N_max_kN => Range?.N_max_kN ?? 0.0;

    public double N_min_kN => Range?.N_min_kN ?? 0.0;

    public double Mx_max_kNm => Range?.Mx_max_kNm ?? 0.0;

    public double Mx_min_kNm => Range?.Mx_min_kNm ?? 0.0;

    public double My_max_kNm => Range?.My_max_kNm ?? 0.0;

    public double My_min_kNm => Range?.My_min_kNm ?? 0.0;

    public double Vx_max_kN => Range?.Vx_max_kN ?? 0.0;

    public double Vx_min_kN => Range?.Vx_min_kN ?? 0.0;

    public double Vy_max_kN => Range?.Vy_max_kN ?? 0.0;

    public double Vy_min_kN => Range?.Vy_min_kN ?? 0.0;

    public double T_max_kNm => Range?.T_max_kNm ?? 0.0;

    public double T_min_kNm => Range?.T_min_kNm ?? 0.0;

    public ImmutableHashSet<string> RangeSettingKeys => ImmutableHashSet<string>.Empty;

    public string? NoLoadsMessage
    {
        get
        {
            NothingToCombine? nothing = _source.Value.NothingToCombine;
            // Null when the equation has something to combine.
            return nothing is null ? null : LoadCombinationCopy.NothingToCombine(nothing);
        }
    }

    public string Name => _source.Value.Name;

    public override string ToString() => Name;

    public LimitState LimitState => _source.Value.LimitState;

    /// <summary>
    /// The equation's disclosure caption.
    /// </summary>
    public string Caption => _source.Value.Disclosure.Caption;

    public string Description => _source.Value.Disclosure.Description;

    public string Formula => _source.Value.Disclosure.Formula;

    /// <summary>
    /// The equation's parameters — each symbol with its declared value and meaning.
    /// </summary>
    public ImmutableList<ResolvedCombinationParameter> Parameters => _source.Value.Disclosure.Parameters;

    public bool HasParameters => !Parameters.IsEmpty;

    /// <summary>
    /// Count of sub-combinations this equation branched into.
    /// </summary>
    public int CombinationCount => _source.Value.CombinationCount;

    /// <summary>
    /// Whether this equation is included. Only a switchable equation can be toggled.
    /// </summary>
    public bool IsSelected
    {
        get => _source.Value.IsSelected;
        set
        {
            // A no-op or a non-switchable equation never reaches the callback. Nothing is stored
            // here, so the getter keeps the old value until a new row arrives through UpdateFrom.
            if (value == _source.Value.IsSelected || !IsSwitchable)
                return;

            _setSelected(EquationKey, value);
        }
    }

    public bool IsSwitchable => _source.Value.IsSwitchable;

    public string SwitchToolTip => IsSwitchable
        ? "Apply this equation"
        : "Applied while a fire class is set on the Fire page";

    /// <summary>
    /// Greys the whole row — title and force columns alike — while the equation is excluded.
    /// </summary>
    public bool IsSwitchedOff => !_source.Value.IsSelected;

    /// <summary>
    /// True when the equation resolves to a single sub-combination: its force columns show that
    /// sub-combination's values rather than a range.
    /// </summary>
    public bool HasSingleForceValues => IsMergedLeaf;

    /// <summary>
    /// True when the equation spans several sub-combinations and its force range is known.
    /// </summary>
    public bool HasForceRange => !IsMergedLeaf && Range is not null;

    private EquationForceRange? Range => _source.Value.Range;

    /// <summary>
    /// Single force values read 0 unless this row is a merged leaf.
    /// </summary>
    public double N_kN => SoleSubCombination?.N_kN ?? 0.0;

    public double Mx_kNm => SoleSubCombination?.Mx_kNm ?? 0.0;

    public double My_kNm => SoleSubCombination?.My_kNm ?? 0.0;

    public double Vx_kN => SoleSubCombination?.Vx_kN ?? 0.0;

    public double Vy_kN => SoleSubCombination?.Vy_kN ?? 0.0;

    public double T_kNm => SoleSubCombination?.T_kNm ?? 0.0;

    private readonly RowSource<EquationRow> _source;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly Action<CombinationEquationKey, bool> _setSelected;
    [Reactive] private ImmutableHashSet<string> _columnMaxKeys = ImmutableHashSet.Create<string>();

    public EquationRowViewModel(EquationRow initial, Action<CombinationEquationKey, bool> setSelected)
    {
        // Id and EquationKey come from the initial row only. Later rows through UpdateFrom do not
        // change them.
        Id = initial.Id;
        EquationKey = initial.EquationKey;
        _setSelected = setSelected;

        _source = new RowSource<EquationRow>(initial);

        // Skip(1) drops the first emission, the initial row the getters already read.
        // DistinctUntilChanged keeps an unchanged field from re-raising on every UpdateFrom.
        _subscriptions.Add(_source.Select(r => r.Name)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(Name))));
        _subscriptions.Add(_source.Select(r => r.LimitState)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(LimitState))));
        // Compared by the text of DisclosureKey rather than by reference, so a new disclosure with
        // the same caption, description, formula and parameters raises nothing.
        _subscriptions.Add(_source.Select(r => r.Disclosure)
            .DistinctUntilChanged(DisclosureKey)
            .Skip(1)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(Caption));
                this.RaisePropertyChanged(nameof(Description));
                this.RaisePropertyChanged(nameof(Formula));
                this.RaisePropertyChanged(nameof(Parameters));
                this.RaisePropertyChanged(nameof(HasParameters));
            }));
        // IsSwitchedOff is the negation of IsSelected, so both are raised together.
        _subscriptions.Add(_source.Select(r => r.IsSelected)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(IsSelected));
                this.RaisePropertyChanged(nameof(IsSwitchedOff));
            }));
        // HasChildren falls back to CombinationCount when nothing is absorbed, so it is raised
        // here too.
        _subscriptions.Add(_source.Select(r => r.CombinationCount)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(CombinationCount));
                this.RaisePropertyChanged(nameof(HasChildren));
            }));
        _subscriptions.Add(_source.Select(r => r.NothingToCombine)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(NoLoadsMessage))));

        // Shape recomputes when the absorbed combination or its sub-combinations change.
        // Disposed with _subscriptions.
        _subscriptions.Add(this.WhenAnyValue(x => x.AbsorbedCombination)
            .Select(absorbed => absorbed is null
                ? Observable.Return(Unit.Default)
                : absorbed.WhenAnyValue(c => c.SubCombinations).Select(_ => Unit.Default))
            .Switch()
            // `Skip(1)` because the first value is the state at construction.
            .Skip(1)
            .Subscribe(_ =>
            {
                RaiseMergedShapeChanged();
                // Runs after the shape is re-raised. A row that just became a merged leaf
                // collapses its absorbed row, and one that stopped being a leaf passes on this
                // row's expansion.
                MirrorExpansionOntoAbsorbedRow();
            }));

        // Keeps the absorbed row's expansion in step with this row's.
        _subscriptions.Add(this.WhenAnyValue(x => x.IsExpanded)
            .Subscribe(_ => MirrorExpansionOntoAbsorbedRow()));

        // The range columns follow the equation's force range.
        _subscriptions.Add(_source.Select(r => r.Range)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ => RaiseForceRangeChanged()));
    }

    /// <summary>
    /// Mirrors this row's <see cref="IsExpanded"/> onto the absorbed
    /// <see cref="EnvelopeCombinationRowViewModel"/>; a merged leaf keeps it collapsed.
    /// </summary>
    private void MirrorExpansionOntoAbsorbedRow()
    {
        EnvelopeCombinationRowViewModel? absorbed = AbsorbedCombination;
        if (absorbed is null)
            return;

        // A merged leaf has no branches to show, so its absorbed row stays collapsed.
        absorbed.IsExpanded = IsExpanded && !IsMergedLeaf;
    }

    /// <summary>
    /// Drops the cached <see cref="Expression"/> and <see cref="Breakdown"/> and re-raises everything
    /// that depends on the row's shape, including the single force values and the force range.
    /// </summary>
    private void RaiseMergedShapeChanged()
    {
        // Cleared before the notifications, so bindings that re-read Expression and Breakdown
        // rebuild them from the new sole sub-combination.
        _breakdown = null;
        _expression = null;
        this.RaisePropertyChanged(nameof(IsMergedLeaf));
        this.RaisePropertyChanged(nameof(Kind));
        this.RaisePropertyChanged(nameof(HasChildren));
        this.RaisePropertyChanged(nameof(Expression));
        this.RaisePropertyChanged(nameof(Breakdown));
        RaiseSingleForceValuesChanged();
        RaiseForceRangeChanged();
    }

    /// <summary>
    /// Re-raises the single force values' half of <see cref="RaiseMergedShapeChanged"/>.
    /// </summary>
    private void RaiseSingleForceValuesChanged()
    {
        this.RaisePropertyChanged(nameof(HasSingleForceValues));
        this.RaisePropertyChanged(nameof(N_kN));
        this.RaisePropertyChanged(nameof(Mx_kNm));
        this.RaisePropertyChanged(nameof(My_kNm));
        this.RaisePropertyChanged(nameof(Vx_kN));
        this.RaisePropertyChanged(nameof(Vy_kN));
        this.RaisePropertyChanged(nameof(T_kNm));
    }

    private void RaiseForceRangeChanged()
    {
        this.RaisePropertyChanged(nameof(HasForceRange));
        this.RaisePropertyChanged(nameof(N_max_kN));
        this.RaisePropertyChanged(nameof(N_min_kN));
        this.RaisePropertyChanged(nameof(Mx_max_kNm));
        this.RaisePropertyChanged(nameof(Mx_min_kNm));
        this.RaisePropertyChanged(nameof(My_max_kNm));
        this.RaisePropertyChanged(nameof(My_min_kNm));
        this.RaisePropertyChanged(nameof(Vx_max_kN));
        this.RaisePropertyChanged(nameof(Vx_min_kN));
        this.RaisePropertyChanged(nameof(Vy_max_kN));
        this.RaisePropertyChanged(nameof(Vy_min_kN));
        this.RaisePropertyChanged(nameof(T_max_kNm));
        this.RaisePropertyChanged(nameof(T_min_kNm));
    }

    /// <summary>
    /// Each subscription raises only the property group whose part of the row changed.
    /// </summary>
    public void UpdateFrom(EquationRow row) => _source.Emit(row);

    /// <summary>
    /// Newline-joined caption, description, formula and one Symbol+Value+Meaning string per
    /// parameter, in list order. A reordered parameter list therefore counts as a change.
    /// </summary>
    private static string DisclosureKey(EquationDisclosure disclosure) =>
        string.Join(Environment.NewLine,
            [disclosure.Caption, disclosure.Description, disclosure.Formula,
                ..disclosure.Parameters.Select(p => p.Symbol + p.Value + p.Meaning)]);

    /// <summary>
    /// Returns the last emitted row, not a selection just requested through IsSelected.
    /// </summary>
    public EquationRow ToRow() => _source.Value;

    /// <summary>
    /// Only this row's subscriptions are disposed. The absorbed combination row is left as it is.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
