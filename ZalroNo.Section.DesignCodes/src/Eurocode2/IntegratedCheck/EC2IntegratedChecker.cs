#region
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Section;
using UnitsNet;
#endregion

namespace ZalroNo.Section.DesignCodes.Eurocode2.IntegratedCheck;

/// <summary>
/// Integrated EC2 design check combining flexure, shear, torsion and shear-torsion interaction.
/// </summary>
public static class EC2IntegratedChecker
{
	// An integrated check states no aggregate.
	private static readonly ShearAggregate NoAggregateStated = ShearAggregate.Unstated;

	/// <summary>
	/// Magnitude below which an applied torque (N·m) or shear force (N) is treated as zero.
	/// </summary>
	private const double NegligibleTorque_Nm = 1e-6;

	/// <summary>
	/// Runs integrated flexure, shear, torsion, interaction, and optional detailing checks.
	/// </summary>
	public static IntegratedCheckResult Check(
		Eurocode2DesignCode designCode,
		ConcreteSection section,
		Force N_Ed,
		Torque M_Ed,
		Force V_Ed,
		Torque T_Ed,
		IntegratedCheckOptions options)
	{
		// An AnalysisError inside comes back as +infinity, so a non-converging section fails
		// flexure without stopping the other checks.
		var flexuralUtil = CalculateFlexuralUtilization(section, N_Ed, M_Ed);

		var shearOptions = new ShearCalculationOptions(
			SectionAxisLetters.Section,
			NoAggregateStated,
			ShearAxis.Vy,
			PerMetreUnits.Total,
			CharacteristicConcreteStrength: options.CharacteristicConcreteStrength,
			Regime: options.Regime,
			CotTheta: options.CotTheta,
			AppliedAxialForce: N_Ed,
			AppliedMoments: new SectionMoments(M_Ed, Torque.Zero),
			AppliedShearForce: ShearDemands.SmallerCarried(V_Ed, Force.Zero))
		{
			LinkDuctility = null
		};

		var shearResult = designCode.CheckShearDesign(section, V_Ed, shearOptions);
		var shearUtil = shearResult.UtilizationRatio;

		// Torsion reuses the shear options' applied force, so the torsion and shear checks see the
		// same shear demand; interaction is switched on here.
		var torsionOptions = new TorsionCalculationOptions(
			CharacteristicConcreteStrength: options.CharacteristicConcreteStrength,
			Regime: options.Regime,
			CotTheta: options.CotTheta,
			AppliedAxialForce: N_Ed,
			AppliedShearForce: shearOptions.AppliedShearForce)
		{
			LinkDuctility = null,
			WallSteel = TorsionWallSteel.NotStated.Instance
		};

		// The SectionTorsionGeometry decomposition may be absent for a concrete outline to which
		// EC2 has no 6.3.1(3) rectangle - no reading is fabricated for it.
		var torsionGeometry = Math.Abs(T_Ed.NewtonMeters) > NegligibleTorque_Nm ?
			designCode.ExtractTorsionGeometry(section, options.TransverseReinforcement?.Stirrup.Cover, null) ??
			throw new InvalidOperationException(
				"The concrete outline has no EC2 6.3.1(3) rectangle decomposition, so no torsion resistance can be stated for it.")
		: null;

		// Where the axial stress is not below f_cd the code states no torsion resistance, so the
		// torsion and interaction checks fail outright.
		var torsionOutcome = torsionGeometry == null
			? null
			: designCode.CalculateTorsionCapacityOutcome(section, torsionGeometry, options.TorqueDistribution, torsionOptions);

		// Capacity is present only for a stated outcome; it stays null for negligible torque or an
		// axial-stress refusal.
		var torsionResult = (torsionOutcome as TorsionCapacityOutcome.Stated)?.Capacity;

		// Negligible torque scores 0, and an axial refusal scores +infinity so it governs and
		// fails; any other outcome type throws.
		var torsionUtil = torsionOutcome switch
		{
			null => 0.0,
			TorsionCapacityOutcome.Stated torsionEvaluation => CalculateTorsionUtilization(T_Ed, torsionEvaluation.Capacity),
			TorsionCapacityOutcome.AxialStressNotBelowFcd => double.PositiveInfinity
		};

		CombinedShearTorsionResult? interactionResult = null;
		double interactionUtil;
		// An axial refusal fails interaction outright, whatever the shear.
		if (torsionOutcome is TorsionCapacityOutcome.AxialStressNotBelowFcd)
		{
			interactionUtil = double.PositiveInfinity;
		}
		else if (torsionResult != null && torsionGeometry != null && Math.Abs(V_Ed.Newtons) > NegligibleTorque_Nm)
		{
			// Interaction runs only with a stated torsion capacity and a shear above the same 1e-6
			// threshold, here read in newtons.
			var combinedResult = designCode.CheckCombinedShearTorsionOutcome(
				section,
				ShearDemands.Along(shearOptions.ShearAxis, V_Ed, shearOptions.Units, shearOptions.AxisLetters),
				T_Ed,
				shearOptions,
				torsionOptions,
				torsionGeometry,
				distribution: options.TorqueDistribution,
				neglectGate: designCode.Version.TorsionNeglectGate) switch
			{
				CombinedShearTorsionOutcome.Stated combined => combined.Result,
				CombinedShearTorsionOutcome.TorsionRefused => null
			};

			interactionResult = combinedResult;

			// A refused torsion inside the combined check gives no result and is scored +infinity.
			interactionUtil = combinedResult?.InteractionRatio
                              ?? double.PositiveInfinity;
		}
		else
		{
			// Without torque or shear, interaction equals the shear utilisation; because ties keep
			// the earlier mode, it is never reported as governing over Shear.
			interactionUtil = shearUtil;
		}

		MinimumShearReinforcementResult? detailingResult = null;
		// Detailing needs links to check; RunDetailingChecks relies on TransverseReinforcement
		// being non-null.
		if (options.IncludeDetailingChecks && options.TransverseReinforcement != null)
		{
			detailingResult = RunDetailingChecks(designCode, section, options);
		}

		var (governingUtil, governingMode) = DetermineGoverning(flexuralUtil, shearUtil, torsionUtil, interactionUtil);
		// A utilisation of exactly 1.0 passes; any +infinity fails.
		var overallPass = governingUtil <= 1.0;

		var summary = $"Governing: {governingMode} ({Expr.FormatPercentText(governingUtil)}) - " +
					  $"{(overallPass ? "PASS" : "FAIL")}";

		return new IntegratedCheckResult(
			FlexuralUtilization: flexuralUtil,
			ShearUtilization: shearUtil,
			TorsionUtilization: torsionUtil,
			ShearTorsionInteraction: interactionUtil,
			GoverningUtilization: governingUtil,
			GoverningCheck: governingMode,
			IsPassing: overallPass,
			ShearResult: shearResult,
			TorsionResult: torsionResult,
			CombinedResult: interactionResult,
			DetailingResult: detailingResult,
			Summary: summary);
	}

