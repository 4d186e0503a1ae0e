/*
 * Computes the design anchorage length of longitudinal reinforcement bars and records each step as
 * a LaTeX equation for reporting. Three public entry points take a reinforcement group with a
 * centre spacing, bars already placed in a cross-section, or layout parameters. Each reduces its
 * input to a diameter, a depth from the top edge, an edge cover, a side cover and an optional
 * clear spacing, then forwards them to one private core. The core derives the bond factors and
 * bond stress, then the basic required length, the α factors and the minimum length, and returns
 * the larger of the design and minimum values. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using UnitsNet;
using UnitsNet.Units;
using static System.Math;

namespace BeamEC2.Core.Calculators;

/// <summary>
/// Stateless: every value is passed in and returned as a Calculation that carries its own symbol,
/// substituted formula and nested equation lines.
/// </summary>
public static class AnchorageLengthCalculator
{
    /// <summary>
    /// Uses the group's distance to edge as the depth z and the concrete's side cover as c1. No
    /// spacing derivation lines are passed on, so the report shows only the core's own steps.
    /// </summary>
    public static Calculation<Length> GetAnchorageLength(
        LongitudinalReinforcementGroup rg,
        ConcreteMaterial concrete,
        Length h,
        Calculation<Length> edgeCover,
        Length? centerBarSpacing,
        bool isStraightBar,
        Pressure? customSigmaSd = null)
    {
        // Clear spacing is the centre spacing minus the diameter. A null centreBarSpacing makes
        // the lifted subtraction null, which removes the a/2 term from c_d.
        return GetAnchorageLength(
            rg.Diameter,
            rg.DistanceToEdge,
            concrete,
            h,
            edgeCover,
            concrete.Side_ActualCover,
            centerBarSpacing - rg.Diameter,
            [],
            isStraightBar,
            customSigmaSd);
    }

    /// <summary>
    /// Finds the layer that holds the group, derives the clear spacing and cover from the placed
    /// layout, and passes the derivation lines of those values to the core so they appear under
    /// c_d.
    /// </summary>
    public static Calculation<Length> GetAnchorageLengthOfPlacedBars(LongitudinalReinforcementGroup rg, CrossSectionReinforcement placedReinforcement, ConcreteMaterial concrete, Length zDistanceFromTopEdge, bool isStraightBar, Pressure? customSigmaSd = null)
    {
        // Single throws if no grouped layer, or more than one, contains a bar with the group's id.
        var layer = placedReinforcement.GroupedLayers
                                       .Single(x => x.ReinforcementLayers.Any(placed => placed.GroupId == rg.Id));
        var phi = rg.Diameter.ToUnit(LengthUnit.Millimeter);
        // A single bar in the layer has no neighbour, so the spacing stays null and c_d falls back
        // to the covers alone.
        var clearSpacingToTheNeighbouringBar = layer.NumberOfBars > 1 ? GetClearSpacingToTheNeighbouringBar(layer, phi) : null;
        var sideCover = GetSideCoverToTheBar(placedReinforcement, concrete);
        // The layer distance is taken as the distance to the bar centre, so half a diameter is
        // removed to get the clear cover; for example z = 50 mm and φ = 20 mm give c = 40 mm.
        var topCover = Calculation<Length>.Success(layer.DistanceToEdge - 0.5 * phi,
                                                   "c",
                                                   "z - \\frac{ \\phi }{ 2 }",
                                                   $"{layer.DistanceToEdge.ToUnit(LengthUnit.Millimeter).ToUnitValue().ToLaTeX()} - \\frac{{ {phi.ToUnitValue().ToLaTeX()} }}{{ 2 }}",
                                                   x => x.ToUnit(LengthUnit.Millimeter).ToUnitValue());
        // The top cover's lines are added only for straight bars, because only the straight-bar
        // branch of c_d uses the edge cover.
        return GetAnchorageLength(phi,
                                  zDistanceFromTopEdge,
                                  concrete,
                                  placedReinforcement.Height,
                                  topCover,
                                  sideCover.Result,
                                  clearSpacingToTheNeighbouringBar?.Result,
                                  [.. clearSpacingToTheNeighbouringBar?.LatexEquationLines ?? [], ..sideCover.LatexEquationLines, ..isStraightBar ? topCover.LatexEquationLines : []],
                                  isStraightBar,
                                  customSigmaSd);
    }


    /// <summary>
    /// Clear gap between this bar and its neighbour in the layer. When this bar is the largest in
    /// the layer, both bars are taken as φ. Otherwise half of each diameter is removed: spacing 100
    /// mm, φ = 16 mm and φmax = 25 mm give 100 − 20.5 = 79.5 mm.
    /// </summary>
    private static Calculation<Length> GetClearSpacingToTheNeighbouringBar(GroupedReinforcementLayer layer, Length phi)
    {
        var a = layer.ActualBarSpacing;
        var phiMax = layer.MaxDiameter.ToUnit(LengthUnit.Millimeter);
        return phiMax <= phi
            ? Calculation<Length>.Success(a.Result - phi,
                                          "a",
                                          $"{a.Symbol} - \\phi",
                                          $"{a.ResStr} - {phi.ToUnitValue().ToLaTeX()}",
                                          x => x.ToUnit(LengthUnit.Millimeter).ToUnitValue(),
                                          a.LatexEquationLines)
            : Calculation<Length>.Success(a.Result - 0.5 * (phi + phiMax),
                                          "a",
                                          $"{a.Symbol} - \\frac{{ \\phi + \\phi{"max".Sub()} }}{{ 2 }}",
                                          $"{a.ResStr} - \\frac{{ {phi.ToUnitValue().ToLaTeX()} + {phiMax.ToUnitValue().ToLaTeX()} }}{{ 2 }}",
                                          x => x.ToUnit(LengthUnit.Millimeter).ToUnitValue(),
                                          a.LatexEquationLines);
    }

    /// <summary>
    /// Slabs use the concrete's side cover, and beams with no shear reinforcement (diameter ≤ 0)
    /// use the section's side cover as is. Otherwise the stirrup diameter is added, for example 30
    /// + 8 = 38 mm, since the stirrup lies between the face and the bar. The first branch has an
    /// empty substitution string.
    /// </summary>
    private static Calculation<Length> GetSideCoverToTheBar(CrossSectionReinforcement placedReinforcement, ConcreteMaterial concrete)
    {
        return placedReinforcement.IsSlab || placedReinforcement.ShearDiameter <= Length.Zero
            ? Calculation<Length>.Success(placedReinforcement.IsSlab
                                              ? concrete.Side_ActualCover
                                              : placedReinforcement.SideCover,
                                          $"c{"1".Sub()}",
                                          $"c{"side".Sub()}",
                                          "",
                                          x => x.ToUnit(LengthUnit.Millimeter).ToUnitValue())
            : Calculation<Length>.Success(placedReinforcement.SideCover + placedReinforcement.ShearDiameter,
                                          $"c{"1".Sub()}",
                                          $"c{"side".Sub()} + \\phi{"w".Sub()}",
                                          $"{placedReinforcement.SideCover.ToUnit(LengthUnit.Millimeter).ToUnitValue().ToLaTeX()} + {placedReinforcement.ShearDiameter.ToUnit(LengthUnit.Millimeter).ToUnitValue().ToLaTeX()}",
                                          x => x.ToUnit(LengthUnit.Millimeter).ToUnitValue());
    }


    /// <summary>
    /// Same route as the group overload, but the spacing comes from the layout's centre spacing and
    /// is never null, so a/2 always enters c_d.
    /// </summary>
    public static Calculation<Length> GetAnchorageLength(ReinforcementLayoutParameters reinforcementLayoutParameters,
                                                         ConcreteMaterial concrete,
                                                         Length h,
                                                         Length zDistanceFromTopEdge,
                                                         bool isStraightBar,
                                                         Pressure? customSigmaSd = null)
    {
        return GetAnchorageLength(reinforcementLayoutParameters.ReinforcementDiameter,
                                  zDistanceFromTopEdge,
                                  concrete,
                                  h,
                                  reinforcementLayoutParameters.ActualCover,
                                  concrete.Side_ActualCover,
                                  reinforcementLayoutParameters.ActualBarCenterSpacing - reinforcementLayoutParameters.ReinforcementDiameter,
                                  [],
                                  isStraightBar,
                                  customSigmaSd);
    }

    /// <summary>
    /// Core calculation. Every intermediate Calculation nests the equation lines of its inputs, so
    /// the returned value holds the full derivation tree. Lengths are compared and combined as
    /// UnitsNet quantities, so input units may differ.
    /// </summary>
    private static Calculation<Length> GetAnchorageLength(
        Length diameter,
        Length zDistanceFromTopEdge,
        ConcreteMaterial concrete,
        Length h,
        Calculation<Length> edgeCover,
        Length c1,
        Length? a,
        IReadOnlyCollection<LatexEquationLine> c_dInputs,
        bool isStraightBar,
        Pressure? customSigmaSd = null)
    {
        var concreteQuality = concrete.ConcreteQuality;
        var reinforcementQuality = concrete.LongitudinalReinforcementQuality;
        var nationalAnnex = concrete.NationalAnnex;
        var phi = Calculation<Length>.UserDefined(diameter, "\\phi", x => x.ToUnitValue());

        // Bond condition factor from section height h and bar depth z from the top edge. For
        // example h = 500 mm and z = 200 mm give 200 ≤ 250, so η1 = 0.7. With h = 800 mm and z =
        // 350 mm, the depth exceeds 300, so η1 = 1. The three relational arms cover every number,
        // so the throwing arm is reached only when h is NaN.
        var eta1 = h.Millimeters switch
        {
            <= 250 =>
                Calculation<double>.Custom(1, $"\\eta{"1".Sub()}", x => x.ToUnitValue(), "h <= 250 mm"),
            <= 600 =>
                zDistanceFromTopEdge.Millimeters <= h.Millimeters - 250
                    ? Calculation<double>.Custom(0.7, $"\\eta{"1".Sub()}", x => x.ToUnitValue(), "h <= 600 mm & z <= h - 250 mm")
                    : Calculation<double>.Custom(1, $"\\eta{"1".Sub()}", x => x.ToUnitValue(), "h <= 600 mm & z > h - 250 mm"),
            > 600 =>
                zDistanceFromTopEdge.Millimeters <= 300
                    ? Calculation<double>.Custom(0.7, $"\\eta{"1".Sub()}", x => x.ToUnitValue(), "h > 600 mm & z <= 300 mm")
                    : Calculation<double>.Custom(1, $"\\eta{"1".Sub()}", x => x.ToUnitValue(), "h > 600 mm & z > 300 mm"),
            _ => throw new ArgumentException(null, nameof(h))
        };
        // Bars above 32 mm reduce the bond; φ = 40 mm gives (132 − 40) / 100 = 0.92.
        var eta2 = phi.Result.Millimeters > 32
            ? Calculation<double>.Success((132 - phi.Result.Millimeters) / 100,
                                          $"\\eta{"2".Sub()}",
                                          $"\\frac{{ \\left( 132 - {phi.Symbol} \\right) }}{{ 100 }}",
                                          $"\\frac{{ \\left( 132 - {phi.ResStr} \\right) }}{{ 100 }}",
                                          x => x.ToUnitValue(1, 4))
            : Calculation<double>.Custom(1, $"\\eta{"2".Sub()}", x => x.ToUnitValue(), "phi <= 32 mm");
        // The tensile strength is capped at 3.1 MPa before factoring. With α_ct = 1, fctk005 = 2.0
        // MPa and γc = 1.5, f_ctd ≈ 1.33 MPa. Only its value appears in the report, not its own
        // derivation.
        var f_ctd = nationalAnnex.alpha_ct * MathHelper.Min(concreteQuality.fctk005, Pressure.FromMegapascals(3.1)) / nationalAnnex.gamma_c;
        // With η1 = η2 = 1 and f_ctd = 1.33 MPa, f_bd = 3.0 MPa.
        var f_bd = Calculation<Pressure>.Success(2.25 * eta1 * eta2 * f_ctd,
                                                 $"f{"bd".Sub()}",
                                                 $"2.25 \\cdot {eta1.Symbol} \\cdot {eta2.Symbol} \\cdot f{"ctd".Sub()}",
                                                 $"2.25 \\cdot {eta1.ResStr} \\cdot {eta2.ResStr} \\cdot {f_ctd.ToUnitValue(1, 1).ToLaTeX()}",
                                                 x => x.ToUnitValue(),
                                                 [eta1.LatexEquationLines.Concat(eta2.LatexEquationLines).ToList()]);
        // A supplied stress replaces the yield design stress, e.g. 500 / 1.15 ≈ 434.8 MPa. The
        // report then shows F_E / A_s with only the supplied value substituted, because the force
        // and area are not known here.
        var sigma_sd = customSigmaSd ?? reinforcementQuality.fyk / nationalAnnex.gamma_s;
        var sigma_sd_Calculation = customSigmaSd is null
                                       ? Calculation<Pressure>.Success(sigma_sd,
                                                                       $"\\sigma{"sd".Sub()}",
                                                                       $"\\frac{{ f{"yk".Sub()} }}{{ \\gamma{"s".Sub()} }}",
                                                                       $"\\frac{{ {reinforcementQuality.fyk.ToUnitValue().ToLaTeX()} }}{{ {nationalAnnex.gamma_s.ToUnitValue(2).ToLaTeX()} }}",
                                                                       x => x.ToUnitValue())
                                       : Calculation<Pressure>.Success(sigma_sd,
                                                                       $"\\sigma{"sd".Sub()}",
                                                                       $"\\frac{{ F{"E".Sub()} }}{{ A{"s".Sub()} }}",
                                                                       sigma_sd.ToUnitValue().ToLaTeX() ?? "",
                                                                       x => x.ToUnitValue());
        // Basic required anchorage length; φ = 16 mm, σsd = 434.8 MPa and f_bd = 3.0 MPa give 4 ·
        // 144.9 ≈ 579.7 mm.
        var l_bd3 = Calculation<Length>.Success(phi.Result / 4.0 * (sigma_sd_Calculation.Result / f_bd),
                                                $"l{"b,rqd".Sub()}",
                                                $"\\frac{{ {phi.Symbol} }}{{ 4.0 }} \\cdot \\frac{{ \\sigma{"sd".Sub()} }}{{ {f_bd.Symbol} }}",
                                                $"\\frac{{ {phi.ResStr} }}{{ 4.0 }} \\cdot \\frac{{ {sigma_sd_Calculation.ResStr} }}{{ {f_bd.ResStr} }}",
                                                x => x.ToUnitValue(),
                                                [sigma_sd_Calculation.LatexEquationLines.Concat(f_bd.LatexEquationLines).ToList()]);

        var c = edgeCover;
        // Despite its name, this holds the formatted clear spacing a, and it is null when a is
        // null.
        var phiText = a?.ToUnit(LengthUnit.Millimeter).ToUnitValue().ToLaTeX();
        var c1Text = c1.ToUnit(LengthUnit.Millimeter).ToUnitValue().ToLaTeX();
        // Straight bars take the minimum of a/2, c1 and the edge cover; other bars ignore the edge
        // cover. For example a = 60, c1 = 35 and c = 40 give c_d = 30 mm. When a is null, the a/2
        // term is left out of both the value and the formula.
        var c_d = isStraightBar
                      ? Calculation<Length>.Success(a is not null
                                                        ? new[] { a.Value / 2, c1, edgeCover.Result }.Min()
                                                        : new[] { c1, edgeCover.Result }.Min(),
                                                    $"c{"d".Sub()}",
                                                    a is not null
                                                        ? $"\\min \\left( \\frac{{ a }}{{ 2 }}; c{"1".Sub()}; {c.Symbol} \\right)"
                                                        : $"\\min \\left( c{"1".Sub()}; {c.Symbol} \\right)",
                                                    a is not null
                                                        ? $"\\min \\left( \\frac{{ {phiText} }}{{ 2 }}; {c1Text}; {edgeCover.ResStr} \\right)"
                                                        : $"\\min \\left( {c1Text}; {edgeCover.ResStr} \\right)",
                                                    x => x.ToUnit(LengthUnit.Millimeter).ToUnitValue(),
                                                    [c_dInputs])
                      : Calculation<Length>.Success(a is not null
                                                        ? new[] { a.Value / 2, c1 }.Min()
                                                        : c1,
                                                    $"c{"d".Sub()}",
                                                    a is not null
                                                        ? $"\\min \\left( \\frac{{ a }}{{ 2 }}; c{"1".Sub()} \\right)"
                                                        : $"c{"1".Sub()}",
                                                    a is not null
                                                        ? $"\\min \\left( \\frac{{ {phiText} }}{{ 2 }}; {c1Text} \\right)"
                                                        : c1Text ?? "",
                                                    x => x.ToUnitValue(),
                                                    [c_dInputs]);
        // Only non-straight bars can be reduced, and only when c_d exceeds 3φ: φ = 16 mm and c_d =
        // 50 mm give 50 > 48, so α1 = 0.7. In this branch α1 carries c_d's lines, while for
        // straight bars α2 carries them, so the c_d derivation appears exactly once.
        var alpha1 = isStraightBar
                         ? Calculation<double>.Custom(1, $"\\alpha{"1".Sub()}", x => x.ToUnitValue(), "EN 1992-1-1, Table 8.2, Straight bar")
                         : c_d > 3 * phi
                             ? Calculation<double>.Custom(0.7, c_d.LatexEquationLines, $"\\alpha{"1".Sub()}", x => x.ToUnitValue(), "EN 1992-1-1, Table 8.2, Non-straight bar, cd>3*phi")
                             : Calculation<double>.Custom(1, c_d.LatexEquationLines, $"\\alpha{"1".Sub()}", x => x.ToUnitValue(), "EN 1992-1-1, Table 8.2, Non-straight bar, cd<3*phi");
        // Clamped to [0.7, 1.0]. Straight: c_d = 30 and φ = 16 give 1 − 0.15 · 14 / 16 ≈ 0.87.
        // Non-straight uses c_d − 3φ, so c_d = 50 gives 1 − 0.15 · 2 / 16 ≈ 0.98. A c_d below φ
        // (or 3φ) would exceed 1 and is clamped to 1.
        var alpha2 = isStraightBar
                         ? Calculation<double>.Success(Math.Clamp(1 - 0.15 * (c_d.Result - phi) / phi, 0.7, 1.0),
                                                       $"\\alpha{"2".Sub()}",
                                                       $@"0.7 \leq 1 - \frac{{ 0.15 \left( {c_d.Symbol} - {phi.Symbol} \right) }}{{ {phi.Symbol} }} \leq 1.0",
                                                       $@"0.7 \leq 1 - \frac{{ 0.15 \left( {c_d.ResStr} - {phi.ResStr} \right) }}{{ {phi.ResStr} }} \leq 1.0",
                                                       x => x.ToUnitValue(1, 1),
                                                       [c_d.LatexEquationLines])
                         : Calculation<double>.Success(Math.Clamp(1 - 0.15 * (c_d - 3 * phi.Result) / phi, 0.7, 1.0),
                                                       $"\\alpha{"2".Sub()}",
                                                       $@"0.7 \leq 1 - \frac{{ 0.15 \left( {c_d.Symbol} - 3{phi.Symbol} \right) }}{{ {phi.Symbol} }} \leq 1.0",
                                                       $@"0.7 \leq 1 - \frac{{ 0.15 \left( {c_d.ResStr} - 3{phi.ResStr} \right) }}{{ {phi.ResStr} }} \leq 1.0",
                                                       x => x.ToUnitValue(1, 1));
        // α3, α4 and α5 are fixed at 1, so they never shorten the length.
        var alpha3 = Calculation<double>.Custom(1, $"\\alpha{"3".Sub()}", x => x.ToUnitValue(), "EN 1992-1-1, Table 8.2, conservatively assuming no shear reinforcement");
        var alpha4 = Calculation<double>.Custom(1, $"\\alpha{"4".Sub()}", x => x.ToUnitValue(), "EN 1992-1-1, Table 8.2");
        var alpha5 = Calculation<double>.Custom(1, $"\\alpha{"5".Sub()}", x => x.ToUnitValue(), "EN 1992-1-1, Table 8.2, assuming no confinement");
        // The product of the five factors is converted to a plain number and scales the basic
        // length; 0.87 × 579.7 ≈ 504 mm.
        var l_bd2 = Calculation<Length>.Success((double)(alpha1 * alpha2 * alpha3 * alpha4 * alpha5) * l_bd3.Result,
                                                $"l{"bd".Sub()}",
                                                $"{alpha1.Symbol} \\cdot {alpha2.Symbol} \\cdot {alpha3.Symbol} \\cdot {alpha4.Symbol} \\cdot {alpha5.Symbol} \\cdot {l_bd3.Symbol}",
                                                $"{alpha1.ResStr} \\cdot {alpha2.ResStr} \\cdot {alpha3.ResStr} \\cdot {alpha4.ResStr} \\cdot {alpha5.ResStr} \\cdot {l_bd3.ResStr}",
                                                x => x.ToUnitValue(),
                                                [l_bd3.LatexEquationLines.Concat(alpha1.LatexEquationLines).Concat(alpha2.LatexEquationLines).Concat(alpha3.LatexEquationLines).Concat(alpha4.LatexEquationLines).Concat(alpha5.LatexEquationLines).ToList(),]);
        // The minimum is based on the basic required length, not the α-reduced one: max(0.3 ×
        // 579.7 ≈ 174, 10 × 16 = 160, 100) ≈ 174 mm.
        var l_bd_min = Calculation<Length>.Success(new[] { 0.3 * l_bd3.Result, 10 * diameter, Length.FromMillimeters(100) }.Max(),
                                                   $"l{"b,min".Sub()}",
                                                   $"\\max \\left( 0.3 \\cdot {l_bd3.Symbol}; 10 {phi.Symbol}; 100\\,\\mathrm{{mm}} \\right)",
                                                   $"\\max \\left( 0.3 \\cdot {l_bd3.ResStr}; 10 \\cdot {phi.ResStr}; 100 \\right)",
                                                   x => x.ToUnitValue());
        // The design length cannot fall below the minimum; in the example max(504, 174) = 504 mm,
        // returned in millimetres.
        var maxValue = MathHelper.Max(l_bd2.Result, l_bd_min.Result);
        var l_bd = maxValue.ToUnit(LengthUnit.Millimeter);
        // Expressed in bar diameters for the report only, e.g. 504 / 16 ≈ 31.5φ. It is not part of
        // the returned value.
        var relative_l_bd = l_bd / diameter;
        var relativeLb = Calculation<double>.Success(relative_l_bd,
                                                     $"l{"bd,rel".Sub()}",
                                                     $"\\frac{{ l{"bd".Sub()} }}{{ \\phi }}",
                                                     $"\\frac{{ {l_bd.ToUnitValue().ToLaTeX()} }}{{ {diameter.ToUnitValue().ToLaTeX()} }}",
                                                     x => x.ToUnitValue("\\phi"));

        // The nested lines hold the design-length chain (the basic length and all α factors), then
        // the minimum, then the relative length.
        return Calculation<Length>.Success(l_bd,
                                           $"l{"bd".Sub()}",
                                           $"\\max \\left( {l_bd2.Symbol}; {l_bd_min.Symbol} \\right)",
                                           $"\\max \\left( {l_bd2.ResStr}; {l_bd_min.ResStr} \\right)",
                                           x => x.ToUnitValue(),
                                           [l_bd2.LatexEquationLines
                                                 .Concat(l_bd_min.LatexEquationLines)
                                                 .Concat(relativeLb.LatexEquationLines)
                                                 .ToList()]);
    }
}
