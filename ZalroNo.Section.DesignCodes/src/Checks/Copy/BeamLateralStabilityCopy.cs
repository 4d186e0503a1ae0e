/*
 * Holds the fixed wording for the lateral stability screening ticket: clause references, input and
 * ratio labels, and one builder for the follow-up note when screening calls for a second-order
 * check.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>The lateral stability ticket's wording.</summary>
internal static class BeamLateralStabilityCopy
{
    public const string Name = "Lateral stability screening";

    public const string Clause = "EN 1992-1-1 5.9(3)";
    public const string Transient = "EN 1992-1-1 Eq. (5.40b)";
    public const string Persistent = "EN 1992-1-1 Eq. (5.40a)";

    public const string Height = "full beam depth";
    public const string RestraintSpacing = "distance between torsional restraints";
    public const string TopWidth = "top face width";
    public const string BottomWidth = "bottom face width";
    public const string EqualFaces = "common width of both faces";
    public const string CompressionFace = "Compression flange width";
    public const string NarrowerFace = "Compression flange width from the narrower face";

    /// <summary>
    /// Joined from two literals into one note stating that either face may be the compression face
    /// in this stage.
    /// </summary>
    public const string EitherFace =
        "Prestress compresses the bottom face and load compresses the top. "
        + "Either face can govern in this stage.";

    public const string DepthRatio = "Depth to compression flange width";
    public const string SpanRatio = "Restraint spacing to compression flange width";
    public const string SpanLimit = "Limit on restraint spacing ratio";
    public const string DepthLimit = "limit on depth ratio";
    public const string BeamLength = "total beam length";
    public const string Imperfection = "Lateral imperfection for second-order verification";
    public const string ImperfectionClause = "EN 1992-1-1 5.9(2)";

    /// <summary>
    /// The imperfection is printed with one decimal in the invariant culture and the clause
    /// reference is spliced in. So 66.67 gives "...imperfection of 66.7 mm under EN 1992-1-1
    /// 5.9(2)."; the $l/300$ span is math notation.
    /// </summary>
    public static string SecondOrderOwed( double imperfection_mm ) =>
        FormattableString.Invariant(
            $"Second-order lateral stability verification is required with an $l/300$ imperfection of {imperfection_mm:F1} mm under {ImperfectionClause}." );
}
