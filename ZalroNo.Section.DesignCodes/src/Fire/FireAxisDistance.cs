/*
 * Builds the worked calculation steps for the EN 1992-1-2 §5.2 axis distance check of a member in
 * fire, and the Figure 5.1 critical temperature that can feed it. Check takes the tabulated
 * distance and adds an adjustment to it. The adjustment is either none, a fixed increment such as
 * Continuous returns, or a critical temperature that Eq. (5.3) turns into a change Δa. Check then
 * compares the required distance with the axis distances of the steel. For one layer the single
 * distance is checked. For several layers the area-weighted mean and the lowest layer are both
 * checked, and the one with the higher ratio governs. Every value is returned as an expression
 * step that carries its reference, so the working can be shown.
 */
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Fire;

public static class FireAxisDistance
{
	/// <summary>
	/// Reference shared by every critical-temperature step read from Figure 5.1, including the 700
	/// °C value taken when there is no sagging moment.
	/// </summary>
	private const string Figure51 = "EN 1992-1-2 Figure 5.1, §5.2(8)";

	/// <summary>
	/// Lower bound of the clamp on temperatures read from Figure 5.1. It is also the base of the
	/// curve 1 and curve 3 lines and the value that ContinuousCriticalTemperature returns for wires
	/// and strands.
	/// </summary>
	public const double MinCriticalTemperature_C = 350;

	/// <summary>
	/// Upper bound of that clamp, and the value taken when there is no sagging moment.
	/// </summary>
	public const double MaxCriticalTemperature_C = 700;

	/// <summary>
	/// The §5.2 axis distance check, with the required axis distance taken as it
	/// stands and no cross-section geometry applied to it.
	/// </summary>
	public static FireAxisDistanceResult Check(
		StepExpr a_tab,
		FireAxisAdjustment adjustment,
		IReadOnlyList<FireSteelLevel> steel,
		FireSteelNotation notation) =>
		Check(a_tab, adjustment, steel, notation, required => required);

