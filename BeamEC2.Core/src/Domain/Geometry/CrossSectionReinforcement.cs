using System;
using System.Collections.Generic;
using System.Linq;
using BeamEC2.Core.Calculators;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics;
using UnitsNet;

namespace BeamEC2.Core.Domain.Geometry;
/// <summary>
/// Describes the Reinforcement of an RC Cross Section
/// using a list of <see cref="ReinforcementLayer">ReinforcementGroups</see> for each of the Layers
/// </summary>
/// <param name="height">Height of the Cross Section</param>
/// <param name="width">Width of the Cross Section</param>
/// <param name="sideCover">Distance of the Longitudinal Reinforcement to the Edge Of the Cross Section</param>
/// <param name="shearDiameter">Diameter of the Shear Reinforcement present in the Cross Section</param>
/// <param name="isSlab">Does the Cross Section represent a Slab</param>
public class CrossSectionReinforcement
{
    public CrossSectionReinforcement(
        Length height,
        Length width,
        Length sideCover,
        Length shearDiameter,
        bool isSlab)
        : this(height, _ => width, sideCover, shearDiameter, [], isSlab) { }
    /// <param name="height">Height of the Cross Section</param>
    /// <param name="width">Width of the Cross Section</param>
    /// <param name="sideCover">Distance of the Longitudinal Reinforcement to the Edge Of the Cross Section</param>
    /// <param name="shearDiameter">Diameter of the Shear Reinforcement present in the Cross Section</param>
    /// <param name="reinforcementLayers">The longitudinal Reinforcement Layers in the cross section</param>
    /// <param name="isSlab">Does the Cross Section represent a Slab</param>
    public CrossSectionReinforcement(
        Length height,
        Length width,
        Length sideCover,
        Length shearDiameter,
        IReadOnlyCollection<ReinforcementLayer> reinforcementLayers,
        bool isSlab)
        : this(height, _ => width, sideCover, shearDiameter, reinforcementLayers, isSlab) { }


    /// <param name="height">Height of the Cross Section</param>
    /// <param name="width">Width of the Cross Section</param>
    /// <param name="sideCover">Distance of the Longitudinal Reinforcement to the Edge Of the Cross Section</param>
    /// <param name="shearDiameter">Diameter of the Shear Reinforcement present in the Cross Section</param>
    /// <param name="reinforcementLayers">The longitudinal Reinforcement Layers in the cross section</param>
    /// <param name="isSlab">Does the Cross Section represent a Slab</param>
    public CrossSectionReinforcement(
        Length height,
        Func<Length, Calculation<Length>> width,
        Length sideCover,
        Length shearDiameter,
        IReadOnlyCollection<ReinforcementLayer> reinforcementLayers,
        bool isSlab)
        : this(height, z => width(z).Result, sideCover, shearDiameter, reinforcementLayers, isSlab) { }


    /// <param name="height">Height of the Cross Section</param>
    /// <param name="width">Width of the Cross Section</param>
    /// <param name="sideCover">Distance of the Longitudinal Reinforcement to the Edge Of the Cross Section</param>
    /// <param name="shearDiameter">Diameter of the Shear Reinforcement present in the Cross Section</param>
    /// <param name="isSlab">Does the Cross Section represent a Slab</param>
    public CrossSectionReinforcement(
        Length height,
        Func<Length, Calculation<Length>> width,
        Length sideCover,
        Length shearDiameter,
        bool isSlab)
        : this(height, z => width(z).Result, sideCover, shearDiameter, [], isSlab) { }


    /// <param name="height">Height of the Cross Section</param>
    /// <param name="width">Width of the Cross Section</param>
    /// <param name="sideCover">Distance of the Longitudinal Reinforcement to the Edge Of the Cross Section</param>
    /// <param name="shearDiameter">Diameter of the Shear Reinforcement present in the Cross Section</param>
    /// <param name="isSlab">Does the Cross Section represent a Slab</param>
    public CrossSectionReinforcement(
        Length height,
        Func<Length, Length> width,
        Length sideCover,
        Length shearDiameter,
        bool isSlab)
        : this(height, width, sideCover, shearDiameter, [], isSlab) { }

