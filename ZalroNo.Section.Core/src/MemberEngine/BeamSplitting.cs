/*
 * Evaluates beam splitting at release for a cut section's individually placed strands against
 * spacing and cover limits chosen by concrete strength. AtEnd picks a limit set from fck, then
 * measures each strand's clear spacing to its nearest neighbour and its distance to the concrete
 * surface. If the tightest spacing is below the minimum, that spacing becomes the reported row.
 * Otherwise each strand gets a required cover interpolated from its own spacing, and the strand
 * with the highest utilization becomes the reported row. Step gives every derived value millimetre
 * units and the clause reference.
 */
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.MemberEngine;

internal static class BeamSplitting
{
    public static DesignCheckResult AtEnd(CutSection section, SectionCheckInput run, RichResultsBuilder rich)
    {
        CheckContext<SectionCheckInput, IDesignCase> context = CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(
            run, rich, DesignCheckType.BeamSplittingAtRelease);

        if (section.Strands.IsEmpty)
            return context.NothingToCheck("No strand transfers prestress at release.");

        // Strengths below 20 MPa, or strictly between 50 and 55 MPa, match neither arm and yield
        // null.
        Limits? limits = section.State.Concrete.Grade.Fck_MPa switch
        {
            >= 20 and <= 50 => new Limits(MinSpacing: 2.5, FlatSpacing: 3.0, MaxCover: 4.0, MinCover: 3.0),
            >= 55 => new Limits(MinSpacing: 2.0, FlatSpacing: 2.5, MaxCover: 3.0, MinCover: 2.5),
            _ => null
        };

        if (limits is null)
            return context.CouldNotEvaluateGeometryRow(
                "Table 7.13-10 gives no splitting limits for this concrete strength.", codePrescribedHasCombinations: false);

        ZalroNo.Section.Core.State.DiscreteStrands layout = section.Strands;
        ConcreteSurface surface = ZalroNo.Section.Core.Services.SectionConcreteSurface.For(section.State.Geometry)
            ?? throw new InvalidOperationException("A resolved beam outline has a concrete surface.");
        double diameter_mm = layout.IndividualStrandDiameter_mm;

        Var diameter = Expr.Var("phi", diameter_mm, "mm") with { Label = "nominal strand diameter" };

        // Table 7.13-10's spacing limit scales with the strand diameter, so it is a checked,
        // step-evaluated value of its own rather than a number folded into the utilization.
        StepExpr minimumSpacing = Step("s_min",
            limits.MinSpacing * diameter,
            "Minimum clear spacing in Table 7.13-10");

        // Clear spacing is the smallest centre distance to any other strand minus one diameter:
        // strands at (0,0) and (30,40) mm with phi 12.5 give 50 − 12.5 = 37.5 mm. A lone strand
        // has no neighbour, so its spacing is null.
        IReadOnlyList<(StepExpr? Space, Var EdgeDistance)> strands = [.. layout.Strands.Select(strand =>
        {
            double[] others = [.. layout.Strands
                .Where(other => other.Id != strand.Id)
                .Select(other => double.Hypot(strand.X - other.X, strand.Y - other.Y))];

            StepExpr? space = others.Length == 0
                ? null
                : Step("s", Expr.Var("s_cc", others.Min(), "mm") with { Label = "strand centre spacing" } - diameter,
                    "Clear spacing to the nearest strand");

            Var edgeDistance = Expr.Var("c", surface.Clearance_mm(strand.X, strand.Y, diameter_mm), "mm") with
            {
                Label = BeamSplittingCopy.MeasureCover(strand.X, strand.Y)
            };

            return (space, edgeDistance);
        })];

        // Null spacings rank as infinity, so an isolated strand never wins; tightest is null only
        // when every strand is isolated.
        StepExpr? tightest = strands.Select(strand => strand.Space).MinBy(clear => clear?.Evaluate() ?? double.PositiveInfinity);

        // A spacing below the minimum ends the check here with that spacing as the row, so the
        // interpolation below never sees s < s_min and its fraction stays at most 1.
        if (tightest is not null && tightest.Evaluate() < minimumSpacing.Evaluate())
        {
            BeamSplittingResult spacingFault = new(minimumSpacing, tightest, tightest);
            return context.GeometryRow(spacingFault.UtilizationRatio, spacingFault, null,
                BeamSplittingCopy.SpacingBelowTable(tightest.Evaluate(), minimumSpacing.Evaluate()));
        }

        Expr flatCover = limits.MinCover * diameter;
        Expr flatSpacing = limits.FlatSpacing * diameter;
        Expr coverRange = (limits.MaxCover - limits.MinCover) * diameter;

        // Required cover rises linearly from MinCover·phi at FlatSpacing·phi to MaxCover·phi at
        // s_min, and wider spacing clamps to the flat cover. For fck 40 and phi 12.5, s = 34.375
        // gives 37.5 + 12.5 × 3.125 / 6.25 = 43.75 mm.
        BeamSplittingResult tightestStrand = strands
            .Select(strand => new BeamSplittingResult(
                strand.Space is null
                    ? Step("c_min", flatCover, "Minimum cover for an isolated strand from Table 7.13-10")
                    : Step("c_min", flatCover + coverRange * Expr.Max(0, flatSpacing - strand.Space) / (flatSpacing - minimumSpacing),
                        "Minimum cover from Table 7.13-10 by linear interpolation"),
                strand.EdgeDistance,
                strand.Space))
            .MaxBy(result => result.UtilizationRatio)!;

        return context.GeometryRow(tightestStrand.UtilizationRatio, tightestStrand, null,
            tightestStrand.UtilizationRatio > 1.0
                ? "The strand cover falls below Table 7.13-10. Splitting reinforcement is needed."
                : null);
    }

    private static StepExpr Step([NaturalNotation] string symbol, Expr expression, string description)
        => Expr.Step(symbol, expression, description, UnitConversion.Millimeters) with { EurocodeRef = "fib Model Code 2010 §7.13.6.5.4" };

    private sealed record Limits(double MinSpacing, double FlatSpacing, double MaxCover, double MinCover);
}
