/*
 * Designs the longitudinal reinforcement of a beam or slab strip and returns up to four bar
 * layouts, labelled A, B and so on. First it asks LongReinfDesigner for the required upper- and
 * lower-edge reinforcement at every design section, with a second pass when SLS is designed. Then
 * it sums the required area per layer distance from the edge. For each maximum-layer setting,
 * GetReinforcement turns those areas into bar group builders. The merge and dedupe helpers then
 * mutate and combine the groups in place. Finally the lower edge gets end-anchorage and β2 support
 * sizing before each option is built.
 */
using BeamEC2.Core.Calculators;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Model.CodeCheck;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using FluentResults;
using Serilog;
using Splat;
using UnitsNet;

namespace BeamEC2.Model.Design;

public class ReinforcementDesigner
{
    /// <summary>
    /// Does the per-section area design; DesignLongitudinalOptions calls it once per section and
    /// edge in each pass.
    /// </summary>
    public readonly LongReinfDesigner _longReinfDesigner;

    /// <summary>
    /// Without an injected designer the Splat locator must supply one, as the result is
    /// dereferenced without a null check.
    /// </summary>
    public ReinforcementDesigner(LongReinfDesigner? longReinfDesigner = null)
    {
        _longReinfDesigner = longReinfDesigner ?? Locator.Current.GetService<LongReinfDesigner>()!;
    }

