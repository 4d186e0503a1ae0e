/*
 * Holds one immutable layout of longitudinal bar groups along the upper and lower edges, and
 * builds the reinforcement of a cross-section from such groups. Add, remove, replace and
 * UpdateWith all return a new instance through the private constructor, which recomputes the
 * combined group list, bar count and steel weight. Added groups take the lowest free tag number
 * across both edges and a row depth chosen from groups overlapping the new span. GetReinforcement
 * picks the groups spanning one x coordinate, estimates bar spacing and anchorage lengths, and
 * turns how far each bar is developed from its ends into a bond factor. Bent ends are credited
 * with bent type B bars ending nearby on the other edge.
 */
using System.Runtime.Serialization;
using BeamEC2.Core.Calculators;
using BeamEC2.Core.Domain.Actions;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using BeamEC2.Core.Reporting;
using Newtonsoft.Json;
using UnitsNet;
using StringMixins = BeamEC2.Utilities.Extensions.StringMixins;
using Weingartner.Json.Migration;
using LengthMixin = BeamEC2.Utilities.Extensions.LengthMixin;
using DoubleMixins = BeamEC2.Utilities.Extensions.DoubleMixins;

namespace BeamEC2.Core.Domain.Geometry.Reinforcement;

[DataContract]
[Migratable("-1797459005")]
public class LongitudinalReinforcementOption : ReinforcementOptionBase
{
    /// <summary>
    /// Assigns a fresh Guid and delegates to the private constructor.
    /// </summary>
    [JsonConstructor]
    public LongitudinalReinforcementOption(string name,
        IReadOnlyCollection<LongitudinalReinforcementGroup> upperEdgeReinforcementGroups,
        IReadOnlyCollection<LongitudinalReinforcementGroup> lowerEdgeReinforcementGroups, bool isLocked = false)
        : this(Guid.NewGuid(), name, upperEdgeReinforcementGroups, lowerEdgeReinforcementGroups, isLocked)
    {
    }

    /// <summary>
    /// Null collections become empty lists. The derived values are computed once here because every
    /// property is get-only, so any change needs a new instance.
    /// </summary>
    private LongitudinalReinforcementOption(Guid id, string name,
        IReadOnlyCollection<LongitudinalReinforcementGroup>? upperEdgeReinforcementGroups,
        IReadOnlyCollection<LongitudinalReinforcementGroup>? lowerEdgeReinforcementGroups, bool isLocked) : base(id, name, isLocked)
    {
        UpperEdgeReinforcementGroups = upperEdgeReinforcementGroups ?? new List<LongitudinalReinforcementGroup>();
        LowerEdgeReinforcementGroups = lowerEdgeReinforcementGroups ?? new List<LongitudinalReinforcementGroup>();

        // Upper groups come first, then lower; this combined list is used for tag numbering and
        // totals.
        ReinforcementGroups = UpperEdgeReinforcementGroups.Concat(LowerEdgeReinforcementGroups).ToList().AsReadOnly();

        TotalNumberOfBars = ReinforcementGroups.Sum(rg => rg.NumberOfBars);

        // Weights are summed in kilograms and converted back to a Mass.
        SteelWeight = ReinforcementGroups.Sum(rg => rg.SteelWeight.Kilograms).Kilograms();
    }


    /// <summary>
    /// Gets the upper edge reinforcement.
    /// </summary>
    [DataMember]
    public IReadOnlyCollection<LongitudinalReinforcementGroup> UpperEdgeReinforcementGroups { get; }

    /// <summary>
    /// Gets the lower edge reinforcement.
    /// </summary>
    [DataMember]
    public IReadOnlyCollection<LongitudinalReinforcementGroup> LowerEdgeReinforcementGroups { get; }

    /// <summary>
    /// Not marked DataMember; it is rebuilt from both edge lists by the constructor.
    /// </summary>
    public IReadOnlyCollection<LongitudinalReinforcementGroup> ReinforcementGroups { get; }

    public double TotalNumberOfBars { get; }