    /// <param name="height">Height of the Cross Section</param>
    /// <param name="width">Width of the Cross Section</param>
    /// <param name="sideCover">Distance of the Longitudinal Reinforcement to the Edge Of the Cross Section</param>
    /// <param name="shearDiameter">Diameter of the Shear Reinforcement present in the Cross Section</param>
    /// <param name="reinforcementLayers">The ReinforcementGroup that fill each layer</param>
    /// <param name="isSlab">Does the Cross Section represent a Slab</param>
    public CrossSectionReinforcement(
        Length height,
        Func<Length, Length> width,
        Length sideCover,
        Length shearDiameter,
        IReadOnlyCollection<ReinforcementLayer> reinforcementLayers,
        bool isSlab)
    {
        Height = height;
        Width = width;
        SideCover = sideCover;
        ShearDiameter = shearDiameter;
        ReinforcementLayers = reinforcementLayers;
        IsSlab = isSlab;

        // Layers with no bars are dropped before grouping. Distances to the edge are rounded to
        // whole millimetres, so layers at 49.6 mm and 50.4 mm both fall into the 50 mm group.
        // Groups are sorted by distance, nearest the edge first, and the spacing checks below rely
        // on that order.
        GroupedLayers = reinforcementLayers
            .Where(layer => layer.NumberOfBars > 0)
            .GroupBy(x => (x.DistanceToEdge.Millimeters).Round(0).Millimeters())
            .OrderBy(x => x.Key)
            .Select(x => new GroupedReinforcementLayer(x, this))
            .ToList();

        NumberOfBars = reinforcementLayers.Sum(layer => layer.NumberOfBars);
        (Area, ReinforcementString) = GetAreaCalculation(reinforcementLayers, isSlab);

        // With no steel area there is nothing to average, so d falls back to the full height h and
        // the result still shows a value.
        EffectiveHeight = Area > UnitsNet.Area.Zero
            ? EffectiveHeightCalculator.GetEffectiveHeight(height, reinforcementLayers)
            : Calculation<Length>.Success(height, "d", "h", height.ToUnitValue().ToLaTeX() ?? "", z => z.ToUnitValue());

        MaxDiameter = NumberOfBars > 0
            ? reinforcementLayers.Max(layer => layer.Diameter)
            : null;

        // This is the clear cover of the layer closest to the edge, measured to the bar surface:
        // the centre distance minus half the largest bar in the group. For example, a 50 mm centre
        // distance with a 20 mm bar gives 40 mm.
        MinimumEdgeCover = GroupedLayers.Count != 0
            ? GroupedLayers.Min(x => x.DistanceToEdge - 0.5 * x.MaxDiameter)
            : null;

        // This takes the group whose actual spacing result is smallest, and keeps that group's
        // whole calculation for reporting.
        MinimumBarCenterSpacing = GroupedLayers.Count == 0
            ? Calculation<Length>.Error(new Length(), "No Reinforcement Layers")
            : GroupedLayers.Select(x => x.ActualBarSpacing).MinBy(x => x.Result);

        // This needs at least two groups. It compares only neighbouring groups in sorted order, so
        // the result is the smallest gap between consecutive layers. For example, groups at 50, 90
        // and 140 mm give gaps of 40 and 50 mm, and the result is 40 mm.
        MinimumLayerCenterSpacing = GroupedLayers.Count < 2
            ? Calculation<Length>.Error(new Length(), "Not enough Reinforcement Layers")
            : GroupedLayers
                .Zip(GroupedLayers.Skip(1), (cur, next) => Calculation<Length>.Success(
                    next.DistanceToEdge - cur.DistanceToEdge,
                    $"s{"layer,center".Sub()}",
                    $"z{"i+1".Sub()} - z{"i".Sub()}",
                    $"{next.DistanceToEdge.Millimeters.ToUnitValue().ToLaTeX()} - {cur.DistanceToEdge.Millimeters.ToUnitValue().ToLaTeX()}",
                    z => z.ToUnitValue()))
                .MinBy(x => x.Result);

        // This counts distinct rounded depths, not raw layers. Two layers at the same depth count
        // as one.
        HasMoreThanOneLayer = this.GroupedLayers.Count > 1;
    }
    /// <summary>
    /// Width of the Cross Section in mm as a function of Height
    /// </summary>
    public Func<Length, Length> Width { get; }
    /// <summary>
    /// Height of the Cross Section in mm
    /// </summary>
    public Length Height { get; }
    /// <summary>
    /// Distance of the Longitudinal Reinforcement to the Edge Of the Cross Section in mm
    /// </summary>
    public Length SideCover { get; }
    /// <summary>
    /// Diameter of the Shear Reinforcement present in the Cross Section
    /// </summary>
    public Length ShearDiameter { get; }
    /// <summary>
    /// The distinct Layers of Longitudinal Reinforcement present in the cross section. Each element in this list represents a layer from bottom to top
    /// </summary>
    public IReadOnlyCollection<ReinforcementLayer> ReinforcementLayers { get; }
    /// <summary>
    /// Does the Cross Section represent a Slab
    /// </summary>
    public bool IsSlab { get; }
    /// <summary>
    /// The Reinforcement Layers grouped by their distance to the edge of the section
    /// </summary>
    public List<GroupedReinforcementLayer> GroupedLayers { get; }
    /// <summary>
    /// The area of the reinforcement bars in the cross section in mm²
    /// </summary>
    public Calculation<Area> Area { get; }
    /// <summary>
    /// The effective height of the Cross Section. Meaning, the distance from the the theoretical center of all Reinforcement to the edge in tension
    /// </summary>
    public Calculation<Length> EffectiveHeight { get; }
    /// <summary>
    /// The total count of Reinforcement Bars in the Cross Section
    /// </summary>
    public double NumberOfBars { get; }
    /// <summary>
    /// The maximum diameter of any bar in the cross section in mm
    /// </summary>
    public Length? MaxDiameter { get; }
    /// <summary>
    /// The distance of the outer part of the bars to the edge in the case that all bars of one layer are equally spaced
    /// </summary>
    public Length? MinimumEdgeCover { get; }
    /// <summary>
    /// The distance between the center of two Reinforcement bars at the closest
    /// </summary>
    public Calculation<Length> MinimumBarCenterSpacing { get; }
    /// <summary>
    /// The distance between the center of two Reinforcement layers at the closest. The center of a reinforcement layer considers all bars of the layer to be spaced equally.
    /// </summary>
    public Calculation<Length> MinimumLayerCenterSpacing { get; }
    /// <summary>
    /// Does the cross section have two ore more layers of Reinforcement
    /// </summary>
    public bool HasMoreThanOneLayer { get; }
    /// <summary>
    /// See <see cref="GetAreaCalculation"/>
    /// </summary>
    public string ReinforcementString { get; private set; }
    /// <summary>
    /// Instances are never changed in place. Every edit builds a new instance, so all derived
    /// values (groups, area, d, spacings) are computed again from the new layer list.
    /// </summary>
    private CrossSectionReinforcement UpdateWith(IReadOnlyCollection<ReinforcementLayer> reinforcementLayers)
    {
        return new CrossSectionReinforcement(Height, Width, SideCover, ShearDiameter, reinforcementLayers, IsSlab);
    }

