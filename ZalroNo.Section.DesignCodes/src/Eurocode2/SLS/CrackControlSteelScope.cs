/*
 * Closed set of three cases that decide which reinforcement the §7.3.4 crack-spacing calculation
 * counts and how the closely-spaced maximum crack spacing is chosen. Each case picks the bar and
 * tendon sets, may attach an explanation to the counted steel and tendon areas, and turns the Eq.
 * 7.11 and Eq. 7.14 expressions into a SelectedCrackSpacing. Only TensionZone uses Eq. 7.14; the
 * other two cases take Eq. 7.11 alone.
 */
using Expressions = ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

// The reinforcement set the §7.3.4 band governs, and Eq. 7.11's regime.
public abstract record CrackControlSteelScope
{
	/// <summary>
	/// Private, so only the nested records can derive, and the three cases below are the whole set.
	/// </summary>
	private CrackControlSteelScope()
	{
	}

	/// <summary>
	/// Steel inside the effective tension band: the areas pass through untouched, and Eq. 7.11
	/// gives s_r,max directly.
	/// </summary>
	public sealed record EffectiveTensionBand : CrackControlSteelScope
	{
		internal override CrackSpacingBarSet Bars => new CrackSpacingBarSet.EffectiveTensionBandBars();
		internal override CrackSpacingBarSet Tendons => new CrackSpacingBarSet.EffectiveTensionBandTendons();
		internal override Expressions.Var BarArea(Expressions.Var steelArea) => steelArea;
		internal override Expressions.Var TendonArea(Expressions.Var tendonArea) => tendonArea;

		internal override SelectedCrackSpacing CloselySpaced(
			Expressions.Expr eq7_11, Expressions.Expr eq7_14, string regimeNote
		) => new SelectedCrackSpacing.CloselySpaced(Eq7_11Step(eq7_11, regimeNote));
	}

	/// <summary>
	/// Applies when no steel lies within h_c,ef of the tension face; the areas keep their values
	/// and gain only an explanation.
	/// </summary>
	public sealed record TensionZone : CrackControlSteelScope
	{
		internal override CrackSpacingBarSet Bars => new CrackSpacingBarSet.TensionZoneBars();
		internal override CrackSpacingBarSet Tendons => new CrackSpacingBarSet.TensionZoneTendons();

		internal override Expressions.Var BarArea(Expressions.Var steelArea) => steelArea with
		{
			Explanation =
				"No bar within $h_{c,ef}$ of the tension face, so the bars in the tension zone count (EC2 §7.3.4(3))."
		};

		internal override Expressions.Var TendonArea(Expressions.Var tendonArea) => tendonArea with
		{
			Explanation =
				"No bonded tendon within $h_{c,ef}$ of the tension face, so the bonded tendons in the tension zone count (EC2 §7.3.4(3))."
		};

		/// <summary>
		/// s_r,max is the smaller of Eq. 7.11 and Eq. 7.14, so Eq. 7.14 caps the spacing; both
		/// inputs are kept in the result alongside the chosen step.
		/// </summary>
		internal override SelectedCrackSpacing CloselySpaced(
			Expressions.Expr eq7_11, Expressions.Expr eq7_14, string regimeNote
		) => new SelectedCrackSpacing.BeyondTheBand(
			Eq7_11Step(eq7_11, regimeNote), eq7_14,
			Expressions.Expr.Step(
				              "s_r,max", Expressions.Expr.Min(eq7_11, eq7_14), "Maximum crack spacing (closely-spaced)",
				              Expressions.UnitConversion.Millimeters
			              )
			              with
			              {
				              EurocodeRef = "EC2 Eq. 7.11, 7.14; EN 1992-1-1:2023 Eq. (9.15)",
				              Annotation = regimeNote,
				              Explanation =
					              "The counted steel lies beyond $h_{c,ef}$ of the tension face, so $s_{r,max}$ is capped at Eq. 7.14's $1.3(h-x)$."
			              }
		);
	}

	/// <summary>
	/// Uses the same band sets as EffectiveTensionBand; the half share of a shared layer appears
	/// here only as explanation text, and the area value is returned as given.
	/// </summary>
	public sealed record TieBandSharingMidDepthSteel : CrackControlSteelScope
	{
		internal override CrackSpacingBarSet Bars => new CrackSpacingBarSet.EffectiveTensionBandBars();
		internal override CrackSpacingBarSet Tendons => new CrackSpacingBarSet.EffectiveTensionBandTendons();

		internal override Expressions.Var BarArea(Expressions.Var steelArea) => steelArea with
		{
			Explanation =
				"Reinforcement within $h_{c,ef}$ of this face; a layer where both faces' bands meet counts half (EC2 Fig. 7.1c)."
		};

		internal override Expressions.Var TendonArea(Expressions.Var tendonArea) => tendonArea with
		{
			Explanation =
				"Bonded tendons within $h_{c,ef}$ of this face; a tendon where both faces' bands meet counts half (EC2 Fig. 7.1c)."
		};

		internal override SelectedCrackSpacing CloselySpaced(
			Expressions.Expr eq7_11, Expressions.Expr eq7_14, string regimeNote
		) => new SelectedCrackSpacing.CloselySpaced(Eq7_11Step(eq7_11, regimeNote));
	}

	internal abstract CrackSpacingBarSet Bars { get; }
	internal abstract CrackSpacingBarSet Tendons { get; }
	internal abstract Expressions.Var BarArea(Expressions.Var steelArea);
	internal abstract Expressions.Var TendonArea(Expressions.Var tendonArea);

	/// <summary>
	/// Shared by all three cases so the Eq. 7.11 step carries the same symbol, description,
	/// reference and regime note in each.
	/// </summary>
	private static Expressions.StepExpr Eq7_11Step(Expressions.Expr eq7_11, string regimeNote) =>
		Expressions.Expr.Step("s_r,max", eq7_11, "Maximum crack spacing (closely-spaced)", Expressions.UnitConversion.Millimeters) with
		                                                                                    { EurocodeRef = "EC2 Eq. 7.11", Annotation = regimeNote };

	internal abstract SelectedCrackSpacing CloselySpaced(
		Expressions.Expr eq7_11, Expressions.Expr eq7_14, string regimeNote
	);
}
