/*
 * Checks a member's shear links against the EC2 minimum shear reinforcement rules: the (9.4)
 * minimum ratio with the national annex coefficient, the longitudinal and transverse link spacing
 * limits and, for slabs, a minimum depth. Each limit becomes an Arm that holds a ratio expression,
 * the limit it tests and a prose note. RatioCheck.MaxOf picks the governing arm, and that arm
 * decides the pass. For a beam, each shear direction is measured as its own plane. All planes must
 * share one spacing and one link grade, so a single minimum ratio is built and reused. The
 * direction whose governing arm is highest then governs the whole result.
 */
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>EC2 minimum shear reinforcement: a beam's links, checked once per shear direction.</summary>
internal class EC2MinimumShearReinforcementCalculator(IEurocode2NationalAnnex nationalAnnex)
{
	/// <summary>A member without links: the (9.4) minimum ratio, at the selected link grade, against a provided ratio of zero.</summary>
	public NoStirrupsResult CheckWithoutLinks(Pressure f_ck, Pressure linkGrade_f_yk)
	{
		StepExpr rho_w_min_expr = MinimumRatio(EC2ShearDetailingExprs.MinimumShearReinforcementRatio,
			f_ck.Megapascals, linkGrade_f_yk);
		// The provided ratio is a zero-valued variable, so the utilisation sets the full minimum
		// against no reinforcement, and both notes report that comparison.
		return new(
			rho_w_min_expr.Utilization(new Var(@"\rho_w", 0, null) with { Label = "provided shear reinforcement ratio" }),
			$"No stirrups provided. {rho_w_min_expr.EurocodeRef} requires $\\rho_w$ ≥ {rho_w_min_expr.ResultPlainText}.",
			$@"$\rho_w$ = 0 < {rho_w_min_expr.ResultPlainText}.");
	}

	/// <summary>A beam's links, checked in each direction in which they are measured.</summary>
	public MinimumShearReinforcementResult? Check(ConcreteSection section, ShearCalculationOptions options)
	{
		ProvidedShearReinforcement? links = options.ProvidedStirrups;
		// A null ProvidedStirrups throws rather than returning null, so a linkless beam must go
		// through CheckWithoutLinks. Otherwise the links are wrapped as a single plane on
		// options.ShearAxis.
		return links is null
			? throw new ArgumentException("A beam without links is checked by CheckWithoutLinks, at the selected link grade.", nameof(options))
			: Check(section, options, new[] { new LinkPlane(options.ShearAxis, links) });
	}

	/// <summary>
	/// Returns null when spacing limits cannot be found for any plane, so callers get either every
	/// direction or nothing.
	/// </summary>
	public MinimumShearReinforcementResult? Check(
		ConcreteSection section, ShearCalculationOptions options,
		IReadOnlyList<LinkPlane> planes)
	{
		// A beam's links are measured once in each direction checked, and in at least one — and every
		// direction measures the one cage, at one link spacing and one link grade.
		if (planes.Count == 0 || planes.Select(p => p.Axis).Distinct().Count() != planes.Count)
			throw new ArgumentException("A beam's links are measured once in each direction checked, and in at least one.", nameof(planes));
		// The first plane's links are the reference cage. The comparison below is exact equality
		// on millimetre and megapascal doubles, so the same value given in different units still
		// matches, but any small difference throws.
		ProvidedShearReinforcement cage = planes[0].LegsParallelToTheShear;
		if (planes.Any(p => p.LegsParallelToTheShear.Spacing.Millimeters != cage.Spacing.Millimeters
			|| p.LegsParallelToTheShear.F_ywk.Megapascals != cage.F_ywk.Megapascals))
			throw new ArgumentException("Every direction measures the one cage, at one link spacing and one link grade.", nameof(planes));
		(_, double f_ck_MPa) = Geometry(section, options);
		// The minimum ratio is built once from f_ck and the cage's f_ywk. This is valid because
		// the check above forces every plane to the same link grade.
		StepExpr rho_w_min_expr = MinimumRatio(EC2ShearDetailingExprs.MinimumShearReinforcementRatio,
			f_ck_MPa, cage.F_ywk);

		// Only a single Vy plane takes the plain path, with bare symbols and VerticalShearOnly
		// directions. A single plane on any other axis, or several planes, goes through the
		// per-direction naming path.
		if (planes is [{ Axis: ShearAxis.Vy } p])
		{
			MeasuredPlane? measured = Measure(section, options, p, LinkPlaneNaming.Bare, rho_w_min_expr);
			return measured is null ? null
				: Verify(measured.Requirements, measured.Legs, measured.Arms, new LinkDirections.VerticalShearOnly());
		}

		var directions = new List<(MeasuredPlane, LinkPlaneNaming.Direction)>(planes.Count);
		foreach (LinkPlane plane in planes)
		{
			// Each direction's symbols are qualified by the axis letter from options, so
			// subscripts stay distinct when several planes share one report.
			var direction = new LinkPlaneNaming.Direction(options.AxisLetters.Level(plane.Axis));
			MeasuredPlane? measured = Measure(section, options, plane, direction, rho_w_min_expr);
			// One plane without spacing limits abandons the whole check instead of giving a
			// partial result.
			if (measured is null) return null;
			directions.Add((measured, direction));
		}
		return VerifyByDirection(directions);
	}

