/*
 * Runs the Eurocode 2 serviceability crack-width check for a restrained section under imposed
 * deformation, reporting each outcome through a check context. It first passes through a chain of
 * gates: switch, declared restraint, reinforcement, section, tension layout and crack-width limit.
 * Each gate returns early with a switched-off, waiting or missing-input result. Internally
 * restrained members leave for their own arm. Otherwise an edge arm, an end arm or both are built:
 * each early-age episode is computed at once, while each long-term episode is held as a closure
 * over a shared age state. The closures run only after the combined early-age cracking outcome is
 * known, and the governing episode is then registered as pseudo-cases and returned as the row.
 * Helper methods build the explanatory notes and the tension-steel layout the arms share.
 */
using System;
using System.Globalization;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;
using static ZalroNo.Section.DesignCodes.Eurocode2.Restraint.RestraintFactor;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// EC2 SLS crack-width check for imposed deformations in a restrained member.
    /// Internal restraint is evaluated on its own; otherwise the declared edge and/or
    /// end restraint arms are evaluated, each with an early-age and a long-term episode,
    /// and the worst episode governs the row.
    /// </summary>
    internal static DesignCheckResult CalculateSlsRestraintCrackWidthCheck(
        SectionCheckInput basis,
        RichResultsBuilder rich)
    {
        // The context starts as the plain restraint crack-width check; it may be swapped below for
        // the CIRIA C766 variant, so every later return goes through whichever context is current.
        var context = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.SlsRestraintCrackWidth);

        var prjF = basis.Project;

        // The opt-in switch is tested before anything else, so a project that leaves it off never
        // reaches the input gates and never sees a missing-input result.
        if (!prjF.ChecksRestraintCracking)
            return context.SwitchedOff(
                "Section assumed free to contract, so early-age and long-term imposed deformations are not checked for cracking.",
                CheckSwitch.RestraintCrackWidthOptIn);

        // Any restraint reading that is not a Restrained subtype, including no reading at all,
        // stops here; the pattern also binds restrained for every later step.
        if (prjF.Restraint is not RestraintReading.Restrained restrained)
            return context.WaitingOnRowSetting(
                "No restraint condition declared for this section, so imposed-deformation cracking is not checked. Set End restraint in this row's settings to evaluate it.");

        // The methodology swap happens before the reinforcement and section gates, so their
        // missing-input results are also reported under the CIRIA C766 context.
        if (restrained.Methodology == RestraintMethodology.CiriaC766)
            context = CheckContext<SectionCheckInput, IDesignCase>.ForRestraintCrackWidthUnderCiriaC766(basis, rich);

        if (!prjF.HasReinforcement)
            return context.MissingInput(NoReinforcementReason);
        var section = basis.Section;
        if (section is null)
            return context.MissingInput(SectionUnavailableReasonFor(context.Basis));
        // Prestressed sections are rejected before the crack-spacing and layout work is done.
        if (section is PrestressedSection)
            return context.NotImplemented("This check is not implemented for prestressed sections.");
        var nationalAnnex = basis.DesignCode.NationalAnnex;
        // The crack-spacing coefficients carry the National Annex used later for the effective
        // tension depth rule and the size factor in the layout.
        var crackSpacing = CrackSpacing(basis, RhoPEffRule.Floored);
        // A null layout means the crack-control steel area is zero or negative, so it reports the
        // same reason as having no reinforcement at all.
        if (BuildRestraintTensionLayout(prjF, section, crackSpacing) is not { } layout)
            return context.MissingInput(NoReinforcementReason);

        // A null limit switches the check off; the message depends on whether the exposure class
        // is automatic, which names that class, or entered by hand.
        var effectiveWMax = GetEffectiveMaxCrackWidth(prjF, nationalAnnex);
        if (effectiveWMax is null)
            return context.SwitchedOff(
                prjF.Exposure.IsAutomatic
                    ? CrackControlCopy.NoPublishedCrackWidth(prjF.Exposure.ExposureClass)
                    : "No max crack width is set in Exposure Class settings.",
                CheckSwitch.ExposureClassCrackWidthLimit);

        // The 28-day properties read here are scaled to the cracking age through early wherever an
        // arm needs early-age values.
        var fck = UnitsNet.Pressure.FromMegapascals(basis.ConcreteGrade.Fck_MPa);
        double fctm28_MPa = basis.ConcreteGrade.Fctm_MPa!.Value;
        double Ecm28_MPa = basis.Ecm.Megapascals;
        double cementRatePerDay = EC2Formulas.s_time_development(prjF.CementClass);
        double earlyAgeCrackingAge_days = restrained.EarlyAgeCrackingAge_days;
        double Es_MPa = layout.Es_MPa;
        // early pairs the cement-class development rate with the declared cracking age; its Fctm
        // and Ecm methods turn 28-day values into early-age ones.
        var early = ConcreteAtAge.ByAge(cementRatePerDay, earlyAgeCrackingAge_days);

        // Internal restraint returns its own single-episode row, so none of the edge or end
        // machinery below runs for it.
        if (restrained is RestraintReading.InternallyRestrained withInternal)
            return CalculateInternalRestraintArm(context, rich, withInternal, layout, nationalAnnex, effectiveWMax, fctm28_MPa, Ecm28_MPa, early);

        var fcm = UnitsNet.Pressure.FromMegapascals(basis.ConcreteGrade.Fcm_MPa!.Value);
        var version = basis.DesignCode.Version;
        var cementClass = prjF.CementClass;
        // The restrained concrete's state, read by the arms' closures.
        var ageState = new RestraintAgeState
        {
            version = version, fck = fck, fcm = fcm, cementClass = cementClass, restrained = restrained, early = early,
            fctm28_MPa = fctm28_MPa, Ecm28_MPa = Ecm28_MPa, nationalAnnex = nationalAnnex,
        };
        // The autogenous strain at the cracking age is stored in the shared age state and kept as
        // a local for the edge early-age episodes.
        double epsCa = ageState.epsCa = ageState.AutogenousStrainAt(earlyAgeCrackingAge_days);
        SlsRestraintCrackWidthResult? edgeArm = null;
        SlsRestraintCrackWidthResult? endArm = null;
        string? edgeNote = null;
        string? endNote = null;
        bool includesEnd = restrained.IncludesEndMechanism;
        // bothArms is true only when an edge mechanism also declares the end mechanism; an
        // end-only or edge-only reading takes the single-arm path at the end.
        bool bothArms = restrained is RestraintReading.EdgeMechanism && includesEnd;
        SlsRestraintCrackWidthEpisodeResult? edgeEarlyAge = null;
        SlsRestraintCrackWidthEpisodeResult? endEarlyAge = null;
        // The long-term episodes depend on whether either arm cracked at early age,
        // so they are built only once both early-age episodes are known.
        Func<EarlyAgeCrackingOutcome, SlsRestraintCrackWidthEpisodeResult>? edgeLongTermAt = null;
        Func<EarlyAgeCrackingOutcome, SlsRestraintCrackWidthEpisodeResult>? endLongTermAt = null;

        // Edge restraint arm: CIRIA C766 Eq. 3.6 or EN 1992-3 Eq. M.3.
        if (restrained is RestraintReading.EdgeMechanism edgeMechanism)
        {
            // T1 is checked first, then T2; the missing value is reported as a waiting row setting
            // rather than a missing input.
            if (restrained.T1_degC is not { } t1_degC)
                return context.WaitingOnRowSetting(
                    RestraintCrackWidthCopy.EnterT1(includesEnd));
            if (edgeMechanism.T2_degC is not { } t2_degC)
                return context.WaitingOnRowSetting(
                    RestraintCrackWidthCopy.EnterT2(includesEnd));

            var notionalSize_mm = prjF.DryingNotionalSize_mm.Value;

            // Only the 2004 version needs a positive notional size; writing the test as !(x > 0)
            // also stops a NaN size, which a plain x <= 0 test would let through.
            if (version is Eurocode2Version2004 && !(notionalSize_mm > 0))
                return context.MissingInput(MissingInputReason.DryingExposure(RestraintCrackWidthCopy.NoFaceExposedToDrying(includesEnd)));
            // The ultimate drying shrinkage is computed once and handed to whichever edge variant
            // applies, through the temperatures object used by its long-term closure.
            var epsCdInf = version.UltimateDryingShrinkage(new UltimateDryingShrinkageInputs(
                fcm, prjF.RelativeHumidity, cementClass, notionalSize_mm));
            // The edge arms receive tensile strength and stiffness already scaled to the cracking
            // age, unlike the end arm, which is given the 28-day fctm and scales it itself.
            double fctm_MPa = early.Fctm(fctm28_MPa).Value.Megapascals;
            double Ecm_MPa = early.Ecm(Ecm28_MPa).Value.Megapascals;

            // The two edge readings are handled separately, and any other subtype throws rather
            // than producing a row.
            if (edgeMechanism.Edge is RestraintEdgeReading.CiriaEdge edge)
            {
                // The CIRIA edge needs an aggregate and all three of R1, R2 and R3; each missing
                // one is reported in that order, one at a time.
                if (edge.Aggregate is not { } aggregate)
                    return context.WaitingOnRowSetting(
                        RestraintCrackWidthCopy.SelectEdgeAggregate(includesEnd));
                if (edge.R1 is not { } r1)
                    return context.WaitingOnRowSetting(RestraintCrackWidthCopy.EnterR1(includesEnd));
                if (edge.R2 is not { } r2)
                    return context.WaitingOnRowSetting(RestraintCrackWidthCopy.EnterR2(includesEnd));
                if (edge.R3 is not { } r3)
                    return context.WaitingOnRowSetting(RestraintCrackWidthCopy.EnterR3(includesEnd));

                // The CIRIA long-term episode works from the 28-day autogenous strain, whereas the
                // EN variant below uses the ultimate value.
                var epsCa28 = ageState.AutogenousStrainAt(28d);

                var edgeLayout = new SlsEdgeRestraintCrackWidthCalculator.CiriaEdgeRestraintLayout(
                    aggregate.Rock, aggregate.Sand, r1, r2, r3, layout.Faces, layout.H_mm, 0d, effectiveWMax);

                // Only the early-age episode is built now; its Cracked flag feeds the combined
                // onset outcome further down.
                edgeEarlyAge = SlsEdgeRestraintCrackWidthCalculator.BuildCiriaEdgeEarlyAge(
                    edgeLayout, nationalAnnex,
                    t1_degC, epsCa, fctm_MPa, Ecm_MPa);
                // The Build method of the initialised object is captured as the long-term function
                // and is called only once the onset outcome is known.
                edgeLongTermAt = new CiriaEdgeLongTerm
                {
                    ciriaLayout = edgeLayout, epsCa28 = epsCa28,
                    temperatures = new RestraintTemperatures { t1_degC = t1_degC, t2_degC = t2_degC, epsCdInf = epsCdInf, ageState = ageState },
                }.Build;
                edgeNote = "Edge restraint (CIRIA C766 Eq. 3.6): $w_k = s_{r,max} (\\varepsilon_r - 0.5 \\varepsilon_{ctu})$, gated on cracking onset - below the tensile strain capacity $\\varepsilon_{ctu}$ the episode reports an uncracked $w_k$ = 0. Under C766 the $T_2$ range is the DIFFERENTIAL seasonal change between the member and the restraining element (near zero for a wall and its base in one climate), and $\\varepsilon_{cd}$ assumes the restraining element is dimensionally stable (C766 §4.7.3). Methodology: CIRIA C766, UK guidance not referenced by EKS or the Norwegian NA; the National Annex still supplies $k_3/k_4$.";
            }
            else if (edgeMechanism.Edge is RestraintEdgeReading.EnEdge en)
            {
                // The EN edge layout takes its restraint factor from the declared R_ax through
                // FigL1.
                var edgeLayout = new SlsEdgeRestraintCrackWidthCalculator.EdgeRestraintLayout(
                    new FigL1 { R = en.R_ax }, layout.Faces, layout.H_mm, 0d, effectiveWMax);
                // The ultimate autogenous shrinkage replaces the 28-day value that the CIRIA edge
                // variant uses for its long-term episode.
                var epsCaInf = version.UltimateAutogenousShrinkage(
                    new UltimateAutogenousShrinkageInputs(fck, fcm, cementClass));
                edgeEarlyAge = SlsEdgeRestraintCrackWidthCalculator.BuildEdgeEarlyAge(
                    edgeLayout, nationalAnnex,
                    t1_degC, epsCa, fctm_MPa, Ecm_MPa);
                edgeLongTermAt = new EdgeLongTerm
                {
                    edgeLayout = edgeLayout, epsCaInf = epsCaInf,
                    temperatures = new RestraintTemperatures { t1_degC = t1_degC, t2_degC = t2_degC, epsCdInf = epsCdInf, ageState = ageState },
                }.Build;
                edgeNote = "Edge restraint (EN 1992-3 Eq. M.3): $w_k = s_{r,max} \\cdot R_{ax} \\cdot \\varepsilon_{free}$, gated on cracking onset - below the tensile strain capacity $f_{ct,eff}/E_{cm}$ the episode reports an uncracked $w_k$ = 0. Onset uses the un-relaxed $E_{cm}$ (no creep), the conservative side in 2004 mode.";
            }
            else
                throw new NotSupportedException(
                    $"Unhandled {nameof(RestraintEdgeReading)} subtype '{edgeMechanism.Edge.GetType().Name}'.");
        }

        // End restraint arm: EN 1992-3 Eq. M.1 or CIRIA C766 Eq. 3.12.
        if (prjF is { Restraint: RestraintReading.Restrained endRestrained } && endRestrained.IncludesEndMechanism)
        {
            // Only the CIRIA end reading needs T1 and an aggregate; an EN end reading goes
            // straight on to the layout.
            if (endRestrained.EndMechanismFactors is RestraintEndReading.CiriaEnd ciriaEnd)
            {
                if (endRestrained.T1_degC is null)
                    return context.WaitingOnRowSetting("Enter the early-age temperature drop $T_1$ (hydration peak to ambient) in this row's settings: CIRIA C766 needs it to test whether the member cracks at all (Eq. 3.3).");
                if (ciriaEnd.Aggregate is null)
                    return context.WaitingOnRowSetting("Select the aggregate in this row's settings: it sets the thermal expansion coefficient $\\alpha_c$ (C766 Table 4.6) and the $E_{cm}$ stiffness coefficient (Table 4.14), which together decide whether the member cracks.");
            }
            // The steel modulus is what is passed as fpd, both to the two alpha_e values and to
            // the end layout.
            double fpd = Es_MPa;
            // alpha_e is taken twice: against the early-age Ecm for the early episode and against
            // the 28-day Ecm for the long-term one.
            double alphaEEarly = EC2CrackWidthCalculator.alpha_e(fpd, early.Ecm(Ecm28_MPa).Value.Megapascals);
            double alphaELong = EC2CrackWidthCalculator.alpha_e(fpd, Ecm28_MPa);

            var endLayout = new SlsRestraintCrackWidthCalculator.EndRestraintLayout(
                layout.Rho, layout.K_size, fpd, layout.Faces, layout.H_mm, 0d, effectiveWMax);
            double? criticalRestraintEnd = null;
            // The switch has no discard arm, so an end reading of any other type throws a
            // SwitchExpressionException; the CIRIA arm also reports the critical end restraint
            // used in the note.
            EndRestraintBasis endBasis = endRestrained.EndMechanismFactors switch
            {
                RestraintEndReading.EnEnd => new EndRestraintBasis.En(),
                RestraintEndReading.CiriaEnd ciria => ageState.CiriaBasis(ciria, out criticalRestraintEnd),
            };
            // The end early-age episode gets the 28-day fctm together with the cement rate and
            // cracking age, and the end calculator uses them to work out the early-age strength
            // itself.
            endEarlyAge = SlsRestraintCrackWidthCalculator.BuildEndRestraintEarlyAge(
                endLayout, nationalAnnex, endBasis, alphaEEarly,
                fctm28_MPa, cementRatePerDay, earlyAgeCrackingAge_days);
            var endMethodology = endBasis.Methodology;
            endLongTermAt = new EndLongTerm
            {
                endLayout = endLayout, endMethodology = endMethodology, alphaELong = alphaELong, ageState = ageState,
            }.Build;
            string eq = endMethodology == RestraintMethodology.CiriaC766 ? "CIRIA C766 Eq. 3.12" : "EN 1992-3 Eq. M.1";
            string fctPolicyNote = endMethodology == RestraintMethodology.CiriaC766
                ? " Methodology: CIRIA C766, UK guidance not referenced by EKS or the Norwegian NA, which bases the width on $f_{ctk,0.05} = 0.7 f_{ctm}$ - 70 per cent of the EN 1992-3 value; the National Annex still supplies $k_3/k_4$."
                : "";
            string alwaysCrackedNote = RestraintCrackWidthCopy.AlwaysCracked(eq);
            // The arm with the EarlyAgeOnset property pattern must stay ahead of the plain Ciria
            // arm; a CIRIA basis without an onset falls through to the always-cracked text plus
            // the critical-restraint note.
            endNote = endBasis switch
            {
                EndRestraintBasis.Ciria { EarlyAgeOnset: not null } =>
                    "The early-age episode is gated on CIRIA C766's cracking criterion (Eq. 3.3): below the tensile strain capacity $\\varepsilon_{ctu}(3)$ the episode reports an uncracked $w_k$ = 0. Above the gate the width is unchanged - end restraint decides whether the member cracks, not how wide (C766 §3.2.1). The long-term episode is not gated: that test needs the $R_2$/$R_3$ factors, so the long-term $w_k$ assumes cracking occurs (the conservative direction)."
                    + fctPolicyNote
                    + CiriaAggregateStiffnessDisclosure(endRestrained),
                EndRestraintBasis.Ciria => alwaysCrackedNote + " " + CiriaCriticalRestraintNote(criticalRestraintEnd) + fctPolicyNote + CiriaAggregateStiffnessDisclosure(endRestrained),
                EndRestraintBasis.En => alwaysCrackedNote + fctPolicyNote,
            };
        }

        // The == true tests treat an arm that was not built as uncracked. For example, an
        // uncracked edge arm and a cracked end arm give Cracked, and both long-term episodes are
        // then built with that outcome.
        bool earlyAgeCracked = edgeEarlyAge?.Cracked == true || endEarlyAge?.Cracked == true;
        EarlyAgeCrackingOutcome onsetOutcome = earlyAgeCracked
            ? EarlyAgeCrackingOutcome.Cracked
            : EarlyAgeCrackingOutcome.Uncracked;

        // Only arms that were built have a long-term function, so each result pairs the early-age
        // episode set with it in the same block.
        if (edgeLongTermAt is not null)
            edgeArm = new SlsRestraintCrackWidthResult(edgeEarlyAge!, edgeLongTermAt(onsetOutcome));
        if (endLongTermAt is not null)
            endArm = new SlsRestraintCrackWidthResult(endEarlyAge!, endLongTermAt(onsetOutcome));

        if (!bothArms)
        {
            // On the single-arm path the edge arm is preferred when present, otherwise the end arm
            // is used.
            var episode = edgeArm ?? endArm!;
            string earlyAgeName = RestraintPseudoCases.EarlyAgeName(earlyAgeCrackingAge_days);
            // Both episodes are registered as pseudo-cases, and the row then names whichever one
            // the result marks as governing.
            rich.AddPseudoCase(DesignCheckType.SlsRestraintCrackWidth, RestraintPseudoCases.EarlyAgeId, earlyAgeName, episode.EarlyAge);
            rich.AddPseudoCase(DesignCheckType.SlsRestraintCrackWidth, RestraintPseudoCases.LongTermId, "Imposed deformation (long term)", episode.LongTerm);
            return context.Row(
                episode.UtilizationRatio,
                episode.EarlyAgeGoverns ? earlyAgeName : "Imposed deformation (long term)",
                episode.EarlyAgeGoverns ? RestraintPseudoCases.EarlyAgeId : RestraintPseudoCases.LongTermId,
                episode,
                edgeNote ?? endNote);
        }

        // Both arms declared: each arm is a derivation pane in its own right and the
        // worst across all four episodes governs the row.
        (bool IsEdge, SlsRestraintCrackWidthResult Result)[] armEpisodes = [(true, edgeArm!), (false, endArm!)];
        // Each arm registers its own early-age and long-term pseudo-cases under mechanism-specific
        // ids, so four are added in total.
        foreach (var (isEdge, armResult) in armEpisodes)
        {
            rich.AddPseudoCase(DesignCheckType.SlsRestraintCrackWidth,
                RestraintPseudoCases.MechanismEarlyAgeId(isEdge), RestraintPseudoCases.MechanismEarlyAgeName(isEdge, earlyAgeCrackingAge_days), armResult.EarlyAge);
            rich.AddPseudoCase(DesignCheckType.SlsRestraintCrackWidth,
                RestraintPseudoCases.MechanismLongTermId(isEdge), RestraintPseudoCases.MechanismLongTermName(isEdge), armResult.LongTerm);
        }
        // The comparison is strict, so a tie goes to the end arm: with both arms at 0.8, the end
        // arm governs.
        bool edgeGoverns = edgeArm!.UtilizationRatio > endArm!.UtilizationRatio;
        var worst = edgeGoverns ? edgeArm : endArm;
        string worstName = worst.EarlyAgeGoverns
            ? RestraintPseudoCases.MechanismEarlyAgeName(edgeGoverns, earlyAgeCrackingAge_days)
            : RestraintPseudoCases.MechanismLongTermName(edgeGoverns);
        Guid worstCase = worst.EarlyAgeGoverns
            ? RestraintPseudoCases.MechanismEarlyAgeId(edgeGoverns)
            : RestraintPseudoCases.MechanismLongTermId(edgeGoverns);
        string combinedExplanation =
            "Edge and end restraint are calculated separately and the worst governs; widths are never combined. The derivation shown is the governing arm's.";
        // The extra wording on shared crack spacing is appended only when the edge arm uses CIRIA
        // C766.
        if (restrained is RestraintReading.EdgeMechanism { Edge: RestraintEdgeReading.CiriaEdge })
            combinedExplanation += " Under CIRIA C766 an early-age crack from EITHER mechanism fixes the long-term crack spacing (the $k_1$ bond coefficient) for both, because crack spacing is a property of the member. This is a conservative reading, not a value taken from C766, which is silent on the combined case.";
        // The notes are joined in a fixed order: the combined explanation, then the edge note,
        // then the end note.
        return context.Row(
            worst.UtilizationRatio,
            worstName,
            worstCase,
            worst,
            CombineNotes(CombineNotes(combinedExplanation, edgeNote), endNote));
    }

    /// <summary>
    /// CIRIA C766 internal-restraint arm: evaluated from the centre-to-surface thermal
    /// differential ΔT and reported as a single early-thermal pseudo-case.
    /// </summary>
    private static DesignCheckResult CalculateInternalRestraintArm(
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        RichResultsBuilder rich,
        RestraintReading.InternallyRestrained restrained,
        RestraintTensionLayout lay,
        ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.IEurocode2NationalAnnex? nationalAnnex,
        AllowableCrackWidth effectiveWMax,
        double fctm28_MPa,
        double Ecm28_MPa,
        ConcreteAtAge early)
    {
        // Delta T is required before the aggregate; each missing value is reported as a waiting
        // row setting.
        if (restrained.DeltaT_degC is not { } deltaT)
            return ctx.WaitingOnRowSetting(
                "Enter the centre-to-surface temperature differential ΔT in this row's settings to evaluate the CIRIA C766 internal-restraint crack width. C766 takes it from a heat-flow model (Appendix A2) and uses it in place of $T_1$.");
        if (restrained.Aggregate is not { } aggregate)
            return ctx.WaitingOnRowSetting(
                "Select the aggregate in this row's settings: it sets the coefficient of thermal expansion $\\alpha_c$ (C766 Table 4.6) and the $E_{cm}$ stiffness coefficient (Table 4.14).");

        // As in the edge arm, strength and stiffness are scaled to the early cracking age before
        // the calculator sees them.
        double fctm_MPa = early.Fctm(fctm28_MPa).Value.Megapascals;
        double Ecm_MPa = early.Ecm(Ecm28_MPa).Value.Megapascals;
        var layout = new SlsInternalRestraintCrackWidthCalculator.CiriaInternalRestraintLayout(
            aggregate.Rock, aggregate.Sand, lay.Faces, lay.H_mm, 0d, effectiveWMax);
        var result = SlsInternalRestraintCrackWidthCalculator.Build(
            layout, nationalAnnex, deltaT, fctm_MPa, Ecm_MPa);

        // The onset strength is fctm scaled by TableLoadLevel, and the stiffness is the early Ecm
        // scaled by the aggregate's stiffness coefficient; both feed only the note threshold, not
        // the result.
        double fctk_MPa = TableLoadLevel * fctm_MPa;
        double Ec_MPa = Ecm_MPa * aggregate.StiffnessCoefficient;
        // The strain capacity, the aggregate's thermal expansion and the fixed factor together
        // give the largest differential that leaves the member uncracked.
        string note = InternalRestraintNote(
            CiriaOnsetCriterion.MaxDeltaTForNoCracking(
                CiriaOnsetCriterion.TensileStrainCapacityEarlyAge(fctk_MPa, Ec_MPa),
                aggregate.ThermalExpansion_perDegC,
                0.42),
            aggregate);
        // The single pseudo-case and the row use the same name and id, so the row points straight
        // at this derivation.
        rich.AddPseudoCase(DesignCheckType.SlsRestraintCrackWidth, RestraintPseudoCases.InternalId, "Imposed deformation (internal restraint, early thermal)", result);
        return ctx.Row(
            result.UtilizationRatio,
            "Imposed deformation (internal restraint, early thermal)",
            RestraintPseudoCases.InternalId,
            result,
            note);
    }

    /// <summary>
    /// The internal-arm detail line: states the cracking threshold and adds the
    /// stiffness note when the aggregate is outside Table 4.14.
    /// </summary>
    private static string InternalRestraintNote(double deltaTMax, ZalroNo.Section.DesignCodes.Eurocode2.Restraint.AggregateSelection aggregate)
    {
        // An infinite or NaN threshold is reported as no differential being able to crack the
        // member; a finite one is shown to one decimal place with invariant culture.
        string threshold = double.IsInfinity(deltaTMax) || double.IsNaN(deltaTMax)
            ? "The aggregate does not contract with temperature, so no differential could crack this member."
            : RestraintCrackWidthCopy.MaximumTemperatureDifferential(DisplayFormat.AsDecimals(deltaTMax, 1, 0, CultureInfo.InvariantCulture));
        // The stiffness text is appended only when the aggregate has no Table 4.14 coefficient;
        // otherwise it adds nothing.
        string stiffness = aggregate.StiffnessIsTable4_14Unknown
            ? RestraintCrackWidthCopy.Table4_14UnknownStiffness(aggregate.Rock)
            : "";
        return RestraintCrackWidthCopy.InternalRestraintMechanism(threshold) + stiffness;
    }

    /// <summary>
    /// Note for a CIRIA C766 end arm without an early-age onset: states the critical
    /// end restraint, or that there is none to report.
    /// </summary>
    private static string CiriaCriticalRestraintNote(double? criticalRestraint)
    {
        // A null, infinite or NaN critical restraint all lead to the same fixed message, and only
        // a finite value is formatted as a coefficient.
        if (criticalRestraint is not { } cr || double.IsInfinity(cr) || double.IsNaN(cr))
            return "The end restraint $R_{end}$ is not declared, so this check assumes cracking occurs. There is no critical restraint to report: the early-age contraction is zero, so no restraint could crack this member at early age. Enter $R_{end}$ in this row's settings for an exact verdict.";
        return RestraintCrackWidthCopy.CriticalRestraint(DisplayFormat.AsCoefficient(cr, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Warns when a CIRIA end mechanism's aggregate has no Table 4.14 stiffness;
    /// empty otherwise.
    /// </summary>
    private static string CiriaAggregateStiffnessDisclosure(RestraintReading.Restrained restrained)
    {
        // Empty unless the end reading is CIRIA with an aggregate selected and that aggregate's
        // Table 4.14 stiffness is unknown.
        if (restrained.EndMechanismFactors is not RestraintEndReading.CiriaEnd { Aggregate: { } aggregate }
            || !aggregate.StiffnessIsTable4_14Unknown)
            return "";

        return RestraintCrackWidthCopy.Table4_14UnknownStiffnessPreferMeasured(aggregate.Rock);
    }

    /// <summary>
    /// Builds the tension-steel layout the SLS restraint check works from, or null when
    /// the section carries no crack-control reinforcement.
    /// </summary>
    private static RestraintTensionLayout? BuildRestraintTensionLayout(
        ProjectFacts project,
        ConcreteSection section,
        CrackSpacingCoefficients crackSpacing)
    {
        // The area is checked together with the reinforcement flag, so a project flagged as
        // reinforced but with no crack-control area still yields null.
        double A_s_mm2 = CrackControlSteelArea_mm2(project);
        if (!project.HasReinforcement || A_s_mm2 <= 0d)
            return null;
        double h_mm = project.SectionHeight_mm;
        // k1 ranks the faces by calling the closure for each one, which takes the steel within
        // that face's band using the effective tension depth rule of the spacing's National Annex.
        var k1 = new RestrainedFaces.RankedOnTheRowsK1(
            section,
            crackSpacing,
            face => SteelInTheBandOf(project, section, face, h_mm, EffectiveTensionDepthRule.For(crackSpacing.NationalAnnex)));
        // The size factor depends only on the National Annex and the section height.
        var k_size = CrackControlSizeFactor.Resolve(crackSpacing.NationalAnnex, h_mm);
        double E_s_MPa = project.ReinforcementEs.Megapascals;
        // Rho is the crack-control area over the gross area: 1000 mm² over 200000 mm² gives 0.005.
        return new RestraintTensionLayout(A_s_mm2 / project.GrossArea_mm2, k1, h_mm, k_size, E_s_MPa);
    }
}
