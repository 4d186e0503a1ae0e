/*
 * Two support-end checks for a section: the anchorage of prestressed strands at a support and the
 * bearing length at a member end. MemberEndAnchorage first finds the ULS cases whose peak tension
 * at the bearing exceeds a gate strength. If no case exceeds it, the check ends with nothing to
 * check. Otherwise it builds the a_l, z and F_Rd steps once, evaluates them, and hands both the
 * numbers and the expressions to an EndAnchorageScope, which ranks the cracked cases and derives
 * only the governing one. MemberBearingLength dispatches on how the support is stated; a stated
 * support gets a design strength and goes to NominalBearingLength, which builds its terms once and
 * ranks cases through a BearingLengthScope in the same way.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// caps sets how many strand layers are summed; tensionAreaPerLayer supplies their areas, and
    /// f_pd multiplies each area.
    /// </summary>
    internal static DesignCheckResult MemberEndAnchorage(SectionCheckInput basis, RichResultsBuilder rich,
        ImmutableArray<StepExpr> caps, ImmutableArray<Area> tensionAreaPerLayer, Pressure f_pd,
        BeamEndReach reach, CancellationToken ct)
    {
        CheckContext<SectionCheckInput, IDesignCase> ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.MemberEndAnchorage);
        IReadOnlyList<IDesignCase> cases = ctx.ResistanceCases();
        // With no ULS resistance cases there is nothing to rank, so the row reports missing input
        // instead of failing later.
        if (cases.Count == 0)
            return ctx.MissingInput(NoUlsCombinationReason);

        if (basis.Section is not { } section)
            return ctx.MissingInput(SectionUnavailableReasonFor(basis));

        // A section without prestress gets the same could-not-evaluate row as one with no usable
        // tension depth.
        if (basis.Prestress is not { } prestress)
            return ctx.CouldNotEvaluateGeometryRow("No strand below the centroid anchors the tension chord at the support.", true);

        // a topped prestressed section carries its actions on the composite
        ConcreteSection actionSection = section is PrestressedSection prestressed && prestress.Topping is { } topping
            ? topping.On(prestressed).Composite
            : section;
        // Actions come from the composite section when the section is topped, while the gate
        // strength below is taken from the bare section.
        SectionCheckInput.UlsActionCache actions = basis.UlsActionsFor(actionSection);

        // §8.10.2.3(1): the anchorage check is needed only where the section cracks at the bearing
        Expr gateStrength = AnchorageGateStrength(section);
        // Evaluated once and then compared in MPa against each case's peak tension.
        double gateStrength_MPa = gateStrength.Evaluate();

        List<IDesignCase> cracked = new List<IDesignCase>();
        IDesignCase? peakCase = null;
        // The peak is tracked over every case, not only the cracked ones, so the uncracked result
        // can still name the worst case.
        double peakTension_MPa = double.NegativeInfinity;
        foreach (IDesignCase dc in cases)
        {
            double tension_MPa = AnchoragePeakTension_MPa(prestress, actions.Of(dc));
            // The comparison is strict, so a tension exactly equal to the gate strength counts as
            // uncracked.
            if (tension_MPa > gateStrength_MPa)
                cracked.Add(dc);
            // The null test takes the first case even when its tension is not greater than
            // negative infinity, for example when it is NaN; on ties, the earlier case is kept.
            if (peakCase is null || tension_MPa > peakTension_MPa)
            {
                peakCase = dc;
                peakTension_MPa = tension_MPa;
            }
        }

        if (cracked.Count == 0)
        {
            // peakCase is non-null here because cases is known to hold at least one entry.
            AnchorageGateResult gated = new AnchorageGateResult(PeakTensionOf(prestress, peakTension_MPa), gateStrength);
            return ctx.NothingToCheck(
                "The section at the bearing stays uncracked at $f_{\\mathrm{ctk},0.05}$ under every ULS combination, so §8.10.2.3(1) asks for no anchorage check here.",
                null, null, gated, peakCase!.Id);
        }

        // The depth is queried with a 1 kNm moment. The check cannot be evaluated if no depth
        // comes back or if no layer has a positive tension area.
        if (EffectiveDepthCalculator.TensionSideDepth(section, Torque.FromKilonewtonMeters(1)) is not Length depth
            || tensionAreaPerLayer.All(area => area <= Area.Zero))
            return ctx.CouldNotEvaluateGeometryRow("No strand below the centroid anchors the tension chord at the support.", true);

        Var d = Expr.Var("d", depth, LengthUnit.Meter) with { Label = "effective depth" };

        // The shift equals d, the value for members without shear reinforcement; the evaluated
        // values are used under millimetre names further down.
        StepExpr a_l = Expr.Step("a_l", d, "Tensile force shift", UnitConversion.Metres_to_mm) with
        {
            EurocodeRef = ClauseCitation.Reference("6.2.2(5)"),
            Explanation = "No shear reinforcement.",
        };

        StepExpr z = Expr.Step("z", new Const(0.9) * d, "Inner lever arm", UnitConversion.Metres_to_mm) with
        {
            EurocodeRef = ClauseCitation.Reference("6.2.3(1)"),
        };

        // The strand sum runs over the indices of caps. An index past the end of
        // tensionAreaPerLayer reuses its last entry, and layers with no positive area are dropped.
        // For example, with 3 caps and areas [100, 0], only A_pt,0 remains and the force is
        // f_pd·A_pt,0.
        Var strandStrength = Expr.Var("f_pd", f_pd, PressureUnit.MeganewtonPerSquareMeter) with { Label = "design tendon strength" };

        // the strand force: Σ f_pd·A_pt over the layers that carry tension
        Expr strandForce = Enumerable.Range(0, caps.Length)
            .Where(i => tensionAreaPerLayer[Math.Min(i, tensionAreaPerLayer.Length - 1)] > Area.Zero)
            .Select(i => strandStrength * Expr.Var($"A_pt,{i}",
                tensionAreaPerLayer[Math.Min(i, tensionAreaPerLayer.Length - 1)], AreaUnit.SquareMillimeter))
            .Aggregate((sum, term) => sum + term);

        // Only the bottom bars reaching the end are passed in, with an empty second bar set, a
        // zero pressure, and the distance and f_ctd taken from reach.
        BeamEndSteel bottomSteel = new BeamEndSteel(BottomBars(section, reach), ImmutableArray<BeamBarSet>.Empty,
            Pressure.Zero, reach.FromBeamEnd, reach.F_ctd);
        // A null result means the bars add nothing, so F_Rd is then the strand force alone.
        StepExpr? barForce = EC2BeamEndAnchorage.MemberBarForce(bottomSteel, basis.DesignCode.GetSteelSafetyFactor());

        // with bottom bars at the end, their force adds to the strand force
        StepExpr F_Rd = barForce is null
            ? Expr.Step("F_Rd", strandForce, "Force the tension strands anchor at the support face", UnitConversion.Newtons_to_kN) with
            {
                EurocodeRef = ClauseCitation.Reference("8.10.2.3"),
            }
            : Expr.Step("F_Rd", (Expr.Step("F_p,anch", strandForce, "Force the tension strands anchor at the support face", UnitConversion.Newtons_to_kN) with
            {
                EurocodeRef = ClauseCitation.Reference("8.10.2.3"),
            }) + barForce, "Total anchored force", UnitConversion.Kilonewtons) with
            {
                EurocodeRef = ClauseCitation.Reference("9.3.1.1(4), 9.2.1.4(3)"),
            };

        // Evaluated once here so that ranking every cracked case reuses plain numbers instead of
        // re-evaluating the expression trees.
        double a_l_mm = a_l.Evaluate();
        double z_mm = z.Evaluate();
        double F_Rd_kN = F_Rd.Evaluate();

        // The ranking's state lives on the scope: the quick ratio ranks, the governing case is built in full.
        var anchorage = new EndAnchorageScope
        {
            tensionAreaPerLayer = tensionAreaPerLayer, caps = caps, strandStrength = strandStrength,
            a_l_mm = a_l_mm, z_mm = z_mm, f_Rd_kN = F_Rd_kN, a_l = a_l, z = z, F_Rd = F_Rd,
        };
        (IDesignCase Case, double Demand)? governing = CheckRunner<SectionCheckInput, IDesignCase>.Rank(ctx, cracked,
            anchorage.Ratio, GoverningPick.FirstEvaluated, ct);
        // cracked is non-empty at this point, so Rank is expected to return a case; a null result
        // is treated as a broken invariant and throws.
        if (governing is not { } best)
            throw new InvalidOperationException($"{ctx.Type} governing case unresolved despite an evaluated case being expected; invariant violated.");

        // Only the governing case is derived in full, with its expressions; the other cases went
        // through the quick ratio alone.
        EndAnchorageResult result = anchorage.Derivation(best.Case);
        return ctx.Row(result.UtilizationRatio, best.Case.Name, best.Case.Id, result);
    }

    /// <summary>
    /// The switch covers the two NotStated cases and Stated; any other BearingSupport subtype
    /// throws SwitchExpressionException at runtime.
    /// </summary>
    internal static DesignCheckResult MemberBearingLength(SectionCheckInput basis, RichResultsBuilder rich,
        BearingSupport support, string end, ImmutableDictionary<Guid, Force> reactions, BearingGeometry geometry,
        CancellationToken ct)
    {
        CheckContext<SectionCheckInput, IDesignCase> ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.MemberBearingLength);
        return support switch
        {
            BearingSupport.NotStated.NoSupportMaterial =>
                ctx.MissingInput(MissingInputReason.BearingSupport(MemberRowsCopy.NoSupportMaterial(end))),
            BearingSupport.NotStated.NoBedding =>
                ctx.MissingInput(MissingInputReason.BearingSupport(MemberRowsCopy.NoBedding(end))),
            BearingSupport.Stated stated => StatedBearingLength(ctx, basis, stated, end, reactions, geometry, ct),
        };
    }

    /// Strength at the bearing edge: f_cd,min (EC2 §10.9.5.2(2)).
    private static DesignCheckResult StatedBearingLength(CheckContext<SectionCheckInput, IDesignCase> ctx,
        SectionCheckInput basis, BearingSupport.Stated support, string end, ImmutableDictionary<Guid, Force> reactions,
        BearingGeometry geometry, CancellationToken ct)
    {
        // NominalBearingLength repeats this guard for callers that reach it directly.
        if (ctx.ResistanceCases().Count == 0)
            return ctx.MissingInput(NoUlsCombinationReason);

        IEurocode2NationalAnnex annex = basis.DesignCode.NationalAnnex;
        // The slab's f_cd comes from the concrete grade's f_ck together with the national annex's
        // concrete partial factor. A steel support uses this value alone. A concrete support takes
        // the lower of it and the support grade's f_cd, computed the same way. Brickwork takes the
        // lower of it and the brickwork's stated design strength.
        StepExpr slab = MaterialExprs.Fcd(basis.DesignCode.Version, Pressure.FromMegapascals(
            basis.ConcreteGrade.Fck_MPa), annex, annex.GammaConcrete).Expr;

        // lower design strength of slab and support
        StepExpr f_cd = support.Material switch
        {
            SupportMaterial.Steel =>
                slab,
            SupportMaterial.Concrete concrete =>
                Expr.Step("f_cd,min", Expr.Min(slab, Expr.Var("f_cd,sup", MaterialExprs.Fcd(basis.DesignCode.Version, Pressure.FromMegapascals(
                    concrete.Grade.Fck_MPa), annex, annex.GammaConcrete).F_cd.Value.Megapascals, "MPa") with
                {
                    Label = "design strength of the support",
                }), "Lower design strength of the slab and the support", UnitConversion.Megapascals) with
                {
                    EurocodeRef = ClauseCitation.Reference("10.9.5.2(2)"),
                },
            SupportMaterial.Brickwork brickwork =>
                Expr.Step("f_cd,min", Expr.Min(slab, Expr.Var("f_d,sup", brickwork.DesignCompressiveStrength, PressureUnit.MeganewtonPerSquareMeter) with
                {
                    Label = "design strength of the brickwork",
                }), "Lower design strength of the slab and the support", UnitConversion.Megapascals) with
                {
                    EurocodeRef = ClauseCitation.Reference("10.9.5.2(2)"),
                },
        };

        // noReaction is the message shown when ranking finds no governing case; no detail note is
        // attached on this path.
        return NominalBearingLength(ctx, f_cd, support, MemberRowsCopy.NoReaction(end), reactions, geometry, null, ct);
    }

    /// The bearing-length row for a caller holding the design strength directly.
    /// `detailNote` annotates the result only.
    internal static DesignCheckResult NominalBearingLength(CheckContext<SectionCheckInput, IDesignCase> ctx,
        Expr f_cd, BearingSupport.Stated support, string noReaction,
        ImmutableDictionary<Guid, Force> reactions, BearingGeometry geometry, string? detailNote,
        CancellationToken ct)
    {
        // Guards the direct callers that do not pass through StatedBearingLength.
        IReadOnlyList<IDesignCase> cases = ctx.ResistanceCases();
        if (cases.Count == 0)
            return ctx.MissingInput(NoUlsCombinationReason);

        // bearing strength: 0.4·f_cd dry, min{f_bed; 0.85·f_cd} bedded (EC2 §10.9.5.2(2))
        Expr strengthExpr = support.Bedding switch
        {
            Bedding.Dry =>
                new Const(0.4) * f_cd,
            Bedding.Bedded bedded =>
                Expr.Min(Expr.Var("f_bed", bedded.BeddingStrength, PressureUnit.MeganewtonPerSquareMeter) with
                {
                    Label = "bedding material strength",
                }, new Const(LedgeNodeFactor) * f_cd),
        };
        // The dry-bearing annotation is set only for dry supports; a bedded support leaves it
        // null.
        StepExpr f_Rd = Expr.Step("f_Rd", strengthExpr, "Design bearing strength", UnitConversion.Megapascals) with
        {
            EurocodeRef = ClauseCitation.Reference("10.9.5.2(2)"),
            Annotation = support.Bedding is Bedding.Dry ? "Dry bearing, 10.9.4.3(3)" : null
        };

        // For a dry bearing, b_1 below is capped: a width of 800 mm gives b_1 = 600 mm, and 450 mm
        // stays 450 mm. A bedded bearing uses its full width.
        Var width = Expr.Var("b", geometry.Width, LengthUnit.Millimeter) with
        {
            Label = "width of the bearing",
        };
        // a dry bearing counts at most 600mm of its width
        StepExpr b_1 = support.Bedding switch
        {
            Bedding.Bedded =>
                Expr.Step("b_1", width, "Design bearing width", UnitConversion.Millimeters) with
                {
                    EurocodeRef = ClauseCitation.Reference("10.9.5.2(3)"),
                },
            Bedding.Dry =>
                Expr.Step("b_1", Expr.Min(width, Expr.Var("b_1,max", 600, "mm") with
                {
                    Label = "largest bearing width counted",
                }), "Design bearing width", UnitConversion.Millimeters) with
                {
                    EurocodeRef = ClauseCitation.Reference("10.9.5.2(3)"),
                },
        };

        // A fixed 5 mm, whatever the support or geometry.
        Var a_3 = Expr.Var("a_3", 5, "mm") with
        {
            Label = "ineffective length at member end",
            Annotation = "Table 10.4, tendons exposed at the end, line support",
        };
        // The span feeds only the Δa_2 clamps below.
        Var span = Expr.Var("l", geometry.Span, LengthUnit.Millimeter) with
        {
            Label = "span",
        };

        // span deviation by the support's material and casting (EC2 Table 10.5)
        Expr steelOrPrecastDeviation() =>
            Expr.Min(Expr.Max(span / new Const(1200), Expr.Var("Δa_2,min", 10, "mm")), Expr.Var("Δa_2,max", 30, "mm"));
        // Both deviation helpers clamp l/1200 between a floor and a ceiling. For a 6000 mm span,
        // the steel or precast helper gives max(5, 10) = 10 mm. The brickwork or in-situ helper
        // gives 5 + 5 = 10, raised to its 15 mm floor. For a 36000 mm span they give 30 mm and 35
        // mm.
        Expr brickworkOrInSituDeviation() =>
            Expr.Min(Expr.Max(span / new Const(1200) + Expr.Var("Δa_2,0", 5, "mm"), Expr.Var("Δa_2,min", 15, "mm")), Expr.Var("Δa_2,max", 40, "mm"));

        // A concrete support picks its helper by casting; SpanDeviationRow mirrors the same choice
        // for the annotation text.
        StepExpr Δa_2 = Expr.Step("Δ a_2", support.Material switch
        {
            SupportMaterial.Steel =>
                steelOrPrecastDeviation(),
            SupportMaterial.Concrete concrete =>
                concrete.Casting switch
                {
                    ConcreteCasting.Precast =>
                        steelOrPrecastDeviation(),
                    ConcreteCasting.CastInSitu =>
                        brickworkOrInSituDeviation(),
                },
            SupportMaterial.Brickwork =>
                brickworkOrInSituDeviation(),
        }, "Allowance for deviations in the distance between the supports", UnitConversion.Millimeters) with
        {
            EurocodeRef = "EC2 Table 10.5",
            Annotation = SpanDeviationRow(support.Material)
        };

        // For a member length of 7500 mm, Δa_3 = 7500 / 2500 = 3 mm.
        StepExpr Δa_3 = Expr.Step("Δ a_3", (Expr.Var("l_n", geometry.MemberLength, LengthUnit.Millimeter) with
        {
            Label = geometry.MemberLengthLabel,
        }) / new Const(2500), "Allowance for deviations in the slab length", UnitConversion.Millimeters) with
        {
            EurocodeRef = ClauseCitation.Reference("10.9.5.2(1)"),
        };

        // The provided bearing length comes from the geometry as an expression, and it is
        // evaluated with the other terms.
        var provided = geometry.Provided;
        double b1_mm = b_1.Evaluate();
        double fRd_MPa = f_Rd.Evaluate();
        double fcd_MPa = f_cd.Evaluate();
        double a3_mm = a_3.Evaluate();
        double Δa_2mm = Δa_2.Evaluate();
        double Δa_3mm = Δa_3.Evaluate();
        // the deviations combine as a root sum of squares
        double da_mm = Math.Sqrt(Δa_2mm * Δa_2mm + Δa_3mm * Δa_3mm);
        // For example, with Δa_2 = 10 mm and Δa_3 = 3 mm, da = √109 ≈ 10.4 mm.
        double provided_mm = provided.Evaluate();

        // The scope carries the evaluated numbers for the quick per-case ratio, and the
        // expressions for the governing case's derivation.
        var bearing = new BearingLengthScope
        {
            span = span, b1_mm = b1_mm, fRd_MPa = fRd_MPa, fcd_MPa = fcd_MPa, reactions = reactions, support = support,
            a3_mm = a3_mm, da_mm = da_mm, provided_mm = provided_mm, b_1 = b_1, f_Rd = f_Rd, f_cd = f_cd, a_3 = a_3,
            Δa_2 = Δa_2, Δa_3 = Δa_3, provided = provided,
        };
        // The first case, in case order, that the scope flags ends the check with an unbounded
        // utilization and the padstone message, before any ranking takes place.
        IDesignCase? padstoneCase = cases.FirstOrDefault(bearing.LacksAllowance);
        if (padstoneCase is not null)
            return ctx.Row(new RowUtilization.Unbounded(new UnboundedCause.InItsDeficitShape()), padstoneCase.Name, padstoneCase.Id,
                null, null, null, null, false, "Brickwork at this bearing stress needs a concrete padstone (EC2 Table 10.3).");

        (IDesignCase Case, double Demand)? governing = CheckRunner<SectionCheckInput, IDesignCase>.Rank(ctx, cases,
            bearing.Ratio, GoverningPick.FirstEvaluated, ct);
        // No governing case after ranking gives a nothing-to-check row that carries the caller's
        // noReaction message.
        if (governing is not { } best)
            return ctx.NothingToCheck(noReaction);

        BearingLengthResult result = bearing.Derivation(best.Case);
        // detailNote only annotates the row; it does not change the ratio.
        return ctx.Row(result.UtilizationRatio, best.Case.Name, best.Case.Id, result, detailNote);
    }

    /// The Table 10.5 row: the support's material and casting set it.
    private static string SpanDeviationRow(SupportMaterial material) => material switch
    {
        SupportMaterial.Steel =>
            "Table 10.5, steel or precast concrete support",
        SupportMaterial.Concrete concrete =>
            concrete.Casting switch
            {
                ConcreteCasting.Precast =>
                    "Table 10.5, steel or precast concrete support",
                ConcreteCasting.CastInSitu =>
                    "Table 10.5, brickwork or cast in-situ concrete support",
            },
        SupportMaterial.Brickwork =>
            "Table 10.5, brickwork or cast in-situ concrete support",
    };
}
