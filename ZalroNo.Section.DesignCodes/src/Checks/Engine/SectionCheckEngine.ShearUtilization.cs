/*
 * Runs the shear checks and a few nearby ones for a section. Shear utilization is |V_Ed|/V_Rd per
 * axis, and the worse axis governs. A separate search over the ULS cases looks for a biaxial
 * interaction that fails even though each axis passes alone. The shear regime is cracked unless a
 * prestressed section stays below its tensile limit in every SLS case that gets checked. Shear
 * gates are looked up per input, and seeded gates can share lever-arm caches and geometry. The
 * skin-reinforcement and slab-strip fire-thickness checks first run their exit gates in order,
 * then rank or report a row.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    // ------------------------------------------------------------------
    // Expression-tree provenance.
    // ------------------------------------------------------------------

    private static IEnumerable<Expr> Descendants(Expr root)
    {
        // The set compares by reference, so each node instance is yielded once even when a subtree
        // is shared, while equal but distinct nodes are each visited.
        var seen = new HashSet<Expr>(ReferenceEqualityComparer.Instance) { root };
        // Breadth-first walk: the root comes first, then its children level by level.
        var queue = new Queue<Expr>([root]);
        while (queue.TryDequeue(out var e))
        {
            // The walk is lazy, so a caller that stops early never visits the rest of the tree.
            yield return e;
            foreach (var c in e.Children)
                if (seen.Add(c))
                    queue.Enqueue(c);
        }
    }

    // ------------------------------------------------------------------
    // Shear.
    // ------------------------------------------------------------------

    /// <summary>
    /// The reported case's eccentricity floor read out for the Working-steps card. Null when the reported case has
    /// no floor, or when its floor acts in the same sense as the floor that was applied.
    /// </summary>
    internal static string? ReversedFloorNote(
        UlsDesignActions floored, UlsDesignActions reported, PerMetreUnits units,
        SectionAxisLetters axes)
    {
        var floor = reported.EccentricityFloor;
        // If the floored actions have no floor, the right-hand side is null, so any floor on the
        // reported case yields a note.
        if (floor is null || floor.Sense == floored.EccentricityFloor?.Sense)
            return null;
        return MinimumEccentricityDisclosure.For(floor, units, axes, momentIsMeasuredAgainstCapacity: true);
    }

    /// <summary>
    /// Returns a pair: an invalid-geometry message, then all other explanations joined with spaces.
    /// Either may be null.
    /// </summary>
    private static (string?, string?) ShearRowDisclosure(
        RowUtilization governingUtilization, bool webWidthCollapsed, ShearDesignResult governingShearResult,
        IDesignCase governingLoadCase, Force axialForce, ShearDemands governingDemands, ProjectFacts project,
        IReadOnlyList<IDesignCase> ulsLoadCases, Func<IDesignCase, UlsDesignActions> actionsFor, bool staged)
    {
        string? invalidGeometry = null;
        var detailLegs = new List<string>();
        // An unbounded utilization has two causes: the web width collapsed to zero, or the
        // resistance is zero for another reason.
        if (governingUtilization is RowUtilization.Unbounded)
        {
            if (webWidthCollapsed)
            {
                invalidGeometry = "Invalid geometry: the ducts are as wide as or wider than the web, so the nominal web width $b_{w,nom}$ (EC2 6.2.3(6)) reduces to zero.";
                detailLegs.Add("Reduce the duct diameter or widen the web. Adding shear reinforcement cannot restore the web-crushing limit $V_{Rd,max}$, which is also zero.");
            }
            else
            {
                // A positive axial force is read as net tension here, which selects the tension
                // wording over the plain zero-resistance text.
                detailLegs.Add(axialForce.Kilonewtons > 0
                    ? ShearCheckCopy.NetAxialTensionZeroResistance(governingLoadCase.Name)
                    : ShearCheckCopy.ZeroShearResistance(governingLoadCase.Name));
            }
        }
        else if (governingShearResult.ExceedsUpperLimit)
        {
            // The wording depends on the capacity. Concrete-only capacity cites the 6.2.2(6)
            // limit, and any other capacity gets the web-crushing text.
            detailLegs.Add(governingShearResult.Capacity is ShearCapacityResult.ConcreteOnly
                ? "$V_{Ed}$ exceeds the upper limit $V_{Rd,max}$ for a member without shear reinforcement (EC2 6.2.2(6)). Increase the section or the concrete grade."
                : ShearCheckCopy.ExceedsWebCrushing(governingLoadCase.Name));
        }

        // Scope notes come after the failure explanation, except the hollow-core note, which
        // AddScopeNotes puts at the front.
        AddScopeNotes(detailLegs, governingDemands, project, ulsLoadCases, actionsFor);

        // A null Capacity or Regime fails the property pattern, so the note appears only for a
        // known uncracked regime on an unstaged topped section.
        if (project.Topping != null && !staged && governingShearResult.Capacity?.Regime is { IsCracked: false })
            detailLegs.Add("Uncracked in bending, the shear is read on the slab alone under the whole combination. This over-states the principal tension under the loads on the composite section (condition II), so it is on the safe side.");

        // An empty list gives null, not an empty string, so callers can test for absence.
        return (invalidGeometry, detailLegs.Count != 0 ? string.Join(" ", detailLegs) : null);
    }

    private static void AddScopeNotes(
        List<string> detailLegs, ShearDemands governingDemands, ProjectFacts project,
        IReadOnlyList<IDesignCase> ulsLoadCases, Func<IDesignCase, UlsDesignActions> actionsFor)
    {
        if (governingDemands is ShearDemands.EachDirectionWithinRatio withinRatio)
            detailLegs.Add(BiaxialShearCopy.EachDirectionAlone(withinRatio.Ratio, withinRatio.Limit));

        // This note is added if any single ULS case carries weak-axis shear, not only the
        // governing case.
        if (project.MultiLegClosedLinks && ulsLoadCases.Any(lc => ShearDemands.Carries(actionsFor(lc).Vx)))
            detailLegs.Add("Multi-leg stirrups add vertical legs only, so the weak-axis (Vx) shear is resisted by the concrete alone and is checked against $V_{Rd,c}$.");

        if (!MemberTypeCapabilities.HostsStirrupCage(project.MemberType))
        {
            // Inserted at index 0 so this note leads the text, ahead of any failure explanation
            // added before this call.
            detailLegs.Insert(0, "Verified on the concrete alone: a hollow core slab carries no shear reinforcement.");
            detailLegs.Add("The resistance assumes a rigid support. The reduction for a flexible support (EN 1168 §4.3.3.2.2.1) is not calculated.");
        }
    }

    private static (double, ShearAxis) CalculateShearUtilizationPerAxis(ShearDemands demands, Force V_Rd_y, Force V_Rd_x)
    {
        var utilizationY = ShearAxisUtilization((Force)demands.For(ShearAxis.Vy), V_Rd_y);
        var utilizationX = ShearAxisUtilization((Force)demands.For(ShearAxis.Vx), V_Rd_x);
        // Ties go to Vy because of >=. For example, 0.6 on both axes reports Vy.
        return utilizationY >= utilizationX ? (utilizationY, ShearAxis.Vy) : (utilizationX, ShearAxis.Vx);
    }

    private static double ShearAxisUtilization(Force V_Ed, Force V_Rd)
    {
        // An axis with no shear demand scores 0 without dividing, so a zero V_Rd on that axis
        // gives no infinity.
        if (!ShearDemands.Carries(V_Ed))
            return 0;
        var vEd = V_Ed.Kilonewtons;
        var vRd = V_Rd.Kilonewtons;
        // NaN is rejected. A zero V_Rd with real demand still divides to +Infinity, which callers
        // must handle.
        if (double.IsNaN(vRd))
            throw new InvalidOperationException("V_Rd evaluated to NaN; calculator invariant violated.");
        // The demand's sign is ignored. For example, V_Ed = -150 kN against V_Rd = 300 kN gives
        // 0.5.
        return Math.Abs(vEd) / vRd;
    }

    internal static BiaxialShearInteraction? FindBiaxialShearInteraction<TCase>(
        IEnumerable<TCase> ulsLoadCases, Func<TCase, ShearDemands> demandsFor,
        Func<TCase, (Force, Force)> capacitiesForCase)
        where TCase : IDesignCase
    {
        BiaxialShearInteraction? governing = null;
        // Starting at 1.0 means only interactions above 1 are reported. For example, 0.8 and 0.7
        // give 0.64 + 0.49 = 1.13 and govern, while 0.6 and 0.6 give 0.72 and do not.
        var worst = 1.0;
        foreach (var lc in ulsLoadCases)
        {
            var demands = demandsFor(lc);
            var basis = BiaxialShearBasis.Of(demands);
            if (basis is null)
                continue;
            var (vRdY, vRdX) = capacitiesForCase(lc);
            var utilizationY = ShearAxisUtilization((Force)demands.For(ShearAxis.Vy), vRdY);
            var utilizationX = ShearAxisUtilization((Force)demands.For(ShearAxis.Vx), vRdX);
            // Cases that fail on one axis alone, or that have an infinite ratio, belong to the
            // per-axis check and are left out here.
            if (!double.IsFinite(utilizationX) || !double.IsFinite(utilizationY) || utilizationX > 1 || utilizationY > 1)
                continue;
            var interaction = utilizationX * utilizationX + utilizationY * utilizationY;
            if (interaction > worst)
            {
                worst = interaction;
                governing = new BiaxialShearInteraction(lc.Id, lc.Name, utilizationX, utilizationY, basis);
            }
        }
        // Null when no case has a sum of squares above 1, or when no case has a biaxial basis.
        return governing;
    }

    /// <summary>
    /// The first lookup for an input creates gates with an empty lever-arm cache keyed by three
    /// doubles. Later lookups return that same instance.
    /// </summary>
    internal static ShearGates ShearGatesFor(SectionCheckInput input) =>
        ShearGatesByInput.GetValue(input,
            i => new ShearGates(i, new ConcurrentDictionary<(double, double, double), ShearLeverArm>(), null));

    /// <summary>
    /// The new gates reuse the other gates' lever-arm dictionary, so a lever arm cached through
    /// either one is visible to both. Geometry is not shared.
    /// </summary>
    internal static ShearGates SeedShearGates(SectionCheckInput input, ShearGates sharesLeverArmsWith) =>
        ShearGatesByInput.GetValue(input, i => new ShearGates(i, sharesLeverArmsWith.LeverArms, null));

    /// <summary>
    /// Like SeedShearGates, but it also passes the other gates in as the same-section reference.
    /// </summary>
    internal static ShearGates SeedShearGatesAndGeometry(SectionCheckInput input, ShearGates sameSectionAs) =>
        ShearGatesByInput.GetValue(input, i => new ShearGates(i, sameSectionAs.LeverArms, sameSectionAs));

    internal static SectionShearGeometry ApplyPartition(ConcreteSection section, SectionShearGeometry baseGeom, ShearTensilePartition p) =>
        baseGeom.WithPartition(section, p);

    /// <summary>
    /// The options always start on the Vy axis, and fck is converted from MPa to a Pressure.
    /// </summary>
    internal static ShearCalculationOptions ShearOptionsFor(SectionCheckInput input, CrackedUncrackedRegime regime) =>
        new(input.AxisLetters,
            input.Project.ShearAggregate,
            ShearAxis.Vy,
            PerMetreUnits.For(input.Project.IsSlab),
            Pressure.FromMegapascals(input.ConcreteGrade.Fck_MPa),
            regime,
            input.Project.CotTheta,
            true,
            true,
            null,
            null,
            null,
            TransferPositionFor(input),
            input.Project.HollowCoreDepth,
            null,
            null,
            input.Project.Topping)
        {
            LinkDuctility = input.Project.LinkDuctility,
        };

    private static PretensionedTransferPosition? TransferPositionFor(SectionCheckInput input)
    {
        // No transfer position is built without a distance from the member end, a prestress, or at
        // least one strand layer.
        if (input.Project.DistanceFromMemberEnd is not { } l_x
            || input.Prestress is not { } prestress
            || prestress.StrandLayers.IsEmpty)
            return null;
        // One transfer entry is built per strand layer. The layer index is passed on so that
        // layer's own bonded length is used.
        return new PretensionedTransferPosition(l_x, ImmutableCollectionsMarshal.AsImmutableArray(
            prestress.StrandLayers
                .Select((l, i) => new StrandLayerTransfer(l.TransmissionLengths.Upper, l.FinalForce, TransferStartOf(prestress.Bond, i, l_x)))
                .ToArray()));
    }

    /// <summary>
    /// A layer whose bonded length is clearly shorter than l_x starts transfer at its bonded face.
    /// Otherwise transfer runs from the member end. For example, a bonded length of 500 mm against
    /// l_x = 1200 mm gives BondedFace(500 mm).
    /// </summary>
    private static TransferStart TransferStartOf(SectionBond bond, int layer, Length l_x) => bond switch
    {
        SectionBond.Within { BondedLengths: { } lengths } when lengths.PerLayer[layer] < l_x - SameBondedLength
            => new TransferStart.BondedFace(lengths.PerLayer[layer]),
        SectionBond.Within or SectionBond.FullyBonded => new TransferStart.MemberEnd(),
    };

    internal static CrackedUncrackedRegime DetermineShearRegime(
        ConcreteSection section, UncrackedShear uncrackedShear, EarlierCrack earlierCrack,
        IEnumerable<IDesignCase> loadCases, ImmutableDictionary<Guid, StressAnalysisResult> stressCache,
        double gammaC, SectionStaging.Composite? staged = null)
    {
        // Only prestressed sections can qualify as uncracked. Any other section is cracked with no
        // explanatory note.
        if (section is not PrestressedSection)
            return new CrackedUncrackedRegime.Cracked(null);

        string? basis = uncrackedShear switch
        {
            UncrackedShear.Off => null,
            UncrackedShear.SingleSpanAssumed => "Eq. 6.4: all SLS cases below the tensile limit; single-span assumed.",
            UncrackedShear.SingleSpanMember => "Eq. 6.4: all SLS cases below the tensile limit; single-span member.",
        };
        // A null basis means the uncracked option is off, so the cracked regime is kept.
        if (basis == null)
            return new CrackedUncrackedRegime.Cracked("Cracked shear: uncracked option off.");

        // A crack in an earlier stage forces the cracked regime before any stresses are looked at.
        if (earlierCrack is EarlierCrack.In earlier)
            return new CrackedUncrackedRegime.Cracked(ShearCheckCopy.CrackedInEarlierStage(earlier.Stage));

        // For example, a characteristic tensile strength of 2.0 MPa with gammaC = 1.5 gives a
        // limit of about 1.33 MPa.
        var threshold = section.ConcreteCharacteristicTensileStrength / gammaC;
        var slsCases = loadCases.Where(lc => lc.LimitState.IsSls()).ToList();
        // Eq. 6.4 needs at least one SLS case as evidence, so having none defaults to cracked.
        if (slsCases.Count == 0)
            return new CrackedUncrackedRegime.Cracked("Cracked shear: no SLS case to justify Eq. 6.4.");

        foreach (var lc in slsCases)
        {
            // Staged cases are checked on the slab and the topping separately. The topping uses
            // its own fctk,0.05 limit. The continue skips the single-section stress cache.
            if (staged != null && staged.Splits.ByCase.TryGetValue(lc.Id, out var split))
            {
                var stresses = staged.Topped.UncrackedUnder(split.SlabAloneElastic, split.CompositeElastic, staged.Release);
                var toppingThreshold = Pressure.FromMegapascals(staged.Cast.Grade.Fctk005_MPa.Value) / gammaC;
                if (stresses.Slab.Any(f => f.Stress.Total >= threshold)
                    || stresses.Topping.Any(f => f.Stress.Total >= toppingThreshold))
                    return new CrackedUncrackedRegime.Cracked(ShearCheckCopy.SlsCaseReachesTensileStrength(lc.Name));
                continue;
            }

            if (stressCache.TryGetValue(lc.Id, out var result))
            {
                if (result.IsCracked)
                    return new CrackedUncrackedRegime.Cracked(ShearCheckCopy.SlsCaseCrackedInBending(lc.Name));
                // The comparison uses >=, so a stress exactly at the limit already counts as
                // cracked. The first SLS case that fails decides the note.
                if (result.ConcreteStressField.GetMaxStress().Item2 >= threshold)
                    return new CrackedUncrackedRegime.Cracked(ShearCheckCopy.SlsCaseReachesTensileStrength(lc.Name));
            }
        }

        // Reached only when no checked SLS case cracked or reached its tensile limit.
        return new CrackedUncrackedRegime.Uncracked(basis);
    }

    private static ShearTorsionGates GatesFor(SectionCheckInput basis) =>
        GatesByRun.GetValue(basis, b => new ShearTorsionGates(b));

    private static Length? LinkCoverOf(ProjectFacts project) => project.LinkCage.Value?.OuterCover;

    // ------------------------------------------------------------------
    // Skin reinforcement and fire thickness.
    // ------------------------------------------------------------------

    internal static DesignCheckResult CalculateSlsSkinReinforcementCheck(SectionCheckInput basis, RichResultsBuilder rich)
    {
        var context = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.SlsSkinReinforcement);
        // The exit gates run in order: slab, shallow depth, shape, missing section, missing
        // reinforcement. The first one that applies decides the result.
        if (basis.Project.IsSlab)
            return context.NotRequired("7.3.3(3) applies to beams, not slab strips.");
        if (basis.Project.SectionHeight_mm < NibStrip_mm)
            return context.NotRequired(SkinReinforcementCopy.ShallowerThanTheClause);
        if (!HasTwoSideFaces(basis.Project.Shape))
            return context.NotImplemented("This check is not implemented for this section shape.");

        var section = basis.Section;
        if (section is null)
            return context.MissingInput(SectionUnavailableReasonFor(context.Basis));
        if (!basis.Project.HasReinforcement)
            return context.MissingInput(NoReinforcementReason);

        // Only characteristic SLS combinations are considered for skin reinforcement.
        var cases = context.EvaluatedCases(LimitState.SLS_Characteristic);
        if (cases.Count == 0)
            return context.MissingInput(MissingInputReason.Combination(
                LimitState.SLS_Characteristic,
                EvaluatedCombinationProjection.MissingCombinationMessage(LimitState.SLS_Characteristic)));

        // The effective tensile strength is taken as fctm for this check.
        var fctEff_MPa = basis.ConcreteGrade.Fctm_MPa.Value;
        var fyk_MPa = basis.Project.ReinforcementFyk.Megapascals;
        return CheckRunner<SectionCheckInput, IDesignCase>.RankToRow<SkinReinforcementResult>(
            context,
            cases,
            lc =>
            {
                var actions = DesignActions.For<IForceComponents>(lc.Forces, MemberType.Beam);
                // The tensile zone is resolved with the floored crack-spacing rule, using this
                // case's N, Mx and My.
                var frame = TensileZoneFrame.Resolve(section, actions.N, actions.Mx, actions.My, CrackSpacing(basis, RhoPEffRule.Floored));
                // A case without net tension, or without a region between the tension steel and
                // the neutral axis, returns null and is not ranked. If every case does this, the
                // first message below is reported.
                if (!frame.Partition.HasNetTension)
                    return null;
                if (frame.SkinReinforcementRegion() is not { } region)
                    return null;
                return SlsMinReinforcementCrackControlCalculator.BuildSkinReinforcement(
                    region.Item1.SquareMillimeters, fctEff_MPa, fyk_MPa, region.Item2.SquareMillimeters, PerMetreUnits.Total);
            },
            "No characteristic SLS combination leaves a region between the tension steel and the neutral axis.",
            "Triggered by depth alone; 7.3.3(3) also asks that the main reinforcement sit in a small proportion of the depth. The area is verified, not the 7.3.4 bar size and spacing route.");
    }

    /// <summary>
    /// Circular, hollow-core and custom outlines give false, and the check reports them as not
    /// implemented.
    /// </summary>
    private static bool HasTwoSideFaces(SectionShape shape) => shape switch
    {
        SectionShape.Rectangular => true,
        SectionShape.Circular => false,
        SectionShape.TSection => true,
        SectionShape.IGirder => true,
        SectionShape.SlabStrip => true,
        SectionShape.InvertedT => true,
        SectionShape.HollowCore => false,
        SectionShape.CustomOutline => false,
    };

    private static DesignCheckResult CalculateSlabStripFireThicknessCheck(
        SectionCheckInput basis, RichResultsBuilder rich, FireOutline.SlabStrip strip, FireClass fireClass)
    {
        var context = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.FireSolidSlabThickness);
        // Only separating fire classes set a minimum thickness, so R-only classes exit as not
        // required.
        if (!IsSeparating(fireClass))
            return context.NotRequired("An R class sets no thickness for fire (EN 1992-1-2 §5.7.1(2)).");

        var fireCases = FireCases<SectionCheckInput, IDesignCase>(context);
        if (fireCases.Count == 0)
            return context.MissingInput(NoFireCombinationReason);

        // A pure-compression member is routed to a separate row, and that row is returned in place
        // of the thickness check.
        var compressionDoor = PureCompressionMemberDoor(context, fireCases, SlabCompressionRow);
        if (compressionDoor != null)
            return compressionDoor;

        // The strip height in millimetres is compared against the slab table for the fire
        // duration, which produces the utilization ratio.
        var thickness = FireSlabTable.CheckThickness(fireClass.Duration, Length.FromMillimeters(strip.Height));
        return context.GeometryRow(
            thickness.UtilizationRatio,
            thickness,
            RegimeNote(basis, fireCases) + " No screed is credited (EN 1992-1-2 §5.7.1(2), Figure 5.7).",
            null);
    }
}
