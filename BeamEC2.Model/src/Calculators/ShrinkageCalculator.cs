/*
 * Computes total concrete shrinkage strain as the sum of an autogenous part and a drying part.
 * Each intermediate quantity is built as a Calculation so that its symbol, formula, substituted
 * numbers and sub-steps can be reported. Two convenience overloads take relative humidity, ages,
 * cement class and strengths from material or parameter objects and forward them to the main
 * overload, passing the parameters' t0 as the drying start age ts. The main overload evaluates the
 * autogenous strain and its time factor, then the drying strain from cement-class coefficients, a
 * humidity factor, the notional-size factor kh and a drying-time factor, and finally adds the two
 * strains.
 */
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.CreepShrinkage;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Model.Calculators;

public static class ShrinkageCalculator
{
    public static Calculation<double> CalculateShrinkage(Calculation<Length> h0, ConcreteMaterial concrete) =>
        CalculateShrinkage(h0, concrete.CreepShrinkageParameters.RH, concrete.CreepShrinkageParameters.t,
            concrete.CreepShrinkageParameters.t0, concrete.ConcreteQuality.fck, concrete.ConcreteQuality.fcm,
            concrete.CreepShrinkageParameters.CementClass);

    public static Calculation<double> CalculateShrinkage(Calculation<Length> h0, CreepShrinkageParameters creepShrinkageParameters,
        IConcreteQuality concreteQuality) =>
        CalculateShrinkage(h0, creepShrinkageParameters.RH, creepShrinkageParameters.t, creepShrinkageParameters.t0,
            concreteQuality.fck, concreteQuality.fcm,
            creepShrinkageParameters.CementClass);
    
    
    /// <summary>
    /// RH is a fraction (0.5 for 50 %), since the display multiplies it by 100. t and ts are read
    /// through TimeSpan.Days, the whole-day part only, and h0 is used in millimetres.
    /// </summary>
    public static Calculation<double> CalculateShrinkage(Calculation<Length> h0, double RH, TimeSpan t,
        TimeSpan ts, Pressure fck, Pressure fcm, CementClass CementClass)
    {
        # region eps_ca
        // Final autogenous strain from fck in MPa: fck 30 MPa gives 2.5·20·1e-6 = 50e-6.
        double eps_ca_ = 2.5 * (fck.Megapascals - 10) * 1e-6;
        // Strains are displayed multiplied by 1000 with a per-mille sign.
        var epsCa = Calculation<double>.Success(eps_ca_,
            $"\\varepsilon{"ca".Sub()}(\\infty)",
            $"2.5 \\cdot \\left( f{"ck".Sub()}-10 \\right) \\cdot 10^{{-6}}",
            $"2.5 \\cdot \\left( {fck.ToUnitValue().ToLaTeX(includeUnit: false)}-10 \\right) \\cdot 10^{{-6}}",
            (x) => (x * 1000).ToUnitValue("\\text{‰}", 1, 3));

        // The time factor grows from 0 at t = 0 towards 1; t = 28 days gives 1 − e^(−0.2·5.29) ≈
        // 0.653.
        var fraction = Calculation<double>.Success(1 - Math.Exp(-0.2 * Math.Pow(t.Days, 0.5)),
                    $"\\beta{"as".Sub()}(t)",
                    $"1-e^{{-0.2 \\cdot \\sqrt{{ t }} }}",
                    $"1-e^{{-0.2 \\cdot \\sqrt{{ {t.Days} }} }}",
                    resFormat: (x) => x.ToUnitValue(1, 5));
        
            var epscaT = Calculation<double>.Success(fraction.Result * eps_ca_,
                $"\\varepsilon{"ca".Sub()}(t)",
                $"{fraction.Symbol} \\cdot {epsCa.Symbol}",
                $"{fraction.ResStr} \\cdot {epsCa.ResStr}",
                (x) => (x * 1000).ToUnitValue("\\text{‰}", 1, 3),
                fraction.LatexEquationLines.Concat(epsCa.LatexEquationLines).ToList());
        # endregion
        # region eps_cd
        double alfa_ds_1, alfa_ds_2;
        // Any cement class other than the three listed throws ArgumentOutOfRangeException.
        switch (CementClass)
        {
            case CementClass.Slow:
                alfa_ds_1 = 3;
                alfa_ds_2 = 0.13;
                break;
            case CementClass.Normal:
                alfa_ds_1 = 4;
                alfa_ds_2 = 0.12;
                break;
            case CementClass.Rapid:
                alfa_ds_1 = 6;
                alfa_ds_2 = 0.11;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // kh is piecewise linear in h0 (mm). The ±1e99 end points hold it flat at 1 below 100 mm
        // and at 0.7 above 500 mm, and Clamp keeps it within 0.7 to 1. Example: h0 = 150 mm gives
        // 0.925.
        var ibeta_RH = MathNet.Numerics.Interpolate.Linear([-1e99, 100, 200, 300, 500, 1e99],
            [1, 1, 0.85, 0.75, 0.7, 0.7]);
        var kh = ibeta_RH.Interpolate(h0.Result.Millimeters).Clamp(0.7, 1);
        
        // RH 0.5 gives 1.55·(1 − 0.125) ≈ 1.356, while RH 1 gives 0 and cancels drying shrinkage.
        var beta_RH = Calculation<double>.Success(1.55 * (1 - RH.Cub()), $"\\beta{"RH".Sub()}",
            $"1.55 \\left[ 1 - {{\\left( \\frac{{ RH }}{{ RH{"0".Sub()} }} \\right)}}^3 \\right]",
            $"1.55 \\left[ 1 - {{\\left( \\frac{{ {(100 * RH).RoundToDisplayStringLatex(optionalDecimals:0)} \\% }}{{ 100 \\% }} \\right)}}^3 \\right]",
            resFormat: (x) => x.ToUnitValue(2, 0));

        // The basic drying strain uses fcm in MPa divided by 10. Example: Normal class, fcm 38 MPa
        // and beta_RH 1.356 give 0.85·660·e^(−0.456) ≈ 355.6e-6, times 1.356 ≈ 482e-6.
        double eps_cd_0_raw = 0.85 * ((220 + 110 * alfa_ds_1) * Math.Exp(-alfa_ds_2 * fcm.Megapascals / 10)) * 1e-6 * beta_RH;
        var eps_cd_0_symbol = $"\\varepsilon{"cd,0".Sub()}";
        var eps_cd_0_latex = $"0.85 \\left[ \\left( 220 + 110 \\cdot \\alpha{"ds,1".Sub()} \\right) \\cdot \\exp \\left( -\\alpha{"ds,2".Sub()} \\cdot \\frac{{ f{"cm".Sub()} }}{{ f{"cm,0".Sub()} }} \\right) \\right] \\cdot 10^{{-6}} \\cdot {beta_RH.Symbol}";
        var eps_cd_0_result_latex = $"0.85 \\left[ \\left( 220 + 110 \\cdot {alfa_ds_1.RoundToDisplayStringLatex(mandatoryDecimals:0, optionalDecimals:2)} \\right) \\cdot \\exp \\left( -{alfa_ds_2.RoundToDisplayStringLatex(mandatoryDecimals:0, optionalDecimals:2)} \\cdot \\frac{{ {fcm.ToUnitValue().ToLaTeX(includeUnit: false)} }}{{ 10 }} \\right) \\right] \\cdot 10^{{-6}} \\cdot {beta_RH.ResStr}";
        
        var epscd0 = Calculation<double>.Success(eps_cd_0_raw, eps_cd_0_symbol, eps_cd_0_latex, eps_cd_0_result_latex,
            (x) => (x * 1000).ToUnitValue("\\text{‰}", 1, 3), [beta_RH.LatexEquationLines]);

        
        // Drying duration in days. With h0 = 150 mm, 0.04·sqrt(150³) ≈ 73.5, so t − ts = 337 days
        // gives 337/410.5 ≈ 0.82; t equal to ts gives 0.
        double beta_ds_numerator = t.Days - ts.Days;
        double beta_ds_denominator = beta_ds_numerator + 0.04 * Math.Sqrt(h0.Result.Millimeters.Cub());
        var beta_dst_raw = beta_ds_numerator / beta_ds_denominator;

        var beta_ds_tts = Calculation<double>.Success(beta_dst_raw,
            $"\\beta{"ds".Sub()}(t,t{"s".Sub()})",
            $"\\frac{{ (t - t{"s".Sub()}) }}{{ (t - t{"s".Sub()}) + 0.04 \\cdot \\sqrt{{ {h0.Symbol}^3 }} }}",
            $"\\frac{{ ({t.Days} - {ts.Days}) }}{{ ({t.Days} - {ts.Days}) + 0.04 \\cdot \\sqrt{{ {h0.ResStr}^3 }} }}",
            (x) => x.ToUnitValue(2, 0), [h0.LatexEquationLines]);

        // Built from the unrounded values, not from the rounded strings shown in the report.
        var eps_cd_t_raw = beta_dst_raw*kh*eps_cd_0_raw;
        var eps_cd_t_symbol = $"\\varepsilon{"cd".Sub()}(t)";
        var eps_cd_t_latex = $"{beta_ds_tts.Symbol} \\cdot k{"h".Sub()} \\cdot {epscd0.Symbol}";
        var eps_cd_t_latex_result = $"{beta_ds_tts.ResStr} \\cdot {kh.RoundToDisplayStringLatex(mandatoryDecimals:0, optionalDecimals:2)} \\cdot {epscd0.ResStr}";
        
        var epscdT = Calculation<double>.Success(eps_cd_t_raw, eps_cd_t_symbol, eps_cd_t_latex, eps_cd_t_latex_result,
            (x) => (x * 1000).ToUnitValue("\\text{‰}", 1, 3), [beta_ds_tts.LatexEquationLines.Concat(epscd0.LatexEquationLines).ToList()]);
        # endregion
        # region eps_cs

        // Total strain is drying plus autogenous, with the sub-steps of both attached so the
        // report shows the full chain.
        var epscs = epscdT + epscaT;
        return Calculation<double>.Success(epscs, $"\\varepsilon{"cs".Sub()}", $"{epscdT.Symbol} + {epscaT.Symbol}",
            $"{epscdT.ResStr} + {epscaT.ResStr}",
            (x) => (x * 1000).ToUnitValue("\\text{‰}", 1, 3), [epscaT.LatexEquationLines.Concat(epscdT.LatexEquationLines).ToList()]);
        # endregion
    }

}