    /// <summary>
    /// Gets the area Calculation and LongReinfString for a given list of ReinforcementLayers
    /// </summary>
    /// <param name="reinforcementLayers"></param>
    /// <param name="isSlab">Does the Cross Section represent a Slab</param>
    /// <returns></returns>
    public static (Calculation<Area> areaCalc, string RebarStr) GetAreaCalculation(IEnumerable<ReinforcementLayer> reinforcementLayers, bool isSlab)
    {
        // Layers with equal diameters are merged, so the text lists each diameter once, with its
        // total count, in first-seen order.
        var barCountByDiameter = new Dictionary<Length, double>();

        foreach (var layer in reinforcementLayers)
        {
            if (!barCountByDiameter.ContainsKey(layer.Diameter))
                barCountByDiameter[layer.Diameter] = layer.NumberOfBars;
            else
                barCountByDiameter[layer.Diameter] += layer.NumberOfBars;
        }
        string bondStr = "(";

        if (isSlab)
        {
            foreach (var (diam, count) in barCountByDiameter)
            {
                // In slabs, the bar count is read as bars per metre of width, so the spacing is
                // 1000 mm divided by the count. For example, 5 bars give s200.
                var spacing = 1000.Millimeters() / count;

                bondStr += bondStr == "("
                    ? $"ϕ{diam.Millimeters.ToUnitValue().ToLaTeX()}s{spacing.Millimeters.ToUnitValue(0, 0).ToLaTeX()}"
                    : $", ϕ{diam.Millimeters.ToUnitValue().ToLaTeX()}s{spacing.Millimeters.ToUnitValue(0, 0).ToLaTeX()}";
            }
        }
        else
        {
            foreach (var (diam, count) in barCountByDiameter)
            {
                bondStr +=
                    bondStr == "("
                        ? $"{count.ToUnitValue(0, 2).ToLaTeX()}ϕ{diam.Millimeters.ToUnitValue().ToLaTeX()}"
                        : $", {count.ToUnitValue(0, 2).ToLaTeX()}ϕ{diam.Millimeters.ToUnitValue().ToLaTeX()}";
            }
        }

        // The smallest bond factor among all layers decides which path is taken. With no layers it
        // is 1, so an empty section always takes the simple path.
        var f2 = !reinforcementLayers.Any() ? 1 : (reinforcementLayers.Min(layer => layer.BondFactor.Result));
        // The string always ends up closed. If no diameter was added, it reads "(No
        // Reinforcement)".
        bondStr += bondStr == "(" ? "No Reinforcement)" : ")";
        // This is the sum of the layers' own Area values, rounded to 0.1 mm². It is the value
        // passed on as the effective area when partial anchoring applies.
        Area totalArea =
            (reinforcementLayers.Sum(layer => layer.Area.SquareMillimeters)).Round(1).SquareMillimeters();



        // The partial-anchoring path is taken only when some layer has a bond factor below 1.
        // Otherwise the area is reported as the plain bar list.
        var areaCalc = f2 < 1
            ? CreatePartialAnchoringCalculation(totalArea, reinforcementLayers, bondStr)
            : Calculation<Area>.Custom(
                value: totalArea,
                symbol: $"A{"sl".Sub()}",
                resultFormatter: z => z.ToUnitValue(),
                customText: bondStr.Replace("ϕ", @"}\phi\text{"));

        return (areaCalc, bondStr);
    }

