/*
 * Runs the SLS crack-width check for one section and turns it into a single result row. It first
 * resolves the crack-width limit and the load combination the limit is read against, then stops
 * early on missing inputs. Next it sweeps the SLS cases for cracking, along either a staged
 * composite path or a plain path, and then filters out anchorage-gated, withheld and uncracked
 * outcomes. Only then does it evaluate each remaining case with CrackWidthCaseEvaluator. The
 * shared RichResultsBuilder is filled along the way: the sweep sets its Cracking entry and the
 * evaluation loop adds one crack-width entry per case. The limit helpers choose between
 * bonded-tendon and reinforced crack control, and between annex table values and manual ones.
 */
using System.Runtime.CompilerServices;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Analysis;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// The order of the gates matters: the limit is resolved first because a decompression-governed
    /// member has nothing to check, and missing inputs are reported before any analysis runs.
    /// Cracking is swept before any per-case work so that an uncracked or withheld outcome can
    /// return without evaluating a crack width.
    /// </summary>
    private static DesignCheckResult EvaluateSlsCrackWidthCheck(
            SectionCheckInput basis, RichResultsBuilder rich, CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.SlsCrackWidth);
        var project = basis.Project;
        var exposureClass = project.Exposure.ExposureClass;
        IEurocode2NationalAnnex nationalAnnex = basis.DesignCode.NationalAnnex;

        // The pattern matches only a non-null tuple, so a null result (a bonded-tendon member
        // controlled by decompression) ends the check here and deconstructs nothing.
        if (CrackWidthLimit(project, nationalAnnex) is not (var slsWMax, var codePrescribed, var companion))
            return ctx.NothingToCheck(
                "Crack control for bonded-tendon members in this exposure class is governed by " +
                "decompression (EC2 7.3.1); see the Decompression check.");

        // This is set only when there is no numeric limit. With automatic exposure settings the
        // annex supplies no limit for this class; with manual settings the user left the value
        // empty. When a limit exists it is null and the check is read against slsWMax.
        NoCrackWidthLimit? noLimit = slsWMax is null
            ? project.Exposure.IsAutomatic
                ? new NoCrackWidthLimit.SetByTheAnnex(exposureClass)
                : new NoCrackWidthLimit.LeftEmpty()
            : null;
        // The disclosure text is appended to the results so a check without a limit says why. The
        // SetByTheAnnex branch reads the annex's reference text, and it arises only for automatic
        // exposure settings.
        string? noLimitDisclosure = noLimit switch
        {
            null => null,
            NoCrackWidthLimit.SetByTheAnnex set => CrackControlCopy.NoCrackWidthRequirement(
                nationalAnnex!.MaxCrackWidthReference, set.ExposureClass, project.Exposure.ManualMaxSetIn),
            NoCrackWidthLimit.LeftEmpty => "No max crack width is set in Exposure Class settings.",
            _ => throw new SwitchExpressionException(noLimit)
        };

        // This resolves which combination is actually evaluated, which may differ from the
        // code-prescribed one. It also reports whether the prescribed combination has any cases
        // and suggests a fallback when it has none.
        var evaluated = ctx.ResolveEvaluatedCombination(codePrescribed);
        var evaluatedCombination = evaluated.EvaluatedCombination;
        var evaluatedLimitState = evaluated.EvaluatedLimitState;
        var codePrescribedHasCombinations = evaluated.CodePrescribedHasCombinations;
        var evaluatedCases = evaluated.EvaluatedCases;
        if (evaluatedCases.Count == 0)
        {
            // No qualifying SLS case in the evaluated combination: name the
            // combination rather than rendering "No load cases assigned".
            return WithNoLimitDisclosure(ctx.MissingInput(
                MissingInputReason.Combination(evaluatedLimitState, EvaluatedCombinationProjection.MissingCombinationMessage(evaluatedLimitState)),
                evaluatedCombination, codePrescribedLimitState: codePrescribed,
                suggestedFallback: evaluated.SuggestedFallback), noLimit);
        }

        // An explicit SLS companion is evaluated alongside the code-prescribed
        // combination; a pinned selection keeps its own pick.
        if (CompanionEvaluatedAlongside(companion, codePrescribed, evaluatedLimitState, evaluatedCombination) is { } alongside)
        {
            // AlsoEvaluating returns a new projection, so the case list is read again; otherwise
            // the companion's cases would not be evaluated.
            evaluated = ctx.AlsoEvaluating(evaluated, alongside);
            evaluatedCases = evaluated.EvaluatedCases;
        }

        // Each missing-input return is wrapped in WithNoLimitDisclosure so the no-limit note still
        // reaches the user.
        var section = basis.Section;
        if (section is null)
            return WithNoLimitDisclosure(ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis)), noLimit);
        // A section with neither reinforcement nor a bonded tendon has no
        // steel strain to evaluate a crack width from.
        if (!project.HasReinforcement && section.BondedStrandGeometries.Count == 0)
            return WithNoLimitDisclosure(ctx.MissingInput(NoReinforcementReason, evaluatedCombination, codePrescribedLimitState: codePrescribed), noLimit);

        // Only SLS cases drive this check.
        var slsAllCases = basis.LoadCases
            .Where(lc => lc.LimitState.IsSls())
            .ToList();

        // A Waiting staging stops the check with its reason. A Composite staging switches to the
        // staged sweep, and any other staging leaves staged null so the plain sweep runs.
        var staging = StagingOf(basis, slsAllCases);
        if (staging is SectionStaging.Waiting waiting)
            return WithNoLimitDisclosure(ctx.MissingInput(waiting.Reason, evaluatedCombination, codePrescribedLimitState: codePrescribed), noLimit);
        var staged = staging as SectionStaging.Composite;

        SlsCrackingSweep sweep;
        CrackedStates crackedStates;
        if (staged is not null)
        {
            // The staged sweep also reports whether the placing section governs, and CrackedStates
            // carries that into the evaluator.
            var (stagedSweep, governedByPlacingSection) = SweepStagedSlsCracking(basis, staged, slsAllCases, rich, ct);
            sweep = stagedSweep;
            crackedStates = new CrackedStates.Staged(staged, governedByPlacingSection);
        }
        else
        {
            sweep = SweepSlsCracking(basis, section, slsAllCases, rich, ct);
            crackedStates = new CrackedStates.OfTheSection();
        }

        // The anchorage gate runs only on unstaged sections and uses the SLS stress history. When
        // a partly anchored bar is overstressed, the row carries the anchorage utilisation and no
        // crack width.
        if (staged is null
            && BarAnchorageStressGate.Exceeded(ctx, evaluatedCases, SlsHistoryOf(basis, ct).Stress, ct)
                is (var anchoredCase, var anchorageUtilisation, var anchorage))
        {
            return ctx.Row(anchorageUtilisation, anchoredCase.Name, anchoredCase.Id, anchorage, null,
                evaluatedCombination, codePrescribed, codePrescribedHasCombinations,
                "A partly anchored bar carries more stress than its anchorage develops (EC2 §8.4.3); $w_k$ is not evaluated.",
                null);
        }

        // Cases that the sweep withheld are removed from the ranked list so that no crack width is
        // computed from an unconverged state. If none remain, only the withheld report is
        // returned.
        evaluated = ctx.RankedAmong(evaluated);
        var withheldEvaluated = sweep.Withheld
            .Where(t => evaluated.EvaluatedCases.Contains(t.Item1))
            .ToList();
        WithheldCases? besideWithheld = withheldEvaluated.Count > 0
            ? new WithheldCases([.. withheldEvaluated.Select(t => (t.Item1.Name, t.Item2))])
            : null;
        if (besideWithheld is not null)
        {
            evaluated = evaluated with
            {
                EvaluatedCases = [.. evaluated.EvaluatedCases.Where(lc => !withheldEvaluated.Any(t => t.Item1 == lc))]
            };
            if (evaluated.EvaluatedCases.Count == 0)
                return OnlyWithheldCases(ctx, besideWithheld, codePrescribedHasCombinations);
        }
        evaluatedCases = evaluated.EvaluatedCases;

        // When some cases were withheld and the rest stayed uncracked, the section cannot be
        // declared uncracked. The row is therefore named after the withheld case with the highest
        // retained concrete stress; a withheld case of any other kind ranks at negative infinity.
        // For example, with non-convergence cases at 2.1 and 1.4 MPa plus one other kind, the 2.1
        // MPa case is named. All withheld cases are listed, not only the evaluated ones.
        if (sweep.Withheld.Count > 0 && !sweep.IsCracked)
        {
            var mostStressed = sweep.Withheld
                .OrderByDescending(t => t.Item2 is SlsCaseOutcome.Withheld.WithheldNonConvergence nonConvergence
                    ? nonConvergence.RetainedUncrackedField.ConcreteStressField.GetMaxStress().Item2.Megapascals
                    : double.NegativeInfinity)
                .First().Item1;
            var allWithheld = new WithheldCases([.. sweep.Withheld.Select(t => (t.Item1.Name, t.Item2))]);
            return ctx.CouldNotEvaluate(mostStressed.Name, mostStressed.Id, allWithheld, codePrescribedHasCombinations);
        }

        // A section that is uncracked in every SLS case gets w_k = 0, reported against the first
        // ranked case with utilisation 0. Without a limit, the result is information only and
        // carries the no-limit disclosure.
        if (!sweep.IsCracked)
        {
            var firstCase = evaluatedCases[0];
            if (slsWMax is null)
                return ctx.InformationWithoutALimit(noLimitDisclosure, firstCase.Name, firstCase.Id,
                    BuildZeroCrackWidthWithoutLimit("Section uncracked under all SLS combinations"), null,
                    evaluatedCombination, codePrescribed, codePrescribedHasCombinations);
            var disclosure = EvaluatedCombinationProjection.Disclosure(
                evaluatedCombination, evaluatedLimitState, codePrescribed, ctx.Identity.Ec2Paragraph);
            return ctx.Row(0, firstCase.Name, firstCase.Id, BuildZeroCrackWidthResult(slsWMax),
                CombineNotes("Section uncracked under all SLS combinations", disclosure),
                evaluatedCombination, codePrescribed, codePrescribedHasCombinations, null, null);
        }

        // This combination returns NotImplemented only once the section is known to crack; an
        // uncracked prestressed slab with a topping has already returned above.
        if (section is PrestressedSection && project.IsSlab && staged is not null)
            return ctx.NotImplemented(
                "Cracked under SLS; $w_k$ is not implemented for a prestressed slab strip with a topping.",
                evaluatedCombination, codePrescribed);

        // Quasi-permanent cases need the quasi-permanent section state, so a waiting state stops
        // the check before any evaluation.
        if (evaluatedCases.Any(lc => lc.LimitState == ZalroNo.Section.DomainObjects.LoadCases.LimitState.SLS_QuasiPermanent)
            && basis.QuasiPermanent.Value is QuasiPermanentSection.Waiting quasiPermanentWaiting)
            return WithNoLimitDisclosure(ctx.MissingInput(quasiPermanentWaiting.Reason, evaluatedCombination, codePrescribedLimitState: codePrescribed), noLimit);

        // A staged section is evaluated on its topped composite section. The cracking stress comes
        // from the sweep, so each case is judged against the same criterion the sweep used.
        var evaluator = new CrackWidthCaseEvaluator(basis, staged?.Topped.Composite ?? section, slsWMax,
            sweep.CrackingStress, slsAllCases, rich, crackedStates);
        // Cancellation is checked before each case, and each case's result is recorded on the rich
        // results before the row is concluded.
        foreach (var designCase in evaluatedCases)
        {
            ct.ThrowIfCancellationRequested();
            rich.AddCrackWidthCase(evaluator.Evaluate(designCase));
        }
        // The withheld cases are reported beside the concluded row; the fallback lambda produces
        // the withheld-only result when that row cannot stand on its own.
        var result = evaluator.Conclude(ctx, evaluated, codePrescribed, noLimitDisclosure);
        if (besideWithheld is not null)
            return ctx.BesideWithheld(result, besideWithheld,
                () => OnlyWithheldCases(ctx, besideWithheld, codePrescribedHasCombinations));
        return result;
    }

    /// <summary>
    /// The explicit SLS companion to evaluate alongside the code-prescribed
    /// combination, or <c>null</c> where there is none, the evaluated
    /// combination is another one, or the selection is pinned.
    /// </summary>
    internal static ZalroNo.Section.DomainObjects.LoadCases.LimitState? CompanionEvaluatedAlongside(
            ZalroNo.Section.DomainObjects.LoadCases.LimitState? companion,
            ZalroNo.Section.DomainObjects.LoadCases.LimitState codePrescribed,
            ZalroNo.Section.DomainObjects.LoadCases.LimitState evaluated,
            EvaluatedCombinationSetting setting) =>
        companion is { } sls && evaluated == codePrescribed && setting is not EvaluatedCombinationSetting.Pinned
            ? sls
            : null;

    /// <summary>
    /// The section's effective crack-width limit, the combination it is read
    /// against, and the companion SLS combination that may be evaluated
    /// alongside it. <c>null</c> on a bonded tendon member whose crack control
    /// is decompression (EC2 7.3.1).
    /// </summary>
    internal static (AllowableCrackWidth? Value,
            ZalroNo.Section.DomainObjects.LoadCases.LimitState CodePrescribed,
            ZalroNo.Section.DomainObjects.LoadCases.LimitState? Companion)? CrackWidthLimit(
            ProjectFacts project, IEurocode2NationalAnnex? nationalAnnex)
    {
        // Both crack-width variants of bonded control are read against the frequent combination
        // with no companion. Decompression returns null, which the check turns into
        // NothingToCheck.
        if (BondedCrackControl(project, nationalAnnex) is { } bonded)
            return bonded switch
            {
                BondedPrestressCrackControl.CrackWidthLimit cwl =>
                    (BondedTendonWMax(project, nationalAnnex!, cwl.WMax),
                     ZalroNo.Section.DomainObjects.LoadCases.LimitState.SLS_Frequent, null),
                BondedPrestressCrackControl.CrackWidthLimitAndDecompression e =>
                    (BondedTendonWMax(project, nationalAnnex!, e.WMax),
                     ZalroNo.Section.DomainObjects.LoadCases.LimitState.SLS_Frequent, null),
                BondedPrestressCrackControl.Decompression => null,
                _ => throw new SwitchExpressionException(bonded)
            };

        // Members without a bonded crack-width type take the reinforced path. Here the annex and
        // exposure class choose the prescribed combination and any companion, and the limit comes
        // from the exposure settings and covers.
        var criterion = ReinforcedCrackWidthCombinations.For(nationalAnnex, project.Exposure.ExposureClass);
        return (GetEffectiveMaxCrackWidth(project, nationalAnnex), criterion.CodePrescribed, criterion.Companion);
    }

    /// <summary>
    /// The section's bonded-tendon crack control, or <c>null</c> where the
    /// member has no crack-width member type.
    /// </summary>
    private static BondedPrestressCrackControl? BondedCrackControl(ProjectFacts project, IEurocode2NationalAnnex? nationalAnnex) =>
        project.CrackWidthMemberType is CrackWidthMemberType.None
            ? null
            : BondedPrestressCrackControl.For(nationalAnnex!, project.Exposure.ExposureClass);

    /// <summary>
    /// A bonded tendon member's effective <c>w_max</c>: the table value when
    /// the exposure settings are automatic, the manual value otherwise.
    /// </summary>
    internal static AllowableCrackWidth BondedTendonWMax(ProjectFacts project, IEurocode2NationalAnnex nationalAnnex, Length tableWMax) =>
        project.Exposure.IsAutomatic
            ? BondedTableCrackWidth(project, nationalAnnex, tableWMax)
            : ManualCrackWidth(project.Exposure);

    /// <summary>
    /// The table value is read from the bonded-tendon column, adjusted by the exposure settings and
    /// the crack-width covers.
    /// </summary>
    private static AllowableCrackWidth BondedTableCrackWidth(ProjectFacts project, IEurocode2NationalAnnex nationalAnnex, Length tableWMax) =>
        TableCrackWidth(tableWMax, project.Exposure, nationalAnnex, project.CrackWidthCovers.Value, CrackWidthColumn.BondedTendons);

    /// <summary>
    /// Reads the SLS cracking state of the section, records the cracking
    /// check on the rich results, and returns the sweep over the SLS cases.
    /// </summary>
    private static SlsCrackingSweep SweepSlsCracking(
        SectionCheckInput basis, ConcreteSection section,
        List<IDesignCase> slsAllCases,
        RichResultsBuilder rich, CancellationToken ct)
    {
        var nationalAnnex = basis.DesignCode.NationalAnnex;
        // The reading supplies the effective tensile strength, the cracking verdict and the
        // governing case. The calculation tree built from it is shown on the rich results with the
        // annex's labels.
        var reading = ReadSlsCracking(basis, section, slsAllCases, ct);
        var tree = EC2CrackingStressCalculator.Build(section, reading.Basis, reading.FCtEff, basis.Ecm, reading.Verdict, reading.GoverningCase);
        rich.Cracking = new CrackingCheckResult(
            tree.SigmaCtMax, tree.Root,
            tree.FCtEffStep, reading.FCtEff.Criterion, nationalAnnex.CrackingStressFormulaLabel, nationalAnnex.CrackingStressPlainLabel, reading.GoverningCase, reading.Verdict);
        // IsCracked is true only for a Cracked verdict, so any other verdict counts as not cracked
        // in the main check.
        return new SlsCrackingSweep(reading.FCtEff.Criterion, reading.Verdict is CrackingVerdict.Cracked, reading.Withheld);
    }

    /// <summary>
    /// The effective tensile strength the cracking stress is read off, from the
    /// concrete at the given age where there is one and from the grade otherwise.
    /// </summary>
    internal static EC2CrackingStressCalculator.EffectiveTensileStrength CrackingCriterion(
        IEurocode2NationalAnnex nationalAnnex,
        ExposureReading exposure,
        ConcreteGrade grade,
        Concrete? atAge = null)
    {
        // Concrete at a given age overrides the grade values. The grade values are stored in MPa
        // and are wrapped as pressures so both sources share one unit type.
        var meanTensileStrength = atAge?.MeanTensileStrength ?? Pressure.FromMegapascals(grade.Fctm_MPa.Value);
        var characteristicTensileStrength = atAge?.CharacteristicTensileStrength ?? Pressure.FromMegapascals(grade.Fctk005_MPa.Value);
        // With the annex reading, the annex computes both the cracking stress and zeta. With a
        // stated zeta, the annex's formula form still applies: the Fctm form uses the mean
        // strength and records zeta without using it, while the Fctk005OverZeta form divides. For
        // example, 2.0 MPa with zeta 1.25 gives 1.6 MPa.
        var (crackingStress, crackSafetyFactorZeta) = exposure.CrackSafetyFactor switch
        {
            CrackSafetyFactorReading.FromTheAnnex =>
                (nationalAnnex.GetCrackingStress(meanTensileStrength, characteristicTensileStrength, exposure.ExposureClass, exposure.Durability),
                 nationalAnnex.GetCrackSafetyFactor(exposure.ExposureClass, exposure.Durability)),
            CrackSafetyFactorReading.Stated { Zeta: var zeta } =>
                (nationalAnnex.CrackingStressForm switch
                {
                    CrackingStressForm.Fctm => meanTensileStrength,
                    CrackingStressForm.Fctk005OverZeta => characteristicTensileStrength / zeta,
                    _ => throw new SwitchExpressionException(nationalAnnex.CrackingStressForm)
                }, zeta),
            var reading => throw new SwitchExpressionException(reading)
        };
        // The form, the characteristic strength and the reading are returned alongside the stress
        // so the derivation can be shown step by step.
        return new EC2CrackingStressCalculator.EffectiveTensileStrength(
            nationalAnnex.CrackingStressForm, crackingStress, characteristicTensileStrength,
            crackSafetyFactorZeta, exposure.CrackSafetyFactor);
    }

    /// <summary>
    /// The uncracked result is a named constant of 0 mm compared against the limit, so the row's
    /// utilisation is zero.
    /// </summary>
    private static CrackWidthDesignResult BuildZeroCrackWidthResult(AllowableCrackWidth w_max) =>
        CrackWidthDesignResult.For(
            Expr.Named("w_k", new Const(0), UnitConversion.Millimeters).AsCalcValue<Length>(),
            w_max.ToCalcValue());

    /// <summary>
    /// Without a limit, the zero value is a calculation step that carries the reason text instead
    /// of a comparison.
    /// </summary>
    private static CrackWidthWithoutLimitResult BuildZeroCrackWidthWithoutLimit(string reason) =>
        new(Expr.Step("w_k", new Const(0), reason, UnitConversion.Millimeters).AsCalcValue<Length>());

    /// <summary>
    /// This overload passes the project's exposure and crack-width covers to the three-argument
    /// overload.
    /// </summary>
    internal static AllowableCrackWidth GetEffectiveMaxCrackWidth(
            ProjectFacts project, IEurocode2NationalAnnex? nationalAnnex) =>
        GetEffectiveMaxCrackWidth(project.Exposure, nationalAnnex, project.CrackWidthCovers.Value);
}
