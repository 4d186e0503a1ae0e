/*
 * Computes three edge-restraint factors for a new concrete pour cast against older concrete, and
 * keeps each one as a step expression that can be both evaluated and shown with its derivation.
 * Compute turns the geometry into an area ratio and an effective length, and evaluates the
 * length-to-height reduction once. It then passes these to RestraintFactorExpr three times,
 * changing only the modulus ratio and the explanation text. The returned record re-evaluates its
 * expression on every read of R1, R2 or R3.
 */
using System;
using ZalroNo.Section.DomainObjects.Expressions;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;
using static ZalroNo.Section.DomainObjects.Expressions.UnitConversion;
using UnitsNet;
using UnitsNet.Units;
using static UnitsNet.Units.AreaUnit;
using static UnitsNet.Units.LengthUnit;
using static UnitsNet.Units.MassUnit;
using static UnitsNet.Units.PressureUnit;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

public static class CiriaRestraintFactorCalculator
{
	public const double DefaultEarlyAgeEModulusRatio = 0.7;
	public const double LongTermEModulusRatio = 1.0;
	public const double MaxCrackLocationLengthFraction = 0.1;

	private const double A52_A = 1.372;
	private const double A52_B = 2.543;
	private const double A52_C = 0.044;
	private const double A52_D = 1.969;
	private const double A52_Exp = 1.349;

	/// <summary>
	/// Enum values without an arm throw SwitchExpressionException. A wall away from the slab edge
	/// halves the ratio by doubling the old thickness.
	/// </summary>
	public static double AreaRatio(RestrainingAreaRule rule, double newThickness_mm, double oldThickness_mm)
	{
		return rule switch
		{
			RestrainingAreaRule.WallAtSlabEdge => newThickness_mm / oldThickness_mm,
			RestrainingAreaRule.SlabAgainstSlab => newThickness_mm / oldThickness_mm,
			RestrainingAreaRule.WallRemoteFromSlabEdge => newThickness_mm / (2.0 * oldThickness_mm),
		};
	}

	public static double Figure4_18Reduction(double effectiveLength_mm, double height_mm)
	{
		// The crack location is capped at the pour height. For a pour lower than a tenth of its
		// length, the height ratio becomes 1 and the length ratio falls below 0.1.
		var maxCrackLocation_mm = Math.Min(MaxCrackLocationLengthFraction * effectiveLength_mm, height_mm);
		var lengthRatio = maxCrackLocation_mm / effectiveLength_mm;
		var heightRatio = maxCrackLocation_mm / height_mm;
		var lengthHeightRatio = effectiveLength_mm / height_mm;

		// For L = 20000 and H = 3000: the location is 2000, the length ratio 0.1, the height ratio
		// 0.667 and L/H 6.667. This gives 0.0137 - 0.2543 + 1 + 0.044 x 4.667 x 0.579, about 0.88.
		return A52_A * lengthRatio * lengthRatio
			- A52_B * lengthRatio
			+ 1.0
			+ A52_C * (lengthHeightRatio - A52_D) * Math.Pow(heightRatio, A52_Exp);
	}

	public readonly record struct CiriaRestraintFactors(
		StepExpr R1Derivation,
		StepExpr R2Derivation,
		StepExpr R3Derivation)
	{
		public double R1 => R1Derivation.Evaluate();
		public double R2 => R2Derivation.Evaluate();
		public double R3 => R3Derivation.Evaluate();
	}

	public readonly record struct CiriaPourGeometry(
		double NewThickness_mm,
		double OldThickness_mm,
		double PourLength_mm,
		double PourHeight_mm,
		RestrainingAreaRule AreaRule,
		bool AbutsExistingPourAtOneEnd);

