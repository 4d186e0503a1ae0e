using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.Services;
using System.Collections.Immutable;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member;
using UnitsNet;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One load's path on the triangle: the point it starts from, the point where the load is applied and the
/// capacity point it is held against.
/// </summary>
public sealed record LoadPathLeg(
    Interaction3DPoint Start,
    Interaction3DPoint Applied,
    Interaction3DPoint Capacity)
{
    /// <summary>
    /// The leg in one plane, with its two other points ordered by their distance from the <b>Start</b>: the
    /// nearer one becomes <c>Near</c> and the farther one <c>Far</c>. On a tie the applied point is the nearer.
    /// </summary>
    public PlaneLeg InPlane(System.Func<Interaction3DPoint, PlanePoint> project)
    {
        var start = project(Start);
        var applied = project(Applied);
        var capacity = project(Capacity);
        // Squared distances keep the same order as true distances, so no root is taken. The `<=`
        // is what makes a tie go to the applied point. If either distance is NaN the comparison is
        // false, and the capacity point becomes Near.
        return start.DistanceSquaredTo(applied) <= start.DistanceSquaredTo(capacity)
            ? new PlaneLeg(start, applied, capacity)
            : new PlaneLeg(start, capacity, applied);
    }
}

/// <summary>A 2D point on one triangle plane.</summary>
public readonly record struct PlanePoint(double X, double Y)
{
    /// <summary>Squared distance to <paramref name="other"/>; all the comparison needs, and unrooted.</summary>
    public double DistanceSquaredTo(PlanePoint other) =>
        (X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y);
}

/// <summary>
/// One load leg after nearer-of-two ordering. `Near` and `Far` mean nearer and farther from <see cref="Start"/>.
/// </summary>
public sealed record PlaneLeg(PlanePoint Start, PlanePoint Near, PlanePoint Far);

/// <summary>One load's letter, together with the load it names.</summary>
public sealed record LoadSymbol
{
    public required Guid LoadId { get; init; }

    /// <summary>The letter within its family, numbered only where the family has more than one load.</summary>
    public required string Symbol { get; init; }
    public required string LoadName { get; init; }
}

public static class LoadSymbols
{
    /// <summary>
    /// There is no default arm, so a LoadType not listed here throws at run time instead of getting
    /// a letter.
    /// </summary>
    private static string Letter(LoadType type) => type switch
    {
        LoadType.G => "G",
        LoadType.Q => "Q",
        LoadType.W => "W",
        LoadType.S => "S",
        LoadType.T => "T",
        LoadType.A => "A",
    };

    /// <summary>
    /// Letters the loads by family in the table's own order. A family with one load reads `G`; a family with
    /// several reads `G1`, `G2`, …, numbered in that same order, so `G2` is always the second load the table
    /// lists under dead.
    /// </summary>
    public static ImmutableList<LoadSymbol> For(
        IReadOnlyDictionary<Guid, BasicLoadState> basicLoads)
    {
        // Numbers follow this sorted order, so any change to the order renumbers loads that
        // already have a symbol.
        var loads = CanonicalLoadOrder.Sort(basicLoads.Keys, basicLoads)
            .Select(id => basicLoads[id])
            .ToList();

        // Family sizes are counted before any letter is given, because the first dead load cannot
        // know on its own whether it reads G or G1.
        var totals = loads.GroupBy(load => load.Type)
            .ToDictionary(g => g.Key, g => g.Count());
        // The per-family running count is mutated inside the Select below. It is correct only
        // because ToImmutableList enumerates the sequence exactly once; a second enumeration would
        // continue the count from where it stopped.
        var seen = new Dictionary<LoadType, int>();

        return loads.Select(load =>
        {
            // On a family's first load TryGetValue leaves count at 0, so numbering starts at 1.
            // For example, three dead loads and one live load give G1, G2, G3 and Q.
            seen.TryGetValue(load.Type, out var count);
            seen[load.Type] = count = count + 1;
            var letter = Letter(load.Type);
            return new LoadSymbol
            {
                LoadId = load.Id,
                Symbol = totals[load.Type] == 1 ? letter : letter + count,
                LoadName = load.Name,
            };
        }).ToImmutableList();
    }