    /// <summary>
    /// Each Optional left at its default falls back to the current value through GetValue, so
    /// callers pass only what changes.
    /// </summary>
    public LongitudinalReinforcementOption UpdateWith(Optional<Guid> id = default,
        Optional<IReadOnlyCollection<LongitudinalReinforcementGroup>> upperEdgeReinforcementGroups = default,
        Optional<IReadOnlyCollection<LongitudinalReinforcementGroup>> lowerEdgeReinforcementGroups = default,
        Optional<string> name = default, Optional<bool> isLocked = default)
    {
        return new LongitudinalReinforcementOption(id.GetValue(Id), name.GetValue(Name),
            upperEdgeReinforcementGroups.GetValue(UpperEdgeReinforcementGroups),
            lowerEdgeReinforcementGroups.GetValue(LowerEdgeReinforcementGroups),
            isLocked.GetValue(IsLocked));
    }

    public Mass SteelWeight { get; }

    /// <summary>
    /// Appends one straight, type A group to the upper edge and returns a new option; this instance
    /// is left unchanged.
    /// </summary>
    public LongitudinalReinforcementOption AddUpperEdgeReinforcement(Length diameter, Length x0, Length x1,
        int maxNumberOfBars, Length z0, Length sy, IReinforcementQuality reinforcementQuality, double numberOfBars)
    {
        // Only groups with an end inside the new span (IsWithinExclusive) count as overlapping, so
        // a group reaching past both ends of the span is not included. Rows are keyed by
        // DistanceToEdge with summed bar counts, inserted largest first, so Last() refers to the
        // row with the smallest distance.
        var currentRowsAtRange = UpperEdgeReinforcementGroups
            .Where(x => x.X0.IsWithinExclusive(x0, x1) || x.X1.IsWithinExclusive(x0, x1))
            .GroupBy(x => x.DistanceToEdge)
            .OrderByDescending(x => x.Key)
            .ToDictionary(x => x.Key, x => x.Sum(grp => grp.NumberOfBars));

        var usedIds = ReinforcementGroups.Select(x => x.TagNumber).ToHashSet();
        // Lowest positive integer not already used as a TagNumber on either edge; with tags {1, 2,
        // 4} the new group gets 3.
        int intId = Enumerable.Range(1, int.MaxValue).First(intId => !usedIds.Contains(intId));

        // Row choice: with overlapping rows at 50 mm holding 3 bars and 90 mm holding 2, and
        // maxNumberOfBars 4, the 50 mm row has room, so the group goes at 50 mm. With a maximum of
        // 3 it goes at 50 mm + sy. With no overlapping row it goes at z0.
        var rg = new LongitudinalReinforcementGroup(intId, diameter, x0, x1, reinforcementQuality,
            currentRowsAtRange.Count != 0
                ? currentRowsAtRange.Last().Value < maxNumberOfBars
                    ? currentRowsAtRange.Last().Key
                    : currentRowsAtRange.Last().Key + sy
                : z0, ReinforcementType.A, Length.Zero, Length.Zero,
            numberOfBars, EndAnchorageType.Straight, EndAnchorageType.Straight);

        return UpdateWith(upperEdgeReinforcementGroups: UpperEdgeReinforcementGroups.Append(rg).ToList());
    }


    /// <summary>
    /// Same placement and tag rules as the upper edge, applied to lower edge groups; tag numbers
    /// are still shared with the upper edge.
    /// </summary>
    public LongitudinalReinforcementOption AddLowerEdgeReinforcement(Length diameter, Length x0, Length x1,
        int maxNumberOfBars, Length z0, Length sy, IReinforcementQuality reinforcementQuality, double numberOfBars)
    {
        var currentRowsAtRange = LowerEdgeReinforcementGroups
            .Where(x => x.X0.IsWithinExclusive(x0, x1) || x.X1.IsWithinExclusive(x0, x1))
            .GroupBy(x => x.DistanceToEdge)
            .OrderByDescending(x => x.Key)
            .ToDictionary(x => x.Key, x => x.Sum(grp => grp.NumberOfBars));

        var usedIds = ReinforcementGroups.Select(x => x.TagNumber).ToHashSet();
        int intId = Enumerable.Range(1, int.MaxValue).First(intId => !usedIds.Contains(intId));

        var rg = new LongitudinalReinforcementGroup(intId, diameter, x0, x1, reinforcementQuality,
            currentRowsAtRange.Count != 0
                ? currentRowsAtRange.Last().Value < maxNumberOfBars
                    ? currentRowsAtRange.Last().Key
                    : currentRowsAtRange.Last().Key + sy
                : z0, ReinforcementType.A, Length.Zero, Length.Zero,
            numberOfBars, EndAnchorageType.Straight, EndAnchorageType.Straight);

        return UpdateWith(lowerEdgeReinforcementGroups: LowerEdgeReinforcementGroups.Append(rg).ToList());
    }