	/// <summary>
	/// The §5.2 axis distance check. `applyGeometry` is applied to the required
	/// axis distance before it is checked.
	/// </summary>
	internal static FireAxisDistanceResult Check(
		StepExpr a_tab,
		FireAxisAdjustment adjustment,
		IReadOnlyList<FireSteelLevel> steel,
		FireSteelNotation notation,
		Func<StepExpr, StepExpr> applyGeometry)
	{
		// Without steel there would be no layer, and both steel[0] and the mean-distance
		// aggregates below would have nothing to work on.
		if (steel.Count == 0)
		{
			throw new ArgumentException(
				"The row owes a level of steel before it reaches here.",
				nameof(steel));
		}

		// a_1 is the tabulated distance after adjustment. For a critical temperature, Δa =
		// 0.1·(500 − θ_cr) mm, so θ_cr = 350 °C gives +15 mm and θ_cr = 600 °C gives −10 mm.
		Expr a_1 = adjustment switch
		{
			FireAxisAdjustment.ByCriticalTemperature criticalTemperature =>
				a_tab + (Expr.Step(
					notation.Q("Δ a"),
					0.1 * (500.0 - criticalTemperature.Theta_cr),
					"Change in axis distance for the critical temperature",
					UnitConversion.Millimeters, mandatoryDecimals: 1) with
				{
					EurocodeRef = "EN 1992-1-2 Eq. (5.3)"
				}),

			FireAxisAdjustment.Increment increment =>
				a_tab + increment.Delta_a,

			FireAxisAdjustment.None =>
				a_tab
		};

		// Bars at the same axis distance in millimetres form one layer, and their areas are
		// summed. Layers are sorted from the smallest distance up and numbered from 1, so
		// layers[0] is the lowest layer. Each layer yields a pair: its a_i variable and its area
		// variable.
		var layers = steel.GroupBy(s => s.A.Millimeters).OrderBy(g => g.Key)
			.Select((g, i) => (Expr.Var(notation.Q($"a_{i + 1}"),
					Length.FromMillimeters(g.Key), LengthUnit.Millimeter, 1, 0) with
				{ Label = "axis distance of the layer", Annotation = AnnotationOf(g) },
				Expr.Var($"{notation.AreaSymbol},{i + 1}",
					Area.FromSquareMillimeters(g.Sum(s => s.Area.SquareMillimeters)), AreaUnit.SquareMillimeter) with
				{ Label = "steel area of the layer" })).ToList();

		// There is only one distinct axis distance, so the mean and the lowest layer coincide and
		// one check is enough.
		if (layers.Count == 1)
		{
			// For a critical-temperature adjustment the requirement here is floored at A_R30, so a
			// negative Δa cannot take it below that value. The other adjustments pass a_1 or a_tab
			// straight through.
			StepExpr required = adjustment switch
			{
				FireAxisAdjustment.ByCriticalTemperature criticalTemperature =>
					RequiredAxisDistance(notation, Expr.Max(a_1, criticalTemperature.A_R30),
						"EN 1992-1-2 §5.2(7), §5.2(17)"),
				FireAxisAdjustment.Increment increment =>
					RequiredAxisDistance(notation, a_1, increment.Delta_a.EurocodeRef),
				FireAxisAdjustment.None =>
					RequiredAxisDistance(notation, a_tab, a_tab.EurocodeRef)
			};

			// The geometry function sees the required distance only after the adjustment, so any
			// geometric change works on the adjusted value.
			StepExpr a_req = applyGeometry(required);

			// The first bar's axis distance stands for all of them, since they share it here. The
			// annotation comes from the first bar that has one.
			var outcome = RatioCheck.For(a_req,
				Expr.Var(notation.Q("a"), steel[0].A, LengthUnit.Millimeter, 1, 0) with { Label = "axis distance", Annotation = AnnotationOf(steel) });

			// The result lists no limit checks beside this single check.
			return new FireAxisDistanceResult(outcome, a_req.AsCalcValue<Length>(), [], notation.MeanLine);
		}

		// With several layers the critical-temperature requirement is floored at zero rather than
		// at A_R30; the lowest-layer check below covers the low side instead.
		StepExpr required_one = adjustment switch
		{
			FireAxisAdjustment.ByCriticalTemperature =>
				RequiredAxisDistance(notation, Expr.Clamp(a_1, 0, null), "EN 1992-1-2 §5.2(7)"),
			FireAxisAdjustment.Increment increment =>
				RequiredAxisDistance(notation, a_1, increment.Delta_a.EurocodeRef),
			FireAxisAdjustment.None =>
				RequiredAxisDistance(notation, a_tab, a_tab.EurocodeRef)
		};

		StepExpr a_req_one = applyGeometry(required_one);

		// Area-weighted mean, Σ(A_i·a_i)/ΣA_i. For 400 mm² at 30 mm and 200 mm² at 50 mm: (12000 +
		// 10000)/600 ≈ 36.7 mm.
		StepExpr a_m = Expr.Step(
			notation.Q("a_m"),
			layers.Select(l => l.Item2 * l.Item1).Aggregate((x, y) => x + y)
				/ layers.Select(l => (Expr)l.Item2).Aggregate((x, y) => x + y),
			"Mean axis distance",
			UnitConversion.Millimeters,
			mandatoryDecimals: 1) with
		{
			EurocodeRef = "EN 1992-1-2 Eq. (5.5)"
		};

		// The distance of the lowest layer, which is compared with half the mean.
		Var a_1_max = layers[0].Item1;

		// In the example above, a_1,req = 36.7/2 ≈ 18.3 mm.
		StepExpr a_1_req = Expr.Step(
			notation.Q("a_1,req"),
			a_m / 2.0,
			notation.LowestOwes,
			UnitConversion.Millimeters,
			mandatoryDecimals: 1) with
		{
			EurocodeRef = "EN 1992-1-2 §5.2(17)"
		};

		// Both checks are built before either is chosen, because the choice below compares their
		// ratios.
		RatioCheck meanCheck = RatioCheck.For(a_req_one, a_m);
		RatioCheck lowestCheck = RatioCheck.For(a_1_req, a_1_max);

		// The line with the higher ratio governs; the other line is reported as a
		// limit check beside it.
		if (lowestCheck.Ratio > meanCheck.Ratio)
		{
			// When the lowest layer governs, the mean is still reported as the limit a_m ≥ a_req,
			// and the required value reported is a_1,req.
			var meanLimit = new LimitCheck(
				notation.MeanLine,
				a_m,
				LimitOperator.GreaterOrEqual,
				a_req_one,
				a_req_one.EurocodeRef);

			return new FireAxisDistanceResult(lowestCheck, a_1_req.AsCalcValue<Length>(), [meanLimit], notation.LowestLine);
		}

		// On a tie the mean governs, and the lowest-layer rule appears as the limit a_1 ≥ a_m/2.
		var limit = new LimitCheck(
			notation.LowestLine,
			a_1_max,
			LimitOperator.GreaterOrEqual,
			a_1_req,
			"EN 1992-1-2 §5.2(17)");

		return new FireAxisDistanceResult(meanCheck, a_req_one.AsCalcValue<Length>(), [limit], notation.MeanLine);
	}

