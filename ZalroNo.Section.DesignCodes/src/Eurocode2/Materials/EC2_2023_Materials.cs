using System;
using System.Linq;
using ZalroNo.Section.DomainObjects;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Materials
{
	/// <summary>
	/// Provides formulas for concrete,reinforcement,prestressing materials based on Eurocode 2 (2023).
	/// </summary>
	/// <remarks>
	/// GENERAL INFORMATION ABOUT UNITS USED
	/// References to "MPa" in the <see cref="EC2_2023_Materials"/> class refer to "MegaNewtons per square metre". See the <see href="https://en.wikipedia.org/wiki/MPa">Wikipedia entry for MPa</see> for more information.
	/// </remarks>
	public static class EC2_2023_Materials
	{
		/// <summary>
		/// Section 3.1.3(2) Secant modulus of elasticity of concrete.
		/// </summary>
		public static double Ecm(double fcm_MPa, double kE = 9500) => MaterialExprs.EcmFormula51(Pressure.FromMegapascals(fcm_MPa), kE).Value.Megapascals;

		/// <summary>
		/// Section 3.1.5(3) - Ultimate compressive strain eps_c2 for the parabolic rectangular stress-strain relation.
		/// </summary>
		public static double eps_c2() => 0.0020;

		/// <summary>
		/// Ultimate compressive strain eps_cu2 for the parabolic rectangular stress-strain relation (Clause 3.1.7).
		/// </summary>
		public static double eps_cu2() => 0.0035;

		/// <summary>
		/// Exponent n for the parabolic branch (Clause 3.1.7, n = 2 for fck ≤ 50 MPa).
		/// </summary>
		public static double n_parabolic_rectangular() => 2.0;

		/// <summary>
		/// Section 3.1.6(1) - Coefficient eta_cc.
		/// </summary>
		/// <param name="fck_MPa">
		/// Significance:
		/// The characteristic concrete cylinder compressive strength (MPa).
		/// </param>
		/// <param name="fck_ref_MPa">
		/// Significance:
		/// The reference characteristic concrete cylinder compressive strength (MPa).
		/// </param>
		public static double eta_cc(double fck_MPa, double fck_ref_MPa) 
			=> MaterialExprs.EtaCc(Pressure.FromMegapascals(fck_MPa), Pressure.FromMegapascals(fck_ref_MPa)).Value;

		/// <summary>
		/// Compressive strength development adjustment.
		/// Ratio of beta_cc at the reference age to beta_cc at the age t0.
		/// </summary>
		public static double k_tc(double t_ref_days, double t0_days, string strengthDevClass)
		{
			// Both ages use the same coefficient s, so the ratio reflects only the difference in
			// age.
			var s = s_from_strength_dev_class(strengthDevClass);
			var beta_ref = EC2Formulas.beta_cc(t_ref_days, s);
			var beta_0 = EC2Formulas.beta_cc(t0_days, s);
			// A unit-free factor that scales a strength from age t0 to the reference age.
			return beta_ref / beta_0;
		}

		/// <summary>
		/// Tensile strength development adjustment.
		/// Ratio of beta_ct at the reference age to beta_ct at the age t0.
		/// </summary>
		public static double k_tt(double t_ref_days, double t0_days, string strengthDevClass)
		{
			var s = s_from_strength_dev_class(strengthDevClass);
			var beta_ref = EC2Formulas.beta_cc(t_ref_days, s);
			var beta_0 = EC2Formulas.beta_cc(t0_days, s);

			// The tensile development factors are derived from the compressive ones, so beta_cc
			// must be computed first for each age.
			var beta_ct_ref = EC2Formulas.beta_ct(beta_ref);
			var beta_ct_0 = EC2Formulas.beta_ct(beta_0);

			return beta_ct_ref / beta_ct_0;
		}

		/// <summary>
		/// Section 3.1.2(2) - Concrete design tensile strength fctd = k_tt * fctk,0.05 / gamma_c.
		/// </summary>
		public static double fctd(double fctk_5_MPa, double gamma_c, double k_tt = 1.0)
			=> k_tt * fctk_5_MPa / gamma_c;

		#region bilinear stress-strain relation

		/// <summary>
		/// Reinforcement bilinear stress-strain with hardening (Section 3.2).
		///
		/// sigma_s - f_y = (eps - f_y / E_s) * (k * f_y - f_y) / (eps_u - f_y / E_s)
		/// </summary>
		public static double sigma_s(double eps, double fy_MPa, double k, double eps_u, double Es_MPa = 200_000)
		{
			var eps_y = fy_MPa / Es_MPa;

			// Elastic branch for tension and compression alike; at exactly ±eps_y the stress is
			// ±fy.
			if (Math.Abs(eps) <= eps_y)
				return eps * Es_MPa;

			// A NaN strain reaches this line, and Math.Sign throws ArithmeticException for NaN.
			var sign = Math.Sign(eps);
			var abseps = Math.Abs(eps);

			// This check comes before the interpolation so that an eps_u at or below eps_y never
			// divides by zero or a negative span. Beyond eps_u the stress stays at k*fy rather
			// than dropping to zero.
			if (abseps >= eps_u)
				return sign * k * fy_MPa;

			// Linear hardening from fy at eps_y to k*fy at eps_u. For example, with fy = 500, Es =
			// 200000 (eps_y = 0.0025), k = 1.08, eps_u = 0.05 and eps = 0.02625, the stress is 500
			// + 40 * 0.02375 / 0.0475 = 520 MPa.
			return sign * (fy_MPa + ((k * fy_MPa - fy_MPa) * (abseps - eps_y) / (eps_u - eps_y)));
		}

		/// <summary>
		/// Reinforcement ductility class properties (eps_uk, k) for classes A, B and C.
		/// </summary>
		public static (double eps_uk, double a) reinforcement_duct_props(double fyk_MPa, string ductilityClass)
			=> ductilityClass switch
			{
				"A" => (0.025, 1.05),
				"B" => (0.050, 1.08),
				"C" => (0.075, 1.15),
				_ => throw new ArgumentException($"Unknown ductility class '{ductilityClass}'. Expected 'A', 'B', or 'C'.", nameof(ductilityClass)),
			};

		#endregion

		/// <summary>
		/// Clause 4.2.5.3.2 Strength parameter (a) - Tendon strength parameter.
		/// </summary>
		public static double fpd(double fp01k_MPa, double gamma_P = 1.15) => fp01k_MPa / gamma_P;

		/// <summary>
		/// Prestressing steel bilinear stress-strain with hardening from fpy up to fpu at eps_u.
		/// </summary>
		public static double sigma_p(double eps, double fpy_MPa, double fpu_MPa, double eps_u, double Ep_MPa)
		{
			var eps_y = fpy_MPa / Ep_MPa;

			// Same shape as the reinforcement relation, but Ep has no default and the plateau is
			// fpu rather than a multiple of fpy.
			if (Math.Abs(eps) <= eps_y)
				return eps * Ep_MPa;

			var sign = Math.Sign(eps);
			var abseps = Math.Abs(eps);

			// The cap is tested before the interpolation, so eps_u <= eps_y yields fpu without
			// dividing by a non-positive span.
			if (abseps >= eps_u)
				return sign * fpu_MPa;

			return sign * (fpy_MPa + ((fpu_MPa - fpy_MPa) * (abseps - eps_y) / (eps_u - eps_y)));
		}

		/// <summary>
		/// Self-weight of plain (24 kN/m³) or reinforced (25 kN/m³) concrete.
		/// </summary>
		public static double weight_c(bool isReinforced = true) => isReinforced ? 25.0 : 24.0;

		/// <summary>
		/// Unit weight of reinforcing steel = 78.5 kN/m³.
		/// </summary>
		public static double weight_s() => 78.5;

		/// <summary>
		/// Coefficient of linear thermal expansion of plain/reinforced concrete.
		/// </summary>
		public static double alpha_c_th() => 10E-06;

		/// <summary>
		/// Coefficient of linear thermal expansion of reinforcing steel.
		/// </summary>
		public static double alpha_s_th() => 10E-06;

		/// <summary>
		/// Clause 3.1.3 (2) - Mean concrete cylinder compressive strength.
		/// </summary>
		public static double fcm(double fck_MPa) => EC2Formulas.fcm(fck_MPa);

		/// <summary>
		/// Clause 3.1.3 (3) - Mean axial tensile strength of concrete.
		/// </summary>
		public static double fctm(double fck_MPa) => EC2Formulas.fctm(fck_MPa);

		/// <summary>
		/// Characteristic axial tensile strength fctk,0.05.
		/// </summary>
		public static double fctk_5(double fctm_MPa) => EC2Formulas.fctk_5(fctm_MPa);

		/// <summary>
		/// Characteristic axial tensile strength fctk,0.95.
		/// </summary>
		public static double fctk_95(double fctm_MPa) => EC2Formulas.fctk_95(fctm_MPa);

		/// <summary>
		/// Clause 3.1.5 (4), Table 3.1 - Strain at peak compressive strength.
		/// </summary>
		public static double eps_c1(double fcm_MPa) => EC2Formulas.eps_c1(fcm_MPa);

		/// <summary>
		/// Clause 3.1.7 (3), Table 3.1 - Ultimate compressive cylinder strain.
		/// </summary>
		public static double eps_cu1(double fck_MPa) => EC2Formulas.eps_cu1(fck_MPa);

		/// <summary>
		/// Section 3.1.5(4) - Sargin's expression parameter k.
		/// </summary>
		public static double k_sargin(double Ecm_MPa, double fcm_MPa, double eps_c1) => EC2Formulas.k_sargin(Ecm_MPa, fcm_MPa, eps_c1);

		#region private methods

		/// <summary>
		/// The match is exact and case-sensitive: "cn", padded strings and null all fall to the
		/// throw.
		/// </summary>
		private static double s_from_strength_dev_class(string strengthDevClass) => strengthDevClass switch
		{
			"CS" => 0.38,
			"CN" => 0.25,
			"CR" => 0.20,
			_ => throw new ArgumentException($"Unknown strength development class '{strengthDevClass}'. Expected 'CS', 'CN', or 'CR'.", nameof(strengthDevClass)),
		};

		#endregion
	}
}
