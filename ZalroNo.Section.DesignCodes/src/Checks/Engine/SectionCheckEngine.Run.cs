using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The section checks, read off one bundled <see cref="SectionCheckInput"/> and returned as
/// <see cref="DesignCheckResult"/>s.
/// </summary>
public static partial class SectionCheckEngine
{
	/// <summary>
	/// The effective <b>max crack width</b> a service check measures against, selected from the check's mode.
	/// A <b>manual</b> exposure is taken at the width the user states; an automatic one is read off the
	/// national annex. Null where neither gives a value. <paramref name="covers"/> is the cover reading the
	/// cover factor is taken from.
	/// </summary>
	internal static AllowableCrackWidth? GetEffectiveMaxCrackWidth(
		ExposureReading ecParams, IEurocode2NationalAnnex nationalAnnex, CrackWidthCoverReading covers)
	{
		// A manual exposure never consults the national annex, so it gives null when the user
		// states no width, even if the annex's table has a value for the class.
		if (!ecParams.IsAutomatic)
			return ManualCrackWidth(ecParams);

		return AutomaticMaxCrackWidth(ecParams, nationalAnnex, covers);
	}

	/// <summary>
	/// The crack-width requirement a bonded-tendon member's SLS document is answered under
	/// <i>(BS EN 1992-1-1:2004+NA, 7.3.1(7), Table NA.7.1N)</i>: a value that may govern the <i>Crack Width</i>
	/// check, one whose only published case is the decompression rule, or none.
	/// </summary>
	internal static ExposureCrackWidthRequirement AutomaticCrackWidthRequirement(
		ProjectFacts project, IEurocode2NationalAnnex nationalAnnex)
	{
		// Both crack-width variants answer with their own table width, so a row that also names
		// decompression still yields a Limit here. Only a pure Decompression row hands the
		// requirement to the decompression check.
		return BondedCrackControl(project, nationalAnnex) switch
		{
			// Table NA.7.1N "2. bonded tendons": the crack-width limit of the row.
			BondedPrestressCrackControl.CrackWidthLimit limited =>
				new ExposureCrackWidthRequirement.Limit(BondedTableCrackWidth(project, nationalAnnex, limited.WMax)),
			BondedPrestressCrackControl.CrackWidthLimitAndDecompression split =>
				new ExposureCrackWidthRequirement.Limit(BondedTableCrackWidth(project, nationalAnnex, split.WMax)),
			BondedPrestressCrackControl.Decompression decompression =>
				new ExposureCrackWidthRequirement.DecompressionGoverns(decompression.Requirement),
			// No bonded-prestress crack control: the exposure table's max crack width, if it has one.
			null => AutomaticMaxCrackWidth(project.Exposure, nationalAnnex, project.CrackWidthCovers.Value)
				is { } required
					? new ExposureCrackWidthRequirement.Limit(required)
					: ExposureCrackWidthRequirement.NoRequirement.Instance,
		};
	}

	/// <summary>
	/// The automatic max crack width from the exposure class, read off the supplied national annex's Table
	/// NA.7.1N and brought to the cover's tolerance band where the product scales
	/// (<i>Table NA.7.1N note 3; (7.8b)</i>). Empty where the annex has no value for the exposure class.
	/// </summary>
	private static AllowableCrackWidth? AutomaticMaxCrackWidth(
		ExposureReading ecParams, IEurocode2NationalAnnex nationalAnnex, CrackWidthCoverReading covers)
	{
		// Null when the annex has no width for this exposure class and durability pair, so the
		// caller reports no requirement rather than a zero limit.
		if (nationalAnnex.GetMaxCrackWidth(ecParams.ExposureClass, ecParams.Durability) is not { } tableWidth)
			return null;

		// The exposure-table path always reads the Main column; bonded-tendon rows supply their
		// own width through the same scaling.
		return TableCrackWidth(tableWidth, ecParams, nationalAnnex, covers, CrackWidthColumn.ReinforcedOrUnbonded);
	}

	/// <summary>The user's estimate for an open exposure assessment.</summary>
	private static AllowableCrackWidth? ManualCrackWidth(ExposureReading ecParams) =>
		ecParams.ManualMaxCrackWidth_mm is { } widthMm
			? new AllowableCrackWidth.Stated(Length.FromMillimeters(widthMm))
			: null;

