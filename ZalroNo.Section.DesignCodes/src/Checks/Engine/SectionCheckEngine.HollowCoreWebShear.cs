using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using static ZalroNo.Section.DesignCodes.Checks.MemberRows.CoreFill;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    // ── Shear row: tensile resistance of a web (EN 1168 §4.3.3.2.2) ────────────────────
    /// <summary>
    /// <para>
    /// Verifies the web region, per EN 1168 §4.3.3.2.2, by the method the project settings choose.
    /// The resistance assumes a rigid support; the reduction for a flexible support
    /// (EN 1168 §4.3.3.2.2.1) is not calculated.
    /// </para>
    /// <para>
    /// A member region cracked in flexure is verified against EC2's Eq. (6.2) rather than
    /// EN 1168 §4.3.3.2.2 (§4.3.3.2.2.1), and is left to the Shear row.
    /// </para>
    /// </summary>
    private static DesignCheckResult EvaluateHollowCoreWebShearCheck(
        SectionCheckInput basis, RichResultsBuilder rich, HollowCorePlank plank,
        CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.HollowCoreWebShear);
        var cases = ctx.ResistanceCases();
        var method = basis.Project.HollowCoreWebShearMethod;
        // The reading is built once and shared by every combination, so its tendon layers and
        // support edge do not vary from case to case.
        var reading = WebShearReading(basis, method);

        // Only the general reading supplies a crack test. Under the other methods every
        // combination is checked here and may be pruned by reach. The check ignores which
        // combination it is given.
        DesignCheckResult row = RankWebShear(
            ctx, basis, plank, cases,
            noCombination: NoUlsCombinationReason,
            noShearForce: () => ctx.NothingToCheck("Shear is zero in every ULS combination."),
            check: (section, geometry, h, V_Ed, options, torsion, _) =>
                basis.DesignCode.CheckHollowCoreWebShear(section, geometry, h, V_Ed, options, torsion, reading),
            detailNote: method switch
            {
                HollowCoreWebShearMethod.En1168Simplified =>
                    "Resistance of a web region uncracked in flexure. A region cracked in flexure is verified " +
                    "instead by EC2 Eq. (6.2) on the Shear row (EN 1168 §4.3.3.2.2.1). The calculated resistance " +
                    "is confirmed by the producer's full-scale type test (Annex J). The resistance assumes a " +
                    "rigid support. The reduction for a flexible support (EN 1168 §4.3.3.2.2.1) is not calculated.",
                HollowCoreWebShearMethod.Eq64AtTheCentroid =>
                    "Resistance of a web region uncracked in flexure. A region cracked in flexure is verified " +
                    "instead by EC2 Eq. (6.2) on the Shear row (EN 1168 §4.3.3.2.2.1). The calculated resistance " +
                    "is confirmed by the producer's full-scale type test (Annex J). At the centroid, without " +
                    "the transmission shear stress. The resistance assumes a rigid support. The reduction for a " +
                    "flexible support (EN 1168 §4.3.3.2.2.1) is not calculated.",
                HollowCoreWebShearMethod.En1168General =>
                    "Resistance of a web region uncracked in flexure. A region cracked in flexure is verified " +
                    "instead by EC2 Eq. (6.2) on the Shear row (EN 1168 §4.3.3.2.2.1). The calculated resistance " +
                    "is confirmed by the producer's full-scale type test (Annex J). The resistance assumes a " +
                    "rigid support. The reduction for a flexible support (EN 1168 §4.3.3.2.2.1) is not calculated.",
                _ => throw new SwitchExpressionException(method),
            },
            crackedInBending: reading is HollowCoreWebShearReading.General general
                ? new HollowCoreCrackingScope { basis = basis, general = general }.CrackedInBending
                : null,
            ct: ct);

        // The paragraph is set on whatever row comes back, including missing-input and
        // nothing-to-check rows. The simplified method keeps the paragraph the ranking gave.
        return method switch
        {
            HollowCoreWebShearMethod.En1168Simplified => row,
            HollowCoreWebShearMethod.Eq64AtTheCentroid => row with { Ec2Paragraph = "EN 1992-1-1 Eq. (6.4)" },
            HollowCoreWebShearMethod.En1168General => row with { Ec2Paragraph = "EN 1168 §4.3.3.2.2.2" },
            _ => throw new SwitchExpressionException(method),
        };
    }

    /// <summary>
    /// The reading the chosen method takes. The general one carries the tendon layers of the
    /// member's prestressing (none when it is not specified), as EN 1168 Annex F.4 specifies,
    /// with the support edge's distance from the inner face.
    /// </summary>
    private static HollowCoreWebShearReading WebShearReading(SectionCheckInput basis, HollowCoreWebShearMethod method) =>
        method switch
        {
            HollowCoreWebShearMethod.En1168Simplified =>
                new HollowCoreWebShearReading.Simplified(),
            HollowCoreWebShearMethod.Eq64AtTheCentroid =>
                new HollowCoreWebShearReading.Eq64AtTheCentroid(),
            HollowCoreWebShearMethod.En1168General =>
                new HollowCoreWebShearReading.General(
                    basis.Prestress is { } prestress
                        ? ImmutableCollectionsMarshal.AsImmutableArray(prestress.StrandLayers
                            .Select(new GeneralLayerScope { basis = basis, prestress = prestress }.Of)
                            .ToArray())
                        : ImmutableArray<GeneralTendonLayer>.Empty,
                    basis.Project.InnerFaceFromMemberEnd is { } inner
                        ? new SupportEdge.InnerFace(inner)
                        : new SupportEdge.AtTheMemberEnd()),
            _ => throw new SwitchExpressionException(method),
        };

    /// <summary>One designer's strand layer as EN 1168 Annex F.4 takes it: the depth from the bottom fibre and the final force, gathered from the member's placed tendons.</summary>
    private static GeneralTendonLayer GeneralLayerOf(StrandLayer layer, ImmutableArray<PlacedTendon> placements,
        IReadOnlyDictionary<Guid, Pressure> memberStresses)
    {
        var tendons = placements.Where(p => layer.TendonIds.Contains(p.TendonId)).ToArray();
        // Areas are in mm², so area times a stress in MPa gives newtons in the force below.
        // Example: 100 mm² at 1000 MPa is 100 kN.
        var area = tendons.Sum(p => p.Area_mm2);
        // Without the tendons' stresses, the layer reads by the designer's force alone.
        var force = memberStresses is null
            ? layer.FinalForce
            : Force.FromNewtons(tendons.Sum(p => p.Area_mm2 * memberStresses[p.TendonId].Megapascals));
        // The layer's depth is the area-weighted mean of its tendons' heights. Example: 100 mm² at
        // 40 mm and 50 mm² at 70 mm give (4000 + 3500) / 150 = 50 mm.
        return new GeneralTendonLayer(Length.FromMillimeters(tendons.Sum(p => p.Area_mm2 * p.Y_mm) / area), force);
    }

    // ── Shear row of a member with a structural topping ─────────────────────────────────
    /// <summary>
    /// The tensile resistance of the web region of a unit verified as a composite member with
    /// its structural topping, with the depth and strand ratio of EN 1168 Annex F.4.
    /// </summary>
    private static DesignCheckResult EvaluateHollowCoreToppedWebShearCheck(
        SectionCheckInput basis, RichResultsBuilder rich, HollowCorePlank plank,
        CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.HollowCoreToppingShearTension);
        return RankToppedWebShear(
            ctx, basis, plank, ctx.ResistanceCases(),
            basis.DesignCode.CheckHollowCoreToppedWebShear,
            "Resistance of a web region uncracked in flexure, the unit verified as a composite member " +
            "with its structural topping. A region cracked in flexure is verified instead by EC2 " +
            "Eq. (6.2) on the Shear row, with the depth and strand ratio of Annex F.4. The calculated " +
            "resistance is confirmed by the producer's full-scale type test (Annex J). The resistance " +
            "assumes a rigid support. The reduction for a flexible support " +
            "(EN 1168 §4.3.3.2.2.1) is not calculated.",
            ct);
    }

    /// <summary>The Shear row of a member with a topping, the resistance check supplied.</summary>
    private static DesignCheckResult RankToppedWebShear<TResult>(
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        SectionCheckInput basis,
        HollowCorePlank plank,
        IReadOnlyList<IDesignCase> cases,
        Func<ConcreteSection, ToppedSection, SectionShearGeometry, Length, Force, Force, ShearCalculationOptions, TResult> check,
        string detailNote,
        CancellationToken ct)
        where TResult : class, IPopupDesignResult
    {
        // With no ULS combination, the row reports missing input before the staging is worked out.
        if (cases.Count == 0)
            return ctx.MissingInput(NoUlsCombinationReason);

        // A member still waiting on shrinkage is ranked the same way as a composite one, with its
        // topped section and splits. A monolithic staging has no topped section to check.
        return StagingOf(basis, cases) switch
        {
            SectionStaging.Monolithic => ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis)),
            SectionStaging.Waiting.OnLoadingConditions waiting => ctx.MissingInput(waiting.Reason),
            SectionStaging.Waiting.OnShrinkage { Topped: var topped, Splits: var splits } =>
                RankToppedSplits(ctx, basis, plank, cases, check, detailNote, topped, splits, ct),
            SectionStaging.Composite { Topped: var topped, Splits: var splits } =>
                RankToppedSplits(ctx, basis, plank, cases, check, detailNote, topped, splits, ct),
            var other => throw new SwitchExpressionException(other),
        };
    }

    // ── Shear row of a member with filled cores (EN 1168 Annex F.3) ─────────────────────
    /// <summary>
    /// The web shear tension of the unfilled unit plus the tensile capacity of the fill in the
    /// filled cores (EN 1168 Annex F.3), checked up to h short of the fill's end (Annex F.1).
    /// </summary>
    internal static DesignCheckResult MemberFilledCoreShear(
        SectionCheckInput basis, RichResultsBuilder rich,
        Filled fill, Length transmission, CancellationToken ct) =>
        FilledCoreShear(basis, rich, fill, transmission, "Web shear tension",
            (ctx, plank, cases, b_c) =>
                RankWebShear(
                    ctx, basis, plank, cases,
                    noCombination: NoUlsCombinationReason,
                    noShearForce: () => ctx.NothingToCheck("Shear is zero in every ULS combination."),
                    check: (section, geometry, h, V_Ed, options, _, _) =>
                        basis.DesignCode.CheckHollowCoreFilledCoreShear(
                            section, geometry, h, V_Ed, options,
                            new(fill.Cores, b_c, geometry.d, fill.Grade)),
                    detailNote:
                        "Web shear tension of the unfilled unit plus the tensile capacity of the fill " +
                        "in the filled cores (EN 1168 Annex F.3), for a web region uncracked in flexure. A " +
                        "region cracked in flexure is verified by EC2 Eq. (6.2) on the Shear row, which " +
                        "takes no credit for the fill. Checked up to h short of the fill's end (Annex F.1). " +
                        "The calculated resistance is confirmed by the producer's full-scale type test (Annex J). " +
                        "The resistance assumes a rigid support. The reduction for a flexible support (EN 1168 §4.3.3.2.2.1) " +
                        "is not calculated.",
                    crackedInBending: null,
                    ct: ct));

    /// <summary>The web shear tension of a topped unit plus the tensile capacity of the fill in the filled cores (EN 1168 Annex F.3).</summary>
    internal static DesignCheckResult MemberFilledCoresTopped(
        SectionCheckInput basis, RichResultsBuilder rich,
        Filled fill, Length transmission, CancellationToken ct) =>
        FilledCoreShear(basis, rich, fill, transmission, "Composite web shear tension",
            (ctx, plank, cases, b_c) =>
                RankToppedWebShear(
                    ctx, basis, plank, cases,
                    (section, topped, geometry, h, V_Edg, V_Edq, options) =>
                        basis.DesignCode.CheckHollowCoreToppedFilledCoreShear(
                            section, topped, geometry, h, V_Edg, V_Edq, options,
                            new(fill.Cores, b_c, geometry.d, fill.Grade)),
                    "Web shear tension of the topped unit (EN 1168 Annex F.2.2) plus the tensile capacity of the fill " +
                    "in the filled cores (Annex F.3), summed as Annex F.3.1 allows, for a web region uncracked in " +
                    "flexure. A region cracked in flexure is verified by EC2 Eq. (6.2) on the Shear row, which " +
                    "takes no credit for the fill. Checked up to h short of the fill's end (Annex F.1). The " +
                    "calculated resistance is confirmed by the producer's full-scale type test (Annex J). The " +
                    "resistance assumes a rigid support. The reduction for a flexible support (EN 1168 §4.3.3.2.2.1) " +
                    "is not calculated.",
                    ct));

    /// <summary>
    /// The frame the filled-core rows share: the fill must reach the transmission length, the
    /// plank must have at least as many cores as are filled and no combination may carry torque;
    /// the row is then ranked with the narrowest core width.
    /// </summary>
    private static DesignCheckResult FilledCoreShear(
        SectionCheckInput basis, RichResultsBuilder rich,
        Filled fill, Length transmission, string unfilledRow,
        Func<CheckContext<SectionCheckInput, IDesignCase>, HollowCorePlank, IReadOnlyList<IDesignCase>, Length, DesignCheckResult> rank)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.HollowCoreFilledCores);

        // A fill that is exactly as long as the transmission length passes. Only a shorter fill
        // leaves nothing to check.
        if (fill.Length < transmission)
            return ctx.NothingToCheck(HollowCoreEn1168Copy.FillShorterThanTransmission(
                fill.Length.Millimeters, transmission.Millimeters, unfilledRow));

        var coreWidths = basis.Project.Plank.Value?.Body.CoreWidths ?? ImmutableArray<Length>.Empty;
        // A missing plank, or fewer core widths than filled cores, stops the row as a geometry
        // problem before the combinations are read.
        if (basis.Project.Plank.Value is not { } plank || coreWidths.Length < fill.Cores)
            return ctx.CouldNotEvaluateGeometryRow(HollowCoreEn1168Copy.MoreFilledThanCores(fill.Cores, coreWidths.Length), codePrescribedHasCombinations: true);
        var cases = ctx.ResistanceCases();
        // Torque in any one combination skips the whole filled-core row, not just that
        // combination.
        if (cases.Any(CarriesTorque))
            return ctx.NothingToCheck(HollowCoreEn1168Copy.FilledCoresUnderTorque(unfilledRow));
        // The narrowest core width serves as b_c for every filled core.
        return AtFirstCheckedSection(rank(ctx, plank, cases, coreWidths.Min()));
    }

    /// <summary>Whether a combination carries torque.</summary>
    private static bool CarriesTorque(IDesignCase lc) =>
        TorsionDemand.Carries(Torque.FromKilonewtonMeters(lc.Forces.T_kNm));

    // ── Numbered web-region checks ────────────────────────────────────────────────────
    /// <summary>The web-region tension check (EN 1168 §4.3.3.2.2), ranked over the combinations; when a crack test is given, only the combinations it leaves uncracked in bending are checked here.</summary>
    private static DesignCheckResult RankWebShear(
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        SectionCheckInput basis, HollowCorePlank plank, IReadOnlyList<IDesignCase> cases,
        MissingInputReason noCombination,
        Func<DesignCheckResult> noShearForce,
        Func<ConcreteSection, SectionShearGeometry, Length, Force, ShearCalculationOptions, HollowCoreTorsion, IDesignCase, HollowCoreWebShearResult> check,
        string detailNote,
        Func<ConcreteSection, SectionShearGeometry, ShearCalculationOptions, bool> crackedInBending,
        CancellationToken ct)
    {
        if (cases.Count == 0)
            return ctx.MissingInput(noCombination);

        if (basis.Section is not { } section)
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

        var memberType = basis.Project.MemberType;
        // The ranking's state lives on the scope, whose WebShear checks one combination.
        var scope = new HollowCoreWebShearScope { memberType = memberType, section = section, check = check, cracked = crackedInBending };
        // At least one case must carry Vy shear.
        if (!cases.Any(scope.ForcesCarryShear))
            return noShearForce();

        // h is the plank's overall height, passed to every combination's check.
        var h = Length.FromMillimeters(plank.OverallHeight_mm);
        var options = ShearOptionsFor(basis, null);
        var geometry = basis.DesignCode.ExtractShearGeometry(section, options);
        var carriesTorque = cases.Any(CarriesTorque);
        var outermostWeb = carriesTorque ? OutermostWeb(plank) : null;
        var torsionWidth = carriesTorque ? TorsionWidthOf(plank) : null;
        // If any combination carries torque, the whole row stops here rather than checking the
        // other combinations without torque.
        if (carriesTorque && (outermostWeb is null || torsionWidth is null))
            return ctx.CouldNotEvaluateGeometryRow(
                "The cores do not stand side by side, so the outermost web the torque is converted over cannot be " +
                "identified (EN 1168 §4.3.3.2.2.4). Arrange the cores in one row across the width, or set T to zero.",
                codePrescribedHasCombinations: true);
        var ulsActions = basis.UlsActionsFor(section);
        (scope.options, scope.geometry, scope.h, scope.ulsActions, scope.outermostWeb, scope.torsionWidth)
            = (options, geometry, h, ulsActions, outermostWeb, torsionWidth);

        // Under a bounded reach, without torque or a crack test, only the combinations whose
        // shear can govern at their axial force are checked.
        var checkedCases = basis.Reach is SectionCheckInput.UltimateReach.Bounded
                   && !carriesTorque
                   && crackedInBending is null
            ? WebShearCasesThatCanGovern(cases, ulsActions)
            : cases;
        if (crackedInBending is { } cracked)
        {
            checkedCases = [.. checkedCases.Where(scope.CarriesShearUncracked)];
            // When the crack test leaves no combination, the row points to the Shear check instead
            // of ranking nothing.
            if (checkedCases.Count == 0)
                return ctx.NothingToCheck("Cracked in bending. See the Shear check.");
        }

        return CheckRunner<SectionCheckInput, IDesignCase>.RankToRowRequired(ctx, checkedCases, scope.WebShear, detailNote, ct);
    }

    /// <summary>
    /// The combinations whose web shear check can govern: among those that share an axial force,
    /// the first met and those of greatest shear in either direction.
    /// </summary>
    private static IReadOnlyList<IDesignCase> WebShearCasesThatCanGovern(
        IReadOnlyList<IDesignCase> cases, SectionCheckInput.UlsActionCache ulsActions)
    {
        // Keyed by the exact axial force in newtons, so two forces that differ only by rounding
        // form separate groups. The second item holds the largest shear magnitude met so far in
        // the group, not an axial force.
        var largestShear = new Dictionary<double, (IDesignCase Case, double N)>();

        for (var i = 0; i < cases.Count; i++)
        {
            var lc = cases[i];
            var uls = ulsActions.Of(lc);
            // A case that carries no Vy shear joins no group and never reaches the result.
            if (!uls.CarriesShear(ShearAxis.Vy)) continue;

            // The axial force is used as a dictionary key, so equality here is exact.
            var key = uls.N.Newtons;
            var magnitude = Math.Abs(uls.Vy.Newtons);

            if (!largestShear.TryGetValue(key, out var best))
                largestShear[key] = (lc, magnitude);
            else if (magnitude > best.N)
                largestShear[key] = (best.Case, magnitude);
        }

        var result = new List<IDesignCase>();

        // The second pass walks the cases in their given order, so the result keeps the input
        // order.
        for (var i = 0; i < cases.Count; i++)
        {
            var lc = cases[i];
            var uls = ulsActions.Of(lc);

            if (!uls.CarriesShear(ShearAxis.Vy)) continue;

            // The first pass added a key for every case this filter lets through, so this lookup
            // finds one.
            var best = largestShear[uls.N.Newtons];

            // A case is kept if it is the group's first, or if its shear is within a relative
            // 1e-12 of the group's largest. Ties in either direction are all kept. Example: at N =
            // 0, shears of 10, -30 and 30 kN keep the 10 kN case as first met and both 30 kN
            // cases.
            if (!ReferenceEquals(lc, best.Case) && !(Math.Abs(uls.Vy.Newtons) >= best.N * (1 - WebShearTieMargin)))
                continue;

            result.Add(lc);
        }

        return result;
    }

    /// <summary>
    /// The plank's torque width: when the cut opens a core of a whole body, the width of its
    /// closed cells (null when the outline has none); otherwise the unit's overall width.
    /// </summary>
    private static TorsionWidth? TorsionWidthOf(HollowCorePlank plank) =>
        plank is { CutOpensACore: true, Body: ConcreteBody.Whole { Outline: var outline } }
            ? OutlineWebs.ClosedCellsWidth(outline) is { } innerVoids
                ? new TorsionWidth.OfTheClosedCells(innerVoids)
                : null
            : new TorsionWidth.OfTheUnit(Length.FromMillimeters(plank.OverallWidth_mm));

    /// <summary>The outermost of the unit's webs (EN 1168 §4.3.3.2.2.4): the first or the last in cross-section order, whichever is narrower, with its number in that order. Null when the unit's body carries no webs.</summary>
    private static (Length I_t, string Web)? OutermostWeb(HollowCorePlank plank)
    {
        var webs = plank.Body.Webs();
        if (webs is null) return null;
        var last = webs.Count - 1;
        // The narrower of the first and last webs is taken. On equal widths the first wins. With a
        // single web both ends are the same web.
        var number = webs[last].Width < webs[0].Width ? last : 0;
        // The number is one-based in cross-section order.
        return (webs[number].Width, HollowCoreEn1168Copy.Web(number + 1));
    }
}
