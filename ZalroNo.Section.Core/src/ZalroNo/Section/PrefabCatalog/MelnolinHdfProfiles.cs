using System.Collections.Immutable;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// The twenty Melnolin hollow-core profiles received (13 Aug 2026), transcribed.
/// <para>
/// The self-weights are eleven drawings' figures and nine Norrtälje Handbok's, so the two must
/// stay apart.
/// </para>
/// </summary>
internal static class MelnolinHdfProfiles
{
    internal const string Manufacturer = "Heidelberg Materials Precast Melnolin";
    private const string ConcreteGrade = "C45/55";
    private const double NominalModuleWidth_mm = 1200;
    private const string Norrtalje = "Norrtälje";
    private const string Uddevalla = "Uddevalla";

    /// <summary>
    /// Only the Norrtälje branch cites this, with the plant name filled in.
    /// </summary>
    private static string KonstruktionsHandbok(string plant) => $"Melnolin Konstruktions- och projekteringshandbok, standardtvärsnitt HD/F {plant}";

    /// <summary>
    /// The size loses its leading "HD" and is lowercased, and the sheet loses "A.5." and has its
    /// dots turned to hyphens. So "A.5.2.3_HD200T" becomes "melnolin-hdf-200t-a5-2-3". Both prefixes
    /// are cut by length without being checked, so a shorter part throws. The sheet suffix keeps
    /// the two plants' drawings of one size apart.
    /// </summary>
    internal static string IdOf(string drawing)
    {
        string sheet = DrawingName.SheetNumber(drawing);
        string size = DrawingName.Size(drawing);
        return "melnolin-hdf-"
            + size["HD".Length..].ToLowerInvariant()
            + "-a5-"
            + sheet["A.5.".Length..].Replace('.', '-');
    }


    /// <summary>
    /// Only the drawing, designation, plant and the three weights vary. The grade, the 1200 mm
    /// module width over which weights are normalised, the empty capacities and the
    /// received-drawing source are the same for every profile.
    /// </summary>
    private static HollowCoreProfile Profile(string drawing, string designation, string plant, double selfWeight_kN_per_m2, double jointed_kN_per_m2, double? groutedChannel_kg_per_m)
    {
        // This is resolved before the profile is built, so an unknown plant throws while All is
        // initialised. It surfaces as a TypeInitializationException on the first use of this
        // class.
        var weight = WeightPublishedBy(plant, drawing);
        return new HollowCoreProfile
        {
            Id = IdOf(drawing),
            Designation = designation,
            AlternativeDesignations = ImmutableArray<string>.Empty,
            Manufacturer = Manufacturer,
            Plant = plant,
            Country = ProfileCountry.Sweden,
            ConcreteGrade = ConcreteGrade,
            Drawing = drawing,
            CastWidth = new CastWidth.AsDrawn(),
            DrawingNumber = DrawingName.SheetNumber(drawing),
            StrandPlacementLimits = null,
            SectionDrawingCaptionArea_mm2 = default,
            PublishedSelfWeight = new PublishedSelfWeight
            {
                Bare = new PublishedPerSquareMetre.InKilonewtons(selfWeight_kN_per_m2),
                Basis = weight.Basis,
                Citation = weight.Citation,
                NormalisedOverModuleWidth_mm = NominalModuleWidth_mm,
                Jointed = new PublishedPerSquareMetre.InKilonewtons(jointed_kN_per_m2),
                GroutedChannelPerMetre_kg = groutedChannel_kg_per_m,
            },
            PublishedCapacities = ImmutableArray<PublishedCapacity>.Empty,
            PublishedCapacityPremises = null,
            Offering = ProfileOffering.Offered,
            Source = new ProfileSource.SuppliedDrawing
            {
                Publisher = Manufacturer, Document = $"drawing {drawing}", Sender = "Alex Sample", ReceivedOn = new(2026, 8, 13),
            },
        };
    }

    /// <summary>
    /// The basis is derived from the plant rather than carried as a second literal beside it
    /// (2026-08-22): the Uddevalla figures are cited to their drawings, the Norrtälje ones to the
    /// handbook.
    /// </summary>
    private static (PublishedSelfWeightBasis Basis, string Citation) WeightPublishedBy(string plant, string drawing) => plant switch
    {
        Uddevalla => (PublishedSelfWeightBasis.StatedAsAWorstCase, $"drawing {drawing}"),
        Norrtalje => (PublishedSelfWeightBasis.NotStated, KonstruktionsHandbok(plant)),
        _ => throw new InvalidOperationException(
            $"Melnolin profile {drawing} names plant '{plant}', whose self-weight basis nobody has "
            + "stated. Read what that plant's own table says before giving it one of the other two "
            + "plants' answers."),
    };

    /// <summary>
    /// Plant strings are matched ordinally against the Uddevalla and Norrtalje constants, so
    /// "Norrtälje" must be spelt with the same ä. There are eleven Uddevalla rows, cited to their
    /// drawings, and nine Norrtälje rows, cited to the handbook. In every row the jointed figure
    /// exceeds the bare one. A null grouted-channel weight means none was recorded.
    /// </summary>
    internal static ImmutableArray<HollowCoreProfile> All { get; } = ImmutableArray.Create(
        Profile("A.5.11.1_HD150", "HD/f 150", "Uddevalla", 2.13, 2.30, 29.3),
        Profile("A.5.1.1_HD200", "HD/f 200", "Uddevalla", 2.55, 2.80, 55),
        Profile("A.5.1.3_HD200", "HD/f 200", "Norrtälje", 2.33, 3.00, 57),
        Profile("A.5.2.1_HD200T", "HD/f 200T", "Uddevalla", 3.60, 3.95, 43),
        Profile("A.5.2.3_HD200T", "HD/f 200T", "Norrtälje", 3.49, 3.70, 39.9),
        Profile("A.5.3.1_HD220", "HD/f 220", "Uddevalla", 3.10, 3.35, 55),
        Profile("A.5.4.1_HD265", "HD/f 265", "Uddevalla", 3.46, 3.75, 82),
        Profile("A.5.3.3_HD265", "HD/f 265", "Norrtälje", 3.39, 3.80, 83.7),
        Profile("A.5.4.3_HD265T", "HD/f 265T", "Norrtälje", 4.52, 4.65, 61),
        Profile("A.5.5.1_HD290", "HD/f 290", "Uddevalla", 4.07, 4.40, 84),
        Profile("A.5.6.1_HD320", "HD/f 320", "Uddevalla", 3.90, 4.25, 127),
        Profile("A.5.5.3_HD320", "HD/f 320", "Norrtälje", 3.80, 4.35, null),
        Profile("A.5.6.3_HD320T", "HD/f 320T", "Norrtälje", 4.31, 4.85, null),
        Profile("A.5.7.1_HD340", "HD/f 340", "Uddevalla", 4.41, 4.80, 127),
        Profile("A.5.8.1_HD380", "HD/f 380", "Uddevalla", 4.33, 4.70, null),
        Profile("A.5.7.3_HD380", "HD/f 380", "Norrtälje", 4.46, 4.85, null),
        Profile("A.5.9.1_HD400", "HD/f 400", "Uddevalla", 4.46, 5.10, null),
        Profile("A.5.8.3_HD400", "HD/f 400", "Norrtälje", 4.91, 5.55, null),
        Profile("A.5.9.3_HD420", "HD/f 420", "Norrtälje", 5.39, 5.80, null),
        Profile("A.5.10.1_HD500", "HD/f 500", "Uddevalla", 6.07, 6.60, null));
}
