using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;

using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.EN1168;

public sealed record SpallingStrand(
	Area A_p,
	CalcValue<Pressure> Sigma_pm0,
	Length Y);

public sealed record HollowCoreSpallingResult(
	CalcValue<Pressure> Sigma_sp,
	RatioCheck Utilization) : IPopupDesignResult
{
	public Expr UtilizationExpr => Utilization.Eta;

	public double UtilizationRatio => Utilization.Ratio;
}

/// <summary>
/// Spalling stress beside the anchorage in a hollow-core unit, EN 1168 §4.3.3.2.1.
///
/// For several strands the web is read two ways:
///
/// - EN 1168 - the web's strands taken at their resultant force and its level.
/// - ASSAP (2002) §3.5.2 - each strand read at its own eccentricity, its tensile stresses
///   superimposed.
///
/// The two are compared and the worse governs. For a single strand the tests are identical,
/// so one result covers both. No result is given when a strand lies at or above the centroid.
/// </summary>
public sealed class HollowCoreSpallingCalculator
{
	private readonly Expr _h;
	private readonly Length _y_c_length;
	private readonly Expr _y_c;
	private readonly StepExpr _k;

	private readonly Expr _f_ct;

	public HollowCoreSpallingCalculator(Length h, Area A_c, AreaMomentOfInertia I_c, Length y_c, Pressure f_ct)
	{
		_h = Expr.Var("h", h, LengthUnit.Millimeter) with { Label = "section depth" };
		_y_c_length = y_c;
		_y_c = Expr.Var("y_c", y_c, LengthUnit.Millimeter) with { Label = "centroid height above the soffit" };

		var W_b = Expr.Step("W_b", (Expr.Var("I_c", I_c, AreaMomentOfInertiaUnit.MillimeterToTheFourth) with { Label = "second moment of area" }) / _y_c, "Section modulus at the soffit", UnitConversion.CubicMillimeters);
		var k_2 = W_b / (Expr.Var("A_c", A_c, AreaUnit.SquareMillimeter) with { Label = "concrete area" });
		// k = W_b / A_c = I_c / (y_c · A_c). For example, I_c = 1e9 mm⁴, y_c = 100 mm and A_c =
		// 2e5 mm² give W_b = 1e7 mm³ and k = 50 mm.
		_k = Expr.Step("k", k_2, "Core radius", UnitConversion.Millimeters) with { EurocodeRef = clause };

		_f_ct = Expr.Var("f_ct", f_ct, PressureUnit.Megapascal) with { Label = "concrete tensile strength", Explanation = "Tensile strength at release, from tests." };
	}

	const string clause = "EN 1168 §4.3.3.2.1";

