using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// The member's two deflection limits, judged on the finished member (EN 1168 §7.4.1 (4) and
/// (5)): the camber or sag a place may show under the frequent arrangement of actions, and
/// the movement it may mark up between the member's own supports while a later load turns on.
/// Both are read off deflections the member already solved: bowing needs one stage's
/// sections, and a movement needs two stages' at one place, so no section needs solving
/// again and the two carry no new input. Each of its quantities carries the clause behind it
/// as the reference the screens show beside it.
/// </summary>
internal static class MemberDeflectionLimit
{
    /// <summary>
    /// Counted in member depths, not metres. With a 0.40 m deep member, an overhang of 1.20 m or
    /// more is judged; exactly three depths counts.
    /// </summary>
    private const double JudgedOverhangDepths = 3;

    public static ImmutableArray<DesignCheckResult> Rows(
        FinalDeflections deflections,
        DeflectionLimits limits,
        SectionCheckInput basis,
        double height_m)
    {
        var sag = Context(basis, DesignCheckType.MemberSag, "7.4.1(4)");
        var movement = Context(basis, DesignCheckType.MemberMovementAfterFinishes, "7.4.1(5)");
        // Without solved deflections, neither limit can be judged. Both rows carry the same reason
        // naming the unsolved sections, rather than a verdict.
        if (deflections is FinalDeflections.NotComputed notComputed)
        {
            var reason = MemberDeflectionCopy.NotComputed(notComputed.UnsolvedSections_m);
            return
            [
                sag.CouldNotEvaluateGeometryRow(reason, codePrescribedHasCombinations: true),
                movement.CouldNotEvaluateGeometryRow(reason, codePrescribedHasCombinations: true),
            ];
        }

        // A midspan is always judged; an overhang only where it runs at least three member
        // depths past its support.
        var places = ((FinalDeflections.Computed)deflections).Places
            .Where(place => place.Place is DeflectionPlace.Midspan
                || place.Span_m >= JudgedOverhangDepths * height_m)
            .ToImmutableArray();
        // Worst relies on at least one place passing the filter above. Each row reports the single
        // place with the highest utilization, not a sum over places.
        var camber = Worst(places.Select(place => SagAt(place, limits.SagSpanRatio)));
        var clearing = Worst(places.Select(place => MovementAt(place, limits.MovementSpanRatio)));
        // The sag row's name follows the sign of the worst place's bowing, so an upward result
        // reads as camber and a downward one as sag.
        return
        [
            Row(sag, camber) with { DisplayName = MemberDeflectionCopy.SagName(Upward(camber.Deflection)) },
            Row(movement, clearing),
        ];
    }

    /// <summary>
    /// The check a row's figures and its verdict are struck under: the member's geometry row
    /// of the check type, cited at its clause of EN 1168 §7.4.1.
    /// </summary>
    private static CheckContext<SectionCheckInput, IDesignCase> Context(
        SectionCheckInput basis, DesignCheckType type, string clause) =>
        CheckContext<SectionCheckInput, IDesignCase>
            .ForGeometryRow(basis, RichResultsBuilder.ForMemberChecks(), type)
            .WithClause(clause);

    /// <summary>The spot the design runs at: the largest utilization among the spots.</summary>
    private static MemberDeflectionResult Worst(IEnumerable<MemberDeflectionResult> places) =>
        places.MaxBy(place => place.UtilizationRatio)!;

    /// <summary>
    /// Both rows are struck under the frequent combination, the arrangement §7.4.1 judges against.
    /// </summary>
    private static DesignCheckResult Row(CheckContext<SectionCheckInput, IDesignCase> ctx, MemberDeflectionResult worst) =>
        ctx.Row(
            worst.UtilizationRatio,
            MemberCombinationNames.Of(CombinationEquationKey.Sls615),
            Guid.Empty,
            worst);

    /// <summary>
    /// Whether a place bows upward, read off the bowing's own sign.
    /// </summary>
    private static bool Upward(Expr deflection) => deflection.Evaluate() > 0;

