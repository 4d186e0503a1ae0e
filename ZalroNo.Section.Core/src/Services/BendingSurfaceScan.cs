/*
 * Measures how much of a section's 3D interaction surface a set of design actions uses, as a
 * load-to-capacity ratio. ScanReading scans every arm of the actions and keeps the highest
 * reading, and ScanUtilization returns just its ratio. Each arm becomes an (N, Mx, My) point in kN
 * and kNm, which is then measured by a constant-axial search, a directional solve or a plain ray
 * cast, checked in that order.
 */
using System.Linq;

using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Loads;

using UnitsNet.Units;

namespace ZalroNo.Section.Core.Services;

public static class BendingSurfaceScan
{
    public static double ScanUtilization(
        this EC2BendingStrengthCalculator calculator,
        Interaction3DSurface surface,
        UlsDesignActions actions,
        UlsLoadPath loadPath,
        bool sectionHasCoupledBendingAxes)
    {
        return calculator.ScanReading(surface, actions, loadPath, sectionHasCoupledBendingAxes).UtilizationRatio;
    }

    public static BendingScanReading ScanReading(
        this EC2BendingStrengthCalculator calculator,
        Interaction3DSurface surface,
        UlsDesignActions actions,
        UlsLoadPath loadPath,
        bool sectionHasCoupledBendingAxes)
    {
        // Aggregate has no seed, so an empty Arms sequence throws; on equal ratios the strict
        // comparison keeps the earlier arm.
        return actions.Arms.Select(arm => ScanOneDirection(surface, arm, loadPath, sectionHasCoupledBendingAxes)).Aggregate((governing, next) => next.UtilizationRatio > governing.UtilizationRatio ? next : governing);
    }

    static BendingScanReading ScanOneDirection(
        Interaction3DSurface surface,
        UlsDesignActions actions,
        UlsLoadPath loadPath,
        bool sectionHasCoupledBendingAxes)
    {
        var (load, zScale) = (new Interaction3DPoint(actions.N.Kilonewtons, actions.Mx.KilonewtonMeters, actions.My.KilonewtonMeters, null), UtilizationMath.CalculateZScale(surface));

        if (loadPath is UlsLoadPath.ConstantAxial)
            return ScanConstantAxialUtilization(surface, load, zScale);

        if (UlsFailureStateResolver.NeedsDirectionalSolve(
            sectionHasCoupledBendingAxes,
            actions.Mx.KilonewtonMeters,
            actions.My.KilonewtonMeters))
        {
            var resolution = UtilizationMath.TryComputeRay(load, surface, zScale, 1.0, 1.0);
            // A null resolution reads as zero utilization, not as Unresolvable.
            return Proportional(resolution?.Ratio ?? 0);
        }

        var ray = UtilizationMath.RayCast(load, surface, zScale);

        // A load within 1e-10 of the origin has no direction to cast along, so it counts as zero.
        if (ray.DLoad < 1e-10)
            return Proportional(0);

        // Load distance over hit distance: DLoad 2 and T 4 give 0.5.
        if (ray.HitSegment)
            return Proportional(ray.DLoad / ray.T);

        // With no segment hit, the largest projection serves as capacity.
        if (ray.MaxProjection > 1e-10)
            return Proportional(ray.DLoad / ray.MaxProjection);

        return BendingScanReading.Unresolvable;
    }

    private static BendingScanReading Proportional(double utilization) =>
        new(utilization, UlsUtilizationBasis.ProportionalScale);

    private static BendingScanReading ScanConstantAxialUtilization(
        Interaction3DSurface surface,
        Interaction3DPoint load,
        double zScale)
    {
        // A scale factor s becomes utilization 1/s, so 2.0 gives 0.5; a non-positive factor gives
        // infinity and no factor gives 0.
        var biaxialScale = UtilizationMath.TryComputeConstantAxialScale(load, surface, zScale) is { } biaxial
            ? (biaxial > 0 ? 1.0 / biaxial : double.PositiveInfinity) : 0.0;
        var axialUtilization = 0.0;

        // Magnitudes are used, so N -500 against capacity -2000 gives 0.25.
        if (System.Math.Abs(load.N_kN) >= 1e-3 && UtilizationMath.TryReadAxialCapacity(surface, load.N_kN) is { } axialCapacity && System.Math.Abs(axialCapacity) > 1e-3)
            axialUtilization = System.Math.Abs(load.N_kN) / System.Math.Abs(axialCapacity);

        // On a tie the moment basis is reported.
        return axialUtilization > biaxialScale
            ? new(axialUtilization, UlsUtilizationBasis.AxialForce)
            : new(biaxialScale, UlsUtilizationBasis.MomentAtHeldAxial);
    }
}
