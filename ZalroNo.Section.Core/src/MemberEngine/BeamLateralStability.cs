/*
 * Checks a beam against lateral instability in one stage by comparing two slenderness ratios with
 * limits for that stage. The ratios are the depth over the compression flange width and the
 * spacing of torsional restraints over that width. The result becomes a geometry row in the rich
 * results. If the utilization is over 1, the row also carries a lateral imperfection and a note
 * that a second-order check is still owed.
 */
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Member;
using static ZalroNo.Section.Core.MemberEngine.MemberOutline;

namespace ZalroNo.Section.Core.MemberEngine;

internal static class BeamLateralStability
{
    public static DesignCheckResult Row(Beam beam, SectionCheckInput basis, RichResultsBuilder rich, Stage stage, double span_m, double length_m)
    {
        // The temporary stages (storage, transport and erection) use the looser pair of
        // coefficients. An unknown stage throws.
        var (a, b, clause) = stage switch
        {
            Stage.Storage or Stage.Transport or Stage.Erection =>
                (70.0, 3.5, "EN 1992-1-1 Eq. (5.40b)"),
            Stage.FinalShort or Stage.FinalLong =>
                (50.0, 2.5, "EN 1992-1-1 Eq. (5.40a)"),
            _ => throw new ArgumentOutOfRangeException(nameof(stage)),
        };

        var ctx = CheckContext<SectionCheckInput, IDesignCase>
            .ForGeometryRow(basis, rich, DesignCheckType.BeamLateralStability)
            .WithClause(clause);

        var h = Expr.Var("h", beam.Geometry.OverallHeight, "mm") with { Label = "full beam depth" };

        // span_m and length_m are given in metres and are turned into millimetres so they match
        // the section dimensions.
        var l0t = Expr.Var("l_0t", span_m * 1000.0, "mm") with { Label = "distance between torsional restraints" };

        var width = Width(beam.Geometry, clause);

        var depthRatio = Expr.Step(new SymbolDef(@"\frac{h}{b}", "", useMathrm: false), h / width,
            "Depth to compression flange width", UnitConversion.Dimensionless) with { EurocodeRef = clause };

        var spacingRatio = Expr.Step(new SymbolDef(@"\frac{l_{0t}}{b}", "", useMathrm: false), l0t / width,
            "Restraint spacing to compression flange width", UnitConversion.Dimensionless) with { EurocodeRef = clause };

        // The spacing limit falls with the cube root of the depth ratio. For example, with a = 50
        // and h/b = 8, the limit is 50 / 2 = 25.
        var spacingLimit = Expr.Step(new SymbolDef(@"\left(\frac{l_{0t}}{b}\right)", "max", useMathrm: false),
            a / Expr.Pow(depthRatio, 1.0 / 3.0), "Limit on restraint spacing ratio", UnitConversion.Dimensionless) with { EurocodeRef = clause };

        var depthLimit = Expr.Var(new SymbolDef(@"\left(\frac{h}{b}\right)", "max", useMathrm: false), b)
            with { Label = "limit on depth ratio" };

        var result = new BeamLateralStabilityResult(width, depthRatio, spacingRatio, spacingLimit, depthLimit, Imperfection: null);

        // When the utilization is within 1, the row is returned without an imperfection or a note.
        if (result.UtilizationRatio <= 1.0)
            return ctx.GeometryRow(result.UtilizationRatio, result);

        // The imperfection is the total beam length over 300. A 12 m beam gives 12000 / 300 = 40
        // mm.
        var imperfection = Expr.Step("e_0", (Expr.Var("l", length_m * 1000.0, "mm") with { Label = "total beam length" }) / 300.0,
            "Lateral imperfection for second-order verification", UnitConversion.Millimeters)
            with { EurocodeRef = "EN 1992-1-1 5.9(2)" };

        return ctx.GeometryRow(result.UtilizationRatio, result with { Imperfection = imperfection },
            null, BeamLateralStabilityCopy.SecondOrderOwed(imperfection.Evaluate()));
    }

    private static StepExpr Width(GeometryState geometry, string equation)
    {
        // An inverted T has faces of different widths, so the narrower face is taken as b.
        if (geometry is InvertedTGeometryState g)
            return Expr.Step("b", Expr.Min(
                    Expr.Var("b_top", g.WebWidth, "mm") with { Label = "top face width" },
                    Expr.Var("b_bottom", g.FlangeWidth, "mm") with { Label = "bottom face width" }),
                "Compression flange width from the narrower face", UnitConversion.Millimeters)
                with { EurocodeRef = equation, Explanation = "Prestress compresses the bottom face and load compresses the top. Either face can govern in this stage." };

        // Any other geometry uses its overall width for both faces.
        var b = Expr.Var("b_face", geometry.OverallWidth, "mm") with { Label = "common width of both faces" };
        return Expr.Step("b", b, "Compression flange width", UnitConversion.Millimeters) with { EurocodeRef = equation };
    }
}
