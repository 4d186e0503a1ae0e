using UnitsNet;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member;
using ZalroNo.Section.Member.Statics;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// One stage of the member as a step: the stage facts, and the design checks read at the stage.
/// </summary>
internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    /// <summary>The final-stage checks under the stage's read, applied at the reading's position.</summary>
    /// <remarks>
    /// A shear row at a place inside a filled core yields two rows: the girder's own reading (or the
    /// filled cores carrying it, where the fill passes and the cut is not within half a depth of a
    /// support), and the fill's own check.
    /// </remarks>
    private IEnumerable<DesignCheckResult> InTheFinalStages(
        DesignCheckResult row, SectionInput<SectionStageState> input,
        SectionCheckInput run, CancellationToken ct)
    {
        // Computed once, so the girder's reading and the fill's check agree on whether the cut
        // lies within half a depth of a support.
        var withinHalfDepth = WithinHalfDepth(input);
        // Every row first gets its plain final-stage reading. Rows of other types, and any row
        // outside a fill, end here as that single result.
        DesignCheckResult overFreeEnd = InTheFinalStages(row, input, run, withinHalfDepth);

        // Only vertical shear and top-exposed filled-core shear at a place inside a fill produce
        // two rows. Other check types pass through unchanged, even inside a fill.
        if (row.CheckType is not (DesignCheckType.HollowCoreWebShear or DesignCheckType.HollowCoreToppingShearTension)
            || FillAt(input.X_m) is not { } fill)
        {
            yield return overFreeEnd;
            yield break;
        }

        // A place in a fill is checked as a core at its fill: within half a depth of a support as the
        // member's shear there, otherwise as the fill-core shear, topped or not.
        var filled = withinHalfDepth
            ? SectionCheckEngine.MemberShearWithinHalfDepth(run, RichResultsBuilder.ForMemberChecks(),
                DesignCheckType.HollowCoreFilledCores)
            : row.CheckType == DesignCheckType.HollowCoreToppingShearTension
                ? SectionCheckEngine.MemberFilledCoresTopped(run, RichResultsBuilder.ForMemberChecks(),
                    fill, Transmission, ct)
                : SectionCheckEngine.MemberFilledCoreShear(run, RichResultsBuilder.ForMemberChecks(), fill,
                    Transmission, ct);

        // The girder's row is replaced by the carried-by-filled-cores row only outside half a
        // depth, and only when the fill's check passes or warns. A failing fill, or a cut near a
        // support, keeps the girder's own reading.
        yield return !withinHalfDepth && filled.Status is DesignCheckStatus.Pass or DesignCheckStatus.Warning
            ? SectionCheckEngine.MemberCarriedByFilledCores(run, RichResultsBuilder.ForMemberChecks(),
                row.CheckType)
            : overFreeEnd;
        // The fill's own check always comes second, so callers that take the first row get the
        // girder's standing.
        yield return filled;
    }
    
    /// <summary>The inner face's distance from the nearer end.</summary>
    private Length InnerFaceFromTheNearerEnd(SectionInput<SectionStageState> input) =>
        UnitsNet.Length.FromMeters(input.X_m <= _length_m / 2.0
            ? input.Record.Supports.LeftInnerFace_m : _length_m - input.Record.Supports.RightInnerFace_m);

    /// <summary>
    /// Whether the reading position is within half a depth of either support's inner face.
    /// </summary>
    private bool WithinHalfDepth(SectionInput<SectionStageState> input)
    {
        // The tolerance moves each boundary inward, so a cut within SamePlace_m of the boundary
        // counts as outside. For example, with the left inner face at 0.20 m and a height of 0.40
        // m, the boundary is 0.40 m, and only cuts below 0.40 m less SamePlace_m are within half a
        // depth.
        var supports = input.Record.Supports;
        var halfDepth = Facts.Height_m / 2.0;
        return input.X_m < supports.LeftInnerFace_m + halfDepth - SamePlace_m
               || input.X_m > supports.RightInnerFace_m - halfDepth + SamePlace_m;
    }
    
    /// <summary>The before-the-final-stages relief disclosure applied at the reading's position.</summary>
    private DesignCheckResult BeforeTheFinalStages(
        DesignCheckResult row, SectionInput<SectionStageState> input, SectionCheckInput run)
    {
        // Before the final stages, only vertical shear near a support is re-read. Every other row
        // is returned as given.
        if (row.CheckType != DesignCheckType.HollowCoreWebShear || !WithinHalfDepth(input)) return row;

        return SectionCheckEngine.MemberShearWithinHalfDepth(run, RichResultsBuilder.ForMemberChecks(),
            row.CheckType);
    }
    
    /// <summary>The longest transmission length of the strand layers, or zero without strands.</summary>
    /// <remarks>Each layer's length is its printed Lpt/2 over the upper transmission factor.</remarks>
    private Length Transmission =>
        UnitsNet.Length.FromMeters(
            Facts.StrandLayers.Select(layer => layer.Lpt2_m / UpperTransmissionFactor).DefaultIfEmpty(0.0).Max());

    /// <summary>The filled core standing at a position, or null outside any fill.</summary>
    /// <returns>
    /// The left fill where the position lies within its length less a depth from the left end, else the
    /// right fill measured the same way from the right end, else null.
    /// </returns>
    private CoreFill.Filled? FillAt(double x_m)
    {
        // A fill covers its length less one depth, measured from its own end. For example, a 1.20
        // m left fill on a 0.40 m deep member covers cuts up to 0.80 m plus SamePlace_m.
        var depth = Facts.Height_m;
        // The left fill is tried first, so where both fills reach a cut, the left one is used.
        if (_finalBearings.LeftFill is CoreFill.Filled left && x_m <= left.Length.Meters - depth + SamePlace_m)
            return left;
        // The right fill is measured from the right end, so the cut is converted to its distance
        // from that end.
        return _finalBearings.RightFill is CoreFill.Filled right && _length_m - x_m <= right.Length.Meters - depth + SamePlace_m
            ? right
            : null;
    }

    /// <summary>A final-stage row as read at the cut, given whether the cut is within half a depth of a support.</summary>
    /// <remarks>
    /// Shear rows within half a depth read the member's shear there; a fire shear row outside it reads
    /// the bearing provided at the nearer support; the characteristic stress row is outside its scope
    /// unless the exposure is XD, XF or XS.
    /// </remarks>
    private DesignCheckResult InTheFinalStages(
        DesignCheckResult row, SectionInput<SectionStageState> input, SectionCheckInput run, bool withinHalfDepth)
    {
        // The within-half-depth arm must stay first. Otherwise a fire shear near a support would
        // read its bearing instead of the member's shear there.
        var supports = input.Record.Supports;
        // A fire shear outside half a depth reads the left support's bearing up to and including
        // midspan, and the right support's beyond it. The characteristic stress row is left
        // unchanged when the exposure is XD, XF or XS.
        return row.CheckType switch
        {
            DesignCheckType.HollowCoreWebShear or DesignCheckType.HollowCoreToppingShearTension or DesignCheckType.FireShearAtSupport
                when withinHalfDepth =>
                SectionCheckEngine.MemberShearWithinHalfDepth(run, RichResultsBuilder.ForMemberChecks(),
                    row.CheckType),
            DesignCheckType.FireShearAtSupport =>
                SectionCheckEngine.MemberFireShearOnItsBearing(run, RichResultsBuilder.ForMemberChecks(), row,
                    UnitsNet.Length.FromMeters(
                        ProvidedBearing_m(input.X_m <= _length_m / 2.0 ? supports.Left : supports.Right))),
            DesignCheckType.SlsConcreteStress when !run.Project.Exposure.IsXdXfOrXs =>
                SectionCheckEngine.MemberCharacteristicStressOutsideItsScope(run,
                    RichResultsBuilder.ForMemberChecks()),
            _ => row,
        };
    }

    /// <summary>The length of a support's bearing that lies on the member.</summary>
    private double ProvidedBearing_m(Support support) =>
        Math.Min(_length_m, support.X_m + support.BearingLength_m / 2.0)
        - Math.Max(0.0, support.X_m - support.BearingLength_m / 2.0);

    /// <summary>The concrete, strand and reinforcement stresses behind a service stress check.</summary>
    /// <returns>
    /// The read stresses and strains for the check's governing case, or null where the row is not a
    /// service stress check or the analysis holds no complete read for it.
    /// </returns>
    /// <param name="row">The stage's row for its check, at the section's reading.</param>
    /// <param name="run">The section at the reading.</param>
    /// <param name="variant">The section whose results the stresses read.</param>
    /// <param name="frame">The working frame the stresses read in.</param>
    private static CheckedStressState? StressRead(
        DesignCheckResult row, SectionCheckInput run, CutVariant variant, SectionFrame frame)
    {
        // Only the two service concrete stress checks that carry their stress result are read.
        // Every other row yields null.
        if (row is not
            {
                CheckType: DesignCheckType.SlsConcreteStress or DesignCheckType.SlsConcreteStressQuasiPermanent,
                Popup: SlsConcreteStressResult,
            })
            return null;

        // The history is read at the section the row was bound to, if any, else at this run. This
        // read cannot be cancelled.
        var history = SectionCheckEngine.SlsHistoryOf(row.Bond?.ReadAt as SectionCheckInput ?? run,
            CancellationToken.None);
        // A missing governing case, or a concrete field without stresses, gives no read rather
        // than a partial one.
        if (!history.Stress.TryGetValue(row.GoverningLoadCaseId, out var stress) || !stress.ConcreteStressField.HasStresses)
            return null;

        // Each elastic state carries its own modulus. A null state gives no modulus, and so no
        // read.
        Pressure? concreteModulus = stress.ElasticSection switch
        {
            ElasticSectionState.Uncracked u => u.ConcreteModulus,
            ElasticSectionState.UniformlyStressed u => u.ConcreteModulus,
            ElasticSectionState.Cracked c => c.ConcreteModulus,
            null => null,
        };
        if (concreteModulus is not { } modulus) return null;

        // The strand stresses averaged per level, each strand at the level of its nearest tendon.
        var strands = stress.StrandStresses.GetAll()
            .GroupBy(strand => variant.LevelIds.IndexOf(TendonNearest(variant, strand.Location)))
            .ToImmutableDictionary(level => level.Key, level => level.Average(strand => strand.Stress.Megapascals));
        // A level with no strand read leaves the whole read out.
        if (Enumerable.Range(0, variant.LevelIds.Length).Any(
                level => !strands.ContainsKey(level)))
            return null;

        // A bar without a stress sample within a millimetre leaves the whole read out.
        var reinforcement = frame.Bars.Concat(frame.ToppingBars)
            .Select(bar => stress.LumpedReinforcementStresses.GetNearestTo(
                    new Point(UnitsNet.Length.FromMeters(bar.X_m), UnitsNet.Length.FromMeters(bar.Y_m)),
                    UnitsNet.Length.FromMillimeters(1))
                is { } held
                ? bar.Working(held.Stress.Megapascals)
                : null)
            .ToList();
        if (reinforcement.Any(bar => bar is null)) return null;

        // Both face stresses are in megapascals, the same unit the modulus is read in below.
        var top = stress.ConcreteStressField.GetStressAtTopFiber().Megapascals;
        var bottom = stress.ConcreteStressField.GetStressAtBottomFiber().Megapascals;
        // A cracked section's strains are read from its neutral axis; otherwise each face's stress over the modulus.
        var (topStrain, bottomStrain) = stress.ElasticSection is ElasticSectionState.Cracked cracked
            ? CrackedFaceStrains(cracked, frame, top, bottom)
            : (top / modulus.Megapascals, bottom / modulus.Megapascals);

        // The strand stresses are listed in level order, one per level, which the check above
        // guarantees. No null bars remain at this point, so the type filter keeps every bar.
        return new CheckedStressState(
            row.CheckType, top, bottom, topStrain, bottomStrain, stress.NeutralAxisDepth?.Meters,
            Enumerable.Range(0, variant.LevelIds.Length).Select(level => strands[level]).ToImmutableArray(),
            reinforcement.OfType<WorkingReinforcementState>().ToImmutableArray(),
            // A load case the history cracks is cracked under its governing case.
            history.CrackedByTheHistory.Contains(row.GoverningLoadCaseId)
                ? new ReadCrack.CrackedUnder(history.GoverningCase)
                : stress.IsCracked
                    ? new ReadCrack.Cracked()
                    : new ReadCrack.Uncracked());
    }
    
    /// <summary>The faces' strains of a cracked cut, linear from its neutral axis.</summary>
    private static (double Top, double Bottom) CrackedFaceStrains(
        ElasticSectionState.Cracked cracked, SectionFrame frame, double top_MPa, double bottom_MPa)
    {
        // The face with the lower stress governs the strain field.
        var neutralAxis_m = cracked.NeutralAxisDepth.Meters;
        // Both faces are measured as depths from the top, the same way the neutral axis depth is.
        var topDepth_m = DepthFromTheTop(cracked, frame.Top_m);
        var bottomDepth_m = DepthFromTheTop(cracked, frame.Bottom_m);
        // The comparison is strict, so equal face stresses make the top face govern.
        var (governingStress_MPa, governingDepth_m) = top_MPa > bottom_MPa
            ? (bottom_MPa, bottomDepth_m)
            : (top_MPa, topDepth_m);
        // The governing face's strain over its distance from the neutral axis gives the strain per
        // metre, so that face reproduces its own stress over the modulus exactly. For example, −14
        // MPa at depth 0 with E = 35,000 MPa and the axis at 0.2 m gives −0.002 per metre.
        var governingField = governingStress_MPa / cracked.ConcreteModulus.Megapascals
                             / (neutralAxis_m - governingDepth_m);

        // Continuing the example, the top strain is −0.0004, and a bottom face at 0.5 m gets
        // −0.002 × (0.2 − 0.5) = +0.0006.
        return (governingField * (neutralAxis_m - topDepth_m), governingField * (neutralAxis_m - bottomDepth_m));
    }

    /// <summary>The tendon nearest a cut's place in one cut's section.</summary>
    private static Guid TendonNearest(CutVariant variant, Point at) =>
        variant.Placements
            .MinBy(p => (p.Item1 - at.X.Meters) * (p.Item1 - at.X.Meters) + (p.Item2 - at.Y.Meters) * (p.Item2 - at.Y.Meters))
            .Item3;
    
    /// <summary>The result with its wiring record withheld from the served copy; the authored truth is unchanged.</summary>
    private static DesignCheckResult WithoutTheSectionHostsBoundBasis(DesignCheckResult row) =>
        row.Bond is { ReadAt: not null } bond ? row with { Bond = bond with { ReadAt = null } } : row;
    
    /// <summary>The result with its after-the-topping note prepended to its detail notes.</summary>
    private static DesignCheckResult ToppedReading(DesignCheckResult row) =>
        row is { CheckType: DesignCheckType.UlsBending, Popup: not null }
            ? row with
            {
                Disclosure = DesignCheckDisclosure.For(
                    row.Disclosure?.Caveat,
                    ("Moment resistance is calculated on the composite section. " + row.Disclosure?.DetailNote)
                    .Trim()),
            }
            : ToppedSlabReading.Disclosed(row);

    /// <summary>The result with its case's member-combination derivation replaced for the member's name order.</summary>
    private static DesignCheckResult WithMemberCombinationMoment(
        DesignCheckResult row, ImmutableArray<MemberDesignCase> cases, ImmutableArray<DesignAction> actions,
        MemberDefinition member)
    {
        // Only these check types receive a member-combination moment. Rows without a popup are
        // left as they are.
        if (row.Popup is null || row.CheckType is not (DesignCheckType.UlsBending
                or DesignCheckType.CrackingUncracked or DesignCheckType.CrackingCracked or DesignCheckType.BitWise1
                or DesignCheckType.BitWise2 or DesignCheckType.BitWise3)) return row;
        // A governing case that is not found, or one with a negative index, has no analysed
        // action, so the row is returned unchanged.
        var caseRow = cases.FirstOrDefault(loadCase => loadCase.Id == row.GoverningLoadCaseId);
        return caseRow is not { CaseIndex: >= 0 } ? row : row with
        {
            // True for every check the member's own demand stands (FlexuralStrength plus the per-limit-state cracking
            // checks), so every one names the load it acts on the section.
            MemberCombinationMoment = actions[caseRow.CaseIndex].MomentDerivation(
                member.NameOf, row.GoverningLoadCaseName,
                actions[caseRow.CaseIndex].Combination.LimitState == LimitState.ULS
                    ? MemberRowsCopy.FactorsCarryTheSafetyClass(member.SafetyClass.GetFactor())
                    : null),
        };
    }

    /// <summary>The result with its governing case's member torque derivation replaced for the clamp's side.</summary>
    private static DesignCheckResult WithMemberAppliedTorque(
        DesignCheckResult row, ImmutableArray<MemberDesignCase> cases, ImmutableArray<DesignAction> actions,
        CutSide side)
    {
        // Only the torsion and clamp-service rows with a popup receive a torque derivation for the
        // given side.
        if (row.Popup is null || row.CheckType is not (DesignCheckType.UlsTorsion
                or DesignCheckType.TorsionCrackingMinimum or DesignCheckType.ClampServiceLimit)) return row;
        // The same case lookup applies as for the moment derivation: no matching analysed case
        // leaves the row unchanged.
        var caseRow = cases.FirstOrDefault(loadCase => loadCase.Id == row.GoverningLoadCaseId);
        return caseRow is not { CaseIndex: >= 0 } ? row : row with
        {
            MemberAppliedTorque = actions[caseRow.CaseIndex].TorqueDerivation(side),
        };
    }
    
    /// <summary>The slab-raising row's held-while-the-slabs-are-placed standing under a member check.</summary>
    private static ImmutableArray<DesignCheckResult> HeldWhileTheSlabsArePlaced(
        ImmutableArray<DesignCheckResult> rows, MemberDefinition member, Stage stage) =>
        member.IsHeldWhileTheSlabsArePlacedIn(stage) is true &&
        GoverningCheckProjection.Select(
                rows.Where(row => row.Category == DesignCheckCategory.FinalStagesExceeding))
            is { } governing
            ? rows.Replace(governing, governing with
            {
                AssumptionNote = (MemberRowsCopy.HeldAgainstRotation(ResultText.Stage(stage))
                                  + " " + governing.AssumptionNote).Trim(),
            })
            : rows;

    /// <summary>A row at one numbered link zone's standing - its number, its span, its reinforcement.</summary>
    private static DesignCheckResult InItsLinkZone(
        DesignCheckResult row, NumberedLinkZone? zone, bool interfaceReadsTheLinks = false) =>
        zone is { } numbered && (row.CheckType is
                 DesignCheckType.HorizontalShear or DesignCheckType.Punching
                 or DesignCheckType.ClampServiceLimit
                 // A ledge's four checks read its own reinforcement at this zone of the stem.
                 or DesignCheckType.LedgeTie or DesignCheckType.LedgeHangers
                 or DesignCheckType.LedgeNode or DesignCheckType.LedgeNibLinks
                 or DesignCheckType.TransferLinks
                 // The interface reads the links standing at the cut's zone where it is asked to.
                 || interfaceReadsTheLinks && row.CheckType == DesignCheckType.UlsInterfaceShear)
            ? row with
            {
                // The zone is disclosed beside the check's own detail notes.
                Disclosure = DesignCheckDisclosure.For(row.Disclosure?.Caveat,
                    (MemberRowsCopy.ReadInLinkZone(
                         numbered.Number, numbered.Zone.From_m, numbered.Zone.To_m, numbered.Zone.Legs,
                         numbered.Zone.Diameter_mm, numbered.Zone.Spacing_mm) + " " + row.Disclosure?.DetailNote)
                    .Trim()),
            }
            : row;

    /// <summary>The ledge's carried checks at one cut, read for its load chain, or an empty chain.</summary>
    /// <returns>
    /// The tie, hanger, node and nib-link rows at the link zone standing at the cut, then the slab
    /// bearing row; empty where no ledge reaction stands at the cut.
    /// </returns>
    private ImmutableArray<DesignCheckResult> LedgeRows(
        SectionInput<SectionStageState> input, CutVariant variant, SectionCheckInput run,
        ImmutableArray<MemberDesignCase> cases, double linksAt_m, CancellationToken ct)
    {
        // No ledge reaction at the cut gives an empty chain, not a chain of rows without load.
        var reactions = LedgeReactionsAt(input, variant, cases);
        if (reactions is null) return [];

        // The zone is read at the links position passed in, which need not be the cut's own
        // position. The slab bearing row is not tied to a link zone.
        var zone = variant.Member.Links.ZoneAt(linksAt_m);
        return
        [
            InItsLinkZone(SectionCheckEngine.LedgeTie(run, RichResultsBuilder.ForMemberChecks(), reactions, ct), zone),
            InItsLinkZone(SectionCheckEngine.LedgeHangers(run, RichResultsBuilder.ForMemberChecks(), reactions, ct), zone),
            InItsLinkZone(SectionCheckEngine.LedgeNode(run, RichResultsBuilder.ForMemberChecks(), reactions, ct), zone),
            InItsLinkZone(SectionCheckEngine.LedgeNibLinks(run, RichResultsBuilder.ForMemberChecks(), reactions, ct), zone),
            SectionCheckEngine.LedgeSlabBearing(run, RichResultsBuilder.ForMemberChecks(), reactions, ct),
        ];
    }

    /// <summary>The ledge's carried reactions at one cut, or null where none stands there.</summary>
    private LedgeReactions? LedgeReactionsAt(
        SectionInput<SectionStageState> input, CutVariant variant, ImmutableArray<MemberDesignCase> cases)
    {
        // Without ledge bearings, or without an inverted-T section, there is no ledge to load.
        var ledges = Facts.LedgeBearings;
        if (ledges is null || variant.Section.State.Geometry is not InvertedTGeometryState geometry) return null;

        // The ledge loads of each analysed case, in case order.
        var chain = cases.Where(designCase => designCase.CaseIndex >= 0)
            .Select(designCase => LedgeLoadsFor(input, designCase))
            .ToList();

        // The left side's reactions always come before the right side's.
        var sections = new List<LedgeReaction>();
        sections.AddRange(LedgeSideReactions(input, chain, LedgeSide.Left, geometry.LeftLedge,
            ledges.LeftSetback, ledges.SlabSpans.Left_m));
        sections.AddRange(LedgeSideReactions(input, chain, LedgeSide.Right, geometry.RightLedge,
            ledges.RightSetback, ledges.SlabSpans.Right_m));
        // Where neither side yields a reaction, the result is null, and the caller writes no ledge
        // rows.
        if (sections.Count is 0) return null;

        // The flange thickness is taken in millimetres, and the strength is the one reached at
        // this stage.
        return new LedgeReactions(
            UnitsNet.Length.FromMillimeters(geometry.FlangeThickness),
            UnitsNet.Pressure.FromMegapascals(StrengthAt(input.Stage).Value),
            sections.ToImmutableArray());
    }
}
