/*
 * Tracks the longitudinal steel area still required at sampled positions along a beam and places
 * bars to cover it. A caller checks NeedMoreReinforcement and then enumerates
 * PlaceReinforcementBar. That takes the first run of positions still needing area, subtracts one
 * bar's area there, and yields bar groups anchored beyond the run. Repeating this shrinks
 * RequiredReinforcement until no point exceeds AreaEpsilon.
 */
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using UnitsNet;
using UnitsNet.Units;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Model.CodeCheck;

public class ReinforcementPlacementIterator
{
    /// <summary>
    /// Areas at or below this tolerance count as covered, so rounding residue after subtraction
    /// does not call for another bar.
    /// </summary>
    private static readonly Area AreaEpsilon = 0.1.SquareMillimeters();

    /// <summary>
    /// At least one point must exceed AreaEpsilon. Otherwise Start and End take Min/Max of an empty
    /// sequence, which throws.
    /// </summary>
    public ReinforcementPlacementIterator(IReadOnlyCollection<(Length x, Area A_s)> requiredReinforcement)
    {
        RequiredReinforcement = requiredReinforcement;
        Start = GetStartPoint();
        End = GetEndPoint();
    }

    public Length Start { get; }
    public Length End { get; }

    internal IReadOnlyCollection<(Length x, Area A_s)> RequiredReinforcement { get; private set; }

    public bool NeedMoreReinforcement()
    {
        return RequiredReinforcement.Any(tpl => tpl.A_s > AreaEpsilon);
    }

    /// <summary>
    /// This is an iterator, so nothing runs, including the subtraction, until the result is
    /// enumerated. It needs at least one zone, because First throws otherwise.
    /// </summary>
    public IEnumerable<LongitudinalReinforcementGroupBuilder> PlaceReinforcementBar(Length phi,
                                                                                    Length distanceToEdge,
                                                                                    Length bentBarAnchorageLength,
                                                                                    Length straightBarAnchorageLength,
                                                                                    BeamModel beam,
                                                                                    EndRestraint endRestraint, Length? endSupportStraightAnchorage = null, Length? endSupportBentAnchorage = null)
    {
        // A slab strip counts as half a bar per placement, so only half the bar area is
        // subtracted.
        var numberOfBars = beam.CrossSection is SlabStripSection ? 0.5 : 1.0;
        var zone = GetRequiredReinforcementZones().First();
        // For example, phi 16 mm with one bar removes π·16²/4 ≈ 201 mm² across the zone's range.
        SubtractAreaFromRequiredReinforcement(numberOfBars, phi, zone);

        var restraintAtX0 = endRestraint.First;
        var restraintAtX1 = endRestraint.Last;

        var x0 = zone.Start - straightBarAnchorageLength;
        var x1 = zone.End + straightBarAnchorageLength;

        // At an unrestrained end, the overhang is limited to the support anchorage. Zone start 0.3
        // m with 0.5 m anchorage gives −0.2 m, which a 0.15 m support anchorage clamps to −0.15 m.
        if (x0 < 0.m() && !restraintAtX0 && endSupportStraightAnchorage.HasValue)
        {
            x0 = MathHelper.Max(x0, -endSupportStraightAnchorage.Value);
        }

        if (x1 > beam.Length && !restraintAtX1 && endSupportStraightAnchorage.HasValue)
        {
            x1 = MathHelper.Min(x1, (beam.Length) + endSupportStraightAnchorage.Value);
        }

        var canExtendX0 = restraintAtX0;
        var canExtendX1 = restraintAtX1;

        var extendsX0 = x0 < 0.m();
        var extendsX1 = x1 > beam.Length;

        var endStraight = endSupportStraightAnchorage ?? straightBarAnchorageLength;
        var endBent = endSupportBentAnchorage ?? bentBarAnchorageLength;

        // With B bars enabled, an overhang at an unrestrained end is cut back to the beam end. A B
        // bar, bent at that end and running endStraight into the span, is yielded instead. Its
        // bend is capped at the section height minus both edge distances.
        if (beam.CalculationSettings.DesignWithBBars && extendsX0 && !canExtendX0)
        {
            x0 = 0.m();
            yield return new LongitudinalReinforcementGroupBuilder(numberOfBars, phi, x0: 0.m(), endStraight, distanceToEdge, b: MathHelper.Min(endBent, beam.MinHeight - 2 * distanceToEdge), R: 32.Millimeters(), ReinforcementType.B, EndAnchorageType.Bent, EndAnchorageType.Straight, beam.ConcreteMaterial.LongitudinalReinforcementQuality);
        }

        if (beam.CalculationSettings.DesignWithBBars && extendsX1 && !canExtendX1)
        {
            x1 = beam.Length;
            yield return new LongitudinalReinforcementGroupBuilder(numberOfBars, phi, beam.Length - endStraight, x1: beam.Length, distanceToEdge, b: MathHelper.Min(endBent, beam.MinHeight - 2 * distanceToEdge), R: 32.Millimeters(), ReinforcementType.B, EndAnchorageType.Straight, EndAnchorageType.Bent, beam.ConcreteMaterial.LongitudinalReinforcementQuality);
        }

        yield return new LongitudinalReinforcementGroupBuilder(numberOfBars, phi, x0: x0, x1: x1, distanceToEdge: distanceToEdge, b: 0.m(), R: 0.m(), ReinforcementType.A, EndAnchorageType.Straight, EndAnchorageType.Straight, beam.ConcreteMaterial.LongitudinalReinforcementQuality);
    }

    public void SubtractAreaFromRequiredReinforcement(double addedBars, Length phi, ReinforcementPlacementIterator zone)
    {
        // Points with x inside zone.Start..zone.End inclusive lose the bar area. A negative result
        // still counts as covered.
        RequiredReinforcement = RequiredReinforcement.Select(tpl => (tpl.x, tpl.A_s - (tpl.x.IsWithinInclusive(zone.Start, zone.End) ? addedBars * Math.PI * phi * phi / 4 : 0.m2()))).ToList();
    }

    private Length GetStartPoint()
    {
        return RequiredReinforcement.Where(t => t.A_s > AreaEpsilon).Min(t => t.x);
    }

    private Length GetEndPoint()
    {
        return RequiredReinforcement.Where(t => t.A_s > AreaEpsilon).Max(t => t.x);
    }

    /// <summary>
    /// Scans in list order, skipping covered points and gathering the next run above AreaEpsilon
    /// into one zone. Each zone is non-empty, so its constructor succeeds.
    /// </summary>
    public IEnumerable<ReinforcementPlacementIterator> GetRequiredReinforcementZones()
    {
        var i = 0;

        while (i < RequiredReinforcement.Count)
        {
            var skipped = RequiredReinforcement.Skip(i).TakeWhile(tpl => tpl.A_s <= AreaEpsilon).Count();
            var zone = RequiredReinforcement.Skip(i + skipped).TakeWhile(tpl => tpl.A_s > AreaEpsilon).ToList();
            i += skipped + zone.Count;

            if (zone.Count == 0)
                yield break;

            yield return new ReinforcementPlacementIterator(zone);
        }
    }
}
