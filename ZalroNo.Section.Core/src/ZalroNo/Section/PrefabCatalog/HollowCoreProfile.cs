using System;
using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// One prefabricated hollow-core floor-slab module, as the producer publishes it.
/// </summary>
public sealed record HollowCoreProfile
{
	/// <summary>
	/// Initializes a new instance of the <see cref="HollowCoreProfile"/> class.
	/// </summary>
	public HollowCoreProfile()
	{
	}

	/// <summary>
	/// The catalog's finders match this ordinally, so case and spacing must be exact.
	/// </summary>
	public required string Id { get; init; }

	public required string Designation { get; init; }

	/// <summary>
	/// Further designations the catalog also answers to for this profile.
	/// </summary>
	public required ImmutableArray<string> AlternativeDesignations { get; init; }

	public required string Manufacturer { get; init; }

	public required string Plant { get; init; }

	public required ProfileCountry Country { get; init; }

	public required ProfileSource Source { get; init; }

	/// <summary>
	/// IsOffered here decides membership in HollowCoreProfileCatalog.Offered.
	/// </summary>
	public required ProfileOffering Offering { get; init; }

	/// <summary>
	/// How this designation's published drawing changed between catalog revisions, oldest first;
	/// empty for most.
	/// </summary>
	public ImmutableArray<ProfileGeometryChange> GeometryChanges { get; init; } =
		ImmutableArray<ProfileGeometryChange>.Empty;

	/// <summary>
	/// The concrete grade the module is cast in.
	/// </summary>
	public required string ConcreteGrade { get; init; }

	/// <summary>
	/// The key of the traced cross-section drawing this module is quoted against.
	/// </summary>
	public required string Drawing { get; init; }

	/// <summary>
	/// What the catalog prints for the self-weight.
	/// </summary>
	public required PublishedSelfWeight PublishedSelfWeight { get; init; }

	/// <summary>
	/// The producer's own figures for area, second moment and centroid, or
	/// <see langword="null"/> where the producer does not publish them.
	/// </summary>
	public PublishedSectionProperties? PublishedProperties { get; init; }

	/// <summary>
	/// The recorded reason our traced geometry does not reproduce <see cref="PublishedProperties"/>,
	/// or <see langword="null"/> where there is none.
	/// </summary>
	public PublishedPropertyDisagreement? PublishedPropertyDisagreement { get; init; }

	/// <summary>
	/// The recorded reason our input does not reproduce
	/// <see cref="PublishedCapacities"/>' governing column, or <see langword="null"/> where there
	/// is none.
	/// </summary>
	public PublishedShearMethodDisagreement? PublishedShearMethodDisagreement { get; init; }

	/// <summary>
	/// The publisher's own statement of where prestressing strand may be placed.
	/// </summary>
	public required StrandPlacementLimits StrandPlacementLimits { get; init; }

	/// <summary>
	/// The cross-sectional area the publisher states for this module in its section
	/// drawing, or <see langword="null"/> where the drawing reports none.
	/// </summary>
	public required double? SectionDrawingCaptionArea_mm2 { get; init; }

	/// <summary>
	/// The publisher's own shear and moment entries, one per pattern it tabulates, or empty where
	/// the publisher tabulates none.
	/// </summary>
	public required ImmutableArray<PublishedCapacity> PublishedCapacities { get; init; }

	/// <summary>
	/// The conditions under which a profile's <see cref="PublishedCapacities"/> hold, or
	/// <see langword="null"/> where the profile publishes none.
	/// </summary>
	public required PublishedCapacityPremises? PublishedCapacityPremises { get; init; }

	/// <summary>
	/// The publisher's own shear and moment entry for one pattern, by its name, or
	/// <see langword="null"/> where the profile does not tabulate that pattern.
	/// </summary>
	public PublishedCapacity? PublishedCapacityFor(string patternName) =>
		PublishedCapacities.SingleOrDefault(c => string.Equals(c.PatternName, patternName, StringComparison.Ordinal));

	/// <summary>
	/// Looked up from Drawing on every read. Width, depth and net area all come from this boundary.
	/// </summary>
	public TracedProfileBoundary Boundary => TracedProfileBoundaries.For(Drawing);

	/// <summary>
	/// Kept apart from Drawing: the boundary and strand-ladder lookups key on Drawing, never on
	/// this.
	/// </summary>
	public required string DrawingNumber { get; init; }

	/// <summary>
	/// Taken from the traced drawing, not from a stored figure, so it can differ from the printed
	/// width. For example, 1200 drawn and 1196 printed gives an offset of 4.
	/// </summary>
	public double ModuleWidth_mm => Boundary.OverallWidth_mm;