	/// <summary>
	/// Flexural utilization = |M_Ed_x| / M_Rd,x. Where the section has zero capacity it returns 0 for a negligible applied moment and +infinity otherwise. N_Ed is passed to the analysis so the capacity reflects the axial demand.
	/// </summary>
	private static double CalculateFlexuralUtilization(
		ConcreteSection section,
		Force N_Ed,
		Torque M_Ed)
	{
		try
		{
			var capacity = section.UltimateBendingCapacity(N_Ed, Angle.Zero);
			var capacityAbs = Math.Abs(capacity.M_x.NewtonMeters);

			// A capacity under 1e-10 N·m counts as zero: no applied moment scores 0, any other
			// moment +infinity.
			return capacityAbs < 1e-10 ?
				Math.Abs(M_Ed.NewtonMeters) < 1e-10 ? 0.0 : double.PositiveInfinity
				: Math.Abs(M_Ed.NewtonMeters) / capacityAbs;
		}
		catch (Analysis.AnalysisError)
		{
			// No converged equilibrium on the section's finite strain range at this axial demand -
			// report it as a failed flexure check rather than breaking the integrated check.
			return double.PositiveInfinity;
		}
	}

	/// <summary>
	/// Torsion utilization = |T_Ed| / T_Rd_max, the EC2 saturation bound - the dimensionless
	/// counterpart to the shear-torsion interaction check. +infinity if T_Rd_max rounds to zero.
	/// </summary>
	private static double CalculateTorsionUtilization(Torque T_Ed, TorsionCapacityResult torsionResult)
	{
		var capacity = Math.Abs(((Torque)torsionResult.T_Rdmax).NewtonMeters);
		return capacity < 1e-10
			? double.PositiveInfinity
			: Math.Abs(T_Ed.NewtonMeters) / capacity;
	}