	/// <summary>
	/// A value the exposure table read, with the <i>(NA.7.8b)</i> ratio <i>k<sub>c,cov</sub> = c<sub>nom</sub> /
	/// c<sub>min,dur</sub></i> applied where the product's tolerance band scales the width
	/// <i>(Table NA.7.1N note 3)</i> and the section's <i>c<sub>nom</sub></i> is read.
	/// </summary>
	private static AllowableCrackWidth TableCrackWidth(
		Length tableWidth, ExposureReading ecParams, IEurocode2NationalAnnex nationalAnnex,
		CrackWidthCoverReading covers, CrackWidthColumn column)
	{
		ExposureClass exposureClass = ecParams.ExposureClass;
		// Whether the width scales depends on the annex, the exposure class and the column
		// together. An annex without cover scaling never scales.
		bool scales = nationalAnnex.CrackWidthCoverScaling.Match(
			none: _ => false,
			coverRatio: r => r.Scales(exposureClass, column));
		// Without scaling the table width is used as it stands, whatever the cover reading says.
		if (!scales)
			return new AllowableCrackWidth.Stated(tableWidth);

		// Only measured covers give a real k_c,cov. No steel, or steel lacking cover, keeps the
		// table width at k_c,cov = 1 with a note saying why. For example, a 0.3 mm table width
		// stays 0.3 mm.
		return covers.Match(
			measured: m => AllowableCrackWidth.FromTable(
				tableWidth,
				nationalAnnex.MaxCrackWidthReference,
				nationalAnnex.GetCrackWidthCoverFactor(exposureClass, ecParams.Durability, m.Covers, column),
				"Table NA.7.1N value at $k_{c,cov} = 1$: the cover factor needs the tendons' "
				+ "$c_{min,dur}$ (Table NA.4.5N), not checked under "
				+ "this national annex."),
			noSteel: _ => new AllowableCrackWidth.AtUnitCoverFactor(
				tableWidth,
				"Table NA.7.1N value at $k_{c,cov} = 1$: no steel to read $c_{nom}$ from."),
			steelWithoutCover: _ => new AllowableCrackWidth.AtUnitCoverFactor(
				tableWidth,
				"Table NA.7.1N value at $k_{c,cov} = 1$: a bar, link or tendon has no concrete cover, so $k_{c,cov}$ is not determined and the Cover check fails."));
	}

	/// <summary>The refusal <paramref name="basis"/> carries, else <see cref="SectionUnavailableReason"/>.</summary>
	internal static MissingInputReason SectionUnavailableReasonFor(SectionCheckInput basis) =>
		basis.SectionRefusal ?? SectionUnavailableReason;

	/// <summary>
	/// Whether <paramref name="basis"/> was refused for a missing section or a missing catalog column.
	/// </summary>
	internal static bool CatalogLacksTheSection(SectionCheckInput basis) =>
		basis.SectionRefusal is { Gap: MissingInputGap.CatalogReference or MissingInputGap.StrandReference };

	/// <summary>
	/// While <paramref name="basis"/> lacks its catalog section, re-types the rows that passed, warned or failed
	/// to N/A (incomplete) under the refusal's caveat and gap; all other rows are kept as they are.
	/// </summary>
	internal static List<DesignCheckResult> WithheldWhileTheCatalogLacksTheSection(
		SectionCheckInput basis, IEnumerable<DesignCheckResult> results)
	{
		// When nothing is withheld, the rows are still copied into a new list, so the caller
		// always gets a list it owns.
		if (!CatalogLacksTheSection(basis))
			return results.ToList();

		// The null-forgiving read holds because CatalogLacksTheSection only passes when
		// SectionRefusal matched a non-null pattern.
		MissingInputReason reason = basis.SectionRefusal!;
		return results.Select(result =>
		{
			// Rows already N/A or not run keep their own status and reason; only rows whose
			// verdict rests on the missing section are withheld.
			if (result.Status is not (DesignCheckStatus.Pass or DesignCheckStatus.Warning or DesignCheckStatus.Fail))
				return result;
			// Check type, category, name, paragraph and activation are carried over so the
			// withheld row takes the place of the one it replaces.
			return DesignCheckResult.NotApplicable(
				result.CheckType, result.Category, result.DisplayName, result.Ec2Paragraph, result.IsActivated,
				NotRunKind.WaitingOnPageInput, reason.Caveat, missingInput: reason.Gap);
		}).ToList();
	}

