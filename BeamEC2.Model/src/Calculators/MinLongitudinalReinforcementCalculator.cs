/*
 * Computes minimum longitudinal tension reinforcement areas for a concrete section by two routes
 * and packages each as a Calculation that carries the raw result plus symbolic and substituted
 * LaTeX for reporting. The first method is one closed-form expression whose factor and area come
 * from the section object's own method. The second depends on the effective depth d, which itself
 * depends on the reinforcement area. It therefore alternates between EffectiveHeightCalculator and
 * a local area formula until d settles, then returns the area and the d it was last evaluated
 * with.
 */
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Core.Reporting;
using UnitsNet;
using BeamEC2.Core.Calculators;

namespace BeamEC2.Model.Calculators;

public class MinLongitudinalReinforcementCalculator
{
    public static Calculation<Area> GetMinimumLongitudinalReinforcement732(INationalAnnex nationalAnnex,
        ConcreteSectionCalculationsBase concreteSectionCalculations, IConcreteQuality concreteQuality,
        bool is732PureTension, Pressure sigma_s)
    {
        // k_c is 1 for pure tension and 0.4 in every other case; no other stress distribution is
        // distinguished.
        var k_c = is732PureTension ? 1 : 0.4;
        // The effective tensile strength is taken straight from the mean tensile strength fctm,
        // with no further adjustment.
        var f_ct_eff = concreteQuality.fctm;

        // The section supplies k, a Calculation of Area whose value is read in mm², and k_raw, a
        // plain factor; the equation lines of both are attached as sub-steps of the result.
        var (k, k_raw) = concreteSectionCalculations.GetMinimumLongitudinalReinforcement732(nationalAnnex, is732PureTension); 
        
        // Pressure times plain numbers divided by sigma_s leaves a number that is read as mm².
        // Example: k_c 0.4, k_raw 1, f_ct,eff 2.9 MPa, k 60000 mm² and sigma_s 500 MPa give
        // 0.4·1·2.9·60000/500 = 139.2 mm².
        var A_s_min_raw = (k_c * k_raw.Result * f_ct_eff * k.Result.SquareMillimeters / sigma_s).SquareMillimeters();
        var A_s_min_symbol = "A" + "s,min".Sub();
        var A_s_min_latex = $"\\frac{{ k{"c".Sub()} {k_raw.Symbol} f{"ct,eff".Sub()} {k.Symbol} }}{{ \\sigma{"s".Sub()} }}";
        var A_s_min_result_latex = $"\\frac{{ {k_c.RoundToDisplayStringLatex(mandatoryDecimals:0, optionalDecimals:1)} \\cdot {k_raw.ResStr} \\cdot {f_ct_eff.Megapascals.RoundToDisplayStringLatex(optionalDecimals:1)} \\cdot {k.ResStr} }}{{ {sigma_s.Megapascals.RoundToDisplayStringLatex(optionalDecimals:1)} }}";
        
        return Calculation<Area>.Success(A_s_min_raw,
            A_s_min_symbol,
            A_s_min_latex, A_s_min_result_latex, (x) => x.ToUnitValue(), 
            [k_raw.LatexEquationLines.Concat(k.LatexEquationLines).ToList()]);
    }