	public static CiriaRestraintFactors Compute(CiriaPourGeometry geom, double earlyAgeEModulusRatio)
	{
		var areaRatio = AreaRatio(geom.AreaRule, geom.NewThickness_mm, geom.OldThickness_mm);
		// Abutting an existing pour at one end doubles the length used by both the reduction and
		// the crack-location text.
		var effectiveLength = geom.AbutsExistingPourAtOneEnd ? 2.0 * geom.PourLength_mm : geom.PourLength_mm;
		var f = Figure4_18Reduction(effectiveLength, geom.PourHeight_mm);

		var r1 = RestraintFactorExpr("R_1", areaRatio, earlyAgeEModulusRatio, effectiveLength, geom, f,
			$"$R_1$: early-age restraint at 0.1L with $E_{{new}}/E_{{old}}={earlyAgeEModulusRatio:0.0#}$ (C766 Eq. 4.7, Fig. 4.18).");
		// R2 and R3 are built from identical inputs, so they evaluate to the same value and differ
		// only in their explanation.
		var r2 = RestraintFactorExpr("R_2", areaRatio, LongTermEModulusRatio, effectiveLength, geom, f,
			"$R_2$: long-term restraint at 0.1L with $E_{new}/E_{old}=1.0$.");
		var r3 = RestraintFactorExpr("R_3", areaRatio, LongTermEModulusRatio, effectiveLength, geom, f,
			"$R_3$: drying restraint at 0.1L with $E_{new}/E_{old}=1.0$; initially equal to $R_2$.");

		return new CiriaRestraintFactors(r1, r2, r3);
	}

	private static StepExpr RestraintFactorExpr(
		[NaturalNotation] string symbol,
		double areaRatio,
		double eModulusRatio,
		double effectiveLength,
		CiriaPourGeometry geom,
		double f,
		string explanation)
	{
		var areaRatioStep = Expr.Step(
				@"\frac{A_{\mathrm{n}}}{A_{\mathrm{o}}}",
				Expr.Var("A_new", areaRatio, mandatoryDecimals: 3) with { Label = "new to old area ratio" },
				"Relative effective areas $A_{new}/A_{old}$ (C766 Figure 4.17 rule of thumb)",
				UnitConversion.Dimensionless)
			with
			{ EurocodeRef = "C766 Fig. 4.17" };

		// Builds 1 / (1 + area ratio x modulus ratio). With an area ratio of 0.5 and a modulus
		// ratio of 0.7 this is 1 / 1.35, about 0.741.
		var restraintAtJoint = Expr.Step(
				"R_j",
				new Const(1.0) /
				(new Const(1.0) +
				 areaRatioStep *
				 Expr.Var(@"\frac{E_{\mathrm{n}}}{E_{\mathrm{o}}}", eModulusRatio, mandatoryDecimals: 2) with { Label = "new to old modulus ratio" }),
				"Restraint at the joint (creep not included)")
			with
			{ EurocodeRef = "C766 Eq. 4.7" };

		// Converts the crack location from millimetres to metres for the description only, e.g.
		// 20000 mm gives 2.0 m. Neither this value nor L/H enters the calculation.
		var locationFraction = MaxCrackLocationLengthFraction * effectiveLength / 1000.0;
		var lengthToHeight = effectiveLength / geom.PourHeight_mm;
		var edgeFactor = Expr.Step(
				"f_4.18",
				Expr.Var("f", f, mandatoryDecimals: 3) with { Label = "reduction to the crack location" },
				$"Figure 4.18 reduction to the maximum-crack location (0.1 x L = {locationFraction:0.0#} m from the joint), L/H = {lengthToHeight:0.0#}")
			with
			{
				EurocodeRef = "C766 Eq. A5.2",
				Annotation = geom.AbutsExistingPourAtOneEnd
					? "One-end abutment doubles the assumed length (C766 §4.8.3)."
					: null
			};

		// The final factor is the joint restraint times the reduction, e.g. 0.741 x 0.88, about
		// 0.65.
		return Expr.Step(
				symbol,
				restraintAtJoint * edgeFactor,
				"Edge restraint factor at the maximum-crack location")
			with
			{ EurocodeRef = "C766 Eq. 4.7", Explanation = explanation };
	}
}
