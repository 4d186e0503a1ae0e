/*
 * Works out the design check rows and the checked stress states for one side of a cut at one stage
 * of the member. It builds the bonded section at this cut and the carried stresses, including any
 * crack. It turns the actions into design cases, runs the check engine on them, and reads each row
 * at this cut. It then adds rows that only some stages or places need, such as end anchorage,
 * ledges and lateral stability. The ULS actions held by the run are released in a finally block on
 * every path, and the same happens for the run read at d.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Analysis.Diagnostics;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Member;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;

internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    /// <summary>
    /// The first array holds every row, with its section-host basis removed. The second holds the
    /// stress states read from the SLS concrete stress rows among them. k is compared with the
    /// stage a crack was set in.
    /// </summary>
    private (ImmutableArray<DesignCheckResult> Results, ImmutableArray<CheckedStressState> Cases) ChecksOf(
        SectionInput<SectionStageState> input, CutVariant variant, CutSide side, int k, double l_x,
        ImmutableArray<double> bondedLength_m, StageState carried, StageState bonded, CancellationToken ct)
    {
        // The link position read from this side is reused for the link zone, the template and the
        // ledge rows.
        var linksAt_m = side.ReadAt_m(input.X_m);
        AnalysisWorkScope.CountSectionCheckPass();
        var (concrete, layers, bondedLengths, builder, reading) = BondedSectionOf(
            input.X_m, variant, input.Stage, carried, bonded, input.Sustained.Total_kNm,
            CrackSetIn(input), bondedLength_m, ct);
        // Only the section, the tendon stress per level, the sustained combination and the earlier
        // state are kept; the other two parts are discarded.
        var (section, _, stressPerLevel, sustainedName, sustained, _, earlier) = concrete;
        var toppingProperties = _toppingIn[input.Stage];
        // The topping takes part in the checks only when properties are placed for this stage;
        // ForChecks is told whether this is the long-term final stage.
        var topping = toppingProperties is { } placed
            ? variant.Topping.ForChecks(placed, input.Stage == Stage.FinalLong)
            : null;
        // With a topping, the template's reduced tendon area is wrapped so that it also accounts
        // for the topping and the section body.
        var reducedTendonArea = topping is null
            ? variant.Template.Prestress.ReducedTendonArea
            : new MemberReducedTendonArea(
                variant.Template.Prestress.ReducedTendonArea,
                variant.Topping,
                variant.Section.Body);
        // The marked loads near the supports are reused by the cases here, by the cases at d and
        // by the near-support links check below.
        var marked = MarkedLoadsNearTheSupports(input, variant);
        var cases = WithLoadsNearASupport(MemberDesignCase.For(
            input.Actions,
            variant.Template.Project.MemberType,
            side,
            beamEndAnchorageApplies: reading.Anchorage is StrandAnchorage.Capped,
            toppedAfterBond: topping is not null), input.Actions, input.X_m, side, marked);
        // When the checked instant is the stage start, stresses are read before the stage's own
        // changes.
        var start = CheckedInstant.Of(input.Stage) is CheckedInstant.StageStart;
        // The carried chain's stresses at the stage's checked instant, on the slab's bars and
        // levels and on the topping's mesh.
        ImmutableArray<RebarLayer> slabBars = [.. variant.Frame.Bars.Select(bar => bar.Layer)];
        // Without a topping the mesh is empty, so the composite stress reads only the slab's bars.
        ImmutableArray<RebarLayer> mesh = variant.Topping is { } cast ? [.. cast.Mesh.Select(bar => bar.Layer)] : [];
        var carriedStress = new MemberCompositeStress(carried.Uncracked, k, variant.LevelY_m, slabBars, mesh,
            variant.Frame.Top_m, start);
        // A crack set in this very stage is ignored when the check is at the stage start. For
        // example, with k = 2 and a crack set in stage 2, start gives null, but a crack set in
        // stage 1 is kept.
        var crack = carried.Crack is CrackState.Cracked { SetInStage: var set } cracked && (!start || set < k)
            ? cracked : null;
        // Limits are read on the cracked chain when a crack is kept, and on the uncracked carried
        // stresses otherwise.
        var forLimits = crack is { } c
            ? new MemberCompositeStress(c.Chain, k, variant.LevelY_m, slabBars, mesh, variant.Frame.Top_m, start)
            : carriedStress;
        var crackedFace = crack?.Face;
        // A top crack at concrete index 0 under a topping gives no sense. Any other top crack is
        // sagging and a bottom crack is hogging.
        BendingSense? crackSense = crackedFace switch
        {
            CrackedFace.Top { ConcreteIndex: 0 } when topping is not null => null,
            CrackedFace.Top => BendingSense.Sagging,
            CrackedFace.Bottom => BendingSense.Hogging,
            null => null
        };
        // Screened cases first; when the screen withheld a case, the full set is run instead.
        var screened = _screen.Of(cases);
        var run = CasesOf(screened);
        // The screened run is trusted only if nothing was withheld; otherwise every case is run
        // again.
        if (screened.Length < cases.Length && run.CaseOutcomes.Values.Any(outcome => outcome is SlsCaseOutcome.Withheld))
            run = CasesOf(cases);
        // Flange shear panels and ledge reactions are added only at stages checked at ultimate or
        // at the long-term final stage. They also need a beam, a set UncheckedAt and at least one
        // flange junction.
        if (input.Stage == Stage.FinalLong || _checkedAtUltimate[input.Stage])
        {
            if (run.Project.MemberType == MemberType.Beam
                && input.UncheckedAt != null
                && SectionCheckEngine.FlangeJunctionsOf(run) is { Count: > 0 } flowJunctions)
            {
                run = run with
                {
                    MemberFlangeShearPanels = FlangePanels(
                        input, run, section, flowJunctions, ct),
                    MemberLedges = LedgeReactionsAt(input, variant, cases)
                };
            }
        }
        // When a listener is set, it sees the run input for this cut and stage before any rows are
        // produced.
        CheckInputRead.Value?.Invoke(input.X_m, input.Stage, run);
        // The false flag marks the run at the cut itself; the run read at d passes true.
        LeversOf(input, side, false, run);
        var context = variant.ContextIn[input.Stage];
        var richResults = RichResultsBuilder.ForMemberChecks();
        var atTheLimitState = _checkedAtUltimate[input.Stage];
        try
        {
            // In the full row modes, the long-term final stage runs every check and adds the link
            // rows when the links vary. Other stages run the service checks, plus the ultimate
            // ones at limit-state stages. In the links trial, only the rows the links resist are
            // run, and stages not checked at ultimate give none.
            IReadOnlyList<DesignCheckResult> raw = _rows switch
            {
                StepRows.Every or StepRows.EveryOnTheTrials => input.Stage == Stage.FinalLong
                    ? variant.LinksVary
                        ? [.. SectionCheckEngine.Run(run, context, richResults, ct), .. SectionCheckEngine.LinksRowsOf(run, richResults)]
                        : SectionCheckEngine.Run(run, context, richResults, ct)
                    : atTheLimitState
                        ? [.. SectionCheckEngine.RunService(run, context, richResults, ct), .. SectionCheckEngine.RunUltimate(run, richResults, ct)]
                        : SectionCheckEngine.RunService(run, context, richResults, ct),
                StepRows.TheLinksResist => input.Stage != Stage.FinalLong
                    ? atTheLimitState
                        ? SectionCheckEngine.RunRowsTheLinksResist(run, richResults, ct)
                        : []
                    : variant.LinksVary
                        ? [.. SectionCheckEngine.RunRowsTheLinksResist(run, richResults, ct), .. SectionCheckEngine.TheLinksRowOf(run, richResults)]
                        : SectionCheckEngine.RunRowsTheLinksResist(run, richResults, ct)
            };
            // Every row is read at this cut first, so the later stage mappings see cut-specific
            // rows.
            ImmutableArray<DesignCheckResult> rows = [.. raw.Select(AtThisCut)];
            if (atTheLimitState || input.Stage == Stage.FinalLong)
            {
                // Near a support, the shear rows are replaced by the reading at d or by the
                // reading here for a point load; with no such rule, the rows stay as they are.
                rows = input.ShearNearASupport switch
                {
                    ShearNearASupport.TakenAtD takenAtD => ShearTakenAtD(rows, takenAtD),
                    ShearNearASupport.ReadHereForAPointLoad pointLoad => [.. rows.Select(row => ShearReadHere(row, pointLoad))],
                    null => rows
                };
            }
            // Each stage maps the rows in its own way and then appends its strand or topping crack
            // rows, its inner-face or bearing rows and its ledge rows. The end rows at release are
            // added only at transfer, on a beam with strands, within SamePlace_m of either end.
            ImmutableArray<DesignCheckResult> stageRows = input.Stage switch
            {
                Stage.Transfer or Stage.Storage or Stage.Transport =>
                [
                    .. rows.Select(BeforeErection),
                    .. RowsOf(StrandRowsBeforeErection),
                    .. input.Stage == Stage.Transfer
                        && variant.Section.Outline is MemberOutline.Beam
                        && Math.Min(input.X_m, _length_m - input.X_m) <= SamePlace_m
                        && !_slab.Section.Strands.IsEmpty
                        ? EndRowsAtRelease(variant, run, richResults, input.X_m < _length_m / 2)
                        : [],
                    .. atTheLimitState
                        ? AtTheStageInnerFaces(input, variant, layers, bondedLengths, run, section, builder, ct)
                        : [],
                    .. atTheLimitState
                        ? LedgeRows(input, variant, run, cases, linksAt_m, ct)
                        : []
                ],
                Stage.Erection =>
                [
                    .. rows.Select(AtErection),
                    .. RowsOf(StrandRowsAtErection),
                    .. atTheLimitState
                        ? AtTheStageInnerFaces(input, variant, layers, bondedLengths, run, section, builder, ct)
                        : [],
                    .. atTheLimitState
                        ? LedgeRows(input, variant, run, cases, linksAt_m, ct)
                        : []
                ],
                Stage.FinalShort =>
                [
                    .. rows.SelectMany(AfterCompositeRows),
                    .. topping is not null ? RowsOf(ToppingRowsAfterComposite) : [],
                    .. atTheLimitState
                        ? AtTheFinalBearings(input, variant, layers, bondedLengths, run, section, builder, cases, ct)
                        : [],
                    .. atTheLimitState
                        ? LedgeRows(input, variant, run, cases, linksAt_m, ct)
                        : []
                ],
                Stage.FinalLong =>
                [
                    .. rows.SelectMany(AtServiceRows),
                    .. topping is not null ? RowsOf(ToppingRowsAtService) : [],
                    .. AtTheFinalBearings(input, variant, layers, bondedLengths, run, section, builder, cases, ct),
                    .. atTheLimitState
                        ? LedgeRows(input, variant, run, cases, linksAt_m, ct)
                        : []
                ]
            };
            // The near-support links row needs a limit-state stage, a stirrup position and at
            // least one marked load near a support.
            if (atTheLimitState && run.Project.StirrupsY.Value != null && marked.Any(IsNearASupport))
                stageRows = stageRows.Add(LinksNearASupport(variant, run, ct));
            var supports = input.Record.Supports;
            // An inner face counts as reached when the cut lies within SamePlace_m of either
            // support's inner face.
            var atAnInnerFace = Math.Abs(input.X_m - supports.LeftInnerFace_m) <= SamePlace_m
                || Math.Abs(input.X_m - supports.RightInnerFace_m) <= SamePlace_m;
            // Beam-end anchorage is skipped in links trials. Otherwise it is checked at inner
            // faces, or anywhere the strands are capped.
            if (_rows is not StepRows.TheLinksResist
                && (atTheLimitState || input.Stage == Stage.FinalLong)
                && UsesBeamEndBars(variant, run)
                && (atAnInnerFace || reading.Anchorage is StrandAnchorage.Capped))
            {
                // The nearer end decides the end bars and the reach. For a 10 m member, a cut at
                // 8.5 m takes the right end bars and a length of 1.5 m.
                var atLeft = input.X_m <= _length_m / 2;
                var endBars = atLeft ? variant.Member.LeftEndBars : variant.Member.RightEndBars;
                var bottomStrands = BottomStrandAreas(variant, layers, section);
                // Capped strands bring their own caps; otherwise the caps are rebuilt from the
                // bonded lengths.
                var caps = reading.Anchorage is StrandAnchorage.Capped capped
                    ? capped.Caps
                    : builder.CapsAt(bondedLengths);
                var f_pd = EC2PrestressingSteel.DesignLaw(_grade).Parameters.F_pd;
                var reach = EndReach(variant, run, endBars,
                    Length.FromMeters(atLeft ? input.X_m : _length_m - input.X_m));
                var anchorage = SectionCheckEngine.BeamEndAnchorage(run, richResults, caps, bottomStrands, f_pd,
                    endBars, reach, atLeft, atAnInnerFace,
                    EndStrandsFollowTheWeb(variant, layers, section, caps, f_pd), ct);
                // The engine returns null when it has no anchorage row to give.
                if (anchorage != null)
                    stageRows = stageRows.Add(anchorage);
            }
            // Midspan is taken between the two supports, not along the member length.
            var midspan_m = (supports.Left.X_m + supports.Right.X_m) / 2;
            if (_rows is not StepRows.TheLinksResist
                && input.Stage != Stage.Transfer
                && variant.Section.Outline is MemberOutline.Beam beam
                && Math.Abs(input.X_m - midspan_m) <= SamePlace_m)
            {
                // The lateral stability row is added once, at midspan, for beams, after transfer
                // and outside links trials.
                stageRows = stageRows.Add(BeamLateralStability.Row(
                    beam, run, richResults, input.Stage, supports.Statics.Span_m, _length_m));
            }
            // The rows are adjusted for the time while the slabs are being placed before the
            // result is built.
            stageRows = HeldWhileTheSlabsArePlaced(stageRows, variant.Member, input.Stage);
            return (
                [.. stageRows.Select(WithoutTheSectionHostsBoundBasis)],
                [.. RowsOf(() => StressRowsOf(stageRows)).Select(StressStateOf).OfType<CheckedStressState>()]);
        }
        finally
        {
            // The run's ULS actions are released even when a check throws.
            run.ForgetUlsActions();
        }

        // The check input of a set of cases at this cut: the stage's section with its strands
        // at this reading, the carried stresses, and the member's own readings around it.
        SectionCheckInput CasesOf(ImmutableArray<MemberDesignCase> caseSet) =>
            new StageCheck(variant.TemplateAt(linksAt_m), layers, section, reading, caseSet, l_x, earlier,
                    new TransferLoadingBasis.FromCombination(sustainedName, sustained), topping, toppingProperties,
                    carriedStress, forLimits, crackSense, reducedTendonArea, StressesOf(input, side, ct), ct)
                .Input(section, new SectionCheckInput.BasisKind.Run()) with
            {
                Reach = _screen.Reach,
                MemberSectionAt = PeakSectionsFor(input),
                MemberLoadsNearASupport = NearASupportOf,
                FullyBondedMemberTendonStresses = stressPerLevel,
            };

        // Rows a trial of the links does not read are left out of it.
        ImmutableArray<DesignCheckResult> RowsOf(Func<IEnumerable<DesignCheckResult>> rowsOf) =>
            _rows is StepRows.TheLinksResist ? [] : [.. rowsOf()];

        // A row read at this cut: in its link zone, with the member's own moment and torque
        // derivations and the web shear method it was read by.
        DesignCheckResult AtThisCut(DesignCheckResult row) =>
            InItsLinkZone(
                WithMemberAppliedTorque(
                    WithMemberCombinationMoment(
                        WithWebShearMethodsNamed(row, run.Project.HollowCoreWebShearMethod),
                        cases, input.Actions, variant.Member),
                    cases, input.Actions, side),
                variant.Member.Links.ZoneAt(linksAt_m),
                variant.Topping?.LinksCrossTheInterface ?? false);

        // The shear rows read at d from the support face, on the actions there.
        ImmutableArray<DesignCheckResult> ShearTakenAtD(
            ImmutableArray<DesignCheckResult> own, ShearNearASupport.TakenAtD takenAtD)
        {
            // The cases at d are built in the same way as the cases at the cut, but on the actions
            // and position at d.
            var atD = CasesOf(WithLoadsNearASupport(MemberDesignCase.For(
                takenAtD.Actions,
                variant.Template.Project.MemberType,
                side,
                beamEndAnchorageApplies: reading.Anchorage is StrandAnchorage.Capped,
                toppedAfterBond: topping is not null), takenAtD.Actions, takenAtD.At_m, side, marked));
            // The true flag marks this run as the one read at d.
            LeversOf(input, side, true, atD);
            try
            {
                // The last argument tells the engine whether the cut itself lies at the support
                // face.
                return SectionCheckEngine.MemberShearRowsReadAtD(own, atD, AtThisCut, takenAtD.Face_m,
                    takenAtD.D_m, takenAtD.FromTheLeft, Math.Abs(input.X_m - takenAtD.Face_m) <= SamePlace_m, ct);
            }
            finally
            {
                // The run at d releases its ULS actions separately from the main run.
                atD.ForgetUlsActions();
            }
        }

        // Before erection and at erection, rows go through the same mapping for stages before the
        // final ones.
        DesignCheckResult BeforeErection(DesignCheckResult row) => BeforeTheFinalStages(row, input, run);

        DesignCheckResult AtErection(DesignCheckResult row) => BeforeTheFinalStages(row, input, run);

        // After the topping acts with the slab, a row reads on the composite section.
        IEnumerable<DesignCheckResult> AfterCompositeRows(DesignCheckResult row) =>
            InTheFinalStages(row, input, run, ct).Select(final => topping is null ? final : ToppedReading(final));

        // At service the quasi-permanent stress row is also read against creep and the cracked section.
        IEnumerable<DesignCheckResult> AtServiceRows(DesignCheckResult row) =>
            InTheFinalStages(row, input, run, ct)
                .Select(final => QuasiPermanentRead(final, run, input.Stage, carried))
                .Select(final => topping is null ? final : ToppedReading(final));

        // The strands' cracked state through the stages, on the slab's faces and, once it acts,
        // the topping's.
        IEnumerable<DesignCheckResult> StrandRowsBeforeErection() => CrackedState(variant, input, k, carried, run, ct);

        // All four crack-state sources make the same call; the stage alone decides which rows it
        // yields.
        IEnumerable<DesignCheckResult> StrandRowsAtErection() => CrackedState(variant, input, k, carried, run, ct);

        IEnumerable<DesignCheckResult> ToppingRowsAfterComposite() => CrackedState(variant, input, k, carried, run, ct);

        IEnumerable<DesignCheckResult> ToppingRowsAtService() => CrackedState(variant, input, k, carried, run, ct);

        // The rows whose stresses a checked stress state reads.
        IEnumerable<DesignCheckResult> StressRowsOf(IEnumerable<DesignCheckResult> rows) =>
            rows.Where(row => row.Popup is ZalroNo.Section.DesignCodes.Eurocode2.SLS.SlsConcreteStressResult);

        // The stress state is read on the composite frame when there is a topping, and on the
        // slab's frame otherwise.
        CheckedStressState? StressStateOf(DesignCheckResult row) =>
            StressRead(row, run, variant, topping is null ? variant.Frame : variant.CompositeFrame!);
    }
}
