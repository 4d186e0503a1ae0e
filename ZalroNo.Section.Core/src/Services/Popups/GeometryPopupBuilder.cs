/*
 * Builds popup content for the section's geometry readouts and for the notional size h0.
 * BuildInertia and BuildWeight render a NamedExpr root through PopupBuilder.BuildContent and turn
 * any other expression into a message popup. H0CalculationReport computes h0 = 2A/u. It adds one
 * variable for each counted face of positive length, or uses a clamped constant in manual mode. It
 * sums these into the perimeter u and wraps u as a referenced sub-step. Build renders exactly the
 * expression that Compute returns, so the shown and returned h0 agree.
 */
using System.Collections.Immutable;

using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// Builds the <see cref="PopupContent"/> for the section's standalone
/// geometry readouts — inertia, self-weight, notional size — each from the
/// model's own root expression. Uncomputable inputs degrade to an
/// explanatory <c>PopupContent</c> rather than a fallthrough exception.
/// </summary>
public static class GeometryPopupBuilder
{
    public static PopupContent BuildInertia(Expr expr, string titleSymbol)
    {
        // Any expression other than a NamedExpr returns a message popup that keeps the title and
        // symbol, so the popup still names the quantity.
        if (expr is not NamedExpr root)
            return EmptyPopupContent.WithMessage("Second moment of area", titleSymbol,
                "Section geometry is unavailable. Check the section inputs.");

        return PopupBuilder.BuildContent(root, "Second moment of area", titleSymbol,
            resultTitle: "Second moment of area");
    }

    public static PopupContent BuildWeight(Expr expr)
    {
        if (expr is not NamedExpr root)
            return EmptyPopupContent.WithMessage("Self-weight per metre", "m",
                "Section geometry is unavailable. Check the section inputs.");

        return PopupBuilder.BuildContent(root, "Self-weight per metre", "m",
            resultTitle: "Self-weight");
    }

    /// <summary>
    /// Fixed to the 2004 clause whatever the selected code version is. The creep panel passes its
    /// own clause instead.
    /// </summary>
    public static PopupContent BuildH0(GeometryState geometry, DryingExposureSettings exposure) =>
        H0CalculationReport.Build(geometry, exposure, NotionalSizeClause.Ec2004);

    /// <summary>
    /// The expression <see cref="H0CalculationReport.Build"/> renders, as a
    /// <c>CalcValue&lt;Length&gt;</c>.
    /// </summary>
    public static CalcValue<UnitsNet.Length> ComputeH0(GeometryState geometry, DryingExposureSettings exposure) =>
        H0CalculationReport.Compute(geometry, exposure, NotionalSizeClause.Ec2004);
}

/// <summary>
/// The Notional Size derivation: clause title, root expression, then the
/// drying-perimeter breakdown as a <c>Sub</c> step under the result.
/// </summary>
internal static class H0CalculationReport
{
    /// <summary>
    /// The same expression <see cref="Build"/> renders, as a
    /// <c>CalcValue&lt;Length&gt;</c>. A zero drying perimeter degrades to a
    /// Const rather than fabricating a number.
    /// </summary>
    public static CalcValue<UnitsNet.Length> Compute(
        GeometryState geometry, DryingExposureSettings exposure, NotionalSizeClause clause)
    {
        var area = geometry.AreaExpr;
        // The side variables are built first because the perimeter expression is their sum.
        var usedSideVars = BuildUsedSideVars(geometry, exposure);
        var perimeterExpr = BuildPerimeterExpr(geometry, exposure, usedSideVars);

        // Checked before dividing. When nothing is counted, the sum is Const(0), and the method
        // returns a named h0 of 0 mm instead of dividing by zero. An example is BySides with every
        // face sealed.
        if (perimeterExpr.Evaluate() <= 0.0)
            return Expr.Named(clause.Symbol, new Const(0.0), UnitConversion.Millimeters).AsCalcValue<UnitsNet.Length>();

        // Naming u as a step makes the perimeter breakdown appear as its own sub-step under the
        // result. The with expression attaches the clause reference and the void note.
        var usPerim = Expr.Step(
            "u",
            perimeterExpr,
            DescribePerimeterStep(exposure, geometry),
            UnitConversion.Millimeters) with
        {
            EurocodeRef = clause.DryingPerimeterStepReference,
            Explanation = EnclosedVoidConvention(exposure, geometry),
        };
        // For example, A = 120000 and u = 1200 give 2·120000/1200 = 200, labelled in millimetres.
        return Expr.Named(clause.Symbol, 2.0 * area / usPerim, UnitConversion.Millimeters).AsCalcValue<UnitsNet.Length>();
    }

    public static PopupContent Build(
        GeometryState geometry, DryingExposureSettings exposure, NotionalSizeClause clause)
    {
        // Reuses Compute's expression, so the popup and ComputeH0 cannot show different values.
        var expr = Compute(geometry, exposure, clause).Expr;

        return PopupBuilder.BuildContent(
            expr, "Notional Size", clause.SymbolLaTeX, clause.Reference,
            resultTitle: clause.Result);
    }

