namespace ZalroNo.Section.Core.Projections;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.Core.State;

/// <summary>One display row's bars: the stable key the editor's edit buffer is keyed on, the
/// bars in X order, their shared Y, and whether this group is the merge's source half.</summary>
public readonly record struct BarRowDisplayGroup(
    Guid RowId, ImmutableList<ReinforcementBarState> Bars, double Y, bool IsPendingMergeSource);

/// <summary>
/// Groups bars into display rows at computation time.
///
/// Bar Y is exactly equal across rows by construction (the add/drag/edit commands write
/// the identical Y onto every bar of a row, and the graph displays the raw value), so
/// quantised exact equality identifies a row.
///
/// Grouping is computed here, in the one place, rather than in the concrete section: a
/// section is rebuilt by the analysis on every geometry change too, so grouping there
/// would recompute the same structure at a second site for no benefit. One pure function
/// serves both consumers — the graph's row-label model and the reinforcement editor —
/// and the transient pending-merge group is appended by the same rule for both.
/// </summary>
internal static class BarRowGroupingProjection
{
    // Metres. Far below any real separation between distinct rows, far above the noise
    // width that genuine coincidence at the same layer produces.
    private const double Q = 0.01;

    /// <summary>
    /// Rounds to the nearest Q. For example, 0.2449 m gives 24.49, which rounds to 24, and 0.2351 m
    /// gives 23.51, which also rounds to 24. Two Ys 9.8 mm apart therefore share a layer.
    /// </summary>
    internal static long Quantize(double y) => (long)Math.Round(y / Q);

    /// <summary>
    /// Groups come out in ascending quantised Y, with bars in ascending X inside each group. Every
    /// group holds at least one bar.
    /// </summary>
    public static ImmutableList<BarRowDisplayGroup> Compute(
        IReadOnlyList<ReinforcementBarState> bars,
        PendingRowMerge? pendingMerge)
    {
        using (PerformanceLogger.Time("BarRowGroupingProjection.Compute", $"bars={bars.Count}"))
        {
            // Returns the shared empty list, so repeated empty inputs give the same reference
            // downstream.
            if (bars.Count == 0)
            {
                return ImmutableList<BarRowDisplayGroup>.Empty;
            }

            // Null means no merge is pending, which skips the split test on every layer.
            var sourceIds = pendingMerge is null
                ? null
                : new System.Collections.Generic.HashSet<Guid>(pendingMerge.SourceBarIds);

            var result = ImmutableList.CreateBuilder<BarRowDisplayGroup>();
            var byLayer = bars.GroupBy(b => Quantize(b.Y)).OrderBy(g => g.Key);
            foreach (var layer in byLayer)
            {
                var all = layer.OrderBy(b => b.X).ToImmutableList();

                if (sourceIds is not null)
                {
                    var srcBars = all.Where(b => sourceIds.Contains(b.Id)).ToImmutableList();
                    var keepBars = all.Where(b => !sourceIds.Contains(b.Id)).ToImmutableList();
                    // A layer is split only when it holds both source and non-source bars. A layer
                    // made up entirely of source bars stays one ordinary, unflagged group.
                    if (srcBars.Count > 0 && keepBars.Count > 0)
                    {
                        // The kept half is added before the source half, so the source group
                        // always follows its layer's remaining bars.
                        result.Add(MakeGroup(keepBars, isPendingMergeSource: false));
                        result.Add(MakeGroup(srcBars, isPendingMergeSource: true));
                        continue;
                    }
                }

                result.Add(MakeGroup(all, isPendingMergeSource: false));
            }

            return result.ToImmutable();
        }
    }

    /// <summary>
    /// RowId is the smallest Guid in the group. It stays the same while that bar remains, however
    /// the X order changes. Y comes from the first bar, which is valid because callers never pass
    /// an empty list and bars in one layer share Y.
    /// </summary>
    private static BarRowDisplayGroup MakeGroup(
        ImmutableList<ReinforcementBarState> bars, bool isPendingMergeSource) =>
        new(RowId: bars.Min(b => b.Id),
            Bars: bars,
            Y: bars[0].Y,
            IsPendingMergeSource: isPendingMergeSource);

    /// <summary>
    /// Whether a pending merge still describes what is on screen: at least one source id
    /// still exists and all surviving sources sit at the target layer. The layer is
    /// compared in the same quantised units as every other decision here. A drag clears
    /// the merge conservatively — the reposition can have left the drag-start bar at its
    /// source layer, where no drop-time snap recomputes the target.
    /// </summary>
    public static bool IsMergeStillValid(
        IReadOnlyList<ReinforcementBarState> bars, PendingRowMerge? pm)
    {
        // With no merge there is nothing to keep on screen.
        if (pm is null)
        {
            return false;
        }

        var sourceIds = new System.Collections.Generic.HashSet<Guid>(pm.SourceBarIds);
        var surviving = bars.Where(b => sourceIds.Contains(b.Id)).ToList();
        // Every source bar having been deleted also invalidates the merge.
        return surviving.Count != 0 && surviving.All(b => Quantize(b.Y) == Quantize(pm.TargetY));
    }

    /// <summary>
    /// Reactive stream of display-row groups. Shares a single underlying evaluation and
    /// replays the latest groups to late subscribers.
    ///
    /// Recomputation is gated on a change of (bars, geometry): selection and most
    /// transient view state read sources this stream does not depend on, so they trigger
    /// neither a grouping run nor — by downstream reference-equality short-circuit — a
    /// label rebuild. The pending merge is an extra change source, independent of bars.
    /// </summary>
    public static IObservable<ImmutableList<BarRowDisplayGroup>> Create(
        IObservable<(ImmutableList<ReinforcementBarState> Bars, double SectionLowestY, double SectionHighestY)> barsAndGeometry,
        IObservable<PendingRowMerge?> pendingMerge)
    {
        // The tuple comparison treats the bar list by reference and the two bounds by value. The
        // bounds gate recomputation but are dropped before Compute. Once the last subscriber
        // leaves, RefCount disconnects, and a later subscriber triggers a fresh evaluation.
        return barsAndGeometry
            .DistinctUntilChanged()
            .CombineLatest(pendingMerge.DistinctUntilChanged(),
                (bg, pm) => (bg.Bars, pm))
            .Select(t => Compute(t.Bars, t.pm))
            .Replay(1)
            .RefCount();
    }
}