    /// <summary>
    /// Returns the minimum area together with the d calculation it was checked against; if
    /// EffectiveHeightCalculator fails at any step, both elements are errors carrying that
    /// calculator's message.
    /// </summary>
    public static (Calculation<Area> As, Calculation<Length> d) GetMinimumLongitudinalReinforcement9211(
        ConcreteSectionCalculationsBase concreteSectionCalculations, Pressure fctm, Pressure fyk, CrossSectionReinforcement crossSectionReinforcement, ReinforcementLayoutParameters reinforcementLayoutParameters,  bool isSlabStripSection)
    {
        var b = concreteSectionCalculations.ReinforcementWidth(Length.Zero).Result;
        // The first guess for d uses zero reinforcement area.
        Calculation<Length> d_start_calc = EffectiveHeightCalculator.GetEffectiveHeight(b, concreteSectionCalculations.Height, Area.Zero, crossSectionReinforcement, reinforcementLayoutParameters, isSlabStripSection);
        if (!d_start_calc.WasSuccessful == true) 
            return (Calculation<Area>.Error(default, d_start_calc.ErrorMessage),
                Calculation<Length>.Error(default, d_start_calc.ErrorMessage));
        var d_start = d_start_calc.Result;

        // Takes the larger of two ratios of b·d; fctm and fyk enter only as their quotient.
        // Example: b 300 mm, d 500 mm, fctm 2.9 MPa and fyk 500 MPa give 0.26·2.9/500 = 0.001508 >
        // 0.0013, so As = 0.001508·150000 = 226.2 mm².
        Calculation<Area> As_iterated (Length d)
        {
            var As_min_a = 0.26 * b * d * (fctm.NewtonsPerSquareMeter / fyk.NewtonsPerSquareMeter);
            var As_min_b = 0.0013 * b * d;
            var As_min_raw = MathHelper.Max(As_min_a, As_min_b);
            var As_min_symbol = $"A{"s,min".Sub()}";
            var As_min_latex = $"\\max \\left( \\frac{{ 0.26 \\cdot b \\cdot d \\cdot f{"ctm".Sub()} }}{{ f{"yk".Sub()} }} ; 0.0013 \\cdot b \\cdot d \\right)";
            var As_min_result_latex = $"\\max \\left( \\frac{{ 0.26 \\cdot {b.ToUnitValue().ToLaTeX(includeUnit: false)} \\cdot {d.ToUnitValue().ToLaTeX(includeUnit: false)} \\cdot {fctm.ToUnitValue().ToLaTeX(includeUnit: false)} }}{{ {fyk.ToUnitValue().ToLaTeX(includeUnit: false)} }} ; 0.0013 \\cdot {b.ToUnitValue().ToLaTeX(includeUnit: false)} \\cdot {d.ToUnitValue().ToLaTeX(includeUnit: false)} \\right)";
            var As_min = Calculation<Area>.Success(As_min_raw, As_min_symbol, As_min_latex, As_min_result_latex,
                (x) => x.ToUnitValue(0, 0));
            return As_min;
        }

        var As_min = As_iterated(d_start);

        // Recomputing d with the area just found starts the back-and-forth that makes d and As_min
        // agree.
        var d_calc = EffectiveHeightCalculator.GetEffectiveHeight(b, concreteSectionCalculations.Height, As_min, crossSectionReinforcement, reinforcementLayoutParameters, isSlabStripSection);
        if (!d_calc.WasSuccessful == true)
            return (Calculation<Area>.Error(default, d_calc.ErrorMessage),
                Calculation<Length>.Error(default, d_calc.ErrorMessage));
        var d = d_calc.Result;

        int safeCounter = 0;
        // Stops once two successive d values differ by no more than 0.1 mm.
        while (!MathNet.Numerics.Precision.AlmostEqual(d.Millimeters,d_start.Millimeters, 0.1))
        {
            d_start = d;
            As_min = As_iterated(d);
            d_calc = EffectiveHeightCalculator.GetEffectiveHeight(b, concreteSectionCalculations.Height, As_min, crossSectionReinforcement,
                reinforcementLayoutParameters, isSlabStripSection);
            if (!d_calc.WasSuccessful == true)
                return (Calculation<Area>.Error(default, d_calc.ErrorMessage),
                    Calculation<Length>.Error(default, d_calc.ErrorMessage));
            d = d_calc.Result;
            safeCounter++;

            // After 11 passes the loop exits even if d has not settled, and the latest values are
            // returned as successes.
            if (safeCounter > 10) break;
        } ;
        
        // As_min was computed from d_start, which is one step behind d_calc; the two differ by at
        // most 0.1 mm only when the loop converged.
        return (As_min, d_calc);
    }
}
