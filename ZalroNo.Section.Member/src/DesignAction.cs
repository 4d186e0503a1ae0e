using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

/// <summary>
/// One action on a member at a point (design bending + its animated evidence) — the section
/// is erected per combination; this type holds none. It also
/// carries the member's **torque** action. For a 2.10 one-way member the action is
/// **constructed by the caller** — the strong-axis combination's actions + diagram windows
/// paired at the section's position; nothing here looks at the other combinations.
/// </summary>
public sealed record DesignAction(MemberCombination Combination, SectionForces Forces, MomentWindow Window)
{
    /// <summary>
    /// Null only when built through the public constructor; every loading-backed member then yields
    /// null or its None value instead of calling into the stage loading.
    /// </summary>
    readonly StageLoading? _loading;
    /// <summary>
    /// Section index handed back to the stage loading with the combination on each lookup; read
    /// only alongside _loading.
    /// </summary>
    readonly int _section;

    /// <summary>
    /// Runner's per-location factory. The window resolves lazily into the combination's
    /// slot (<see cref="StageLoading.WindowFor"/>); the parameter lists and moment formulae
    /// are pure actions-state transforms the runner cannot predict per location — called
    /// only by a stage rule that needs them.
    /// </summary>
    internal DesignAction(MemberCombination combination, SectionForces forces, StageLoading loading, int section)
        : this(combination, forces, null!)
    {
        (_loading, _section) = (loading, section);
    }

    /// <summary>
    /// The internal constructor passes a null window, so the first read resolves it from the
    /// loading and caches it in the backing field; a window given to the public constructor is kept
    /// and never re-resolved.
    /// </summary>
    public MomentWindow Window { get => field ??= _loading!.WindowFor(Combination, _section); init; } = Window;

    /// <summary>**Panel** anchorage ends with the external backing bar beside a ledge at this
    /// location. Uniform for any window: non-empty iff the window is a **diagram-consuming** shape
    /// (Statics §4.10); empty otherwise.</summary>
    public IEnumerable<FlangePanelEnd> FlangePanelEnds(double? before_m, double? after_m)
        => Window is DiagramMomentWindow diagram ? diagram.FlangePanelEnds(before_m, after_m) : [];

    /// <summary>The combination's raw diagram moment at a location — the slab-strip diagram
    /// path (Std 373 §4.2.4 / 10e §4.2 cl.7).</summary>
    public double? MomentFromDiagramAt_kNm(double x_m) => Window is DiagramMomentWindow diagram ? diagram.MomentAt_kNm(x_m) : null;

    /// <summary>The torque action on the design's currently-examined `side` end — the
    /// integration chip's `T =` (see `StageLoading.TorqueDerivation`). Empty when the member carries no
    /// torque.</summary>
    public StepExpr? TorqueDerivation(CutSide side)
        => _loading?.TorqueDerivation(Combination, _section, !side.TorqueFromLeft(Forces));

    /// <summary>The design bending moment's steps with each line's X-parameter resolved by
    /// the caller (the runner) — the fan-reduced member-combination `DesignMoment` formula.</summary>
    public StepExpr? MomentDerivation(Func<Guid, string> nameOf, string combinationName, string annotation)
        => _loading?.MomentDerivation(Combination, _section, nameOf, combinationName, annotation);

    /// <summary>The combination's whole-member section forces at this section (Stage 1/3
    /// stage rules — member axial for the slab tension-lap bond).</summary>
    public SectionForces CompositeForces() => _loading?.CompositeFor(Combination, _section) ?? SectionForces.None;

    /// <summary>One load's contribution to the combination (the stress-test panel).</summary>
    public SectionForces ForcesOf(Guid loadId) => _loading?.ForcesOf(loadId, Combination, _section) ?? SectionForces.None;

    /// <summary>The step's own ledge bare reactions beside the check trunk's bearing
    /// (Statics §4.10) — empty unless the step owns backing-bar sizing.</summary>
    public LedgeLoads LedgeReactions() => _loading?.LedgeReactionsAt(Combination, _section) ?? LedgeLoads.None;

    /// <summary>Equal by value — combination, forces and the (resolved) window — not by how
    /// the action was built.</summary>
    public bool Equals(DesignAction? other)
        => ReferenceEquals(this, other)
            || other is not null
               && EqualityComparer<MemberCombination>.Default.Equals(Combination, other.Combination)
               && Forces.Equals(other.Forces)
               && EqualityComparer<MomentWindow>.Default.Equals(Window, other.Window);

    /// <summary>
    /// Hashes the same three values Equals compares, so an action built lazily and one built with
    /// an explicit equal window land in the same bucket; reading Window here resolves a lazy
    /// window.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Combination, Forces, Window);
}
