/*
 * Holds the reader-facing text for restraint crack-width checks under CIRIA C766 and EN 1992-3. It
 * has fixed notes on each restraint mechanism, prompts that name the missing row setting, and
 * explanations of verdicts. The prompt methods take includesEnd and, through WholeRow, append a
 * sentence saying no verdict appears until both edge and end restraint have their inputs. Other
 * methods splice a form name, rock group or preformatted number into a template. Text is Markdown
 * with TeX math between dollar signs, and the doubled backslashes in the regular string literals
 * become single TeX backslashes in the output.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Copy;

public static class RestraintCrackWidthCopy
{
    /// <summary>
    /// Starts with a space so it can follow a finished sentence directly. Within this class only
    /// WholeRow reads it, which lets it stay private.
    /// </summary>
    private const string BothMechanismsWait =
        " Edge and end restraint are judged separately and the worst governs, " +
        "so no verdict is shown until both have their inputs.";

    public const string NoRestraintAssumed =
        "Section assumed free to contract, so early-age and long-term imposed " +
        "deformations are not checked for cracking.";

    /// <summary>
    /// Unlike NoRestraintAssumed, which says the section is treated as free to contract, this text
    /// reports that nothing was declared and points the user to the End restraint setting.
    /// </summary>
    public const string NoRestraintDeclared =
        "No restraint condition declared for this section, so imposed-deformation " +
        "cracking is not checked. Set End restraint in this row's settings to " +
        "evaluate it.";

    /// <summary>
    /// Fixed-text prompt for the end-restraint onset test. Unlike the EnterT1 method, it takes no
    /// includesEnd flag and never carries the both-mechanisms suffix.
    /// </summary>
    public const string EnterT1ForEndOnset =
        "Enter the early-age temperature drop $T_1$ (hydration peak to ambient) in " +
        "this row's settings: CIRIA C766 needs it to test whether the member " +
        "cracks at all (Eq. 3.3).";

    public const string SelectEndAggregate =
        "Select the aggregate in this row's settings: it sets the thermal expansion " +
        "coefficient $\\alpha_c$ (C766 Table 4.6) and the $E_{cm}$ stiffness " +
        "coefficient (Table 4.14), which together decide whether the member cracks.";

    public const string CiriaEdgeOnsetNote =
        "Edge restraint (CIRIA C766 Eq. 3.6): $w_k = s_{r,max} (\\varepsilon_r - 0.5 \\varepsilon_{ctu})$, gated " +
        "on cracking onset - below the tensile strain capacity $\\varepsilon_{ctu}$ the episode reports an " +
        "uncracked $w_k$ = 0. Under C766 the $T_2$ range is the DIFFERENTIAL seasonal change between the " +
        "member and the restraining element (near zero for a wall and its base in one climate), and " +
        "$\\varepsilon_{cd}$ assumes the restraining element is dimensionally stable (C766 §4.7.3). " +
        "Methodology: CIRIA C766, UK guidance not referenced by EKS or the Norwegian NA; the National " +
        "Annex still supplies $k_3/k_4$.";

    /// <summary>
    /// The EN 1992-3 counterpart of CiriaEdgeOnsetNote. Here the width scales the free strain by
    /// R_ax instead of subtracting half the tensile strain capacity, and the onset limit is written
    /// as f_ct,eff/E_cm.
    /// </summary>
    public const string EnEdgeOnsetNote =
        "Edge restraint (EN 1992-3 Eq. M.3): $w_k = s_{r,max} \\cdot R_{ax} \\cdot \\varepsilon_{free}$, " +
        "gated on cracking onset - below the tensile strain capacity $f_{ct,eff}/E_{cm}$ the episode " +
        "reports an uncracked $w_k$ = 0. Onset uses the un-relaxed $E_{cm}$ (no creep), the " +
        "conservative side in 2004 mode.";

    /// <summary>
    /// Short form names suited to AlwaysCracked's formName argument, where they appear inside
    /// parentheses.
    /// </summary>
    public const string CiriaEndFormName = "CIRIA C766 Eq. 3.12";

    public const string EnEndFormName = "EN 1992-3 Eq. M.1";

    /// <summary>
    /// Leading space so it can be appended to a finished sentence. It carries the C766 methodology
    /// caveat for the end arm, including the 0.7 f_ctm basis.
    /// </summary>
    public const string CiriaEndMethodologyDisclosure =
        " Methodology: CIRIA C766, UK guidance not referenced by EKS or " +
        "the Norwegian NA, which bases the width on $f_{ctk,0.05} = 0.7 f_{ctm}$ - 70 per cent of the " +
        "EN 1992-3 value; the National Annex still supplies $k_3/k_4$.";

    public const string CiriaEndGatedNote =
        "The early-age episode is gated on CIRIA C766's cracking criterion (Eq. 3.3): below the tensile " +
        "strain capacity $\\varepsilon_{ctu}(3)$ the episode reports an uncracked $w_k$ = 0. Above the " +
        "gate the width is unchanged - end restraint decides whether the member cracks, not how wide " +
        "(C766 §3.2.1). The long-term episode is not gated: that test needs the $R_2$/$R_3$ factors, so " +
        "the long-term $w_k$ assumes cracking occurs (the conservative direction).";

    public const string EdgeAndEndSeparation =
        "Edge and end restraint are calculated separately and the worst governs; " +
        "widths are never combined. The derivation shown is the governing arm's.";

    /// <summary>
    /// Also starts with a space, for appending after another sentence.
    /// </summary>
    public const string CiriaK1PersistenceAcrossMechanisms =
        " Under CIRIA C766 an early-age crack from EITHER mechanism fixes the " +
        "long-term crack spacing (the $k_1$ bond coefficient) for both, because " +
        "crack spacing is a property of the member. This is a conservative " +
        "reading, not a value taken from C766, which is silent on the combined case.";

    public const string NoDifferentialCouldCrack =
        "The aggregate does not contract with temperature, so no differential could crack this member.";

    public const string EnterInternalDeltaT =
        "Enter the centre-to-surface temperature differential ΔT in this row's settings to evaluate the CIRIA C766 internal-restraint crack width. C766 takes it from a heat-flow model (Appendix A2) and uses it in place of $T_1$.";

    public const string SelectInternalAggregate =
        "Select the aggregate in this row's settings: it sets the coefficient of thermal " +
        "expansion $\\alpha_c$ (C766 Table 4.6) and the $E_{cm}$ stiffness coefficient (Table 4.14).";

    /// <summary>
    /// Zero-contraction counterpart of CriticalRestraint. When alpha_c T_1 + eps_ca(3) is zero, the
    /// R_crit denominator in that formula vanishes, so this text reports no value.
    /// </summary>
    public const string NoCriticalRestraintToReport =
        "The end restraint $R_{end}$ is not declared, so this check assumes cracking occurs. There is no " +
        "critical restraint to report: the early-age contraction is zero, so no restraint could crack this " +
        "member at early age. Enter $R_{end}$ in this row's settings for an exact verdict.";

    /// <summary>
    /// Returns BothMechanismsWait when the row also covers end restraint, and an empty string
    /// otherwise. Each prompt therefore ends after its own sentence unless both mechanisms are in
    /// play.
    /// </summary>
    private static string WholeRow(bool includesEnd) => includesEnd
        ? BothMechanismsWait
        : string.Empty;

    /// <summary>
    /// EnterT1(false) ends at "...to evaluate restraint crack width."; EnterT1(true) continues with
    /// " Edge and end restraint are judged separately...". The same pattern applies to each
    /// includesEnd prompt below.
    /// </summary>
    public static string EnterT1(bool includesEnd) => string.Concat(
        "Enter the early-age temperature drop $T_1$ (hydration peak to ambient) in ",
        "this row's settings to evaluate restraint crack width.", WholeRow(includesEnd));

    public static string NoFaceExposedToDrying(bool includesEnd) => string.Concat(
        "No face of the section is exposed to drying, so the long-term drying shrinkage " +
        "is not computable.", WholeRow(includesEnd));

    public static string EnterT2(bool includesEnd) => string.Concat(
        "Enter the long-term temperature range $T_2$ (seasonal) in this row's settings " +
        "to evaluate restraint crack width.", WholeRow(includesEnd));

    public static string SelectEdgeAggregate(bool includesEnd) => string.Concat(
        "Select the aggregate rock group in this row's settings: it sets the coefficient of ",
        "thermal expansion $\\alpha_c$ (C766 Table 4.6) and the $E_{cm}$ stiffness coefficient ",
        "(Table 4.14).", WholeRow(includesEnd));

    public static string EnterR1(bool includesEnd) => string.Concat(
        "Enter the early-age restraint factor $R_1$ in this row's settings. ",
        "C766 Table 4.12 gives a range at the joint (0.6-0.8 at a wall base), not ",
        "a single value; compute it per §4.8.3 or take the range as an upper bound.",
        WholeRow(includesEnd));

    public static string EnterR2(bool includesEnd) => string.Concat(
        "Enter the medium-term restraint factor $R_2$ in this row's settings: C766 gives no ",
        "table for $R_2$ - it is the restraint recomputed with the new and old concrete at ",
        "equal stiffness (§4.8.3). Do not copy $R_1$ - where pours later act integrally, $R_2$ ",
        "can be much higher.", WholeRow(includesEnd));

    public static string EnterR3(bool includesEnd) => string.Concat(
        "Enter the long-term restraint factor $R_3$ (the drying-stage restraint, ",
        "C766 §4.8.3) in this row's settings. C766 offers no default here either, ",
        "and copying $R_1$ is not safe.",
        WholeRow(includesEnd));

    /// <summary>
    /// formName is inserted inside the parentheses as given. AlwaysCracked(EnEndFormName) reads
    /// "The reported $w_k$ is the crack-formation width (EN 1992-3 Eq. M.1): it assumes...".
    /// </summary>
    public static string AlwaysCracked(string formName) =>
        "The reported $w_k$ is the crack-formation width (" + formName + "): it assumes the member reaches the " +
        "concrete cracking force, which end restraint does globally. The imposed strain is not an input to " +
        "this form, so the check does not separately gate on whether the member " +
        "cracks.";

    /// <summary>
    /// Starts with a space so it can be appended to a sentence. rockGroup is interpolated through
    /// its ToString. The doubled braces in the interpolated part print single ones, so the output
    /// reads $E_{cm}$.
    /// </summary>
    public static string Table4_14UnknownStiffness(object rockGroup) =>
        " CIRIA C766 Table 4.14 lists no stiffness coefficient for " + $"{rockGroup}, so $E_{{cm}}$ keeps its BS EN 1992-1-1 value " +
        "via the table's own \"Unknown\" row.";

    /// <summary>
    /// Extends the same sentence with a preference for a measured E_cm, keeping the leading space.
    /// </summary>
    public static string Table4_14UnknownStiffnessPreferMeasured(object rockGroup) =>
        Table4_14UnknownStiffness(rockGroup) + " A measured $E_{cm}$ is preferred (C766 §4.9.2).";

    /// <summary>
    /// deltaTMax is inserted as given, so its rounding and decimal separator come from the caller.
    /// </summary>
    public static string MaximumTemperatureDifferential(string deltaTMax) =>
        "The maximum temperature differential for " +
        "avoidance of cracking is $\\Delta T_{max} = \\varepsilon_{ctu}/(K_{c1} \\cdot \\alpha_c \\cdot R_1)$ = " +
        deltaTMax + " degrees C (C766 Eq. 3.5).";

    /// <summary>
    /// maxDeltaTSentence is placed between the onset statement and the methodology disclosure. It
    /// must be a complete sentence, such as the one MaximumTemperatureDifferential builds.
    /// </summary>
    public static string InternalRestraintMechanism(string maxDeltaTSentence) =>
        "Internal restraint (CIRIA C766 Eq. 3.16): a massive pour restrains its own differential " +
        "cooling, so the surface cracks under $\\varepsilon_r = K_{c1} \\cdot \\Delta T \\cdot \\alpha_c \\cdot R_1$ " +
        "with $R_1$ = 0.42 and $K_{c1}$ = 0.65 fixed by C766 (Section 3.2.2 / 4.8.5). It is a single " +
        "early-thermal episode - autogenous and long-term strains are not included - gated on " +
        "onset (Eq. 3.3): below the tensile strain capacity $\\varepsilon_{ctu}$ the check " +
        "reports an uncracked $w_k$ = 0. " + maxDeltaTSentence +
        " Methodology: CIRIA C766, UK guidance not referenced by EKS or " +
        "the Norwegian NA; the National Annex still supplies $k_3/k_4$.";

    /// <summary>
    /// rCritText is inserted as given after the R_crit formula. The caller formats the number.
    /// </summary>
    public static string CriticalRestraint(string rCritText) =>
        "The end restraint $R_{end}$ is not declared, so this check assumes " +
        "cracking occurs. CIRIA C766's own route (Ex. 2 step 4) is to invert the " +
        "criterion: early-age cracking needs $R_{end}$ above " +
        "$R_{crit} = \\varepsilon_{ctu}(3)/(K_{c1} (\\alpha_c T_1 + \\varepsilon_{ca}(3)))$ = " +
        rCritText + ". C766 Table 4.12 gives 0.2 to 0.4 for suspended slabs; " +
        "judge $R_{crit}$ against the row matching your member. Enter " +
        "$R_{end}$ in this row's settings for an exact verdict instead.";
}
