using System;
using System.Collections.Immutable;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.UI.Controls;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// One generated sub combination shown under an Envelope row when
/// <see cref="Projections.GeneratedSubCombination"/> rows are expanded. Read-only
/// display only — sub combinations are derived from the Envelope's load role,
/// never typed by the user.
/// </summary>
public partial class SubCombinationRowViewModel : ReactiveObject, IDesignForceRow, IConditionallyReadOnlyRow, ISubCombinationDepthRow, ISubCombinationDetailRow
{
    private readonly EnvelopeCombinationRowViewModel _parent;
    private GeneratedSubCombination _sub;
    /// <summary>
    /// Breakdown projection over this sub's parent Envelope cell — the per-load term
    /// substitution. Computed lazily: the first read of <see cref="Breakdown"/>
    /// materialises it and it is discarded whenever a new generation arrives. The
    /// expression projection in <see cref="Apply"/> stays eager.
    /// </summary>
    private SubCombinationBreakdown? _breakdown;
    [Reactive] private bool _separatesGeneratedFromEntered;
    [Reactive] private bool _isExpanded;

    public Guid Id { get; }
    [Reactive] private ImmutableHashSet<string> _columnMaxKeys = ImmutableHashSet<string>.Empty;
    [Reactive] private ImmutableHashSet<string> _rangeSettingKeys = ImmutableHashSet<string>.Empty;

    public SubCombinationRowViewModel(
        EnvelopeCombinationRowViewModel parent,
        GeneratedSubCombination sub,
        int order,
        ImmutableHashSet<string> marks)
    {
        _parent = parent;
        _sub = sub;
        // Id is taken once from the first sub; UpdateFrom swaps the sub but leaves Id as it is, so
        // the row keeps its identity across regenerations.
        Id = sub.Id;
        SubCombinationOrder = order;
        RangeSettingKeys = marks;
        // Expression is a non-nullable property with no initializer, so it must be projected here
        // before anything reads it.
        Apply(sub);
    }

    public void UpdateFrom(GeneratedSubCombination sub, int order, ImmutableHashSet<string> marks)
    {
        _sub = sub;
        SubCombinationOrder = order;
        RangeSettingKeys = marks;
        Apply(sub);
        // Name, Label, LimitState and the force values all read through _sub, and Expression has a
        // plain setter, so nothing notifies for them unless it is raised by hand here.
        this.RaisePropertyChanged(nameof(Name));
        this.RaisePropertyChanged(nameof(Label));
        this.RaisePropertyChanged(nameof(LimitState));
        this.RaisePropertyChanged(nameof(Expression));
        this.RaisePropertyChanged(nameof(Breakdown));
        this.RaisePropertyChanged(nameof(N_kN));
        this.RaisePropertyChanged(nameof(Mx_kNm));
        this.RaisePropertyChanged(nameof(My_kNm));
        this.RaisePropertyChanged(nameof(Vx_kN));
        this.RaisePropertyChanged(nameof(Vy_kN));
        this.RaisePropertyChanged(nameof(T_kNm));
    }

    /// <summary>Project the Expression off the sub and drop the cached breakdown.</summary>
    private void Apply(GeneratedSubCombination sub)
    {
        Expression = ResolvedFactorExpressionProjection.For(sub.FactorEntries);
        // Cleared so that the next Breakdown read rebuilds it from the new sub and the parent's
        // current row, not the old pair.
        _breakdown = null;
    }

    public string Name => _sub.Name;
    public override string ToString() => Name;
    public string Label => _sub.Label;
    public LimitState LimitState => _sub.LimitState;

    /// <summary>The multiplier resolved from the sub's factor entries.</summary>
    public ResolvedFactorExpression Expression { get; private set; }
    /// <summary>The per-load term substitution the full Expression column was added
    /// up from.</summary>
    public SubCombinationBreakdown Breakdown
        => _breakdown ??= SubCombinationBreakdown.For(_sub, _parent.ToRow());
    public bool IsRowReadOnly => true;
    public DesignForceRowKind Kind => DesignForceRowKind.Combination;
    /// <summary>
    /// Depth and the equation and combination orders come from the parent, so a sub-row sorts
    /// directly under its Envelope; only SubCombinationOrder is its own.
    /// </summary>
    public int Depth => _parent.SubRowDepth;
    public CombinationEquationKey? ParentEquationKey => _sub.Identity.Envelope.EquationKey;
    public int EquationOrder => _parent.EquationOrder;
    public int CombinationOrder => _parent.CombinationOrder;
    public int SubCombinationOrder { get; private set; }
    public bool HasChildren => false;
    public bool IsSwitchedOff => false;
    public bool HasSingleForceValues => true;
    /// <summary>
    /// False because a sub-row carries single values, which is why every min and max below returns
    /// zero.
    /// </summary>
    public bool HasForceRange => false;

    public double N_kN => _sub.N_kN;
    public double Mx_kNm => _sub.Mx_kNm;
    public double My_kNm => _sub.My_kNm;
    public double Vx_kN => _sub.Vx_kN;
    public double Vy_kN => _sub.Vy_kN;
    public double T_kNm => _sub.T_kNm;

    // Sub-rows show the single generated sub-case value, not a range.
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
}
