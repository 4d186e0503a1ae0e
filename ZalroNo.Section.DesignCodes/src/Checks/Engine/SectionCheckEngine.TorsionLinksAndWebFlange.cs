/*
 * Works out two ultimate-limit-state rows of a concrete section check: whether closed links resist
 * torsion, and the longitudinal shear between a flange and its web. Each row first checks its
 * inputs in turn: ULS cases, the section, then row-specific geometry. Only after that does it
 * evaluate every case. A LeverArmTally collects the cases that cannot be evaluated and their
 * reasons, and later builds the row together with the governing case that CheckRunner.Rank picks.
 * The torsion row keeps the first evaluated case. The web-flange row takes, for each case, its
 * worst junction, and then the worst case overall. HasWebFlangeJunction and the web-flange row
 * both read FlangeJunctionsOf, so the row is only reached when junctions exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// Takes the per-metre units from whether the project is a slab, and the axis letters from the
    /// basis, then passes both to the four-argument overload.
    /// </summary>
    private static string ReversedFloorNote(SectionCheckInput basis, ZalroNo.Section.DesignCodes.Loads.UlsDesignActions floored, ZalroNo.Section.DesignCodes.Loads.UlsDesignActions reported)
        => ReversedFloorNote(floored, reported, ZalroNo.Section.DomainObjects.Expressions.PerMetreUnits.For(basis.Project.IsSlab), basis.AxisLetters);

    /// <summary>
    /// The Torsion Links row: it waits for an ultimate limit state combination,
    /// and has nothing to check where no combination carries torsion.
    /// </summary>
    internal static DesignCheckResult CalculateTorsionLinksCheck(SectionCheckInput basis, RichResultsBuilder rich, CancellationToken ct)
    {
        var project = basis.Project;
        // The context carries the torsion-links clause of the selected code version, so every
        // outcome below cites it.
        var ctx = CheckContext<SectionCheckInput, IDesignCase>
            .For(basis, rich, DesignCheckType.UlsTorsionLinks)
            .WithClause(basis.DesignCode
                .Version.TorsionClauses.LinksRow);

        // With no ULS combination the row waits for input before the section or the geometry is
        // looked at.
        var ulsLoadCases = ctx.ResistanceCases();
        if (ulsLoadCases.Count == 0)
            return ctx.MissingInput(NoUlsCombinationReason);

        var section = basis.Section;
        if (section is null)
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

        var memberType = project.MemberType;
        // This pre-check uses the unfloored actions. If no case carries torsion, the row ends
        // here, before any torsion geometry is built.
        if (ulsLoadCases.Any(lc => ZalroNo.Section.DesignCodes.Loads.DesignActions
                .For(lc.Forces, memberType).CarriesTorsion()) is false)
            return ctx.NothingToCheck("Torsion is zero in every ULS combination.");

        // The gates bundle the shear and torsion helpers shared by both rows: lever arm,
        // partitions, demands and neglect tests.
        var gates = GatesFor(basis);

        var torsionGeom = gates.TorsionGeometry;
        // A null torsion geometry means the section has no sub-rectangle decomposition, so the row
        // is reported as not implemented instead of being evaluated.
        if (torsionGeom is null)
            return ctx.NotImplemented(ZalroNo.Section.DesignCodes.Checks.Copy.TorsionCheckCopy.NoSubSectionDecomposition(
                basis.DesignCode.Version.TorsionClauses));

        return CheckTheCage(basis, ctx, gates, torsionGeom, section, ulsLoadCases, ct);
    }

    /// <summary>The stated cage, against the rectangle it must close around (EC2 6.3.2(2)).</summary>
    private static DesignCheckResult CheckTheCage(
        SectionCheckInput basis,
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        ShearTorsionGates gates,
        ZalroNo.Section.DesignCodes.Eurocode2.Torsion.SectionTorsionGeometry torsionGeom,
        ConcreteSection section,
        IReadOnlyList<IDesignCase> ulsLoadCases,
        CancellationToken ct) =>
        TorsionLinkCage.For(basis.Project.LinkCage.Value, torsionGeom) switch
        {
            TorsionLinkCage.Closes closes =>
                CheckTorsionLinks(basis, ctx, gates, section, ulsLoadCases, closes.Link, ct),
            TorsionLinkCage.NoClosedLink =>
                CheckTorsionLinks(basis, ctx, gates, section, ulsLoadCases, null, ct),
            TorsionLinkCage.WiderThanEveryRectangleItCrosses =>
                ctx.NotImplemented(ZalroNo.Section.DesignCodes.Checks.Copy.TorsionCheckCopy.CageWiderThanEveryRectangle(basis.DesignCode.Version.TorsionClauses)),
            TorsionLinkCage.EnclosesSeveralRectanglesEqually =>
                ctx.NotImplemented(ZalroNo.Section.DesignCodes.Checks.Copy.TorsionCheckCopy.CageEnclosesSeveralRectanglesEqually(basis.DesignCode.Version.TorsionClauses)),
        };

    /// <summary>
    /// The governing ULS case's check that the closed links resist the torsion;
    /// where no closed link is placed the row says so.
    /// </summary>
    private static DesignCheckResult CheckTorsionLinks(
        SectionCheckInput basis,
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        ShearTorsionGates gates,
        ConcreteSection section,
        IReadOnlyList<IDesignCase> ulsLoadCases,
        ZalroNo.Section.DesignCodes.Eurocode2.Torsion.ClosedLink? link,
        CancellationToken ct)
    {
        // Read once, outside the ranking lambda, so every case is floored with the same mode.
        var memberType = basis.Project.MemberType;
        var minimumEccentricityMode = basis.Project.MinimumEccentricity;

        // Holds each evaluated case's floored actions, so the note after ranking reuses them.
        // Reference equality keeps two case objects apart even if they compare as equal.
        var governingArms = new Dictionary<IDesignCase, ZalroNo.Section.DesignCodes.Loads.UlsDesignActions>(ReferenceEqualityComparer.Instance);

        // Either leg setting may be null. That direction then adds no shear demand, because
        // LinkShearDemand returns null for it.
        var legsY = basis.Project.StirrupsY.Value;
        var legsX = basis.Project.OuterLinkHorizontalLegs.Value;

        // Records, per case, why it was withheld. Row uses those reasons to tell a withheld row
        // apart from one with nothing to check.
        var levers = new LeverArmTally<SectionCheckInput, IDesignCase>();
        // FirstEvaluated keeps the first case that returns a result. A null return means the case
        // is skipped or withheld.
        var pick = CheckRunner<SectionCheckInput, IDesignCase>.Rank<ZalroNo.Section.DesignCodes.Eurocode2.Torsion.TorsionLinksResult>(ctx, ulsLoadCases, lc =>
        {
            var reportedActions = ZalroNo.Section.DesignCodes.Loads.DesignActions.For(lc.Forces, memberType);
            var flooredActions = ZalroNo.Section.DesignCodes.Loads.UlsDesignActions.For(reportedActions, section, memberType, minimumEccentricityMode);
            // Stored before any early return, so every case the ranking visits has an entry and
            // Floored can look up the pick.
            governingArms[lc] = flooredActions;

            // A case without torsion, or whose torsion may be neglected, has nothing for the links to resist.
            if (!flooredActions.CarriesTorsion() || gates.NeglectsTorsion(flooredActions))
                return null;
            // Without a closed link there is no hoop to resist the torsion.
            if (link is null)
            {
                // With no link, every case that carries torsion is withheld with this same
                // message. The pick is then null, but HasWithheld is true, so the row does not
                // claim that torsion may be neglected.
                levers.Withhold(lc, "No closed links are placed. Add stirrups.");
                return null;
            }
            // When the lever arm cannot be used, Withholds records the reason and the case is
            // skipped.
            if (levers.Withholds(lc, gates.LeverArm(flooredActions, ct)))
                return null;

            // The links also carry the shear of each direction whose legs are stated.
            var demands = gates.Demands(flooredActions);
            // One entry per shear direction. OfType drops the nulls, so the list holds zero, one
            // or two demands.
            var shear = new[]
                {
                    LinkShearDemand(section, gates, flooredActions, demands, ShearAxis.Vy, legsY),
                    LinkShearDemand(section, gates, flooredActions, demands, ShearAxis.Vx, legsX),
                }
                .OfType<ZalroNo.Section.DesignCodes.Eurocode2.Torsion.TorsionLinksShearDemand>().ToList();
            // A stated result is the case's outcome. A refusal, from axial stress that is not
            // below fcd, withholds the case with a message built from the refusal.
            return gates.TorsionLinks(flooredActions, link, shear).Match<ZalroNo.Section.DesignCodes.Eurocode2.Torsion.TorsionLinksResult?>(
                stated => stated.Result,
                refused =>
                {
                    levers.Withhold(lc, ZalroNo.Section.DesignCodes.Checks.Copy.TorsionCheckCopy.AxialStressNotBelowFcd(refused.Refusal));
                    return null;
                });
        }, GoverningPick.FirstEvaluated, ct);

        // Reached when every case with torsion was neglected by the gates and none was withheld.
        // Zero torsion everywhere already returned earlier.
        if (pick is null && levers.HasWithheld is false)
            return ctx.NothingToCheck("Torsion may be neglected (EC2 6.3.2(5), Eq. 6.31).");

        // The floored actions used in the check. Reported recomputes the same case with
        // MinimumEccentricityMode.NotApplied, so the note can compare the two.
        ZalroNo.Section.DesignCodes.Loads.UlsDesignActions Floored(IDesignCase lc) => governingArms[lc];
        ZalroNo.Section.DesignCodes.Loads.UlsDesignActions Reported(IDesignCase lc)
            => ZalroNo.Section.DesignCodes.Loads.UlsDesignActions.For(ZalroNo.Section.DesignCodes.Loads.DesignActions.For(lc.Forces, memberType),
                section, memberType, MinimumEccentricityMode.NotApplied);

        // Each note part is optional. When no link is placed the pick is always null, so only the
        // stirrup note remains.
        var detailNote = LeverCaveats.Join(
            pick is null ? null : ReversedFloorNote(basis, Floored(pick.Value.Item1), Reported(pick.Value.Item1)),
            link is null ? "No closed links are placed. Add stirrups." : null);
        // The pick tuple drops Item3, the result, which the factory supplies with the joined
        // detail note.
        return levers.Row(
            ctx,
            pick is null ? null : (pick.Value.Item1, pick.Value.Item2),
            _ => new LeverRow(pick!.Value.Item3, detailNote));
    }

    /// <summary>
    /// The demand and resistance of one shear direction's legs at this closed
    /// link, where the actions carry shear in that direction and legs are stated.
    /// </summary>
    private static ZalroNo.Section.DesignCodes.Eurocode2.Torsion.TorsionLinksShearDemand? LinkShearDemand(
        ConcreteSection section,
        ShearTorsionGates gates,
        ZalroNo.Section.DesignCodes.Loads.UlsDesignActions actions,
        ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ShearDemands demands,
        ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ShearAxis axis,
        ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ProvidedShearReinforcement? legs)
        => actions.CarriesShear(axis) && legs is not null
            ? new(
                demands.For(axis),
                gates.ShearGeometry(axis, gates.ResistancePartition(actions, axis)),
                ZalroNo.Section.DesignCodes.Loads.ShearOptionsForActions
                    .For(gates.ShearOptions(axis), actions),
                legs)
            : null;

    /// <summary>
    /// Whether the section has at least one web-flange junction, and therefore
    /// owes the check of the longitudinal shear between flange and web.
    /// </summary>
    internal static bool HasWebFlangeJunction(SectionCheckInput basis)
        => FlangeJunctionsOf(basis).Count > 0;

    /// <summary>
    /// The governing-case check of the longitudinal shear between flange and web.
    /// </summary>
    /// <remarks>
    /// The demand at each junction is <c>(V_Ed/z) · share</c> — the longitudinal
    /// shear flow this section's <c>V_Ed</c> produces, times the flange share —
    /// with <c>z</c> the section's shear lever arm for this case and the share
    /// taken against this case's net-tension partition. A case whose partition
    /// holds no tension element is carried through with a zero share.
    /// </remarks>
    internal static DesignCheckResult CalculateWebFlangeShearCheck(SectionCheckInput basis, RichResultsBuilder rich, CancellationToken ct)
    {
        var project = basis.Project;
        var designCode = basis.DesignCode;
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.UlsWebFlangeShear);

        // The guard keeps this row and its selection predicate in step: both read
        // FlangeJunctionsOf, so an empty list here means the two have diverged.
        var junctions = FlangeJunctionsOf(basis);
        if (junctions.Count is 0)
            throw new InvalidOperationException(
                "Web-flange shear reached a section with no flange; HasWebFlangeJunction is this row's selection predicate and reads the same function.");

        // The checks run in this order, cases first and then the section, which mirrors the
        // torsion row.
        var ulsLoadCases = ctx.ResistanceCases();
        if (ulsLoadCases.Count is 0)
            return ctx.MissingInput(NoUlsCombinationReason);

        var section = basis.Section;
        if (section is null)
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

        var memberType = project.MemberType;

        // This mode floors the actions by a minimum eccentricity for every case in the loop.
        var minimumEccentricityMode = project.MinimumEccentricity;

        var nationalAnnex = designCode.NationalAnnex;
        // The entered cot θf. The national annex adds separate limits for compression and tension
        // flanges, and CheckOneJunction picks one per junction.
        var cotThetaF = project.CotThetaF;
        // The grade's fck in MPa becomes a Pressure for the code's shear terms.
        var f_ck = Pressure.FromMegapascals(basis.ConcreteGrade.Fck_MPa);

        // Null when no transverse bars are stated. A null outcome from CheckWebFlangeShear then
        // stops the row and asks for bars.
        var steel = FlangeTransverseSteelOf(project.WebFlange.Value.TransverseBars, designCode);
        // Computed once for the section and fck, and reused for every junction and case.
        var terms = designCode.WebFlangeShearTermsFor(section, f_ck);

        // One junction under one case: the flange's share of the chord force carried as shear flow into the web.
        // A flange holding no tension element is read as the compression flange.
        JunctionOutcome? CheckOneJunction(FlangeJunction junction, ZalroNo.Section.DesignCodes.Loads.UlsDesignActions actions,
            IReadOnlyList<CPGeom> tensionSet, Expr z)
        {
            // Only flags the note. The flow is still computed from the absolute Vy.
            var noShear = !actions.CarriesShear(ShearAxis.Vy);
            // A flange counts as tension when any tension element's centroid lies in the
            // junction's band, bounds inclusive. For example, a bar at y = 0.55 m in a band from
            // 0.50 to 0.60 m makes it a tension flange.
            var compression = !tensionSet.Any(element => element.Centroid.Y >= junction.BandBottom && element.Centroid.Y <= junction.BandTop);
            // The numeric share value is kept so a tension flange with zero share can be flagged.
            var (share, value) = compression ? CompressionFlangeShare(junction) : TensionFlangeShare(junction, tensionSet);
            // Taking the absolute value of Vy means a negative shear gives the same flow as a
            // positive one.
            var flow = LongitudinalShearFlow(Force.FromKilonewtons(Math.Abs(actions.Vy.Kilonewtons)), z, share);
            var result = designCode.CheckWebFlangeShear(terms, flow, junction.FlangeThickness, cotThetaF,
                compression ? nationalAnnex.CotThetaFCompressionFlange : nationalAnnex.CotThetaFTensionFlange, steel);
            // FlangeCarriesNoTension is set only for a tension flange whose share is zero or less.
            return result is null ? null : new JunctionOutcome(result, junction, compression, !compression && value <= 0, noShear);
        }

        var gates = GatesFor(basis);

        var levers = new LeverArmTally<SectionCheckInput, IDesignCase>();
        var governingPerCase = new Dictionary<Guid, JunctionOutcome>();

        foreach (var lc in ulsLoadCases)
        {
            // Checked once per case, so a long run can be stopped between cases.
            ct.ThrowIfCancellationRequested();
            var actions = ZalroNo.Section.DesignCodes.Loads.UlsDesignActions.For(
                ZalroNo.Section.DesignCodes.Loads.DesignActions.For(lc.Forces, memberType), section, memberType, minimumEccentricityMode);

            // The lever arm is solved only when Vy acts. A case that is then withheld gets no
            // entry below, and ranks as null.
            var chordDirectionAction = actions.CarriesShear(ShearAxis.Vy);
            ShearLeverArm? leverArm = chordDirectionAction
                ? gates.LeverArm(actions, ct)
                : null;
            if (leverArm is not null && levers.Withholds(lc, leverArm))
                continue;

            // A solved lever arm supplies its own tension set. Otherwise the net-tension partition
            // is taken straight from N, Mx and My.
            IReadOnlyList<CPGeom> tensionSet = leverArm is ShearLeverArm.Solved solved
                ? solved.InTension
                : section.PartitionNetTensionReinforcement(actions.N, actions.Mx, actions.My).Reinforcement;
            // Without Vy, z comes from a partition of the section alone, independent of this
            // case's actions.
            var z = chordDirectionAction
                ? gates.ChordPartition(actions, ShearAxis.Vy).ZNode
                : EffectiveDepthCalculator.CalculateShearTensilePartition(section, ShearAxis.Vy).ZNode;

            // Finds the junction with the highest utilisation. On a tie the earlier junction in
            // the list stays.
            JunctionOutcome? governing = null;
            foreach (var junction in junctions)
            {
                var outcome = CheckOneJunction(junction, actions, tensionSet, z);
                // One junction needing stated bars ends the whole row at once, whatever the other
                // cases give.
                if (outcome is null)
                    return ctx.WaitingOnRowSetting("The longitudinal shear between flange and web exceeds the limit that needs no transverse reinforcement. Enter the flange transverse bars in this row's settings to verify them.");
                if (governing is null || outcome.Value.Result.UtilizationRatio > governing.Value.Result.UtilizationRatio)
                    governing = outcome;
            }
            // Never null here: the junction list is not empty, and every null outcome has already
            // returned.
            governingPerCase[lc.Id] = governing!.Value;

            // The chord flag is recorded only when Vy acts. The utilisation recorded is the
            // governing junction's.
            levers.Record(lc, chordDirectionAction ? gates.ChordFlag(actions) : null, governing.Value.Result.UtilizationRatio);
        }

        // A case without shear along Vy carries a zero flow and may govern, as the no-shear note expects.
        var pick = CheckRunner<SectionCheckInput, IDesignCase>.Rank<WebFlangeShearResult>(
            ctx,
            ulsLoadCases,
            lc => governingPerCase.TryGetValue(lc.Id, out var outcome) ? outcome.Result : null,
            GoverningPick.WorstAmongEvaluated, ct);

        // The footnote is built from the picked case's own governing junction.
        return levers.Row(
            ctx,
            pick,
            pick is null ? null : DetailNoteFor(governingPerCase[pick.Value.Item1.Id], junctions.Count, cotThetaF),
            null);
    }

    /// <summary>
    /// The report footnote one junction's governing outcome demands. A caller
    /// may supply its own demand and bending wording.
    /// </summary>
    private static string DetailNoteFor(
        JunctionOutcome outcome,
        int junctionCount,
        double enteredCotThetaF,
        string demandNote = "The demand is the longitudinal shear flow this section's $V_{Ed}$ produces, $V_{Ed}/z$ times the flange share. "
                          + "Averaging over a length $\\Delta x$ per §6.2.4(3) is not applied.",
        string bendingNote = "Transverse bending of the flange is not combined with this shear, and anchorage of the transverse bars beyond the outstand is not verified.")
    {
        // The three standing caveats always come first. The conditional notes follow in this
        // order.
        var notes = new List<string>
        {
            demandNote,
            "The modelled flange width is taken as the effective width; the §5.3.2.1 reduction is not applied.",
            bendingNote,
        };
        // The flange is named only when more than one could govern.
        if (junctionCount > 1)
            notes.Add(ZalroNo.Section.DesignCodes.Checks.Copy.WebFlangeShearCheckCopy.GoverningFlange(outcome.Junction.Name));
        // No shear takes precedence. The no-tension note is added only when shear does act.
        if (outcome.NoShear)
            notes.Add("No shear acts at this section under the governing case, so the shear flow between flange and web is zero.");
        else if (outcome.FlangeCarriesNoTension)
            notes.Add("No tension bars or bonded strands sit in the flange outstands under the governing case, "
                + "so the flange carries no tension and no longitudinal shear acts between flange and web.");

        // An exempt result needs no transverse bars. It can still report stated bars whose cot θf
        // was clamped.
        if (outcome.Result is ExemptWebFlangeShearResult exempt)
        {
            notes.Add("No transverse reinforcement beyond that required for flexure is needed in the flange.");

            // The clamp note shows the entered and the used cot θf, with the flange type that set
            // the limit.
            if (exempt.StatedBars is { CotThetaFWasClamped: true } clamped)
                notes.Add(ZalroNo.Section.DesignCodes.Checks.Copy.WebFlangeShearCheckCopy.CotThetaFClamped(enteredCotThetaF, clamped.CotThetaF, outcome.IsCompressionFlange));
        }
        else if (outcome.Result is ReinforcedWebFlangeShearResult reinforced)
        {
            // Both faces are entered as one spacing because the area per metre is the same. For
            // Ø12 (113 mm²), s150 in each face gives 2 × 754 = 1508 mm²/m, which equals one Ø12 at
            // s75.
            notes.Add(
                "The stated Ø and spacing are all the transverse bars in the flange: bars in both faces are entered as one spacing, "
                + "Ø12 s150 in each face as Ø12 s75.");

            if (reinforced.CotThetaFWasClamped)
                notes.Add(ZalroNo.Section.DesignCodes.Checks.Copy.WebFlangeShearCheckCopy.CotThetaFClamped(enteredCotThetaF, reinforced.CotThetaF, outcome.IsCompressionFlange));
        }

        // The notes are joined by single spaces into one footnote paragraph.
        return string.Join(" ", notes);
    }

    /// <summary>
    /// The web–flange interface(s) the verification checks: the declared
    /// junctions, or those measured from the section's bands.
    /// </summary>
    internal static IReadOnlyList<FlangeJunction> FlangeJunctionsOf(SectionCheckInput basis)
        => basis.Project.WebFlange.Value.Junctions switch
        {
            FlangeJunctions.Declared declared => declared.Junctions,
            FlangeJunctions.Traced when basis.Section is { } section => MeasuredJunctions(section),
            FlangeJunctions.Traced => [],
        };

    /// <summary>
    /// One junction per flange band of the section's band division, each joined
    /// to the narrowest band as the web.
    /// </summary>
    private static IReadOnlyList<FlangeJunction> MeasuredJunctions(ConcreteSection section)
    {
        // A section without a band division yields no measured junctions, so the web-flange row is
        // not selected.
        var division = CrackControlDivision.Of(section);
        if (division is null)
            return [];

        var bands = division.Bands;
        // The narrowest band is taken as the web. On equal widths MinBy keeps the first.
        var web = bands.MinBy(band => band.Width.Meters);
        // The web's face is read at the middle of its vertical extent, away from where it meets
        // the flange.
        var webMidpoint = (web.Lower + web.Upper) / 2;
        // Only the first concrete geometry serves as the outline.
        var outline = section.ConcreteGeometries[0];
        var webLeftFace = WebLeftFaceAt(outline, webMidpoint);
        // Every flange band becomes one junction, and all of them are joined to the same web.
        var flanges = bands.Where(band => band.IsFlange).ToList();

        return [.. flanges.Select(flange => JunctionOf(flange, web, webMidpoint, webLeftFace, outline, flanges))];
    }

    /// <summary>The longitudinal shear flow <c>V_Ed · share / z</c> at this section.</summary>
    private static Expr LongitudinalShearFlow(Force V_Ed, Expr z, Expr share)
    {
        // The flow is V_Ed · share / z. For example, V_Ed = 200 kN, share 0.4 and z = 500 mm give
        // 160 N/mm. The step shows this as 160 kN/m, since 1 N/mm equals 1 kN/m.
        var flow = (Expr.Var("V_Ed", V_Ed, ForceUnit.Newton) with { Label = "design shear force" }) * share / z;
        return Expr.Step(FlowSymbol, flow, "Longitudinal shear flow at this section", UnitConversion.NewtonsPerMillimetre_to_kNPerMetre) with
        {
            EurocodeRef = ClauseCitation.Reference("6.2.4(3)"),
        };
    }

    /// <summary>
    /// The compression flange's share of the chord force: one outstand of a
    /// symmetric flange, otherwise the wider outstand.
    /// </summary>
    private static (Expr Share, double Value) CompressionFlangeShare(FlangeJunction junction)
    {
        var b_f = Expr.Var("b_f", junction.FlangeWidth, LengthUnit.Meter) with { Label = "flange width" };
        // Outstands count as symmetric when their difference shows as zero at length precision.
        var symmetric = LengthPrecision.ShowsAsZero(junction.LeftOutstand - junction.RightOutstand);

        Expr share;
        if (symmetric)
        {
            var b_w = Expr.Var("b_w", junction.WebWidth, LengthUnit.Meter) with { Label = "web width" };
            // One outstand of the flange: for b_f = 1.2 m and b_w = 0.3 m, (1.2 − 0.3) / (2 · 1.2)
            // = 0.375.
            share = (b_f - b_w) / (new Const(2, null) * b_f);
        }
        else
        {
            var widerOutstand = junction.LeftOutstand > junction.RightOutstand ? junction.LeftOutstand : junction.RightOutstand;
            // The wider outstand over the full flange width: with outstands of 0.6 m and 0.3 m and
            // b_f = 1.2 m, the share is 0.5.
            share = (Expr.Var("b_out", widerOutstand, LengthUnit.Meter) with { Label = "width of the wider outstand" }) / b_f;
        }

        var step = Expr.Step(ShareSymbol, share, "Flange share of the chord force", UnitConversion.Dimensionless) with
        {
            EurocodeRef = ClauseCitation.Reference("6.2.4(3)"),
            Explanation = symmetric ? "One outstand of the compression flange" : "The wider outstand of the compression flange",
        };
        // Returns the built step with its evaluated number, which callers use to set the outcome
        // flags.
        return (step, step.Evaluate());
    }

    /// <summary>
    /// The tension flange's share of the chord force: the design yield force of
    /// the heavier outstand over that of every tension element in the partition.
    /// </summary>
    private static (Expr Share, double Value) TensionFlangeShare(FlangeJunction junction, IReadOnlyList<CPGeom> tensionSet)
    {
        // The web spans from its left face to the left face plus its width. Outstands lie beyond
        // either side.
        var webLeft = junction.WebLeftFace;
        var webRight = junction.WebLeftFace + junction.WebWidth;

        var total = Force.Zero;
        var leftOutstand = Force.Zero;
        var rightOutstand = Force.Zero;
        foreach (var element in tensionSet)
        {
            var force = DesignYieldForce(element);
            // The total takes every tension element in the partition, including web bars and bars
            // outside the band.
            total += force;

            // Elements outside the flange band vertically add to the total only.
            if (element.Centroid.Y < junction.BandBottom || element.Centroid.Y > junction.BandTop)
                continue;

            // An element on a web face or between the faces counts toward neither outstand.
            if (element.Centroid.X > webRight)
                rightOutstand += force;
            else if (element.Centroid.X < webLeft)
                leftOutstand += force;
        }

        // With no tension force, the share is a zero constant and its value is 0.
        if (total <= Force.Zero)
        {
            var none = Expr.Step(ShareSymbol, new Const(0, null), "Flange share of the chord force", UnitConversion.Dimensionless) with
            {
                EurocodeRef = ClauseCitation.Reference("6.2.4(3)"),
                Annotation = "No tension element in this case's partition",
            };
            return (none, 0);
        }

        // The heavier outstand governs, and a tie takes the right one. For example, 150 kN left,
        // 100 kN right and 500 kN in total give 0.3.
        var outstand = leftOutstand > rightOutstand ? leftOutstand : rightOutstand;
        var F_sf = Expr.Var("F_sf", outstand, ForceUnit.Newton) with { Label = "tension steel force in the outstand" };
        var F_s = Expr.Var("F_s", total, ForceUnit.Newton) with { Label = "total tension steel force" };
        var step = Expr.Step(ShareSymbol, F_sf / F_s, "Flange share of the chord force", UnitConversion.Dimensionless) with
        {
            EurocodeRef = ClauseCitation.Reference("6.2.4(3)"),
            Explanation = "Design yield force in one outstand over that of all tension elements",
        };
        return (step, step.Evaluate());
    }

    /// <summary>
    /// The yield force of one tension element, as used to weight the outstands against the total.
    /// </summary>
    private static Force DesignYieldForce(CPGeom element)
    {
        // Only steel laws have a yield strength. Any other material in the tension set stops the
        // check.
        if (element.Material.StressStrainProfile is not SteelStressStrainProfile steelProfile)
            throw new InvalidOperationException(
                "A net-tension element carries no steel stress-strain law (" + element.Material.GetType().Name + "); the §6.2.2 partition cannot contain it.");

        // The force is yield strength times area: 500 MPa over 314 mm² gives 157 kN.
        return Force.FromNewtons(steelProfile.YieldStrength.Pascals * element.Area.SquareMeters);
    }

    /// <summary>
    /// No stated bars give no steel. Otherwise the bar area and spacing pass through, and fyk
    /// becomes the code's design strength.
    /// </summary>
    private static FlangeTransverseSteel? FlangeTransverseSteelOf(FlangeTransverseBars? stated, Eurocode2DesignCode designCode)
        => stated is null
            ? null
            : new FlangeTransverseSteel(stated.BarArea, stated.Spacing, designCode.GetSteelDesignStrength(stated.Fyk));
}