    private static Calculation<Area> CreatePartialAnchoringCalculation(
         Area effectiveArea,
         IEnumerable<ReinforcementLayer> reinforcementLayers,
         string reinfStr)
    {
        // This is the nominal area, computed from the bar count and diameter alone, without any
        // bond factor. For example, 3 bars of 16 mm give 3·π·256/4 = 603.2 mm².
        var totalArea = (reinforcementLayers.Sum(layer => layer.NumberOfBars * Math.PI * layer.Diameter.Millimeters * layer.Diameter.Millimeters / 4)).Round(1).SquareMillimeters();
        // Only layers with a bond factor below 1 contribute fractions to the shown equation. Fully
        // anchored layers enter it with their whole area.
        var partialAnchored = reinforcementLayers.Where(layer => layer.BondFactor.Result < 1).ToList();
        // No partial anchoring - simple case
        if (partialAnchored.Count == 0)
        {
            return Calculation<Area>.Custom(
                value: effectiveArea,
                symbol: $"A{"sl".Sub()}",
                resultFormatter: z => z.ToUnitValue(),
                customText: reinfStr.Replace("ϕ", @"}\phi\text{"));
        }

        // Case 1: a single layer, partially anchored
        if (partialAnchored.Count == 1 && reinforcementLayers.Count() == 1)
        {
            var layer = partialAnchored.First();

            // No coordinate calculations available - use simple bond factor calc
            if (layer.XCoordCalc == null || layer.X0Calc == null || layer.X1Calc == null || layer.BondLengthCalc == null)
            {
                var f2 = layer.BondFactor.Result;

                var calc = LatexEquationLine.Custom(
                    symbol: $"A{"sl,nom".Sub()}",
                    value: totalArea.ToUnitValue(),
                    customText: reinfStr.Replace("ϕ", @"}\phi\text{"));

                return Calculation<Area>.Success(
                    value: effectiveArea,
                    symbol: $"A{"sl,eff".Sub()}",
                    symbolicExpression: $@"\min\left(\frac{{x - x{"0".Sub()}}}{{l{"bd".Sub()}}}, \frac{{x{"1".Sub()} - x}}{{l{"bd".Sub()}}}\right) \cdot A{"sl,nom".Sub()}",
                    numericExpression: $@"{f2.ToUnitValue(2, 2).ToLaTeX()} \cdot {totalArea.ToUnitValue().ToLaTeX()}",
                    resFormat: z => z.ToUnitValue(),
                    previousLatexEquationLines: [calc]
                );
            }

            // Has coordinate calculations - full calculation with fractions
            var xCoordCalc = layer.XCoordCalc;
            var x0Calc = layer.X0Calc;
            var x1Calc = layer.X1Calc;
            var bondLengthCalc = layer.BondLengthCalc;

            var nominalAreaCalc = LatexEquationLine.Custom(
                symbol: $"A{"sl,nom".Sub()}",
                value: totalArea.ToUnitValue(),
                customText: reinfStr.Replace("ϕ", @"}\phi\text{"));

            string equation;
            string resultStr;

            // The flag selects which bar end governs. When the left end does not govern, the
            // available length is measured to the end x1. Otherwise it is measured from the start
            // x0.
            if (!layer.IsLeftBondControlling)
            {
                equation = $@"\frac{{{x1Calc.Symbol} - {xCoordCalc.Symbol}}}{{{bondLengthCalc.Symbol}}} \cdot A{"sl,nom".Sub()}";
                resultStr = $@"\frac{{{x1Calc.ResStr} - {xCoordCalc.ResStr}}}{{{bondLengthCalc.ResStr}}} \cdot {totalArea.ToUnitValue().ToLaTeX()}";
            }
            else
            {
                equation = $@"\frac{{{xCoordCalc.Symbol} - {x0Calc.Symbol}}}{{{bondLengthCalc.Symbol}}} \cdot A{"sl,nom".Sub()}";
                resultStr = $@"\frac{{{xCoordCalc.ResStr} - {x0Calc.ResStr}}}{{{bondLengthCalc.ResStr}}} \cdot {totalArea.ToUnitValue().ToLaTeX()}";
            }

            // The bond length's own derivation lines come first, so the reported steps follow it
            // before the nominal area line.
            var allCalcs = bondLengthCalc.LatexEquationLines
                .Append(nominalAreaCalc)
                .ToList();

            return Calculation<Area>.Success(
                value: effectiveArea,
                symbol: $"A{"sl,eff".Sub()}",
                symbolicExpression: equation,
                numericExpression: resultStr,
                resFormat: z => z.ToUnitValue(),
                previousLatexEquationLines: allCalcs
            );
        }

        // Case 2: several layers, some partially anchored - sum their effective areas
        var nominalAreaCalc2 = LatexEquationLine.Custom(
            symbol: $"A{"sl,nom".Sub()}",
            value: totalArea.ToUnitValue(),
            customText: reinfStr.Replace("ϕ", @"}\phi\text{"));

        // Each layer contributes one term, a fully anchored one with its bond factor of 1. These are
        // joined with " + " to form the numeric part of the sum equation.
        var resultParts = reinforcementLayers.Select(layer =>
        {
            // Each layer's nominal area is rounded to whole mm² for display. This can differ
            // slightly from the 0.1 mm² total above.
            var layerArea = (layer.NumberOfBars * Math.PI * layer.Diameter * layer.Diameter / 4).SquareMillimeters.Round(0).SquareMillimeters();

            if (layer.BondFactor.Result < 1 && layer.XCoordCalc != null && layer.X0Calc != null && layer.X1Calc != null && layer.BondLengthCalc != null)
            {
                // The shorter distance to either bar end governs. For example, x = 300 with x0 = 0
                // and x1 = 1000 gives 300 mm.
                var minLength = Math.Min((layer.XCoordCalc.Result - layer.X0Calc.Result).Millimeters,
                                        (layer.X1Calc.Result - layer.XCoordCalc.Result).Millimeters);
                var totalL = layer.BondLengthCalc.Result.Millimeters;

                return $@"\frac{{{minLength.ToUnitValue().ToLaTeX()}}}{{{totalL.ToUnitValue().ToLaTeX()}}} \cdot {layerArea.ToUnitValue().ToLaTeX()}";
            }
            else
            {
                return $@"{layer.BondFactor.Result.ToUnitValue(2, 2).ToLaTeX()} \cdot {layerArea.ToUnitValue().ToLaTeX()}";
            }
        }).ToList();

        var sumEquation = $@"\sum \frac{{x{"i".Sub()}}}{{l{"bd,i".Sub()}}} \cdot A{"sl,i".Sub()}";
        var result = string.Join(" + ", resultParts);

        return Calculation<Area>.Success(
            value: effectiveArea,
            symbol: $"A{"sl,eff".Sub()}",
            symbolicExpression: sumEquation,
            numericExpression: result,
            resFormat: z => z.ToUnitValue(),
            previousLatexEquationLines: [nominalAreaCalc2]
        );
    }

