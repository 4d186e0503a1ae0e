using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The verdict on a design run, over the checks it dispatched.
/// </summary>
public static partial class DesignRunVerificationProjection
{
    /// <summary>
    /// This run's verdict, over its activated checks.
    /// </summary>
    public static RunVerification Verify(IEnumerable<IGoverningCandidate> rows)
    {
        // With no activated rows both flags stay false, and the verdict is NothingVerified.
        var anyFailed = false;
        var anyVerified = false;

        // Rows that are not activated never affect the verdict.
        foreach (var r in rows.Where(r => r.IsActivated))
        {
            // A check that CouldNotBeChecked accepts counts as a failure, so the run cannot pass
            // with it left undone.
            if (r.Status is DesignCheckStatus.Fail || CouldNotBeChecked(r))
                anyFailed = true;

            // A check that actually decided something. One withheld, or one that addressed this
            // element in general rather than this design against it, did not verify the member.
            if (DesignCheckNarrativeProjection.IsJudgedOnItsUtilization(r))
                anyVerified = true;
        }

        // One failure outweighs any number of verified checks.
        if (anyFailed) return RunVerification.Failed;
        // Status maps NothingVerified to NotStarted, so a run that decided nothing never reads as
        // Passed.
        return anyVerified ? RunVerification.Verified : RunVerification.NothingVerified;
    }

    /// <summary>
    /// The reason one check did not reach a verdict, or nothing where it did.
    /// </summary>
    public static ShortOfAVerdict? WhyUnverified(IGoverningCandidate row) => row.Status switch
    {
        DesignCheckStatus.NotCalculated => ShortOfAVerdict.CouldNotBeComputed,
        DesignCheckStatus.NotDesigned when CheckFamily.IsFire(row.CheckType) => ShortOfAVerdict.FireNotChecked,

        // NotDesigned on anything else, and every conclusive or non-conclusive result, speak for
        // themselves: withheld is not the same fact as designed and passed.
        _ => null
    };

    /// <summary>
    /// Every activated check that did not reach a verdict, with the reason.
    /// </summary>
    public static ImmutableList<UnverifiedRow> Unverified(IEnumerable<IGoverningCandidate> rows) =>
    [
        ..rows.Where(r => r.IsActivated)
              .Select(r => (r.DisplayName, How: WhyUnverified(r)))
              .Where(r => r.How is not null)
              .Select(r => new UnverifiedRow(r.DisplayName, r.How!.Value))
    ];

    /// <summary>
    /// Where this run stands, as the member's simulation status.
    /// </summary>
    public static DesignCheckStatus Status(RunVerification verification) => verification switch
    {
        RunVerification.Failed => DesignCheckStatus.Fail,
        RunVerification.Verified => DesignCheckStatus.Pass,
        RunVerification.NothingVerified => DesignCheckStatus.NotStarted,
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(verification)
    };
}

/// <summary>A check that could have been performed, and was left without a verdict.</summary>
/// <param name="DisplayName">The check, for a reader who can do something about it.</param>
/// <param name="Why">Why it has no verdict.</param>
public sealed record UnverifiedRow(string DisplayName, ShortOfAVerdict Why);
