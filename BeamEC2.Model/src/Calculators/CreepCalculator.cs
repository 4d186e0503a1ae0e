/*
 * Computes a concrete creep coefficient φ(t,t0) from notional size h0, mean strength f_cm,
 * relative humidity and two ages. Each intermediate factor is built as a Calculation that holds
 * its value, a symbol, a symbolic LaTeX formula and the same formula with numbers substituted.
 * Later factors receive the earlier factors' LatexEquationLines as their last argument. The
 * returned result therefore carries its full derivation chain for reporting.
 */
using System;
using System.Linq;
using BeamEC2.Core.Material.Concrete.CreepShrinkage;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using MoreLinq;
using UnitsNet;

namespace BeamEC2.Model.Calculators {
	public static class CreepCalculator {
		/// <summary>
		/// Reads only RH, t and t0 from the parameters and passes them to the main overload.
		/// </summary>
		public static Calculation<double> CalculateCreep(Calculation<Length> h0, Pressure f_cm, CreepShrinkageParameters creepShrinkageParameters ) {
			return CalculateCreep( h0, f_cm, creepShrinkageParameters.RH, creepShrinkageParameters.t, creepShrinkageParameters.t0 );
		}

		/// <summary>
		/// RH is a fraction, not a percent; the display text shows 100·RH/100. Worked example with
		/// f_cm 28 MPa, h0 200 mm, RH 0.5, t0 28 days and t−t0 1000 days: φ_RH is 1.855, φ0 is
		/// 2.877, βH is 550 and βc is 0.877, giving about 2.52.
		/// </summary>
		public static Calculation<double> CalculateCreep(Calculation<Length> h_0, Pressure f_cm, double RH, TimeSpan t, TimeSpan t_0) {
			// The three α factors, (35/f_cm) raised to 0.7, 0.2 and 0.5, are used only on the
			// branches where f_cm exceeds 35 MPa.
			var ꞵ_fcm     = Calculation<double>.Success( Math.Pow( 35 / f_cm.Megapascals, 0.7 ),                    $"\\alpha{"1".Sub()}",                                  $"\\left[ \\frac{{ 35 }}{{ f{"cm".Sub()} }} \\right]^{{0.7}}",                                        $"\\left[ \\frac{{ 35 }}{{ {f_cm.ToUnitValue().ToLaTeX( false )} }} \\right]^{{0.7}}", x => x.ToUnitValue( 2 ) );
			var ꞵ_t_0     = Calculation<double>.Success( Math.Pow( 35 / f_cm.Megapascals, 0.2 ),                    $"\\alpha{"2".Sub()}",                                  $"\\left[ \\frac{{ 35 }}{{ f{"cm".Sub()} }} \\right]^{{0.2}}",                                        $"\\left[ \\frac{{ 35 }}{{ {f_cm.ToUnitValue().ToLaTeX( false )} }} \\right]^{{0.2}}", x => x.ToUnitValue( 2 ) );
			var ꞵ_h_0     = Calculation<double>.Success( Math.Pow( 35 / f_cm.Megapascals, 0.5 ),                    $"\\alpha{"3".Sub()}",                                  $"\\left[ \\frac{{ 35 }}{{ f{"cm".Sub()} }} \\right]^{{0.5}}",                                        $"\\left[ \\frac{{ 35 }}{{ {f_cm.ToUnitValue().ToLaTeX( false )} }} \\right]^{{0.5}}", x => x.ToUnitValue( 2 ) );

			// For f_cm up to 35 MPa the humidity term is used unscaled. Above that, the fraction
			// is multiplied by α1 and the whole bracket by α2. Both branches take the cube root of
			// h0 in millimetres.
			var φ_RH = f_cm.Megapascals <= 35d
				? Calculation<double>.Success( 1 + ( 1 - RH ) / ( 0.1 * Math.Pow( h_0.Result.Millimeters, 1.0 / 3 ) ),   $"\\varphi{"RH".Sub()}", $"1 + \\frac{{ 1-RH/100 }}{{ 0.1 \\cdot \\sqrt[3]{{ h{"0".Sub()} }} }}", $"1 + \\frac{{ 1-{(100 * RH).RoundToDisplayStringLatex( 0, 1 )}/100 }}{{ 0.1 \\cdot \\sqrt[3]{{ {h_0.ResStr} }} }}", x => x.ToUnitValue( 2 ), h_0.LatexEquationLines )
				: Calculation<double>.Success( ( 1 + ( 1 - RH ) / ( 0.1 * Math.Pow( h_0.Result.Millimeters, 1.0 / 3 ) ) * ꞵ_fcm ) * ꞵ_t_0, $"\\varphi{"RH".Sub()}", $"\\left[ 1 + \\frac{{ 1-RH/100 }}{{ 0.1 \\cdot \\sqrt[3]{{ h{"0".Sub()} }} }} \\cdot {ꞵ_fcm.Symbol} \\right] \\cdot {ꞵ_t_0.Symbol}",  $"\\left[ 1 + \\frac{{ 1-{(100 * RH).RoundToDisplayStringLatex( 0, 1 )}/100 }}{{ 0.1 \\cdot \\sqrt[3]{{ {h_0.ResStr} }} }} \\cdot {ꞵ_fcm.Result.RoundToDisplayStringLatex()} \\right] \\cdot {ꞵ_t_0.Result.RoundToDisplayStringLatex()}", x => x.ToUnitValue( 2 ), h_0.LatexEquationLines.Concat(ꞵ_fcm.LatexEquationLines).Concat(ꞵ_t_0.LatexEquationLines).ToList() );

			// Strength factor 16.8/√f_cm with f_cm in MPa; 28 MPa gives 3.175.
			var β_fcm = Calculation<double>.Success( 16.8 / Math.Sqrt( f_cm.Megapascals ), $"\\beta(f{"cm".Sub()})", $"\\frac{{ 16.8 }}{{ \\sqrt{{ f{"cm".Sub()} }} }}",             $"\\frac{{ 16.8 }}{{ \\sqrt{{ {f_cm.ToUnitValue().ToLaTeX( false )} }} }}", x => x.ToUnitValue(2) );
			// The value uses TotalDays, but the displayed substitution uses whole Days, so a
			// fractional t0 shows rounded down. A t0 of 28 days gives 1/(0.1+1.947) = 0.4885.
			var β_t0  = Calculation<double>.Success( 1 / ( 0.1 + Math.Pow( t_0.TotalDays, 0.2 ) ),    $"\\beta(t{"0".Sub()})",       $"\\frac{{ 1 }}{{ 0.1+t{"0".Sub()}^{{0.20}} }}",                            $"\\frac{{ 1 }}{{ 0.1+{t_0.Days}^{{0.20}} }}",                        x => x.ToUnitValue(2) );

			// Notional creep coefficient φ0, the product of the humidity, strength and load-age
			// factors.
			var ꞵ_c_0 = Calculation<double>.Success( φ_RH.Result * β_fcm * β_t0,     $"\\varphi{"0".Sub()}", $"{φ_RH.Symbol} \\cdot {β_fcm.Symbol} \\cdot {β_t0.Symbol}", $"{φ_RH.Result.RoundToDisplayStringLatex()} \\cdot {β_fcm.Result.RoundToDisplayStringLatex()} \\cdot {β_t0.Result.RoundToDisplayStringLatex()}", x => x.ToUnitValue( 2 ), φ_RH.LatexEquationLines.Concat(β_fcm.LatexEquationLines).Concat(β_t0.LatexEquationLines).ToList());


			// The 1500 cap and the 250 offset are scaled by α3 only when f_cm exceeds 35 MPa. With
			// RH 0.5, the (1.2·RH)^18 term is about 0.0001, so βH is nearly 1.5·h0+250.
			var βH = f_cm.Megapascals <= 35d
				? Calculation<double>.Success( Math.Min( 1500, ( 1.5 * ( 1 + Math.Pow( 1.2 * RH, 18 ) ) * h_0.Result.Millimeters + 250 ) ), $"\\beta{"H".Sub()}", $"\\min \\left( 1500 ; 1.5 \\cdot ( 1 + (1.2 \\cdot RH)^{{18}} ) \\cdot {h_0.Symbol} + 250 \\right)",                                $"\\min \\left( 1500 ; 1.5 \\cdot ( 1 + (1.2 \\cdot {RH.RoundToDisplayStringLatex()})^{{18}} ) \\cdot {h_0.ResStr} + 250 \\right)", x => x.ToUnitValue(1) )
				: Calculation<double>.Success( Math.Min( 1500 * ꞵ_h_0.Result, ( 1.5 * ( 1 + Math.Pow( 1.2 * RH, 18 ) ) * h_0.Result.Millimeters + 250 * ꞵ_h_0.Result ) ), $"\\beta{"H".Sub()}", $"\\min \\left( 1500 \\cdot {ꞵ_h_0.Symbol} ; 1.5 \\cdot ( 1 + (1.2 \\cdot RH)^{{18}} ) \\cdot h{"0".Sub()} + 250 \\cdot {ꞵ_h_0.Symbol} \\right)", $"\\min \\left( 1500 \\cdot {ꞵ_h_0.Result.RoundToDisplayStringLatex()} ; 1.5 \\cdot ( 1 + (1.2 \\cdot {RH.RoundToDisplayStringLatex()})^{{18}} ) \\cdot {h_0.ResStr} + 250 \\cdot {ꞵ_h_0.Result.RoundToDisplayStringLatex()} \\right)", x => x.ToUnitValue(2), ꞵ_h_0.LatexEquationLines );

			// Uses the whole-day difference t−t0. Equal ages give 0, and t earlier than t0 raises
			// a negative base to 0.3, which makes Math.Pow return NaN.
			var ꞵ_c_t_t_0 = Calculation<double>.Success( Math.Pow( ( t - t_0 ).Days / ( βH.Result + ( t - t_0 ).Days ), 0.3 ), $"\\beta{"c".Sub()}(t,t{"0".Sub()})", $"\\left( \\frac{{ (t - t{"0".Sub()}) }}{{ {βH.Symbol} + (t - t{"0".Sub()}) }} \\right)^{{0.3}}", $"\\left( \\frac{{ ({t.Days} - {t_0.Days}) }}{{ {βH.ResStr} + ({t.Days} - {t_0.Days}) }} \\right)^{{0.3}}", x => x.ToUnitValue(2), βH.LatexEquationLines );

			// The final coefficient is φ0 scaled by the time-development factor βc(t,t0), and its
			// equation lines join both chains.
			return Calculation<double>.Success( ꞵ_c_0 * ꞵ_c_t_t_0.Result, $"\\varphi(t,t{"0".Sub()})", $"{ꞵ_c_0.Symbol} \\cdot {ꞵ_c_t_t_0.Symbol}", $"{ꞵ_c_0.Result.RoundToDisplayStringLatex()} \\cdot {ꞵ_c_t_t_0.Result.RoundToDisplayStringLatex()}", x => x.ToUnitValue(2), ꞵ_c_0.LatexEquationLines.Concat(ꞵ_c_t_t_0.LatexEquationLines).ToList() );
		}
	}
}