    private static string? EnclosedVoidConvention(
        DryingExposureSettings exposure, GeometryState geometry)
    {
        // ManualPerimeter filters nothing, so the convention is not in play.
        if (exposure.Mode == DryingExposureMode.Manual)
            return null;

        // A null or empty void list means nothing was excluded, so no note is added.
        if (geometry is not VoidedOutlineGeometryState voided || voided.Voids is not { Count: > 0 })
            return null;

        return "Enclosed voids are excluded, a convention EC2 does not rule on. "
             + "PCI also excludes the cores; AS 3600 adds half the perimeter of a closed void.";
    }

    /// <summary>
    /// Covers the three modes. A mode outside them throws SwitchExpressionException.
    /// </summary>
    private static string DescribePerimeterStep(
        DryingExposureSettings exposure, GeometryState geometry) => exposure.Mode switch
    {
        DryingExposureMode.AllSidesExposed => "Drying perimeter (all faces exposed)",
        DryingExposureMode.BySides => CreepShrinkageCopy.DryingPerimeterBySides(
            DescribeEnabledSides(exposure, geometry)),
        DryingExposureMode.Manual => "Drying perimeter (manual override)",
    };

    /// <summary>
    /// Manual mode yields no variables because its perimeter is a constant. In both other modes, a
    /// face with zero length is skipped, so it never appears as a 0 term. For example, BySides with
    /// only top (400) and bottom (400) exposed gives u_top + u_bottom = 800.
    /// </summary>
    private static IReadOnlyList<Var> BuildUsedSideVars(GeometryState g, DryingExposureSettings s)
    {
        if (s.Mode == DryingExposureMode.Manual)
        {
            return Array.Empty<Var>();
        }

        // In AllSidesExposed mode isFacesOnly is false, which bypasses every per-face flag. Each
        // face then counts if its length is positive.
        var isFacesOnly = s.Mode == DryingExposureMode.BySides;
        var list = new List<Var>(4);
        if (!isFacesOnly || s.TopExposed)
        {
            if (g.TopPerimeter_mm > 0.0)
                list.Add(Expr.Var("u_top", g.TopPerimeter_mm, "mm") with { Label = "exposed top perimeter" });
        }
        if (!isFacesOnly || s.BottomExposed)
        {
            if (g.BottomPerimeter_mm > 0.0)
                list.Add(Expr.Var("u_bottom", g.BottomPerimeter_mm, "mm") with { Label = "exposed bottom perimeter" });
        }
        if (!isFacesOnly || s.LeftExposed)
        {
            if (g.LeftPerimeter_mm > 0.0)
                list.Add(Expr.Var("u_left", g.LeftPerimeter_mm, "mm") with { Label = "exposed left perimeter" });
        }
        if (!isFacesOnly || s.RightExposed)
        {
            if (g.RightPerimeter_mm > 0.0)
                list.Add(Expr.Var("u_right", g.RightPerimeter_mm, "mm") with { Label = "exposed right perimeter" });
        }
        return list;
    }

    private static Expr BuildPerimeterExpr(
        GeometryState g, DryingExposureSettings s, IReadOnlyList<Var> sideVars)
    {
        if (s.Mode == DryingExposureMode.Manual)
        {
            // The manual value is held between 0 and the full perimeter. For example, 1500 on a
            // 1200 mm perimeter becomes 1200, and a negative value becomes 0.
            var man = Math.Clamp(s.ManualExposedPerimeter_mm, 0.0, g.Perimeter_mm);
            return new Const(man);
        }

        return SumOf(sideVars);
    }

    /// <summary>
    /// Folds left into a + b + c so each face shows as its own term. An empty list gives Const(0),
    /// which triggers Compute's zero branch.
    /// </summary>
    private static Expr SumOf(IReadOnlyList<Var> vars)
    {
        if (vars.Count == 0)
            return new Const(0.0);
        Expr acc = vars[0];
        for (int i = 1; i < vars.Count; i++)
            acc = acc + vars[i];
        return acc;
    }

    /// <summary>
    /// Uses the same flag-and-positive-length filter as the BySides variables, so the text lists
    /// exactly the faces that were summed. For example, top and left give "exposed: top, left".
    /// </summary>
    private static string DescribeEnabledSides(DryingExposureSettings s, GeometryState g)
    {
        var items = new List<string>(4);
        if (s.TopExposed && g.TopPerimeter_mm > 0.0)
            items.Add("top");
        if (s.BottomExposed && g.BottomPerimeter_mm > 0.0)
            items.Add("bottom");
        if (s.LeftExposed && g.LeftPerimeter_mm > 0.0)
            items.Add("left");
        if (s.RightExposed && g.RightPerimeter_mm > 0.0)
            items.Add("right");

        return items.Count switch
        {
            0 => "all faces sealed",
            4 => "all faces exposed",
            _ => "exposed: " + string.Join(", ", items),
        };
    }
}