	public HollowCoreSpallingResult? Check(IReadOnlyList<SpallingStrand> strands, CalcValue<Length> l_pt1, Length b_w)
	{
		// An empty list throws here; the later Aggregate calls have no seed and need at least one
		// strand.
		ArgumentOutOfRangeException.ThrowIfZero(strands.Count);
		// A strand at or above the centroid gives e_o ≤ 0, which the formula cannot take (it
		// divides by e_o), so no result is returned rather than a negative or infinite stress.
		if (strands.Any(s => s.Y >= _y_c_length)) return null;

		var b_w_e = Expr.Var("b_w", b_w, LengthUnit.Millimeter) with { Label = "web width" };

		// With one strand the resultant and the per-strand sum coincide, so a single step is
		// reported.
		if (strands is [var s])
		{
			var P_o = PoStep("P_o", (Expr.Var("A_p", s.A_p, AreaUnit.SquareMillimeter) with { Label = "strand area" }) * s.Sigma_pm0.Expr, "Prestressing force in the web just after release");
			var sigma = Spalling(null, P_o, Expr.Var("y_p", s.Y, LengthUnit.Millimeter) with { Label = "strand height above the soffit" }, "σ_sp", "Spalling stress in the web at release");
			return Result(sigma.AsCalcValue<Pressure>());
		}

		var per = strands.Select((s, i) =>
		{
			var P = PoStep($"P_o,{i + 1}", (Expr.Var($"A_p,{i + 1}", s.A_p, AreaUnit.SquareMillimeter) with { Label = "strand area" }) * (Expr.Var($"σ_pm0,{i + 1}", s.Sigma_pm0.Value, PressureUnit.Megapascal) with { Label = "strand stress after release" }), "Prestressing force of one strand just after release");
			return (step: P, y: (Expr)(Expr.Var($"y_p,{i + 1}", s.Y, LengthUnit.Millimeter) with { Label = "strand height above the soffit" }));
		}).ToList();

		var P_o_sum = Expr.Step("P_o", per.Select(f => (Expr)f.step).Aggregate((a, b) => a + b), "Prestressing force in the web just after release", UnitConversion.Kilonewtons) with { EurocodeRef = clause };
		// The resultant's level is the force-weighted mean height, Σ(P_i·y_i) / ΣP_i. For example,
		// 100 kN at 30 mm and 50 kN at 60 mm give (3000 + 3000) / 150 = 40 mm.
		var y_p_sum = Expr.Step("y_p", per.Select(f => f.step * f.y).Aggregate((a, b) => a + b) / P_o_sum, "Level of the web's prestressing force", UnitConversion.Millimeters);

		var sigma_c = Spalling(null, P_o_sum, y_p_sum, "σ_sp,res", "Spalling stress at the web's resultant force");

		var sigma_a = Expr.Step("σ_sp,Σ", per.Select(Spall).Aggregate((a, b) => a + b), "Sum of each strand's own spalling stress", UnitConversion.Megapascals) with { EurocodeRef = "ASSAP 2002 §3.5.2" };

		// Both readings are kept in the output; only the larger is rated.
		var sigma_sp = Expr.Step("σ_sp", Expr.Max(sigma_c, sigma_a), "Spalling stress in the web at release", UnitConversion.Megapascals) with { EurocodeRef = clause, Explanation = "EN 1168 reads the web's strands at their resultant force; ASSAP 2002 §3.5.2 sums each strand's own stress." };

		return Result(sigma_sp.AsCalcValue<Pressure>());

		Expr Spall((StepExpr step, Expr y) f, int i) =>
			Spalling(i + 1, f.step, f.y, $"σ_sp,{i + 1}", "Spalling stress of one strand alone");

		/// <summary>
		/// One strand's spalling stress, at a height.
		///
		/// EN 1168 §4.3.3.2.1: the relative eccentricity is measured past the core radius and
		/// taken as zero within it:
		///
		///     σ_sp = P_o / (b_w · e_o) · (15 · α_e^2.3 + 0.07) / (1 + (ℓ_pt1 / e_o)^1.5 · (1.3 · α_e + 0.1))
		/// </summary>
		StepExpr Spalling(int? index, Expr P_o, Expr y_p,
			[NaturalNotation] string symbol, string description)
		{
			var e_o = Expr.Step(SymbolDef.Natural("e_o").Indexed(index), _y_c - y_p, "Eccentricity of the prestressing steel", UnitConversion.Millimeters) with { EurocodeRef = clause };
			// Within the core radius (e_o ≤ k), α_e is clamped to 0, so the numerator falls to its
			// floor of 0.07 and is never negative.
			var alpha_e = Expr.Step(SymbolDef.Natural("α_e").Indexed(index), Expr.Clamp((e_o - _k) / _h, 0d, null), "Relative eccentricity past the core radius", UnitConversion.Dimensionless) with { EurocodeRef = clause };

			var shape = (15d * Expr.Pow(alpha_e, 2.3) + 0.07) / (1d + Expr.Pow(l_pt1.Expr / e_o, 1.5) * (1.3 * alpha_e + 0.1));

			// P_o is in kN and b_w·e_o in mm², so the kN/mm² result is converted to MPa.
			return Expr.Step(symbol, P_o / (b_w_e * e_o) * shape, description, UnitConversion.KilonewtonPerSquareMm_to_MPa) with { EurocodeRef = clause };
		}
	}

	private HollowCoreSpallingResult Result(CalcValue<Pressure> sigma_sp) =>
		new(sigma_sp, RatioCheck.For(sigma_sp.Expr, _f_ct));

	/// <summary>
	/// Area in mm² times stress in MPa gives newtons, shown in kN.
	/// </summary>
	private static StepExpr PoStep([NaturalNotation] string symbol, Expr force, string description) =>
		Expr.Step(symbol, force, description, UnitConversion.Newtons_to_kN) with { EurocodeRef = clause };
}
