/*
 * Runs two section checks: longitudinal shear between web and flange along a member at ULS, and
 * minimum reinforcement for crack control at SLS. For web-flange shear, a caller-supplied function
 * turns each ULS resistance case into flange panels. Each panel's shear flow is built as an
 * expression from the change in outstand force over the panel length, and checked against code
 * terms, with the transverse steel optionally raised by a ledge tie requirement. The highest
 * utilisation is reported. For minimum reinforcement, the characteristic SLS cases are ranked
 * through a shared scope object. Restrained sections then add early-age and long-term pseudo cases
 * that can take over the governing result, and all notes are merged into one row.
 */
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine
{
    public static partial class SectionCheckEngine
    {
        /// <summary>
        /// The guarded Concrete arm must stay above the unguarded one, because the first matching
        /// arm wins. A reinforced C25 section fails the guard and falls through to the "plain
        /// concrete and reinforced concrete &lt; C30" label.
        /// </summary>
        private static string MaterialName(ZalroNo.Section.DesignCodes.Checks.MemberRows.SupportMaterial material) => material switch
        {
            ZalroNo.Section.DesignCodes.Checks.MemberRows.SupportMaterial.Steel => "steel",
            ZalroNo.Section.DesignCodes.Checks.MemberRows.SupportMaterial.Concrete concrete when concrete.Reinforcement is ZalroNo.Section.DesignCodes.Checks.MemberRows.ConcreteReinforcement.Reinforced && concrete.Grade is { Fck_MPa: >= 30 } => "reinforced concrete ≥ C30",
            ZalroNo.Section.DesignCodes.Checks.MemberRows.SupportMaterial.Concrete => "plain concrete and reinforced concrete < C30",
            ZalroNo.Section.DesignCodes.Checks.MemberRows.SupportMaterial.Brickwork => "brickwork",
        };

        /// <summary>
        /// Any early return ends the whole check, not only the current case. Cancellation is polled
        /// once per design case, before its panels are read.
        /// </summary>
        private static DesignCheckResult CalculateMemberWebFlangeShear(SectionCheckInput basis, RichResultsBuilder rich, Func<IDesignCase, FlangePanelsReading?> panelsFor, CancellationToken ct)
        {
            var context = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.UlsWebFlangeShear);
            var cases = context.ResistanceCases();
            // Having no ULS resistance cases is reported before the section is looked at, so it
            // takes precedence over a missing section.
            if (cases.Count == 0) return context.MissingInput(NoUlsCombinationReason);
            var section = basis.Section;
            if (section is null) return context.MissingInput(SectionUnavailableReasonFor(basis));
            var code = basis.DesignCode;
            var annex = code.NationalAnnex;
            var fck = Pressure.FromMegapascals(basis.ConcreteGrade.Fck_MPa);

            // These terms depend only on the section and fck, so they are computed once and shared
            // by every panel of every case.
            var terms = code.WebFlangeShearTermsFor(section, fck);
            var cotThetaF = basis.Project.CotThetaF;
            // Web-flange settings are dereferenced without a null check, so this check assumes the
            // project has them.
            var transverse = FlangeTransverseSteelOf(basis.Project.WebFlange!.Value.TransverseBars, code);
            // Ledge struts are read only when the member has ledges and the reading comes back as
            // Placed. The reading uses its own context with a fresh member-checks builder rather
            // than rich. In every other case supports is null, and all panels use the transverse
            // steel unchanged.
            LedgeStrutReading.Placed? supports = basis.MemberLedges is { } ledges && ReadLedgeStruts(CheckContext<SectionCheckInput, IDesignCase>.For(basis, RichResultsBuilder.ForMemberChecks(), DesignCheckType.LedgeTie), basis, ledges, cases, "The ledge tie is placed against the links. Switch the links on to check it.") is LedgeStrutReading.Placed r ? r : null;
            (IDesignCase Case, JunctionOutcome Outcome, bool LeftGoverns, bool AnchorageVerified)? strongest = null;
            // The best-so-far tuple is compared across all cases and panels. AnchorageVerified
            // records whether a ledge tie area was combined into the governing panel's steel.
            foreach (var design in cases)
            {
                ct.ThrowIfCancellationRequested();
                // A moment beyond the bending resistance in any case ends the check at once with
                // an unbounded row, whatever earlier cases found. Any reading other than Panels is
                // reported as not evaluable.
                switch (panelsFor(design))
                {
                    case FlangePanelsReading.BeyondBendingResistance:
                        return context.Row(new RowUtilization.Unbounded(new UnboundedCause.Stated("The design moment at a section in the interval is beyond the bending resistance there, so the flange force has no value.")), design.Name, design.Id, null, null, null, null, true, "The design moment at a section in the interval is beyond the bending resistance there, so the flange force has no value.", null);
                    case FlangePanelsReading.Panels counted:
                        // This stays null when there are no placed ledge struts, so no panel finds
                        // a tie.
                        var reading = supports?.ByCase[design.Id];
                        // Created afresh for each case, this caches the required tie area per
                        // side. The ledge derivation therefore runs at most once per side per
                        // case, even when several panels share a side.
                        Dictionary<LedgeSide, Expr> local = new();
                        foreach (var panel in counted.Each)
                        {
                            // The allowed cot θf range depends on whether the panel lies in the
                            // compression flange or the tension flange.
                            var cotRange = panel.CompressionFlange ? annex.CotThetaFCompressionFlange : annex.CotThetaFTensionFlange;
                            var side = panel.Left ? LedgeSide.Left : LedgeSide.Right;
                            var tie = reading?.FirstOrDefault(tie => tie.Ledge.Side == side);
                            // Transverse bending is combined only when flange bars exist and a tie
                            // sits on this side. The assignment inside the conditional both stores
                            // the derived area and yields it. With two left panels, the first
                            // derives and stores the area and the second reads it back. Otherwise
                            // the bars pass through unchanged, possibly as null.
                            var result = code.CheckWebFlangeShear(terms, MemberFlangeFlow(panel), panel.Junction.FlangeThickness, cotThetaF, cotRange,
                                transverse is { } bars && tie is not null ? bars with { TransverseBending = local.TryGetValue(side, out var recorded) ? recorded : local[side] = supports!.Model.Derivation(tie.Case, tie.Ledge).Required } : transverse);
                            // A null result is taken to mean that transverse reinforcement is
                            // required but absent, and the whole check stops as missing input.
                            if (result is null) return context.MissingInput(MissingInputReason.Reinforcement("The longitudinal shear requires transverse reinforcement. Enter the flange bars in the Links menu."));
                            // The comparison is strict, so on equal ratios the earliest case and
                            // panel keep the lead.
                            if (strongest is null || result.UtilizationRatio > strongest.Value.Outcome.Result.UtilizationRatio)
                                strongest = (design, new JunctionOutcome(result, panel.Junction, panel.CompressionFlange, false, false), panel.Left, transverse is not null && tie is not null);
                        }
                        break;
                    default:
                        return context.CouldNotEvaluate(design.Name, design.Id, "The flange force could not be determined at a section in the interval.", true);
                }
            }
            // This is reached only when no case produced any panel at all.
            if (strongest is not { } found) return context.CouldNotEvaluateGeometryRow("The flange force could not be determined at a section in the interval.", true);

            // The note's last sentence depends on whether the governing panel had the ledge tie
            // area combined with its bars.
            var note = DetailNoteFor(found.Outcome, FlangeJunctionsOf(basis).Count, cotThetaF, "The shear comes from the change in longitudinal force in one flange outstand.", found.AnchorageVerified ? "The ledge tie's bar area is combined with this shear. Anchorage of the transverse bars beyond the outstand is not verified." : "Transverse bending of the flange is not combined with this shear, and anchorage of the transverse bars beyond the outstand is not verified.");
            var governingSide = found.LeftGoverns ? "The left outstand governs." : "The right outstand governs.";
            return context.Row(found.Outcome.Result.UtilizationRatio, found.Case.Name, found.Case.Id, found.Outcome.Result, $"{governingSide} {note}");
        }

        /// <summary>
        /// The shear flow is |F_d2 − F_d1| / (x_2 − x_1). For example, F_d1 = 100 kN, F_d2 = 250
        /// kN, x_1 = 0 and x_2 = 1500 mm give ΔF_d = 150 kN and Δx = 1.5 m, so the flow is 100
        /// kN/m. The absolute value makes the result independent of whether the force grows or
        /// shrinks along the panel.
        /// </summary>
        private static Expr MemberFlangeFlow(FlangeShearPanel panel)
        {
            var start = Expr.Var("x_1", panel.Start, LengthUnit.Millimeter) with { Label = "start section position" };
            var end = Expr.Var("x_2", panel.End, LengthUnit.Millimeter) with { Label = "end section position" };
            // The span is held in millimetres and shown in metres. The annotation appears only for
            // panels cut at the support axis.
            var span = Expr.Step("Δ x", end - start, "Distance between sections", UnitConversion.Millimetres_to_Metres) with { Annotation = panel.ZeroAtASupportAxis ? "The moment zero falls inside the bearing, so the panel ends at the support axis." : null };
            var fd1 = OutstandForce(panel.StartForce, 1, "Outstand force at start");
            var fd2 = OutstandForce(panel.EndForce, 2, "Outstand force at end");
            var difference = Expr.Step("Δ F_d", Expr.Abs(fd2 - fd1), "Change in outstand force", UnitConversion.Kilonewtons);
            return Expr.Step(FlowSymbol, difference / span, "Shear flow along the member", UnitConversion.NewtonsPerMillimetre_to_kNPerMetre)
                with
                {
                    // The annotation is attached only when the panel's shorter transmission length
                    // governs.
                    EurocodeRef = ClauseCitation.Reference("6.2.4(3)"),
                    Annotation = panel.ShorterTransmission ? "The shorter transmission length $l_{\\mathrm{pt1}}$ governs. The anchorage cap, built on $l_{\\mathrm{pt2}}$ by Eq. (8.21), does not apply." : null,
                };
        }

        /// <summary>
        /// The outstand force is the sum of its concrete and steel parts in kN. The index gives
        /// subscript 1 for the start section and 2 for the end section.
        /// </summary>
        private static Expr OutstandForce(FlangeOutstandForce force, int index, string description)
        {
            var concrete = Expr.Var(SymbolDef.Natural("F_c").Indexed(index), force.Concrete, ForceUnit.Kilonewton) with { Label = "outstand concrete force" };
            var steel = Expr.Var(SymbolDef.Natural("F_s").Indexed(index), force.Steel, ForceUnit.Kilonewton) with { Label = "outstand steel force" };
            return Expr.Step(SymbolDef.Natural("F_d").Indexed(index), concrete + steel, description, UnitConversion.Kilonewtons);
        }

        /// <summary>
        /// The order of steps matters. A missing section is reported first, then prestressed
        /// sections are routed away, and only then are reinforcement and combinations required.
        /// Restrained sections can still give a result from their pseudo cases when no combination
        /// case exists.
        /// </summary>
        private static DesignCheckResult EvaluateSlsMinReinforcementCrackControlCheck(SectionCheckInput basis, RichResultsBuilder rich)
        {
            var context = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.SlsMinReinforcementCrackControl);

            var project = basis.Project;
            var section = basis.Section;
            if (section is null) return context.MissingInput(SectionUnavailableReasonFor(context.Basis));

            var restraint = project.Restraint;
            // Prestressed sections branch off before the reinforcement check. Slab strips and
            // restrained sections are reported as not implemented.
            if (section is PrestressedSection prestressedSection)
            {
                if (project.IsSlab) return context.NotImplemented("This check is not implemented for prestressed slab strips.");
                return restraint is RestraintReading.Restrained
                    ? context.NotImplemented("This check is not implemented for a restrained prestressed section.")
                    : CalculatePrestressedMinReinforcementCrackControl(context, basis, prestressedSection);
            }
            if (!project.HasReinforcement)
            {
                return context.MissingInput(project.IsSlab ? NoSlabLayersReason : NoReinforcementReason);
            }

            var selection = context.ResolveEvaluatedCombination(LimitState.SLS_Characteristic);
            var evaluatedCombination = selection.EvaluatedCombination;
            var evaluatedLimitState = selection.EvaluatedLimitState;
            var codeHasCombinations = selection.CodePrescribedHasCombinations;
            var cases = selection.EvaluatedCases;
            // Having no cases is fatal only for unrestrained sections. A restrained section goes
            // on and evaluates its imposed-deformation arms.
            if (cases.Count == 0 && restraint is not RestraintReading.Restrained)
                return context.MissingInput(
                    MissingInputReason.Combination(evaluatedLimitState, EvaluatedCombinationProjection.MissingCombinationMessage(evaluatedLimitState)),
                    evaluatedCombination, LimitState.SLS_Characteristic, selection.SuggestedFallback);

            // The effective tensile strength is taken as fctm of the concrete grade, and alpha_e
            // is derived from Es and Ecm.
            var fctEff_MPa = basis.ConcreteGrade.Fctm_MPa.Value;
            var Ec = basis.Ecm.Megapascals;
            var Es_MPa = project.ReinforcementEs.Megapascals;
            var alphaE = EC2CrackWidthCalculator.alpha_e(Es_MPa, Ec);
            var fyk_MPa = project.ReinforcementFyk.Megapascals;
            var nationalAnnex = basis.DesignCode.NationalAnnex;

            var crackSpacing = CrackSpacing(basis, RhoPEffRule.Floored);
            var h_mm = project.SectionHeight_mm;
            var Ac_mm2 = project.GrossArea_mm2;
            var k = CrackControlSizeFactor.Resolve(nationalAnnex, h_mm);
            var effectiveWMax = GetEffectiveMaxCrackWidth(project, nationalAnnex);
            // The note is null when a crack-width limit exists. Otherwise its wording depends on
            // whether the exposure class is set automatically.
            var wMaxMissingNote = effectiveWMax is not null ? null
                : project.Exposure.IsAutomatic ? CrackControlCopy.NoPublishedCrackWidthSigmaSFallback(project.Exposure.ExposureClass)!
                : "No max crack width is set in Exposure Class settings; using $\\sigma_s = f_{yk}$ without the crack-width-limited reduction.";
            var units = PerMetreUnits.For(project.IsSlab);
            var actionScope = project.IsSlab ? MemberType.Slab : MemberType.Beam;
            var division = CrackControlDivision.Of(section);
            // These lists are handed to the scope by reference, so the names that scope.Evaluate
            // adds to them are read here after ranking.
            var couldNotCompleteCaseNames = new List<string>();
            var shallowTensionCaseNames = new List<string>();

            // §7.3.3: the stress comes from the load causing the first crack, so a case
            // the section is never in tension under cannot drive crack control — a
            // reversing design load must not take the result from its opposite face.
            // The ranking's state lives on the scope, whose Evaluate evaluates one case.
            var scope = new MinReinforcementScope
            {
                actionScope = actionScope, section = section, crackSpacing = crackSpacing,
                shallowTensionCaseNames = shallowTensionCaseNames, effectiveWMax = effectiveWMax,
                couldNotCompleteCaseNames = couldNotCompleteCaseNames, project = project, fctEff_MPa = fctEff_MPa,
                alphaE = alphaE, Es_MPa = Es_MPa, Ac_mm2 = Ac_mm2, nationalAnnex = nationalAnnex, k = k,
                fyk_MPa = fyk_MPa, units = units, division = division, h_mm = h_mm,
            };
            // With StrictlyAboveZero, strongest can come back empty when no case has a ratio above
            // zero.
            var strongest = CheckRunner<SectionCheckInput, IDesignCase>.Rank(context, cases, scope.Evaluate, GoverningPick.StrictlyAboveZero);

            // An empty ranking leaves the work and case null and the ratio zero, so driverName is
            // null and driverId is Guid.Empty.
            var worked = strongest is (var theCase, var theRatio, var theWork) ? (theCase, theRatio, theWork) : default;
            var governing = worked.theWork;
            var governingRatio = worked.theRatio;
            var driverName = worked.theCase?.Name;
            var driverId = worked.theCase?.Id ?? Guid.Empty;
            if (restraint is RestraintReading.Restrained restrained)
            {
                var sCement = EC2Formulas.s_time_development(project.CementClass);
                var asTotal_mm2 = CrackControlSteelArea_mm2(project);
                var t_days = restrained.EarlyAgeCrackingAge_days;
                // The pour state is passed by ref to each mechanism. Any change one call makes is
                // therefore seen by later calls, which run in the array's written order.
                var pour = new RestrainedPour { sCement = sCement, t_days = t_days, asTotal_mm2 = asTotal_mm2 };
                SlsMinReinforcementCrackControlResult EarlyAgeMechanism(SlsMinReinforcementCrackControlCalculator.EndRestraintSigmaSInputs? inputs) => scope.EarlyAge(inputs, ref pour);
                SlsMinReinforcementCrackControlResult LongTermMechanism(SlsMinReinforcementCrackControlCalculator.EndRestraintSigmaSInputs? inputs) => scope.LongTerm(inputs, ref pour);
                var endsForce = restrained.IncludesEndMechanism;
                var edgeForce = restrained is RestraintReading.EdgeMechanism;
                var endInputs = (SlsMinReinforcementCrackControlCalculator.EndRestraintSigmaSInputs?)null;
                // End-restraint inputs exist only when the end mechanism applies, a crack-width
                // limit is set and a tension layout can be built. Otherwise the mechanisms receive
                // null.
                if (endsForce && effectiveWMax is { } endWMax)
                {
                    if (BuildRestraintTensionLayout(project, section, crackSpacing) is { } layout)
                        endInputs = new SlsMinReinforcementCrackControlCalculator.EndRestraintSigmaSInputs(endWMax, layout.Faces, layout.H_mm, layout.Rho, alphaE, Es_MPa);
                }
                // With both edge and end mechanisms there are four pseudo cases. The edge arms
                // always get null inputs and the end arms get endInputs. Otherwise there are two
                // arms, both using endInputs.
                foreach (var (pseudoId, pseudoName, pseudoResult) in edgeForce && endsForce
                    ? new[] { (RestraintPseudoCases.MechanismEarlyAgeId(true), RestraintPseudoCases.MechanismEarlyAgeName(true, t_days), EarlyAgeMechanism(null)),
                              (RestraintPseudoCases.MechanismLongTermId(true), RestraintPseudoCases.MechanismLongTermName(true), LongTermMechanism(null)),
                              (RestraintPseudoCases.MechanismEarlyAgeId(false), RestraintPseudoCases.MechanismEarlyAgeName(false, t_days), EarlyAgeMechanism(endInputs)),
                              (RestraintPseudoCases.MechanismLongTermId(false), RestraintPseudoCases.MechanismLongTermName(false), LongTermMechanism(endInputs)) }
                    : new[] { (RestraintPseudoCases.EarlyAgeId, RestraintPseudoCases.EarlyAgeName(t_days), EarlyAgeMechanism(endInputs)),
                              (RestraintPseudoCases.LongTermId, "Imposed deformation (long term)", LongTermMechanism(endInputs)) })
                {
                    // Every pseudo case is recorded in the rich results, whether or not it
                    // governs.
                    rich.AddPseudoCase(DesignCheckType.SlsMinReinforcementCrackControl, pseudoId, pseudoName, pseudoResult);
                    // A pseudo case replaces the ranked result only when its ratio is strictly
                    // higher, or when nothing governs yet. A ranked ratio of 0.8 against an
                    // early-age ratio of 0.9 makes the early-age arm the driver.
                    if (governing is null || pseudoResult.UtilizationRatio > governingRatio)
                    {
                        governingRatio = pseudoResult.UtilizationRatio;
                        governing = pseudoResult;
                        driverName = pseudoName;
                        driverId = pseudoId;
                    }
                }
            }

            var modelDisclosure = EvaluatedCombinationProjection
                .Disclosure(evaluatedCombination, evaluatedLimitState, LimitState.SLS_Characteristic, context.Identity.Ec2Paragraph);

            // Failed cases with nothing governing give a could-not-evaluate row rather than a
            // nothing-to-check row.
            if (couldNotCompleteCaseNames.Count > 0 && governing is null)
                return context.CouldNotEvaluate(driverName ?? "-", driverId, CrackWidthCopy.CouldNotCompleteFor(CaseNames.EachOnce(couldNotCompleteCaseNames)), codeHasCombinations, governing, CombineNotes(wMaxMissingNote, modelDisclosure),
                evaluatedCombination, LimitState.SLS_Characteristic);

            // The shallow-tension message is preferred over the generic one whenever any case was
            // set aside for that reason.
            if (governing is null || driverName is null)
                return context.NothingToCheck(shallowTensionCaseNames.Count > 0 ? MinReinforcementCrackControlCopy.TensileZoneShallowerThanCover(CaseNames.EachOnce(shallowTensionCaseNames)) : "The section is never in tension under the characteristic SLS combinations.",
                    evaluatedCombination, LimitState.SLS_Characteristic);

            // This explains the restraint arms' role: combinations were missing, the tension zone
            // was shallow, or no case was in tension. It stays null when a real case drove the
            // ranking or the section is unrestrained.
            var restraintDisclosure = restraint is RestraintReading.Restrained
                ? (cases.Count == 0
                    ? EvaluatedCombinationProjection.MissingCombinationMessage(evaluatedLimitState) + ". Only the imposed-deformation restraint arms were evaluated."
                    : worked.theCase is null && shallowTensionCaseNames.Count > 0
                        ? MinReinforcementCrackControlCopy.TensileZoneShallowerThanCoverRestraintGoverns(CaseNames.EachOnce(shallowTensionCaseNames))
                        : worked.theCase is null
                            ? "The section is never in tension under the evaluated combinations; the imposed-deformation restraint arms govern."
                            : null)
                : null;
            // The governing part is named only when the result reports one.
            var partName = governing.GoverningPart is { } part ? MinReinforcementCrackControlCopy.PartGoverns(part) : null;
            var row = context.Row(
                governingRatio,
                driverName,
                driverId,
                governing,
                CombineNotes(CombineNotes(CombineNotes(wMaxMissingNote, partName), restraintDisclosure), modelDisclosure),
                evaluatedCombination,
                LimitState.SLS_Characteristic,
                codeHasCombinations);
            // When some cases failed but a result still governs, the row is kept and reported
            // beside those unanswered cases.
            return couldNotCompleteCaseNames.Count > 0
                ? context.BesideCasesWithNoAnswer(row, CrackWidthCopy.CouldNotCompleteFor(CaseNames.EachOnce(couldNotCompleteCaseNames)), () => row)
                : row;
        }
    }
}
