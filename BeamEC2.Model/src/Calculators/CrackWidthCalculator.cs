/*
 * Computes the characteristic crack width of a reinforced concrete section under service loads to
 * SS-EN 1992-1-1 7.3.4, and works the same relations backwards to find a steel stress for a target
 * crack width. GetCrackWidth builds a chain of Calculation objects, each holding a result, its
 * LaTeX symbol and substituted formula, and the equation lines of its inputs, so the report can
 * show the whole derivation. The chain runs from reinforcement ratio to mean strain difference to
 * maximum crack spacing to width. CalculateOptimalSteelStress repeats the ratio and spacing steps
 * with plain numbers and returns one pressure or null. Both methods read k3 and k4 from the
 * national annex and share the constants kt and k1.
 */
using System;
using System.Linq;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using CommunityToolkit.Diagnostics;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Model.Calculators
{
    public static class CrackWidthCalculator
    {
        /// <summary>
        /// Long-term value of kt, used both in the strain formula and in the inverse stress
        /// formula.
        /// </summary>
        private const double kt = 0.4;
        /// <summary>
        /// Bond factor for the spacing formula; the report labels it k_1, while the local k_1 below
        /// appears there as k_2.
        /// </summary>
        private const double k1 = 0.8;

        /// <summary>
        /// Calculates crack width according SS-EN 1992-1-1 chp. 7.3.4
        /// </summary>
        /// <param name="reinforcement">SLS Reinforcement</param>
        /// <param name="fctm">Mean tensile strenth of concrete</param>
        /// <param name="concreteSectionCalculations">Concrete section</param>
        /// <param name="considerPureTension">Pure tension causes different kind of crack width calculation</param>
        /// <param name="oppositeReinforcement">Opposite reinforcement (bottom reinforcement) for only when pure tension</param>
        /// <returns>Crack width</returns>
        public static Calculation<Length> GetCrackWidth(
            ConcreteSectionCalculationsBase concreteSectionCalculations,
            CrossSectionReinforcement reinforcement,
            Pressure fctm, Pressure Es, Pressure Ecm,
            SLS_Results SLS_CrossSectionCalculation,
            INationalAnnex nationalAnnex,
            bool considerPureTension = false,
            CrossSectionReinforcement? oppositeReinforcement = null,
            RestraintType732 restraintType = RestraintType732.EndRestraint,
            double restraintFactor = 0.5,
            Calculation<double>? eps_cs = null)
        {
            // A value of 1 or less counts as uncracked, so, for example, 0.8 returns a zero width
            // whose report lines come from the crack check itself.
            if (SLS_CrossSectionCalculation.IsCracked <= 1)
            {
                return Calculation<Length>.Custom(Length.Zero, SLS_CrossSectionCalculation.IsCracked.LatexEquationLines, "w" + "k".Sub(), x => x.ToUnitValue(LengthUnit.Millimeter, customSymbol: "\\text{mm}"), "The cross-section is uncracked under the loading.");
            }
            if (!reinforcement.Any())
            {
                // Cracked but without bars, the width is double.MaxValue metres and is shown as
                // infinity.
                return Calculation<Length>.Custom(Length.FromMeters(double.MaxValue), "w" + "k".Sub(), x => double.PositiveInfinity.ToUnitValue(0, 1, "\\infty"), "Section is cracked but has no reinforcement.");
            }

            var h = concreteSectionCalculations.Height;

            // Modular ratio; for example, 200 GPa / 33 GPa gives about 6.06.
            var alpha_e = Calculation<double>.Success(Es / Ecm, "\\alpha", $"\\frac{{ E{"s".Sub()} }}{{ E{"cm".Sub()} }}", $"\\frac{{ {Es.Gigapascals.RoundToDisplayStringLatex()} }}{{ {Ecm.Gigapascals.RoundToDisplayStringLatex()} }}", x => x.ToUnitValue());

            var sigma_s = SLS_CrossSectionCalculation.sigma_s;
            // The compression zone height is used for the effective area and for the 1.3(h − x)
            // spacing below.
            var compression_zone = SLS_CrossSectionCalculation.x;

            // For pure tension no compression zone is passed, so the effective area is not reduced
            // by x.
            var A_c_ef = concreteSectionCalculations.Get_Ac_ef((considerPureTension ? null : compression_zone), reinforcement, considerPureTension);

            // Only when considering pure tension and both sides of openings have reinforcement
            Calculation<double> p_ef = considerPureTension && oppositeReinforcement != null ?
                Calculation<double>.Success((reinforcement.Area + oppositeReinforcement.Area) / (2 * A_c_ef.Result), "\\rho" + "eff".Sub(), $"\\frac{{ {reinforcement.Area.Symbol} + {oppositeReinforcement.Area.Symbol} }}{{ 2 \\cdot {A_c_ef.Symbol} }}", $"\\frac{{ {reinforcement.Area.ResStr} + {oppositeReinforcement.Area.ResStr} }}{{ 2 \\cdot {A_c_ef.ResStr} }}", (x) => (x * 1000).ToUnitValue("\\text{‰}"), A_c_ef.LatexEquationLines)
                : Calculation<double>.Success(reinforcement.Area.Result / A_c_ef.Result, "\\rho" + "eff".Sub(), $"\\frac{{ {reinforcement.Area.Symbol} }}{{ {A_c_ef.Symbol} }}", $"\\frac{{ {reinforcement.Area.ResStr} }}{{ {A_c_ef.ResStr} }}", (x) => (x * 1000).ToUnitValue("\\text{‰}"), A_c_ef.LatexEquationLines);

            // Assigned on either restraint branch; it carries the mean strain of steel minus
            // concrete.
            Calculation<double> eps_sm_cm;

            if (restraintType == RestraintType732.EdgeRestraint)
            {
                // With no shrinkage strain given, this defaults to 0, so an edge-restrained
                // section gives zero width.
                eps_cs ??= Calculation<double>.Success(0);

                // For edge restraint the strain is the restraint factor times the shrinkage
                // strain; for example, 0.5 × 0.0004 = 0.0002, shown as 0.2‰.
                var R_ax = Calculation<double>.UserDefined(restraintFactor, $"R" + "ax".Sub(), (x) => x.ToUnitValue(2, 2, ""));
                eps_sm_cm = Calculation<double>.Success(restraintFactor * eps_cs, $"\\varepsilon{"sm".Sub()} - \\varepsilon{"cm".Sub()}",
                    $"{R_ax.Symbol} \\cdot {eps_cs.Symbol}", $"{R_ax.ResStr} \\cdot {eps_cs.ResStr}", (x) => (x * 1000).ToUnitValue("\\text{‰}"), R_ax.LatexEquationLines.Concat(eps_cs.LatexEquationLines).ToList());
            }
            else
            {
                // Lower bound on the strain; for example, 0.6 × 250 MPa / 200 GPa = 0.00075.
                var eps_min = Calculation<double>.Success(0.6 * sigma_s.Result / Es, $"\\left( \\varepsilon{"sm".Sub()} - \\varepsilon{"cm".Sub()} \\right)_{{ {"min".Sub()} }}",
                    $"0.6 \\cdot \\frac{{ {sigma_s.Symbol} }}{{ E{"s".Sub()} }}", $"0.6 \\cdot \\frac{{ {sigma_s.ResStr} }}{{ {Es.Gigapascals.RoundToDisplayStringLatex()} }}", (x) => (x * 1000).ToUnitValue("\\text{‰}"), sigma_s.LatexEquationLines);

                //Note: k_t=0.4 for long term loads, k_t=0.6 for short term (instantly applied loading)

                (double R_aux_st, string R_aux_st_symbolFormula, string R_aux_st_formula, string R_aux_st_resultFormula) = ((sigma_s - kt * fctm / p_ef * (1 + alpha_e * p_ef)) / Es,
                    "\\varepsilon" + "sm".Sub() + " - \\varepsilon" + "cm".Sub(),
                    $"\\frac{{ {sigma_s.Symbol} - k{"t".Sub()} \\cdot \\frac{{ f{"ctm".Sub()} }}{{ {p_ef.Symbol} }} \\cdot (1 + {alpha_e.Symbol} \\cdot {p_ef.Symbol}) }}{{ E{"s".Sub()} }}",
                    $"\\frac{{ {sigma_s.ResStr} - {kt.RoundToDisplayStringLatex(2, 0)} \\frac{{ {fctm.ToUnitValue(2, 0, "").ToLaTeX(false)} }}{{ {p_ef.ResStrWithUnit} }} (1 + {alpha_e.ResStr} \\cdot {p_ef.ResStrWithUnit}) }}{{ {Es.Gigapascals.RoundToDisplayStringLatex()} \\cdot 10^3 }}");

                // Strain from the tension-stiffening formula; with σs 250 MPa, fctm 2.9 MPa, ρ
                // 0.02, αe 6: 0.4 × 2.9 / 0.02 = 58, times 1.12 = 64.96, and (250 − 64.96) /
                // 200000 ≈ 0.000925.
                var R_aux_st_calc = Calculation<double>.Success(R_aux_st, R_aux_st_symbolFormula, R_aux_st_formula, R_aux_st_resultFormula, (x) => (x * 1000).ToUnitValue("\\text{‰}"),
                    eps_min.LatexEquationLines.Concat(p_ef.LatexEquationLines).ToList());


                // The larger of the two strains governs, so in the example 0.000925 beats 0.00075.
                eps_sm_cm = Calculation<double>.Success(Math.Max((double)eps_min, R_aux_st_calc.Result),
                    $"\\varepsilon{"sm".Sub()} - \\varepsilon{"cm".Sub()}",
                    $"\\max \\left\\{{ {R_aux_st_calc.Symbol} ; {eps_min.Symbol} \\right\\}}",
                    $"\\max \\left\\{{ {R_aux_st_calc.ResStr} ; {eps_min.ResStr} \\right\\}}",
                    (x) => (x * 1000).ToUnitValue("\\text{‰}"), R_aux_st_calc.LatexEquationLines);
            }

            var bar_diameter = reinforcement.MaxDiameter.Value;
            // With no minimum edge cover on the reinforcement, a 30 mm cover is assumed.
            var cover = reinforcement.MinimumEdgeCover ?? Length.FromMillimeters(30);
            // 1.0 for pure tension, 0.5 for bending.
            var k_1 = considerPureTension ? 1 : 0.5;
            var k_3 = nationalAnnex.chp734_k_3(bar_diameter, cover);
            var k_4 = nationalAnnex.chp734_k_4;

            // Maximum crack spacing; with k3 3.4, c 30 mm, k4 0.425, φ 16 mm, ρ 0.02 in bending:
            // 102 + 0.8 × 0.5 × 0.425 × 16 / 0.02 = 238 mm.
            var bar_spacing = k_3 * cover + k1 * k_1 * k_4 * bar_diameter / p_ef;

            var s_r_max = Calculation<Length>.Success(bar_spacing, $"s{"r,max".Sub()}", $"k_3 \\cdot c + k_1 \\cdot k_2 \\cdot k_4 \\cdot \\frac{{ \\phi }}{{ {p_ef.Symbol} }}",
                $"{k_3.RoundToDisplayStringLatex(2, 1)} \\cdot {cover.ToUnitValue(0, 1, "").ToLaTeX(false)} + {k1.RoundToDisplayStringLatex(2, 0)} \\cdot {k_1.RoundToDisplayStringLatex(2, 0)} \\cdot {k_4.RoundToDisplayStringLatex(2, 1)} \\cdot \\frac{{ {bar_diameter.ToUnitValue(0, 1, "").ToLaTeX(false)} }}{{ {p_ef.ResStrWithUnit} }}", (x) => x.ToUnitValue(LengthUnit.Millimeter));

            // If crack is fully restained cover to longitudal reinforcements is less relevant
            if (restraintType != RestraintType732.EdgeRestraint)
            {
                // When the widest bar spacing exceeds five times the smallest layer distance to
                // edge, the spacing becomes 1.3(h − x); for example, h 500 mm and x 150 mm give
                // 455 mm.
                if (reinforcement.MinimumBarCenterSpacing > 5 * reinforcement.ReinforcementLayers.Min(x => x.DistanceToEdge))
                {
                    s_r_max = Calculation<Length>.Success(1.3 * (h.Result - compression_zone.Result), $"s{"r,max".Sub()}", $"1.3 \\left( {h.Symbol} - {compression_zone.Symbol} \\right)",
                        $"1.3 \\left( {h.ResStr} - {compression_zone.ResStr} \\right)", (x) => x.ToUnitValue(LengthUnit.Millimeter));
                }
            }

            // Width is spacing times strain, with the equation lines of both joined; 238 mm ×
            // 0.000925 ≈ 0.22 mm.
            return Calculation<Length>.Success(s_r_max.Result * eps_sm_cm, "w" + "k".Sub(), s_r_max.Symbol + " \\cdot " + eps_sm_cm.Symbol, s_r_max.ResStr + " \\cdot " + eps_sm_cm.ResStr, (x) => x.ToUnitValue(LengthUnit.Millimeter, 2), eps_sm_cm.LatexEquationLines.Concat(s_r_max.LatexEquationLines).ToList());
        }

        /// <summary>
        /// Calculates the maximum allowable steel stress to limit crack width to w_max.
        /// Uses EC2 formula: w_k = s_r,max × (ε_sm - ε_cm) where strains relate to stress.
        /// Returns null if reinforcement is insufficient or w_max is zero.
        /// </summary>
        public static Pressure? CalculateOptimalSteelStress(
            ConcreteSectionCalculationsBase concreteSectionCalculations,
            CrossSectionReinforcement reinforcement,
            Pressure fctm, Pressure Es, Pressure Ecm,
            Length w_max,
            INationalAnnex nationalAnnex,
            bool considerPureTension = false,
            CrossSectionReinforcement? oppositeReinforcement = null)
        {
            // Returns null without bars or for a zero or negative target width.
            if (!reinforcement.Any() || w_max.Meters <= 0)
                return null;

            double alpha_e = Es / Ecm;
            // No compression zone is passed here, so the effective area is taken without x in both
            // bending and tension.
            var A_c_ef = concreteSectionCalculations.Get_Ac_ef(null, reinforcement, considerPureTension);
            double p_ef;
            if (considerPureTension && oppositeReinforcement != null)
                p_ef = (reinforcement.Area + oppositeReinforcement.Area) / (2 * A_c_ef.Result);
            else
                p_ef = reinforcement.Area / A_c_ef.Result;

            // Stops a zero ratio from being used as a divisor below.
            if (p_ef <= 0) return null;

            var bar_diameter = reinforcement.MaxDiameter.Value;
            var cover = reinforcement.MinimumEdgeCover ?? Length.FromMillimeters(30);
            double k_1 = considerPureTension ? 1 : 0.5;
            double k3 = nationalAnnex.chp734_k_3(bar_diameter, cover);
            double k4 = nationalAnnex.chp734_k_4;
            var s_r_max = k3 * cover + k1 * k_1 * k4 * bar_diameter / p_ef;
            // Stops a zero or negative spacing from being used as a divisor in w_max / s_r_max.
            if (s_r_max.Meters <= 0) return null;

            // max for: w_max/s_r * Es + kt*fctm/p_ef*(1 + alpha_e*p_ef)
            // min for: w_max/s_r * Es / 0.6
            Pressure sigma_formula = (w_max / s_r_max) * Es + kt * fctm / p_ef * (1 + alpha_e * p_ef);
            // The first value solves the tension-stiffening strain for σs at width w_max, and the
            // second solves the 0.6 σs/Es bound. With w_max 0.3 mm and s_r 238 mm: 0.3 / 238 ×
            // 200000 ≈ 252.1 MPa, plus 64.96 gives 317.1, and 252.1 / 0.6 gives 420.2.
            Pressure sigma_lower = (w_max / s_r_max) * Es / 0.6;

            // The smaller of the two stresses is returned, 317.1 MPa in the example.
            return sigma_formula < sigma_lower ? sigma_formula : sigma_lower;
        }
    }
}