    /// <summary>
    /// Returns the first failing section's message prefixed with its x in mm; otherwise returns the
    /// options in order of decreasing steel weight, each accepted one at least 5 % lighter than the
    /// one before.
    /// </summary>
    public Result<List<LongitudinalReinforcementOption>> DesignLongitudinalOptions(BeamModel beam, IReadOnlyCollection<ConcreteDesignSection> designSections, double desiredUtilizationRatio, bool designULS, bool designSLS, bool addMinimumReinforcementWithoutTension = false, bool designWithShearReinforcement = true)
    {
        // Computed once and shared by every edge, option and helper below, so all options see the
        // same end restraint.
        var endRestraint = EndRestraint.Of(beam, designSections);
        var designShearDiameter = beam.GetDesignShearDiameter(designWithShearReinforcement);

        List<(Length X, CrossSectionReinforcement)> upper = [];
        List<(Length X, CrossSectionReinforcement)> lower = [];
        List<CrossSectionReinforcement> lastUe = [];
        List<CrossSectionReinforcement> lastLe = [];
        // Runs at most two passes. The second pass runs only when SLS is designed; ULS-only
        // results break out after the first pass.
        for (int i = 0; i < 2; i++)
        {
            List<(Length X, CrossSectionReinforcement)> ue = new();
            List<(Length X, CrossSectionReinforcement)> le = new();
            int j = 0;
            foreach (var designSection in designSections)
            {
                // In the second pass each section's upper-edge SLS design receives the lower-edge
                // result from pass one, and the lower edge receives the upper-edge result. Both
                // lists are indexed by j, the section's position.
                CrossSectionReinforcement? rein_ue = i == 0 ? null : lastLe[j];
                CrossSectionReinforcement? rein_le = i == 0 ? null : lastUe[j];

                Result<CrossSectionReinforcement> result;
                result = designULS && designSLS
                    ? _longReinfDesigner.DesignULSandSLS_UpperEdge(designSection, desiredUtilizationRatio, addMinimumReinforcementWithoutTension, rein_ue, designShearDiameter)
                    : designULS
                        ? _longReinfDesigner.DesignULS_UpperEdge(designSection, desiredUtilizationRatio, addMinimumReinforcementWithoutTension, designShearDiameter)
                        : designSLS
                            ? _longReinfDesigner.DesignSLS_UpperEdge(designSection, desiredUtilizationRatio, addMinimumReinforcementWithoutTension, rein_ue, designShearDiameter)
                            : Result.Fail<CrossSectionReinforcement>("Neither ULS nor SLS are selected for design. Change this in the 'Calculation Settings'-view.");
                // A failure at any section aborts the whole design, so no partial options are
                // returned.
                if (!result.IsSuccess)
                {
                    // The x position is rounded for display so the user can locate the failing
                    // section.
                    return Result.Fail("x = " + designSection.XKey.X.Millimeters.RoundToDisplayString(0, 1) + " mm: " + result.Errors.Single().Message);
                }

                ue.Add((designSection.XKey.X, result.Value));

                // Same precedence of ULS+SLS, then ULS, then SLS as for the upper edge, applied to
                // the lower edge.
                Result<CrossSectionReinforcement> resultLe = designULS && designSLS
                    ? _longReinfDesigner.DesignULSandSLS_LowerEdge(designSection, desiredUtilizationRatio, addMinimumReinforcementWithoutTension, rein_le, designShearDiameter)
                    : designULS
                        ? _longReinfDesigner.DesignULS_LowerEdge(designSection, desiredUtilizationRatio, addMinimumReinforcementWithoutTension, designShearDiameter)
                        : designSLS
                            ? _longReinfDesigner.DesignSLS_LowerEdge(designSection, desiredUtilizationRatio, addMinimumReinforcementWithoutTension, rein_le, designShearDiameter)
                            : Result.Fail<CrossSectionReinforcement>("Neither ULS nor SLS are selected for design. Change this in the 'Calculation Settings'-view.");
                if (!resultLe.IsSuccess)
                {
                    return Result.Fail("x = " + designSection.XKey.X.Millimeters.RoundToDisplayString(0, 1) + " mm: " + resultLe.Errors.Single().Message);
                }

                le.Add((designSection.XKey.X, resultLe.Value));
                j++;
            }

            // After the first SLS pass the results are stored for the second pass. The else branch
            // takes the final results from whichever pass ends the loop.
            if (i == 0 && designSLS)
            {
                lastUe = ue.Select(x => x.Item2).ToList();
                lastLe = le.Select(x => x.Item2).ToList();
                // For slab, use the worst-case for all support and field actions. This means the field actions can use inconsistent local dimensions.
                // For beam, its better to have equal distribution of longitudinal reinforcement. We therefore have to compare information from opposite principle direction. This is a bit of a hack, but it works.
                CrossSectionReinforcement? worstUe = lastUe.Count > 0 ? lastUe.OrderByDescending(r => r.Area.Result.SquareMillimeters).First() : null;
                // Picks the section with the largest total area, e.g. areas 300, 500 and 200 mm²
                // select the 500 mm² reinforcement.
                CrossSectionReinforcement? worstLe = lastLe.Count > 0 ? lastLe.OrderByDescending(r => r.Area.Result.SquareMillimeters).First() : null;
                // Every section now refers to that worst case. For an empty list the null worst
                // value is never read, because Select over an empty list yields nothing.
                lastUe = lastUe.Select(_ => worstUe!).ToList();
                lastLe = lastLe.Select(_ => worstLe!).ToList();
            }
            else
            {
                upper = ue;
                lower = le;
                break;
            }
        }

        // Keyed by layer distance from the upper edge: each key lists (x, summed area of the
        // layers at that distance). A distance missing at some section gets no entry for that x.
        Dictionary<Length, List<(Length X, Area Reinforcement)>> upperReinforcement = new();
        foreach ((Length x, CrossSectionReinforcement csr) in upper)
        {
            // Layers with equal DistanceToEdge are summed, e.g. two 2×Ø16 layers at 40 mm give one
            // 804 mm² entry.
            foreach (var layersWithSameZ in csr.ReinforcementLayers.GroupBy(x => x.DistanceToEdge).Select(layersWithSameZ => (layersWithSameZ.Key, ExactRequiredArea(layersWithSameZ))).ToList())
            {
                var distance = layersWithSameZ.Key;
                var einforcement = layersWithSameZ.Item2;
                if (!upperReinforcement.TryGetValue(distance, out var collection))
                {
                    collection = [];
                    upperReinforcement[distance] = collection;
                }

                collection.Add((x, einforcement));
            }
        }

        // With no upper layers at all, a zero-area row is added at the first layer distance.
        // GetReinforcement then treats the span as needing nothing and places two hanger bars for
        // the shear links. Slab strips and designs without shear reinforcement get no upper bars.
        if (upperReinforcement.Count == 0 && designWithShearReinforcement && beam.CrossSection is not SlabStripSection)
        {
            var distToEdge = beam.GetFirstLayerDistanceToEdge(upper: true, designShearDiameter);
            upperReinforcement[distToEdge] = upper.Select(x => (x.Item1, Area.Zero)).ToList();
        }

        // Same grouping as the upper edge, for the lower-edge section results.
        Dictionary<Length, List<(Length X, Area Reinforcement)>> lowerReinforcement = new();
        foreach ((Length x, CrossSectionReinforcement csr) in lower)
        {
            foreach (var layersWithSameZ in csr.ReinforcementLayers.GroupBy(x => x.DistanceToEdge).Select(layersWithSameZ => (layersWithSameZ.Key, ExactRequiredArea(layersWithSameZ))).ToList())
            {
                var distance = layersWithSameZ.Key;
                var einforcement = layersWithSameZ.Item2;
                if (!lowerReinforcement.TryGetValue(distance, out var collection))
                {
                    collection = [];
                    lowerReinforcement[distance] = collection;
                }

                collection.Add((x, einforcement));
            }
        }

        // Mirrors the upper-edge fallback, so the lower edge also gets two bars when no tension
        // steel is needed.
        if (lowerReinforcement.Count == 0 && designWithShearReinforcement && beam.CrossSection is not SlabStripSection)
        {
            var distToEdge = beam.GetFirstLayerDistanceToEdge(upper: false, designShearDiameter);
            lowerReinforcement[distToEdge] = lower.Select(x => (x.Item1, Area.Zero)).ToList();
        }

        var reinforcement = new List<LongitudinalReinforcementOption>();
        // Each entry caps how many overlapping layers of one diameter remain after merging. 0
        // skips the merge step.
        var reinforcementLayersAdjustment = new List<int> { 1, 2, 3, 0 };
        //reinforcement layer := 0 indicates the theoretical-minimal reinforcement layout
        int currentOption = 'A';
        // Each pass builds one candidate option from the same required areas, changing only the
        // layer limit.
        for (var i = 0; i < reinforcementLayersAdjustment.Count; i++)
        {
            List<LongitudinalReinforcementGroupBuilder> rein_ue = [];

            foreach ((Length distToEdgeUpper, List<(Length x, Area Reinforcement)> requiredReinforcementRaw) in upperReinforcement)
            {
                var requiredReinforcement = requiredReinforcementRaw;
                var distToEdge = distToEdgeUpper;

                // Auto mode computes the bent and straight anchorage lengths from the upper-edge
                // parameters at this layer distance. Otherwise both take the material's fixed
                // upper-edge length.
                Calculation<Length> anchorageLengthBent = beam.ConcreteMaterial.CalculateAnchorageLengthAuto ? AnchorageLengthCalculator.GetAnchorageLength(beam.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters, beam.ConcreteMaterial, (Length)beam.CrossSection.UpperEdgeTensionCalculations.Height, distToEdge, false) : beam.ConcreteMaterial.Ue_ActualAbsoluteAnchorageLength;
                Calculation<Length> anchorageLengthStraight = beam.ConcreteMaterial.CalculateAnchorageLengthAuto ? AnchorageLengthCalculator.GetAnchorageLength(beam.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters, beam.ConcreteMaterial, (Length)beam.CrossSection.UpperEdgeTensionCalculations.Height, distToEdge, true) : beam.ConcreteMaterial.Ue_ActualAbsoluteAnchorageLength;

                // The upper diameter is the bar size and the lower diameter is passed as the other
                // side's size, which only picks the hanger diameter.
                var rein = GetReinforcement(requiredReinforcement, distToEdge, beam.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter, beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter, (Length)anchorageLengthBent, (Length)anchorageLengthStraight, beam, endRestraint, designWithShearReinforcement).ToList();

                // Adjacent equal straight groups are joined first, then near-identical groups are
                // combined, before the layer limit is applied.
                rein = MergeOverlappingGroups(rein);
                rein = RemoveDuplicates(rein);

                if (reinforcementLayersAdjustment[i] != 0)
                {
                    rein = MergeReinforcementToMaximumNumberOfLayers(rein, reinforcementLayersAdjustment[i]).ToList();
                }

                // Repeated because the layer merge can widen groups so they meet the dedupe
                // conditions again.
                rein = RemoveDuplicates(rein);

                rein_ue.AddRange(rein);
            }

            // Left null unless an end-support tension force is found below fyd with auto
            // anchorage. GetReinforcement then falls back to its defaults.
            Length? rein_le_straightAnchorage = null;
            Length? rein_le_bentAnchorage = null;
            Force FE = Force.Zero;
            // Design yield strength fyd = fyk / γs, e.g. 500 MPa / 1.15 ≈ 435 MPa.
            Pressure fyd = beam.ConcreteMaterial.LongitudinalReinforcementQuality.fyk / beam.ConcreteMaterial.NationalAnnex.gamma_s;
            var firstSupport = beam.Supports.First();
            var lastSupport = beam.Supports.Last();
            var designForFE_atFirst = endRestraint.First;
            var designForFE_atLast = endRestraint.Last;
            // End anchorage force is needed at an unrestrained first end, or at an unrestrained
            // last end when the beam has more than one support.
            if (!designForFE_atFirst || (beam.Supports.Count > 1 && !designForFE_atLast))
            {
                Force FE_sdMax = Force.Zero;
                foreach (var ds in designSections)
                {
                    // Sections within one beam height either side of an unrestrained end support
                    // contribute their largest ULS shear to FE_sdMax.
                    if (!designForFE_atFirst && ds.XKey.IsWithin(firstSupport.X0 - beam.MinHeight, firstSupport.X1 + beam.MinHeight))
                    {
                        FE_sdMax = MathHelper.Max(FE_sdMax, ds.VmaxAbsULS);
                    }

                    if (beam.Supports.Count > 1 && !designForFE_atLast && ds.XKey.IsWithin(lastSupport.X0 - beam.MinHeight, lastSupport.X1 + beam.MinHeight))
                    {
                        FE_sdMax = MathHelper.Max(FE_sdMax, ds.VmaxAbsULS);
                    }
                }

                // With no shear near the free ends FE stays zero, so no end anchorage sizing
                // happens later.
                if (FE_sdMax > Force.Zero) //EN1992-1-1 ch. 9.2.1.4
                {
                    //EN1992-1-1 formula 9.2. z=0.9d is just approximation.
                    var z_beta1 = 0.9 * beam.MinHeight;
                    // With h = 500 mm: z_beta1 = 450 mm, z_beta2 = 405 mm, and for a beam with
                    // cotθ = 2.5, z = 405·2.5/2 ≈ 506 mm.
                    var z_beta2 = 0.9 * z_beta1;
                    var z = beam.CrossSection is SlabStripSection ? z_beta1 : z_beta2 * beam.ConcreteMaterial.CotTheta / 2;
                    // Ratio z / z_beta2: a beam in the example gets FE = 1.25·V, a slab strip
                    // 450/405 ≈ 1.11·V.
                    FE = FE_sdMax * z / z_beta2;
                    // The largest lower-edge area at any section and distance is taken as the
                    // steel resisting FE.
                    Area As = lowerReinforcement.Values.SelectMany(x => x).Select(x => x.Reinforcement).DefaultIfEmpty(Area.Zero).Max();
                    var fi = beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter;
                    if (As <= Area.Zero)
                    {
                        // With no lower steel, two bars of the lower diameter are assumed, e.g.
                        // Ø16 gives 2·201 ≈ 402 mm².
                        As = Math.PI * fi * fi / 4d * 2;
                    }

                    // Bar stress at the end support. The anchorage lengths below are computed only
                    // while it stays under fyd.
                    Pressure sigma_sd = FE / As;
                    if (sigma_sd < fyd)
                    {
                        //For rectangular sections, a bar, at the end must be anchored at a distance ls from the end (see 8.4.4) measured from the point where the section is divided into compression and tension zone. A mechanical anchorage (such as welded bar or welded transverse reinforcement) at the end support may be included in the effective anchorage length. 
                        //For non-rectangular sections the adequacy of the anchorage provisions should be verified.

                        var distToEdgeLower = lowerReinforcement.Keys.Any() ? lowerReinforcement.Keys.First() : beam.GetFirstLayerDistanceToEdge(upper: false, designShearDiameter);
                        // The distance is measured from the opposite face, as the anchorage
                        // calculator takes it for the lower edge.
                        var distToEdgeInsideLower = beam.MinHeight - distToEdgeLower;

                        if (beam.ConcreteMaterial.CalculateAnchorageLengthAuto)
                        {
                            //Only use formulas 8.5 and 8.6 for the edge case where the beam is in tension.
                            rein_le_straightAnchorage = AnchorageLengthCalculator.GetAnchorageLength(beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters, beam.ConcreteMaterial, (Length)beam.CrossSection.LowerEdgeTensionCalculations.Height, distToEdgeInsideLower, true, sigma_sd).Result; //Formula 8.4, straight
                            rein_le_bentAnchorage = AnchorageLengthCalculator.GetAnchorageLength(beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters, beam.ConcreteMaterial, (Length)beam.CrossSection.LowerEdgeTensionCalculations.Height, distToEdgeInsideLower, false, sigma_sd).Result; //Formula 8.4, bent
                        }
                    }
                }
            }

            List<LongitudinalReinforcementGroupBuilder> rein_le_2 = [];
            foreach ((Length distToEdgeLower, List<(Length X, Area Reinforcement)> requiredReinforcement) in lowerReinforcement)
            {
                // Every lower layer uses its distance measured from the upper face.
                var distToEdgeInsideLower = beam.MinHeight - distToEdgeLower;

                // No stress is passed here, unlike the end-support lengths, so these are the
                // general lower-edge anchorage lengths.
                Calculation<Length> anchorageLengthBentLower = beam.ConcreteMaterial.CalculateAnchorageLengthAuto ? AnchorageLengthCalculator.GetAnchorageLength(beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters, beam.ConcreteMaterial, (Length)beam.CrossSection.LowerEdgeTensionCalculations.Height, distToEdgeInsideLower, false, null) : beam.ConcreteMaterial.Le_ActualAbsoluteAnchorageLength;
                Calculation<Length> anchorageLengthStraightLower = beam.ConcreteMaterial.CalculateAnchorageLengthAuto ? AnchorageLengthCalculator.GetAnchorageLength(beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters, beam.ConcreteMaterial, (Length)beam.CrossSection.LowerEdgeTensionCalculations.Height, distToEdgeInsideLower, true, null) : beam.ConcreteMaterial.Le_ActualAbsoluteAnchorageLength;

                // The end-support lengths, when set, go only to lower-edge bars, so only those
                // bars use the reduced end anchorage.
                var rein = GetReinforcement(requiredReinforcement, distToEdgeLower, beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter, beam.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter, (Length)anchorageLengthBentLower, (Length)anchorageLengthStraightLower, beam, endRestraint, designWithShearReinforcement, rein_le_straightAnchorage, rein_le_bentAnchorage).ToList();

                // Lower-edge order is dedupe before join, the reverse of the upper edge.
                rein = RemoveDuplicates(rein);

                rein = MergeOverlappingGroups(rein);

                if (reinforcementLayersAdjustment[i] != 0)
                {
                    rein = MergeReinforcementToMaximumNumberOfLayers(rein, reinforcementLayersAdjustment[i]).ToList();
                }

                rein = RemoveDuplicates(rein);

                rein_le_2.AddRange(rein);
            }

            // Needs both a positive end force and auto anchorage, since SizeBBarsForEndAnchorage
            // recomputes lengths with the calculator.
            if (FE > Force.Zero && beam.ConcreteMaterial.CalculateAnchorageLengthAuto)
            {
                //For rectangular sections, a bar, at the end must be anchored at a distance ls from the end (see 8.4.4) measured from the point where the section is divided into compression and tension zone. A mechanical anchorage (such as welded bar or welded transverse reinforcement) at the end support may be included in the effective anchorage length. 
                //For non-rectangular sections the adequacy of the anchorage provisions should be verified.

                if (beam.CrossSection is not SlabStripSection) //Because the length of slab is variable.
                {
                    SizeBBarsForEndAnchorage(rein_le_2, beam, endRestraint, FE, fyd);
                }
            }

            // Runs for every option, and after end sizing, so bars added here count on top of the
            // ones added there.
            CarryBeta2ToSupports(rein_le_2, beam, endRestraint, designSections);

            {
                // Ids are shared across both edges: upper groups get 1..n and lower groups
                // continue from n+1.
                int id = 1;
                Result<LongitudinalReinforcementOption> result = Result.Ok(new LongitudinalReinforcementOption(
                    $"Option {(char)currentOption}{(reinforcementLayersAdjustment[i] == 0 ? " (Theoretical min)" : "")}",
                    upperEdgeReinforcementGroups: rein_ue.Select(x => x.Create(id++)).ToList(),
                    lowerEdgeReinforcementGroups: rein_le_2.Select(x => x.Create(id++)).ToList(), false));

                if (!result.IsSuccess)
                {
                    return Result.Fail(result.Errors.Single().Message);
                }

                var option = result.Value;
                // Compared against the last accepted option only, e.g. weights 100, 97, 90 keep A
                // = 100, drop 97 (not below 95) and keep 90 as B.
                if (!reinforcement.Any() || option.SteelWeight < 0.95 * reinforcement.Last().SteelWeight)
                {
                    reinforcement.Add(option);
                    // The letter only advances on acceptance, so accepted options are lettered
                    // consecutively.
                    currentOption++;
                }
            }
        }

        if (!reinforcement.Any())
        {
            return Result.Fail("Could not design the Reinforcement");
        }

        return Result.Ok(reinforcement);
    }