    /// <summary>
    /// Except compares groups by their equality and also yields distinct elements, so duplicate
    /// equal entries collapse into one.
    /// </summary>
    public LongitudinalReinforcementOption RemoveUpperEdgeReinforcement(LongitudinalReinforcementGroup rg)
    {
        return UpdateWith(upperEdgeReinforcementGroups: UpperEdgeReinforcementGroups.Except([rg]).ToList());
    }

    public LongitudinalReinforcementOption RemoveLowerEdgeReinforcement(LongitudinalReinforcementGroup rg)
    {
        return UpdateWith(lowerEdgeReinforcementGroups: LowerEdgeReinforcementGroups.Except([rg]).ToList());
    }

    /// <summary>
    /// Swaps every group on either edge whose Id matches; if none matches, the result has the same
    /// groups in a new instance.
    /// </summary>
    public LongitudinalReinforcementOption ReplaceReinforcementGroup(LongitudinalReinforcementGroup newGroup)
    {
        var upperRgs = UpperEdgeReinforcementGroups.Select(x => x.Id == newGroup.Id ? newGroup : x).ToList();
        var lowerRgs = LowerEdgeReinforcementGroups.Select(x => x.Id == newGroup.Id ? newGroup : x).ToList();

        return UpdateWith(upperEdgeReinforcementGroups: upperRgs, lowerEdgeReinforcementGroups: lowerRgs);
    }


