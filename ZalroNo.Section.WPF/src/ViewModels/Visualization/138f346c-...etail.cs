using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Section.WPF.Theming;
using SkiaSharp;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// Pure banding methods that turn utilization-tagged action points into the
/// LoadCasePoint lists the slice plot's marker overlays render. One method per
/// slice shape, so the bucket rule lives in exactly one place:
///   • FromSlice — a PerPlaneCloud slice (the classic MxN / MyN / MxMy views)
///   • FromZeroSlice  — one grouping plane at zero torsion (the Nz plot)
/// </summary>
internal static class LoadCaseMarkerBuckets
{
    /// <summary>
    /// Banded markers + governing stack + Selected-emphasis buckets for the
    /// SlicePlotView scatter overlay, for one cloud slice.
    ///
    /// A verdict-free case is charted as global context, keyed by Id against
    /// the cloud's per-plane VerdictFree set, not by a re-derivation of its
    /// status strings.
    ///
    /// Buckets: verdict-free members (global-context list) → Selected (the
    /// emphasis bucket) → Governing → Safe/Warning/Failing by the warning and
    /// failure thresholds. All utilisation values are percent, as
    /// UtilizationPercent carries them; they are turned into rates for the
    /// thresholds.
    /// </summary>
    public static SliceCategorizedData FromSlice(
        LoadCaseSlice slice, PerPlaneCloud cloud, double warningThreshold, double failureThreshold)
    {
        // Verdict-free membership lives on the cloud, keyed by SliceCase.Id.
        var governingId = cloud?.GoverningId;

        // Each plane filters by its own id set, but all three share one governing id. A null cloud
        // passes null sets, which turns off the plane filter in Bucket.
        ChartCategoryData mxN = Bucket(slice.MxNCases, cloud?.MxN, cloud, governingId, warningThreshold, failureThreshold);
        ChartCategoryData myN = Bucket(slice.MyNCases, cloud?.MyN, cloud, governingId, warningThreshold, failureThreshold);
        ChartCategoryData mxMy = Bucket(slice.MxMyCases, cloud?.MxMy, cloud, governingId, warningThreshold, failureThreshold);

        // The emphasis fill is the utilization colour of the selected case's own
        // MxN value. When no point is flagged it stays null.
        SKColor? selectedFill = null;
        // Only the MxN bucket decides the emphasis colour, and only its first selected point does.
        // Selected points in the MyN or MxMy buckets, or any further ones, never change the fill.
        LoadCasePoint? selected = mxN.Selected?.Count >= 1 ? mxN.Selected[0] : null;
        if (selected?.UtilizationPercent is double utilization)
        {
            // UtilizationPercent is a percent and the thresholds compare rates, so 85 becomes 0.85
            // here.
            System.Windows.Media.Color rgb = UtilizationCalculator.GetUtilizationColor(
                utilization / 100.0, warningThreshold, failureThreshold);
            selectedFill = rgb.AsSkColor();
        }

        return new SliceCategorizedData(mxN, myN, mxMy, selectedFill);
    }

    private static ChartCategoryData Bucket(
        IReadOnlyList<SliceCase> cases,
        System.Collections.Generic.IReadOnlySet<Guid>? cloudIds,
        PerPlaneCloud? cloud,
        Guid? governingId,
        double warningThreshold,
        double failureThreshold)
    {
        var safe = new List<LoadCasePoint>();
        var warning = new List<LoadCasePoint>();
        var failing = new List<LoadCasePoint>();
        var selected = new List<LoadCasePoint>();
        var governing = new List<LoadCasePoint>();
        var globalContext = new List<SlsContextPoint>();

        foreach (var sc in cases)
        {
            // A verdict-free case goes to the global-context list (only on the
            // plane(s) that name it), not to a utilization marker and not to
            // Governing/Selected.
            if (IsVerdictFree(cloud, sc))
            {
                // A null id set means there is no plane filter, so every verdict-free case is
                // kept.
                if (cloudIds is null || cloudIds.Contains(sc.Id))
                {
                    globalContext.Add(new SlsContextPoint(sc.Name, sc.X, sc.Y, sc.N_kN, sc.Mx_kNm, sc.My_kNm, sc.Id, sc.LimitState));
                }

                continue;
            }

            var point = new LoadCasePoint(sc.Name, sc.X, sc.Y, sc.N_kN, sc.Mx_kNm, sc.My_kNm, sc.UtilizationPercent);

            // This check comes before the plane filter. A selected case therefore lands in
            // Selected even when this plane's set does not name it, and it is never banded or
            // marked governing.
            if (sc.IsSelected)
            {
                selected.Add(point);
                continue;
            }

            if (cloudIds is null || cloudIds.Contains(sc.Id))
            {
                // The governing case is also banded below, so it shows in Governing and in one of
                // Safe, Warning or Failing.
                if (governingId.HasValue && sc.Id == governingId.Value)
                {
                    governing.Add(point);
                }

                // A case without a utilisation gets no band marker, but it can still be listed as
                // governing.
                if (sc.UtilizationPercent is double pct)
                {
                    Band(pct / 100.0, point, safe, warning, failing, warningThreshold, failureThreshold);
                }
            }
        }
        return new ChartCategoryData(safe, warning, failing, selected, governing, globalContext);
    }