	/// <summary>
	/// EN 1992-1-2 §5.2(5): the fixed increase in axis distance for a continuous
	/// member — 15 mm for wires and strands, 10 mm for prestressing bars, and none
	/// for reinforcing steel.
	/// </summary>
	public static FireAxisAdjustment Continuous(FireSteel steel, FireSteelNotation notation)
	{
		// Builds a constant Δa step. The steps from this helper share their symbol and §5.2(5)
		// reference and differ only in the millimetre value.
		StepExpr Increment(double delta_mm) =>
			Expr.Step(
				notation.Q("Δ a"),
				new Const(delta_mm, null),
				"Increase in axis distance for prestressing steel",
				UnitConversion.Millimeters) with
			{
				EurocodeRef = "EN 1992-1-2 §5.2(5)",
				Explanation = "§5.2(7) adjusts only a simply supported member, so the fixed increase of §5.2(5) applies."
			};

		// Check then uses a_tab + Δa for the two tendon kinds and a_tab unchanged for reinforcing
		// steel.
		return steel switch
		{
			FireSteel.Reinforcing =>
				new FireAxisAdjustment.None(),

			FireSteel.Prestressing =>
				new FireAxisAdjustment.Increment(Increment(15)),

			FireSteel.PrestressingBar =>
				new FireAxisAdjustment.Increment(Increment(10))
		};
	}

	/// <summary>
	/// EN 1992-1-2 §5.2(5): the critical temperature of the tendons of a continuous
	/// member — 350 °C for wires and strands, 400 °C for prestressing bars, and
	/// none for reinforcing steel.
	/// </summary>
	public static StepExpr? ContinuousCriticalTemperature(FireSteel steel, FireSteelNotation notation)
	{
		// Builds a constant θ_cr step with the §5.2(5) reference.
		StepExpr Theta(double theta_C) =>
			Expr.Step(
				notation.Q("θ_cr"),
				new Const(theta_C, null),
				"Critical temperature",
				UnitConversion.DegreesCelsius) with
			{
				EurocodeRef = "EN 1992-1-2 §5.2(5)"
			};

		// The wires-and-strands value reuses MinCriticalTemperature_C, so changing that constant
		// changes this value too.
		return steel switch
		{
			// For reinforcing bars no temperature is returned.
			FireSteel.Reinforcing =>
				null,

			FireSteel.Prestressing =>
				Theta(MinCriticalTemperature_C),

			FireSteel.PrestressingBar =>
				Theta(400)
		};
	}

	/// <summary>
	/// Takes the first annotation that is not null among the given bars, or null if none has one.
	/// Any later annotations are dropped.
	/// </summary>
	private static string? AnnotationOf(IEnumerable<FireSteelLevel> level)
		=> level.Select(s => s.Annotation).FirstOrDefault(a => a is not null);

	/// <summary>
	/// Wraps any required-distance expression in one a_req step shown to one decimal, with the
	/// caller's reference, which may be null.
	/// </summary>
	private static StepExpr RequiredAxisDistance(FireSteelNotation notation, Expr body, string? reference) =>
		Expr.Step(
			notation.Q("a_req"),
			body,
			"Required axis distance",
			UnitConversion.Millimeters,
			mandatoryDecimals: 1) with
		{
			EurocodeRef = reference
		};

	/// <summary>
	/// EN 1992-1-2 Figure 5.1: the critical temperature, read from the ratio of the
	/// action effect in the fire combination to the design resistance, or taken as
	/// 700 °C where there is no sagging moment.
	/// </summary>
	public static StepExpr CriticalTemperature(
		FireBendingDemand demand,
		FireSteel steel,
		double gamma_s,
		string premise,
		FireSteelNotation notation) => demand switch
	{
		FireBendingDemand.Bending bending =>
			CriticalTemperatureAt(bending.M_Ed_fi / bending.M_Rd, steel, gamma_s, premise, notation),

		FireBendingDemand.Tension tension =>
			CriticalTemperatureAt(tension.N_Ed_fi / tension.N_Rd, steel, gamma_s, premise, notation),

		// With no sagging moment in the fire combination the top of the range of
		// Figure 5.1 is taken.
		FireBendingDemand.NoSagging =>
			Expr.Step(
				notation.Q("θ_cr"),
				new Const(MaxCriticalTemperature_C, null),
				"Critical temperature",
				UnitConversion.DegreesCelsius)
				with
			{
				// The reference stays Figure 5.1 although no curve is read; the annotation records
				// why.
				EurocodeRef = Figure51,
				Annotation = "No sagging moment in the fire combination: taken as 700 °C, the top of the range of §5.2(8)."
			}
	};