    /// <summary>
    /// Builds the reinforcement of the cross-section at xCoord from the groups of one edge. The
    /// groups of the other edge are used only to credit bent anchorages.
    /// </summary>
    public static CrossSectionReinforcement GetReinforcement(Length xCoord, Length height,
        Func<Length, Length> width, Length shearDiameter,
        IReadOnlyCollection<LongitudinalReinforcementGroup> reinforcementGroups,
        IReadOnlyCollection<LongitudinalReinforcementGroup> reinforcementGroupsOnOtherSide,
        ConcreteMaterial concrete,
        Calculation<Length> edgeCover,
        bool isUpperEdge,
        bool isSlabStripSection,
        Func<LongitudinalReinforcementGroup, Length>? getDistanceToEdge= null)
    {
        // Slab strip sections use zero side cover.
        var crossSectionReinforcement = new CrossSectionReinforcement(height, width,
            isSlabStripSection ? Length.Zero : concrete.Side_ActualCover,
            shearDiameter, isSlabStripSection);

        // Inclusive test, so a section exactly at a bar end still includes that group, with little
        // or no development there unless the end is bent.
        var relevantReinforcements = reinforcementGroups.Where(x => xCoord.IsWithinInclusive(x.X0, x.X1)).ToList();

        // With no group spanning xCoord, the empty cross-section is returned.
        if (relevantReinforcements.Count == 0)
        {
            return crossSectionReinforcement;
        }

        var relevantHorizontalReinforcement = relevantReinforcements
            .GroupBy(x => x.DistanceToEdge);

        // The list is non-empty here, so w is always set. It is the smallest bar spacing over all
        // rows. Example: width 300 mm, side cover 30 mm, 4 bars gives (300 − 60) / 3 = 80 mm. A
        // single bar gets the full width.
        Length? w = relevantHorizontalReinforcement.Any()
            ? relevantHorizontalReinforcement.Min(x =>
            {
                var w = width(x.Key);
                var num = x.Sum(xx => xx.NumberOfBars);

                return num > 1 ? (w - 2 * concrete.Side_ActualCover) / (num - 1) : w;
            })
            : null;

        // Only type B groups on the other edge can give bent-end credit, split by which of their
        // ends is bent.
        var reinforcementGroupsAnchorageBentInfo = reinforcementGroupsOnOtherSide
            .Where(x => x.ReinforcementType == ReinforcementType.B).ToList();

        var otherSideBentLeft = reinforcementGroupsAnchorageBentInfo
            .Where(x => x.LeftAnchorage == EndAnchorageType.Bent)
            .ToList();

        var otherSideBentRight = reinforcementGroupsAnchorageBentInfo
            .Where(x => x.RightAnchorage == EndAnchorageType.Bent)
            .ToList();

        foreach (var rg in relevantReinforcements.OrderBy(x => x.Length))
        {
            // Distance from the group's left end; it is never negative because of the inclusive
            // filter.
            var distanceToLeftEnd = xCoord - rg.X0;
            // Anchorage is either computed by AnchorageLengthCalculator for the left end, or
            // scaled by bar diameter from the edge's fixed absolute anchorage length.
            var materialAnchoragesL = concrete.CalculateAnchorageLengthAuto
                ? AnchorageLengthCalculator.GetAnchorageLength(rg, concrete, height, edgeCover, w, true, null)
                  : isUpperEdge
                      ? GetAnchorageByDiameter(concrete.Ue_ActualAbsoluteAnchorageLength,
                          concrete.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter)
                      : GetAnchorageByDiameter(concrete.Le_ActualAbsoluteAnchorageLength,
                          concrete.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter);

            var materialAnchoragesR = concrete.CalculateAnchorageLengthAuto
                ? AnchorageLengthCalculator.GetAnchorageLength(rg, concrete, height, edgeCover, w, false, null)
                  : isUpperEdge
                      ? GetAnchorageByDiameter(concrete.Ue_ActualAbsoluteAnchorageLength,
                          concrete.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter)
                      : GetAnchorageByDiameter(concrete.Le_ActualAbsoluteAnchorageLength,
                          concrete.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter);

            // Baseline for a bent left end: the fraction of the anchorage that the whole bar
            // length develops.
            var dlL = FractionDeveloped(rg.Length, materialAnchoragesL.Result);
            if (rg.LeftAnchorage == EndAnchorageType.Bent)
            {
                // Other-edge bent ends count when they lie within ±(rg.Diameter + x.Diameter) of
                // this group's left end. With 12 mm and 16 mm bars that is ±28 mm.
                var bentLeftEndArea = otherSideBentLeft.Where(x =>
                        x.X0.Millimeters.IsWithin(rg.X0.Millimeters - rg.Diameter.Millimeters - x.Diameter.Millimeters,
                            rg.X0.Millimeters + rg.Diameter.Millimeters + x.Diameter.Millimeters))
                    .Sum(x => x.TotalArea.SquareMillimeters);

                var bentRightEndArea = otherSideBentRight.Where(x =>
                        x.X1.Millimeters.IsWithin(rg.X0.Millimeters - rg.Diameter.Millimeters - x.Diameter.Millimeters,
                            rg.X0.Millimeters + rg.Diameter.Millimeters + x.Diameter.Millimeters))
                    .Sum(x => x.TotalArea.SquareMillimeters);

                var bentEndArea = bentLeftEndArea + bentRightEndArea;

                // Credit is the share of this group's area matched by nearby bent bars. Example:
                // 226 mm² against 452 mm² gives 0.5, kept if larger than the length-based
                // fraction.
                dlL = Math.Max(dlL, bentEndArea / rg.TotalArea.SquareMillimeters);
            }

            var dlR = FractionDeveloped(rg.Length, materialAnchoragesR.Result);
            if (rg.RightAnchorage == EndAnchorageType.Bent)
            {
                var bentLeftEndArea = otherSideBentLeft.Where(x =>
                        x.X0.Millimeters.IsWithin(rg.X1.Millimeters - rg.Diameter.Millimeters - x.Diameter.Millimeters,
                            rg.X1.Millimeters + rg.Diameter.Millimeters + x.Diameter.Millimeters))
                    .Sum(x => x.TotalArea.SquareMillimeters);

                var bentRightEndArea = otherSideBentRight.Where(x =>
                        x.X1.Millimeters.IsWithin(rg.X1.Millimeters - rg.Diameter.Millimeters - x.Diameter.Millimeters,
                            rg.X1.Millimeters + rg.Diameter.Millimeters + x.Diameter.Millimeters))
                    .Sum(x => x.TotalArea.SquareMillimeters);

                var bentEndArea = bentLeftEndArea + bentRightEndArea;

                dlR = Math.Max(dlR, bentEndArea / rg.TotalArea.SquareMillimeters);
            }

            // Development at xCoord from the left end, plus the bent-end credit when that end is
            // bent.
            var dl = rg.LeftAnchorage == EndAnchorageType.Bent
                ? dlL + FractionDeveloped(distanceToLeftEnd, materialAnchoragesL.Result)
                : FractionDeveloped(distanceToLeftEnd, materialAnchoragesL.Result);

            var dr = rg.RightAnchorage == EndAnchorageType.Bent
                ? dlR + FractionDeveloped(rg.Length - distanceToLeftEnd, materialAnchoragesR.Result)
                : FractionDeveloped(rg.Length - distanceToLeftEnd, materialAnchoragesR.Result);

            // Example with straight ends: anchorage 500 mm, bar 2000 mm, xCoord 200 mm from the
            // left end gives dl 0.4 and dr 3.6, so es = 0.4. The value is capped at 1.
            var es = Math.Min(1, Math.Min(dl, dr));

            // Marks that the left end governs and is not fully developed.
            var forES = dl <= dr && dl < 1;

            // Groups with a negative es are skipped. A value of 0 still adds the group with a zero
            // bond factor.
            if (es >= 0)
            {


                // The reported equation lines come from the right-end anchorage calculation.
                var bondFactor = Calculation<double>.Success(es, "bondFactor", "", "",
                    x => x.ToUnitValue(2, 2), materialAnchoragesR.LatexEquationLines);


                var xc = Calculation<Length>.Success(xCoord, "x", "", "", x => x.ToUnitValue());
                var x0 = Calculation<Length>.Success(rg.X0, "x" + "0".Sub(), "", "", x => x.ToUnitValue());
                var x1 = Calculation<Length>.Success(rg.X1, "x" + "1".Sub(), "", "", x => x.ToUnitValue());
                // Reassigned so that each group adds onto the result of the groups before it.
                crossSectionReinforcement = crossSectionReinforcement.AddReinforcementGroupWithCalculations(rg, bondFactor, xc, x0, x1, materialAnchoragesR, forES, getDistanceToEdge?.Invoke(rg));
            }

            // Captures the current rg. Example: 480 mm anchorage for a 12 mm material diameter,
            // with a 16 mm bar, gives 640 mm, shown as 40 φ.
            Calculation<Length> GetAnchorageByDiameter(Calculation<Length> materialAnchorage, Length materialDiameter)
            {
                var diameterRatio = rg.Diameter / materialDiameter;
                var anchorageLength = materialAnchorage.Result * diameterRatio;
                var anchorageToDiameter = materialAnchorage.Result / materialDiameter;

                return Calculation<Length>.Success(anchorageLength, "l" + "bd".Sub(),
                    anchorageToDiameter.ToUnitValue(0, 1).ToLaTeX(false) + " \\phi",
                    anchorageToDiameter.ToUnitValue(0, 1).ToLaTeX(false) + " \\cdot " +
                    rg.Diameter.ToUnitValue(0, 1).ToLaTeX(false),
                    x => x.ToUnitValue());
            }
        }

        return crossSectionReinforcement;

        // A zero or negative development length counts as fully developed, returning 1 instead of
        // dividing by it.
        double FractionDeveloped(Length length, Length developmentLength)
        {
            return developmentLength > Length.Zero ? length / developmentLength : 1;
        }
    }
}