    /// <summary>
    /// Adds bars to the lower groups crossing each support until their area reaches β2 times the
    /// largest lower area found at any mid-span section. Groups are mutated in place.
    /// </summary>
    private static void CarryBeta2ToSupports(List<LongitudinalReinforcementGroupBuilder> lowerEdge, BeamModel beam, EndRestraint endRestraint, IReadOnlyCollection<ConcreteDesignSection> designSections)
    {
        var beta2 = beam.ConcreteMaterial.NationalAnnex.beta_2;
        //The area of the lower bars at the simple support, nearest to the considered end of the member, should not be less than β2As (−NEd/(fywd/γM0)), 0 in which As is the lower part of the reinforcement at mid-span determined as for tension reinforcement and based on MEd. NEd shall be positive for compressive axial force.

        Length z = 0.9 * beam.MinHeight;
        var supports = beam.Supports.ToList();
        // Sections more than 2z from every support stand in for mid-span. If there are none, all
        // sections are used.
        var designSectionsToUse = designSections.Where(ds => !supports.Any(s => ds.XKey.IsWithin(s.X0 - 2 * z, s.X1 + 2 * z))).ToList();
        if (designSectionsToUse.Count == 0)
        {
            designSectionsToUse = designSections.ToList();
        }

        for (var index = 0; index < supports.Count; index++)
        {
            var support = supports[index];

            // End supports are skipped for slab strips and restrained ends; interior supports are
            // always checked.
            if (index == 0 || index == supports.Count - 1)
            {
                if (beam.CrossSection is SlabStripSection)
                {
                    continue;
                }

                if (index == 0 ? endRestraint.First : endRestraint.Last)
                {
                    continue;
                }
            }

            // Only groups with bars whose extent touches the support can supply the support area.
            var bars = GroupsCrossing(lowerEdge, support);
            if (bars.Count == 0)
            {
                continue;
            }

            // At most 20 bars are added per support.
            for (int n = 0; n < 20; n++)
            {
                // Recomputed each pass, because a crossing group that also reaches mid-span raises
                // the required area when it gains bars.
                var requiredArea = designSectionsToUse.Max(ds => AreaOf(lowerEdge.Where(g => ds.XKey.X.IsWithinInclusive(g.X0, g.X1))));
                if (AreaOf(bars) >= beta2 * requiredArea)
                {
                    break;
                }

                // The shortest crossing group gets one bar, e.g. β2 = 0.25 with 1200 mm² at
                // mid-span needs 300 mm²; 2Ø12 = 226 mm² becomes 3Ø12 = 339 mm².
                bars.MinBy(g => g.Length)!.NumberOfBars += 1;
            }
        }
    }

