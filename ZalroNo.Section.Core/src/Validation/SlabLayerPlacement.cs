/*
 * Places smeared slab layers by depth, with each layer modelled as a rebar disk. Each disk is
 * tested against the concrete outline at mid-width and against other disks for the 2 mm minimum
 * clearance. FindFreeDepth walks through depths step by step and returns the first depth that
 * passes both tests.
 */
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Core.Validation;

public static class SlabLayerPlacement
{
    private const double SmearedLayerX_mm = 0;

    public const double WalkPitchGap_mm = 20;

    public static OccupancyDisk DiskAt(Guid id, double depthY_mm, double diameter_mm)
        => new(id, SmearedLayerX_mm, depthY_mm, diameter_mm, ElementKind.Rebar);

    public static GeometryProblem.Cause? ConcreteProblem(
        double depthY_mm, double diameter_mm, double sectionWidth_mm, Geometry? grossOutline)
    {
        if (grossOutline is null)
            return null;

        // The concrete tests use the section's mid-width, while DiskAt places layers at x = 0, so
        // between DiskAt disks the gap depends on depth alone.
        var disk = new OccupancyDisk(Guid.Empty, sectionWidth_mm / 2, depthY_mm, diameter_mm, ElementKind.Rebar);
        if (!ReinforcementPlacementValidator.IsContained(disk, grossOutline))
            return GeometryProblem.Cause.Outside;
        return ReinforcementPlacementValidator.IsContained(
                disk, grossOutline, PlacementEnvironment.MinimumClearance_mm)
            ? null
            : GeometryProblem.Cause.NoCover;
    }

    public static OccupancyDisk? ClearanceConflict(OccupancyDisk candidate, IEnumerable<OccupancyDisk> others)
    {
        foreach (var p in others)
        {
            if (ReinforcementPlacementValidator.IsBelowClearance(
                    candidate, p, PlacementEnvironment.MinimumClearance_mm))
                return p;
        }

        return null;
    }

    public static double? FindFreeDepth(
        IReadOnlyList<OccupancyDisk> existing, double diameter_mm, double sectionWidth_mm,
        double sectionHeight_mm, Geometry? grossOutline, double start_mm, double step_mm)
    {
        // A zero step would never move the depth, so the method returns null at once.
        if (step_mm == 0)
            return null;
        // The walk runs in either direction while the depth stays strictly between 0 and the
        // height. A start of 40 with a step of 20 and a height of 100 tries 40, 60 and 80. A
        // negative step walks towards zero.
        for (double depth = start_mm; depth > 0 && depth < sectionHeight_mm; depth += step_mm)
        {
            if (ConcreteProblem(depth, diameter_mm, sectionWidth_mm, grossOutline) is not null)
                continue;
            if (ClearanceConflict(DiskAt(Guid.Empty, depth, diameter_mm), existing) is null)
                return depth;
        }

        return null;
    }
}