    /// <summary>
    /// Banded markers for ONE plane of the grouping cloud at zero torsion — the
    /// lateral Nz plot. A case absent from the cloud is skipped.
    ///
    ///   • `pointSelector` projects each case onto this plane's axes;
    ///   • `fullActionUtilization` resolves each case's FULL-action utilisation
    ///     RATE ([0..1]); a case without one gets no marker.
    /// Verdict-free cases go to the global-context list.
    /// </summary>
    public static (List<LoadCasePoint> Safe, List<LoadCasePoint> Warning, List<LoadCasePoint> Failing,
        List<SlsContextPoint> GlobalContext) FromZeroSlice(
        IReadOnlyList<NMMPoint> loadCases, GroupingCloud? cloud,
        Func<NMMPoint, (double X, double Y)> pointSelector,
        Func<NMMPoint, double?> fullActionUtilization,
        double warningThreshold, double failureThreshold)
    {
        var safe = new List<LoadCasePoint>();
        var warning = new List<LoadCasePoint>();
        var failing = new List<LoadCasePoint>();
        var globalContext = new List<SlsContextPoint>();

        foreach (var nc in loadCases)
        {
            // A null cloud keeps every load case. Otherwise a case that is not a member of the
            // grouping plane is skipped.
            if (cloud is null || cloud.Members.Contains(nc.Id))
            {
                (double X, double Y) onPlane = pointSelector(nc);
                // Verdict-freedom is checked before utilisation, so a verdict-free case never gets
                // a band marker, even when it has a rate.
                if (IsVerdictFree(cloud, nc))
                {
                    globalContext.Add(new SlsContextPoint(nc.Name, onPlane.X, onPlane.Y,
                        nc.N_kN, nc.Mx_kNm, nc.My_kNm, nc.Id, nc.LimitState));
                }
                else if (fullActionUtilization(nc) is double rate)
                {
                    // The point carries percent like the slice markers do, so a rate of 0.92 is
                    // stored as 92.
                    Band(rate, new LoadCasePoint(nc.Name, onPlane.X, onPlane.Y,
                        nc.N_kN, nc.Mx_kNm, nc.My_kNm, rate * 100.0), safe, warning, failing,
                        warningThreshold, failureThreshold);
                }
            }
        }

        return (safe, warning, failing, globalContext);
    }

    private static void Band(double utilization, LoadCasePoint point,
        List<LoadCasePoint> safe, List<LoadCasePoint> warning, List<LoadCasePoint> failing,
        double warningThreshold, double failureThreshold)
    {
        // Band the utilisation rate against the warning and failure thresholds.
        switch (UtilizationMath.GetUtilizationStatus(utilization, warningThreshold, failureThreshold))
        {
            case UtilizationStatus.Failure: failing.Add(point); break;
            case UtilizationStatus.Warning: warning.Add(point); break;
            // Every status other than Failing or Warning lands in Safe.
            default: safe.Add(point); break;
        }
    }

    /// <summary>
    /// Per-plane verdict-freedom for a panel-side SliceCase, keyed by Id against
    /// the addressed plane's own verdict-free set. A null cloud passes no set.
    /// </summary>
    private static bool IsVerdictFree(PerPlaneCloud? cloud, SliceCase sc) =>
        VerdictFreeRule.Applies(cloud?.VerdictFree, sc.Id, sc.LimitState);

    /// <summary>
    /// Zero-slice (grouping-plane) shape of the same per-plane verdict-freedom
    /// rule: keyed by Id against the grouping plane's own verdict-free set.
    /// </summary>
    private static bool IsVerdictFree(GroupingCloud? cloud, NMMPoint point) =>
        VerdictFreeRule.Applies(cloud?.VerdictFree, point.Id, point.LimitState);
}
