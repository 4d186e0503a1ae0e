using System.Globalization;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// Wording of the deflection rows: the clause and span the limit is judged at, and the words of
/// the curvature-integration note.
/// </summary>
internal static class MemberDeflectionCopy
{
    /// <summary>
    /// Clause shown beside the sag or camber limit; MovementClause serves the movement after the
    /// finishes.
    /// </summary>
    public const string SagClause = "7.4.1(4)";
    public const string MovementClause = "7.4.1(5)";
    public const string Span = "span between the final supports";
    public const string Overhang = "overhang beyond the final support";
    public const string SagRatio = "span to sag or camber limit, from the project";
    public const string MovementRatio = "span to movement limit, from the project";

    /// <summary>
    /// Used when a single deflection value is shown.
    /// </summary>
    public const string Integrated =
        "From the curvature of every section, integrated twice between the supports, as drawn " +
        "in the Deflection diagram";

    /// <summary>
    /// Used when two values shown together come from the same integration, so the source is stated
    /// once.
    /// </summary>
    public const string BothIntegrated =
        "Both from the curvature of every section, integrated twice between the supports, as " +
        "drawn in the Deflection diagram";

    /// <summary>Format string; pass the place the movement is found, "at the point of maximum camber".</summary>
    public static string Movement(string at) =>
        "Movement " + at + " after the finishes go on, from creep, shrinkage and every later " +
        "load, up positive";

    /// <summary>
    /// Row name: a deflection is an absolute displacement, never signed, so the name carries the
    /// direction instead.
    /// </summary>
    public static string SagName(bool upward) => upward ? "Camber (QP)" : "Sag (QP)";
    /// <summary>
    /// "Either way" because the limit bounds the magnitude; SagName carries the direction.
    /// </summary>
    public static string SagLimit(string at, bool upward) =>
        $"Limit on the {(upward ? "camber" : "sag")} {at}, either way";
    /// <summary>
    /// The same magnitude rule as SagLimit, applied to the movement after the finishes.
    /// </summary>
    public static string MovementLimit(string at) =>
        "Limit on the movement " + at + " after the finishes, either way";

    /// <summary>
    /// Format string; pass the unsolved sections' centres in m.
    /// </summary>
    public static string NotComputed(IEnumerable<double> unsolved_m) =>
        "The deflection was not worked out: the section" + (unsolved_m.Count() == 1 ? "" : "s") +
        " at x = " + string.Join(", ", unsolved_m.Select(
            x_m => x_m.ToString("0.00", CultureInfo.InvariantCulture))) + " m did not solve in final " +
        "short or final long. Fix the failed stage, and the deflection is judged.";
}