    /// <summary>Letters keyed the other way, for callers that start from a load rather than a list position.</summary>
    public static ImmutableDictionary<Guid, string> ByLoadId(
        IReadOnlyDictionary<Guid, BasicLoadState> basicLoads) =>
        For(basicLoads).ToImmutableDictionary(s => s.LoadId, s => s.Symbol);
}

/// <summary>
/// Builds the short "where this value comes from" words shown next to material values. Each switch
/// here lists every source and has no default arm.
/// </summary>
public static class MaterialProvenanceCopy
{
    /// <summary>
    /// The document a value is quoted from, under the heading it lives under. A value that repeats its own
    /// heading drops it, so the citation names what was added rather than what the user already read.
    /// </summary>
    public static string Of<T>(
        MaterialValue<T> quantity, string codeReference,
        string headingReference, bool gradeStatesItsOwnDocument)
    {
        var cited = quantity.CitedIn(codeReference);
        // A citation equal to the heading becomes empty. A Table value under that heading then
        // reads just "minimum".
        var distinct = cited == headingReference ? "" : cited;
        return quantity.Source switch
        {
            MaterialValueSource.Tabulated => distinct,
            MaterialValueSource.Published => distinct,
            // The code's minimum.
            MaterialValueSource.CodeMinimum => WithMinimum(distinct),
            MaterialValueSource.PublishedMinimum => WithMinimum(gradeStatesItsOwnDocument ? "" : distinct),
            MaterialValueSource.Expression => gradeStatesItsOwnDocument ? "" : distinct,
            // The user's own value, stated as such.
            MaterialValueSource.UserSupplied => headingReference == UserSupplied ? "" : UserSupplied,
        };
    }

    /// <summary>
    /// Attaches "minimum" to the document a citation names, or gives "minimum" alone when there is no
    /// document to name.
    /// </summary>
    private static string WithMinimum(string document) =>
        document.Length == 0 ? Minimum : document + " minimum";

    /// <summary>
    /// The same citation as <see cref="Of"/> with its "minimum" stated in the value rather than in the words,
    /// for the output cells whose format is fixed to "number unit". A citation that is only "minimum" leaves
    /// nothing to say.
    /// </summary>
    public static string OfBoundStatedInTheValue<T>(
        MaterialValue<T> quantity, string codeReference,
        string headingReference, bool gradeStatesItsOwnDocument)
    {
        var cited = Of(quantity, codeReference, headingReference, gradeStatesItsOwnDocument);
        // A bare "minimum" is recognised by comparing against the Minimum constant. WithMinimum's
        // empty-document result and this check therefore have to stay the same string.
        if (cited == Minimum)
        {
            return "";
        }

        // This must match the " minimum" that WithMinimum appends, or the suffix will not be
        // stripped. For example, "X minimum" becomes "X".
        const string Suffix = " minimum";
        return cited.EndsWith(Suffix, System.StringComparison.Ordinal)
            ? cited[..^Suffix.Length]
            : cited;
    }

    public const string UserSupplied = "your value";
    public const string Minimum = "minimum";
    public const string DerivedFromDesignCode =
        "Properties this standard does not publish follow EN 1992-1-1 Table 3.1.";
    public const string TableC1 = "EC2 Table C.1";

    /// <summary>
    /// "your value" where the run's only grade is a custom one; otherwise nothing.
    /// </summary>
    public static string OfGrade(
        IReadOnlyList<ZalroNo.Section.Materials.Models.GradeChoice> published) =>
        published is [{ IsCustom: true }] ? UserSupplied : "";

    /// <summary>
    /// Whether the run is regulated by grades that all name the document behind their own values — neither
    /// a custom grade nor a design-code standard is one of those, and an empty list is not either.
    /// </summary>
    public static bool StatesItsOwnDocument(
        IReadOnlyList<ZalroNo.Section.Materials.Models.GradeChoice> published) =>
        published.Count > 0 && published.All(g => g is { IsCustom: false, IsDesignCodeStandard: false });

