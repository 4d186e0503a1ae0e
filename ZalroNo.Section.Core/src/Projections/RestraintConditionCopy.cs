namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The words the restraint surfaces put in their restraint options.
/// Shared so each surface words those options identically.
/// </summary>
public static class RestraintConditionCopy
{
    public const string NoneOption = "None";
    public const string EdgeOption = "Edge";
    public const string EndOption = "End";
    public const string EdgeAndEndOption = "Edge + end";
    public const string InternalOption = "Internal";

    // The crack control rows a restraint wording would select,
    // for those surfaces which name the row an answer selects.
    public const string EndRestrainedRow = "Restrained: end";
    /// <summary>
    /// These differ from EndRestrainedRow only by the source named in brackets.
    /// </summary>
    public const string CiriaEndRestrainedRow = "Restrained: end (CIRIA C766)";
    public const string InternallyRestrainedRow = "Restrained: internal (CIRIA C766)";

    /// <summary>
    /// The caller's edge factor wording follows a comma. With CiriaEdgeFactors this gives
    /// "Restrained: edge, CIRIA C766".
    /// </summary>
    public static string EdgeRestrainedRow(string edgeFactors) => $"Restrained: edge, {edgeFactors}";

    public static string EdgeAndEndRestrainedRow(string edgeFactors) => $"Restrained: edge + end, {edgeFactors}";

    public const string CiriaEdgeFactors = "CIRIA C766";

    /// <summary>
    /// Aggregate type wording, held alongside the restraint words.
    /// </summary>
    public const string ChertOrFlint = "Chert or flint";
    public const string SiliceousLimestone = "Siliceous limestone";
    public const string GlacialGravel = "Glacial gravel";
    public const string Lytag = "Lytag (coarse and fine)";
    public const string LytagWithNaturalFines = "Lytag (coarse, natural fines)";
    public const string SandFromSameRock = "Sand from same rock";
    public const string SiliceousSand = "Siliceous sand";
}