    /// <summary>
    /// Inclusive interval test: a group ending exactly at the support's start counts as crossing.
    /// </summary>
    private static List<LongitudinalReinforcementGroupBuilder> GroupsCrossing(IEnumerable<LongitudinalReinforcementGroupBuilder> groups, Support support) => groups.Where(g => g.NumberOfBars > 0 && g.X1 >= support.X0 && g.X0 <= support.X1).ToList();

    /// <summary>
    /// Sums n·π·φ²/4 in mm², e.g. 3Ø16 ≈ 603 mm².
    /// </summary>
    private static Area AreaOf(IEnumerable<LongitudinalReinforcementGroupBuilder> groups) => groups.Sum(g => g.NumberOfBars * Math.PI * g.Diameter.Millimeters * g.Diameter.Millimeters / 4).SquareMillimeters();

    /// <summary>
    /// For each unrestrained end, adds bars to bent B bars until the stress stays within fyd and
    /// the bent leg fits. Then it sets each bar's bent leg and straight length.
    /// </summary>
    private static void SizeBBarsForEndAnchorage(List<LongitudinalReinforcementGroupBuilder> lowerEdge, BeamModel beam, EndRestraint endRestraint, Force F_E, Pressure fyd)
    {
        // With one support, First and Last are the same support, so that support is processed from
        // both sides.
        var supports = new[] { (atFirst: true, beam.Supports.First()), (atFirst: false, beam.Supports.Last()) };
        foreach (var (atFirst, s) in supports)
        {
            if (atFirst ? endRestraint.First : endRestraint.Last)
                continue;

            // Only lower B groups bent at this end take part. If there are none, the end is left
            // unchanged.
            var bars = lowerEdge.Where(g => IsBend(g)).ToList();

            if (bars.Count == 0)
                continue;

            // Length of bar from its outermost end to the support's inner face. For the first end
            // that is support X1 minus the smallest bar start.
            var inBearing = atFirst
                ? s.X1 - bars.Min(g => g.X0)
                : bars.Max(g => g.X1) - s.X0;

            Pressure sigma_sd = Pressure.Zero;
            List<(LongitudinalReinforcementGroupBuilder, Length distToX1, Length distToX2, Length cover)> enlargedBars = new();
            // At most 20 bars are added. If every pass stays above fyd, enlargedBars stays empty
            // and no geometry changes.
            for (int i = 0; i < 20; i++)
            {
                Area As = AreaOf(bars);
                sigma_sd = F_E / As;

                if (sigma_sd > fyd)
                {
                    // Extra bars always go to the first bent group, lowering σ = F_E / As for all
                    // of them.
                    bars[0].NumberOfBars += 1;
                    continue;
                }

                // The local length functions read the current sigma_sd, so lengths shrink as bars
                // are added. Cover is h − 2·edge distance, e.g. 500 − 2·50 = 400 mm.
                enlargedBars = bars.Select(b => (b, BentAnchorageLength(b), StraightAnchorageLength(b), beam.MinHeight - 2 * b.DistanceToEdge)).ToList();
                // Stops once no bar's bent length beyond the bearing part exceeds that available
                // height.
                if (!enlargedBars.Any(x => x.distToX1 - inBearing > x.cover))
                    break;

                bars[0].NumberOfBars += 1;
            }

            foreach (var (barToEnlarge, lengthToX1, lengthToX2, cover) in enlargedBars)
            {
                // The bent leg is capped at the available height.
                barToEnlarge.b = MathHelper.Min(lengthToX1, cover);

                if (atFirst)
                {
                    // The bar is set to the straight anchorage length, measured from its anchored
                    // end at this support.
                    barToEnlarge.X1 = barToEnlarge.X0 + lengthToX2;
                }
                else
                {
                    barToEnlarge.X0 = barToEnlarge.X1 - lengthToX2;
                }
            }

            continue;

            // A bar counts as bent at this end only if it is a B group and its anchorage on that
            // side is Bent.
            bool IsBend(LongitudinalReinforcementGroupBuilder g) => g.ReinforcementType == ReinforcementType.B && (atFirst ? g.LeftAnchorage : g.RightAnchorage) == EndAnchorageType.Bent;

            Length StraightAnchorageLength(LongitudinalReinforcementGroupBuilder g)
            {
                var reinforcementLayoutParameters = beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters;
                // Sets the diameter on a copy of the material's layout parameters before computing the
                // length.
                reinforcementLayoutParameters = reinforcementLayoutParameters with { ReinforcementDiameter = g.Diameter };
                // The calculated length is rounded up to whole 10 mm, e.g. 347.2 becomes 350 mm.
                return AnchorageLengthCalculator
                    .GetAnchorageLength(reinforcementLayoutParameters, beam.ConcreteMaterial, (Length)beam.CrossSection.LowerEdgeTensionCalculations.Height, beam.MinHeight - g.DistanceToEdge, true, sigma_sd).Result.Millimeters.RoundUpToNearestMultiple(10).Millimeters();
            }

            Length BentAnchorageLength(LongitudinalReinforcementGroupBuilder g)
            {
                var reinforcementLayoutParameters = beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters;
                // Same as the straight case but asks the calculator for the bent length.
                reinforcementLayoutParameters = reinforcementLayoutParameters with { ReinforcementDiameter = g.Diameter };
                return AnchorageLengthCalculator
                    .GetAnchorageLength(reinforcementLayoutParameters, beam.ConcreteMaterial, (Length)beam.CrossSection.LowerEdgeTensionCalculations.Height, beam.MinHeight - g.DistanceToEdge, false, sigma_sd).Result.Millimeters.RoundUpToNearestMultiple(10).Millimeters();
            }
        }
    }

