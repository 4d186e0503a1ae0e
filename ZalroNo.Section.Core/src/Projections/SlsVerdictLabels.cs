/*
 * Projects an analysis stage and a crack-risk result into the SLS stress-state label, plus an
 * optional note that an uncracked section is treated as cracked for crack width.
 */
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.Projections;

public readonly record struct SlsVerdictLabels(
    InlineMathProse StressStateLabel,
    string? CrackRiskDisclosure)
{
    public static SlsVerdictLabels Project(AnalysisStageInfo? stage, CrackingCheckResult? crackRisk)
    {
        // Labels are produced only when the limit state is exactly "SLS"; any other value, or no
        // stage, gives an empty label and no note.
        if (stage is null || stage.LimitState != "SLS")
            return new SlsVerdictLabels(InlineMathProse.Empty, null);

        string stressStateLabel = stage.IsCracked
            ? "Cracked at $f_{ctm}$ (Stadium II)"
            : "Uncracked at $f_{ctm}$ (Stadium I)";

        string? crackDisclosure = null;
        // The note appears only when the stage is uncracked but the crack-risk verdict is Cracked;
        // a null crackRisk gives no note.
        if (!stage.IsCracked && crackRisk?.Verdict is CrackingVerdict.Cracked)
        {
            string crackingDisplay =
                DisplayFormat.AsDecimals(crackRisk.CrackingStress.Megapascals, 1, 1, System.Globalization.CultureInfo.InvariantCulture);
            crackDisclosure = SlsStressCopy.TreatedAsCrackedForCrackWidth(
                crackRisk.CrackingStressPlainLabel, crackingDisplay);
        }

        return new SlsVerdictLabels((InlineMathProse)stressStateLabel, crackDisclosure);
    }
}