	/// <summary>
	/// Runs the minimum shear reinforcement check for the transverse reinforcement the caller supplies.
	/// </summary>
	private static MinimumShearReinforcementResult? RunDetailingChecks(
		Eurocode2DesignCode designCode,
		ConcreteSection section,
		IntegratedCheckOptions options)
	{
		var transverseReinforcementConfig = options.TransverseReinforcement!;
		var stirrup = transverseReinforcementConfig.Stirrup;

		// Default shear options are enough here; only b_w is read from this geometry.
		var geometry = SectionShearPropertyExtractor.ExtractGeometry(
			section,
			new ShearCalculationOptions(SectionAxisLetters.Section, NoAggregateStated, ShearAxis.Vy, PerMetreUnits.Total)
			{
				LinkDuctility = null
			});

		var stirrupLegs = stirrup.LegCount;
		// Legs are spread over b_w less both covers and one bar diameter, e.g. 300 − 2×30 − 10 =
		// 230 mm; no pitch gives zero spacing.
		var legSpacing =
			StirrupLegLayout.LegPitchMm(
				geometry.b_w.Millimeters - 2.0 * stirrup.Cover.Millimeters - stirrup.Diameter.Millimeters,
				stirrupLegs) is { } legSpacingMm
				? Length.FromMillimeters(legSpacingMm)
				: Length.Zero;

		return designCode.CheckMinimumShearReinforcement(
			section,
			new ShearCalculationOptions(
				SectionAxisLetters.Section, NoAggregateStated, ShearAxis.Vy, PerMetreUnits.Total,
				CharacteristicConcreteStrength: options.CharacteristicConcreteStrength,
				ProvidedStirrups: new ProvidedShearReinforcement(
					A_sw: transverseReinforcementConfig.Asw,
					Spacing: transverseReinforcementConfig.Spacing,
					F_ywk: transverseReinforcementConfig.Fywk,
					TransverseSpacing: legSpacing))
			{
				LinkDuctility = null
			});
	}

	/// <summary>
	/// Picks the highest utilization across the four modes; first-listed mode (Flexure, Shear,
	/// Torsion, Shear-Torsion) wins ties so the breakdown stays stable.
	/// </summary>
	private static (double governingUtilization, string governingMode) DetermineGoverning(
		double flexuralUtil,
		double shearUtil,
		double torsionUtil,
		double vtInteraction)
	{
		// Strict comparisons keep the earlier mode on ties, including when several modes are
		// +infinity.
		var governing = flexuralUtil;
		var mode = "Flexure";

		if (shearUtil > governing)
		{
			governing = shearUtil;
			mode = "Shear";
		}

		if (torsionUtil > governing)
		{
			governing = torsionUtil;
			mode = "Torsion";
		}

		if (vtInteraction > governing)
		{
			governing = vtInteraction;
			mode = "Shear-Torsion Interaction";
		}

		return (governing, mode);
	}
}
