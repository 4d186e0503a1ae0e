namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// Evvera Prefab Handbok §7.11's eight printed capacity rows, every one of
/// them before: no candidate published its table, and
/// <c>PublishedMomentCapacity</c>'s own header waited on exactly this table
/// being read off the handbook.
///
/// <para>
/// <b>The figures are printed for C50/60 at 28 days and for nothing else.</b>
/// The table sits under "Prestressad lastbärande, nivå 2", the load level for
/// publicly accessible spaces (Evvera Prefab Handbok §7.3), and
/// <c>EvveraMaterials.PublishedGrade</c> scopes nothing in Evvera's own
/// tables. <c>ConcreteGrade</c> below carries it as one field, with the basis
/// stated in the field itself.
/// </para>
///
/// <para>
/// <b>§7.11's own flagged condition is reproduced verbatim:</b>
/// &quot;Gäller om:&quot; - uncracked cross-section, EN 1992-1-1 6.2.2(2). Each
/// row therefore carries <c>ShearMethod</c>; no <c>MomentMethod</c>, because
/// the weaker-moment executable is the default
/// (<see cref="PublishedCapacity"/>).
/// </para>
/// </summary>
internal static class EvveraPublishedCapacities
{
    // §7.11 "Publicerade kapaciteter" (2025-10-31): every view is characterised
    // on 28-day concrete, C50/60.
    private const string ComputedAtGrade = "C50/60";

    /// <summary>
    /// Appended after the section number in every row's Citation, so changing this one constant
    /// changes the citation on all eight tables at once.
    /// </summary>
    private const string Issued = "2025-10-31";

    /// <summary>
    /// Stamped as ShearMethod on every row. MomentMethod is always null, so this string is the only
    /// method a row names.
    /// </summary>
    private const string StatedShearMethod = "Uncracked, EN 1992-1-1 6.2.2(2)";

    /// <summary>
    /// Expression-bodied, so every read builds a new instance and callers never share one. The
    /// three premise pairs are only carried and cited here. Nothing in this class feeds them into a
    /// capacity figure.
    /// </summary>
    internal static PublishedCapacityPremises Premises => new()
    {
        StatedForTheMaterial = new CreepAndShrinkagePremise
        {
            CreepCoefficient = 1.5,
            ShrinkageStrain_Permille = 0.5,
            Citation = "Evvera Prefab Handbok §7.2",
        },
        StatedForStorage = new CreepAndShrinkagePremise
        {
            CreepCoefficient = 1.0,
            ShrinkageStrain_Permille = 0.3,
            Citation = "Evvera Prefab Handbok §7.11, lagring/mognad",
        },
        StatedForTheFinalStage = new CreepAndShrinkagePremise
        {
            CreepCoefficient = 0.5,
            ShrinkageStrain_Permille = 0.2,
            Citation = "Evvera Prefab Handbok §7.11, slutstadium långtid",
        },
        Contradiction =
            "§7.2 and §7.11 state different creep and shrinkage for the same range, " +
            "and the capacity table's own M_r rests on whichever governs. Asked as " +
            "question 2 of the drafted Evvera email (" +
            "docs/prefab-section-library-outreach.md); until they answer, M_r is " +
            "reported and never asserted, and neither pair is applied to anything.",
    };

    /// <summary>
    /// The published rows for one of the eight views. <c>PatternName</c> is
    /// this library's own <c>StrandPattern.Name</c> at the row's own
    /// <c>StrandCount</c> - F1, F2, F3 off the handbook are a different layout
    /// (3/5/1) and join nothing.
    /// </summary>
    internal static System.Collections.Immutable.ImmutableArray<PublishedCapacity> For(string drawing) =>
        drawing switch
        {
            "HD_F20" => Rows("7.11.1",
                (7, 60, 148, 63, 77),
                (7, 80, 148, 78, 77),
                (7, 95, 148, 88, 77)),
            "HD_F20-B" => Rows("7.11.2",
                (7, 60, 148, 66, 124),
                (7, 80, 148, 80, 124),
                (7, 95, 148, 90, 124)),
            "HD_F23" => Rows("7.11.3",
                (7, 80, 180, 100, 79),
                (7, 95, 180, 113, 79),
                (7, 108, 180, 123, 79)),
            "HD_F27" => Rows("7.11.4",
                (6, 108, 192, 139, 99),
                (8, 108, 244, 166, 101),
                (10, 108, 295, 193, 103)),
            "HD_F27-B" => Rows("7.11.5",
                (6, 108, 192, 139, 152),
                (8, 108, 244, 166, 155),
                (10, 108, 295, 193, 158)),
            "HD_F32" => Rows("7.11.6",
                (8, 108, 311, 213, 163),
                (10, 108, 376, 248, 167),
                (12, 108, 427, 275, 171)),
            "HD_F38" => Rows("7.11.7",
                (9, 108, 430, 291, 203),
                (11, 108, 510, 333, 209),
                (14, 108, 600, 384, 216)),
            "MHD_F23" => Rows("7.11.8",
                (7, 80, 178, 100, 181),
                (7, 108, 178, 121, 181),
                (9, 108, 222, 143, 184)),
            _ => throw new System.ArgumentOutOfRangeException(
                nameof(drawing), drawing,
                "Evvera Prefab Handbok §7.11 prints rows for all eight HDF views, so an " +
                "unrecognised view label is a typo or a renamed extraction key - not a " +
                "unit without published capacities."),
        };

    /// <summary>
    /// Always yields exactly three rows, labelled F1, F2, F3 in argument order, and all of them
    /// cite the same handbook section. The tuple order is count, per-strand force, M_u, M_r, V_u. A
    /// literal in For with two of those swapped still compiles, because all but the count are
    /// doubles.
    /// </summary>
    private static System.Collections.Immutable.ImmutableArray<PublishedCapacity> Rows(
        string handbookSection,
        (int FourStrandCount, double Force, double Moment, double Resistance, double Shear) F1,
        (int FourStrandCount, double Force, double Moment, double Resistance, double Shear) F2,
        (int FourStrandCount, double Force, double Moment, double Resistance, double Shear) F3) =>
    [
        Row("F1", handbookSection, F1),
        Row("F2", handbookSection, F2),
        Row("F3", handbookSection, F3),
    ];

    /// <summary>
    /// Worked example from HD_F20's first tuple (7, 60, 148, 63, 77): StrandCount 7,
    /// ForcePerStrand_kN 60, M_u_kNm 148, M_r_kNm 63, V_u_kN 77, cited as §7.11.1. Grade, basis and
    /// shear method come from constants, so every row of every view shares them.
    /// </summary>
    private static PublishedCapacity Row(
        string pattern,
        string handbookSection,
        (int FourStrandCount, double Force, double Moment, double Resistance, double Shear) printed) =>
        new()
        {
            PatternName = pattern,
            M_u_kNm = printed.Moment,
            M_r_kNm = printed.Resistance,
            V_u_kN = printed.Shear,
            StrandCount = printed.FourStrandCount,
            ForcePerStrand_kN = printed.Force,
            ConcreteGrade = ComputedAtGrade,
            Basis = PublishedCapacityBasis.PerSlabIncludingSelfWeight,
            ShearMethod = StatedShearMethod,
            MomentMethod = null,
            Citation = $"Evvera Prefab Handbok §{handbookSection}, {Issued}",
        };
}