	/// <summary>
	/// Figure 5.1 for a ratio in hand, clamped to the range from 350 °C to 700 °C.
	/// Null where the curve gives no temperature.
	/// </summary>
	private static StepExpr CriticalTemperatureAt(
		Expr ratio,
		FireSteel steel,
		double gamma_s,
		string premise,
		FireSteelNotation notation)
	{
		// γ_s is made a variable shown to two decimals so that it appears in the stress step of
		// whichever curve is used.
		var gamma_s_expr = Expr.Var("γ_s", gamma_s, 2) with { Label = "partial factor for reinforcement" };

		// The steel type picks the curve: curve 1 for reinforcing bars, curve 2 for prestressing
		// bars, and curve 3 for wires and strands. Each returns a temperature expression, or null
		// where the strength reduction is too high to read a temperature.
		var (temperature, explanation, annotation) = steel switch
		{
			FireSteel.Reinforcing bars =>
				CurveOne(ratio, gamma_s_expr, bars, premise),

			FireSteel.Prestressing strands =>
				CurveThree(ratio, gamma_s_expr, strands.f_pk, strands.f_p01k, premise),

			FireSteel.PrestressingBar bar =>
				CurveTwo(ratio, gamma_s_expr, bar.f_pk, bar.f_p01k, premise)
		};

		// A null from the curve is passed straight back, so CriticalTemperature can also give null
		// for bending or tension.
		if (temperature is null)
		{
			return null;
		}

		// The clamp keeps the result between 350 °C and 700 °C. For example, the 1200 °C that
		// curves 2 and 3 give at k = 0 becomes 700 °C.
		return Expr.Step(
			notation.Q("θ_cr"),
			Expr.Clamp(temperature, MinCriticalTemperature_C, MaxCriticalTemperature_C),
			"Critical temperature",
			UnitConversion.DegreesCelsius,
			mandatoryDecimals: 1) with
		{
			EurocodeRef = Figure51,
			Explanation = explanation,
			Annotation = annotation
		};
	}

	private static (Expr? Temperature, string Explanation, string? Annotation) CurveOne(
		Expr ratio,
		Expr gamma_s,
		FireSteel.Reinforcing bars,
		string premise)
	{
		var f_yk = Expr.Var("f_yk", bars.f_yk, PressureUnit.Megapascal) with { Label = "characteristic yield strength" };

		// Eq. (5.2) gives σ_s,fi = ratio·f_yk/γ_s, and the premise text is attached as its
		// explanation.
		StepExpr sigma_s = Expr.Step(
			"σ_s,fi",
			ratio * (f_yk / gamma_s),
			"Steel stress in fire",
			UnitConversion.Megapascals,
			mandatoryDecimals: 1) with
		{
			EurocodeRef = "EN 1992-1-2 Eq. (5.2)",
			Explanation = premise
		};

		// k_s = σ_s,fi/f_yk, which reduces to ratio/γ_s. For a ratio of 0.7 and γ_s of 1.15, k_s ≈
		// 0.609.
		StepExpr k_s = Expr.Step(
			"k_s",
			sigma_s / f_yk,
			"Strength reduction at the critical temperature",
			UnitConversion.Dimensionless,
			mandatoryDecimals: 3) with
		{
			EurocodeRef = "EN 1992-1-2 Figure 5.1"
		};

		// At or above a reduction of 1 the curve gives no temperature.
		double ks = k_s.Evaluate();

		// The branch is chosen from the evaluated number, but the temperature is built from the
		// k_s step, so the working keeps it.
		switch (ks)
		{
			case >= 1:
				return (null, "Curve 1 of Figure 5.1, for reinforcing bars.", null);
			// The upper line runs from 350 °C at k_s = 1 to 500 °C at 0.6, so k_s = 0.609 gives
			// about 496.6 °C. The note is added only for k_s below 0.61.
			case >= 0.6:
				return (
					MinCriticalTemperature_C + 150 * (1.0 - k_s) / 0.4,
					"Curve 1 of Figure 5.1, for reinforcing bars.",
					ks < 0.61
						? "Curve 1 prints 0.60 and 0.61 at 500 °C; the lower of the two temperatures is taken."
						: null);
			// Below 0.6 the lower line starts at 504 °C and reaches 700 °C at k_s = 0.11. Smaller
			// k_s give higher values, which the clamp caps at 700 °C.
			default:
				return (
					500 + 200 * (0.61 - k_s) / 0.5,
					"Curve 1 of Figure 5.1, for reinforcing bars.",
					null);
		}
	}