	/// <summary>
	/// The reinforcement's k1 is always taken for bar surface here; the strand bond and the ρp,eff
	/// rule come from the input and the row.
	/// </summary>
	internal static CrackSpacingCoefficients CrackSpacing(
		SectionCheckInput basis, RhoPEffRule rowsRhoPEff)
	{
		return new CrackSpacingCoefficients(
			basis.DesignCode.Version,
			basis.DesignCode.NationalAnnex,
			basis.Project.ReinforcementBond,
			CrackSpacingK1.BarSurface,
			basis.StrandBond,
			rowsRhoPEff);
	}

	/// <summary>
	/// Called only where test-evidence latitude is granted, so a missing record is treated as an
	/// inconsistent input and throws.
	/// </summary>
	internal static ProducersEvidence TestEvidence(SectionCheckInput basis) =>
		basis.Project.TestEvidence
		?? throw new InvalidOperationException(
			"Test-evidence latitude was granted with no producer's evidence to describe.");


	// ===================================================================================================================
	//  Run* — the whole member's rows, one bundle in, the rows out.
	// ===================================================================================================================

	internal static IReadOnlyList<DesignCheckResult> Run(
		SectionCheckInput input, StageContext? stage, RichResultsBuilder rich,
		CancellationToken ct)
	{
		List<DesignCheckResult> results = [.. RunService(input, stage, rich, ct)];
		// The ultimate and fire rows follow the service rows, so a caller reading the list sees
		// service rows first.
		if (ChecksUltimateAndFire(stage!))
			results.AddRange(RunUltimateAndFire(input, rich, ct));
		return results;
	}

	/// <summary>
	/// The service-side rows: at Transfer the prestress transfer, jacking and initial-force rows (and the spalling
	/// row for a pretensioned hollow-core plank); at Transient the service stress rows; at PersistentControl the
	/// service stress rows, then decompression, crack width, minimum crack-control reinforcement and brittle
	/// tendon failure where they apply.
	/// </summary>
	internal static IReadOnlyList<DesignCheckResult> RunService(
		SectionCheckInput input, StageContext? stage, RichResultsBuilder rich,
		CancellationToken ct)
	{
		var results = new List<DesignCheckResult>();

		// Transfer: the prestress rows wherever the section is prestressed.
		if (stage is StageContext.Transfer transfer && input.Prestress is { } prestressSection)
		{
			results.Add(CalculatePrestressTransferConcreteCheck(input, rich, prestressSection, transfer));
			results.Add(CalculatePrestressJackingCheck(input, rich, prestressSection));
			results.Add(CalculatePrestressInitialForceCheck(input, rich, prestressSection));

			// A pretensioned hollow-core plank adds the spalling row.
			if (prestressSection.Tendons.Tensioning is TendonTensioning.PreTensioned
				&& input.Project.Plank.Value is { } planks)
			{
				results.Add(CalculateHollowCoreSpallingCheck(input, rich, planks, prestressSection));
			}
		}

		if (stage is StageContext.Transient transient)
		{
			// At Transient the stage's own strength is used, and the characteristic-combination
			// concrete stress row is skipped.
			AddServiceStressRows(results, input, transient.Strength, rich, ct, characteristicConcrete: false);
		}
		else if (stage is StageContext.Persistent persistent)
		{
			// The 28-day strength of the concrete grade.
			AddServiceStressRows(results, input, TwentyEightDayStrength(input.ConcreteGrade), rich, ct, characteristicConcrete: true);

			// Decompression is added only for a prestressed section whose national annex gives a
			// decompression requirement at this stage.
			if (input.Prestress is { } bondedSection && DecompressionAt(input, stage) is { } requirement)
			{
				results.Add(CalculateDecompressionCheck(input, rich, bondedSection, requirement));
			}

			if (ChecksCrackWidth(stage))
			{
				results.Add(CalculateSlsCrackWidthCheck(input, rich, ct));
			}

			// The minimum crack-control steel row applies to a topped prestressed section or to
			// any beam.
			if ((input.Prestress is { Topping: not null }) || input.Project.MemberType == MemberType.Beam)
			{
				results.Add(CalculateSlsMinReinforcementCrackControlCheck(input, rich));
			}

			// Brittle tendon failure is checked only for a topped prestressed section, and only
			// under a code version that uses the reduced-area rule under the frequent moment.
			if (input.Prestress is { Topping: not null } prestressedTopped
				&& input.DesignCode.Version.BrittleFailureOfTendons is TendonFailureRule.ReducedTendonAreaUnderFrequentMoment)
			{
				results.Add(CalculatePrestressBrittleFailureCheck(input, rich, prestressedTopped, ct));
			}
		}

		return results;
	}

