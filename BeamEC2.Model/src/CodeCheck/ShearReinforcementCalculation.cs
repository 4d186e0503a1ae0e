/*
 * Sizes vertical shear links for a beam section and fixes the link diameter and spacing in the
 * constructor. The required link area per unit length comes from the section, is raised to the
 * minimum from the national annex when that is larger, and is then turned into a spacing. If the
 * governing requirement is zero, spacing and diameter are both zero.
 */
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Model.Calculators;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using FluentResults;
using MathNet.Numerics;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using UnitsNet;

namespace BeamEC2.Model.CodeCheck;

public class ShearReinforcementCalculation
{
    public ShearReinforcementCalculation(
        Force V_Ed, 
        IConcreteSection concreteSection, 
        ConcreteMaterial concrete, 
        Length d,
        Length z,
        Force V_Rdc, 
        Length phi_w,
        bool considerMinimumReinforcement,
        double desiredUtilizationRatio,
        FireResistanceClass fireResistanceClass = FireResistanceClass.R240)
    {
        // True when the design shear exceeds the concrete-only resistance, or when minimum
        // reinforcement is requested regardless of load.
        IsShearReinforcementRequired = V_Ed > V_Rdc 
                                       | considerMinimumReinforcement;
        Length b = concreteSection.WebWidth;
        Pressure fck = concrete.ConcreteQuality.fck;
        Pressure fyk = concrete.ShearReinforcementQuality.fyk;

        double rho_w_min = concrete.NationalAnnex.rho_w_min(fck, fyk, fireResistanceClass).Result;
        // Link area per unit beam length, held as a Length: for example, 0.0008 · 300 mm gives
        // 0.24 mm²/mm.
        Length Asw_s_min = rho_w_min * b;
        
        Calculation<Length> Asw_s_Rqd_i = 
            concreteSection.Get_Asw_s_Rqd( concrete,V_Ed , z);
        
        // The larger of the computed requirement and the minimum governs. When the minimum wins, a
        // new report entry is built so the output shows ρw,min · bw instead of the load-based
        // formula.
        Asw_s_Rqd = Asw_s_Rqd_i.Result > Asw_s_min
            ? Asw_s_Rqd_i
            : Calculation<Length>.Success(
                Asw_s_min,
                @"\frac{A_{sw}}{s}_{min}",
                @"\rho" + "w,min".Sub() + " \\cdot b" + "w".Sub(), 
                rho_w_min.ToUnitValue(mandatoryDecimals: 4).ToLaTeX(includeUnit: false) 
                + " \\cdot " + b.Millimeters.ToUnitValue().ToLaTeX(includeUnit: false),
                b => b.ToUnitValue(3,2),
                new List<LatexEquationLine>
                {
                    LatexEquationLine.Custom(
                        symbol: @"\rho_{w,min}",
                        value: rho_w_min.ToUnitValue(4, 2),
                        customText: "Ref. 9.2.2(5)"
                    ),
                    LatexEquationLine.Custom(
                        symbol: @"b_w",
                        value: b.ToUnitValue(), customText: "Web width"
                    )
                });

        if (Asw_s_Rqd.Result > Length.Zero)
        {
            Diameter = phi_w;
            // π/2 · φ² equals two circular bar areas. This area is divided by the requirement
            // scaled up by 1/desiredUtilizationRatio, and the result is rounded down to 10 mm. For
            // example, with φ 8 mm the area is 100.5 mm². With 0.5 mm²/mm and a ratio of 0.9, the
            // divisor is 0.556, which gives 180.9 mm and so 180 mm.
            Spacing =  (System.Math.PI / 2 * phi_w * phi_w / (1d/desiredUtilizationRatio * Asw_s_Rqd.Result)).RoundDownToNearestMultiple(10.Millimeters());

            // This check applies to the spacing before the 0.75(d − φw) limit below is applied.
            if (Spacing < 50.Millimeters()) throw new System.NotSupportedException("Cannot design shear reinforcement. Increase Shear Reinforcement Diameter or Cross-section size.");
            
            // Spacing is capped by 0.75(d − φw), also rounded down to 10 mm. For example, d 450 mm
            // and φ 8 mm give 331.5 mm, which rounds to 330 mm.
            Spacing = UnitMath.Min(Spacing, (0.75 * (d - phi_w)).RoundDownToNearestMultiple(10.Millimeters()));
            
            return;
        }
        
        Spacing = Length.Zero;
        Diameter = Length.Zero;
    }

    public Calculation<Length> Asw_s_Rqd { get; }
    public Length Spacing { get; }
    public Length Diameter { get; }
    public bool IsShearReinforcementRequired { get; }
}