    /// <summary>
    /// Same n·π·φ²/4 sum as AreaOf, but over layers from the section design.
    /// </summary>
    private static Area ExactRequiredArea(IEnumerable<ReinforcementLayer> layers) => layers.Sum(l => l.NumberOfBars * Math.PI * l.Diameter.Millimeters * l.Diameter.Millimeters / 4).SquareMillimeters();

    /// <summary>
    /// Lazy iterator, so the placement iterator's state only advances as the caller enumerates.
    /// Callers here call ToList at once.
    /// </summary>
    private static IEnumerable<LongitudinalReinforcementGroupBuilder> GetReinforcement(IReadOnlyCollection<(Length x, Area Reinforcement)> requiredReinforcement, Length distanceToEdge, Length fi, Length fiOtherSide, Length bentBarAnchorageLength, Length straightBarAnchorageLength, BeamModel beam, EndRestraint endRestraint, bool designWithShearReinforcement, Length? endSupportStraightAnchorage = null, Length? endSupportBentAnchorage = null)
    {
        // Areas up to 0.1 mm² in magnitude count as zero, so rounding noise does not trigger bar
        // placement.
        var noReinforcementIsNeededInTheSpan = requiredReinforcement.All(x => x.Reinforcement.Abs() <= 0.1.SquareMillimeters());
        var beamThickness = beam.MinHeight;

        if (noReinforcementIsNeededInTheSpan) //Only support reinforcement is needed. Add two bars in one denser layer with the same distToEdge as the support layer. The bars are pushed into the span, so they are anchored.
        {
            // Slab strips get no bars on an edge with no tension.
            if (beam.CrossSection is SlabStripSection)
                yield break;


            if (!designWithShearReinforcement)
                yield break;

            // The hanger diameter follows the other edge's bar size, e.g. Ø20 there gives Ø12 here
            // and Ø25 gives Ø16.
            Length internalDiameter = fiOtherSide.Millimeters switch
            {
                <= 8 => 6.Millimeters(),
                <= 10 => 8.Millimeters(),
                <= 12 => 10.Millimeters(),
                <= 16 => 12.Millimeters(),
                <= 20 => 12.Millimeters(),
                <= 25 => 16.Millimeters(),
                <= 32 => 16.Millimeters(),
                _ => 20.Millimeters()
            };

            // Two straight bars over the full beam length, with the bent part capped at the height
            // between the layers.
            yield return new LongitudinalReinforcementGroupBuilder(
                2,
                internalDiameter,
                0.Millimeters(),
                beam.Length,
                distanceToEdge,
                MathHelper.Min(bentBarAnchorageLength, beamThickness - 2 * distanceToEdge),
                32.Millimeters(),
                ReinforcementType.A,
                EndAnchorageType.Straight,
                EndAnchorageType.Straight,
                beam.ConcreteMaterial.LongitudinalReinforcementQuality);
        }
        else //Support reinforcement is needed.
        {
            // Tracks the area still missing at each x as bars are placed.
            ReinforcementPlacementIterator reinfPlacementIterator = new(requiredReinforcement);

            //At least 4 bars, two lower, two upper. The lower is not needed for transverse reason, but because only one bar size for reinforcement is used.
            if (noReinforcementIsNeededInTheSpan == false)
            {
                // If any section needs nothing, two full-length bars of the design diameter run
                // through. Their area is removed from every requirement before placement.
                if (requiredReinforcement.Any(x => x.Reinforcement.Abs() <= 0.1.SquareMillimeters()))
                {
                    yield return new LongitudinalReinforcementGroupBuilder(
                        2,
                        fi,
                        0.Millimeters(),
                        beam.Length,
                        distanceToEdge,
                        MathHelper.Min(bentBarAnchorageLength, beamThickness - 2 * distanceToEdge),
                        32.Millimeters(),
                        ReinforcementType.A,
                        EndAnchorageType.Straight,
                        EndAnchorageType.Straight,
                        beam.ConcreteMaterial.LongitudinalReinforcementQuality);

                    reinfPlacementIterator.SubtractAreaFromRequiredReinforcement(2, fi, reinfPlacementIterator);
                }
            }

            var numberOfIterations = 0;

            // The 100-round cap stops placement even if the requirement is not yet met.
            while (reinfPlacementIterator.NeedMoreReinforcement() && numberOfIterations < 100)
            {
                foreach (var group in reinfPlacementIterator.PlaceReinforcementBar(fi, distanceToEdge, bentBarAnchorageLength, straightBarAnchorageLength, beam, endRestraint, endSupportStraightAnchorage, endSupportBentAnchorage))
                    yield return group;
                numberOfIterations++;
            }
        }
    }

