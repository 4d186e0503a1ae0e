using System.Collections.Immutable;
using UnitsNet;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.Member;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// The readings a stage's checks take at a cut: the shear read where a point load sits, the
/// marked loads that keep their reduction, a fibre's depth on a cracked section, and the loads on
/// the ledges.
/// </summary>
internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    /// <summary>A shear row read here, where a point load near a support governs the shear.</summary>
    private static DesignCheckResult ShearReadHere(
        DesignCheckResult row, ShearNearASupport.ReadHereForAPointLoad pointLoad) =>
        ReadHereForAPointLoad(row, pointLoad.PointLoad_m);

    /// <summary>
    /// Whether a marked load reduces the shear at its support, so the links between it and the
    /// support are counted: a load whose reduction is withheld at an unanchored end does not.
    /// </summary>
    private static bool IsNearASupport(MarkedLoad load) => load.WithheldBecause is null;

    /// <summary>
    /// The depth of the fibre at <paramref name="y_m"/> on a cracked section, measured from its
    /// compression face as its neutral axis depth is.
    /// </summary>
    private static double DepthFromTheTop(ElasticSectionState.Cracked cracked, double y_m) =>
        cracked.Frame.DepthOf(new Point(Length.Zero, Length.FromMeters(y_m))).Meters;

    /// <summary>A case's loads on the ledges at this cut, keyed by the case.</summary>
    private static (Guid, LedgeLoads) LedgeLoadsFor(
        SectionInput<SectionStageState> input, MemberDesignCase designCase) =>
        (designCase.Id, input.Actions[designCase.CaseIndex].LedgeReactions());

    /// <summary>The reaction the cases' ledge loads put on one side's ledge, none where no load bears there.</summary>
    private static IEnumerable<LedgeReaction> LedgeSideReactions(
        SectionInput<SectionStageState> input, IEnumerable<(Guid, LedgeLoads)> chain, LedgeSide side,
        double projection_mm, Expr setback, double? span_m) =>
        new LedgeReactionScope { reactions = chain }.ReactionsOn(side, projection_mm, setback, span_m);

    private sealed partial class LedgeReactionScope
    {
        /// <summary>Each case's loads on the two ledges.</summary>
        public IEnumerable<(Guid, LedgeLoads)> reactions = [];
    }

    /// <summary>
    /// The strands of one layer a partial block cuts: they re-anchor at both of the block's ends.
    /// </summary>
    private sealed class BlockLayerGroups
    {
        public DebondGroupScope owner = null!;
        public CutBlock block = null!;

        /// <summary>The layer at each end of the block, with the number of its strands the block cuts; none where it cuts none.</summary>
        internal IEnumerable<(StrandLayer, double, int)> GroupsOf(StrandLayer layer)
        {
            var slab = owner.owner._slab;
            var footprint_m = owner.owner._plan.StrandFootprint_m;
            var cut = layer.TendonIds.Count(id => block.Cuts(slab.AcrossOf(id), footprint_m));
            return cut == 0 ? [] : [(layer, block.FromX_m, cut), (layer, block.ToX_m, cut)];
        }
    }
}