	/// <summary>
	/// Geometry is re-extracted with options rewritten to this plane's axis and links, so b_w is
	/// the web width for this direction. The plane carries three arms: ratio, longitudinal spacing
	/// and transverse spacing.
	/// </summary>
	private MeasuredPlane? Measure(
		ConcreteSection section, ShearCalculationOptions options, LinkPlane plane, LinkPlaneNaming naming,
		StepExpr rho_w_min_expr)
	{
		ProvidedShearReinforcement links = plane.LegsParallelToTheShear;
		SectionShearGeometry properties = SectionShearPropertyExtractor.ExtractGeometry(section,
			options with { ShearAxis = plane.Axis, ProvidedStirrups = links });
		MaxLinkSpacings? spacings = MaxLinkSpacings.OfBeam(nationalAnnex.BeamLinkSpacingLimits, section, plane.Axis,
			naming);
		if (spacings is null) return null;
		return new(plane.Axis, links,
			Requirements(rho_w_min_expr, spacings.Longitudinal, spacings.Transverse, properties),
			[
				RatioArm(rho_w_min_expr, links, properties, naming),
				SpacingArm(spacings.Longitudinal, links),
				TransverseArm(spacings.Transverse, links, naming)
			]);
	}

	private static StirrupsProvidedResult VerifyByDirection(IReadOnlyList<(MeasuredPlane, LinkPlaneNaming.Direction)> directions)
	{
		var withRatio = directions.Select(d => (
			d.Item1, d.Item2, Governing: RatioCheck.MaxOf(d.Item1.Arms, arm => arm.Ratio))).ToList();
		// Each direction's own governing arm ratio competes. With several directions, each ratio
		// is wrapped in a direction-named η step shown as a percentage, so the report shows which
		// direction governs. A single direction uses the inner ratio directly.
		GoverningRatio<(MeasuredPlane, LinkPlaneNaming.Direction, GoverningRatio<Arm>)> governing =
			directions.Count == 1
				? RatioCheck.MaxOf(withRatio, d => d.Governing.Eta.Inner)
				: RatioCheck.MaxOf(withRatio, d => (Expr.Step(d.Item2.Of("η"), d.Governing.Eta.Inner,
					d.Item2.Described("Utilisation"), UnitConversion.Dimensionless) with { Display = RatioDisplay.Percent }));
		(MeasuredPlane plane, LinkPlaneNaming.Direction direction, GoverningRatio<Arm> arms) = governing.Governing;
		ShearRequirements requirements = plane.Requirements;
		ProvidedShearReinforcement links = plane.Legs;
		// Axes are listed in the input order of the planes, and the governing axis is passed
		// alongside them.
		var axes = new List<ShearAxis>();
		axes.AddRange(directions.Select(d => d.Item1.Axis));
		// The notes put the governing direction first. OrderBy is stable, so the other directions
		// keep their input order. The governing flag is raised only when there is more than one
		// direction. The reported limit is the one from the governing arm of the governing
		// direction.
		return new StirrupsProvidedResult(requirements, links,
			new LinkDirections.ByDirection(axes, plane.Axis, direction.ShearLatex), governing.Eta, governing.Ratio, governing.IsPassing,
			string.Join(" ", withRatio.OrderBy(d => d.Item1 == plane ? 0 : 1)
				.Select(d => DetailingCopy.LinksUnderShear(d.Item2.ShearLatex,
					directions.Count > 1 && d.Item1 == plane, ArmNotes(d.Item1.Arms)))),
			arms.Governing.Limit);
	}

