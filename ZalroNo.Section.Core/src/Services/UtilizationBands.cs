using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;
using CheckStatus = ZalroNo.Section.DesignCodes.Checks.DesignCheckStatus;

namespace ZalroNo.Section.Core.Services;

// The traffic light's decision kept pure.
//
// DefaultWarning is the fallback warning line. It is inclusive: a utilization at exactly
// the threshold is banded as a warning.
public static class UtilizationBands
{
    /// <summary>
    /// With &gt;= in OfAPassingProposal, a proposal at exactly 0.85 is Warning and one at 0.84 is
    /// Safe.
    /// </summary>
    public const double DefaultWarning = 0.85;
    public const double DefaultFailure = 1.0;

    // Information rows are neutral. A judged row that passes on test evidence alone is
    // neutral too: its ratio is only a summary, the accepted test result is the evidence.
    // Every other judged row is banded by its status and its utilization.
    public static UtilizationBand Classify(CheckStatus status, RowUtilization utilization,
                                           RowStanding standing,
                                           bool isActivated, bool flaggedUtilization,
                                           double warningThreshold) =>
        standing switch
        {
            RowStanding.Information => UtilizationBand.Neutral,
            RowStanding.Judged when DesignCheckNarrativeProjection.PassesOnTestEvidenceAlone(status, standing) => UtilizationBand.Neutral,
            RowStanding.Judged => Classify(status, isActivated, flaggedUtilization,
                                           utilization.Reaches(warningThreshold)),
        };

    // The same bands verdict as Classify, for an accepted optimization proposal: a
    // passing design whose only figure is its largest utilization.
    public static UtilizationBand OfAPassingProposal(double maxUtilization, double warningThreshold) =>
        Classify(CheckStatus.Pass, isActivated: true, flaggedUtilization: false,
                 reachesWarning: maxUtilization >= warningThreshold);

    // An activated row flagged for its utilization is banded on the warning line alone.
    // Otherwise an unactivated row, or one whose status is not decided by a ratio, is
    // neutral; a failure is a failure; and the rest are banded on the warning line.
    private static UtilizationBand Classify(CheckStatus status,
                                            bool isActivated, bool flaggedUtilization,
                                            bool reachesWarning)
    {
        // A flagged Warning row skips the neutral range below, which would otherwise catch
        // Warning and show it neutral.
        if (isActivated && flaggedUtilization && status == CheckStatus.Warning)
        {
            return reachesWarning ? UtilizationBand.Warning : UtilizationBand.Safe;
        }

        // This depends on the declaration order of DesignCheckStatus. Every status from Warning
        // through NotApplicable is neutral, so reordering the enum changes which rows go grey.
        bool testDecidedPass =
            !isActivated
            || status is >= CheckStatus.Warning and <= CheckStatus.NotApplicable;
        if (testDecidedPass) return UtilizationBand.Neutral;
        // This is reached only for a status outside the Warning to NotApplicable range.
        if (status == CheckStatus.Fail) return UtilizationBand.Fail;
        // Only a Fail status gives the Fail band. A passing row above 1.0 is banded Warning, not
        // Fail.
        return reachesWarning ? UtilizationBand.Warning : UtilizationBand.Safe;
    }
}
