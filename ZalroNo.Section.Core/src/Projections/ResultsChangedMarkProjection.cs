using System;
using System.Linq;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The projection behind the Results mark which, together with a captured read
/// set, decides whether the user has seen what the lamp's chosen group of checks went to from
/// the last time they read the ledger.
/// </summary>
/// <remarks>
/// <para>
/// The design check engine rebuilds the ledger after every edit, so "there is a
/// current run" cannot outlive the user's reading of it; the lamp reports what they have NOT
/// yet read. The only pure core projection that can decide "they have not read it" is one over
/// the run itself, so this lives in the core rather than in the panel's view model. The panel
/// records the projection's value at the moment it presents the ledger and compares every
/// later run against that record until they present it again.
/// </para>
/// <para>
/// It captures the per-check rendering and the lamp reads it, so the mark cannot drift from
/// what the ledger shows.
/// </para>
/// </remarks>
public static class ResultsChangedMarkProjection
{
    /// <summary>Captures the read a run's ledger lands in: every reading check's rendering and the running rules' verdict.</summary>
    public static ResultsReadSet Capture(DesignCheckRun run)
    {
        // Deactivated checks are left out of both the rows and the verdict, so nothing about a
        // switched-off check can light the lamp. The verdict is judged over exactly the rows that
        // are captured.
        var reading = run.Results.Where(r => r.IsActivated).ToList();
        return new ResultsReadSet
        {
            Rows = [.. reading.Select(r => Row(r, run.Rich.CrackWidthCases, run.Inputs.State.Prestressing.IsPrestressed))],
            Verdict = DesignRunVerificationProjection.Verify(reading)
        };
    }

    /// <summary>True when the run's ledger differs from <paramref name="lastRead"/> the panel recorded last, or nothing has been recorded.</summary>
    public static bool Differs(ResultsReadSet? lastRead, DesignCheckRun current) => lastRead is null || Capture(current) != lastRead;

    /// <summary>
    /// Each field here is something the ledger row shows. A change in any of them, such as the
    /// headline, the governing load case or the crack-width face summary, makes a later capture
    /// differ.
    /// </summary>
    private static ResultsReadRow Row(
        DesignCheckResult result,
        System.Collections.Immutable.ImmutableList<CrackWidthCaseOutcome> crackWidthCases,
        bool sectionIsPrestressed) =>
        new()
        {
            CheckType = result.CheckType,
            IsActivated = result.IsActivated,
            Status = result.Status,
            UtilizationPercent = PrintedUtilization(result),
            HeadlineValue = DesignCheckHeadlineValueProjection.Compute(
                result.CheckType, result.Popup, result.Standing, result.Utilization),
            GoverningLoadCase = result.GoverningLoadCaseName,
            FaceSummary = CrackWidthFaceSummaryProjection.Compute(
                result.CheckType, crackWidthCases, sectionIsPrestressed)
        };

    /// <summary>
    /// The percentage is rounded to the one decimal that prints, so a ratio change too small to
    /// show does not count as a change. For example, 0.87349 and 0.87301 both give 87.3. A status
    /// with no computed utilization gives null, so a leftover ratio on such a row is ignored. An
    /// unbounded ratio becomes positive infinity, which compares equal to itself.
    /// </summary>
    private static double? PrintedUtilization(DesignCheckResult result) =>
        DesignCheckNarrativeProjection.HasComputedUtilization(result.Status)
            ? result.Utilization switch
            {
                RowUtilization.Unbounded => double.PositiveInfinity,
                RowUtilization.Measured measured => Math.Round(measured.Ratio * 100, 1, MidpointRounding.ToEven)
            }
            : null;
}