	/// <summary>A slab's links, where it has them.</summary>
	/// <remarks>Checked against the slab's minimum ratio, its link spacing limits and a minimum slab depth.</remarks>
	public MinimumShearReinforcementResult? CheckSlab(ConcreteSection section, ShearCalculationOptions options, Length h)
	{
		// A slab without links throws instead of passing, so callers must decide the exemption
		// themselves.
		ProvidedShearReinforcement links = options.ProvidedStirrups
			?? throw new ArgumentException("A slab's links are checked only where it has them; a linkless slab is exempt under EC2 6.2.1(4).", nameof(options));
		(SectionShearGeometry properties, double f_ck_MPa) = Geometry(section, options);
		StepExpr rho_w_min_expr = MinimumRatio(EC2ShearDetailingExprs.MinimumSlabShearReinforcementRatio,
			f_ck_MPa, links.F_ywk);
		// Slab spacing limits are looked up by the extracted axis. If none are found, the check
		// returns null.
		MaxLinkSpacings? spacings = MaxLinkSpacings.OfSlab(section, properties.Axis);
		if (spacings is null) return null;
		StepExpr s_l_max_expr = spacings.Longitudinal;
		StepExpr s_t_max_expr = spacings.Transverse;
		ShearRequirements requirements = Requirements(rho_w_min_expr, s_l_max_expr, s_t_max_expr, properties);
		// Where links are provided in a slab, the depth has a minimum.
		StepExpr slabDepth = EC2ShearDetailingExprs.MinimumSlabDepthWithShearReinforcement;
		// The depth arm's ratio is h_min over h, so a thicker slab gives a smaller ratio. For
		// example, h at 1.25 times the minimum gives 0.8 and passes.
		double minDepth = slabDepth.Evaluate();
		double actual = h.Millimeters;
		Expr depthRaw = slabDepth / (Expr.Var("h", actual, "mm") with { Label = "slab depth" });
		var depthArm = new Arm(depthRaw, StirrupDetailingLimit.SlabDepth,
			actual >= minDepth ? $"h = {actual:F0} mm ≥ {minDepth:F0} mm" : $"h = {actual:F0} mm vs $h_{{min}}$ = {minDepth:F0} mm");
		return Verify(requirements, links, new[]
		{
			RatioArm(rho_w_min_expr, links, properties, LinkPlaneNaming.Bare),
			SpacingArm(s_l_max_expr, links),
			TransverseArm(s_t_max_expr, links, LinkPlaneNaming.Bare),
			depthArm
		}, new LinkDirections.VerticalShearOnly());
	}

	/// <summary>
	/// Returns the required link area per metre, plus the two spacing limits in millimetres. For
	/// example, ρ_w,min = 0.0008 and b_w = 300 mm give 0.0008 × 300 × 1000 = 240 mm².
	/// </summary>
	private static ShearRequirements Requirements(
		StepExpr rho_w_min_expr, StepExpr s_l_max_expr, StepExpr s_t_max_expr, SectionShearGeometry props)
		=> new(
			rho_w_min_expr.Evaluate() * props.b_w.Millimeters * 1000.0.SquareMillimeters(),
			s_l_max_expr.Evaluate().Millimeters(),
			s_t_max_expr.Evaluate().Millimeters());

	private static (SectionShearGeometry properties, double f_ck_MPa) Geometry(
		ConcreteSection section, ShearCalculationOptions options)
	{
		// f_ck is optional in the options but required here. Its absence throws before any
		// geometry is extracted.
		if (options.CharacteristicConcreteStrength is null)
			throw new ArgumentException("CharacteristicConcreteStrength must be provided in ShearCalculationOptions.", nameof(options));
		SectionShearGeometry properties = SectionShearPropertyExtractor.ExtractGeometry(section, options);
		return (properties, options.CharacteristicConcreteStrength.Value.Megapascals);
	}

	/// <summary>EC2 (9.4): the national coefficient and the section's characteristic strengths as named inputs, decomposing into it.</summary>
	private StepExpr MinimumRatio(
		Func<MinimumShearReinforcementCoefficient, Var, Var, StepExpr> ratio, double f_ck_MPa, Pressure f_yk)
		=> ratio(nationalAnnex.MinimumShearReinforcementCoefficient,
			Expr.Var("f_ck", f_ck_MPa, "MPa") with { Label = "characteristic concrete strength" },
			Expr.Var("f_yk", f_yk.Megapascals, "MPa") with { Label = "characteristic link yield strength" })
			with { Display = RatioDisplay.Percent };

