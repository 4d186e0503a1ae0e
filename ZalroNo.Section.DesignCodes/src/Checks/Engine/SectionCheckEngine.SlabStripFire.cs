/*
 * Checks the axis distance of a slab strip in fire, and builds and caches the SLS stress histories
 * of a section. The fire entry point checks its inputs in a fixed order. It keeps only
 * positive-area layers in the lower half of the slab and refuses any carried case read as tension.
 * It then dispatches on the support condition. The continuous path tests each case's load level,
 * and the simply supported path tests each case's steel against its fire demand. Both paths store
 * one result per case id for CheckRunner to rank into a row. SlsHistoryOf caches a history in
 * which tensile, uncracked SLS cases are re-read as cracked, and LongTermHistoryOf re-reads
 * quasi-permanent cases over the long-term section on top of it.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>The axis-distance check of a slab strip in fire: the bars and tendons in the lower half
    ///     of the slab against the tabulated axis distance for the fire class and the support condition
    ///     given in <see cref="SectionCheckInput"/>'s fire section.</summary>
    /// <remarks>Refuses where the support condition, the layers or the fire combinations are missing;
    ///     for post-tensioned tendons; where no layer lies in the lower half of the slab; and for a fire
    ///     case read as tension.</remarks>
    private static DesignCheckResult CalculateSlabStripFireAxisDistanceCheck(
        SectionCheckInput basis,
        RichResultsBuilder rich,
        FireOutline.SlabStrip strip,
        FireClass fireClass,
        CancellationToken ct)
    {
        DesignCheckResult? stop = null;
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.FireAxisDistance);
        // The fire section is read without a null check, so the caller must only reach here with
        // one present.
        FireSectionReading fire = basis.Project.FireSection!.Value;
        List<IDesignCase> fireCases = FireCases(ctx);
        // The pure-compression refusal runs before every other input check, so it takes precedence
        // over a missing support condition.
        if ((stop = PureCompressionMemberDoor(ctx, fireCases, SlabCompressionRow)) is not null)
            return stop;
        if (fire.Support is not { } support)
            return ctx.MissingInput(NoSupportConditionReason);

        // Every bar and strand layer of the slab's reading, in depth or height.
        var bars = basis.Project.SlabLayers
            .Where(l => l.AsPerMetre_mm2 > 0)
            .Select(l => new FireSteelLevel(
                Length.FromMillimeters(l.Depth_Y_mm), Area.FromSquareMillimeters(l.AsPerMetre_mm2)))
            .ToList();
        // As with the bars, layers of zero or negative area are dropped, so they never count
        // toward the emptiness test or the mid-depth note.
        var tendons = fire.SlabTendons
            .Where(l => l.ApPerMetre_mm2 > 0)
            .Select(l => new FireSteelLevel(
                Length.FromMillimeters(l.Depth_Y_mm), Area.FromSquareMillimeters(l.ApPerMetre_mm2)))
            .ToList();

        // Only layers with positive area count, so a slab whose layers all have zero area is
        // refused as missing input.
        if (bars.Count + tendons.Count == 0)
            return ctx.MissingInput(NoSlabLayersReason);
        // Tensioning is only consulted when tendons exist; bars alone pass whatever the tensioning
        // reads.
        if (tendons.Count > 0 && PostTensioned(fire.Tensioning) is { } reason)
            return ctx.NotImplemented(reason);

        // EN 1992-1-2 §5.3 takes the layers arranged in the lower half of the member.
        var eligibleBars = bars.Where(level => EligibleForFireAxisDistance(level, strip)).ToList();
        // Eligibility is judged per layer against the strip, so a tendon layer above mid-depth is
        // excluded even when bars below it remain.
        var eligibleTendons = tendons.Where(level => EligibleForFireAxisDistance(level, strip)).ToList();
        if (eligibleBars.Count + eligibleTendons.Count == 0)
            return ctx.NotImplemented("Not verified: the axis distance is verified for layers in the lower half "
                                      + "of the slab, and it holds none.");
        // This test comes after the layer checks, so a slab with no layers reports that first even
        // when fire combinations are also absent.
        if (fireCases.Count == 0)
            return ctx.MissingInput(NoFireCombinationReason);

        // From here on only the cases this strip carries are used; the regime note still reads
        // every fire case.
        var stripCases = fireCases.Where(lc => strip.Carries(lc)).ToList();
        // The first carried case read as tension refuses the whole check; its message depends on
        // whether that case carries a bending moment.
        IDesignCase? tension = stripCases.FirstOrDefault(lc => Regime(basis, lc) is ForceRegime.Tension);
        if (tension is not null)
            return ctx.NotImplemented(Bends(tension.Forces.Mx_kNm)
                ? FireCheckCopy.TensionWithMoment(tension.Name)
                : FireCheckCopy.TensionWithoutSagging(tension.Name));

        // The "s" and "p" subscripts are only added when bars and tendons are both checked, so a
        // single kind keeps plain notation.
        bool mixed = eligibleBars.Count > 0 && eligibleTendons.Count > 0;
        var steel = new SlabStripFireSteel(
            eligibleBars, eligibleTendons,
            FireSteelNotation.Bars(mixed ? "s" : null),
            FireSteelNotation.Strands(mixed ? "p" : null),
            FireSteel.For(EC2PrestressingSteel.GradeByName(fire.StrandGrade)));

        // The tabulated axis distance depends on the fire duration and the support condition only.
        StepExpr aTable = FireSlabTable.A_tab(fireClass.Duration, support);
        var notes = new List<string>
        {
            SectionCheckEngine.RegimeNote(basis, fireCases),
        };
        // With 3 positive-area layers of which 2 lie in the lower half, 2 < 3 adds this note.
        if (eligibleBars.Count + eligibleTendons.Count < bars.Count + tendons.Count)
            notes.Add("Layers above mid-depth are not counted.");

        // A support condition outside the two handled values throws rather than producing a row.
        return support switch
        {
            SupportCondition.SimplySupported => SimplySupportedAxisDistanceRow(
                basis, rich, ctx, stripCases, aTable, steel, notes, ct),
            SupportCondition.Continuous => ContinuousAxisDistanceRow(basis, ctx, stripCases, aTable, steel, notes, ct),
            _ => throw new SwitchExpressionException(support),
        };
    }

    /// <summary>The reason tendons of this tensioning are not verified, or <c>null</c> for pre-tensioned ones.</summary>
    private static string? PostTensioned(TendonTensioning tensioning) => tensioning switch
    {
        TendonTensioning.PreTensioned => null,
        TendonTensioning.PostTensionedBonded => "Not verified: the row reads pre-tensioned tendons, and these are "
                                               + "post-tensioned.",
        TendonTensioning.PostTensionedUnbonded => "Not verified: unbonded tendons are outside EN 1992-1-2 §5.2(7).",
        _ => throw new SwitchExpressionException(tensioning),
    };

    /// <summary>The axis-distance row for a slab read as <see cref="SupportCondition.Continuous"/>: the
    ///     tendons take the continuous adjustment, and each fire case's load level must not exceed the
    ///     tabulated 0,7.</summary>
    private static DesignCheckResult ContinuousAxisDistanceRow(
        SectionCheckInput basis,
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        IReadOnlyList<IDesignCase> fireCases,
        StepExpr aTable,
        SlabStripFireSteel steel,
        List<string> notes,
        CancellationToken ct)
    {
        // The steel result does not depend on the fire case, so it is computed once and reused for
        // every case; only the load-level limit differs per case.
        FireAxisDistanceResult result = PerSteel(
            steel.Bars.Count > 0
                ? FireAxisDistance.Check(aTable, new FireAxisAdjustment.None(), steel.Bars, steel.BarNotation)
                : null,
            steel.Tendons.Count > 0
                ? FireAxisDistance.Check(
                    aTable,
                    FireAxisDistance.Continuous(steel.Prestressing, steel.TendonNotation),
                    steel.Tendons,
                    steel.TendonNotation)
                : null);

        // The load level: the fire moment against the largest ULS moment of the same sense.
        string momentUnit = PerMetreUnits.For(basis.Project.IsSlab).MomentLabel;
        var results = new Dictionary<Guid, FireAxisDistanceResult>();
        foreach (IDesignCase lc in fireCases)
        {
            // A null load level means the case bends in a sense that no ULS case carries, which is
            // reported as missing input for the whole check.
            StepExpr? loadLevel = LoadLevel(ctx, lc, momentUnit);
            if (loadLevel is null) return ctx.MissingInput(NoUlsMomentForLoadLevelReason);
            // The first case whose load level exceeds the tabulated value refuses the whole check
            // and names that case.
            if (loadLevel.Evaluate() > TableLoadLevel)
                return ctx.NotImplemented(FireCheckCopy.LoadLevelAboveTables(loadLevel.Evaluate(), lc.Name));
            // The load-level limit is placed ahead of the steel limits in each case's result.
            results[lc.Id] = result with
            {
                LimitChecks = new[]
                {
                    new LimitCheck(
                        Description: "Load level in fire",
                        Subject: loadLevel,
                        Op: LimitOperator.LessOrEqual,
                        Limit: new Const(TableLoadLevel),
                        EurocodeRef: "EN 1992-1-2 §5.2(3)"),
                }.Concat(result.LimitChecks).ToArray(),
            };
        }
        // Every case has a dictionary entry by this point, because the loop either returned early
        // or stored a result for each case.
        return CheckRunner<SectionCheckInput, IDesignCase>.RankToRowRequired(ctx, fireCases, lc => results[lc.Id],
            detailNote: string.Join(" ", Enumerable.Concat(
                notes,
                ["Read as continuous: redistribution at normal temperature at most 15 % "
                 + "(EN 1992-1-2 §5.7.3(2)) and top steel over each support to 0.3 $l_{eff}$ by Eq. (5.11) "
                 + "(§5.6.2(3)). Neither is verified."])),
            ct: ct);
    }

    /// <summary>The axis-distance row for a slab read as <see cref="SupportCondition.SimplySupported"/>:
    ///     per fire case, the bars and the tendons are checked against the fire demand at the case's
    ///     anchorage reading; the governing case carries its bond.</summary>
    private static DesignCheckResult SimplySupportedAxisDistanceRow(
        SectionCheckInput basis,
        RichResultsBuilder rich,
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        IReadOnlyList<IDesignCase> fireCases,
        StepExpr aTable,
        SlabStripFireSteel steel,
        List<string> notes,
        CancellationToken ct)
    {
        ConcreteSection? bonded = basis.UlsBondedSection;
        // The simply supported path needs the bonded ULS section for the anchorage readings;
        // without it the check is missing input.
        if (bonded is null) return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));
        // The readings are keyed by case id and looked up per case below, and again for the
        // governing case.
        var readings = SectionCheckEngine.FireReadings(basis, rich, bonded, fireCases);

        double gammaM0 = basis.DesignCode.GetSteelSafetyFactor();
        // Bars use the project's characteristic reinforcement yield strength, while tendons use
        // the strand-grade material held in steel.Prestressing.
        var defoldReinforcing = new FireSteel.Reinforcing(basis.Project.ReinforcementFyk);

        var results = new Dictionary<Guid, FireAxisDistanceResult>();
        foreach (IDesignCase lc in fireCases)
        {
            // Cancellation is checked once per fire case, before the case's demand is resolved.
            ct.ThrowIfCancellationRequested();

            AnchorageReading reference = readings[lc.Id];
            // A case whose fire demand cannot be resolved refuses the whole check and names that
            // case.
            FireBendingDemand? demand = FireDemand(basis, reference);
            if (demand is null)
                return ctx.NoBendingResistance(lc.Name, lc.Id,
                    "No bending resistance could be resolved for the fire combination.");

            FireAxisDistanceResult? bars = steel.Bars.Count > 0
                ? Row(steel.Bars, defoldReinforcing, steel.BarNotation, aTable, gammaM0, demand)
                : null;
            FireAxisDistanceResult? tendons = steel.Tendons.Count > 0
                ? Row(steel.Tendons, steel.Prestressing, steel.TendonNotation, aTable, gammaM0, demand)
                : null;
            // Row returning null for a kind that is present stops the check; the refusal still
            // carries the bond of the case being read.
            if ((steel.Bars.Count > 0 && bars is null) || (steel.Tendons.Count > 0 && tendons is null))
                return ctx.NotImplemented(
                    "Not verified: $\\theta_{cr}$ is below 350 °C, where temperature profiles are needed "
                    + "(EN 1992-1-2 §5.2(8))."
                ) with { Bond = AnchorageBond(basis, reference) };

            // PerSteel drops the kind that was not checked, so a bars-only slab keeps just the bar
            // result.
            results[lc.Id] = PerSteel(bars, tendons);
        }

        DesignCheckResult row = CheckRunner<SectionCheckInput, IDesignCase>.RankToRowRequired(ctx, fireCases,
            lc => results[lc.Id],
            detailNote: string.Join(" ", Enumerable.Concat(notes,
                ["The steel stress divides by the cold bending resistance the bending row reads at this section."])),
            ct: ct);
        // The bond of the governing case is attached only when its reading exists and yields a
        // bond; otherwise the ranked row is returned unchanged.
        return readings.TryGetValue(row.GoverningLoadCaseId, out AnchorageReading? goveringReading) &&
               AnchorageBond(basis, goveringReading) is { } bond
            ? row with { Bond = bond }
            : row;
    }

    /// <summary>The verdict over the bars and the tendons that were given.</summary>
    private static FireAxisDistanceResult PerSteel(FireAxisDistanceResult? bars, FireAxisDistanceResult? tendons) =>
        FireAxisDistanceResult.Front(
            [.. new[] { bars, tendons }.OfType<FireAxisDistanceResult>()], []);

    /// <summary>The load level of one fire case, EN 1992-1-2 Eq. (2.4): the fire moment over the largest
    ///     moment any ULS case carries in the same sense. A case without moment has load level zero; a
    ///     moment with no ULS case of that sense gives <c>null</c>, which the caller refuses as missing
    ///     input.</summary>
    private static StepExpr? LoadLevel(CheckContext<SectionCheckInput, IDesignCase> ctx, IDesignCase fireCase, string momentUnit)
    {
        // The sign is -1, 0 or +1, and it selects which ULS moments count as the same sense.
        int sense = Math.Sign(fireCase.Forces.Mx_kNm);
        // Multiplying by the sign turns same-sense moments positive, so a fire moment of -20
        // against ULS moments of 50, -40 and -30 gives 40 and a load level of 0.5. With no
        // resistance cases at all, the maximum defaults to 0.
        double largestMoment = ctx.ResistanceCases().Select(lc => sense * lc.Forces.Mx_kNm).DefaultIfEmpty(0).Max();
        // A nonzero fire moment with no positive same-sense ULS moment has no denominator, so the
        // function returns null.
        if (sense != 0 && largestMoment <= 0) return null;

        // A zero fire moment gives a constant zero ratio and never divides.
        Expr ratio = sense == 0
            ? new Const(0)
            : (Expr.Var("M_Ed,fi", Math.Abs(fireCase.Forces.Mx_kNm), momentUnit) with
            {
                Label = "design bending moment in fire",
            }) / (Expr.Var("M_Ed", largestMoment, momentUnit) with
            {
                Label = "design bending moment",
            });

        return Expr.Step("η_fi", ratio, "Load level in fire", UnitConversion.Dimensionless, 2) with
        {
            EurocodeRef = "EN 1992-1-2 Eq. (2.4)",
            Explanation = "$M_{Ed}$ is the largest ULS moment in the fire combination's sense.",
        };
    }

    /// <summary>The regime note over the fire cases: the flexural lines, a line for each case in tension
    ///     read as flexure, and the compression-member regime.</summary>
    private static string RegimeNote(SectionCheckInput basis, IReadOnlyList<IDesignCase> fireCases)
    {
        // The force unit follows whether the project is a slab, so per-metre labels are used where
        // they apply.
        string unit = PerMetreUnits.For(basis.Project.IsSlab).ForceLabel;
        var lines = FlexuralLines(basis, fireCases, unit);
        foreach (IDesignCase lc in fireCases)
        {
            // Every fire case in tension gets its own line, whether or not the strip carries it.
            if (Regime(basis, lc) is ForceRegime.Tension t)
                lines.Add(FireCheckCopy.ReadAsFlexuralUnderTension(t.N_kN, unit, lc.Name));
        }
        // The compression-member lines come after the flexural and tension lines, and all are
        // joined by single spaces.
        return string.Join(" ", [.. lines, .. CompressionMemberRegime(basis, fireCases, unit, SlabCompressionRow)]);
    }

    public static SlsHistory SlsHistoryOf(SectionCheckInput basis, CancellationToken ct = default)
    {
        // Histories are cached per input, so later calls with the same input reuse the first read.
        if (SlsHistories.TryGetValue(basis, out SlsHistory? cached))
            return cached;
        // The history is read outside the cache call, so the factory passed to GetValue only hands
        // back the value already read.
        SlsHistory read = ReadSlsHistory(basis, ct);
        return SlsHistories.GetValue(basis, _ => read);
    }

    /// <summary>The SLS history re-read over the long-term section, cached per input.</summary>
    internal static SlsHistory LongTermHistoryOf(
        SectionCheckInput basis, QuasiPermanentSection.LongTerm longTerm, CancellationToken ct)
    {
        if (LongTermHistories.TryGetValue(basis, out SlsHistory? cached))
            return cached;
        // The long-term re-read starts from the cached SLS history, so cases already re-read as
        // cracked stay cracked.
        SlsHistory read = ReadLongTermHistory(basis, SlsHistoryOf(basis, ct), longTerm.Section, ct);
        return LongTermHistories.GetValue(basis, _ => read);
    }

    /// <summary>Re-reads each quasi-permanent case over the long-term section; a case that does not
    ///     converge is withheld.</summary>
    private static SlsHistory ReadLongTermHistory(
        SectionCheckInput basis, SlsHistory history, ConcreteSection longTerm, CancellationToken ct)
    {
        var stress = history.Stress.ToBuilder();
        var outcomes = history.CaseOutcomes.ToBuilder();
        // Only quasi-permanent cases are re-read; every other case keeps its entry from the prior
        // history.
        foreach (IDesignCase lc in basis.LoadCases.Where(lc => lc.LimitState == LimitState.SLS_QuasiPermanent))
        {
            ct.ThrowIfCancellationRequested();
            // Cases without a prior stress result, such as withheld ones, are skipped and keep
            // their existing outcome.
            if (!history.Stress.TryGetValue(lc.Id, out StressAnalysisResult? priorTurn))
                continue;
            DesignActions action = DesignActions.For(lc.Forces, basis.Project.MemberType);
            try
            {
                // The cracked state is carried over from the prior result rather than decided
                // again over the long-term section.
                StressAnalysisResult longTermTurn = priorTurn.IsCracked
                    ? longTerm.CalculateCrackedStresses(action.N, action.Mx, action.My)
                    : longTerm.CalculateUncrackedStresses(action.N, action.Mx, action.My);
                stress[lc.Id] = longTermTurn;
                outcomes[lc.Id] = new SlsCaseOutcome.Evaluated(longTermTurn);
            }
            catch (AnalysisError)
            {
                // A case that fails to converge loses its stress entry, and its outcome becomes
                // withheld while keeping the prior result.
                stress.Remove(lc.Id);
                outcomes[lc.Id] = new SlsCaseOutcome.Withheld.WithheldNonConvergence(priorTurn);
            }
        }
        // The with-expression replaces only the stress and outcome maps, so the threshold cases
        // and governing case carry over.
        return history with { Stress = stress.ToImmutable(), CaseOutcomes = outcomes.ToImmutable() };
    }

    private static SlsHistory ReadSlsHistory(SectionCheckInput basis, CancellationToken ct)
    {
        // This fallback keeps the input's own stresses and outcomes, with no threshold cases and
        // "-" as the governing case.
        var withheld = new SlsHistory(basis.Stress, basis.CaseOutcomes, ImmutableHashSet<Guid>.Empty, "-");
        List<IDesignCase> sls = [.. basis.LoadCases.Where(lc => lc.LimitState.IsSls())];
        ConcreteSection? cracked = basis.Section;
        // The fallback is returned when there is no section, no SLS case, or a staging other than
        // monolithic.
        if (cracked is null || sls.Count == 0 || StagingOf(basis, sls) is not SectionStaging.Monolithic)
            return withheld;

        SlsCrackingReading cracking = ReadSlsCracking(basis, cracked, sls, ct);
        // Re-reading only happens when the section as a whole is judged cracked.
        if (cracking.Verdict is not CrackingVerdict.Cracked)
            return withheld;
        var stress = basis.Stress.ToBuilder();
        var outcomes = basis.CaseOutcomes.ToBuilder();
        ImmutableHashSet<Guid>.Builder thresholdCases = ImmutableHashSet.CreateBuilder<Guid>();
        foreach (IDesignCase lc in sls)
        {
            ct.ThrowIfCancellationRequested();
            // Only cases that were evaluated, are uncracked, and have a positive maximum in their
            // concrete stress field are re-read as cracked.
            if (basis.CaseOutcomes.GetValueOrDefault(lc.Id) is not SlsCaseOutcome.Evaluated { Field: { } resolved }
                || resolved.IsCracked || resolved.ConcreteStressField.GetMaxStress().Item2 <= Pressure.Zero)
                continue;
            DesignActions action = DesignActions.For(lc.Forces, basis.Project.MemberType);
            try
            {
                // The actions are taken from the case's forces and the project's member type, the
                // same way as in the long-term re-read.
                StressAnalysisResult crackedCase = cracked.CalculateCrackedStresses(action.N, action.Mx, action.My);
                stress[lc.Id] = crackedCase;
                outcomes[lc.Id] = new SlsCaseOutcome.Evaluated(crackedCase);
                // Each case re-read as cracked is recorded as a threshold case in the returned
                // history.
                thresholdCases.Add(lc.Id);
            }
            catch (AnalysisError)
            {
                stress.Remove(lc.Id);
                // The withheld outcome keeps the uncracked field that was evaluated before the
                // failed re-read.
                outcomes[lc.Id] = new SlsCaseOutcome.Withheld.WithheldNonConvergence(resolved);
            }
        }
        // The governing case of the cracking reading becomes the history's governing case.
        return new SlsHistory(stress.ToImmutable(), outcomes.ToImmutable(), thresholdCases.ToImmutable(),
            cracking.GoverningCase);
    }
}
