/*
 * Supplies the wording for the SLS stress checks. It has fixed notes on concrete and steel stress
 * limits, non-linear creep, the cracked or uncracked state, and failures of the cracked analysis.
 * Each cause constant is a lowercase fragment without a full stop, so NotEvaluatedFor can wrap it
 * with a case list. The numeric sentences format through FormattableString.Invariant, so a decimal
 * point appears whatever the user's locale. Multi-case sentences are assembled from (case names,
 * cause) pairs.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Copy;

public static class SlsStressCopy
{
    public const string NoSlsCaseForConcreteStress =
        "Concrete stress could not be evaluated for any SLS case.";
    public const string NoQuasiPermanentCaseForConcreteStress =
        "Concrete stress could not be evaluated for any quasi-permanent case.";
    public const string NoConcreteInCompressionUnderCharacteristic =
        "No concrete is in compression under any characteristic combination.";
    public const string InTheAbsenceOfOtherMeasures =
        "Applies in the absence of other measures, such as more cover in the " +
        "compression zone or confinement by transverse reinforcement (EN 1992-1-1 " +
        "§7.2(2)).";

    public const string NoConcreteInCompressionUnderQuasiPermanent =
        "No concrete is in compression under any quasi-permanent combination.";

    public const string NonLinearCreepApplies =
        "Non-linear creep applies above $k_2 f_{ck}$ " +
        "(EN 1992-1-1 §7.2(3), §3.1.4(4)).";

    public const string NonLinearCreepFactor =
        "Factor on the creep coefficient for non-linear creep";

    public const string NonLinearCreepFactorNotApplied =
        "Not applied in this section: its creep coefficient is the linear one.";

    // The stated-φ counterparts of the notes above: the section's own φ is
    // taken as given, so no linear-creep statement is made about it.
    public const string NonLinearCreepAppliesToStatedCreep =
        "Non-linear creep applies above $k_2 f_{ck}$ " +
        "(EN 1992-1-1 §7.2(3), §3.1.4(4)). The stated creep coefficient is taken as " +
        "linear.";

    /// <summary>
    /// Wording for computed creep coefficients. Unlike the stated-φ note, it says the coefficients
    /// shown assume linear creep rather than being taken as given.
    /// </summary>
    public const string NonLinearCreepAppliesToComputedCreep =
        "Non-linear creep applies above $k_2 f_{ck}$ " +
        "(EN 1992-1-1 §7.2(3), §3.1.4(4)). Creep coefficients shown assume linear " +
        "creep.";

    // The losses inherit the creep strain, so a non-linear-creep divergence
    // moves them too.
    public const string NonLinearCreepAppliesToComputedCreepAndLosses =
        "Non-linear creep applies above $k_2 f_{ck}$ " +
        "(EN 1992-1-1 §7.2(3), §3.1.4(4)). Creep coefficients and prestress losses " +
        "shown assume linear creep.";

    public const string BarAnchorageExceeded =
        "A partly anchored bar carries more stress than its anchorage develops " +
        "(EC2 §8.4.3).";

    public const string NoSlsCaseForSteelStress =
        "Steel stress could not be evaluated for any SLS case.";
    public const string NoBarInTensionUnderCharacteristic =
        "No bar is in tension under any characteristic combination.";
    public const string MaximumConcreteCompressiveStress =
        "Maximum concrete compressive stress";
    public const string MaximumSteelTensileStress = "Maximum steel tensile stress";

    public const string AppliedForcesAndMomentsQuasiPermanent =
        "Applied forces and moments (quasi-permanent)";

    public const string CrackedAnalysisDidNotConverge =
        "Not evaluated: cracked SLS analysis did not converge. ULS unaffected.";

    // The same failure, named for the "Not evaluated for CASE (…), …"
    // sentences the stress section assembles.
    public const string CrackedAnalysisDidNotConvergeCause = "cracked SLS analysis did not converge";

    public const string GroutCrackingDidNotSettle =
        "Not evaluated: the duct grout's cracking did not settle.";

    /// <summary>
    /// Fragment form of GroutCrackingDidNotSettle. NotEvaluatedFor("SLS 2", this) gives "Not
    /// evaluated for SLS 2: the duct grout's cracking did not settle."
    /// </summary>
    public const string GroutCrackingDidNotSettleCause =
        "the duct grout's cracking did not settle";

    public const string CrackedAtFctm = "Cracked at $f_{ctm}$ (Stadium II)";
    public const string UncrackedAtFctm = "Uncracked at $f_{ctm}$ (Stadium I)";

    public static string InformationOutsideXdXfAndXs(string exposureClass) =>
        $"Information only on {exposureClass}: this limit applies in XD, XF and XS.";

    /// <summary>
    /// exposureClass is inserted as given. This text says the limit does not apply, while the one
    /// above keeps the result as information only.
    /// </summary>
    public static string AppliesOnlyInXdXfAndXs(string exposureClass) =>
        $"This limit applies in XD, XF and XS, not {exposureClass}.";

    /// <summary>
    /// gamma prints with two decimals, so 1.234 shows as 1.23. The doubled braces print as single
    /// ones in $f_{ck}(t)$.
    /// </summary>
    public static string NonLinearCreepApplied(double gamma, string stage) =>
        FormattableString.Invariant($"Non-linear creep applied above $k_2 f_{{ck}}(t)$: $\\gamma_{{nl}}$ = {gamma:0.00} from {stage} (EN 1992-1-1 Eq. (3.7)).");

    /// <summary>
    /// The ratio prints with three decimals. The text fixes "&lt; 0.45" and gamma_nl = 1.00, so it
    /// reads correctly only for a ratio below 0.45.
    /// </summary>
    public static string NonLinearCreepNotRaised(double stressStrengthRatio, string stage) =>
        FormattableString.Invariant($"$k_\\sigma = \\sigma_c/f_{{ck}}(t_0)$ at tendon level = {stressStrengthRatio:0.000} < 0.45, so $\\gamma_{{nl}}$ = 1.00 ({stage}, EN 1992-1-1 §3.1.4(4) as corrected by AC:2008).");

    /// <summary>
    /// Both stresses print with one decimal: 12.34 and 15 give "σ_c = 12.3 MPa ≤ k_2 f_ck(t) = 15.0
    /// MPa".
    /// </summary>
    public static string LinearCreepApplies(double stress_MPa, double limit_MPa) =>
        FormattableString.Invariant($"Linear creep applies: $\\sigma_c$ = {stress_MPa:0.0} MPa ≤ $k_2 f_{{ck}}(t)$ = {limit_MPa:0.0} MPa (EN 1992-1-1 §7.2(3), §3.1.4(4)).");

    /// <summary>
    /// The depth is rounded to whole millimetres.
    /// </summary>
    public static string ReadOnTheCrackedSection(double neutralAxisDepth_mm) =>
        FormattableString.Invariant($"Read on the cracked section: neutral axis {neutralAxisDepth_mm:0} mm from the compressed face.");

    public static string NotEvaluatedFor(string caseNames, string cause) =>
        $"Not evaluated for {caseNames}: {cause}.";

    public static string NotEvaluatedForEach(
        System.Collections.Generic.IReadOnlyList<(string CaseNames, string Cause)> causes)
    {
        // Each pair becomes "names (cause)". All but the last are joined by commas and the last
        // follows "and", so at least one entry is needed for sentences[^1].
        var sentences = causes.Select(c => $"{c.CaseNames} ({c.Cause})").ToList();
        // Two pairs (A, c1) and (B, c2) give "Not evaluated for A (c1) and B (c2)."
        return $"Not evaluated for {string.Join(", ", sentences.SkipLast(1))} and {sentences[^1]}.";
    }

    /// <summary>
    /// A single cause uses the colon form "Utilisation excludes A: c1."; more causes use "A (c1), B
    /// (c2) and C (c3)". Causes[^1] needs at least one entry.
    /// </summary>
    public static string UtilisationExcludes(
        System.Collections.Generic.IReadOnlyList<(string CaseNames, string Cause)> causes) =>
        causes.Count == 1
            ? $"Utilisation excludes {causes[0].CaseNames}: {causes[0].Cause}."
            : $"Utilisation excludes {string.Join(", ", causes.SkipLast(1).Select(Clause))} " +
              $"and {Clause(causes[^1])}.";

    private static string Clause((string CaseNames, string Cause) cause) =>
        $"{cause.CaseNames} ({cause.Cause})";

    // Per-case variant of GroutCrackingDidNotSettle.
    public static string GroutCrackingDidNotSettleFor(string caseNames) =>
        NotEvaluatedFor(caseNames, GroutCrackingDidNotSettleCause);

    /// <summary>
    /// The stress arrives already formatted as text, so its decimals are the caller's.
    /// </summary>
    public static string TreatedAsCrackedForCrackWidth(
        string crackingStressPlainLabel, string crackingStress_MPa) =>
        $"Treated as cracked for crack-width control ({crackingStressPlainLabel} = {crackingStress_MPa} MPa)";
}
