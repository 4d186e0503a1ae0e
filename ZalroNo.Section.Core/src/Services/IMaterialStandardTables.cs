using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// One standard table and the caption to print over it, with the tooltip the
/// drawing reads, whether the figure is drawn wide, and, for a table split
/// across two pages, the image of its continuation.
/// </summary>
public sealed record StandardTableFigure(
    string ImageUri,
    string Caption,
    string ToolTip,
    bool IsWide,
    string? ContinuationImageUri = null);

/// <summary>
/// A table the report draws over its own heading, and the badge the heading
/// carries.
///
/// When there is no published table to show, <see cref="Figure"/> is null and
/// <see cref="Badge"/> alone names where the value came from.
/// </summary>
public sealed record MaterialStandardTable(
    string Badge,
    StandardTableFigure? Figure);

/// <summary>
/// Which table each published material value was taken from: EC2, NR 1988,
/// BBK 04 or SS 137003, and the figure to show for it.
/// </summary>
public static class MaterialStandardTables
{
    /// <summary>
    /// Every ImageUri here is this root plus a file name, so an asset renamed under Assets must be
    /// renamed here too.
    /// </summary>
    internal const string Base = "pack://application:,,,/ZalroNo Section;component/Assets/";

    /// <summary>The EC2 table of reinforcement properties, Table C.1.</summary>
    public static MaterialStandardTable Ec2Reinforcement { get; } = new(
        "EC2 Table C.1",
        new StandardTableFigure(Base + "EC2_TableC_1.png",
            "EC2 Table C.1: Properties of reinforcement",
            "EC2 Table C.1: ductility classes A, B and C", IsWide: false));

    /// <summary>The EC2 table of strength and deformation characteristics for concrete, Table 3.1.</summary>
    public static MaterialStandardTable Ec2Concrete { get; } = new(
        BuiltInMaterialLibraries.Eurocode.Citation(),
        new StandardTableFigure(Base + "EC2_Table3_1.png",
            "EC2 Table 3.1: Strength and deformation characteristics for concrete",
            "EC2 Table 3.1: Concrete strength and deformation characteristics", IsWide: true));

    /// <summary>
    /// Only ForDuctility reaches this figure, and only when the cited reference is exactly "NR 1988
    /// §6:6632".
    /// </summary>
    private static StandardTableFigure Nr1988DuctilityFigure { get; } = new(
        Base + "NR1988_Clause6_6632.png",
        "NR 1988 §6:6632: Minimikrav på brottgräns och töjbarhet",
        "NR 1988 §6:6632: the ductility required of reinforcement", IsWide: false);

    /// <summary>
    /// This table runs over two pages, so the drawing shows the continuation image after the first.
    /// </summary>
    private static StandardTableFigure Bbk04DuctilityFigure { get; } = new(
        Base + "BBK04_Clause7_3_1.png",
        "BBK 04 §7.3.1: Armering, allmänt",
        "BBK 04 §7.3.1: the ductility required of reinforcement", IsWide: false,
        ContinuationImageUri: Base + "BBK04_Clause7_3_1_Cont.png");

    /// <summary>
    /// The figure of the table a ductility value is cited from. A scatter value,
    /// or a citation with no figure of its own, has none.
    /// </summary>
    public static StandardTableFigure? ForDuctility(
        MaterialValue<double> ductility, string? codeReference)
        => ductility.Source is MaterialValueSource.UserSupplied
            ? null
            : ductility.CitedIn(codeReference) switch
            {
                "EC2 Table C.1" => Ec2Reinforcement.Figure,
                "NR 1988 §6:6632" => Nr1988DuctilityFigure,
                "BBK 04 §7.3.1" => Bbk04DuctilityFigure,
                _ => null,
            };

    /// <summary>
    /// The citation and figure for the two ratios of a ductility band. The two
    /// values share a citation only when they share their source and reference;
    /// otherwise the band cites nothing.
    /// </summary>
    public static MaterialStandardTable ForDuctilityBand(
        MaterialValue<double> epsilonUk, MaterialValue<double> hardeningRatio, string? codeReference)
    {
        // Both ratios must agree on source and reference before they can share one badge.
        // Otherwise the band gets an empty badge and no figure.
        if (epsilonUk.Source != hardeningRatio.Source
            || epsilonUk.Reference != hardeningRatio.Reference)
        {
            return new MaterialStandardTable("", null);
        }

        // Once past the check both sources are equal, so switching on one covers both. A source
        // value not listed here throws a SwitchExpressionException.
        return hardeningRatio.Source switch
        {
            // A class minimum, a published minimum or the engineer's own value
            // cites its table and shows that table's figure.
            MaterialValueSource.CodeMinimum or MaterialValueSource.Published or MaterialValueSource.PublishedMinimum
                => new MaterialStandardTable(
                    hardeningRatio.CitedIn(codeReference)!, ForDuctility(hardeningRatio, codeReference)),

            MaterialValueSource.UserSupplied
                => new MaterialStandardTable(
                    "your value",
                    null),

            // Values the code tabulated or computed carry no band citation.
            MaterialValueSource.Tabulated or MaterialValueSource.Expression
                => throw new ArgumentOutOfRangeException(
                    nameof(hardeningRatio), hardeningRatio.Source,
                    "A ductility value is a class minimum, a published minimum or the engineer's own - so there is no band citation for one the code tabulated or computed."),
        };
    }

    /// <summary>
    /// This stands when grades give no one figure, when no grade is given, or when any grade is
    /// custom. It carries the EC2 reinforcement library's name and no figure.
    /// </summary>
    static MaterialStandardTable UnidentifiedReinforcement { get; } = new(
        BuiltInReinforcementLibraries.Eurocode2.Name, null);

