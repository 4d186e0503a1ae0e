/*
 * Composes status-bar sentences for the analysis status, the governing check and a failing check.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

public static class StatusBarCopy
{
    public static string Status(AnalysisStatus status, IReadOnlyList<UnverifiedRow>? uncomputedChecks)
    {
        // There is no default arm, so a status outside these five throws
        // SwitchExpressionException.
        return status switch
        {
            AnalysisStatus.Calculating => "Calculating…",
            AnalysisStatus.UpToDate => "Analysis up to date",
            AnalysisStatus.NothingToAnalyse => "No bars or strands to analyse",
            AnalysisStatus.SectionCannotBeBuilt => "Not analysed: the section cannot be built. See the Geometry page",
            AnalysisStatus.ChecksNotComputed => NotComputed(uncomputedChecks)
        };
    }

    /// <summary>
    /// An empty list throws. A single check points to its row, and several checks point to the
    /// Results page. A null list matches no arm and throws SwitchExpressionException.
    /// </summary>
    private static string NotComputed(IReadOnlyList<UnverifiedRow>? checks) => checks switch
    {
        [] => throw new InvalidOperationException("ChecksNotComputed names the checks it reports, and none was given."),
        [_] => UnverifiedChecksCopy.Sentence(checks, "could not be computed") +
               ". See its row on the Results page",
        not null => UnverifiedChecksCopy.Sentence(checks, "could not be computed") + ". See the Results page"
    };

    /// <summary>
    /// The percent wording of utilization comes from Expr.FormatPercentText.
    /// </summary>
    public static string Governing(string checkName, double utilization)
    {
        return $"{checkName} governs at {Expr.FormatPercentText(utilization)}";
    }

    public static string Fails(string checkName, string reason)
    {
        return $"{checkName} fails. {reason}";
    }
}