    /// <summary>
    /// The documents a value was converted from. Only grades that state their own document contribute;
    /// with several grades published, every grade's document is named.
    /// </summary>
    public static string ConvertedFrom<T>(MaterialValue<T> quantity,
        IReadOnlyList<ZalroNo.Section.Materials.Models.GradeChoice> published) =>
        !StatesItsOwnDocument(published) ? ""
            : quantity.Source switch
            {
                MaterialValueSource.Published => Documents(published, false),
                MaterialValueSource.Tabulated => "",
                // A floored value is the code's minimum, and the code is the only standard there is.
                MaterialValueSource.CodeMinimum => "",
                // An unpublished property is the code's fixed figure: the grade converted nothing, so
                // attaching its own document would be wrong.
                MaterialValueSource.Expression => "",
                MaterialValueSource.PublishedMinimum => "",
                MaterialValueSource.UserSupplied => "",
            };

    /// <summary>
    /// A grade's own description with its documents in front of it. The description is printed as given,
    /// never reworded. Where the grades state no document of their own, the description says only itself.
    /// </summary>
    public static string GradeLine(string gradeName, string description,
        IReadOnlyList<ZalroNo.Section.Materials.Models.GradeChoice> published)
    {
        // A null description is treated as empty, and surrounding whitespace is dropped before the
        // length test.
        var text = (description ?? "").Trim();
        if (!StatesItsOwnDocument(published)) return text;
        var head = gradeName + " is published in " + Documents(published, true);
        // With no description the result is "G is published in A."; otherwise it is "G is
        // published in A, text.".
        return text.Length == 0 ? head + "." : head + ", " + text + ".";
    }

    private static string Documents(IReadOnlyList<ZalroNo.Section.Materials.Models.GradeChoice> published, bool withClause)
    {
        // withClause picks the library's full citation for the grade sentence and only its name
        // for converted-from text.
        var cited = published.Select(g => withClause ? g.Library.Citation() : g.Library.Name).ToList();
        // One document reads "A", two read "A and B", and three read "A, B and C". An empty list
        // would fail at cited[^1]. Both callers reach here only after StatesItsOwnDocument, which
        // requires at least one grade.
        return cited.Count == 1
            ? cited[0]
            : string.Join(", ", cited.Take(cited.Count - 1)) + " and " + cited[^1];
    }

    /// <summary>
    /// The sentence a defaults merge owes when it withholds a built-in grade because one with the same name
    /// is already published. The custom grade keeps its own card, so the list shows two and says so.
    /// </summary>
    public static string NameAlreadyPublished(string libraryName, string gradeName) =>
        $"{libraryName} already publishes a grade called {gradeName}. Yours is kept separately; " +
        $"both appear in the list, each under its own standard.";
}

/// <summary>
/// What the user is told about the mesh surface, as data: whether the canvas is dimmed, the banner shown
/// over it, and whether the counts describe what is drawn.
/// </summary>
public sealed record MeshSurfaceChrome(
    bool CanvasIsDimmed,
    string? BannerMessage,
    bool CountsDescribeTheCanvas)
{
    /// <summary>
    /// Every state must have an arm, because a state not listed throws when the switch is
    /// evaluated.
    /// </summary>
    public static MeshSurfaceChrome For(MeshSurfaceState state) => state switch
    {
        // Fresh at the current point. The count is the diagram's own.
        MeshSurfaceState.Analysed => new(CanvasIsDimmed: false, BannerMessage: null,
            CountsDescribeTheCanvas: true),
        // Off point: the values are faded.
        MeshSurfaceState.Ghosted => new(CanvasIsDimmed: true, BannerMessage: null,
            CountsDescribeTheCanvas: true),
        // Not built: nothing was computed, so there is no result to fade, and the banner gives the explanation.
        MeshSurfaceState.NotBuilt { Explanation: var why } => new(CanvasIsDimmed: false, BannerMessage: why,
            CountsDescribeTheCanvas: false),
    };
}
