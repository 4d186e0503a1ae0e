using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DomainObjects;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// A pre-prune of candidates. Uses a three-line rectangular estimator
/// (<see cref="EC2MomentEstimator"/>) as a filter. The estimate over-states
/// M_capacity, so it accepts every candidate the full-EC2 pass would accept
/// (ratio_est >= 1 implies ratio_full >= 1).
/// </summary>
public static class CandidatePruner {
    /// <summary>
    /// Worst per-sense bar-group utilization ratio at M_Ed on the sagging/hogging
    /// peak nodes of the governing envelopes. Returns <c>null</c> when neither sense
    /// can be evaluated (non-rectangular section, or compression present).
    /// </summary>
    public static double? EstimatedBendingUtilization(ReinforcementState reinforcement,
        LongitudinalPruneContext ctx) {
        if (!ctx.IsRectangular || !ctx.NoAxialCompression) return null;

        // Sagging governor <-> tensile steel at the bottom; hogging governor <-> top.
        var sagging = ForSense(reinforcement, ctx, ctx.MaxSaggingM_Ed_kNm, tensionAtBottom: true);
        var hogging = ForSense(reinforcement, ctx, ctx.MaxHoggingM_Ed_kNm, tensionAtBottom: false);

        // An infinite ratio in either sense dominates the maximum, so missing steel on one
        // governing face always wins.
        return (sagging, hogging) switch {
            (null, null) => null,
            (double a, null) => a,
            (null, double b) => b,
            (double a, double b) => Math.Max(a, b),
        };
    }

    private static double? ForSense(ReinforcementState reinforcement, LongitudinalPruneContext ctx,
        double m_Ed_kNm, bool tensionAtBottom) {
        if (m_Ed_kNm <= 0) return null;

        var midHeight = ctx.Height_mm / 2.0;
        // Strict comparisons put a bar lying exactly at mid-height in neither group, so it adds no
        // area to either sense.
        var group = reinforcement.Bars
            .Where(b => tensionAtBottom ? b.Y < midHeight : b.Y > midHeight)
            .ToImmutableList();
        if (group.Count == 0) return double.PositiveInfinity; // no steel on the governing face

        var bgAs = group.Sum(BarArea);
        // Area-weighted centroid of the group. Two equal bars at Y = 40 and Y = 60 give 50, so
        // with Height 500 the bottom-face d is 450.
        var centroid = group.Sum(b => b.Y * BarArea(b)) / bgAs;
        var d = tensionAtBottom ? ctx.Height_mm - centroid : centroid;

        var capacity = EC2MomentEstimator.EstimateMomentCapacity(
            ctx.Width_mm, d, bgAs, ctx.F_cd_MPa, ctx.F_yd_MPa, ctx.Block);

        // The margin inflates capacity, which lowers the ratio and keeps the filter lenient. A
        // margin of 0.1 turns 200 kNm into 220 kNm.
        var mCap = capacity.KilonewtonMeters * (1.0 + ctx.PruneMargin);
        // A non-positive capacity yields infinity rather than dividing by zero, so the candidate
        // can never pass.
        return mCap > 0 ? m_Ed_kNm / mCap : double.PositiveInfinity;
    }

    private static double BarArea(ReinforcementBarState b) =>
        ReinforcementBarCatalog.BarAreaMm2(b.Diameter);
}
