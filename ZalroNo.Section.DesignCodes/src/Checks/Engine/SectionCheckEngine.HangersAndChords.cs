using System.Collections.Immutable;
using System.Diagnostics;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
	private static LedgeStrutReading ReadLedgeStruts(CheckContext<SectionCheckInput, IDesignCase> ctx, SectionCheckInput basis, LedgeReactions ledges, IReadOnlyList<IDesignCase> cases, string noLinks)
	{
		if (cases.Count == 0)
			return new LedgeStrutReading.Refused(ctx.MissingInput(NoUlsCombinationReason));

		if (basis.Project.LinkCage.Value is not { } linkCage)
			return new LedgeStrutReading.Refused(ctx.MissingInput(MissingInputReason.Reinforcement(noLinks)));

		// This pairs every case with every ledge it loads. Ledges with a zero, negative or absent
		// reaction for that case are dropped.
		List<(IDesignCase Case, LedgeReaction Ledge)> loaded = cases.SelectMany(lc => ledges.Ledges.Where(ledge => ledge.Reaction_kNPerM.TryGetValue(lc.Id, out var r) && r > 0).Select(ledge => (Case: lc, Ledge: ledge))).ToList();
		if (loaded.Count == 0)
			return new LedgeStrutReading.Refused(ctx.NothingToCheck("No slab reaction acts on a ledge here."));

		// One strut per ledge, loaded with the reaction this combination puts into it.
		FlangeTransverseBars? band = basis.Project.WebFlange.Value.TransverseBars;
		var model = new LedgeTieModel(basis, ledges, linkCage, band);
		List<LoadedTie> loads = loaded.Select(pair => new LoadedTie(pair.Case, pair.Ledge, model.For(pair.Case, pair.Ledge))).ToList();
		// One tie that does not fit refuses the whole check. The row names that case and that
		// ledge's side.
		LoadedTie? outsideTheNib = loads.FirstOrDefault(tie => !tie.Tie.Fits);
		if (outsideTheNib is not null)
			return new LedgeStrutReading.Refused(ctx.Row(new RowUtilization.Unbounded(new UnboundedCause.Stated(LedgeCopy.NodeDoesNotFit(outsideTheNib.Ledge.Side), null)), outsideTheNib.Case.Name, outsideTheNib.Case.Id, null, null, null, null, false, LedgeCopy.NodeDoesNotFit(outsideTheNib.Ledge.Side)));

		// Inclinations below 1 or above SteepestLedgeStrut fall outside the clause. The row is
		// kept at zero utilisation and its figure is withheld.
		LoadedTie? beyondThePortal = loads.FirstOrDefault(tie => { var a = tie.Tie.Inclination; return a < FlattestLedgeStrut || a > SteepestLedgeStrut; });
		if (beyondThePortal is not null)
			return new LedgeStrutReading.Refused(ctx.InformationOutsideTheClauseScope(
				ctx.Row(0d, beyondThePortal.Case.Name, beyondThePortal.Case.Id),
				"Strut outside the range of Annex J.3",
				LedgeCopy.StrutOutsideTheModel(beyondThePortal.Ledge.Side),
				new InformationFigure.Withheld()));
		// Missing bars are reported only after fit and inclination pass. A geometric refusal
		// therefore takes precedence over a missing-input one.
		if (band is null)
		{
			// The ledge needing the most tie steel per mm sets the stated area. For example, 0.4
			// mm²/mm over a 250 mm strip asks for 100 mm².
			LoadedTie deepest = loads.MaxBy(tie => tie.Tie.Required_mm2PerMm)!;
			return new LedgeStrutReading.Refused(ctx.MissingInput(MissingInputReason.Reinforcement(LedgeCopy.NoTieBars(deepest.Ledge.Side, deepest.Tie.Required_mm2PerMm * NibStrip_mm))));
		}
		return new LedgeStrutReading.Placed(model, band, loads);
	}

	/// <summary>
	/// The reaction on the node above a ledge is taken by bars hanging through the nib; this row
	/// says whether they carry it.
	/// </summary>
	internal static DesignCheckResult LedgeHangers(SectionCheckInput basis, RichResultsBuilder rich, LedgeReactions ledges, CancellationToken ct)
	{
		CheckContext<SectionCheckInput, IDesignCase> ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.LedgeHangers);
		IReadOnlyList<IDesignCase> cases = ctx.ResistanceCases();
		if (cases.Count == 0)
			return ctx.MissingInput(NoUlsCombinationReason);

		if (basis.Project.LinkCage.Value is not { } linkCage)
			return ctx.MissingInput(MissingInputReason.Reinforcement("The slab reaction hangs from the links. Switch the links on to check it."));

		ZalroNo.Section.Analysis.ConcreteSection? concreteSection = basis.Section;
		if (concreteSection is null)
			return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

		// A case with no loaded ledge has nothing hanging and contributes no result; when no case
		// loads a ledge, the check is stated not to apply rather than omitted.
		if (!cases.Any(lc => LoadedLedge(ledges, lc) is not null))
			return ctx.NothingToCheck("No slab reaction acts on a ledge here.");

		// One model is built here and shared by every case.
		LedgeHangerModel model = new(basis, linkCage, concreteSection, ct);

		LeverArmTally<SectionCheckInput, IDesignCase> levers = new LeverArmTally<SectionCheckInput, IDesignCase>();
		var hangers = CheckRunner<SectionCheckInput, IDesignCase>.Rank<LedgeHangerResult>(ctx, cases, lc =>
		{
			LedgeReaction? ledge = LoadedLedge(ledges, lc);
			if (ledge is null)
				return null;
			switch (model.For(lc, ledge))
			{
				case HangerReading.Stated stated:
					return stated.Result;
				// The pattern with a remedy must come before the plain Withheld one, or the remedy
				// would never be recorded.
				case HangerReading.Withheld { Remedy: { } remedy } withheld:
					levers.Withhold(lc, withheld.Caveat, remedy);
					// Withheld cases do not rank but are kept in the tally, so the row can still
					// state why.
					return null;
				case HangerReading.Withheld withheld:
					levers.Withhold(lc, withheld.Caveat);
					return null;
				default:
					// HangerReading has only the Stated and Withheld forms here.
					throw new UnreachableException();
			}
		}, GoverningPick.FirstEvaluated, ct);

		// A ledge with nothing hanging beside it is not the same as a ledge whose steel does not stand: every case resolving that way, the check is stated not to apply with its reason
		if (hangers is null && !levers.HasWithheld)
			return ctx.NothingToCheck("No slab reaction acts on a ledge here.");
		// The side remark is given only when a governing result exists.
		return levers.Row(ctx, hangers, hangers?.Item3 is { } governing ? LedgeCopy.Hangs(governing.Side) : null, null);
	}

	/// <summary>
	/// GetValueOrDefault treats a case missing from a ledge's reactions as zero. Only ledges with a
	/// stored positive reaction reach MaxBy, so its indexer always finds the key. The result is
	/// null when no ledge is loaded.
	/// </summary>
	private static LedgeReaction? LoadedLedge(LedgeReactions ledges, IDesignCase lc) => ledges.Ledges.Where(ledge => ledge.Reaction_kNPerM.GetValueOrDefault(lc.Id) > 0).MaxBy(ledge => ledge.Reaction_kNPerM[lc.Id]);

	/// <summary>
	/// EC2 6.2.3(8): the shear reinforcement near a support under a marked point load. The check
	/// needs the section's links and an ultimate-limit-state combination.
	/// </summary>
	internal static DesignCheckResult LinksNearASupport(SectionCheckInput basis, RichResultsBuilder rich, Func<LoadNearASupport, ImmutableArray<Eurocode2.ShearStrength.ProvidedShearReinforcement>> linksInTheCentralZone, CancellationToken ct)
	{
		CheckContext<SectionCheckInput, IDesignCase> ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.LinksNearASupport);
		ConcreteSection? section = basis.Section;
		Eurocode2.ShearStrength.ProvidedShearReinforcement? stirrups = basis.Project.StirrupsY.Value;
		// Missing links are reported with the same reason as a missing section.
		if (section is null || stirrups is null)
			return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));
		IReadOnlyList<IDesignCase> cases = ctx.ResistanceCases();
		if (cases.Count == 0)
			return ctx.MissingInput(NoUlsCombinationReason);

		// Once the concrete carries a combination's shear there is no design shear reinforcement
		// there for EC2 6.2.3(8) to be intensified above; the scope's flag records it.
		var scope = new LinksNearASupportScope
		{
			basis = basis,
			actions = basis.UlsActionsFor(section),
			gates = ShearGatesFor(basis),
			section = section,
			units = PerMetreUnits.For(basis.Project.IsSlab),
			stirrups = stirrups,
			linksInTheCentralZone = linksInTheCentralZone,
		};
		var nearest = CheckRunner<SectionCheckInput, IDesignCase>.Rank<LinksNearASupportResult>(ctx, cases, scope.Check, GoverningPick.FirstEvaluated, ct);
		bool theConcreteCarries = scope.theConcreteCarries;

		if (!nearest.HasValue)

			// When the concrete carries the combination's shear there is no design shear reinforcement
			// there for EC2 6.2.3(8) to be intensified above, so the row gives the concrete's own reason
			return ctx.NothingToCheck(theConcreteCarries ?
				"The concrete carries the shear, so no design shear reinforcement is required and 6.2.3(8) does not apply, EC2 6.2.1(3)." :
					"No marked point load near a support adds to the shear on this side of the section.");
		// The row takes the utilisation, the case and the result, and routes by the result's own
		// route.
		return ctx.Row(nearest.Value.Item2, nearest.Value.Item1.Name, nearest.Value.Item1.Id, nearest.Value.Item3, nearest.Value.Item3.Route);
	}

	/// <summary>
	/// EC2 8.2.3(8): the longitudinal chord adequacy check of the section.
	/// </summary>
	internal static DesignCheckResult CalculateLongitudinalChordAdequacyCheck(SectionCheckInput basis, RichResultsBuilder rich, CancellationToken ct) => ChordAdequacy(basis, rich, false, ct);

	/// <summary>
	/// The chord adequacy check along a member: run for a topped section, otherwise only where the
	/// member has links and a combination carries a tensile shift diagram.
	/// </summary>
	private static DesignCheckResult MemberChordAdequacy(SectionCheckInput basis, RichResultsBuilder rich, CancellationToken ct)
	{
		if (basis.Project.Topping is not null)
			return ChordAdequacy(basis, rich, false, ct);

		// Callers receive null here rather than a row when the member has no links or no tensile
		// shift diagram.
		if (basis.Project.StirrupsY.Value is null || !basis.LoadCases.Any(lc => lc.TensileShift.Diagram is not null))
			return null!;
		return ChordAdequacy(basis, rich, true, ct);
	}

	private static DesignCheckResult ChordAdequacy(SectionCheckInput basis, RichResultsBuilder rich, bool alongTheMember, CancellationToken ct)
	{
		ProjectFacts facts = basis.Project;
		Eurocode2DesignCode designCode = basis.DesignCode;
		var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.UlsLongitudinalChordAdequacy);
		// The ranking's state lives on the scope, whose Evaluate evaluates one case.
		var scope = new MemberShearScope
		{
			alongTheMember = alongTheMember,
			memberType = facts.MemberType,
			ctx = ctx,
			section = basis.Section!,
			minimumEccentricityMode = facts.MinimumEccentricity,
			designCode = designCode,
			basis = basis,
			ct = ct,
		};
		// The check is opt-in for the project; a member's own run takes it along the member.
		bool inScope = facts.EvaluateLongitudinalChordAdequacy || alongTheMember;

		// Torsion in any case brings the check into scope even when the project leaves it off.
		bool torsionControls = ctx.ResistanceCases().Any(scope.CarriesTorsion);

		if (!inScope && !torsionControls)
			return Off();

		ConcreteSection? section = basis.Section;
		if (section is null)
			return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

		IReadOnlyList<IDesignCase> cases = ctx.ResistanceCases();
		var gates = GatesFor(basis);
		scope.gates = gates;
		// Torsion needs the sub-section geometry, so without it the row reports the check as not
		// implemented.
		if (torsionControls && gates.TorsionGeometry is null)
			return ctx.NotImplemented(TorsionCheckCopy.NoSubSectionDecomposition(basis.DesignCode.Version.TorsionClauses));

		List<IDesignCase> drivers = torsionControls ? cases.Where(scope.DemandsTorsion).ToList() : new List<IDesignCase>();
		HashSet<Guid> torqueCaseIds = drivers.Select(lc => lc.Id).ToHashSet();
		if (!inScope && drivers.Count == 0)
			return Off();

		bool prestressed = basis.Prestress is not null;
		if (!prestressed && !facts.HasReinforcement)
			return ctx.MissingInput(NoReinforcementReason);

		if (cases.Count == 0)
			return ctx.MissingInput(NoUlsCombinationReason);

		var baseShearOpts = gates.ShearOptionsY;
		PerMetreUnits units = PerMetreUnits.For(facts.IsSlab);
		Eurocode2.ShearStrength.ProvidedShearReinforcement? stirrups = facts.StirrupsY.Value;
		bool offPeak = false;
		var grossGeom = gates.ShearGeometry(Eurocode2.ShearStrength.ShearAxis.Vy);

		if (inScope)
		{
			UnitsNet.Force vertical = UnitsNet.Force.FromKilonewtons(cases.Max(scope.ShearMagnitude));
			Eurocode2.ShearStrength.ShearDesignResult gate = designCode.CheckShearDesign(section, vertical, grossGeom, baseShearOpts with {ProvidedStirrups = stirrups});
			// The chord is only checked through the truss when the shear capacity counts provided
			// links.
			offPeak = gate.Capacity.HasProvidedStirrups;

			if (!offPeak && drivers.Count == 0)
				return ctx.NotImplemented("This check is not implemented for sections without shear reinforcement, where the chord tension follows the $a_l = d$ shift rule (EC2 §9.2.1.3(2)) and is larger than the truss-model value.");
		}

		// Without provided links only the torsion cases are checked. With them every resistance
		// case is.
		IReadOnlyList<IDesignCase> corners;
		if (!offPeak)
		{
			corners = drivers;
		}
		else
		{ corners = cases; }

		// The peaking case carries no vertical shear; say that directly rather than falling through
		// to a row that stops for an unrelated reason.
		if (offPeak && drivers.Count == 0 && !cases.Any(scope.CarriesShear))
			return ctx.NothingToCheck("Vertical shear is zero in every ULS combination, so the chord carries no additional tension.");
		// The remark is null with links. Otherwise it depends on whether the project opted in or
		// torsion alone brought the check in.
		string? tensionRemark = offPeak ? null : inScope ? ShearCheckCopy.ChordTorsionWithoutShearReinforcement(designCode.Version.TorsionClauses) : ShearCheckCopy.ChordTorsionAtPeakMoment(designCode.Version.TorsionClauses);
		var levers = new LeverArmTally<SectionCheckInput, IDesignCase>();
		HashSet<Guid> torsionAlone = new();
		HashSet<Guid> onPlane = new();
		HashSet<Guid> oppositeTheStrands = new();
		scope.prestressed = prestressed;
		scope.torqueCaseIds = torqueCaseIds;
		scope.levers = levers;
		scope.baseShearOpts = baseShearOpts;
		scope.stirrups = stirrups!;
		scope.grossGeom = grossGeom;
		scope.units = units;
		scope.oppositeTheStrands = oppositeTheStrands;
		scope.offPeak = offPeak;
		scope.onPlane = onPlane;
		scope.torsionAlone = torsionAlone;
		var governing = CheckRunner<SectionCheckInput, IDesignCase>.Rank<IPopupDesignResult>(ctx, corners, scope.Evaluate, GoverningPick.FirstEvaluated, ct);

		if (scope.beyondCapacity is { } beyondCapacity)
			return ctx.Row(new RowUtilization.Unbounded(new UnboundedCause.Stated("The design moment is beyond the bending resistance here, so the section has no lever arm and no chord force. Bending fails at this section.", null)), beyondCapacity.Name, beyondCapacity.Id, new Eurocode2.ShearStrength.ChordBeyondBendingCapacityResult(), tensionRemark, null, null, false, "The design moment is beyond the bending resistance here, so the section has no lever arm and no chord force. Bending fails at this section.");
		// When nothing ranks and nothing is withheld, the check is stated not to apply instead of
		// giving an empty row.
		if (!governing.HasValue && !levers.HasWithheld)
			return ctx.NothingToCheck("No tension chord under any combination.");

		Guid? governingId = governing.HasValue ? governing.Value.Item1.Id : null;
		string? torsionAloneRemark = governingId is { } aloneId && torsionAlone.Contains(aloneId) ? ShearCheckCopy.ChordTorsionAlone(designCode.Version.TorsionReinforcement) : null;
		string? strandsRemark = oppositeTheStrands.Count == 0 ? null : ShearCheckCopy.ChordOppositeTheStrands(designCode.Version.TorsionClauses);
		string? route;
		if (governingId is { } planeId && onPlane.Contains(planeId))
			route = LeverCaveats.Join(tensionRemark, "Checked on the strain plane (EN 1992-1-1:2023 8.2.3(8)); $\\eta$ covers the compression chord (Eq. 8.52) as well as the tension chord.");
		else if (!alongTheMember || !governingId.HasValue || torsionAlone.Contains(governingId.Value))
			route = tensionRemark;
		else
			route = LeverCaveats.Join(tensionRemark, "Resistance is the yield of the chord bars, $A_{sl} \\cdot f_{yd}$; their anchorage is the engineer's to verify.");

		// The compression-chord note is added only when the tally does not withhold the governing
		// pick.
		if (governing is { } pick && pick.Item3 is Eurocode2.ShearStrength.LongitudinalChordAdequacyResult chordResult && chordResult.CompressionChordGoverns && levers.Decide((pick.Item1, pick.Item2)) is not LeverArmVerdict<IDesignCase>.Withheld)
			ctx = ctx.WhereTheCompressionChordGoverns();

		return levers.Row(ctx, governing, LeverCaveats.Join(route, strandsRemark), torsionAloneRemark);

		// Off is a plain result row with a remark, not a refusal.
		DesignCheckResult Off() => scope.SwitchedOff();
	}

	/// <summary>
	/// EC2 7.1(2): the largest tensile stress any check stage's section states, checked against the
	/// concrete's tensile strength.
	/// </summary>
	internal static DesignCheckResult MemberCrackedState(SectionCheckInput basis, RichResultsBuilder rich, string face, double largestTensileStress_MPa, Expr tensileStrength, string caveat, string detailNote) => CrackedStateRow(basis, rich, face, Expr.Step("σ_ct,max", new Const(largestTensileStress_MPa, null), "Largest concrete tensile stress in the stage", UnitConversion.Megapascals) with {EurocodeRef = "EC2 7.1(2)"}, tensileStrength, caveat, detailNote);
}
