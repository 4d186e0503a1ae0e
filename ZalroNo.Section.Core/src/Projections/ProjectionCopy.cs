namespace ZalroNo.Section.Core.Projections;

using ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// Working copy shared by the projections.
/// </summary>
public static class ProjectionCopy
{
    /// <summary>
    /// The caption form of the next constant. The two differ only by the full stop, so a wording
    /// change goes to both.
    /// </summary>
    public const string SavedWithProjectCaption = "Saved with the project";
    public const string SavedWithProject = "Saved with the project.";
    public const string ProjectWideScope = "Applies across the whole project, not only here.";
    public const string MemberScope = "Applies to this member, not to the other members of the project.";
    /// <summary>
    /// These are phrases, not sentences. They fill the gap in OutOfScopeForcesRemoved, giving "not
    /// part of a slab strip's design scope".
    /// </summary>
    public const string SlabStripScope = "a slab strip's";
    public const string HollowCoreSlabScope = "a hollow core slab's";

    public const string NotSymmetricAboutTheHorizontalAxis =
        "This section is not symmetric about the horizontal axis, so this result is approximate.";

    public const string MeasuredAboutTheHorizontalAxis =
        "The web width $b_w$ and the effective depth $d$ are measured about the horizontal axis.";

    /// <summary>Per slab, self-weight included: a basis, not a caption.</summary>
    public const string PerSlabIncludingSelfWeight = "Per slab, self-weight included";

    /// <summary>
    /// The assumption behind a published shear read at a distance from the member end their table
    /// does not print: ours takes the prestress as fully transferred (EN 1992-1-1 §6.2.2(2)).
    /// </summary>
    public const string PublishedShearTransferAssumption =
        "Ours takes $\\alpha_{\\mathrm{l}} = 1$, prestress fully transferred; their $V_{\\mathrm{u}}$ does not move with the tensioning force, so it is read at a distance from the member end their table does not print. Ours is the higher figure for that reason. EN 1992-1-1 §6.2.2(2).";

    /// <summary>
    /// The point case: ours is evaluated at the stated distance. Kept apart from the case above so a
    /// reader can tell which comparison this is.
    /// </summary>
    public const string PublishedShearTransferAtStatedDistance =
        "Ours evaluates $\\alpha_{\\mathrm{l}}$ at the stated distance from the member end; theirs is read at a distance from the member end their table does not print. EN 1992-1-1 §6.2.2(2).";

    /// <summary>
    /// The label form. The verdict below says the same in capitals, so change the two together.
    /// </summary>
    public const string NoProductStandardIdentified = "No product standard identified";
    public const string NoProductStandardVerdict = "NO PRODUCT STANDARD";

    /// <summary>
    /// The notice that out-of-scope forces were removed before design. The member scope is a
    /// parameter, such as <see cref="SlabStripScope"/> or <see cref="HollowCoreSlabScope"/>.
    /// </summary>
    public static string OutOfScopeForcesRemoved(IReadOnlyList<string> components, string memberScope) =>
        $"Removed {Join(components)} from your forces: not part of {memberScope} design scope.";

    /// <summary>
    /// "a and b", "a, b and c": how a list of names reads inside a sentence, held once.
    /// </summary>
    public static string Join(IReadOnlyList<string> names)
    {
        // An empty list passes this check but fails at names[^1], so callers must give at least
        // one name.
        ArgumentNullException.ThrowIfNull(names);
        // A single name stands alone. Otherwise all but the last are joined with commas and the
        // last takes "and" with no comma before it, so ["a", "b", "c"] gives "a, b and c".
        return names.Count == 1
            ? names[0]
            : string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1];
    }

    /// <summary>
    /// One row of the published column: "Published $V_{Rd,max}$ = 6113 N, difference 0 N (0%)". The
    /// value, difference and percentage arrive already spelled.
    /// </summary>
    public static string PublishedResistance(string symbol, string published, string difference, string percentage) =>
        $"Published ${symbol}$ = {published}, difference {difference} ({percentage})";

    /// <summary>
    /// A published-resistance source line: the basis, the method when there is one, and the
    /// citation. Without a method that segment is absent, not a fragment.
    /// </summary>
    public static string PublishedResistanceSource(string basis, string? method, string citation) =>
        method is null
            ? basis + ". " + citation + "."
            : basis + ". " + method + ". " + citation + ".";
}