    /// <summary>
    /// Creates a CrossSectionReinforcement from single Reinforcement Area, and given height and effectiveHeight
    /// </summary>
    /// <param name="As">Longitudinal Reinforcement Area</param>
    /// <param name="d">Effective Height</param>
    /// <param name="h">Height</param>
    /// <returns>CrossSectionReinforcement</returns>
    public static CrossSectionReinforcement FromAsd(Area As, Length d, Length h, bool isSlab = false)
    {
        // This returns the diameter of a single bar whose area equals As. For example, 314.16 mm²
        // gives 20 mm. The bar sits h − d from the edge, so the effective height derived from it
        // comes back to d. Width, cover and shear diameter are zero, so spacing helpers are
        // meaningless for this instance.
        var bar = Math.Sqrt((As.SquareMillimeters * 4) / Math.PI).Millimeters();
        return new CrossSectionReinforcement(h, _ => Length.Zero, Length.Zero, Length.Zero,
            [new ReinforcementLayer(1, bar, h - d, 1)], isSlab);
    }
    /// <summary>
    /// Helper Function to Calculate the maximum number of bars that fit with the given constraints
    /// </summary>
    /// <param name="diameter">The Diameter of the Rebar</param>
    /// <param name="barCenterSpacing">The Center to center Spacing between two bars</param>
    /// <param name="distanceToEdge">The distance of the layer to the edge</param>
    /// <param name="shearDiameter">Diameter of the shear Reinforcement</param>
    /// <returns></returns>
    public int GetMaxBars(Length diameter, Length barCenterSpacing, Length distanceToEdge, Length shearDiameter)
    {
        // The clear width left for bar centres is the width at this layer's depth, minus both side
        // covers, both shear bars and one bar diameter (half a bar on each side). The number of
        // spacings that fit, plus one, gives the bar count. For example, width 300, cover 30,
        // shear 10, bar 20 and spacing 50 give (300 − 60 − 20 − 20)/50 = 4, so 5 bars.
        return (int)Math.Floor((Width(distanceToEdge) - (2 * SideCover) - (2 * shearDiameter) - diameter) / barCenterSpacing) + 1;
    }

