using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;

using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.Member;


namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// The member's display outlines keyed by the covering that applies there: one
/// <see cref="SectionDrawing"/> per covering among the member's
/// <see cref="Blocks"/>.
/// </summary>
public sealed record SectionDrawings(
    ImmutableArray<CutBlock> Blocks,
    ImmutableDictionary<CutCovering, SectionDrawing> ByCovering)
{
    /// <summary>The outline at centreline coordinate <paramref name="x_m"/> — the
    /// drawing of the covering applying there.</summary>
    public SectionDrawing At(double x_m) => ByCovering[CutBlocks.CoveringAt(Blocks, x_m)];
}

/// <summary>
/// One covering's member outline: either the <c>Whole</c> section geometry or
/// the <c>Pieces</c> form (a slab geometry plus separate outline polygons),
/// each with its strands and the bars drawn with it.
/// </summary>
public abstract record SectionDrawing
{
    /// <summary>
    /// The private constructor is reachable only from the nested records, so Whole and Pieces are
    /// the only kinds of drawing.
    /// </summary>
    private SectionDrawing() { }

    /// <summary>The section geometry the drawing shows.</summary>
    public abstract GeometryState Geometry { get; }

    /// <summary>The strands drawn in the section.</summary>
    public abstract ImmutableArray<StrandDisplayData> Strands { get; }

    /// <summary>The bars drawn in the section; none unless set.</summary>
    public ImmutableArray<BarDisplayData> Bars { get; init; } = ImmutableArray<BarDisplayData>.Empty;

    /// <summary>The member drawn from a single section geometry.</summary>
    public sealed record Whole(
        GeometryState Geometry,
        ImmutableArray<StrandDisplayData> Strands)
        : SectionDrawing
    {
        /// <summary>
        /// This override binds the positional value to the inherited abstract member.
        /// </summary>
        public override GeometryState Geometry { get; } = Geometry;

        public override ImmutableArray<StrandDisplayData> Strands { get; } = Strands;
    }

    /// <summary>The member drawn in pieces: <see cref="Slab"/> is the section
    /// geometry the drawing reports as its <see cref="Geometry"/>, and
    /// <see cref="Outlines"/> carries the outline polygons drawn over it.</summary>
    public sealed record Pieces(
        GeometryState Slab,
        ImmutableArray<SectionOutlineInput.Polygon> Outlines,
        ImmutableArray<StrandDisplayData> Strands)
        : SectionDrawing
    {
        /// <summary>
        /// Geometry is computed from Slab and has no field of its own, so record equality compares
        /// only Slab.
        /// </summary>
        public override GeometryState Geometry => Slab;

        public override ImmutableArray<StrandDisplayData> Strands { get; } = Strands;
    }
}

/// <summary>
/// The realized section's state at one point of the member: the carried and
/// fully-bonded stages, the section frame they were worked on, and the
/// per-section results read from them.
/// </summary>
public sealed record SectionStageState(
    ZalroNo.Section.DesignCodes.StageSteps.StageState Carried,
    ZalroNo.Section.DesignCodes.StageSteps.StageState FullyBonded,
    SectionFrame Frame)
{
    /// <summary>The section's code stress verdicts at this point; none unless set.</summary>
    public ImmutableArray<CheckedStressState> CheckedStresses { get; init; } = ImmutableArray<CheckedStressState>.Empty;

    /// <summary>The sustained-load moment the section carries (kNm).</summary>
    public double Sustained_kNm { get; init; }

    /// <summary>Each tendon's transferred bond share at this point, in the
    /// frame's strand order.</summary>
    public required ImmutableArray<double> BondShares { get; init; }

    /// <summary>The tendons' share of the section's prestress (kN) in
    /// <paramref name="stage"/>'s state: for each strand, its bond share times
    /// its stress (at the stage's start or end, per <see cref="CheckedInstant"/>)
    /// times its area.</summary>
    public double PrestressForce_kN(Stage stage)
    {
        // The switch has no fallback arm, so an instant other than stage start or stage end
        // throws. Stage start reads the tendons' starting stresses.
        var tendons = CheckedInstant.Of(stage) switch
        {
            CheckedInstant.StageStart => FullyBonded.Uncracked.TendonsAtStart,
            CheckedInstant.StageEnd => FullyBonded.Uncracked.Tendons,
        };
        // BondShares and the tendon list are indexed by strand position in state order, so both
        // must be at least as long as StrandsInStateOrder. MPa × m² gives MN, and × 1000 gives kN:
        // 0.5 × 1395 MPa × 0.0001 m² × 1000 = 69.75 kN. No strands gives 0.
        return Frame.StrandsInStateOrder
            .Select((strand, i) =>
                BondShares[i] * tendons[i].Stress.Value.Megapascals * strand.Area_m2 * 1000.0)
            .Sum();
    }

    /// <summary>Whether the crack was open in the transportation state; changes
    /// the stage a lifting crack is reported in (see <see cref="CrackSetIn"/>).</summary>
    public bool CrackOpenedInTransport { get; init; }

    /// <summary>The stage the member steps in.</summary>
    public required Stage SteppedIn { get; init; }

    /// <summary>The stage the carried state's crack set in, or none when the
    /// carried state is uncracked.</summary>
    public Stage? CrackedIn => Carried.Crack is CrackState.Cracked c ? CrackSetIn(c.SetInStage) : default(Stage?);

    /// <summary>The stage a crack that set in at chain ordinal
    /// <paramref name="set"/> is reported as: a crack at the lifting stage's
    /// ordinal is reported in transport when the crack opened in transport;
    /// otherwise the stage at that ordinal from <see cref="SteppedIn"/>.</summary>
    public Stage CrackSetIn(int set)
        => CrackOpenedInTransport && set == Stages.ChainOrdinal(Stage.Transport)
            ? Stage.Transport
            : Stages.StageAtOrdinal(set, SteppedIn);

    /// <summary>The carried crack chain — the cracked chain when the carried
    /// state is cracked, the uncracked chain otherwise.</summary>
    public ChainState CarriedChain => Carried.Crack is CrackState.Cracked c ? c.Chain : Carried.Uncracked;

    /// <summary>The section's working bars: the frame's main rebar at the carried
    /// chain's rebar stresses, followed by the topping bars at the chain's first
    /// later rebar stresses (zero stress when the chain has none).</summary>
    public ImmutableArray<WorkingReinforcementState> Bars
    {
        get
        {
            // Every access rebuilds the list, so callers that read it repeatedly should keep the
            // result.
            var chain = this.CarriedChain;
            // Only the first set of later stresses applies to the topping. Without one, the
            // topping gets one zero per bar, so its stresses always match ToppingBars in count.
            var mesh = chain.LaterRebarStresses_MPa is [var m, ..]
                ? m
                : ImmutableCollectionsMarshal.AsImmutableArray(
                    this.Frame.ToppingBars.Select(_ => 0.0).ToArray());
            // Main bars come first, so the index of any topping bar is offset by the number of
            // main bars.
            var all = new List<WorkingReinforcementState>();
            all.AddRange(this.Frame.Bars.Select(
                (bar, i) => bar.Working(chain.RebarStresses_MPa[i])));
            all.AddRange(this.Frame.ToppingBars.Select(
                (bar, i) => bar.Working(mesh[i])));
            // The array is built fresh here and never held elsewhere, so wrapping it without a
            // copy cannot expose it to change.
            return ImmutableCollectionsMarshal.AsImmutableArray(all.ToArray());
        }
    }
}
