using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Draws the 3D Interaction (MxMyN) viewport as data, with no UI toolkit: the load-case
/// points mapped into model space (<see cref="LoadPoint"/>, <see cref="NToZ"/>) and the whole
/// scene (<see cref="Build"/>).
/// </summary>
public static class MxMyN3DRenderer
{
    /// <summary>
    /// Maps a load case into the Interaction 3D viewport's coordinate system.
    /// </summary>
    public static Interaction3DPoint LoadPoint(NMMPoint point) =>
        new(point.N_kN, point.Mx_kNm, point.My_kNm);

    /// <summary>
    /// Maps axial force N to a scaled Z coordinate, using the viewport's z-scale.
    /// </summary>
    public static double NToZ(double n_kN, double zScale) => -n_kN * zScale;

    /// <summary>
    /// Projects the aggregate scene into viewport render data.
    /// </summary>
    /// <param name="surface">The active aggregate surface, or null for the empty scene.</param>
    /// <param name="loadCases">Scene-wide NMM results.</param>
    /// <param name="cloud">Visible grouping subset. Null renders the whole cloud (no grouping active).</param>
    /// <param name="settings">Threshold, selection and cracked-case settings.</param>
    public static MxMyN3DRenderModel Build(
        Interaction3DSurface? surface,
        IReadOnlyList<NMMPoint> loadCases,
        GroupingCloud? cloud,
        Settings settings)
    {
        // A null surface yields the empty scene without reading the load cases.
        if (surface is null)
            return MxMyN3DRenderModel.Empty;

        var (surfaceZScale, mxMax, myMax, nMaxScaled, bounds) = ComputeSurfaceExtents(surface);
        var axes = BuildAxesSpec(mxMax, myMax, nMaxScaled);
        // Spheres take the z-scale straight from the surface, so they keep it even when the
        // extents fall back to a scale of 1.
        var zScale = UtilizationMath.CalculateZScale(surface);

        var (spheres, slsContexts) = BuildSpheres(loadCases, cloud, settings, surface, zScale);

        return new MxMyN3DRenderModel(surfaceZScale, mxMax, myMax, nMaxScaled, bounds, axes, spheres, slsContexts);
    }

    /// <summary>
    /// Computes the z-scale and the absolute maxima used for axis scaling, plus a full-surface
    /// bounds box for framing the camera.
    /// </summary>
    private static (double ZScale, double MxMax, double MyMax, double NMaxScaled, RenderBounds3D? Bounds) ComputeSurfaceExtents(
        Interaction3DSurface surface)
    {
        const double fallbackMax = 100;   // chart-unit fallback for missing/degenerate surface
        static (double, double, double, double, RenderBounds3D?) Fallback() => (1, fallbackMax, fallbackMax, fallbackMax, null);

        var points = surface.SurfacePoints;
        var thetaCount = surface.ThetaCount;
        var pointsPerCurve = surface.PointsPerCurve;

        // Fewer than two curves, or fewer than two points per curve, gives the fallback: scale 1,
        // maxima of 100 and no camera bounds.
        if (thetaCount < 2 || pointsPerCurve < 2)
            return Fallback();

        // SurfacePoints is an invariant-shaped jagged array (Interaction3DSurface.SurfacePoints
        // doc: SurfacePoints[i].Length == PointsPerCurve for all i). Validate once here so
        // the loops below can iterate without per-element guards. Defends against a caller
        // who hand-assembles the surface and breaks the invariant.
        for (var i = 0; i < thetaCount; i++)
            if (points[i].Length != pointsPerCurve)
                return Fallback();

        var zScale = UtilizationMath.CalculateZScale(surface);
        // Both counts are at least 2, so this sequence is never empty and the Max and Min calls
        // below cannot throw.
        var allPoints = points.SelectMany(row => row).ToList();

        // Absolute maxima size the symmetric axes. The signed minima below feed the camera bounds.
        var mxMax = allPoints.Max(p => Math.Abs(p.Mx_kNm));
        var myMax = allPoints.Max(p => Math.Abs(p.My_kNm));
        var nMax = allPoints.Max(p => Math.Abs(p.N_kN));
        var nMaxScaled = nMax * zScale;

        var mxMin = allPoints.Min(p => p.Mx_kNm);
        var myMin = allPoints.Min(p => p.My_kNm);
        // NToZ negates N, so the largest N gives the lowest z. Example: N from -500 to 2000 kN
        // with z-scale 0.1 gives zLow -200, zHigh 50 and height 250.
        var zLow = NToZ(allPoints.Max(p => p.N_kN), zScale);
        var zHigh = NToZ(allPoints.Min(p => p.N_kN), zScale);

        var width = mxMax - mxMin;
        var depth = myMax - myMin;
        var height = zHigh - zLow;

        // Degenerate surface (e.g. a pure-compression block whose every ray clips to N only,
        // collapsing the X/Y extent) is not centerable — drop the bounds so the caller skips
        // framing rather than aiming the camera at a point.
        var bounds = Viewport3DGuards.IsUsableBounds(mxMin, myMin, zLow, width, depth, height)
            ? new RenderBounds3D(mxMin, myMin, zLow, width, depth, height)
            : (RenderBounds3D?)null;

        return (zScale, mxMax, myMax, nMaxScaled, bounds);
    }