    /// <summary>
    /// Creates a new Cross Section with a new reinforcement group, with a default bond factor of 1
    /// </summary>
    /// <param name="rg">The new reinforcement group</param>
    /// <param name="distanceToEdgeOverride">If this is set, the new Reinforcement Group is given this value as the
    /// distance to the edge. Otherwise it uses the one in the ReinforcementGroup</param>
    /// <param name="bondFactor">The Bond Factor of the bar (See section 8.4)</param>
    /// <returns>A new cross section with the added reinforcement group</returns>
    public CrossSectionReinforcement AddReinforcementGroup(LongitudinalReinforcementGroup rg, double bondFactor, Length? distanceToEdgeOverride = null)
    {
        var layer = new ReinforcementLayer(rg.NumberOfBars, rg.Diameter, distanceToEdgeOverride ?? rg.DistanceToEdge, bondFactor);
        return this.UpdateWith([.. this.ReinforcementLayers, layer]);
    }

    /// <summary>
    /// Creates a new Cross Section with a new reinforcement group
    /// </summary>
    /// <param name="rg">The new reinforcement group</param>
    /// <param name="distanceToEdgeOverride">If this is set, the new Reinforcement Group is given this value as the
    /// distance to the edge. Otherwise it uses the one in the ReinforcementGroup</param>
    /// <param name="bondFactor">The Bond Factor of the bar (See section 8.4)</param>
    /// <returns>A new cross section with the added reinforcement group</returns>
    public CrossSectionReinforcement AddReinforcementGroup(LongitudinalReinforcementGroup rg, Calculation<double> bondFactor, Length? distanceToEdgeOverride = null)
    {
        var layer = new ReinforcementLayer(rg.NumberOfBars, rg.Diameter, distanceToEdgeOverride ?? rg.DistanceToEdge, bondFactor);
        return this.UpdateWith([.. this.ReinforcementLayers, layer]);
    }

