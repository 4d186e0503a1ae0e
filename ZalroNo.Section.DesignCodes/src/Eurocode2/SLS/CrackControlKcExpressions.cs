/*
 * Builds the traceable expression steps for the EC2 crack-control coefficient k_c. Eq. 7.2 covers
 * a section in bending with any axial force, and Eq. 7.3 covers a flange of a box or T-section.
 * The first Eq72Kc overload turns a tension-positive force into the compression-positive mean
 * stress from MeanAxialStress and passes it to the main Eq72Kc. PartLabels and Suffixed provide
 * the per-part names that the Eq. 7.3 steps carry as subscripts.
 */
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

internal static class CrackControlKcExpressions
{
	/// <summary>
	/// Attached as the σ_c step's annotation so the sign convention is shown next to the value.
	/// </summary>
	public const string CompressionPositiveAxialForce =
		"$N_{Ed}$ is positive in compression, as EC2 7.3.2(2) defines it.";

	// Eq. 7.2 `k_c`: k_1 = 1.5 under axial compression, else 2h*/3h.
	public static StepExpr Eq72Kc(
		double Ac_mm2, double h_mm, double N_tension_N, Expr fct, string areaLabel, [NaturalNotation] string symbol
	) => Eq72Kc(
		MeanAxialStress(Ac_mm2, N_tension_N, areaLabel), h_mm, fct,
		SymbolDef.Natural(symbol)
	);

	// EC2 Eq. 7.4 mean axial stress over the gross section. Compression positive, as
	// `CompressionPositiveAxialForce` fixes.
	public static StepExpr MeanAxialStress(double Ac_mm2, double N_tension_N, string areaLabel)
	{
		// The input is tension-positive, so negating it gives the compression-positive N_Ed: a 200
		// 000 N tension over A_c = 100 000 mm² gives σ_c = −2 N/mm².
		var N_Ed = Expr.Var("N_Ed", -N_tension_N, "N") with { Label = "axial force at serviceability limit state" };
		var Ac = Expr.Var("A_c", Ac_mm2, areaLabel) with { Label = "concrete area" };

		return Expr.Step("σ_c", N_Ed / Ac, "Mean axial stress over the gross section", UnitConversion.Megapascals)
		           with
				   {
					   EurocodeRef = "EC2 Eq. 7.4",
					   Annotation = CompressionPositiveAxialForce
				   };
	}

	public static StepExpr Eq72Kc(
		StepExpr sigma_c, double h_mm, Expr fct, SymbolDef symbol
	)
	{
		// h* caps the depth at 1000 mm; for h = 1200 it is 1000, so k_1 = 2·1000/(3·1200) ≈ 0.556
		// and h/h* = 1.2.
		var hStar = Math.Min(h_mm, 1000);
		// Outside compression, k_1·h/h* always reduces to 2/3, so depth only changes the result
		// under compression, where k_1 = 1.5.
		var k1 = new Var("k_1", sigma_c.Evaluate() > 0 ? 1.5 : 2.0 * hStar / 3.0 / h_mm, null)
		         {
			         Label = "axial force coefficient"
		         };
		var hTerm = Expr.Var((SymbolDef)"\\frac{h}{h^{*}}", h_mm / hStar) with { Label = "depth ratio" };
		var one = new Const(1);

		// With σ_c = −2, k_1·h/h* = 2/3 and f_ct = 2.9, the bracket is 1 + 2/1.933 ≈ 2.03, giving
		// 0.81; the clamp keeps k_c between 0 and 1 when a large force would push it outside that
		// range.
		var inner = new Const(0.4)
		            * (one - sigma_c / (k1 * hTerm * fct));

		return Expr.Step(
			symbol,
			Expr.Clamp(inner, new Const(0), one),
			"Stress distribution coefficient (bending, any axial force)",
			UnitConversion.Dimensionless
		) with
		  {
			  EurocodeRef = "EC2 Eq. 7.2"
		  };
	}

	// Eq. 7.3 a box or T-section flange. `leverRatio` is the distance from this part's centroid to the
	// zero-stress line over that of the extreme tension fibre, `label` the part's name used as the
	// step's symbol subscript.
	public static StepExpr Eq73Kc(double leverRatio, Expr act, Expr fct, string label)
	{
		var lever = Expr.Var(SymbolDef.Natural("λ").WithSubscriptSuffix(label), leverRatio)
		            with
		            {
			            Label = "lever ratio of the part",
			            Explanation =
				            "This part's centroid distance from the zero-stress line over the extreme tension fibre's."
		            };

		var Fcr = Expr.Step(
			               Suffixed("F_cr", label), lever * fct * act,
			               "Tensile force in this part immediately prior to cracking", UnitConversion.Newtons_to_kN
		               )
		               with
		               { EurocodeRef = "EC2 7.3.2(2)" };
		var Nct = Expr.Step(
			              Suffixed("N_ct", label), act * fct, "Force in this part at a uniform f_ct,eff",
			              UnitConversion.Newtons_to_kN
		              )
		              with
		              { EurocodeRef = "EC2 Eq. 7.3" };

		// F_cr/N_ct reduces to the lever ratio, so k_c is max(0.9λ, 0.5): λ = 0.8 gives 0.72, and
		// λ = 0.4 gives 0.5.
		return Expr.Step(
			Suffixed("k_c", label),
			Expr.Max(
				new Const(0.9) * Fcr / Nct,
				new Const(0.5)
			),
			"Stress distribution coefficient (flange of a box or T-section)",
			UnitConversion.Dimensionless
		) with
		  {
			  EurocodeRef = "EC2 Eq. 7.3"
		  };
	}

	// One label per part, numbered where several share a shape (`Web1`, `Web2`).
	public static string[] PartLabels(IReadOnlyList<CrackControlPart> parts)
	{
		// Counting each shape first keeps a shape that appears once unnumbered, while repeated
		// shapes are numbered in input order: Web, Flange, Web becomes Web1, Flange, Web2.
		var totals = parts
		             .GroupBy(part => part.Form.Label)
		             .ToDictionary(group => group.Key, group => group.Count());
		var labels = new string[parts.Count];
		var indices = new Dictionary<string, int>();

		for (var i = 0; i < parts.Count; i++) {
			var shape = parts[i].Form.Label;
			indices[shape] = indices.GetValueOrDefault(shape) + 1;
			labels[i] = totals[shape] > 1 ? $"{shape}{indices[shape]}" : shape;
		}

		return labels;
	}

	public static SymbolDef Suffixed([NaturalNotation] string symbol, string label) => SymbolDef.Natural(symbol).WithSubscriptSuffix(label);
}
