/*
 * Computes three shear resistances of a reinforced concrete section: the link contribution, the
 * resistance without links, and the strut crushing limit. Each result is returned as a Calculation
 * that holds the value, its symbolic and substituted LaTeX forms, and supporting equation lines
 * for a report. GetBondedReinforcement finds the anchored tension steel area and a matching
 * effective depth at a given position along the member, the kind of inputs the resistance methods
 * take. All methods are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics;

using BeamEC2.Core.Calculators;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;

using UnitsNet;

namespace BeamEC2.Model.Calculators;

public static class ShearStrengthCalculator
{
    /// <summary>
    /// Calculates the design shear resistance of shear reinforcement
    /// </summary>
    /// <param name="A_sw">The cross-sectional area of shear reinforcement</param>
    /// <param name="s">The spacing of stirrups</param>
    /// <param name="d">The effective height</param>
    /// <param name="fyd">The design yield strength of reinforcement</param>
    /// <param name="cotTheta">The cot theta chosen</param>
    /// <param name="phi_w">If supplied, add the calculation of the area from the stirrup diameter</param>
    public static Calculation<Force> Get_VRd(Area A_sw, Length s, Calculation<Length> d, Pressure fyd, double cotTheta, Length? phi_w = null)
    {
        // Gets an entry only when a positive phi_w is given; otherwise the result has no
        // supporting equation lines.
        List<LatexEquationLine> latexEquationLines = new();
        // Calculate stirrups in section as function of diameter
        if (phi_w != null && phi_w.Value > Length.Zero)
        {
            // Area of one bar in mm², e.g. φ8 gives π·64/4 ≈ 50.3 mm².
            double barArea = Math.PI * phi_w.Value.Millimeters * phi_w.Value.Millimeters / 4;
            // Number of legs, rounded to the nearest whole, e.g. 101 mm² with φ8 gives 2.01 → 2.
            // It is only displayed; VRd below uses A_sw directly.
            double nStirrups = Math.Round(A_sw.SquareMillimeters / barArea);

            latexEquationLines.Add(new LatexEquationLine("A" + "sw".Sub(),
                A_sw.ToUnit(UnitsNet.Units.AreaUnit.SquareMillimeter).ToUnitValue(1, 0),
                "n \\cdot \\frac{ \\pi \\cdot \\phi" + "w".Sub() + "^2 }{ 4 }",
                $"{nStirrups.RoundToDisplayStringLatex(0, 1)} \\cdot \\frac{{ \\pi \\cdot {phi_w.Value.Millimeters.RoundToDisplayStringLatex(0, 1)}^2 }}{{ 4 }}",
                ""));
        }
        
        // The lever arm z is taken as 0.9d, and zero spacing yields zero instead of dividing by
        // zero. Example: A_sw 100.5 mm², s 200 mm, fyd 435 MPa, d 450 mm, cotθ 2.5 gives 5.025e-4
        // m²/m · 435e6 Pa · 0.405 m · 2.5 ≈ 221.3 kN.
        Force VRd = (s.AboutEqual(Length.Zero) ?
            Force.Zero :
            new Force(A_sw.SquareMeters / s.Meters * fyd.NewtonsPerSquareMeter * 0.9 * d.Result.Meters * cotTheta, UnitsNet.Units.ForceUnit.Newton))
            .ToUnit(UnitsNet.Units.ForceUnit.Kilonewton);

        string symbol = "V" + "Rd".Sub();
        string resStr =
            $"\\frac{{ A{"sw".Sub()} }}{{ s }} \\cdot f{"yd".Sub()} \\cdot z \\cdot \\cot \\theta";
        // Writes 0.9 times d where the symbolic form shows z, so the report shows that
        // substitution.
        string expandedResStr =
            $"\\frac{{ {A_sw.SquareMillimeters.RoundToDisplayStringLatex(2)} }}{{ {s.ToUnitValue(2).ToLaTeX()} }} \\cdot {fyd.ToUnitValue(0, 1).ToLaTeX()} \\cdot 0.9 \\cdot {d.ResStr} \\cdot {cotTheta.ToUnitValue(0, 1).ToLaTeX()}";
        return Calculation<Force>.Success(VRd, symbol, resStr, expandedResStr, x_ => x_.ToUnitValue(), latexEquationLines);
    }

    public static Calculation<Force> Get_VRd_c(IConcreteSection concreteSection, ConcreteMaterial concrete,
        Calculation<Area> Asl, Calculation<Length> d, double gamma_c)
    {
        if (Asl < Area.Zero)
            throw new ArgumentException("Cannot be negative", nameof(Asl));
        // A zero depth would make 200/d below divide by zero.
        if (d.Result.Millimeters.AlmostEqual(0, 0.01))
            throw new ArgumentException("Cannot be zero", nameof(d));
        Pressure fck = concrete.ConcreteQuality.fck;
        Length bWeb = concreteSection.WebWidth;
        // Size factor capped at 2, e.g. d = 450 mm gives 1 + √0.444 ≈ 1.67, while d = 150 mm gives
        // 2.15, which is capped to 2.
        double k = Math.Min(2.0, 1 + Math.Sqrt(200.0 / d.Result.Millimeters));
        // Lower-bound shear stress, e.g. k = 2 and fck = 30 MPa give 0.035 · 2.83 · 5.48 ≈ 0.54
        // MPa.
        Pressure vmin = 0.035 * Math.Pow(k, 1.5) * Math.Sqrt(fck.Megapascals).Megapascals();
        Calculation<Pressure> vminCalc = Calculation<Pressure>.Success(vmin, "v" + "min".Sub(),
            "0.035 \\cdot k^{1.5} \\cdot \\sqrt{ f" + "ck".Sub() + " }",
            $"0.035 \\cdot {k.RoundToDisplayStringLatex()}^{{1.5}} \\cdot \\sqrt{{ {fck.ToUnitValue(0, 1).ToLaTeX()} }}",
            x_ => x_.ToUnitValue());
        // With no longitudinal steel, only the vmin floor applies, so the ratio and the C_Rd,c
        // lookup are skipped.
        if (Asl.Result.SquareMillimeters.AlmostEqual(0, 0.01))
        {
            Force VRd_min = vminCalc.Result * (bWeb * d);
            return Calculation<Force>.Success(
                VRd_min.ToUnit(UnitsNet.Units.ForceUnit.Kilonewton),
                "V" + "Rd,c".Sub(),
                $"v{"min".Sub()} \\cdot b{"w".Sub()} \\cdot d{"min".Sub()}",
                $"{vminCalc.ResStr} \\cdot {bWeb.ToUnitValue(0, 1).ToLaTeX()} \\cdot {d.ResStr}",
                x_ => x_.ToUnitValue(),
                vminCalc.LatexEquationLines.Prepend(LatexEquationLine.Text("No longitudinal reinforcement")).ToList());
        }
        // Dimensionless ratio, capped at 0.02; for example 1000 mm² / (300 mm · 450 mm) ≈ 0.0074.
        double rho_l = Math.Min(0.02, Asl.Result / bWeb / d);
        Calculation<double> rho_lCalc = Calculation<double>.Success(rho_l, "\\rho" + "l".Sub(),
            $"\\min \\left( \\frac{{ A{"sl".Sub()} }}{{ b{"w".Sub()} \\cdot d{"min".Sub()} }} ; 0.02 \\right)",
            $"\\min \\left( \\frac{{ {Asl.ResStr} }}{{ {bWeb.ToUnitValue(0, 1).ToLaTeX()} \\cdot {d.ResStr} }} ; 0.02 \\right)",
            x => x.ToUnitValue(3, 1),
            Asl.LatexEquationLines.Concat(d.LatexEquationLines).ToList());
        // The coefficient comes from the national annex object and depends on the partial factor
        // and the aggregate size.
        double C_Rd_c = concrete.NationalAnnex.C_Rd_c(gamma_c, concrete.AggregateSize, true);
        Force floorValue = vminCalc.Result * (bWeb * d);
        Force formulaValue = C_Rd_c * k * Math.Pow(100 * rho_l * fck.Megapascals, 1.0 / 3).Megapascals() * (bWeb * d);
        // The larger of the two governs, so vmin·bw·d acts as a floor under the
        // reinforcement-based formula.
        Force VRd = MathHelper.Max(floorValue, formulaValue).ToUnit(UnitsNet.Units.ForceUnit.Kilonewton);
        string symbol = "V" + "Rd,c".Sub();
        string resStr =
            $"\\max \\left( {vminCalc.Symbol} ; C{"Rd,c".Sub()} \\cdot k \\cdot \\sqrt[3]{{ 100 \\cdot \\rho{"l".Sub()} \\cdot f{"ck".Sub()} }} \\right) \\cdot b{"w".Sub()} \\cdot d{"min".Sub()}";
        string expandedResStr = $"\\max \\left( {vminCalc.ResStr} ; {C_Rd_c.RoundToDisplayStringLatex()} \\cdot {k.RoundToDisplayStringLatex()} \\cdot \\sqrt[3]{{ 100 \\cdot {rho_l.RoundToDisplayStringLatex(3, 1)} \\cdot {fck.Megapascals.RoundToDisplayStringLatex()} }} \\right) \\cdot {bWeb.ToUnitValue(0, 1).ToLaTeX()} \\cdot {d.ResStr}";
        return Calculation<Force>.Success(
            VRd,
            symbol,
            resStr,
            expandedResStr,
            x_ => x_.ToUnitValue(),
            rho_lCalc.LatexEquationLines.Concat(vminCalc.LatexEquationLines).ToList()
        );
    }

    public static Calculation<Force> Get_VRd_max(IConcreteSection concreteSection, ConcreteMaterial concrete, Calculation<Length> d,
        Area Asl, double gamma_c)
    {
        // Asl is only validated here and takes no part in the result.
        if (Asl < Area.Zero)
            throw new ArgumentException("Cannot be negative", nameof(Asl));
        Length bWeb = concreteSection.WebWidth;
        Pressure fck = concrete.ConcreteQuality.fck;
        // v1, with the links stressed to their design strength fywd = fyk/γs as in VRd,s
        Pressure fyk = concrete.ShearReinforcementQuality.fyk;
        // The national annex object derives ν1 from fck, the design link strength and fyk.
        double nu1 = concrete.NationalAnnex.v_1(fck, fyk / concrete.NationalAnnex.gamma_s, fyk);
        // Design concrete strength fcd = αcc·fck/γc.
        Pressure sigma = concrete.NationalAnnex.alpha_cc * fck / gamma_c;

        // Read from the material, whereas Get_VRd receives cotθ as an argument, so the two results
        // use the same angle only if the caller passes this value there.
        double cotTheta = concrete.CotTheta;
        // 1/(cotθ + 1/cotθ) equals cotθ/(cot²θ + 1) as printed. It peaks at 0.5 for cotθ = 1 and
        // is about 0.345 for cotθ = 2.5.
        Force VRd = bWeb * 0.9 * d * nu1 * sigma * 1 / (cotTheta + 1 / cotTheta);

        string symbol = "V" + "Rd,max".Sub();
        string resStr =
            $"b{"w".Sub()} \\cdot z \\cdot v{"1".Sub()} \\cdot f{"cd".Sub()} \\cdot \\frac{{ \\cot \\theta }}{{ \\cot^2 \\theta + 1 }}";
        string expandedResStr =
            $"{bWeb.ToUnitValue(0, 1).ToLaTeX()} \\cdot 0.9 \\cdot {d.ResStr} \\cdot {nu1.RoundToDisplayStringLatex()} \\cdot {sigma.Megapascals.RoundToDisplayStringLatex()} \\cdot \\frac{{ {cotTheta.RoundToDisplayStringLatex()} }}{{ {cotTheta.RoundToDisplayStringLatex()}^2 + 1 }}";
        return Calculation<Force>.Success(
            VRd.ToUnit(UnitsNet.Units.ForceUnit.Kilonewton),
            symbol,
            resStr,
            expandedResStr,
            x_ => x_.ToUnitValue()
            );
    }

    /// <summary>
    /// Gets the bonded longitudinal reinforcement in the tension zone and the new effective depth
    /// </summary>
    /// <returns>The area of longitudinal reinforcement in the tension zone and the new effective depth</returns>
    public static (Area TensionReinforcementArea, Calculation<Length> d) GetBondedReinforcement(IConcreteSection concreteSection,
        ConcreteSectionCalculationsBase concreteSectionCalculations,
        IReadOnlyCollection<LongitudinalReinforcementGroup> reinforcement,
        Length edgeCover, Length sideCover, Length sx, Length sy, Length xCoord, Length maxLength, Length bondLength)
    {
        // With no groups at all, the area is zero and d falls back to the full section height.
        if (!reinforcement.Any())
            return (Area.Zero, concreteSection.Height);

        // Calculate height of reinforcement rows:
        Length maxBarDiameter = reinforcement.DefaultIfEmpty().Max(x => x?.Diameter ?? Length.Zero);
        // It is assumed that d, and hence the effective cross-section, is as for the normal shear calculation
        Calculation<Length> d = EffectiveHeightCalculator.GetEffectiveHeight(
            concreteSectionCalculations.ReinforcementWidth(edgeCover + 0.5 * maxBarDiameter),
            concreteSectionCalculations.Height,
            Area.Zero,
            maxBarDiameter,
            edgeCover, sideCover, sx, sy, concreteSection is SlabStripSection);
        Area Asl = Area.Zero;
        // Iterative process to update effective height 
        Length prevEffectiveHeight = Length.Zero;
        // Repeats until d stops changing, or at most 10 passes. The last pass is returned even if
        // d is still changing.
        for (int i = 0; !d.Result.AboutEqual(prevEffectiveHeight) && i < 10; i++)
        {
            // Keeps only groups that reach at least one bond length beyond the window xCoord ± d,
            // clamped to 0 and maxLength. For example, xCoord 1000 mm, d 400 mm and bond 300 mm
            // need X0 ≤ 300 mm and X1 ≥ 1700 mm.
            prevEffectiveHeight = d;
            // Calculate centreline of relevant rows:
            var ratios = reinforcement?
                .DefaultIfEmpty()
                .Where(grp => grp != null)
                .Where(grp => grp.X0 <= (MathHelper.Max(Length.Zero, xCoord - d) - bondLength))
                .Where(grp => grp.X1 >= (MathHelper.Min(maxLength, xCoord + d) + bondLength))
                .ToList();
            // Sum of the qualifying groups. It is zero if none qualify, in which case maxBarD
            // below is also zero.
            Asl = ratios.Sum(x => x.TotalArea.SquareMeters).SquareMeters();
            // The resulting height of reinforcement (and thus effective height) depends on the bars selected, and hence the result of this calculation
            Length maxBarD = ratios.DefaultIfEmpty().Max(x => x?.Diameter ?? Length.Zero);
            // The bar diameter now comes from the selected groups only, while the width argument
            // still uses the largest diameter of all groups.
            d = EffectiveHeightCalculator.GetEffectiveHeight(
                concreteSectionCalculations.ReinforcementWidth(edgeCover + 0.5 * maxBarDiameter),
                concreteSectionCalculations.Height,
                Asl,
                maxBarD,
                edgeCover, sideCover, sx, sy, concreteSection is SlabStripSection);
        }
        // The pair belongs together: d was computed for exactly this selected area.
        return (Asl, d);
    }
}
