/*
 * Works out three ledge checks for a section: the node where the ledge meets the links, the nib
 * links, and the slab bearing on the ledge. Each check reduces per-case ledge reactions to a
 * single result row. The node and nib-link checks share ReadLedgeStruts, which either places a tie
 * model with its loaded case and ledge ties or refuses with a ready-made row. The slab bearing
 * check reads the reactions directly and hands each bearing ledge to NominalBearingLength. In the
 * node and slab bearing checks, a ledge that fails LedgeTieModel.Bears is reported as unbounded
 * before any resistance is worked out.
 */
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using MathNet.Numerics.LinearAlgebra.Double;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;
using Serilog;
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    internal static DesignCheckResult LedgeNode(SectionCheckInput basis, RichResultsBuilder rich, LedgeReactions ledges, CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.LedgeNode);
        var cases = ctx.ResistanceCases();
        var reading = ReadLedgeStruts(ctx, basis, ledges, cases, "The ledge node sits against the links. Switch the links on to check it.");
        if (reading is not LedgeStrutReading.Placed(LedgeTieModel ties, _, var loaded))
            return ((LedgeStrutReading.Refused)reading).Row;

        // An edge bearing makes the node check unboundable, so the first such tie is reported
        // against its own case before any node is built.
        var floater = loaded.FirstOrDefault(tie => !LedgeTieModel.Bears(tie.Ledge));
        if (floater is not null)
        {
            return ctx.Row(new RowUtilization.Unbounded(new UnboundedCause.Stated(
                   LedgeCopy.BearingOnTheEdge(floater.Ledge.Side))),
               floater.Case.Name, floater.Case.Id,
               detailNote: LedgeCopy.BearingOnTheEdge(floater.Ledge.Side));
        }

        // The lookup gives an empty sequence for a case with no loaded tie, and Max over empty
        // nullable doubles gives null, so Rank receives null for such cases.
        var nodes = loaded.Select(tie => (tie.Case, tie.Ledge, Node: ties.Node(tie.Case, tie.Ledge)))
                          .ToLookup(node => node.Case.Id);
        var governing = CheckRunner<SectionCheckInput, IDesignCase>.Rank(ctx, cases,
            lc => nodes[lc.Id].Max(node => (double?)node.Node.UtilizationRatio),
            GoverningPick.FirstEvaluated, ct)
            ?? throw new InvalidOperationException($"{ctx.Type} governing case unresolved despite a loaded ledge; invariant violated.");

        // The worst node within the governing case is reported, so on a two-sided ledge the more
        // utilised side names the row.
        var node = nodes[governing.Case.Id].MaxBy(node => node.Node.UtilizationRatio);
        return ctx.Row(node.Node.UtilizationRatio, governing.Case.Name, governing.Case.Id, node.Node,
            LedgeCopy.NodeUnder(node.Ledge.Side));
    }

    /// <summary>
    /// The nib links each ledge side needs, read from the case that asks for the most link area
    /// (then the highest shear ratio). Reported as information outside the clause scope.
    /// </summary>
    internal static DesignCheckResult LedgeNibLinks(
        SectionCheckInput basis, RichResultsBuilder rich, LedgeReactions ledges, CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.LedgeNibLinks);
        var cases = ctx.ResistanceCases();
        var reading = ReadLedgeStruts(ctx, basis, ledges, cases, "The links in the ledge are set against the link cage. Switch the links on to check them.");
        if (reading is not LedgeStrutReading.Placed(LedgeTieModel ties, _, var loaded))
            return ((LedgeStrutReading.Refused)reading).Row;
        // Cancellation is checked once here, before any nib is computed.
        ct.ThrowIfCancellationRequested();

        var nibs = loaded.Select(tie => (tie.Case, Nib: ties.Nib(tie.Case, tie.Ledge))).ToList();
        // Each side keeps its single worst case: largest required link area first, with shear
        // ratio breaking ties. Sides are then ordered so the notes read in a stable order.
        var readings = nibs.GroupBy(nib => nib.Nib.Side)
                           .Select(side => side.OrderByDescending(nib => nib.Nib.Required_mm2PerM)
                                               .ThenByDescending(nib => nib.Nib.ShearRatio)
                                               .First())
                           .OrderBy(nib => nib.Nib.Side)
                           .ToList();
        // The row is credited to the case and side with the largest required area overall. Its
        // utilisation is fixed at 0.0 because the result is reported only as information.
        var governing = readings.OrderByDescending(nib => nib.Nib.Required_mm2PerM)
                                .ThenByDescending(nib => nib.Nib.ShearRatio).First();

        return ctx.InformationOutsideTheClauseScope(
            ctx.Row(0.0, governing.Case.Name, governing.Case.Id),
            string.Join("; ", readings.Select(reading => reading.Nib.RowNote)),
            string.Join(" ", readings.Select(reading => reading.Nib.Reason)),
            new InformationFigure.Withheld());
    }

    /// <summary>
    /// The slab bearing on each loaded ledge, checked as a nominal bearing length over a 1 m strip
    /// of slab against the design strength of the slab concrete (TN4.5.3 §PU.CSTR.1). The governing
    /// ledge row is returned.
    /// </summary>
    internal static DesignCheckResult LedgeSlabBearing(
        SectionCheckInput basis, RichResultsBuilder rich, LedgeReactions ledges, CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.LedgeSlabBearing);
        var cases = ctx.ResistanceCases();
        if (cases.Count == 0)
            return ctx.MissingInput(NoUlsCombinationReason);

        // GetValueOrDefault treats a case missing from the reaction map as zero, so only a
        // strictly positive reaction in some case counts as bearing.
        var bears = ledges.Ledges.Where(ledge => cases.Any(lc => ledge.Reaction_kNPerM.GetValueOrDefault(lc.Id) > 0)).ToList();
        if (bears.Count == 0)
            return ctx.NothingToCheck("No slab reaction acts on a ledge here.");

        // Every bearing ledge needs a slab span before any length is computed, because the span is
        // later used as both member length and span.
        if (bears.FirstOrDefault(ledge => ledge.SlabSpan is null) is { } unsized)
            return ctx.MissingInput(MissingInputReason.SlabSpan(LedgeCopy.NoSlabSpan(unsized.Side)));
        if (bears.FirstOrDefault(ledge => !LedgeTieModel.Bears(ledge)) is { } edge)
        {
            // The unbounded row is credited to the first case in which this ledge carries a
            // positive reaction.
            var governing = cases.First(lc => edge.Reaction_kNPerM.GetValueOrDefault(lc.Id) > 0);
            return ctx.Row(new RowUtilization.Unbounded(
                    new UnboundedCause.Stated(LedgeCopy.BearingOnTheEdge(edge.Side))),
                governing.Name, governing.Id,
                detailNote: LedgeCopy.BearingOnTheEdge(edge.Side));
        }

        var code = basis.DesignCode.NationalAnnex;
        var slabConcrete = Pressure.FromMegapascals(basis.ConcreteGrade.Fck_MPa);
        // When the concrete strength at the stage is below the grade's fck, the age-adjusted
        // design strength is used. Otherwise, fcd is based on fck.
        var f_cd = (ledges.StrengthAtTheStage < slabConcrete
            ? MaterialExprs.FcdAtAge(basis.DesignCode.Version, ledges.StrengthAtTheStage, code, code.GammaConcrete)
            : MaterialExprs.Fcd(basis.DesignCode.Version, slabConcrete, code, code.GammaConcrete)).Expr;

        // The slab bears on the ledge concrete: reinforced, precast, on a dry bedding.
        var support = new BearingSupport.Stated(
            new SupportMaterial.Concrete(basis.ConcreteGrade, new ConcreteReinforcement.Reinforced(), new ConcreteCasting.Precast()),
            new Bedding.Dry());
        // Line reactions in kN/m become forces over this strip. For example, 40 kN/m over a 1000
        // mm strip gives 40 kN.
        var strip = Length.FromMillimeters(NibStrip_mm);

        // The bearing length the ledge gives is twice the lesser of the setback and the
        // projection left beyond it.
        return bears.Select(ledge =>
            {
                var bearing = Expr.Var("b_p", ledge.Projection, UnitsNet.Units.LengthUnit.Millimeter)
                             with { Label = "ledge projection" };
                // For example, a 150 mm projection with a 50 mm setback gives 2 × min(50, 100) =
                // 100 mm.
                var providedLength = Expr.Step("a_prov", new Const(2.0) * Expr.Min(ledge.Setback, bearing - ledge.Setback),
                    "Bearing length the ledge gives", UnitConversion.Millimeters);
                var slabSpan = ledge.SlabSpan.Value;
                return NominalBearingLength(ctx, f_cd, support, "No slab reaction acts on a ledge here.",
                    ImmutableDictionary.ToImmutableDictionary(ledge.Reaction_kNPerM,
                        pair => pair.Key, pair => Force.FromKilonewtons(pair.Value * strip.Meters)),
                    new BearingGeometry(strip, slabSpan, slabSpan, providedLength)
                    {
                        MemberLengthLabel = "slab length, taken as its span",
                    }, LedgeCopy.SlabBearsOn(ledge.Side), ct);
            })
            .OrderBy(row => row.Popup is BearingLengthResult bearing ? 1 : 0)
            .ThenByDescending(row => (row.Popup as BearingLengthResult)?.UtilizationRatio ?? 0.0)
            .First();
    }
}
