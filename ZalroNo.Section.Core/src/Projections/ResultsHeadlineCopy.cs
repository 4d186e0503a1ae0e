using System;
using System.Collections.Generic;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Where the Results ledger leads with its verdict, asserted in the same words that follow it
/// rather than in a colour at its foot.
/// </summary>
/// <remarks>
/// <para>
/// A colour alone can be missed, so the verdict is stated in words.
/// </para>
/// <para>
/// An exhaustive switch over <see cref="RunVerification"/> keeps a grown verdict from going
/// unlabelled. <see cref="ForceChecksCouldNotBeChecked"/> composes its headline from
/// <see cref="Verdict"/>, so the headline and its detail cannot drift apart.
/// </para>
/// </remarks>
public static class ResultsHeadlineCopy
{
    /// <summary>The disclosure that stops a low detailing percentage from being read as a law breached.</summary>
    public const string PassingDetailingNeverGoverns =
        "A detailing percentage compares a provided value with its code limit, not a load with a "
        + "resistance, so a passing one never governs.";

    /// <summary>The verdict word for the section's loadbearing force invariants.</summary>
    public static string Verdict(RunVerification verification) => verification switch
    {
        RunVerification.Verified => "Passes",
        RunVerification.Failed => "Fails",
        RunVerification.NothingVerified => "Nothing verified"
    };

    /// <summary>The force-check headline; <paramref name="verdict"/> carries any could-not-be-checked clause.</summary>
    public static string ForceChecks(string verdict) => "Force checks: " + verdict;

    /// <summary>The headline for a section which has checks it could not check.</summary>
    public static string ForceChecksCouldNotBeChecked(
        IReadOnlyList<UnverifiedRow> unevaluated, string verdict) =>
        ForceChecks($"{Verdict(RunVerification.Failed)}, {CouldNotBeChecked(unevaluated)}; {verdict}");

    /// <summary>The ledger's could-not-be-checked mark as a count clause naming its checks.</summary>
    public static string CouldNotBeChecked(IReadOnlyList<UnverifiedRow> checks)
        => UnverifiedChecksCopy.Sentence(checks, "could not be checked");

    /// <summary>The plain headline for a check that carries a verdict and an η.</summary>
    public static string Measured(string checkName, DesignCheckStatus status, double utilization) => status switch
    {
        DesignCheckStatus.Pass => checkName + " passes at " + Expr.FormatPercentText(utilization),
        DesignCheckStatus.Fail => checkName + " fails at " + Expr.FormatPercentText(utilization),
        DesignCheckStatus.NotActivated or DesignCheckStatus.NotCalculated or DesignCheckStatus.NotApplicable
            or DesignCheckStatus.NotYetVerified =>
            throw new ArgumentOutOfRangeException(nameof(status), status,
                "Only a measured check has a verdict and an η.")
    };
}