    /// <summary>
    /// One place's camber or sag as the limit table prints it: the frequent bowing, the
    /// worked sum of the causes the stage state still keeps apart, and the span to sag or
    /// camber limit the keys pick out by sign. The sum is what the screens lead with; the
    /// remaining quantities hang under it as the derivation.
    /// </summary>
    private static MemberDeflectionResult SagAt(JudgedDeflection place, double spanRatio)
    {
        // Aggregate has no seed, so at least one cause must be present. Causes the stage state
        // leaves null drop out, and the terms keep the order Causes lists them in.
        var parts = Causes(place.Final.Parts).Select(Given).Cast<Expr>().Aggregate((sum, part) => sum + part);
        // The step keeps the frequent total's symbol and description but takes the sum of causes
        // as its expression. The screen then shows the total equal to the parts it was built from.
        var frequent = Named(place.Final.Total);
        var total = Expr.Step(frequent.Symbol, parts, frequent.Description, UnitConversion.Millimeters)
            with
        {
            Annotation = "From the curvature of every section, integrated twice between the supports, "
                + "as drawn in the Deflection diagram",
        };
        return new(
            total,
            Limit(
                place,
                spanRatio,
                "span to sag or camber limit, from the project",
                MemberDeflectionCopy.SagLimit(place.Place.At, Upward(total)),
                "7.4.1(4)"));
    }

    /// <summary>
    /// One place's movement as the limit table prints it: the placing deflection less the
    /// deflection the member finished with, the span to movement limit beside it.
    /// </summary>
    private static MemberDeflectionResult MovementAt(JudgedDeflection place, double spanRatio)
    {
        // The final deflection less the one the member finished its placing stage with. For
        // example, 12 mm less 4 mm gives a movement of 8 mm, judged against the movement limit.
        var movement = Expr.Step(
            new SymbolDef(@"\Delta \delta"),
            Given(place.Final.Total) - Given(place.FinishesOn.Total),
            MemberDeflectionCopy.Movement(place.Place.At),
            UnitConversion.Millimeters) with
        {
            Annotation = "Both from the curvature of every section, integrated twice between the supports, "
                + "as drawn in the Deflection diagram",
        };
        return new(
            movement,
            Limit(
                place,
                spanRatio,
                "span to movement limit, from the project",
                MemberDeflectionCopy.MovementLimit(place.Place.At),
                "7.4.1(5)"));
    }

    /// <summary>
    /// The array order sets the order of terms in the printed sum. OfType drops the null entries,
    /// so a member with no topping simply shows no topping term.
    /// </summary>
    private static IEnumerable<CalcValue<UnitsNet.Length>> Causes(CamberByCause parts) =>
        new CalcValue<UnitsNet.Length>?[]
        {
            parts.Prestress,
            parts.SelfWeight,
            parts.Topping,
            parts.AddedLoads,
            parts.Creep,
            parts.Shrinkage,
            parts.DifferentialShrinkage,
        }.OfType<CalcValue<UnitsNet.Length>>();

    /// <summary>
    /// The deflection value as the named quantity its part of the sum is given under:
    /// magnitude and unit preserved, the screen's own word the label.
    /// </summary>
    private static StepExpr Named(CalcValue<UnitsNet.Length> deflection) => (StepExpr)deflection.Expr;

    /// <summary>
    /// Every deflection passed here must carry a StepExpr, or the cast in Named throws. The value
    /// is restated in millimetres under the step's own symbol and description.
    /// </summary>
    private static Var Given(CalcValue<UnitsNet.Length> deflection) =>
        Expr.Var(Named(deflection).Symbol, deflection.Value, UnitsNet.Units.LengthUnit.Millimeter) with
    {
        Label = Named(deflection).Description,
    };

    /// <summary>
    /// One place's limit: the span divided by the project ratio, both keeping the screen's
    /// own word as the label and carrying their value. The span is the gap between the final
    /// supports at a midspan and the member's run past the last support at an overhang; mm
    /// throughout.
    /// </summary>
    private static StepExpr Limit(
        JudgedDeflection place, double spanRatio, string ratioLabel, string description, string clause)
    {
        // Span_m is in metres and the limit is worked in millimetres, so 7.2 m enters as 7200 mm.
        var span = Expr.Var("l", place.Span_m * 1000, "mm") with
        {
            Label = place.Place is DeflectionPlace.Midspan
                ? "span between the final supports"
                : "overhang beyond the final support",
        };
        // A bare ratio with no unit, so the quotient stays in millimetres.
        var ratio = Expr.Var("k", spanRatio) with { Label = ratioLabel };
        // Worked example: a 7200 mm span with k = 250 gives a limit of 28.8 mm. The clause
        // reference travels with the limit so the screen cites it beside the figure.
        return Expr.Step(
                new SymbolDef(@"\delta", "lim"), span / ratio, description, UnitConversion.Millimeters) with
            { EurocodeRef = ClauseCitation.Reference(clause) };
    }
}
