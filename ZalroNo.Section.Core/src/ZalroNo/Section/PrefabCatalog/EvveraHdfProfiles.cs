using System.Collections.Immutable;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// The Evvera hollow-core cross cuts published in the manufacturer's handbook.
/// </summary>
internal static class EvveraHdfProfiles
{
	/// <summary>The manufacturer every profile here carries.</summary>
	internal const string Manufacturer = "Evvera Betongelement AB";

	/// <summary>
	/// Every profile here carries this one grade. The MHD/F23 shear finding quotes its figures at
	/// C50/60, so a different grade would leave that text out of step.
	/// </summary>
	const string ConcreteGrade = "C50/60";

	/// <summary>
	/// Every profile here is recorded as made at this plant.
	/// </summary>
	const string Kristianstad = "Kristianstad";

	/// <summary>
	/// The element width printed beside the section outline.
	/// </summary>
	const double ElementWidthInBrackets_mm = 1194;

	/// <summary>
	/// The id comes from the drawing alone, so "HD_F20-B" becomes "evvera-hd-f20-b". Drawings that
	/// differ only in case, or in '_' against '-', would get the same id, so every drawing in All
	/// must stay distinct under this mapping.
	/// </summary>
	internal static string IdOf(string drawing)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(drawing);
		return "evvera-" + drawing.Replace('_', '-').ToLowerInvariant();
	}

	/// <summary>
	/// Evvera's printed strand placement limits (handbook §7.2).
	/// </summary>
	static StrandPlacementLimits Placement =>
		new()
		{
			StandardStrandCover_mm = 30,
			MaximumStrandCover_mm = 40,
			Citation = "Evvera Prefab Handbok §7.2",
		};

	/// <summary>A published section's property sheet, converted from metres to millimetres.</summary>
	static PublishedSectionProperties PropertySheet(
		double area_m2, double iy_m4, double iz_m4, double cog_m) =>
		new()
		{
			Area_mm2 = area_m2 * 1e6,
			SecondMomentOfArea_mm4 = iy_m4 * 1e12,
			SecondMomentAboutY_mm4 = iz_m4 * 1e12,
			CentroidFromBottom_mm = cog_m * 1e3,
		};

	/// <param name="captionedArea_m2">
	/// The area the section drawing prints in its caption.
	/// </param>
	/// <param name="disagreement">
	/// Where what is printed can be read two ways, the finding and which
	/// reading governs.
	/// </param>
	/// <param name="shearMethodDisagreement">
	/// A finding about the handbook's shear figure for this unit, see
	/// <see cref="PublishedShearMethodDisagreement"/>.
	/// </param>
	static HollowCoreProfile Profile(
		string drawing,
		string designation,
		string handbookSection,
		double captionedArea_m2,
		double unjointed,
		double jointed,
		double? groutedChannel,
		PublishedSectionProperties? sheet,
		PublishedPropertyDisagreement? disagreement = null,
		PublishedShearMethodDisagreement? shearMethodDisagreement = null,
		ImmutableArray<string> alternativeDesignations = default) => new()
		{
			Id = IdOf(drawing),
			Designation = designation,
			AlternativeDesignations = alternativeDesignations.IsDefault ? [] : alternativeDesignations,
			Manufacturer = Manufacturer,
			Plant = Kristianstad,
			Country = ProfileCountry.Sweden,
			ConcreteGrade = ConcreteGrade,
			Drawing = drawing,
			// Printed beside the outline
			CastWidth = new CastWidth.PrintedBesideTheModule(ElementWidthInBrackets_mm),
			DrawingNumber = null,
			StrandPlacementLimits = Placement,
			SectionDrawingCaptionArea_mm2 = captionedArea_m2 * 1e6,
			PublishedProperties = sheet,
			PublishedPropertyDisagreement = disagreement,
			PublishedShearMethodDisagreement = shearMethodDisagreement,
			PublishedCapacities = EvveraPublishedCapacities.For(drawing),
			PublishedCapacityPremises = EvveraPublishedCapacities.Premises,
			// Printed beside the section, per unit
			PublishedSelfWeight = new()
			{
				Bare = new PublishedPerSquareMetre.InKilograms(unjointed),
				Basis = PublishedSelfWeightBasis.ObtainedByWeighing,
				Citation = WeightCitation,
				NormalisedOverModuleWidth_mm = null,
				Jointed = new PublishedPerSquareMetre.InKilograms(jointed),
				GroutedChannelPerMetre_kg = groutedChannel,
			},
			Offering = ProfileOffering.Offered,
			Source = new ProfileSource.SuppliedDrawing
			{
				Publisher = Manufacturer,
				Document = $"Evvera Prefab Handbok §{handbookSection}, 2025-10-31, "
					+ $"and drawing {SectionDrawingFile}",
				Sender = null,
				ReceivedOn = Received,
			},
		};

	/// <summary>
	/// The section drawing the handbook's sections are cited together with.
	/// </summary>
	const string SectionDrawingFile = "HDF TVÄRSNITT.dwg";

	/// <summary>
	/// The source of the published section weights.
	/// </summary>
	const string WeightCitation =
		"Evvera Prefab Handbok §7.4";

	/// <summary>
	/// Every profile's source carries this same receipt day, whatever handbook section it cites.
	/// </summary>
	static readonly DateOnly Received = new(2026, 08, 18);

	/// <summary>
	/// The Evvera cross cuts the handbook publishes in its Section 7.10.
	/// </summary>
	internal static ImmutableArray<HollowCoreProfile> All { get; } = [
		Profile(
			"HD_F20",
			"HD/F20",
			"7.10.1",
			captionedArea_m2: 0.116,
			unjointed: 261,
			jointed: 273,
			groutedChannel: 47,
			sheet: PropertySheet(0.1155, 0.5991e-3, 0.14e-1, 0.103),
			disagreement: new()
			{
				Finding =
					"Its sheet prints 0.1155 m² and the caption under its own section drawing prints 0.116 "
					+ "m² - the two agree within 0.4 % - while the drawing's outline bounds 0.111307 m², 3.6 % "
					+ "under both. The drawn geometry governs (Dana, 2026-09-23): our trace reproduces every "
					+ "dimension §7.10.1 prints, the smaller area is the safe side for a resistance, and no "
					+ "reply from Evvera would change a produced number. Ruled in "
					+ ".scratch/prefab-section-library/done/100-evvera-hd-f20-published-area-disagrees-with-our-trace.md",
			}),
		Profile(
			"HD_F20-B",
			"HD/F20-B",
			"7.10.2",
			captionedArea_m2: 0.161,
			unjointed: 342,
			jointed: 354,
			groutedChannel: 30,
			sheet: PropertySheet(0.1596, 0.7045e-3, 0.01876, 0.103)),
		Profile(
			"HD_F23",
			"HD/F23",
			"7.10.3",
			captionedArea_m2: 0.147,
			unjointed: 307,
			jointed: 320,
			groutedChannel: 50,
			sheet: null),
		Profile(
			"HD_F27",
			"HD/F27",
			"7.10.4",
			captionedArea_m2: 0.176,
			unjointed: 367,
			jointed: 382,
			groutedChannel: 65,
			sheet: PropertySheet(0.1733, 0.1519e-2, 0.2097e-1, 0.132),
			alternativeDesignations: ImmutableArray.Create("HD/F 120/27")),
		Profile(
			"HD_F27-B",
			"HD/F27-B",
			"7.10.5",
			captionedArea_m2: 0.216,
			unjointed: 458,
			jointed: 473,
			groutedChannel: 48,
			sheet: PropertySheet(0.2135, 0.1667e-2, 0.2519e-1, 0.132)),
		Profile(
			"HD_F32",
			"HD/F32",
			"7.10.6",
			captionedArea_m2: 0.189,
			unjointed: 378,
			jointed: 396,
			groutedChannel: 91,
			sheet: PropertySheet(0.1915, 0.2457e-2, 0.2401e-1, 0.157)),
		Profile(
			"HD_F38",
			"HD/F38",
			"7.10.7",
			captionedArea_m2: 0.215,
			unjointed: 458,
			jointed: 486,
			groutedChannel: 138,
			sheet: PropertySheet(0.2152, 0.3916e-2, 0.2692e-1, 0.189)),
		Profile(
			"MHD_F23",
			"MHD/F23",
			"7.10.8",
			captionedArea_m2: 0.269,
			unjointed: 560,
			jointed: 574,
			groutedChannel: null,
			sheet: null,
			shearMethodDisagreement: new()
			{
				Finding =
					"§7.11.8 prints V_u = 181 kN, and Eq. 6.4 cannot return a figure that small for this unit. "
					+ "Its solid outline gives I·b_w/S = 180 275 mm² - b_w is the whole 1174 mm width at the "
					+ "centroidal axis, there being no core - so at α_l = 0, where no prestress has transferred "
					+ "and Eq. 6.4 is at its lowest, the clause still returns 345 kN at the C50/60 the row is "
					+ "computed at. 181 kN is 52 % of that floor, and α_l only ever adds. Where it does sit is "
					+ "inside the flexural-shear arm of the same clause - Eq. 6.2a returns 224 kN for this unit, "
					+ "and its v_min floor 158 kN - which is the arm that governs a section with no web to fail "
					+ "in shear tension. So the two are not the same calculation, and their V_u is reported "
					+ "beside ours rather than checked against it. Their seven cored units are unaffected: each "
					+ "sits inside the band Eq. 6.4 allows between α_l = 0 and α_l = 1.",
			}),
	];
}
