using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.Projections;

/// <summary>The single projection that answers "which cases cracked, and at
/// what reported arm", from the run's
/// <c>DesignCheckRunRich.CrackedAtTheAnchorage</c> membership. The reported
/// actions are taken through <c>NMMPointProjection.ReportedArm</c> with the
/// sense from <c>NMMPointProjection.ReportedSense</c>, never from the raw
/// membership entry by position.</summary>
public static class CrackedCaseMarkers
{
    /// <summary>Load case → REPORTED Actions and bending ratio. Empty unless
    /// the Run carries cracked cases. The governing bending case takes its
    /// ratio from the bending check's utilization; every other case from the
    /// per-case ranking, or null when it has none.</summary>
    public static ImmutableDictionary<Guid, CrackedCase> Cases(DesignCheckRun? run)
    {
        var cracked = run?.Rich.CrackedAtTheAnchorage;
        // A null run or an empty membership gives no markers at all.
        if (cracked is null || cracked.IsEmpty)
            return ImmutableDictionary<Guid, CrackedCase>.Empty;

        var bending = run!.Results.FirstOrDefault(
            r => r.CheckType == DesignCheckType.UlsBending);

        // The governing bending case takes its ratio from the check's utilization. Every other
        // case is looked up in the ranking under the (UlsBending, case id) key. When no
        // bending result exists, every case uses the ranking.
        return cracked.ToImmutableDictionary(
            c => c.Key,
            c => new CrackedCase(
                NMMPointProjection.ReportedArm(c.Value, NMMPointProjection.ReportedSense(run, c.Key)),
                bending?.GoverningLoadCaseId == c.Key
                    ? LoadCaseBreakdownProjection.CaseRatio(bending.Utilization)
                    : run.Rich.PerCaseRankingUtilization.TryGetValue(
                          (DesignCheckType.UlsBending, c.Key), out var r) ? r : null));
    }

    /// <summary>Partition NMM points by the cracked substitution. Returns the
    /// UNCHANGED list and an empty one when there is no outline or the run has
    /// no cracking. Cracked points are moved to the second list with their
    /// reported (crack-limited) N and moments.</summary>
    public static (IReadOnlyList<NMMPoint> Remaining, IReadOnlyList<NMMPoint> Cracked) Split(
        IReadOnlyList<NMMPoint> points,
        CrackedOutline? outline,
        DesignCheckRun? run)
    {
        // A missing outline counts as no cracking, even when the run has cracked cases.
        var cracked = outline is not null ? run?.Rich.CrackedAtTheAnchorage : null;
        if (cracked is null || cracked.IsEmpty)
            return (points, Array.Empty<NMMPoint>());

        var remaining = new List<NMMPoint>(points.Count);
        var crackedPts = new List<NMMPoint>();
        foreach (var point in points)
        {
            // Points are matched to cracked cases by Id. Unmatched points keep their original
            // order in the first list.
            if (!cracked.TryGetValue(point.Id, out var actions))
            {
                remaining.Add(point);
                continue;
            }

            // End-aware sense reconstruction — never stuff the cracked value
            // into the governing axis by position alone.
            var shown = NMMPointProjection.ReportedArm(actions, NMMPointProjection.ReportedSense(run, point.Id));

            // The copy keeps every other field of the point and replaces only N, Mx and My.
            crackedPts.Add(point with
                {
                    N_kN = shown.N.Kilonewtons,
                    Mx_kNm = shown.Mx.KilonewtonMeters,
                    My_kNm = shown.My.KilonewtonMeters
                });
        }

        return (remaining, crackedPts);
    }

    /// <summary>REPORTED-values slice overlay — the projection of the
    /// <see cref="Cases"/> record onto a solved slice. A slice that was never
    /// cracked, or a Run without cracked cases, is returned unchanged.
    /// Otherwise each cracked case in the three slice series takes the
    /// reported position, forces and utilization.</summary>
    public static LoadCaseSlice Rejudge(LoadCaseSlice slice, DesignCheckRun? run)
    {
        var cracked = Cases(run);
        if (slice.OnceCracked is null || cracked.IsEmpty)
            return slice;

        return slice with
        {
            MxNCases = At(slice.MxNCases, a => (a.Mx.KilonewtonMeters, a.N.Kilonewtons)),
            MyNCases = At(slice.MyNCases, a => (a.My.KilonewtonMeters, a.N.Kilonewtons)),
            MxMyCases = At(slice.MxMyCases, a => (a.Mx.KilonewtonMeters, a.My.KilonewtonMeters))
        };

        // The selector picks the two reported components that become X and Y for this series. For
        // MxMy both are moments: Mx goes on X and My on Y.
        ImmutableArray<SliceCase> At(
            IReadOnlyList<SliceCase> cases,
            Func<UlsDesignActions, (double Axis, double Force)> at) =>
            cases.Select(sc =>
            {
                // Cases absent from the cracked set pass through as the same instances.
                if (!cracked.TryGetValue(sc.Id, out var marker))
                    return sc;
                var a = marker.Actions;
                var (axis, force) = at(a);
                // The ratio is scaled to a percent, so 0.85 shows as 85. A null ratio makes the
                // product null; a selected case then keeps its own percent, and any other case
                // shows none.
                return sc with
                {
                    X = axis,
                    Y = force,
                    N_kN = a.N.Kilonewtons,
                    Mx_kNm = a.Mx.KilonewtonMeters,
                    My_kNm = a.My.KilonewtonMeters,
                    UtilizationPercent = marker.Ratio * 100 ?? (sc.IsSelected ? sc.UtilizationPercent : null)
                };
            }).ToImmutableArray();
    }

    /// <summary>One cracked load-case marker overlay: the REPORTED
    /// (crack-limited, end-sensed) capacity force and moments, and the case's
    /// bending ratio (null when no ratio is known for the case).</summary>
    public sealed record CrackedCase(UlsDesignActions Actions, double? Ratio);
}