	/// <summary>
	/// What <see cref="ModuleWidth_mm"/> means as a built width.
	/// </summary>
	public required CastWidth CastWidth { get; init; }

	/// <summary>
	/// How far the module's drawn width runs past the width printed beside it; zero where the
	/// module is cast as drawn.
	/// </summary>
	public double NominalToRealWidthOffset_mm =>
		CastWidth switch
		{
			CastWidth.AsDrawn => 0.0,
			CastWidth.PrintedBesideTheModule printed =>
				ModuleWidth_mm - printed.Width_mm,
		};

	/// <summary>
	/// Without a published normalised width, the module width stands in for it, so the allowance is
	/// zero. For example, a width normalised over 1200 mm beside a traced 1196 mm gives 4 mm.
	/// </summary>
	public double JointAllowance_mm =>
		// Clamped at zero: a figure below the real width must not report a negative joint.
		Math.Max(0.0, (PublishedSelfWeight?.NormalisedOverModuleWidth_mm ?? ModuleWidth_mm) - ModuleWidth_mm);

	/// <summary>Overall depth of the traced boundary.</summary>
	public double OverallDepth_mm => Boundary.OverallDepth_mm;

	/// <summary>
	/// The published strand ladder for the module's drawing.
	/// </summary>
	public ProfileStrandLadder StrandLadder => PublishedStrandLadders.For(Drawing);

	/// <summary>
	/// Built fresh on each read from the traced net area and width, with the published figure
	/// carried beside it for comparison.
	/// </summary>
	public ProfileSelfWeight SelfWeight =>
		new()
		{
			ConcreteArea_mm2 = Boundary.NetArea_mm2,
			ModuleWidth_mm = ModuleWidth_mm,
			Published = PublishedSelfWeight,
		};

	/// <summary>
	/// Computed on every read, so an unanswered combination throws when the property is read. Only
	/// the first Basis case counts as weighed; the other two share one answer. With properties
	/// present, a recorded disagreement downgrades the answer to "reported", and capacities are
	/// named only when there is no disagreement. Combinations with no fitting answer throw rather
	/// than borrow one that claims a check that was never made.
	/// </summary>
	public ProfileVerification Verification =>
		(PublishedSelfWeight, PublishedProperties) switch
		{
			(null, null) => ProfileVerification.TracedGeometry,
			(null, not null) => throw new InvalidOperationException(
				$"Profile {Id} publishes section properties but no self-weight. "
				+ $"{nameof(ProfileVerification)} has no answer for that combination: add one that "
				+ "states what was checked, rather than reusing an answer that claims a self-weight "
				+ "check this profile cannot carry."),
			(not null, null) => PublishedSelfWeight.Basis.Match(
				() => ProfileVerification.TracedGeometryAndWeighedSelfWeight,
				() => ProfileVerification.TracedGeometryAndSelfWeight,
				() => ProfileVerification.TracedGeometryAndSelfWeight),
			(not null, not null) => PublishedSelfWeight.Basis.Match(
				() => PublishedPropertyDisagreement is null
					? (PublishedCapacities.IsEmpty
						? ProfileVerification.TracedGeometryWeighedSelfWeightAndPublishedProperties
						: ProfileVerification.TracedGeometryWeighedSelfWeightPublishedPropertiesAndCapacities)
					: ProfileVerification.TracedGeometryWeighedSelfWeightAndReportedProperties,
				DerivedSelfWeightBesideProperties,
				DerivedSelfWeightBesideProperties),
		};

	/// <summary>
	/// The verification answer for a profile that publishes section properties beside a
	/// self-weight the producer did not weigh.
	/// </summary>
	private ProfileVerification DerivedSelfWeightBesideProperties() =>
		(PublishedPropertyDisagreement, PublishedCapacities.IsEmpty) switch
		{
			(null, true) =>
				ProfileVerification.TracedGeometrySelfWeightAndPublishedProperties,
			(not null, _) => throw new InvalidOperationException(
				$"Profile {Id} is excused from the published-property comparison beside a self-weight "
				+ $"the producer did not weigh. {nameof(ProfileVerification)} has no answer for that "
				+ "combination: add one that says the properties are reported beside ours rather "
				+ "than reusing an answer that claims the check this profile was excused from."),
			(_, false) => throw new InvalidOperationException(
				$"Profile {Id} publishes section properties and a capacity table beside a self-weight "
				+ $"the producer did not weigh. {nameof(ProfileVerification)} has no answer for that "
				+ "combination: add one that states what was checked, rather than reusing an answer "
				+ "that hides the capacity check this profile passes or claims a density check its "
				+ "self-weight cannot carry."),
		};
}
