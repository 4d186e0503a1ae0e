/*
 * Evaluates the shear resistance of a section with given links and builds a report entry for each
 * quantity. The concrete-only resistance and the strut limit are always computed. The governing
 * resistance then depends on whether longitudinal reinforcement is present. The provided and
 * minimum link ratios are also computed, along with the resistance that the minimum links alone
 * would give. A shared error instance carries failed entries for every calculation.
 */
using System.Collections.Generic;
using System.Linq;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Model.Calculators;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using FluentResults;
using MathNet.Numerics;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Model.CodeCheck;

/// <summary>
/// Calculation result of shear reinforcement
/// </summary>
public class ShearReinforcementResult
{
    /// <summary>
    /// Used only for the shared Error instance, so every report entry reads as a failed
    /// calculation.
    /// </summary>
    private ShearReinforcementResult()
    {
        VRd_c = Calculation<Force>.Error(default, "Calculation error.");
        VRd = Calculation<Force>.Error(default, "Calculation error.");
        VRd_min = Calculation<Force>.Error(default, "Calculation error.");
        VRd_max = Calculation<Force>.Error(default, "Calculation error.");
        Rho_w_min = Calculation<double>.Error(default, "Calculation error.");
        Rho_w = Calculation<double>.Error(default, "Calculation error.");
    }