	private static (Expr? Temperature, string Explanation, string? Annotation) CurveTwo(
		Expr ratio,
		Expr gamma_s,
		Pressure f_pk,
		Pressure f_p01k,
		string premise)
	{
		// A bar's k_p is worked out the same way as a strand's; only the description of the stress
		// step differs.
		StepExpr k_p = PrestressingStrengthReduction(ratio, gamma_s, f_pk, f_p01k, premise, "Bar stress in fire");

		var value = k_p.Evaluate();

		// Curve 2 has three lines: k_p = 0.6625 gives 350 °C, 0.55 gives 400 °C, 0.10 gives 550
		// °C, and k_p = 0 gives 1200 °C before the clamp. At or above 0.6625 no temperature is
		// returned.
		return value switch
		{
			>= 0.6625 =>
				(null, "Curve 2 of Figure 5.1, for prestressing bars.", null),

			>= 0.55 =>
				(200 + 200 * (1.0 - k_p) / 0.45,
					"Curve 2 of Figure 5.1, for prestressing bars.",
					null),

			>= 0.10 =>
				(400 + 150 * (0.55 - k_p) / 0.45,
					"Curve 2 of Figure 5.1, for prestressing bars.",
					null),

			_ =>
				(550 + 650 * (0.1 - k_p) / 0.1,
					"Curve 2 of Figure 5.1, for prestressing bars.",
					null)
		};
	}

	private static (Expr? Temperature, string Explanation, string? Annotation) CurveThree(
		Expr ratio,
		Expr gamma_s,
		Pressure f_pk,
		Pressure f_p01k,
		string premise)
	{
		StepExpr k_p = PrestressingStrengthReduction(ratio, gamma_s, f_pk, f_p01k, premise, "Strand stress in fire");

		var value = k_p.Evaluate();

		// On curve 3, k_p = 0.55 gives 350 °C and 0.10 gives 550 °C. Below 0.10 it shares curve
		// 2's steep line up to the clamp.
		return value switch
		{
			>= 0.55 =>
				(null, "Curve 3 of Figure 5.1, for wires and strands.", null),

			>= 0.10 =>
				(MinCriticalTemperature_C + 200 * (0.55 - k_p) / 0.45,
					"Curve 3 of Figure 5.1, for wires and strands.",
					null),

			_ =>
				(550 + 650 * (0.1 - k_p) / 0.1,
					"Curve 3 of Figure 5.1, for wires and strands.",
					null)
		};
	}

	/// <summary>
	/// EN 1992-1-2 Eq. (5.2) for a tendon, and the stress divided by the tendon's
	/// characteristic tensile strength: the x-axis of Figure 5.1.
	/// </summary>
	private static StepExpr PrestressingStrengthReduction(
		Expr ratio,
		Expr gamma_s,
		Pressure f_pk,
		Pressure f_p01k,
		string premise,
		string stressDescription)
	{
		// The stress uses the 0.1 % proof stress: σ_p,fi = ratio·f_p0,1k/γ_s. For a ratio of 0.6,
		// γ_s of 1.15 and 1600 MPa, σ ≈ 834.8 MPa.
		StepExpr sigma_p = Expr.Step(
			"σ_p,fi",
			ratio * ((Expr.Var("f_p0,1k", f_p01k, PressureUnit.Megapascal) with
			{
				Label = "tendon 0.1\u202F% proof stress"
			}) / gamma_s),
			stressDescription,
			UnitConversion.Megapascals,
			mandatoryDecimals: 1) with
		{
			EurocodeRef = "EN 1992-1-2 Eq. (5.2)",
			Explanation = premise
		};

		// k_p divides by the tensile strength instead. With f_pk of 1860 MPa, k_p ≈ 0.449, which
		// curve 3 turns into about 395 °C.
		return Expr.Step(
			"k_p",
			sigma_p / (Expr.Var("f_pk", f_pk, PressureUnit.Megapascal) with
			{
				Label = "tendon tensile strength"
			}),
			"Strength reduction at the critical temperature",
			UnitConversion.Dimensionless,
			mandatoryDecimals: 3) with
		{
			EurocodeRef = "EN 1992-1-2 Figure 5.1"
		};
	}
}
