namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

using System.Linq;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;
using UnitsNet.Units;

/// <summary>
/// EC2 6.2.5: shear at the interface between concretes cast at different times — Eq. 6.24 for the
/// stress <c>v_Edi = β·V_Ed / (z·b_i)</c>, Eq. 6.25 for the resistance
/// <c>c·f_ctd + μ·σ_n</c>, plus <c>ρ·f_yd·(μ·sin α + cos α)</c> where steel crosses the interface,
/// capped at <c>0.5·ν·f_cd</c>.
/// </summary>
public static class EC2InterfaceShearCalculator
{
	/// <summary>
	/// Derives the interface stress and its governing resistance, and checks the one against the other.
	/// </summary>
	public static InterfaceShearResult Check(Force V_Ed, Expr beta, Expr z, Length b_i,
		InterfaceCoefficients coefficients, CalcValue<Pressure> f_ctd, Expr sigma_n, double nu,
		Pressure f_cd, InterfaceSteel steel)
	{
		var demand = Expr.Var("V_Ed", V_Ed, ForceUnit.Newton) with
		{
			Label = "design shear force"
		};
		var width = Expr.Var("b_i", b_i, LengthUnit.Millimeter) with
		{
			Label = "interface width"
		};
		var stress = (Expr.Step("v_Edi", beta * demand / (z * width),
			"Shear stress in the interface between slab and topping",
			UnitConversion.Megapascals) with
		{ EurocodeRef = "EC2 Eq. 6.24" }).AsCalcValue<Pressure>();

		var c = Expr.Var("c", coefficients.c) with { Label = "interface cohesion factor" };
		var μ = Expr.Var("μ", coefficients.μ) with { Label = "interface friction coefficient" };
		// Where σ_n is tensile the cohesion term is not available.
		var normalStressIsTensile = sigma_n.Evaluate() < 0;
		// A σ_n of exactly zero is not tensile, so cohesion stays. Friction still takes σ_n with
		// its sign, so a tensile σ_n lowers the resistance.
		Expr cohesion = normalStressIsTensile ? new Const(0) : c * f_ctd.Expr;
		var frictionOnNormalStress = μ * sigma_n;
		var cohesionPlusFriction = cohesion + frictionOnNormalStress;
		// There is no default arm, so any other InterfaceSteel case throws at run time.
		var (alongInterface, model, steelNote) = steel switch
		{
			InterfaceSteel.None =>
				(cohesionPlusFriction,
					"Interface shear resistance from cohesion and friction",
					"$\\rho = 0$: no reinforcement crossing the interface is counted."),
			InterfaceSteel.Crossing crossing =>
				(cohesionPlusFriction + SteelTerm(crossing, width, μ),
					"Interface shear resistance from cohesion, friction and crossing steel",
					null),
		};

		// Entries left null here are dropped when the notes are joined.
		var notes = new[]
		{
			normalStressIsTensile ? "$c \\cdot f_{ctd} = 0$: the normal stress across the interface is tensile." : null,
			steelNote
		};
		var unbounded = Expr.Step("v_Rdi,0", alongInterface, model,
			UnitConversion.Megapascals) with
		{ EurocodeRef = "EC2 Eq. 6.25" };
		var annotation = string.Join(" ", notes.OfType<string>());
		// An empty join becomes null so that no blank annotation is attached.
		unbounded = unbounded with { Annotation = string.IsNullOrEmpty(annotation) ? null : annotation };
		var vRdi = unbounded.AsCalcValue<Pressure>();
		var ν = Expr.Var("ν", nu) with { Label = "strength reduction factor" };
		var vRdimax = (Expr.Step("v_Rdi,max", new Const(0.5) * ν * MaterialExprs.FcdLeaf(f_cd),
			"Upper limit on the interface shear resistance",
			UnitConversion.Megapascals) with
		{ EurocodeRef = "EC2 Eq. 6.25" }).AsCalcValue<Pressure>();
		// The lesser of the two governs. For example, ν = 0.6 and f_cd = 20 MPa cap it at
		// 0.5·0.6·20 = 6 MPa.
		var governing = (Expr.Step("v_Rdi", Expr.Min(vRdi.Expr, vRdimax.Expr),
				"Governing interface shear resistance",
				UnitConversion.Megapascals) with
			{ EurocodeRef = ClauseCitation.Reference("6.2.5(1)") })
			.AsCalcValue<Pressure>();

		return new InterfaceShearResult(stress, governing, vRdimax, normalStressIsTensile,
			RatioCheck.For(stress.Expr, governing.Expr));
	}

	/// <summary>
	/// The crossing steel's contribution to the resistance, <c>ρ·f_yd·(μ·sin α + cos α)</c>, with
	/// <c>ρ = A_s / (b_i·s)</c> and <c>α</c> the inclination of the bars.
	/// </summary>
	private static Expr SteelTerm(InterfaceSteel.Crossing crossing, Expr b_i, Expr μ)
	{
		var crossingArea = Expr.Var("A_s", crossing.A_s, AreaUnit.SquareMillimeter) with
		{
			Label = "reinforcement crossing the interface"
		};
		var spacing = Expr.Var("s", crossing.s, LengthUnit.Millimeter) with
		{
			Label = "spacing of the crossing bars"
		};
		// ρ = 400 mm² / (300 mm · 200 mm) ≈ 0.0067, dimensionless because the width and spacing
		// are both in mm.
		var ratio =
			Expr.Step("ρ", crossingArea / (b_i * spacing), "Ratio of the steel crossing the interface",
						UnitConversion.Dimensionless) with
				{ };
		ratio = ratio with { EurocodeRef = ClauseCitation.Reference("6.2.5(1)") };
		var sinAlpha = Expr.Var("\\sin\\alpha", System.Math.Sin(crossing.α.Radians)) with
		{
			Label = "sine of the bar inclination"
		};
		var cosAlpha = Expr.Var("\\cos\\alpha", System.Math.Cos(crossing.α.Radians)) with
		{
			Label = "cosine of the bar inclination"
		};
		// For bars at α = 90°, sin α = 1 and cos α = 0, so the term reduces to ρ·f_yd·μ.
		return ratio * crossing.f_yd.Expr * (μ * sinAlpha + cosAlpha);
	}
}