    /// <summary>
    /// Builds engine-unit axis geometry (line lengths, arrow sizes, cone heights in chart
    /// units).
    /// </summary>
    private static MxMyN3DAxesSpec BuildAxesSpec(double mxMax, double myMax, double nMaxScaled)
    {
        // Adds 10% headroom over the largest extent, and below 10 the axes use 100. Example:
        // maxima 200, 150 and 180 give maxValue 220, axis length 440, tube radius about 15.7,
        // cylinder radius about 62.9 and arrow height about 3.7.
        var maxValue = Math.Max(Math.Max(mxMax, myMax), nMaxScaled) * 1.1;
        if (maxValue < 10)
            maxValue = 100; // safety against degenerate surfaces

        var arrowHeight = maxValue / 60;
        var tubeLength = maxValue * 1.08;

        var axisLength = maxValue * 2;
        var tubeRadius = axisLength / 28;
        var cylinderRadius = axisLength / 7;

        return new MxMyN3DAxesSpec(
            AxisLength: maxValue,
            BaseDiameter: arrowHeight,
            LabelOffset: tubeLength,
            GridSize: axisLength,
            MinorGridDistance: tubeRadius,
            MajorGridDistance: cylinderRadius);
    }

    /// <summary>
    /// Builds the coloured utilization spheres and the SLS-context circles. Each point is
    /// first narrowed to the visible subset — the whole set, or one selected grouping block
    /// when grouping is active.
    /// </summary>
    private static (
        IReadOnlyList<LoadCaseSphereVisual> Spheres,
        IReadOnlyList<SlsContextSphereVisual> SlsContexts) BuildSpheres(
            IReadOnlyList<NMMPoint> loadCases,
            GroupingCloud? cloud,
            Settings settings,
            Interaction3DSurface surface,
            double zScale)
    {
        // No load cases gives both lists empty.
        if (loadCases.Count == 0)
            return ([], []);

        // The whole set, or one selected grouping block when grouping is active.
        // Cloud membership is an id set — one O(1) lookup per point.
        var spheres = new List<LoadCaseSphereVisual>(loadCases.Count);
        var slsContexts = new List<SlsContextSphereVisual>();

        foreach (var loadCase in loadCases)
        {
            // A null cloud keeps every case. Otherwise only its members are drawn.
            if (cloud is not null && !cloud.Members.Contains(loadCase.Id))
                continue;

            // A cracked case is drawn at its crack-adapted state rather than at its
            // persisted position. Clean cases fall back to the unchanged persisted point.
            var cracked = settings.Cracked.GetValueOrDefault(loadCase.Id);
            // A cracked marker's actions replace the persisted N, Mx and My, converted to kN and
            // kNm.
            var load = cracked is null
                ? LoadPoint(loadCase)
                : new Interaction3DPoint(
                    cracked.Actions.N.Kilonewtons,
                    cracked.Actions.Mx.KilonewtonMeters,
                    cracked.Actions.My.KilonewtonMeters);

            // Built only for cases routed to the SLS-context circles. It uses the possibly
            // crack-adapted load.
            SlsContextSphereVisual Context() => new(
                loadCase.Id, loadCase.Name,
                new RenderPoint3D(load.Mx_kNm, load.My_kNm, NToZ(load.N_kN, zScale)),
                load.N_kN, load.Mx_kNm, load.My_kNm,
                loadCase.LimitState.DisplayName());

            // A non-finite coordinate drops the case entirely, as neither sphere nor circle. This
            // runs before the verdict-free check, so such a case never reaches the context list.
            if (!double.IsFinite(load.N_kN) || !double.IsFinite(load.Mx_kNm) || !double.IsFinite(load.My_kNm))
                continue;

            var position = new RenderPoint3D(load.Mx_kNm, load.My_kNm, NToZ(load.N_kN, zScale));

            // A verdict-free member (the section itself is non-conformant) is not drawn as a
            // coloured utilization sphere at all — it is routed to the SLS-context circles.
            if (VerdictFreeRule.Applies(cloud?.VerdictFree, loadCase.Id, loadCase.LimitState))
            {
                slsContexts.Add(Context());
                continue;
            }

            // The selected case uses its exact converged ratio; a cracked case carries its own
            // ratio; any other case is ray-cast against the surface, a miss counting as 0.
            double? ratio = settings.SelectedId == loadCase.Id && settings.SelectedExactRatio is { } exactRatio
                ? exactRatio
                : cracked is null
                    ? UtilizationMath.TryComputeRay(
                        load, surface, zScale, settings.WarningThreshold, settings.FailureThreshold)?.Ratio ?? 0
                    : cracked.Ratio;

            // Only a cracked marker without a ratio gets here, since the exact ratio and the
            // ray-cast result (a miss counts as 0) are never null. The case is shown as a context
            // circle instead.
            if (ratio is null)
            {
                slsContexts.Add(Context());
                continue;
            }

            // Status uses the same warning and failure thresholds that were passed to the
            // ray-cast.
            var status = UtilizationMath.GetUtilizationStatus(
                ratio.Value, settings.WarningThreshold, settings.FailureThreshold);

            spheres.Add(new LoadCaseSphereVisual(
                loadCase.Id, loadCase.Name, position,
                load.N_kN, load.Mx_kNm, load.My_kNm,
                ratio.Value, status));
        }

        return (spheres, slsContexts);
    }

    /// <summary>
    /// Settings context for the Interaction 3D viewport. Bundles the
    /// threshold values and the currently selected load case, if any.
    /// </summary>
    /// <param name="WarningThreshold">Utilization ratio threshold for the warning status.</param>
    /// <param name="FailureThreshold">Utilization ratio threshold for the failure status.</param>
    /// <param name="SelectedId">Load case currently selected; null when nothing is selected.</param>
    /// <param name="SelectedExactRatio">
    /// The selected load case's exact utilization ratio, used for its sphere instead of the
    /// ray-cast in <see cref="UtilizationMath.TryComputeRay"/>. Null when the load case has no
    /// such ratio or when no load case is selected.
    /// </param>
    /// <param name="Cracked">
    /// Cracked-case markers, keyed by load case Id. For a member carrying an entry, the 3D
    /// viewport draws the sphere at the crack-adapted state and uses the marker's ratio.
    /// Empty when nothing is cracked.
    /// </param>
    public sealed record Settings(
        double WarningThreshold,
        double FailureThreshold,
        Guid? SelectedId,
        double? SelectedExactRatio,
        IReadOnlyDictionary<Guid, Projections.CrackedCaseMarkers.CrackedCase> Cracked);
}
