/*
 * Checks a beam's longitudinal bars against the concrete cover required for each face and computes
 * how far bars must move inward to meet it. The required distance for a group depends on the
 * exposure class of its edge and on the thickest stirrup overlapping its span. GetCoverMove
 * handles the upper and lower edges separately, from the outermost group inward, and both
 * HasBarsInsideCover and MoveBarsToClearCover build on its result.
 */
using BeamEC2.Core;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Eurocode;
using BeamEC2.Utilities.Extensions;
using UnitsNet;


namespace BeamEC2.Model.Design;


public static class CoverPlacement
{
    public static CoverReading? GetGoverningCoverReading(
        this BeamModel beam,
        CrossSectionReinforcement? upperEdge,
        CrossSectionReinforcement? lowerEdge)
    {
        var concrete = beam.ConcreteMaterial;

        // Null edges are skipped and readings without a value are dropped. MaxBy then returns null
        // when nothing remains, so the result is null if neither edge has reinforcement.
        return new[]
            {
                (Edge: upperEdge, ExposureClass: concrete.ExposureClass_UpperEdgeOrShared),
                (Edge: lowerEdge, ExposureClass: concrete.ExposureClass_LowerEdge),
            }
            .Where(edge => edge.Edge is not null)
            .Select(edge => ConcreteCoverCheck.GoverningReading(
                nationalAnnex: concrete.NationalAnnex,
                reinforcement: edge.Edge!,
                nominalAggregateSize: concrete.AggregateSize,
                exposureClass: edge.ExposureClass,
                exposureClassParameters: concrete.ExposureClassInputParameters))
            .Where(reading => reading.HasValue)
            .MaxBy(reading => reading!.Value.Utilization);
    }


    /// <remarks>
    /// The required clear distance differs per face, so the exposure class of the edge
    /// the group belongs to is used.
    /// </remarks>
    public static BarCoverRequirement GetCoverRequirement(
        this BeamModel beam,
        LongitudinalReinforcementGroup group)
    {
        var concrete = beam.ConcreteMaterial;
        var option = beam.LongitudinalReinforcementOption;
        // Upper-edge membership is matched by Id. A group missing from that list, or any group
        // when there is no option, gets the lower-edge exposure class.
        var belongsToUpperEdge =
            option is not null &&
            option.UpperEdgeReinforcementGroups.Any(g => g.Id == group.Id);

        return ConcreteCoverCheck.RequiredPosition(
            concrete.NationalAnnex,
            group.Diameter, GetStirrupDiameterAlong(beam, group),
            concrete.AggregateSize,
            belongsToUpperEdge ? concrete.ExposureClass_UpperEdgeOrShared : concrete.ExposureClass_LowerEdge,
            concrete.ExposureClassInputParameters);
    }


    public static bool HasBarsInsideCover(this BeamModel beam) =>
        !beam.GetCoverMove().IsEmpty;


    public static LongitudinalReinforcementOption MoveBarsToClearCover(this BeamModel beam) =>
        beam.GetCoverMove().ApplyTo(beam.LongitudinalReinforcementOption);


    public static CoverMove GetCoverMove(this BeamModel beam)
    {
        var option = beam.LongitudinalReinforcementOption;

        // With no longitudinal reinforcement there is nothing to move, so both edge lists come
        // back empty.
        if (option is null)
        {
            return new CoverMove(Array.Empty<LongitudinalReinforcementGroup>(),
                                 Array.Empty<LongitudinalReinforcementGroup>());
        }

        return new CoverMove(
            UpperEdge: MovesForEdge(beam, option.UpperEdgeReinforcementGroups).ToList(),
            LowerEdge: MovesForEdge(beam, option.LowerEdgeReinforcementGroups).ToList());
    }


    private static Length GetStirrupDiameterAlong(
        this BeamModel beam,
        LongitudinalReinforcementGroup group)
    {
        var stirrupOption = beam.ShearReinforcementOption;

        if (stirrupOption is null)
        { return Length.Zero; }

        // Only stirrup groups whose span strictly overlaps the bar group count. If none overlap,
        // the diameter is zero.
        return stirrupOption.ReinforcementGroups
            .Where(stirrups => Overlap(stirrups.X0, stirrups.X1, group.X0, group.X1))
            .Select(stirrups => stirrups.Diameter)
            .DefaultIfEmpty(Length.Zero)
            .Max();
    }


    private static IEnumerable<LongitudinalReinforcementGroup> MovesForEdge(
        BeamModel beam,
        IEnumerable<LongitudinalReinforcementGroup> groups)
    {
        var moved = new List<(LongitudinalReinforcementGroup Group, Length Distance)>();

        // Groups are processed from the edge inward, so each inner group sees the final positions
        // of the outer groups before it.
        foreach (var group in groups.OrderBy(g => g.DistanceToEdge))
        {
            var required = beam.GetCoverRequirement(group).RequiredDistanceToEdge;

            // A group short of the requirement is rounded up to the next 0.1 mm. For example,
            // 25.03 mm becomes 25.1 mm. A requirement of exactly 25.0 mm stays 25.0, because the
            // 1e-6 offset absorbs float noise.
            var clearOfCover = group.DistanceToEdge < required - 1e-6.Millimeters()
                ? (Math.Ceiling(required.Millimeters * 10 - 1e-6) / 10).Millimeters()
                : group.DistanceToEdge;

            // Groups further in keep their spacing to overlapping groups that were placed before them.
            var newDistanceToEdge = moved
                .Where(outer => Overlap(outer.Group.X0, outer.Group.X1, group.X0, group.X1))
                .Select(outer => outer.Distance + (group.DistanceToEdge - outer.Group.DistanceToEdge))
                .Append(clearOfCover)
                .Max();

            // Every group is recorded, moved or not, so later groups can keep their offset from
            // it. For example, an outer group moved from 30 to 35 mm pushes an overlapping group
            // at 50 mm to 55 mm.
            moved.Add((group, newDistanceToEdge));
        }

        // Only groups that actually moved are returned, so an empty CoverMove means no bars are
        // inside the cover.
        return moved
            .Where(x => x.Distance > x.Group.DistanceToEdge + 1e-6.Millimeters())
            .Select(x => x.Group.UpdateWith(distanceToEdge: x.Distance));
    }


    /// <summary>
    /// Spans that only touch at an end do not overlap.
    /// </summary>
    private static bool Overlap(Length a0, Length a1, Length b0, Length b1) => a0 < b1 && b0 < a1;
}