	/// <summary>
	/// The ultimate-side rows (<see cref="RunUltimate"/>'s) followed by the fire rows.
	/// </summary>
	internal static IReadOnlyList<DesignCheckResult> RunUltimateAndFire(
		SectionCheckInput input, RichResultsBuilder rich,
		CancellationToken ct)
	{
		var results = new List<DesignCheckResult>();
		AddUltimateAndFireRows(results, input, rich, ct);
		return results;
	}

	/// <summary>
	/// Whether this stage answers the ultimate-side and fire rows — PersistentControl only.
	/// </summary>
	internal static bool ChecksUltimateAndFire(StageContext stage) => stage switch
	{
		StageContext.Persistent => true,
		StageContext.Transfer or StageContext.Transient => false,
	};

	/// <summary>
	/// The ultimate-side rows: bending, the rows the links resist, the member chord row where there is one and,
	/// for a hollow-core plank, the web shear row (topped or not).
	/// </summary>
	internal static IReadOnlyList<DesignCheckResult> RunUltimate(SectionCheckInput input, RichResultsBuilder rich, CancellationToken ct)
	{
		var results = new List<DesignCheckResult>();
		AddUltimateRows(results, input, rich, ct);
		return results;
	}

	private static void AddUltimateAndFireRows(List<DesignCheckResult> results, SectionCheckInput input, RichResultsBuilder rich, CancellationToken ct)
	{
		AddUltimateRows(results, input, rich, ct);

		// Beams and composite beams take the fire checks without the compression-member rows; any other
		// member with a hollow-core plank takes the plank's fire rows per fire class.
		switch (input.Project.MemberType)
		{
			case MemberType.Beam or MemberType.CompositeBeam:
				// Rows of the compression-member kind are removed from a beam's fire checks.
				results.AddRange(CalculateFireChecks(input, rich, ct)
					.Where(row => !ReadsACompressionMember(row.CheckType)));
				break;
			default:
				// A member that is neither a beam nor a composite beam gets fire rows only when it
				// is a hollow-core plank; otherwise it has none.
				if (input.Project.Plank.Value is { } plank)
				{
					results.AddRange(FireRows(input, rich, HollowCoreSectionFireChecks,
						fireClass => HollowCoreSectionFireRows(input, rich, plank, fireClass, ct)));
				}

				break;
		}
	}

	private static void AddUltimateRows(List<DesignCheckResult> results, SectionCheckInput input,
		RichResultsBuilder rich, CancellationToken ct)
	{
		// The checks below read the input's memoised ULS actions, which are forgotten once they have run.
		try
		{
			// Bending comes first among the ultimate rows, ahead of shear and the other rows the
			// links resist.
			results.Add(CalculateBendingCheck(input, rich, new BendingRanking.ExactSolves(), ct));

			AddRowsTheLinksResist(results, input, rich, ct);

			if (MemberChordAdequacy(input, rich, ct) is { } chord)
			{
				results.Add(chord);
			}

			// The hollow-core web shear row, topped or not.
			if (input.Project.Plank.Value is { } plank)
			{
				results.Add(input.Project.Topping is null
					? CalculateHollowCoreWebShearCheck(input, rich, plank, ct)
					: CalculateHollowCoreToppedWebShearCheck(input, rich, plank, ct));
			}
		}
		finally
		{
			// Runs even when a check throws or is cancelled, so the memoised ULS actions never
			// outlive this call.
			input.ForgetUlsActions();
		}
	}