	/// <summary>
	/// The ratio is required over provided, so a value above 1 fails. For example, A_sw = 101 mm²,
	/// b_w = 300 mm and s = 200 mm give ρ_w = 0.00168. Against a minimum of 0.0008, that is a ratio
	/// of about 0.48.
	/// </summary>
	private static Arm RatioArm(StepExpr rho_w_min_expr, ProvidedShearReinforcement links, SectionShearGeometry props, LinkPlaneNaming naming)
	{
		double A_sw = links.A_sw.SquareMillimeters;
		double s = links.Spacing.Millimeters;
		double b_w = props.b_w.Millimeters;
		// The provided ratio, read in the plane's own naming.
		SymbolDef rhoSlot = naming.Of("ρ_w,prov");
		// The web width symbol follows the plane's naming, but the spacing symbol stays bare
		// because every plane shares one spacing.
		Expr rho_w_actual = Expr.Step(rhoSlot,
			(Expr.Var(naming.Of("A_sw"), A_sw, "mm²") with { Label = "area of the link legs" })
			/ ((Expr.Var(naming.Of("b_w"), b_w, "mm") with { Label = "web width" })
			* (Expr.Var("s", s, "mm") with { Label = "link spacing" })),
			naming.Described("Provided shear reinforcement ratio"), UnitConversion.Dimensionless)
			with { Display = RatioDisplay.Percent };
		Expr rho_w_min = rho_w_min_expr;
		double met = rho_w_actual.Evaluate();
		// The note picks its wording from the evaluated values, not from the ratio expression, but
		// both come from the same inputs.
		string note = met >= rho_w_min_expr.Evaluate()
			? $"$\\rho_w$ = {rho_w_actual.ResultPlainText} ≥ {rho_w_min_expr.ResultPlainText}"
			: $"$\\rho_w$ = {rho_w_actual.ResultPlainText} vs $\\rho_{{w,min}}$ = {rho_w_min_expr.ResultPlainText}";
		return new(rho_w_min / rho_w_actual, StirrupDetailingLimit.MinimumRatio, note);
	}

	/// <summary>
	/// The ratio is provided spacing over its maximum. For example, s = 200 mm against 225 mm gives
	/// about 0.89.
	/// </summary>
	private static Arm SpacingArm(StepExpr s_l_max_expr, ProvidedShearReinforcement links)
	{
		double s = links.Spacing.Millimeters;
		double s_l_max = s_l_max_expr.Evaluate();
		Expr raw = (Expr.Var("s", s, "mm") with { Label = "link spacing" }) / s_l_max_expr;
		return new(raw, StirrupDetailingLimit.LongitudinalSpacing,
			s <= s_l_max ? $"s = {s:F0} mm ≤ {s_l_max:F0} mm" : $"s = {s:F0} mm vs $s_{{l,max}}$ = {s_l_max:F0} mm");
	}

	/// <summary>
	/// Tests the spacing between legs across the section, read from TransverseSpacing. The ratio is
	/// s_t over s_t,max, with the same pass rule as the longitudinal arm.
	/// </summary>
	private static Arm TransverseArm(StepExpr s_t_max_expr, ProvidedShearReinforcement links, LinkPlaneNaming naming)
	{
		double s_t = links.TransverseSpacing.Millimeters;
		double s_t_max = s_t_max_expr.Evaluate();
		Expr raw = (Expr.Var(naming.Of("s_t"), s_t, "mm") with { Label = "transverse leg spacing" }) / s_t_max_expr;
		return new(raw, StirrupDetailingLimit.TransverseLegSpacing,
			s_t <= s_t_max ? $"$s_t$ = {s_t:F0} mm ≤ {s_t_max:F0} mm" : $"$s_t$ = {s_t:F0} mm vs $s_{{t,max}}$ = {s_t_max:F0} mm");
	}

	/// <summary>
	/// Gives the single-set result. The governing arm supplies the utilisation and the limit, and
	/// every arm's note is kept, joined by semicolons and closed with a full stop.
	/// </summary>
	private static StirrupsProvidedResult Verify(
		ShearRequirements requirements, ProvidedShearReinforcement links, IReadOnlyList<Arm> arms, LinkDirections directions)
	{
		GoverningRatio<Arm> gov = RatioCheck.MaxOf(arms, arm => arm.Ratio);
		return new StirrupsProvidedResult(requirements, links, directions,
			gov.Eta, gov.Ratio, gov.IsPassing,
			ArmNotes(arms) + ".",
			gov.Governing.Limit);
	}

	/// <summary>Joins an arm set's prose into one note, so a combined check keeps every provided ratio in reach.</summary>
	private static string ArmNotes(IReadOnlyList<Arm> arms)
		=> string.Join("; ", arms.Select(a => a.Note));

	/// <summary>One EC2 check arm: its ratio expression (≤ 1 passes), the detailing limit it exercises, and its prose.</summary>
	private sealed record Arm(Expr Ratio, StirrupDetailingLimit Limit, string Note);

	/// <summary>A plane as measured: the link grid among the arms it was measured against.</summary>
	private sealed record MeasuredPlane(
		ShearAxis Axis, ProvidedShearReinforcement Legs, ShearRequirements Requirements, IReadOnlyList<Arm> Arms);
}
