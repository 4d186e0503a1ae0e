using ReactiveUI;
using ReactiveUI.SourceGenerators;

using System.Collections.Immutable;
using System.Reactive.Linq;

using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// The single "other combinations …" row that stands in for every sub combination
/// under an equation that was not the governing one.
/// </summary>
public partial class OtherSubCombinationsRowViewModel
    : ReactiveObject, IDesignForceRow, ISubCombinationDepthRow
{
    private readonly EnvelopeCombinationRowViewModel _parent;

    /// <summary>
    /// Each instance gets a fresh id, so a rebuilt marker is a different row by id.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();

    public ImmutableHashSet<string> ColumnMaxKeys { get; set; } = ImmutableHashSet<string>.Empty;

    /// <summary>
    /// This row's place among its equation's sub combinations.
    /// </summary>
    public int SubCombinationOrder { get; private set; }

    [Reactive] private bool _separatesGeneratedFromEntered;

    [Reactive] private bool _isExpanded;

    public OtherSubCombinationsRowViewModel(EnvelopeCombinationRowViewModel parent)
    {
        _parent = parent;

        // A marker has no children until its parent asks for them, and its count is only
        // known once the run of rows below it has been read — so expanding is the one time
        // the rows are rebuilt: the expansion is what the user came to see, not what
        // changed.
        _ = this.WhenAnyValue(x => x.IsExpanded).Skip(1).Subscribe(_ => _parent.RefreshSubRows());
    }

    /// <summary>
    /// Take the order and the hidden count one rebuild produced; the name is only announced
    /// again when the count moved.
    /// </summary>
    internal void UpdateFrom(int hiddenCount, int order)
    {
        // The order is stored on every rebuild, even when the count is unchanged, and it raises no
        // notification.
        SubCombinationOrder = order;

        // An unchanged count, say 3 then 3, raises nothing, which spares the grid a redraw.
        if (HiddenCount == hiddenCount)
        {
            return;
        }

        // HiddenCount has no notifying setter, so the raise below is the only notice bound views
        // get.
        HiddenCount = hiddenCount;

        // Name is computed from the property above, and whichever property changed it is
        // named here — a dependency attribute would have to be maintained in every place
        // that can set this row.
        this.RaisePropertyChanged(nameof(Name));
    }

    public int HiddenCount { get; private set; }

    /// <summary>
    /// The wording the marker row is told by.
    /// </summary>
    /// <remarks>
    /// The plural is always spelled out; the singular is "1 combination", not "1 combinations".
    /// </remarks>
    public string Name => LabelFor(HiddenCount);

    public override string ToString() => Name;

    /// <summary>The wording the marker row is told by, on its own so it can be pinned directly.</summary>
    public static string LabelFor(int count) =>
        count == 1
            ? "1 non-governing combination"
            : $"{count} non-governing combinations";


    // --- DataGrid plumbing: never a user input. ---
    public bool IsRowReadOnly
    {
        get => true;
    }

    public DesignForceRowKind Kind => DesignForceRowKind.OtherSubCombinations;

    /// <remarks>
    /// Its parent's <see cref="ISubCombinationDepthRow.SubRowDepth"/>, so an
    /// envelope's marker hangs one level under the envelope.
    /// </remarks>
    public int Depth => _parent.SubRowDepth;

    public CombinationEquationKey? ParentEquationKey => _parent.ParentEquationKey;

    public int EquationOrder => _parent.EquationOrder;

    public int CombinationOrder => _parent.CombinationOrder;

    /// <summary>
    /// This is always true, so the expander shows before any count is known and expanding is what
    /// fills it.
    /// </summary>
    public bool HasChildren => true;

    public bool IsSwitchedOff => false;

    public bool HasSingleForceValues => false;

    public bool HasForceRange => false;

    public LimitState LimitState => _parent.LimitState;

    public ImmutableHashSet<string> RangeSettingKeys => ImmutableHashSet<string>.Empty;

    // It stands in for the equation and not for any one sub combination under it, so a value
    // has to be produced -- zero -- and the CAD grid's binding is kept off it rather than
    // having to guess what to draw.
    public double N_kN => 0;
    public double Mx_kNm => 0;
    public double My_kNm => 0;
    public double Vx_kN => 0;
    public double Vy_kN => 0;
    public double T_kNm => 0;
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
