using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Immutable state of the flexural reinforcement
/// </summary>
public sealed record ReinforcementState
{
    /// <summary>
    /// Bar diameter assumed for hollow-core slabs [mm].
    /// </summary>
    public const double HollowCoreSlabBarDiameter_mm = 10;

    /// <summary>Nominal diameter assigned to a newly-added bar [mm].</summary>
    public double DefaultDiameter { get; init; } = 16;

    /// <summary>
    /// Bar diameter to add on for <paramref name="memberType"/>: slabs and walls use
    /// <see cref="DefaultDiameter"/>, hollow-core slabs use
    /// <see cref="HollowCoreSlabBarDiameter_mm"/>.
    /// </summary>
    /// <remarks>
    /// Any other member type throws.
    /// </remarks>
    public double DiameterToAddOn(MemberType memberType) => memberType switch
    {
        MemberType.Slab or MemberType.Beam   => DefaultDiameter,
        MemberType.HollowCoreSlab            => HollowCoreSlabBarDiameter_mm,
    };

    /// <summary>
    /// Default steel grade name applied to new bars (e.g. "B500B").
    /// Persisted by name.
    /// </summary>
    public string DefaultSteelGrade { get; init; } = "B500B";

    /// <summary>How the bars are defined — explicit hand-tuned list, or a generated pattern.</summary>
    public ReinforcementLayout Layout { get; init; } = new ReinforcementLayout.Explicit { Bars = [] };

    /// <summary>
    /// All reinforcement bars. Under <see cref="ReinforcementLayout.Explicit"/> the
    /// list itself; under a <see cref="ReinforcementLayout.Pattern"/> the pattern's
    /// bars. Not serialized — the layout is the persisted state. Setting it
    /// wholesale materializes to an explicit layout.
    /// </summary>
    [JsonIgnore]
    public ImmutableList<ReinforcementBarState> Bars
    {
        get => Layout.Match(e => e.Bars, p => p.Bars);
        // This replaces Layout with an explicit layout and drops any pattern request. If a with
        // block sets both Layout and Bars, whichever initializer runs last wins.
        init => Layout = new ReinforcementLayout.Explicit { Bars = value };
    }

    /// <summary>
    /// Member-level lap couplings. Not serialized.
    /// </summary>
    [JsonIgnore]
    public ImmutableArray<BarLap> Laps { get; init; } = [];

    /// <summary>Sum of bar areas over all bars [mm²].</summary>
    public double TotalBarArea_mm2 =>
        Bars.Sum(b => ReinforcementBarCatalog.BarAreaMm2(b.Diameter));

    /// <summary>
    /// Each read builds a new instance: an empty explicit layout, diameter 16 and grade B500B.
    /// </summary>
    public static ReinforcementState Empty => new();

    public ReinforcementState AddBar(ReinforcementBarState bar) =>
        AddBars([bar]);

    /// <summary>
    /// Adds <paramref name="bars"/> as a batch — one layout transition (a
    /// <see cref="ReinforcementLayout.Pattern"/>'s extras, or an explicit layout's
    /// bars). Bars are appended in order.
    /// </summary>
    public ReinforcementState AddBars(IEnumerable<ReinforcementBarState> bars) => Layout switch
    {
        ReinforcementLayout.Pattern p => this with { Layout = p with { Extras = p.Extras.AddRange(bars) } },
        _ => this with { Bars = Bars.AddRange(bars) },
    };

    /// <summary>
    /// Inserts <paramref name="bar"/> at <paramref name="index"/> of the shown bars.
    /// Under a <see cref="ReinforcementLayout.Pattern"/> the bar is appended as a
    /// pattern extra, identical to <see cref="AddBar"/>. Returns a new instance;
    /// receiver unchanged.
    /// </summary>
    public ReinforcementState InsertBar(int index, ReinforcementBarState bar) =>
        Layout is ReinforcementLayout.Pattern ? AddBar(bar) : this with { Bars = Bars.Insert(index, bar) };

    /// <summary>
    /// Always produces an empty explicit layout, even from a pattern, so the request is dropped.
    /// </summary>
    public ReinforcementState ClearBars() =>
        this with { Bars = ImmutableList<ReinforcementBarState>.Empty };

    /// <summary>
    /// Removes the bar with <paramref name="barId"/>. Returns the receiver when no
    /// bar has that id, otherwise a new instance.
    /// </summary>
    public ReinforcementState RemoveBar(Guid barId)
    {
        // On an unknown id this returns the receiver itself. Without the guard, a pattern would
        // fall through EditBars into materializing an explicit layout.
        if (!Bars.Exists(b => b.Id == barId))
            return this;
        // If the id is a pattern extra, only Extras changes and the pattern is kept. Removing a
        // generated bar turns every shown bar into an explicit list.
        return EditBars([barId],
            bars => bars.RemoveAll(b => b.Id == barId));
    }

    /// <summary>
    /// Applies <paramref name="edit"/> to the pattern's
    /// <see cref="ReinforcementLayout.Pattern.Extras"/> when every id in
    /// <paramref name="touched"/> is an extra; otherwise to all shown bars, which
    /// materializes an explicit layout. Returns a new instance; receiver unchanged.
    /// </summary>
    public ReinforcementState EditBars(
        IReadOnlyCollection<Guid>                                                                    touched,
        Func<ImmutableList<ReinforcementBarState>, ImmutableList<ReinforcementBarState>> edit) => Layout switch
    {
        ReinforcementLayout.Pattern p when touched.Count > 0
                                        && touched.All(id => p.Extras.Exists(b => b.Id == id)) =>
            this with { Layout = p with { Extras = edit(p.Extras) } },
        _ => this with { Bars = edit(Bars) },
    };

    /// <summary>
    /// Replaces the bar with the same Id as <paramref name="updatedBar"/>.
    /// Returns a new instance; receiver unchanged.
    /// </summary>
    public ReinforcementState UpdateBar(ReinforcementBarState updatedBar)
    {
        // Without this guard FindIndex yields -1, SetItem throws, and a pattern would first be
        // materialized to an explicit layout.
        if (!Bars.Exists(b => b.Id == updatedBar.Id))
            return this;
        // Only an extra's update keeps the pattern; updating a generated bar makes the layout
        // explicit.
        return EditBars([updatedBar.Id],
            bars => bars.SetItem(bars.FindIndex(b => b.Id == updatedBar.Id), updatedBar));
    }

    /// <summary>
    /// Deterministic hash of the observable reinforcement settings — the default
    /// diameter, the default steel grade, the pattern request, every bar's
    /// <c>(Id, X, Y, Diameter, Anchorage)</c> in order, and the laps — via
    /// <see cref="HashCode"/>.
    /// </summary>
    public int ComputeHash()
    {
        // HashCode is seeded per process, so compare these values only within one run and do not
        // store them.
        var hash = new HashCode();
        hash.Add(DefaultDiameter);
        hash.Add(DefaultSteelGrade);
        // A pattern-only change must change the hash.
        hash.Add((Layout as ReinforcementLayout.Pattern)?.Request);
        // Bar order counts, so reordering bars changes the hash; a pattern lists generated bars
        // first, then extras.
        foreach (var b in Bars)
        {
            hash.Add(b.Id);
            hash.Add(b.X);
            hash.Add(b.Y);
            hash.Add(b.Diameter);
            // Anchorage is not serialized but still feeds the hash, through BarAnchorage's own
            // hashing.
            hash.Add(b.Anchorage);
        }
        // Laps are not serialized either, yet a lap change alters the hash.
        foreach (var lap in Laps)
            hash.Add(lap);
        return hash.ToHashCode();
    }
}