	/// <summary>
	/// The rows the links resist: the shear row; for a beam the torsion, torsion-links and shear-torsion
	/// interaction rows, plus the web-flange shear row where the member has flange shear panels and a
	/// web-flange junction; and with a topping the interface shear row. The input's ULS actions are forgotten
	/// afterwards.
	/// </summary>
	internal static IReadOnlyList<DesignCheckResult> RunRowsTheLinksResist(SectionCheckInput input, RichResultsBuilder rich, CancellationToken ct)
	{
		var results = new List<DesignCheckResult>();
		try
		{
			AddRowsTheLinksResist(results, input, rich, ct);
		}
		finally
		{
			// The same clean-up as AddUltimateRows, so this entry point also leaves no memoised
			// ULS actions behind.
			input.ForgetUlsActions();
		}

		return results;
	}

	private static void AddRowsTheLinksResist(List<DesignCheckResult> results, SectionCheckInput input,
		RichResultsBuilder rich, CancellationToken ct)
	{
		results.Add(CalculateShearCheck(input, rich, ct));

		if (input.Project.MemberType == MemberType.Beam)
		{
			results.Add(CalculateTorsionCheck(input, rich, ct));
			results.Add(CalculateTorsionLinksCheck(input, rich, ct));
			results.Add(CalculateShearTorsionInteractionCheck(input, rich, ct));

			// The web-flange shear row needs both flange shear panels and a web-flange junction;
			// either one alone adds nothing.
			if (input.MemberFlangeShearPanels is { } hookedFacePanelsFor
				&& HasWebFlangeJunction(input))
			{
				results.Add(CalculateMemberWebFlangeShear(input, rich, hookedFacePanelsFor, ct));
			}
		}

		// Only when a topping is present.
		if (input.Project.Topping is not null)
		{
			// The interface shear row applies to any member type with a topping, not only beams.
			results.Add(CalculateInterfaceShearCheck(input, rich, ct));
		}
	}

	private static void AddServiceStressRows(List<DesignCheckResult> results, SectionCheckInput input,
		ZalroNo.Section.DomainObjects.Expressions.Expr fck, RichResultsBuilder rich,
		CancellationToken ct, bool characteristicConcrete)
	{
		if (characteristicConcrete)
		{
			// Only the Persistent stage, which passes characteristic concrete, adds the
			// characteristic-combination stress row.
			results.Add(CalculateSlsConcreteStressCheck(input, fck, rich, ct));
		}

		results.Add(CalculateSlsConcreteStressQuasiPermanentCheck(input, fck, rich, ct));
		results.Add(CalculateSlsSteelStressCheck(input, rich, ct));

		// A prestressed section adds the tendon stress row.
		if (input.Prestress is { } prestressedSection)
		{
			results.Add(CalculateSlsPrestressTendonStressCheck(input, rich, prestressedSection, ct));
		}
	}

	/// <summary>
	/// The tensile steel for detailing: off the section's tensile bars and the pretensioned strands below its
	/// elastic centroid where a section is given (none when it has neither), else from the detailing's bar
	/// diameters beneath the cover and stirrup.
	/// </summary>
	private static FlexuralSteel? DetailingTensileReinforcement(
		ConcreteSection? section, ProjectFacts project, TendonReading? tendons,
		double sectionHeight, double cover_mm, double stirrupDiameter)
	{
		if (section is not null)
		{
			EffectiveDepthCalculator.TensileReinforcement? bars = EffectiveDepthCalculator.CalculateTensileBars(section);
			Length centroid = section.ElasticCentroid.Y;
			// Strands are treated as tensile when their centroid lies below the section's elastic
			// centroid.
			IReadOnlyList<CPGeom> strands = PretensionedStrands(section, tendons, strand => strand.Centroid.Y < centroid);
			// A section with neither tensile bars nor tensile strands gives no flexural steel for
			// detailing.
			if (bars is null && strands.Count == 0)
				return null;

			return FlexuralSteelOf(
				section,
				project,
				bars?.Pieces ?? Array.Empty<CPGeom>(),
				bars?.D.Millimeters ?? 0d,
				strands,
				tendons);
		}

		DetailingReading detailing = project.Detailing.Value;
		// The mean diameter of the listed bars, for example 12 and 16 mm giving 14 mm. The default
		// is used when none are listed.
		double barDiameter = detailing.Bars.Count > 0
			? detailing.Bars.Average(bar => bar.Diameter_mm)
			: detailing.DefaultBarDiameter_mm;
		// The tensile depth is measured to the bar axis. For example, 400 − 30 − 8 − 16/2 = 354
		// mm.
		double effectiveDepth = sectionHeight - cover_mm - stirrupDiameter - barDiameter / 2d;
		var tensionSteel = ProvidedSteelOf(Eurocode2.Detailing.ProvidedSteel.TensionPartition, project);
		return new FlexuralSteel(effectiveDepth, tensionSteel, tensionSteel);
	}

