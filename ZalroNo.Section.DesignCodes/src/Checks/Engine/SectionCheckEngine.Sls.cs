/*
 * Builds the serviceability rows of the section check: the cracking reading, concrete stress under
 * characteristic and quasi-permanent cases, and reinforcement stress. Each Evaluate method first
 * makes a CheckContext and picks the evaluated cases of its limit state. It then returns a
 * missing-input row when there are no cases, no section or a waiting staging. Otherwise it takes a
 * staged walk on a composite section, or ranks the cases with CheckRunner.RankToRow beside any
 * withheld cases. Concrete-stress rows then pass through the non-linear creep test, and the
 * characteristic row is finally scoped by exposure class.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using Serilog;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>Reads the cracking ledger: the uncracked-field concrete stress against f_ct,eff, or a section
    /// already cracked (EN 1992-1-1 §7.3.1).</summary>
    private static SlsCrackingReading ReadSlsCracking(
        SectionCheckInput basis,
        ConcreteSection section,
        IReadOnlyList<IDesignCase> slsAllCases,
        CancellationToken ct)
    {
        // Carries the f_ct,eff criterion for the annex, exposure and grade; it is returned whole
        // in the reading as well as used below.
        var effectiveTensileStrength = CrackingCriterion(basis.DesignCode.NationalAnnex, basis.Project.Exposure,
            basis.ConcreteGrade);

        var criterion = effectiveTensileStrength.Criterion;
        // Starting at zero means only a case whose peak stress is above zero can replace the
        // default basis; if none does, the reading keeps the zero field at the elastic centroid
        // and the governing name "-".
        var maxUncrackedStress = Pressure.Zero;
        var governingCaseName = "-";
        var cracked = false;
        var crackingBasis = (CrackingStressBasis)new CrackingStressBasis.UncrackedFieldMax(Torque.Zero, Force.Zero,
            Torque.Zero, section.ElasticCentroid, Pressure.Zero);

        foreach (var loadCase in slsAllCases)
        {
            ct.ThrowIfCancellationRequested();
            // Cases with no stress result are passed over here; withheld ones are picked up after
            // the loop.
            if (!basis.Stress.TryGetValue(loadCase.Id, out var stressResult)) continue;
            // The first already-cracked case settles the reading: later cases are not read, and
            // its name and an AlreadyCracked basis replace any uncracked maximum found so far.
            if (stressResult.IsCracked)
            {
                cracked = true;
                governingCaseName = loadCase.Name;
                crackingBasis = new CrackingStressBasis.AlreadyCracked(criterion);
                break;
            }

            var (point, stress) = stressResult.ConcreteStressField.GetMaxStress();
            // Strictly greater, so on equal peaks the earlier case stays governing.
            if (stress > maxUncrackedStress)
            {
                maxUncrackedStress = stress;
                governingCaseName = loadCase.Name;
                var actions = DesignActions.For(loadCase.Forces, basis.Project.MemberType);
                crackingBasis = new CrackingStressBasis.UncrackedFieldMax(actions.Mx, actions.N, actions.My, point,
                    stress);
            }

            // A peak equal to the criterion still counts as uncracked; the first case above it
            // marks the section cracked and stops the scan.
            if (stress <= criterion) continue;
            cracked = true;
            break;
        }

        // Withheld cases are gathered from the whole SLS set, including cases the loop skipped or
        // never reached after a break.
        var notEstablishedCases = WithheldCasesAmong(basis.CaseOutcomes, slsAllCases);
        foreach (var (loadCase, withheld) in notEstablishedCases)
        {
            // Only a non-converged outcome keeps an uncracked field to read a stress from; other
            // withheld kinds fall through to the verdict below.
            if (withheld is not SlsCaseOutcome.Withheld.WithheldNonConvergence nonConverged) continue;

            var unresolvedStress = nonConverged.RetainedUncrackedField.ConcreteStressField.GetMaxStress().Item2;
            if (unresolvedStress > maxUncrackedStress)
            {
                maxUncrackedStress = unresolvedStress;
                governingCaseName = loadCase.Name;
                crackingBasis = new CrackingStressBasis.WithheldBiaxial(unresolvedStress);
            }

            // Every non-converged case marks the section cracked, whatever its retained stress;
            // for example, 1.2 MPa against a 2.9 MPa criterion still yields Cracked.
            cracked = true;
        }

        // A crack from an earlier stage is taken only when this stage found none, so the stage
        // name replaces the governing case name.
        if (basis.EarlierCrack is EarlierCrack.In earlierCrack && !cracked)
        {
            cracked = true;
            governingCaseName = earlierCrack.Stage;
            crackingBasis = new CrackingStressBasis.CrackedInEarlierStage(criterion, earlierCrack.Stage);
        }

        // Cracked wins over not-established, which wins over uncracked; because any non-converged
        // case already set cracked, NotEstablished arises only when every withheld case is of
        // another kind. It lists every withheld case name and takes the cause of the first.
        var verdict = cracked
            ? (CrackingVerdict)new CrackingVerdict.Cracked()
            : notEstablishedCases.Count > 0
                ? new CrackingVerdict.NotEstablished(
                    [.. notEstablishedCases.Select(static entry => entry.Case.Name)],
                    notEstablishedCases[0].Withheld.Cause)
                : new CrackingVerdict.Uncracked();

        // The withheld list is returned even when the verdict is Cracked, so callers can still
        // show those cases.
        return new SlsCrackingReading(effectiveTensileStrength, crackingBasis, governingCaseName, verdict,
            notEstablishedCases);
    }

    /// <summary>The relevant cases whose outcome was withheld — waiting or non-converged — with
    /// the outcome itself.</summary>
    private static List<(IDesignCase Case, SlsCaseOutcome.Withheld Withheld)> WithheldCasesAmong(
        IReadOnlyDictionary<Guid, SlsCaseOutcome> caseOutcomes, IEnumerable<IDesignCase> relevantCases) =>
        relevantCases
            .Select(lc => (lc, outcome: caseOutcomes.GetValueOrDefault(lc.Id) as SlsCaseOutcome.Withheld))
            .Where(t => t.outcome is not null)
            .Select(t => (t.lc, t.outcome!))
            .ToList();

    /// <summary>
    /// Ranks the cases that resolved with <paramref name="rankTheRest"/> and states the withheld cases beside
    /// that row. When every relevant case is withheld, the whole finding is a could-not-evaluate row.
    /// </summary>
    private static DesignCheckResult BesideWithheldCases(
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        IReadOnlyDictionary<Guid, SlsCaseOutcome> caseOutcomes,
        IReadOnlyList<IDesignCase> relevantCases,
        Func<DesignCheckResult> rankTheRest)
    {
        var withheld = WithheldCasesAmong(caseOutcomes, relevantCases);
        // With nothing withheld, the ranking is returned as it stands; the delegate is only called
        // when a ranked row is needed.
        if (withheld.Count == 0) return rankTheRest();

        var explanation = new WithheldCases([.. withheld.Select(entry => (entry.Case.Name, entry.Withheld))]);

        // When every relevant case is withheld the ranking is never run, and the row reports
        // could-not-evaluate for the section as a whole.
        if (withheld.Count == relevantCases.Count)
            return ctx.CouldNotEvaluateGeometryRow(explanation, false);

        // The first withheld case, in the order of the relevant cases, names the fallback
        // could-not-evaluate row, which BesideWithheld builds only through the delegate.
        var governingCase = withheld[0].Case;
        return ctx.BesideWithheld(rankTheRest(), explanation,
            () => ctx.CouldNotEvaluate(governingCase.Name, governingCase.Id, explanation, false));
    }

    /// <summary>f_ck as a cited characteristic value (EN 1992-1-1, Table 3.1).</summary>
    internal static Expr TwentyEightDayStrength(ConcreteGrade grade) =>
        Expr.Var("f_ck", Pressure.FromMegapascals(grade.Fck_MPa), PressureUnit.Megapascal) with
        {
            Label = "characteristic concrete strength"
        };

    /// <summary>
    /// Concrete stress under the SLS characteristic cases — the staged walk when the section is built in stages.
    /// </summary>
    private static DesignCheckResult EvaluateSlsConcreteStressCheck(
        SectionCheckInput basis,
        Expr fck,
        RichResultsBuilder rich,
        CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.SlsConcreteStress);
        // Only cases evaluated under the characteristic combination are checked; the guards run in
        // order: cases, then section, then staging.
        var slsLoadCases = ctx.EvaluatedCases(LimitState.SLS_Characteristic);
        if (slsLoadCases.Count == 0)
            return ctx.MissingInput(NoSlsCharacteristicCombinationReason);

        if (basis.Section is null)
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

        var sectionStaging = StagingOf(basis, slsLoadCases);
        // A composite section is walked per stage and still scoped by exposure, but it skips the
        // withheld-case and non-linear creep wrappers used on the monolithic path.
        if (sectionStaging is SectionStaging.Composite staging)
            return ScopedToXdXfAndXs(ctx, basis.Project.Exposure, StagedRow(ctx, basis, staging, slsLoadCases,
                stressed => StagedConcreteStress(basis, staging.Cast, fck, stressed, false, SlsStressCopy.NoConcreteInCompressionUnderCharacteristic),
                unresolvedCaveat: "Concrete stress could not be evaluated for any SLS case.", ct));

        // A staging still waiting reports its own reason rather than a figure.
        if (sectionStaging is SectionStaging.Waiting waitingStaging)
            return ctx.MissingInput(waitingStaging.Reason);

        var limits = StressLimitCoefficients.For(basis.DesignCode.NationalAnnex);
        // The SLS history supplies both the stress cache used for ranking and the per-case
        // outcomes used to find withheld cases.
        var history = SlsHistoryOf(basis, ct);
        var stressCache = history.Stress;

        // Wrappers apply inside out: rank, then the creep test on the ranked row, then withheld
        // cases, then exposure scope. Here the stress at loading is the row's own utilization
        // numerator, with no section attached. The empty-ranking copy depends on whether every
        // case has a stress and none has concrete in compression.
        return ScopedToXdXfAndXs(ctx, basis.Project.Exposure,
            BesideWithheldCases(ctx, history.CaseOutcomes, slsLoadCases,
                () => InTheSectionBeyondLinearCreep(CheckRunner<SectionCheckInput, IDesignCase>.RankToRow(ctx, slsLoadCases,
                    lc => WithinStressLimits(lc.Id, limits, stressCache, basis),
                    NoConcreteInCompression(stressCache, slsLoadCases) ? SlsStressCopy.NoConcreteInCompressionUnderCharacteristic : SlsStressCopy.NoSlsCaseForConcreteStress),
                basis, (quasiPermanent, _) => new LoadingStress(quasiPermanent.Utilization.Numerator, null))));
    }

    /// <summary>
    /// In XD, XF or XS exposure a measured pass or fail carries the §7.2(2) caveat; in any other class it is
    /// shown as information outside the clause's scope. Every other row is returned as it is.
    /// </summary>
    private static DesignCheckResult ScopedToXdXfAndXs(
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        ExposureReading exposure, DesignCheckResult row)
    {
        if (exposure.IsXdXfOrXs)
        {
            // Missing-input, could-not-evaluate or unmeasured rows pass through without the
            // caveat.
            if (row is not { Status: DesignCheckStatus.Fail or DesignCheckStatus.Pass, Utilization: RowUtilization.Measured })
                return row;

            // An existing caveat is kept and the §7.2(2) sentence is appended after it; the detail
            // note is carried over unchanged.
            return row with
            {
                Disclosure = DesignCheckDisclosure.For(
                    row.Disclosure?.Caveat is { } applied
                        ? $"{applied} Applies in the absence of other measures, such as more cover in the compression zone or confinement by transverse reinforcement (EN 1992-1-1 §7.2(2))."
                        : "Applies in the absence of other measures, such as more cover in the compression zone or confinement by transverse reinforcement (EN 1992-1-1 §7.2(2)).",
                    row.Disclosure?.DetailNote),
            };
        }

        // Outside XD, XF and XS, only measured pass or fail rows are changed; every other row is
        // returned as it is.
        if (row is not { Status: DesignCheckStatus.Fail or DesignCheckStatus.Pass, Utilization: RowUtilization.Measured })
            return row;

        // The exposure label goes into both the information note and the scope disclosure.
        return ctx.InformationOutsideTheClauseScope(
            row,
            SlsStressCopy.InformationOutsideXdXfAndXs(exposure.Label),
            SlsStressCopy.AppliesOnlyInXdXfAndXs(exposure.Label),
            new InformationFigure.Shown());
    }

    /// <summary>
    /// Cl 7.2(3): concrete stress under the quasi-permanent cases, on the long-term section where one is laid out,
    /// else on the as-built section. Per stage on a composite section.
    /// </summary>
    private static DesignCheckResult EvaluateSlsConcreteStressQuasiPermanentCheck(
        SectionCheckInput basis,
        Expr fck,
        RichResultsBuilder rich,
        CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich,
            DesignCheckType.SlsConcreteStressQuasiPermanent);
        // Only cases evaluated under the quasi-permanent combination are ranked here.
        var qpLoadCases = ctx.EvaluatedCases(LimitState.SLS_QuasiPermanent);
        if (qpLoadCases.Count == 0)
            return ctx.MissingInput(NoQuasiPermanentCombinationReason);

        if (basis.Section is null)
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

        var sectionStaging = StagingOf(basis, qpLoadCases);
        // The staged walk is wrapped by the creep test but not by exposure scoping; its stress at
        // loading is the row's own numerator.
        if (sectionStaging is SectionStaging.Composite staging)
            return InTheSectionBeyondLinearCreep(StagedRow(ctx, basis, staging, qpLoadCases,
                stressed => StagedConcreteStress(basis, staging.Cast, fck, stressed, true, SlsStressCopy.NoConcreteInCompressionUnderQuasiPermanent),
                unresolvedCaveat: "Concrete stress could not be evaluated for any quasi-permanent case.", ct),
                basis, (quasiPermanent, _) => new LoadingStress(quasiPermanent.Utilization.Numerator, null));

        if (sectionStaging is SectionStaging.Waiting waitingStaging)
            return ctx.MissingInput(waitingStaging.Reason);

        // Checked before any history is built, so a waiting long-term layout never falls back to
        // the as-built section.
        if (basis.QuasiPermanent.Value is QuasiPermanentSection.Waiting waiting)
            // The section waits; the operator sees that, not a figure computed off the as-built section.
            return ctx.MissingInput(waiting.Reason);

        // A long-term layout takes its own history and the layout's stiffness; the as-built
        // section takes the SLS history with the stiffness at loading.
        var (history, stiffness) = basis.QuasiPermanent.Value switch
        {
            QuasiPermanentSection.LongTerm layout =>
                (LongTermHistoryOf(basis, layout, ct), (ConcreteStiffness)layout.Stiffness),
            QuasiPermanentSection.AsBuilt =>
                (SlsHistoryOf(basis, ct), new ConcreteStiffness.AtLoading()),
            // Unreachable: a waiting section returned above.
            QuasiPermanentSection.Waiting => throw new UnreachableException(
                "A waiting quasi-permanent section returned above."),
        };

        var limits = StressLimitCoefficients.For(basis.DesignCode.NationalAnnex);
        var stressCache = history.Stress;

        // On a long-term layout the ranked stress is long-term, so the stress at loading is
        // recomputed from the as-built SLS history for the governing case; otherwise the ranked
        // numerator is reused.
        return InTheSectionBeyondLinearCreep(BesideWithheldCases(ctx, history.CaseOutcomes, qpLoadCases,
            () => CheckRunner<SectionCheckInput, IDesignCase>.RankToRow(ctx, qpLoadCases,
                lc => WithinStressLimits(lc.Id, limits, stressCache, basis, stiffness),
                NoConcreteInCompression(stressCache, qpLoadCases) ? SlsStressCopy.NoConcreteInCompressionUnderQuasiPermanent : SlsStressCopy.NoQuasiPermanentCaseForConcreteStress)),
            basis, basis.QuasiPermanent.Value is QuasiPermanentSection.LongTerm
                ? (_, caseId) => StressAtLoading(basis, qpLoadCases, caseId, ct)
                : (quasiPermanent, _) => new LoadingStress(quasiPermanent.Utilization.Numerator, null));
    }

    /// <summary>
    /// The concrete compressive stress at loading for the given case (EN 1992-1-1 §7.2(3)), read with the
    /// elastic modulus at loading.
    /// </summary>
    private static LoadingStress StressAtLoading(
        SectionCheckInput basis,
        IReadOnlyList<IDesignCase> cases,
        Guid caseId,
        CancellationToken ct)
    {
        // The dictionary indexer throws if the case has no stress result, and Single throws unless
        // exactly one case has that id.
        var reading = SlsStressWalk.QuasiPermanentConcreteCompression(SlsHistoryOf(basis, ct).Stress[caseId],
            StressActionsOf(basis, cases.Single(loadCase => loadCase.Id == caseId)),
            basis.AxisLetters, StressUnitsOf(basis), new ConcreteStiffness.AtLoading());

        // Only a walked reading carries a section to show at loading; a stated reading gives null
        // here.
        return new LoadingStress(reading.Demand("σ_c", "concrete compressive stress at loading"),
            reading as StressReading.Walked);
    }

    /// <summary>The case's applied action set.</summary>
    private static DesignActions StressActionsOf(SectionCheckInput basis, IDesignCase loadCase) =>
        DesignActions.For(loadCase.Forces, basis.Project.MemberType);

    /// <summary>Force per metre of width on a slab, whole-section otherwise.</summary>
    private static PerMetreUnits StressUnitsOf(SectionCheckInput basis) => PerMetreUnits.For(basis.Project.IsSlab);

    /// <summary>
    /// True when every case has a recorded stress and none of them has concrete in compression.
    /// </summary>
    private static bool NoConcreteInCompression(
        IReadOnlyDictionary<Guid, StressAnalysisResult> stressCache,
        IReadOnlyList<IDesignCase> cases) => cases.All(lc =>
        stressCache.TryGetValue(lc.Id, out var stress) && SlsStressReadings.ConcreteCompression(stress) is null);

    /// <summary>
    /// True when at least one case has a recorded stress and none of those has a bar in tension.
    /// </summary>
    private static bool NoBarInTension(
        IReadOnlyDictionary<Guid, StressAnalysisResult> stressCache,
        IReadOnlyList<IDesignCase> cases)
    {
        // Unlike NoConcreteInCompression, cases without a stress are ignored rather than making
        // the result false.
        var stressed = cases.Where(lc => stressCache.ContainsKey(lc.Id)).ToList();
        // With no stressed case the answer is false; for example, three cases of which one is
        // stressed with no tensile bar give true.
        return stressed.Count > 0
               && stressed.All(lc => SlsStressReadings.MostTensileBar(stressCache[lc.Id]) is null);
    }

    /// <summary>
    /// Withdraws a quasi-permanent row into information, noting whether the non-linear creep factor was
    /// raised above 1 for the stage.
    /// </summary>
    internal static DesignCheckResult QuasiPermanentBeyondLinearCreep(
        DesignCheckResult row,
        StepExpr factor, double stressStrengthRatio, string stage) => BeyondLinearCreep(row,
            factor.Evaluate() > 1.0
                ? SlsStressCopy.NonLinearCreepApplied(factor.Evaluate(), stage)
                : SlsStressCopy.NonLinearCreepNotRaised(stressStrengthRatio, stage),
            factor);

    /// <summary>Notes on the row that linear creep applies for the compression found against the allowable stress.</summary>
    internal static DesignCheckResult WithinLinearCreep(DesignCheckResult row, SlsConcreteStressResult quasiPermanent)
    {
        // Both figures are passed in megapascals for the note text.
        var note = SlsStressCopy.LinearCreepApplies(quasiPermanent.MaxCompression.Megapascals,
            quasiPermanent.AllowableStress.Megapascals);
        // The row becomes information but keeps its own status, unlike BeyondLinearCreep, which
        // forces Pass.
        return row with
        {
            Standing = new RowStanding.Information(note, new InformationFigure.Shown()),
            Disclosure = DesignCheckDisclosure.For(note, row.Disclosure?.DetailNote),
        };
    }

    /// <summary>
    /// On a measured concrete-stress row, evaluates the non-linear creep factor from the stress at loading of the
    /// governing case; above 1 the row becomes information with the creep caveat and carries the section at loading.
    /// </summary>
    private static DesignCheckResult InTheSectionBeyondLinearCreep(DesignCheckResult row,
        SectionCheckInput basis, Func<SlsConcreteStressResult, Guid, LoadingStress> stressAtLoading)
    {
        // Only a pass or fail row whose popup is a concrete-stress result is tested; all other
        // rows return unchanged.
        if (row is not { Status: DesignCheckStatus.Fail or DesignCheckStatus.Pass, Popup: SlsConcreteStressResult quasiPermanent })
            return row;

        // The stress at loading is read for the row's governing case, through whichever delegate
        // the caller chose.
        var stressAtLoadingCase = stressAtLoading(quasiPermanent, row.GoverningLoadCaseId);
        // The factor depends on the stress at loading, the strength, the cement-class time
        // coefficient and the loading age in days.
        var factor = EC2StressLimitCalculator.NonLinearCreepFactorAtLoading(stressAtLoadingCase.Stress,
            quasiPermanent.Strength, EC2Formulas.s_time_development(basis.Project.CementClass),
            basis.Project.CreepLoadingAge_days);

        // A factor of exactly 1 leaves the row as it is. Above 1, BeyondLinearCreep clears
        // SectionAtLoading first, so the section at loading must be set afterwards, as the
        // following with-expression does.
        return factor.Evaluate() > 1.0
            ? BeyondLinearCreep(row, NonLinearCreepCaveat(basis.Project.Creep), factor)
                with { SectionAtLoading = stressAtLoadingCase.Section }
            : row;
    }

    /// <summary>Withdraws the row into plain information carrying the non-linear creep note and factor.</summary>
    private static DesignCheckResult BeyondLinearCreep(DesignCheckResult row, string note, StepExpr factor) =>
        row with
        {
            SectionAtLoading = null,
            Status = DesignCheckStatus.Pass,
            Standing = new RowStanding.Information(note, new InformationFigure.Shown()),
            Disclosure = DesignCheckDisclosure.For(note, row.Disclosure?.DetailNote),
            NonLinearCreepFactor = factor,
        };

    /// <summary>Notes on the row that it was read on the cracked section, with its neutral axis depth.</summary>
    internal static DesignCheckResult ReadOnTheCrackedSection(DesignCheckResult row, UnitsNet.Length neutralAxisDepth) =>
        BesideNote(row, SlsStressCopy.ReadOnTheCrackedSection(neutralAxisDepth.Millimeters));

    /// <summary>The non-linear creep caveat for the declared creep basis.</summary>
    private static string NonLinearCreepCaveat(CreepBasis creep) => creep switch
    {
        CreepBasis.Stated =>
            "Non-linear creep applies above $k_2 f_{ck}$ (EN 1992-1-1 §7.2(3), §3.1.4(4)). The stated creep coefficient is taken as linear.",
        CreepBasis.ComputedWithLosses =>
            "Non-linear creep applies above $k_2 f_{ck}$ (EN 1992-1-1 §7.2(3), §3.1.4(4)). Creep coefficients and prestress losses shown assume linear creep.",
        CreepBasis.Computed =>
            "Non-linear creep applies above $k_2 f_{ck}$ (EN 1992-1-1 §7.2(3), §3.1.4(4)). Creep coefficients shown assume linear creep.",
        _ => throw new SwitchExpressionException(creep),
    };

    /// <summary>
    /// Reinforcement stress under the SLS characteristic cases — the staged walk on a composite section,
    /// otherwise the best case beside any withheld cases.
    /// </summary>
    private static DesignCheckResult EvaluateSlsSteelStressCheck(SectionCheckInput basis, RichResultsBuilder rich,
        CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.SlsSteelStress);
        var slsLoadCases = ctx.EvaluatedCases(LimitState.SLS_Characteristic);
        // The missing-combination reason is checked before the reinforcement reason, which in turn
        // comes before the section check.
        if (slsLoadCases.Count == 0)
            return ctx.MissingInput(NoSlsCharacteristicCombinationReason);

        // Without reinforcement there is no bar to read, so no stress is computed.
        if (!basis.Project.HasReinforcement)
            return ctx.MissingInput(NoReinforcementReason);

        if (basis.Section is null)
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

        var staging = StagingOf(basis, slsLoadCases);
        // The SLS history is built even on the composite path, where only the monolithic ranking
        // reads it.
        var history = SlsHistoryOf(basis, ct);

        // On a composite section a stage with no bar in tension is scored as a zero stated stress
        // against the f_yk limits, carrying the no-bar copy.
        DesignCheckResult SteelStressRow() => staging is SectionStaging.Composite composite
            ? StagedRow(ctx, basis, composite, slsLoadCases,
                stressed => StagedBarStress(basis, stressed) ?? new StagedVerdict(EC2StressLimitCalculator.CheckSteelStress(
                    new StressReading.Stated(Pressure.Zero), basis.Project.ReinforcementFyk, StressLimitCoefficients.For(basis.DesignCode.NationalAnnex)),
                    SlsStressCopy.NoBarInTensionUnderCharacteristic),
                unresolvedCaveat: "Steel stress could not be evaluated for any SLS case.", ct)
            : CheckRunner<SectionCheckInput, IDesignCase>.RankToRow(ctx, slsLoadCases, lc => WithinSteelStressLimits(lc.Id, basis, history),
                NoBarInTension(history.Stress, slsLoadCases) ? SlsStressCopy.NoBarInTensionUnderCharacteristic : SlsStressCopy.NoSlsCaseForSteelStress);

        // Only a monolithic staging gets withheld-case handling; any other staging returns the row
        // directly, which for a non-composite kind means the plain ranking.
        if (staging is not SectionStaging.Monolithic)
            return SteelStressRow();

        return BesideWithheldCases(ctx, history.CaseOutcomes, slsLoadCases, SteelStressRow);
    }
}