    /// <summary>
    /// Works on a copy and merges from the back, so removals at j never shift groups not yet
    /// visited. The Count check skips an i that removals have left past the end.
    /// </summary>
    private static List<LongitudinalReinforcementGroupBuilder> RemoveDuplicates(IEnumerable<LongitudinalReinforcementGroupBuilder> reinforcement)
    {
        List<LongitudinalReinforcementGroupBuilder> result = new(reinforcement);
        for (int i = result.Count - 1; i >= 0; i--)
        {
            if (result.Count <= i)
                continue;

            var x = result[i];
            for (int j = result.Count - 1; j >= 0; j--)
            {
                var y = result[j];
                // Skips comparing a group with itself.
                if (x == y)
                    continue;

                // Same diameter, ends within 500 mm and lengths within 5 %: e.g. 0–4000 and
                // 200–4100 with 2Ø12 each become 0–4100 with 4Ø12.
                if (x.Diameter.AboutEqual(y.Diameter)
                    && Math.Abs((x.X0 - y.X0).Millimeters) < 500
                    && Math.Abs((x.X1 - y.X1).Millimeters) < 500
                    && Math.Abs(x.Length / y.Length - 1) < 0.05)
                {
                    x.X0 = UnitMath.Min(x.X0, y.X0);
                    x.X1 = UnitMath.Max(x.X1, y.X1);
                    x.NumberOfBars += y.NumberOfBars;
                    result.RemoveAt(j);
                    continue;
                }

                // Equal bars and diameter that meet end to start are joined into one longer group
                // without adding bars.
                if (x.NumberOfBars == y.NumberOfBars)
                {
                    if (x.Diameter.AboutEqual(y.Diameter))
                    {
                        if (x.X1.AboutEqual(y.X0) || x.X0.AboutEqual(y.X1))
                        {
                            x.X0 = UnitMath.Min(x.X0, y.X0);
                            x.X1 = UnitMath.Max(x.X1, y.X1);
                            result.RemoveAt(j);
                            continue;
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Joins pairs of plain straight A groups that match in bars, diameter, edge distance and
    /// quality, and lie close end to end. It restarts after each join until no pair matches.
    /// </summary>
    private static List<LongitudinalReinforcementGroupBuilder> MergeOverlappingGroups(List<LongitudinalReinforcementGroupBuilder> values)
    {
        var result = new List<LongitudinalReinforcementGroupBuilder>(values);
        for (var i = 0; i < result.Count; i++)
        {
            var prev = result[i];
            for (var j = i + 1; j < result.Count; j++)
            {
                var current = result[j];
                Length startToPrevEnd = (prev.X1 - current.X0).Abs();
                Length currentEndToPrevStart = (current.X1 - prev.X0).Abs();
                // The tolerance is 50 times the smaller diameter, e.g. 600 mm for Ø12. An overlap
                // shorter than that also counts.
                bool areClose1 = startToPrevEnd.IsWithinInclusive(0.Millimeters(), 50 * MathHelper.Min(prev.Diameter, current.Diameter));
                bool areClose2 = currentEndToPrevStart.IsWithinInclusive(0.Millimeters(), 50 * MathHelper.Min(prev.Diameter, current.Diameter));

                if ((areClose1 || areClose2)
                    && prev.NumberOfBars == current.NumberOfBars
                    && prev.Diameter.AboutEqual(current.Diameter)
                    && prev.DistanceToEdge.AboutEqual(current.DistanceToEdge)
                    && prev.b.AboutEqual(0.Millimeters())
                    && current.b.AboutEqual(0.Millimeters())
                    && prev.ReinforcementType == ReinforcementType.A
                    && prev.LeftAnchorage == EndAnchorageType.Straight
                    && prev.RightAnchorage == EndAnchorageType.Straight
                    && current.ReinforcementType == ReinforcementType.A
                    && current.LeftAnchorage == EndAnchorageType.Straight
                    && current.RightAnchorage == EndAnchorageType.Straight
                    && prev.LeftAnchorage == current.LeftAnchorage
                    && prev.RightAnchorage == current.RightAnchorage
                    && prev.ReinforcementQuality == current.ReinforcementQuality)
                {
                    // A new builder replaces prev, keeping its values and widening the extent to
                    // cover both groups.
                    result[i] = new LongitudinalReinforcementGroupBuilder(
                        prev.NumberOfBars,
                        prev.Diameter,
                        MathHelper.Min(prev.X0, current.X0),
                        MathHelper.Max(prev.X1, current.X1),
                        prev.DistanceToEdge, prev.b, prev.R, ReinforcementType.A, EndAnchorageType.Straight, EndAnchorageType.Straight, prev.ReinforcementQuality);
                    result.RemoveAt(j);
                    // Restarts on the merged list, as the wider group may now reach a group it
                    // missed before.
                    return MergeOverlappingGroups(result);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Diameters are merged separately, so the layer limit applies per bar size.
    /// </summary>
    private static IEnumerable<LongitudinalReinforcementGroupBuilder> MergeReinforcementToMaximumNumberOfLayers(IEnumerable<LongitudinalReinforcementGroupBuilder> reinforcement, int maxAllowedOverlappingLayers)
    {
        foreach (var groupWithEqualDiameter in reinforcement.GroupBy(x => x.Diameter))
        {
            foreach (var mergedReinforcement in MergeReinforcementToMaximumNumberOfLayers(groupWithEqualDiameter, maxAllowedOverlappingLayers))
                yield return mergedReinforcement;
        }
    }

    /// <summary>
    /// Cuts overlapping A groups down to at most the given number of layers. Shorter removed groups
    /// hand their extent and bars to a kept group; groups of other types pass through unchanged.
    /// </summary>
    private static IEnumerable<LongitudinalReinforcementGroupBuilder> MergeReinforcementToMaximumNumberOfLayers(IGrouping<Length, LongitudinalReinforcementGroupBuilder> reinforcement, int maxAllowedOverlappingLayers)
    {
        // Counts bars already added to each kept group, so repeat merges add only the shortfall.
        Dictionary<LongitudinalReinforcementGroupBuilder, double> maxReinfPerX = reinforcement.ToDictionary(x => x, x => 0.0);
        HashSet<Guid> doneIds = new();
        // Shortest first, so each group merges with everything that overlaps it. The query is
        // deferred, so each later enumeration re-sorts by current lengths.
        var tensileOrderedByLength = reinforcement.Where(x => x.ReinforcementType == ReinforcementType.A).OrderBy(x => x.Length);
        HashSet<LongitudinalReinforcementGroupBuilder> mergedGroups = new(reinforcement.Except(tensileOrderedByLength));
        foreach (var mergeReinf in tensileOrderedByLength)
        {
            if (doneIds.Contains(mergeReinf.Id))
                continue;

            // Overlap is taken against the whole tensile set, so it may include mergeReinf itself.
            // Groups removed by an earlier merge are left out; groups kept by one take part again.
            var notYetMerged = tensileOrderedByLength.Where(other => (!doneIds.Contains(other.Id) || mergedGroups.Contains(other)) && mergeReinf.Overlaps(other)).ToList();
            if (!notYetMerged.Any())
                continue;

            // The longest groups are kept, e.g. with a limit of 2, overlapping lengths 6000, 4000
            // and 2000 keep 6000 and 4000.
            var merged = notYetMerged.OrderByDescending(x => x.Length).Take(maxAllowedOverlappingLayers).ToList();
            var groupsToRemove = notYetMerged.Except(merged).ToList();
            // The shortest kept group absorbs the extent of the removed ones.
            var keep = merged.Last();
            keep.X0 = groupsToRemove.Append(keep).Min(x => x.X0);
            keep.X1 = groupsToRemove.Append(keep).Max(x => x.X1);
            // Bars added equal the largest removed-bar count overlapping any kept group, e.g. a
            // removed 3-bar group overlapping both adds 3, making 2 bars 5.
            var maxNumberOfBars = merged.Select(toKeep => groupsToRemove.Where(toKeep.Overlaps).Sum(toRemove => toRemove.NumberOfBars)).Max();
            var extraToAdd = Math.Max(0.0, maxNumberOfBars - maxReinfPerX[keep]);
            keep.NumberOfBars += extraToAdd;
            maxReinfPerX[keep] += extraToAdd;
            // Every group in this cluster is marked done, so it does not start another merge.
            foreach (var r in notYetMerged)
                doneIds.Add(r.Id);

            // A group kept by an earlier merge and removed now leaves the output, as its bars
            // went to keep.
            foreach (var r in groupsToRemove)
                mergedGroups.Remove(r);
            foreach (var r in merged)
                mergedGroups.Add(r);
        }

        // Groups left with zero bars are dropped. The rest are sorted by start, end, diameter and
        // then descending bar count.
        return mergedGroups.Where(x => x.NumberOfBars != 0.0).OrderBy(x => x.X0.Meters).ThenBy(x => x.X1.Meters).ThenBy(x => x.Diameter.Millimeters).ThenByDescending(x => x.NumberOfBars);
    }
}
