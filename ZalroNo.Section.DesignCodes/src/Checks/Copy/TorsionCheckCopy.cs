using System;
using System.Globalization;

using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DesignCodes.Checks.Copy {

    /// <summary>
    /// User-facing wording of the torsion checks (EC2 6.3).
    /// </summary>
    public static class TorsionCheckCopy {

        /// <summary>
        /// Shown when no closed link is placed: EC2 6.3.2(3) gives no torsion resistance without
        /// links.
        /// </summary>
        public const string NoClosedLinks = "No closed links are placed. Add stirrups.";

        /// <summary>The row comparing the design torsional moment with the maximum torsional resistance.</summary>
        public const string TorsionOverItsResistance = "Design torsional moment over the maximum torsional resistance";

        /// <summary>
        /// Shear and torsion over the resistance of the closed links (EC2 Eqs. 6.8/6.28).
        /// </summary>
        public const string LinksOverTheirResistance = "Shear and torsion over the resistance of the closed links";

        /// <summary>Torsion alone over the resistance of the closed links.</summary>
        public const string TorsionOverTheLinksResistance = "Torsion over the resistance of the closed links";

        /// <summary>
        /// Torsion and shear over the crushing resistance of the struts (EC2 6.3.2(4), Eq. 6.29).
        /// </summary>
        public const string TorsionAndShearOverCrushing = "Torsion and shear over the crushing resistance of the concrete struts";

        /// <summary>Shown when every ULS combination carries zero torsion.</summary>
        public const string ZeroInEveryCombination = "Torsion is zero in every ULS combination.";

        /// <summary>
        /// Shown when the torsion may be neglected (EC2 6.3.2(5)).
        /// </summary>
        public const string TorsionMayBeNeglected = "Torsion may be neglected (EC2 6.3.2(5), Eq. 6.31).";

        /// <summary>
        /// This is cited through ClauseCitation.Reference in the three interaction sentences. The
        /// neglect sentences spell "Eq. 6.31" out, so changing this value leaves them unchanged.
        /// </summary>
        const string InteractionSumEquation = "Eq. 6.31";

        /// <summary>The title of the utilisation ratio.</summary>
        public const string UtilizationRatioTitle = "Utilisation ratio";

        /// <summary>
        /// The regime note of the interaction check on RC sections.
        /// </summary>
        public const string RcSectionRegimeNote =
            "cracking torque, cracked formula - RC section";

        /// <summary>
        /// Which resistances the Eq. 6.31 gate reads.
        /// </summary>
        public const string Eq631GateReadsTheClausesResistances =
            "$V_{Rd,c}$ from Eq. 6.2 and $T_{Rd,c}$ at $f_{ctd}$, whatever the shear regime";

        /// <summary>
        /// Shown when the outline cannot be split into rectangular sub-sections.
        /// </summary>
        public static string NoSubSectionDecomposition(TorsionClauses clauses) =>
            $"Torsion is checked on rectangular sub-sections ({clauses.SubSectionSplit}); "
            + "this outline has none. Sloped edges, voids and circles are not modelled.";

        /// <summary>
        /// Shown when the stirrups are wider than every rectangular sub-section they cross.
        /// </summary>
        public static string CageWiderThanEveryRectangle(TorsionClauses clauses) =>
            "The stirrups are wider than every rectangular sub-section they cross "
            + $"({clauses.SubSectionSplit}), so they are the closed links of none. "
            + "Move the bars so the stirrups fit within one.";

        /// <summary>
        /// Shown when the stirrups enclose several rectangular sub-sections to the same extent.
        /// </summary>
        public static string CageEnclosesSeveralRectanglesEqually(TorsionClauses clauses) =>
            "The stirrups enclose several rectangular sub-sections "
            + $"({clauses.SubSectionSplit}) to the same extent, so they are the closed links of "
            + "none. Move the bars so the stirrups sit mainly in one.";

        /// <summary>
        /// The links row's title, citing the clause of the links row.
        /// </summary>
        public static string LinksCheckTitle(TorsionClauses clauses) =>
            "Shear and torsion on one leg "
            + $"({ClauseCitation.Reference(clauses.LinksRow)})";

        /// <summary>
        /// The reason the neglect gate was withheld.
        /// </summary>
        public static string NeglectGateWithheld(
            TorsionNeglectGateApplicability.Withheld withheld) =>
            withheld.Reason;

        /// <summary>The reason the neglect gate was withheld, plus the regime note.</summary>
        public static string NeglectGateWithheld(
            TorsionNeglectGateApplicability.Withheld withheld,
            string regimeNote) =>
            withheld.Reason + Parenthesised(regimeNote);

        /// <summary>
        /// Shown when the torsion resistance of a load case is zero.
        /// </summary>
        public static string ZeroTorsionResistance(string loadCaseName) =>
            "Torsion resistance is zero for load case '" + loadCaseName +
            "'. Increase the section or the concrete grade.";

        /// <summary>
        /// Shown when the axial stress is not below <c>f_cd</c>, so EC2 Eq. 6.11N gives no torsion
        /// resistance; names both stresses.
        /// </summary>
        public static string AxialStressNotBelowFcd(
            TorsionCapacityOutcome.AxialStressNotBelowFcd refused) =>
            $"$\\sigma_{{cp}}$ = {DisplayFormat.AsStress(refused.Sigma_cp.Megapascals, CultureInfo.InvariantCulture)} MPa is not below " +
            $"$f_{{cd}}$ = {DisplayFormat.AsStress(refused.F_cd.Megapascals, CultureInfo.InvariantCulture)} MPa, " +
            "so EC2 Eq. 6.11N gives no torsion resistance. " +
            "Increase the section or the concrete grade.";

        /// <summary>
        /// Shown when the combined shear and torsion resistance of a load case is zero.
        /// </summary>
        public static string ZeroCombinedResistance(string loadCaseName) =>
            "Combined shear and torsion resistance is zero for load case '" + loadCaseName +
            "'. Increase the section or the concrete grade.";

        /// <summary>
        /// Combined shear and torsion, neglected: states the Eq. 6.31 sum, with the shear term when
        /// a shear is given.
        /// </summary>
        public static string TorsionMayBeNeglectedWithSum(
            double tEd_kNm, double tRdc_kNm,
            (string symbol, double vRd, double vRdc)? shear, double ratio)
        {
            // Invariant culture keeps a decimal point inside the LaTeX whatever the user's locale.
            // Every figure in both sentences uses it.
            CultureInfo invariant = CultureInfo.InvariantCulture;
            // Without a shear term the sum is T_Ed/T_Rd,c alone. For example, 12 kNm over 40 kNm
            // gives a ratio of 0.30. The ratio is printed as passed, not recomputed from the
            // figures, and "≤ 1.0" is always written. Call this only when the ratio is within 1.0.
            if (shear is not { } vs) {
                return "Torsion may be neglected (EC2 6.3.2(5), Eq. 6.31): $T_{Ed}/T_{Rd,c}$ = "
                    + $"{DisplayFormat.AsDesignValue(tEd_kNm, invariant)}/{DisplayFormat.AsDesignValue(tRdc_kNm, invariant)} = "
                    + $"{DisplayFormat.AsCoefficient(ratio, invariant)} ≤ 1.0.";
            }
            // With shear, symbol/V_Rd,c is added inside the same math span, so symbol must be
            // LaTeX without its own $ signs. For example, 12/40 + 60/200 = 0.30 + 0.30 = 0.60.
            // Doubled braces print literal braces for the subscript.
            return "Torsion may be neglected (EC2 6.3.2(5), Eq. 6.31): $T_{Ed}/T_{Rd,c} + "
                + $"{vs.symbol}/V_{{Rd,c}}$ = "
                + $"{DisplayFormat.AsDesignValue(tEd_kNm, invariant)}/{DisplayFormat.AsDesignValue(tRdc_kNm, invariant)} + "
                + $"{DisplayFormat.AsDesignValue(vs.vRd, invariant)}/{DisplayFormat.AsDesignValue(vs.vRdc, invariant)} = "
                + $"{DisplayFormat.AsCoefficient(ratio, invariant)} ≤ 1.0.";
        }

        /// <summary>
        /// Combined shear and torsion: torsion contributes because the
        /// <see cref="InteractionSumEquation"/> sum exceeds 1.0.
        /// </summary>
        public static string TorsionContributesToInteraction(string regimeNote) => $"Combined shear and " +
            $"torsion: torsion contributes to the interaction because the {ClauseCitation.Reference(InteractionSumEquation)} sum exceeds " +
            $"1.0{Parenthesised(regimeNote)}.";

        /// <summary>
        /// Combined shear and torsion: torsion contributes because <c>V_Rd,c</c> cannot be
        /// determined for the sum.
        /// </summary>
        public static string TorsionContributesWithVRdcUndetermined(string regimeNote) => $"Combined shear and torsion: " +
            $"torsion contributes to the interaction because $V_{{Rd,c}}$ cannot be determined " +
            $"for the {ClauseCitation.Reference(InteractionSumEquation)} sum{Parenthesised(regimeNote)}.";

        /// <summary>Combined shear and torsion: torsion may be neglected and the check reduces to shear alone.</summary>
        public static string TorsionNeglectedInInteraction(string regimeNote) => $"Combined shear and torsion: " +
            $"torsion may be neglected because the {ClauseCitation.Reference(InteractionSumEquation)} sum stays within " +
            $"1.0{Parenthesised(regimeNote)}; the check reduces to shear alone.";

        /// <summary>
        /// The interaction check's title, citing the clause of the interaction row.
        /// </summary>
        public static string InteractionCheckTitle(TorsionClauses clauses) =>
            "Interaction check (" + ClauseCitation.Reference(clauses.InteractionRow) + ")";

        /// <summary>
        /// Verdict when the gate ratio is within 1.0: torsion may be neglected and the interaction
        /// is not verified.
        /// </summary>
        public static string NeglectedGateVerdict(double gateRatio, string regimeNote) =>
            $"EC2 6.3.2(5): {DisplayFormat.AsCoefficient(gateRatio, CultureInfo.InvariantCulture)} ≤ 1.0, so " +
            $"torsion may be neglected{Parenthesised(regimeNote)}; the interaction is not verified.";

        /// <summary>Verdict when the gate ratio exceeds 1.0.</summary>
        public static string GateVerdictNotNeglected(double gateRatio) =>
            "EC2 6.3.2(5): " + DisplayFormat.AsCoefficient(gateRatio, CultureInfo.InvariantCulture) + " > 1.0, so torsion may not be neglected.";

        /// <summary>Verdict when the gate ratio is within 1.0.</summary>
        public static string GateVerdictNeglected(double gateRatio) =>
            "EC2 6.3.2(5): " + DisplayFormat.AsCoefficient(gateRatio, CultureInfo.InvariantCulture) +
            " ≤ 1.0, so torsion may be neglected.";

        /// <summary>
        /// Verdict when the named resistance is zero; the symbol is passed in because torsion and
        /// shear name their resistance differently.
        /// </summary>
        public static string GateVerdictZeroResistance(string resistanceSymbol) =>
            "EC2 6.3.2(5): $" + resistanceSymbol + "$ = 0, so torsion may not be neglected.";

        /// <summary>
        /// The gate's note with its sources appended, or the note alone when there are none.
        /// </summary>
        public static string GateNoteWithItsSources(string gateNote, string? sources)
        {
            // Only null means no sources. An empty string still appends a semicolon and a full
            // stop.
            if (sources is null) return gateNote;
            // TrimEnd strips every trailing full stop, so the result ends with exactly one.
            // "Holds." with "Eq. 6.31" gives "Holds; Eq. 6.31."
            return gateNote.TrimEnd('.') + "; " + sources + ".";
        }

        /// <summary>
        /// Null adds nothing. Any other note, even an empty one, gets a leading space and brackets,
        /// so "RC section" becomes " (RC section)", ready to follow a word or a figure.
        /// </summary>
        static string Parenthesised(string? note) => note is null ? "" : $" ({note})";
    }
}
