/*
 * Holds the fixed English wording for the design insights: titles, headlines and summaries as
 * constants, and methods that splice names and percentages the caller has already formatted into
 * sentences. No method formats numbers itself, so callers pass strings such as "87%" ready to
 * show. Some templates are built to chain. GovernsAt gives a sentence that WithSlack or
 * WithForceChecks can extend, and BindsHardest starts with a space so it can be appended directly.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

namespace ZalroNo.Section.Core.Services.Insights;

/// <summary>
/// The wording of the design insights, kept in one place.
/// </summary>
public static class DesignInsightCopy
{
    public const string WhatGovernsTitle = "What governs";

    /// <summary>Headline shown when there is no figure to quote.</summary>
    public const string NoHeadlineFigure = "None";

    public const string SlsStateTitle = "SLS state";

    public const string LowestUtilisationTitle = "Lowest utilisation";

    /// <summary>The governing utilisation's step, named after its check.</summary>
    public static string GoverningUtilizationStep(string checkName) => $"Governing utilisation ({checkName})";

    /// <summary>
    /// Example: ("Shear", "87%") gives "Shear governs at 87%."
    /// </summary>
    public static string GovernsAt(string checkName, string utilizationPercent) =>
        $"{checkName} governs at {utilizationPercent}.";

    public static string LowestUtilisation(string leastUsedName) => $"{leastUsedName} has the most reserve.";

    /// <summary>
    /// Appends a second sentence to the summary with one space between them. For example, ("Shear
    /// governs at 87%.", "Bending", "12%") gives "Shear governs at 87%. Bending uses only 12% of
    /// its capacity."
    /// </summary>
    public static string WithSlack(string governingSummary, string leastUsedName, string leastUsedPercent) =>
        $"{governingSummary} {leastUsedName} uses only {leastUsedPercent} of its capacity.";

    /// <summary>
    /// Closes the force-check text with a full stop, so forceChecks should not end with one.
    /// </summary>
    public static string WithForceChecks(string governingSentence, string forceChecks) =>
        $"{governingSentence} {forceChecks}.";

    public const string SectionCracksSummary = "Section cracks under the SLS combinations.";

    public const string StaysUncrackedSummary = "Stays uncracked under SLS.";

    public const string CrackingNotEstablishedSummary = "Cracking under SLS not established.";

    public const string CrackingNotEstablishedHeadline = "Not established";

    /// <summary>
    /// Doubled braces in the interpolated strings emit single LaTeX braces, so the output contains
    /// $\sigma_{ct,max}$ and $f_{ct,eff}$ for the math renderer.
    /// </summary>
    public static string SectionCracksMessage(string governingCaseName, string sigmaCt, string fctEff) =>
        $"Section cracks under SLS (governing case {governingCaseName}, " +
        $"$\\sigma_{{ct,max}}$ = {sigmaCt} exceeds $f_{{ct,eff}}$ = {fctEff}).";

    public static string BindsHardest(string checkName, string utilizationPercent) =>
        $" {checkName} binds hardest at {utilizationPercent}.";

    /// <summary>
    /// Names what is missing and which combinations need it.
    /// </summary>
    public static string CrackingNotEstablishedMessage(CrackingVerdict.NotEstablished verdict) =>
        $"{char.ToUpperInvariant(verdict.FirstCause[0])}{verdict.FirstCause[1..]} under " +
        $"{string.Join(", ", verdict.WithheldCaseNames)}.";

    /// <summary>
    /// Mirrors SectionCracksMessage, but says "below" instead of "exceeds" and names no governing
    /// case.
    /// </summary>
    public static string StaysUncrackedMessage(string sigmaCt, string fctEff) =>
        $"Section stays uncracked under all SLS combinations " +
        $"($\\sigma_{{ct,max}}$ = {sigmaCt} below $f_{{ct,eff}}$ = {fctEff}).";
}