	/// <summary>The section's bonded strand geometries that <paramref name="inTension"/> selects, for pretensioned tendons only.</summary>
	private static IReadOnlyList<CPGeom> PretensionedStrands(
		ConcreteSection section, TendonReading? tendons, Func<CPGeom, bool> inTension)
	{
		// Post-tensioned or absent tendons contribute no strands here.
		if (tendons?.Tensioning is not TendonTensioning.PreTensioned)
			return [];

		return [.. section.BondedStrandGeometries.Select(strand => strand.Geom).Where(inTension)];
	}

	/// <summary>The decompression requirement at this <paramref name="stage"/> — <see langword="null"/> where none is checked.</summary>
	internal static ZalroNo.Section.DesignCodes.Eurocode2.Prestress.DecompressionRequirement? DecompressionAt(
		SectionCheckInput input, StageContext? stage) => stage switch
	{
		// Bonded tendons: the requirement the national annex gives for the member's exposure class.
		StageContext.Persistent => input.Project.CrackWidthMemberType
			is CrackWidthMemberType.PrestressedBondedTendons
			? ZalroNo.Section.DesignCodes.Eurocode2.Prestress.BondedPrestressCrackControl
				.DecompressionFor(input.DesignCode.NationalAnnex, input.Project.Exposure.ExposureClass)
			: null,
		StageContext.Transfer or StageContext.Transient => null,
	};

	/// <summary>Whether the Crack Width row is checked at this <paramref name="stage"/> — PersistentControl only.</summary>
	internal static bool ChecksCrackWidth(StageContext? stage) => stage switch
	{
		StageContext.Persistent => true,
		StageContext.Transfer or StageContext.Transient => false,
	};

	/// <summary>
	/// The member-level links detailing rows of a beam; none for any other member type.
	/// </summary>
	internal static IEnumerable<DesignCheckResult> LinksRowsOf(SectionCheckInput input, RichResultsBuilder rich) =>
		input.Project.MemberType != MemberType.Beam
			? []
			: CalculateDetailingChecks(input, rich).Where(row => row.CheckType == DesignCheckType.DetailingStirrups);

	/// <summary>
	/// The single member links row of a beam; none for any other member type.
	/// </summary>
	internal static IEnumerable<DesignCheckResult> TheLinksRowOf(SectionCheckInput input, RichResultsBuilder rich) =>
		input.Project.MemberType != MemberType.Beam
			? []
			: [MemberLinksRow(input, rich)];

	/// <summary>
	/// The once-per-member rows. Beam or composite beam: the detailing rows. Otherwise: the cover row and the
	/// tendon-spacing row, plus for a hollow-core member the fire-thickness row that governs across the
	/// cross-sections checked.
	/// </summary>
	internal static IReadOnlyList<DesignCheckResult> RunOncePerMember(SectionCheckInput input,
		IReadOnlyList<SectionCheckInput> crossSections, RichResultsBuilder rich)
	{
		// Beams and composite beams take only the detailing rows; the cover, tendon-spacing and
		// fire-thickness rows apply to other member types.
		if (input.Project.MemberType is MemberType.Beam or MemberType.CompositeBeam)
			return CalculateDetailingChecks(input, rich);

		List<DesignCheckResult> results = [CoverRow(input, rich)];

		TendonSpacingRow.AddTo(results, input, rich);

		if (input.Project.Plank.Value is not null)
		{
			// Each cross-section must be a plank and give exactly one fire-thickness row. The row
			// with the highest utilization across them is reported.
			results.Add(crossSections.Select(crossSection => crossSection.Project.Plank.Value is { } crossSectionPlank
				? HollowCoreFireThicknessRows(crossSection, rich, crossSectionPlank).Single()
				: throw new InvalidOperationException("Every cross-section of a hollow core member is a plank."))
				.MaxBy(row => row.Utilization)!);
		}

		return results;
	}
}