    public ShearReinforcementResult(
        Area A_sw, 
        Length s, 
        IConcreteSection concreteSection, 
        ConcreteMaterial concrete, 
        Calculation<Length> d, 
        Calculation<Area> Asl, 
        double gamma_c, 
        FireResistanceClass fireResistanceClass = FireResistanceClass.R240, 
        Length? phi_w = null)
    {
        Pressure fyk = concrete.ShearReinforcementQuality.fyk;
        // Design yield strength of the links, obtained by dividing the characteristic strength by
        // the national annex partial factor γs.
        Pressure fywd = fyk / concrete.NationalAnnex.gamma_s;
        double cotTheta = concrete.CotTheta;
        Pressure fck = concrete.ConcreteQuality.fck;
        Length b = concreteSection.WebWidth;
        
        // A zero or negative spacing means no links are provided, and it also avoids dividing by
        // zero.
        Asw_s = s > Length.Zero 
            ? A_sw / s 
            : Length.Zero;

        VRd_c = ShearStrengthCalculator.Get_VRd_c(concreteSection, concrete, Asl, d, gamma_c);
        VRd_max = ShearStrengthCalculator.Get_VRd_max(concreteSection, concrete, d, Asl, gamma_c);

        // Longitudinal steel below 0.01 mm² (absolute tolerance) is treated as none. Link
        // resistance is then ignored, and the smaller of VRd,c and VRd,max governs, or VRd,c alone
        // if the VRd,max calculation failed.
        if (Precision.AlmostEqual(Asl.Result.SquareMillimeters, 0, 0.01))
        {
            VRd = VRd_max.WasSuccessful 
                ? Calculation<Force>.Success(
                    MathHelper.Min(VRd_c.Result, VRd_max.Result),
                    "V" + "Rd".Sub(),
                    $"\\min \\left( {VRd_c.Symbol} ; {VRd_max.Symbol} \\right)", 
                    $"\\min \\left( {VRd_c.ResStr} ; {VRd_max.ResStr} \\right)",
                    x => x.ToUnitValue(),
                    [VRd_c.LatexEquationLines.Concat(VRd_max.LatexEquationLines).ToList()])
                : VRd_c;
        }
        else
        {
            // Link resistance is bounded as shown in the report formula, max(VRd,c; min(VRd,max;
            // VRd,s)). For example, VRd,c 80 kN, VRd,s 60 kN and VRd,max 400 kN give 80 kN. If
            // VRd,max failed, the link resistance is used unbounded.
            Calculation<Force> VRd_2 = ShearStrengthCalculator.Get_VRd(A_sw, s, d, fywd, cotTheta, phi_w);
            
            VRd = VRd_max.WasSuccessful 
                ? Calculation<Force>.Success(
                    MathHelper.Clamp(VRd_2.Result, VRd_c.Result, VRd_max.Result), 
                    "V" + "Rd".Sub(), 
                    $"\\max \\left( {VRd_c.Symbol} ; \\min \\left( {VRd_max.Symbol} ; {VRd_2.Symbol} \\right) \\right)",
                    $"\\max \\left( {VRd_c.ResStr} ; \\min \\left( {VRd_max.ResStr} ; {VRd_2.ResStr} \\right) \\right)",
                    x => x.ToUnitValue(),
                    [
                        VRd_c.LatexEquationLines.Concat(VRd_2.LatexEquationLines).Concat(VRd_max.LatexEquationLines).ToList()
                    ])
                : VRd_2;
        }

        // Provided link ratio, Asw/(s·bw). For example, 100.5 mm² at 200 mm in a 300 mm web gives
        // 0.001675, which is displayed in per mille as 1.675‰.
        if (Asw_s > Length.Zero && b > Length.Zero)
        {
            var rho_w = Asw_s > Length.Zero 
                ? Asw_s / b 
                : 0;

            var wk = @"\rho" + "w".Sub();
            var acc =  $"\\frac{{A{"sw".Sub()}}}{{s \\cdot b{"w".Sub()}}}";
            Rho_w = Calculation<double>.Success(
                rho_w,
                wk,
                acc,
                $"\\frac{{ {A_sw.SquareMillimeters.ToUnitValue(1, 0).ToLaTeX(includeUnit: false)} }}{{ {s.ToUnitValue().ToLaTeX(includeUnit: false)} \\cdot {b.ToUnitValue().ToLaTeX(includeUnit: false)} }}",
                x => (x * 1000).ToUnitValue("\\text{‰}", 1, 2),

                [new List<LatexEquationLine>
                {
                    LatexEquationLine.Custom(
                        symbol: "A" + "sw".Sub(),
                        value: A_sw.ToUnit(AreaUnit.SquareMillimeter).ToUnitValue(), customText: ""),
                    LatexEquationLine.Custom(symbol: "s", value: s.ToUnitValue(), customText: ""),
                    LatexEquationLine.Custom(symbol: "b" + "w".Sub(), value: b.ToUnitValue(), customText: "")
                }]);
        }
        else
        {
            // The ratio is reported as zero with an explanatory line rather than as an error.
            Rho_w = Calculation<double>.Custom(
                0,
                [LatexEquationLine.Text("No shear reinforcement provided")],
@"\rho" + "w".Sub(),
x => (x * 1000).ToUnitValue("\\text{‰}", 1, 2), "");
        }

        // The whole report entry is kept here, whereas ShearReinforcementCalculation uses only its
        // numeric result.
        Rho_w_min = concrete.NationalAnnex.rho_w_min(
            fck,
            fyk,
            fireResistanceClass);

        Length A_sw_min = Rho_w_min.Result * b;
        
        // The minimum link area per unit length is re-expressed as an area over a 1 m spacing,
        // which keeps the ratio unchanged. For example, 0.24 mm²/mm becomes 240 mm² at 1 m. No
        // link diameter is passed for this check.
        VRd_min = ShearStrengthCalculator.Get_VRd(
            A_sw_min.Meters.SquareMeters(),
            1.Meters(),
            d,
            fywd,
            cotTheta);
    }

    public static ShearReinforcementResult Error { get; } = new();
    public Calculation<Force> VRd_c { get; }
    public Calculation<Force> VRd_max { get; }
    public Calculation<Force> VRd { get; }
    public Calculation<Force> VRd_min { get; }
    public Calculation<double> Rho_w_min { get; }
    public Calculation<double> Rho_w { get; }
    /// <summary>
    /// Provided link area per unit beam length, held as a Length, for example mm²/mm.
    /// </summary>
    public Length Asw_s { get; }
}