    /// <summary>
    /// The reinforcement library a reinforcement chapter stands for, reduced to
    /// one: the tables the grades were taken from, or the library's name alone
    /// when they do not agree on one figure.
    ///
    /// Any grade from a custom library is enough to turn the whole table off,
    /// because the custom grade may sit where a published row would otherwise
    /// stand.
    /// </summary>
    public static MaterialStandardTable ForReinforcement(
        IReadOnlyList<GradeChoice> published)
        => Agreed(
            published, OfReinforcement, UnidentifiedReinforcement);

    /// <summary>
    /// An id missing from ReinforcementFigure throws, so each built-in reinforcement library needs
    /// a case there.
    /// </summary>
    private static MaterialStandardTable OfReinforcement(GradeChoice grade)
        => new(grade.Library.Citation(),
            ReinforcementFigure(grade.Library.Id));

    /// <summary>
    /// The figure of the table a built-in reinforcement library publishes its
    /// grades in, or null when it publishes none.
    /// </summary>
    private static StandardTableFigure? ReinforcementFigure(string libraryId) => libraryId switch
    {
        "eurocode-en-1992-1-1-reinforcement" => Ec2Reinforcement.Figure,

        "nr-1988-reinforcement" =>
            new StandardTableFigure(Base + "NR1988_Table6_6231.png",
                "NR 1988 §6:6231: Uppgifter för standardiserad armering",
                "NR 1988 §6:6231: the standardised reinforcement of BFS 1988:18",
                IsWide: false),

        "bbk-04-reinforcement" =>
            new StandardTableFigure(Base + "BBK04_Table7_231a.png",
                "BBK 04 tabell 7:231a: Data för några armeringssorter",
                "BBK 04 tabell 7:231a: data for the reinforcement grades",
                IsWide: false,
                ContinuationImageUri: Base + "BBK04_Table7_231a_Cont.png"),

        "ss-en-10080" => null,

        _ => throw UnknownLibrary(libraryId),
    };

    /// <summary>
    /// The concrete library a concrete chapter stands for, reduced to one: the
    /// tables the classes were taken from, or EC2's Table 3.1 badge without its
    /// figure when they do not agree on one.
    ///
    /// Any class from a custom library is enough to turn the whole table off, as
    /// for reinforcement: the custom class may sit where a published row would
    /// otherwise stand.
    /// </summary>
    public static MaterialStandardTable ForConcrete(
        IReadOnlyList<GradeChoice> published)
        => Agreed(published, OfConcrete, BadgeOnly(Ec2Concrete));

    /// <summary>
    /// An id missing from ConcreteFigure throws, so each built-in concrete library needs a case
    /// there.
    /// </summary>
    private static MaterialStandardTable OfConcrete(GradeChoice grade)
        => new(grade.Library.Citation(),
            ConcreteFigure(grade.Library.Id));

    /// <summary>
    /// The figure of the table a built-in concrete library publishes its
    /// classes in, or null when it publishes none.
    /// </summary>
    private static StandardTableFigure? ConcreteFigure(string libraryId) => libraryId switch
    {
        "eurocode-en-1992-1-1" => Ec2Concrete.Figure,

        "nr-1988" or "bkr-94" =>
            new StandardTableFigure(Base + "NR1988_Table6_6221.png",
                "NR 1988 §6:6221: Karakteristisk tryckhållfasthet för betong",
                "NR 1988 §6:6221: characteristic compressive strength of the K-grades",
                IsWide: true),

        "bkr-bfs-2004-9" => null,

        "swedish-ss-137003" =>
            new StandardTableFigure(Base + "SS137003_Table1.png",
                "SS 137003 Tabell 1: Strength classes per SS-EN 206:2013 Appendix L",
                "SS 137003 Tabell 1: the Swedish supplementary strength classes",
                IsWide: true),

        _ => throw UnknownLibrary(libraryId),
    };

    /// <summary>
    /// A library this resolution does not know is a figure not yet decided, so
    /// this throws rather than quietly dropping the table from every report of
    /// that library.
    /// </summary>
    private static ArgumentOutOfRangeException UnknownLibrary(string libraryId)
        => new(nameof(libraryId), libraryId,
            "No figure is decided for this built-in library.");

    /// <summary>
    /// One table from every grade: the badge joins the distinct citations in
    /// order, the figure is the one they share, and when the figures differ, no
    /// grade was given, or any grade is custom, the unidentified table stands.
    /// </summary>
    private static MaterialStandardTable Agreed(
        IReadOnlyList<GradeChoice> published,
        Func<GradeChoice, MaterialStandardTable> of,
        MaterialStandardTable unidentified)
    {
        // This runs before any grade is mapped, so a custom grade never reaches the library-id
        // lookup.
        if (published.Any(static g => g.IsCustom))
        {
            return unidentified;
        }

        // Distinct and the figure check rely on record value equality. A figure built afresh on
        // each call still equals another built from the same values. For example, grades from
        // "nr-1988" and "bkr-94" keep two badges but share one figure, so both badges are joined
        // over that figure.
        var tables = published.Select(of).Distinct().ToList();
        // An empty list fails the pattern and gets the unidentified table. Null figures compare
        // equal, so agreeing libraries with no figure keep their joined badge with a null figure.
        return tables is [var first, ..]
            && tables.All(t => t.Figure == first.Figure)
            ? new(
                string.Join(", ", tables.Select(static t => t.Badge)),
                first.Figure)
            : unidentified;
    }

    /// <summary>
    /// The badge alone, without its figure.
    /// </summary>
    private static MaterialStandardTable BadgeOnly(MaterialStandardTable table)
        => table with { Figure = null };
}
