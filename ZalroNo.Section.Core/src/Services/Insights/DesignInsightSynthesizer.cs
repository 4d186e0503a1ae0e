/*
 * Turns a solved section's check rows and rich results into a sorted list of insights, without
 * solving anything itself. Synthesize calls eight builders in a fixed order, and each returns null
 * when its inputs are missing. The three flexure builders look for the same row: the first ULS
 * bending row with a computed utilisation whose popup is a valid BendingDesignResult. Each builder
 * reads only its arguments, and no state is shared between them.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Insights;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Insights;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using UnitsNet;

namespace ZalroNo.Section.Core.Services.Insights;

/// <summary>
/// Core-side insight synthesizer. It projects a solved section's design-check rows,
/// checked bending design, and value-side detailing results into the pure
/// <see cref="DesignInsight"/> domain model. It does not solve; callers pass the
/// solved check rows and typed results, and presenters/provenance consume the
/// output.
/// </summary>
public static class DesignInsightSynthesizer
{
    /// <summary>
    /// Synthesise what matters about the design. An insight whose inputs are absent is simply
    /// not emitted.
    /// </summary>
    public static ImmutableList<DesignInsight> Synthesize(
        ZalroNo.Section.Analysis.ConcreteSection section,
        ApplicationState state,
        IReadOnlyList<DesignCheckResult> results,
        RichResults rich,
        IEurocode2NationalAnnex na,
        Pressure fck, Pressure fyk)
    {
        // Insights are collected in call order. The final sort is stable, so call order decides
        // only between insights that share both severity and kind.
        var insights = new List<DesignInsight>();

        // The governing insight comes first in the call order, so on a tie with another insight of
        // the same severity and kind it stays ahead.
        var governs = WhatGoverns(results);
        if (governs is not null) insights.Add(governs);

        var sls = SlsStory(rich, results);
        if (sls is not null) insights.Add(sls);

        var failure = FailureMode(results);
        if (failure is not null) insights.Add(failure);

        var ductility = DuctilityRatio(results);
        if (ductility is not null) insights.Add(ductility);

        var firstCrack = FailsAtFirstCrack(results);
        if (firstCrack is not null) insights.Add(firstCrack);

        var rho = ReinforcementRatio(state, rich);
        if (rho is not null) insights.Add(rho);

        var biaxial = BiaxialShear(rich);
        if (biaxial is not null) insights.Add(biaxial);

        var prestressCover = PrestressCoverNotVerified(state, na);
        if (prestressCover is not null) insights.Add(prestressCover);

        // Sorting on the enums compares their underlying values. Higher InsightSeverity values
        // come first, then lower InsightKind values, and the result is immutable for callers.
        return insights.OrderByDescending(i => i.Severity).ThenBy(i => i.Kind).ToImmutableList();
    }

    private static DesignInsight? WhatGoverns(IReadOnlyList<DesignCheckResult> results)
    {
        // No governing row means there is nothing to headline, so no governing insight is made.
        var governing = GoverningCheckProjection.Select(results);
        if (governing is null) return null;

        // A measured utilisation is written as "governs at" with its percentage. An unbounded one
        // reuses the projection's headline text. Any other utilisation subtype throws.
        var demandOverCapacity = governing.Utilization switch
        {
            RowUtilization.Measured measured => DesignInsightCopy.GovernsAt(governing.DisplayName, Expr.FormatPercentText(measured.Ratio)),
            RowUtilization.Unbounded => GoverningCheckProjection.Headline(governing),
            _ => throw new System.ArgumentOutOfRangeException(nameof(governing.Utilization), governing.Utilization, null),
        };

        (string Headline, string Answer, string Detail, bool Unbounded, string Percent)? verdict = governing.Status != DesignCheckStatus.Fail
            ? BestLowestUtilization(results, governing) is { } lowest
                ? (
                    Headline: "Lowest utilisation",
                    Answer: DesignInsightCopy.LowestUtilisation(lowest.DisplayName),
                    Detail: DesignInsightCopy.WithSlack(demandOverCapacity, lowest.DisplayName, DesignCheckNarrativeProjection.PercentText(lowest.Utilization)),
                    Unbounded: false,
                    Percent: DesignCheckNarrativeProjection.PercentText(lowest.Utilization))
                : null
            : GoverningCheckProjection.ForceChecksBeside(results, governing) is { } beside
                ? (
                    Headline: "What governs",
                    Answer: GoverningCheckProjection.ForceChecksVerdict(results, beside),
                    Detail: DesignInsightCopy.WithForceChecks(demandOverCapacity, GoverningCheckProjection.ForceChecksVerdict(results, beside)),
                    Unbounded: true,
                    Percent: "")
                : (
                    Headline: "What governs",
                    Answer: demandOverCapacity,
                    Detail: demandOverCapacity,
                    Unbounded: true,
                    Percent: "");

        // A passing governing check is reported as slack against the lowest other capacity-ratio
        // row. A failing one is reported as "What governs", adding the force-check verdict when
        // other force checks stand beside it. The verdict is null only when the governing check
        // passes and no other row qualifies, and then nothing is emitted.
        if (verdict is not (string headline, string answer, string detail, bool unbounded, string percent)) return null;

        // An unbounded utilisation becomes positive infinity so that the η_gov step still holds a
        // number.
        var amountOverCapacity = governing.Utilization switch
        {
            RowUtilization.Measured m => m.Ratio,
            RowUtilization.Unbounded => double.PositiveInfinity,
            _ => throw new System.ArgumentOutOfRangeException(nameof(governing.Utilization), governing.Utilization, null),
        };

        // η_gov is a dimensionless step shown as a percentage and tagged with the governing row's
        // clause. It becomes the insight's root whichever verdict branch was taken.
        var sub = Expr.Step(
                "η_gov",
                new Const(amountOverCapacity),
                DesignInsightCopy.GoverningUtilizationStep(governing.DisplayName),
                UnitConversion.Dimensionless) with
            {
                EurocodeRef = DesignCheckClause.Reference(governing.Ec2Paragraph),
                Display = RatioDisplay.Percent,
            };

        string percentText;
        bool exprIsUnbounded;
        // For a measured governing row, a failing verdict (Unbounded flag set) shows the η_gov
        // formula as the headline. A passing verdict shows the lowest other row's percentage
        // instead. For example, governing at 80% and lowest at 30% gives the headline "30%". An
        // unbounded governing row shows the verdict's percent text, which is empty when it fails,
        // and that text is never treated as a formula.
        switch (governing.Utilization)
        {
            case RowUtilization.Measured:
                (percentText, exprIsUnbounded) = unbounded
                    ? (InsightHeadline.Formula(sub), true)
                    : (percent, false);
                break;
            case RowUtilization.Unbounded:
                (percentText, exprIsUnbounded) = (percent, false);
                break;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(governing.Utilization), governing.Utilization, null);
        }
        // A governing check that passes is still Advisory rather than Healthy.
        return new DesignInsight(
            Kind: InsightKind.Governing,
            Severity: governing.Status == DesignCheckStatus.Fail ? InsightSeverity.Fail : InsightSeverity.Advisory,
            Title: headline,
            Summary: answer,
            Message: detail,
            Root: sub,
            HeadlineDisplay: percentText,
            HeadlineIsFormula: exprIsUnbounded,
            Ec2Reference: DesignCheckClause.Reference(governing.Ec2Paragraph),
            GoverningLoadCaseId: governing.GoverningLoadCaseId,
            GoverningLoadCaseName: governing.GoverningLoadCaseName);
    }

    /// <summary>
    /// How much slack remains elsewhere when the controlling check still passes: the lowest
    /// other utilisation on screen. Null with no outside comparison.
    /// </summary>
    private static DesignCheckResult? BestLowestUtilization(IReadOnlyList<DesignCheckResult> results, DesignCheckResult governing)
        => results
            .Where(DesignCheckNarrativeProjection.IsJudgedOnItsUtilization)
            .Where(GoverningCheckProjection.IsCapacityRatio)
            .Where(r => r != governing)
            .MinBy(r => r.Utilization) is { } lowest
                ? lowest
                : null;

    /// <summary>
    /// Reports whether the section cracks under SLS, with the cracking utilisation as its root
    /// expression.
    /// </summary>
    private static DesignInsight? SlsStory(RichResults rich, IReadOnlyList<DesignCheckResult> results)
    {
        var c = rich.Cracking;
        // With no cracking result there is nothing to report.
        if (c is null) return null;

        var peak = c.SigmaCtMax.Megapascals;
        var strength = c.CrackingStress.Megapascals;
        // A tensile strength of zero or less would make σ_ct,max / f_ct,eff meaningless or a
        // division by zero, so the insight is dropped.
        if (strength <= 0) return null;

        var sigma = Expr.Var("σ_ct,max", peak, "MPa") with { Label = "peak concrete tensile stress" };
        var fctEff = Expr.Var("f_ct,eff", strength, "MPa") with { Label = "effective tensile strength" };
        // For example, σ_ct,max = 2.4 MPa against f_ct,eff = 3.0 MPa gives η_cr = 0.8, shown as a
        // percentage.
        var sub = Expr.Step(
                "η_cr",
                sigma / fctEff,
                "Cracking utilisation ($\\sigma_{ct,max}$ / $f_{ct,eff}$)",
                UnitConversion.Dimensionless) with
            {
                EurocodeRef = "EC2 7.1",
                Display = RatioDisplay.Percent,
            };

        // This finds the SLS row with the highest measured utilisation among rows judged on
        // utilisation. It is named only in the cracked message.
        var beside = results
            .Where(DesignCheckNarrativeProjection.IsJudgedOnItsUtilization)
            .Where(r => r.Category == DesignCheckCategory.SLS)
            .Where(r => r.Utilization is RowUtilization.Measured)
            .MaxBy(r => r.Utilization);

        // Cracked gives Advisory, Uncracked gives Healthy, and NotEstablished gives Warning. The
        // headline is a word, not a percentage. When cracking is not established, the root is a
        // zero constant instead of the stress ratio.
        var (severity, answer, detail, value, expr) = c.Verdict switch
        {
            CrackingVerdict.Cracked =>
            (
                InsightSeverity.Advisory,
                "Section cracks under the SLS combinations.",
                DesignInsightCopy.SectionCracksMessage(c.GoverningLoadCaseName, $"{peak:F1} MPa", $"{strength:F1} MPa")
                    + (beside is null ? "" : DesignInsightCopy.BindsHardest(beside.DisplayName, DesignCheckNarrativeProjection.PercentText(beside.Utilization))),
                "Cracked",
                sub
            ),

            CrackingVerdict.Uncracked =>
            (
                InsightSeverity.Healthy,
                "Stays uncracked under SLS.",
                DesignInsightCopy.StaysUncrackedMessage($"{peak:F1} MPa", $"{strength:F1} MPa"),
                "Uncracked",
                sub
            ),

            CrackingVerdict.NotEstablished na =>
            (
                InsightSeverity.Warning,
                "Cracking under SLS not established.",
                DesignInsightCopy.CrackingNotEstablishedMessage(na),
                "Not established",
                (Expr)new Const(0)
            ),

            _ => throw new System.ArgumentOutOfRangeException(nameof(c.Verdict), c.Verdict, null),
        };

        // The cracking result carries only a load case name, so the id is left empty.
        return new DesignInsight(
            Kind: InsightKind.SlsStory,
            Severity: severity,
            Title: "SLS state",
            Summary: answer,
            Message: detail,
            Root: expr,
            HeadlineDisplay: value,
            HeadlineIsFormula: false,
            Ec2Reference: "EC2 7.1",
            GoverningLoadCaseId: System.Guid.Empty,
            GoverningLoadCaseName: c.GoverningLoadCaseName);
    }

    /// <summary>
    /// The failure mode of the flexure result. A closed-form regime has no failure mode to
    /// summarise, so it emits nothing.
    /// </summary>
    private static DesignInsight? FailureMode(IReadOnlyList<DesignCheckResult> results)
    {
        // Only the first qualifying bending row is used, and any later bending rows are ignored.
        var flexure = results.FirstOrDefault(r => r.CheckType == DesignCheckType.UlsBending && DesignCheckNarrativeProjection.HasComputedUtilization(r.Status));
        if (flexure is null) return null;
        // The popup must be a valid BendingDesignResult. Otherwise there are no strains or failure
        // mode to read.
        if (flexure.Popup is not BendingDesignResult d || !d.IsValid) return null;
        if (d.UltimateStrain is not { } eps) return null;
        if (d.FailureMode is not { } fm) return null;
        // The closed-form regime is excluded even when a strain and failure mode are present.
        if (d.Regime == BendingRegime.ClosedForm) return null;

        // The uniaxial flag is true for pure bending and eccentric regimes and false for every
        // other regime.
        return EC2InsightGenerator.FailureMode(fm, eps, IsUniaxial(d.Regime), flexure.GoverningLoadCaseId, flexure.GoverningLoadCaseName);
    }

    private static bool IsUniaxial(BendingRegime regime) => regime is BendingRegime.PureBending or BendingRegime.Eccentric;

    /// <summary>
    /// Builds the ductility ratio from the ultimate strain, yield curvature and bending axis of the
    /// same bending row that FailureMode uses.
    /// </summary>
    private static DesignInsight? DuctilityRatio(IReadOnlyList<DesignCheckResult> results)
    {
        var flexure = results.FirstOrDefault(r => r.CheckType == DesignCheckType.UlsBending && DesignCheckNarrativeProjection.HasComputedUtilization(r.Status));
        if (flexure is null) return null;
        if (flexure.Popup is not BendingDesignResult d || !d.IsValid) return null;
        if (d.UltimateStrain is not { } eps) return null;
        if (d.FailureMode is not { } fm) return null;
        // Only a uniaxial regime gets a ductility ratio. Any other regime emits nothing.
        if (!IsUniaxial(d.Regime)) return null;
        // Both the yield curvature and the failure state must exist, because the generator needs
        // the curvature and the bending axis.
        if (fm.YieldCurvature is not { } yield) return null;
        if (d.FailureState is not { } state) return null;

        return EC2InsightGenerator.DuctilityRatio(eps, yield, state.BendingAxis, flexure.GoverningLoadCaseId, flexure.GoverningLoadCaseName);
    }

    /// <summary>
    /// The cracking moment against the bending resistance. Null when no cracking moment is
    /// available or the regime is closed-form.
    /// </summary>
    private static DesignInsight? FailsAtFirstCrack(IReadOnlyList<DesignCheckResult> results)
    {
        var flexure = results.FirstOrDefault(r => r.CheckType == DesignCheckType.UlsBending && DesignCheckNarrativeProjection.HasComputedUtilization(r.Status));
        if (flexure is null) return null;
        // Unlike the other two flexure builders, this one needs neither an ultimate strain nor a
        // failure mode.
        if (flexure.Popup is not BendingDesignResult d || !d.IsValid) return null;

        if (d.M_cr is not { } crack) return null;
        if (d.Regime == BendingRegime.ClosedForm) return null;

        // Both the cracking moment and the bending resistance are passed as an expression together
        // with its evaluated value, along with N_Ed, so the generator gets the symbolic and the
        // numeric form of each.
        return EC2InsightGenerator.FailsAtFirstCrack(
            crack.Expr,
            crack.Expr.Evaluate(),
            d.Mx_Rd.Expr,
            d.Mx_Rd.Expr.Evaluate(),
            d.N_Ed,
            flexure.GoverningLoadCaseId,
            flexure.GoverningLoadCaseName);
    }

    private static DesignInsight? ReinforcementRatio(
        ApplicationState state,
        RichResults rich)
    {
        // A section without reinforcement gets no ratio insight, even when a minimum-reinforcement
        // result exists.
        if (!state.HasReinforcement()) return null;
        var mr = rich.MinReinforcement; if (mr is null) return null;
        // Provided, row, minimum, maximum and total areas are forwarded unchanged with the basis
        // that governs the ratio.
        return EC2InsightGenerator.ReinforcementRatio(mr.As_provided, mr.RowRatioArea, mr.As_min, mr.As_max, mr.As_tot, mr.GoverningRatioBasis);
    }

    private static DesignInsight? BiaxialShear(RichResults rich)
    {
        var i = rich.BiaxialShear;
        // No biaxial shear result means no insight is made.
        if (i == null) return null;
        return EC2InsightGenerator.BiaxialShear(i.EtaX, i.EtaY, i.Basis, i.GoverningLoadCaseId, i.GoverningLoadCaseName);
    }

    private static DesignInsight? PrestressCoverNotVerified(ApplicationState state, IEurocode2NationalAnnex na)
    {
        // Cover adequacy is computed in full here, but only the unverified prestress-cover reasons
        // are used. An empty list means no insight.
        var reasons = CoverAdequacyService.Compute(state, na).UnverifiedPrestressCoverReasons; if (reasons.Count == 0) return null;
        // The reasons are joined with spaces into the message. The root is a zero constant, the
        // headline reads "n/a", and the load case is left empty with "-" as its name.
        return new DesignInsight(
            InsightKind.PrestressCover, InsightSeverity.Warning, "Prestressing cover",
            "Tendon durability cover is not checked under this national annex.",
            string.Join(" ", reasons), new Const(0), "n/a", false, "EC2 4.4.1.2(5)", System.Guid.Empty, "-");
    }
}