    /// <summary>
    /// Creates a new Cross Section with a new reinforcement group with bond factor calculations
    /// </summary>
    /// <param name="rg">The new reinforcement group</param>
    /// <param name="distanceToEdgeOverride">If this is set, the new Reinforcement Group is given this value as the
    /// distance to the edge. Otherwise it uses the one in the ReinforcementGroup</param>
    /// <param name="bondFactor">The Bond Factor of the bar (See section 8.4)</param>
    /// <param name="xCoord">The x-coordinate of the bar from the start of the bar.</param>
    /// <param name="x0">The x-coordinate of the start of the bar.</param>
    /// <param name="x1">The x-coordinate of the end of the bar.</param>
    /// <param name="bondLength">The length of the bar where bond stress exists.</param>
    /// <returns>A new cross section with the added reinforcement group</returns>
    public CrossSectionReinforcement AddReinforcementGroupWithCalculations(
        LongitudinalReinforcementGroup rg,
        Calculation<double> bondFactor,
        Calculation<Length> xCoord,
        Calculation<Length> x0,
        Calculation<Length> x1,
        Calculation<Length> bondLength,
        bool isLeftBondControlling,
        Length? distanceToEdgeOverride = null)
    {
        var layer = new ReinforcementLayer(rg.NumberOfBars, rg.Diameter, distanceToEdgeOverride ?? rg.DistanceToEdge, bondFactor, xCoord, x0, x1, bondLength, isLeftBondControlling, rg.Id);
        return this.UpdateWith([.. this.ReinforcementLayers, layer]);
    }

    /// <summary>
    /// Adds a new reinforcement bar to a cross section based on a starting configuration.
    /// If there are no existing layers, it creates a new layer with the specified diameter and distance to the edge.
    /// If there are existing layers, it calculates the maximum number of bars that can fit in the last layer,
    /// and either adds to the existing layer or creates a new one if the capacity is reached.
    /// </summary>
    /// <param name="numberOfBars">Number of bars to add to the cross section.</param>
    /// <param name="diameter">Diameter of the new reinforcement bar.</param>
    /// <param name="barCenterSpacing">Center-to-center spacing between bars within a layer.</param>
    /// <param name="layerCenterSpacing">Center-to-center spacing between layers.</param>
    /// <param name="firstDistanceToEdge">Distance to the edge when creating the first layer.</param>
    /// <returns>A new CrossSectionReinforcement with the added reinforcement bars.</returns>
    public CrossSectionReinforcement AddReinforcementBar(double numberOfBars, Length diameter, Length barCenterSpacing, Length layerCenterSpacing, Length firstDistanceToEdge)
    {
        // The last layer is removed first and added back below, either enlarged or filled to
        // capacity, so the layer order is kept.
        var layers = new List<ReinforcementLayer>(ReinforcementLayers.SkipLast(1));

        if (ReinforcementLayers.Count != 0)
        {
            var lastLayer = ReinforcementLayers.Last();

            // Capacity is checked with the last layer's own diameter, not the diameter of the bars
            // being added.
            var oldMaxBars = GetMaxBars(lastLayer.Diameter, barCenterSpacing, lastLayer.DistanceToEdge, ShearDiameter);

            if (lastLayer.NumberOfBars + numberOfBars <= oldMaxBars)
            {
                // The added bars join the existing layer and take that layer's diameter and bond
                // factor.
                layers.Add(lastLayer with { NumberOfBars = lastLayer.NumberOfBars + numberOfBars });
            }
            else
            {
                var newDistanceToEdge = lastLayer.DistanceToEdge + layerCenterSpacing;
                // A new layer may not be placed deeper than 0.8 of the section height. Beyond
                // that, the operation throws instead of returning a section.
                if (newDistanceToEdge > 0.8 * Height)
                    throw new ArgumentOutOfRangeException("Cannot fit reinforcement within the Cross Section");

                // The current layer is first filled up to its capacity. Only the bars that do not
                // fit go into the new layer.
                var remainder = oldMaxBars - lastLayer.NumberOfBars;

                layers.Add(lastLayer with { NumberOfBars = oldMaxBars });
                // The overflow layer uses the requested diameter and a bond factor of 1.
                layers.Add(new ReinforcementLayer(numberOfBars - remainder, diameter,
                    newDistanceToEdge, 1));
            }
        }
        else
        {
            // With no layers yet, all bars go into one layer at the given first distance, with a
            // bond factor of 1.
            var newLayer = new ReinforcementLayer(numberOfBars, diameter,
                firstDistanceToEdge, 1);
            layers.Add(newLayer);
        }

        return this.UpdateWith(layers);
    }

