using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
///     The sentences the current design line itself reports.
/// </summary>
public static class CurrentDesignCopy
{
    public const string Heading = "Current design";

    /// <summary>The quiet half of a failing line: the other rows the designer can still trust.</summary>
    public const string EveryOtherCheckPasses = "Every other check passes.";

    /// <summary>The quiet half of a clean line.</summary>
    public const string EveryCheckPasses = "Every check passes.";

    /// <summary>
    ///     The engine's word for the verdict, in upper case.
    /// </summary>
    public static string Badge(RunVerification verification) =>
        ResultsHeadlineCopy.Verdict(verification).ToUpperInvariant();

    /// <summary>The section itself, the opening half of both lines: its size and what its bars are.</summary>
    public static string Layout(double width_mm, double height_mm, string reinforcement) =>
        $"{width_mm:0} × {height_mm:0} mm, {reinforcement}";

    /// <summary>
    ///     The fails half of the sentence. One name takes the singular verb; several are joined
    ///     with "and".
    /// </summary>
    public static string Fail(IReadOnlyList<string> checks) =>
        (checks is { Count: 1 } ? checks[0] + " fails." : Joined(checks) + " fail.");

    /// <summary>The abstentions half, naming what the line will not decide.</summary>
    public static string CouldNotBeChecked(IReadOnlyList<UnverifiedRow> checks) =>
        ResultsHeadlineCopy.CouldNotBeChecked(checks) + ".";

    /// <summary>
    ///     The checks whose utilization needs to come down to the full limit.
    /// </summary>
    public static string MustComeDown(IReadOnlyList<string> checks) =>
        (checks is { Count: 1 }
            ? checks[0] + " needs to come down to " +
              Expr.FormatPercentText(1.0) + " or less."
            : Joined(checks) + " need to come down to " +
              Expr.FormatPercentText(1.0) + " or less.");

    /// <summary>
    ///     Points each failing check to the reason its own row gives.
    /// </summary>
    public static string FailForTheReasonOnTheRow(IReadOnlyList<string> checks) =>
        checks is { Count: 1 }
            ? checks[0] + " fails for the reason its row gives."
            : Joined(checks) + " fail for the reasons their rows give.";

    /// <summary>
    /// Expects two or more names, since the callers handle a single name themselves. Two names give
    /// "A and B" and three give "A, B and C", with no comma before "and".
    /// </summary>
    private static string Joined(IReadOnlyList<string> names) =>
        names is { Count: 2 }
            ? names[0] + " and " + names[1]
            : string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1];
}