    /// <summary>
    /// Removes a number of reinforcement bars from the cross section, starting from the last layer.
    /// If the last layer has fewer bars than the specified number to remove, an exception is thrown.
    /// If the last layer has more bars than the specified number to remove, it will remove the specified number of bars
    /// and keep the remaining bars in the last layer.
    /// </summary>
    /// <param name="numberOfBars">The number of reinforcement bars to remove from the last layer.</param>
    /// <returns>A new CrossSectionReinforcement with the updated reinforcement layers.</returns>
    public CrossSectionReinforcement RemoveReinforcementBar(double numberOfBars = 1)
    {
        var layers = new List<ReinforcementLayer>(ReinforcementLayers);
        // On a section with no layers, this throws because the list is empty.
        var lastLayer = layers.Last();

        // Bars are removed from the last layer only. Asking for more bars than it holds throws,
        // and nothing is taken from earlier layers.
        if (lastLayer.NumberOfBars < numberOfBars)
            throw new Exception();

        layers.Remove(lastLayer);

        // If exactly the layer's count is removed, the layer disappears entirely instead of being
        // kept with zero bars.
        if (lastLayer.NumberOfBars > numberOfBars)
        {
            layers.Add(lastLayer with
            {
                NumberOfBars = lastLayer.NumberOfBars - numberOfBars,
            });
        }

        return this.UpdateWith(layers);
    }

    /// <summary>
    /// Adds a full reinforcement layer to the cross section, calculating the maximum number of bars that can fit
    /// based on the specified diameter, edge cover, center-to-center spacing, and layer spacing.
    /// The new layer is added to the existing layers.
    /// </summary>
    /// <param name="diameter">Diameter of the reinforcement bars in the new layer.</param>
    /// <param name="edgeCover">Edge cover for the cross section.</param>
    /// <param name="barCenterSpacing">Center-to-center spacing between bars within the layer.</param>
    /// <param name="layerCenterSpacing">Center-to-center spacing between layers.</param>
    /// <returns>A new CrossSectionReinforcement with the added reinforcement layer.</returns>
    public CrossSectionReinforcement AddFullReinforcementLayer(Length diameter, Length edgeCover, Length shearDiameter, Length barCenterSpacing, Length layerCenterSpacing)
    {
        // The first layer sits at edge cover plus half a diameter. The Count term is always zero
        // on that branch. Later layers sit one layer spacing beyond the current last layer.
        var newDistanceToEdge = ReinforcementLayers.Any() ? ReinforcementLayers.Last().DistanceToEdge + layerCenterSpacing : (edgeCover + 0.5 * diameter) + (ReinforcementLayers.Count * layerCenterSpacing);

        // The new layer is filled to the most bars that fit at its own depth, since the width may
        // vary with depth.
        var maxBars = GetMaxBars(diameter, barCenterSpacing, newDistanceToEdge, shearDiameter);

        var newLayer = new List<ReinforcementLayer>(ReinforcementLayers.Append(
            new ReinforcementLayer(maxBars, diameter, newDistanceToEdge, 1)));
        return this.UpdateWith(newLayer);
    }

    /// <summary>
    /// Removes the last reinforcement layer from the cross section, effectively decreasing the number of reinforcement layers.
    /// </summary>
    /// <returns>A new CrossSectionReinforcement with the removed reinforcement layer.</returns>
    public CrossSectionReinforcement RemoveReinforcementLayer()
    {
        // Removing from an empty section returns another empty section instead of throwing.
        var layers = new List<ReinforcementLayer>(ReinforcementLayers.SkipLast(1));
        return this.UpdateWith(layers);
    }



    public override string ToString()
    {
        return this.ReinforcementString;
    }
    /// <summary>
    /// Checks if the CrossSectionReinforcement has any Reinforcement Area
    /// </summary>
    /// <returns></returns>
    public bool Any()
    {
        // This tests the computed area, so layers that exist but hold no bars report false.
        return this.Area > UnitsNet.Area.Zero;
    }
    /// <summary>
    /// An Empty instance of CrossSectionReinforcement
    /// </summary>
    public static CrossSectionReinforcement Empty { get; } = new(Length.Zero, Length.Zero, Length.Zero, Length.Zero, false);
}
