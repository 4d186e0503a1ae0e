/*
 * Turns one rectangular sub-section into thin-walled torsion quantities as expression steps: J_t,
 * the St-Venant constant C, the effective wall thickness t_ef, and the enclosed area and
 * perimeter. The wall outline comes from the spalling rule and may be reduced to the link cover.
 * Bar positions can only raise t_ef.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;
using UnitsNet.Units;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;

/// <summary>Builds the thin-walled torsion geometry of a rectangular sub-section.</summary>
public static class TorsionSubSectionGeometries
{
    /// <summary>Tolerance, in millimetres, for a bar lying at mid-depth of the shorter side.</summary>
    private const double DegenerateWallToleranceMm = 1e-6;

    /// <summary>
    /// The optional index keeps the symbols of several sub-sections apart.
    /// </summary>
    public static SymbolDef Suffix([NaturalNotation] string symbol, int? index)
        => SymbolDef.Natural(symbol).Indexed(index);

    public static TorsionSubSectionGeometry Build(
        TorsionSubSection rectangle, int? index, IReadOnlyList<Point> barCentroids,
        TorsionClauses clauses, TorsionSpalling spalling, Length? coverToLinks)
    {
        // Taking x as the shorter side keeps x/y at or below 1 in the formulas below.
        var x = Var(Suffix("x", index), rectangle.ShorterSide, LengthUnit.Meter)
            with { Label = "shorter side of the rectangle" };
        var y = Var(Suffix("y", index), rectangle.LongerSide, LengthUnit.Meter)
            with { Label = "longer side of the rectangle" };

        // J_t = 0.33 x^2 y
        var stKappaXInf = Named(Suffix("J_t", index),
            new Const(0.33) * Expr.Pow(x, 2) * y, UnitConversion.CubicMillimeters);

        // St-Venant torsion constant C
        var stKappaXSup = y * Expr.Pow(x, 3)
            * (new Const(1) / new Const(3) - new Const(0.21) * (x / y) * (1 - Expr.Pow(x, 4) / (12 * Expr.Pow(y, 4))));
        // For a 300 x 500 mm rectangle, x/y = 0.6 and x⁴/(12y⁴) = 0.0108, giving C ≈ 0.2087 · 500
        // · 300³ ≈ 2.82e9 mm⁴.
        var stKappaX = Step(Suffix("C", index), stKappaXSup, "St-Venant torsion constant", UnitConversion.MillimetersToTheFourth)
            with { EurocodeRef = clauses.StiffnessShare };

        var outline = spalling.Outline(rectangle, index, coverToLinks, clauses);
        // The default thickness is A/u. For the full 300 x 500 mm outline this is 150000/1600 =
        // 93.75 mm.
        var stKappaEffectiveThickness = outline.A / outline.u;

        // This step runs only when at least one bar lies inside the rectangle. Otherwise t_ef
        // stays A/u.
        if (EdgeDistance(rectangle, barCentroids) is { } coverTr)
        {
            var ctr = Var(Suffix("a_l", index), coverTr, LengthUnit.Millimeter)
                with { Label = "edge to longitudinal bar centre" };

            // The bar distance is reduced by any removed cover. With a_l = 40 mm, 2·40 = 80 <
            // 93.75, so t_ef stays 93.75 mm.
            stKappaEffectiveThickness = Expr.Max(
                stKappaEffectiveThickness,
                2 * (outline.CoverRemoved is { } cr ? ctr - cr : ctr));
        }

        var stKappaEffectiveThicknessStep = Step(Suffix("t_ef", index), stKappaEffectiveThickness, "Effective wall thickness", UnitConversion.Millimeters)
            with { EurocodeRef = clauses.WallThickness };

        // With b = 300, h = 500 and t_ef = 93.75 mm, this gives A_k = 206.25 · 406.25 ≈ 83789 mm²
        // and u_k = 1225 mm.
        var stKappaAk = Step(Suffix("A_k", index), (outline.b - stKappaEffectiveThicknessStep) * (outline.h - stKappaEffectiveThicknessStep),
            "Area enclosed by the wall centre-lines", UnitConversion.SquareMillimeters)
            with { EurocodeRef = clauses.EnclosedArea };

        var stKappaUk = Step(Suffix("u_k", index), 2 * ((outline.b - stKappaEffectiveThicknessStep) + (outline.h - stKappaEffectiveThicknessStep)),
            "Perimeter of the wall centre-lines", UnitConversion.Millimeters)
            with { EurocodeRef = clauses.EnclosedPerimeter };

        // The constructor takes J_t, A_k, t_ef, u_k and then C, in that order.
        return new TorsionSubSectionGeometry(rectangle, stKappaXInf.AsCalcValue<Volume>(), stKappaAk.AsCalcValue<Area>(),
            stKappaEffectiveThicknessStep.AsCalcValue<Length>(), stKappaUk.AsCalcValue<Length>(), stKappaX.AsCalcValue<AreaMomentOfInertia>());
    }

    /// <summary>Least distance from a face of the rectangle to a bar centre inside it, capped at half the shorter side; null when no bar lies inside.</summary>
    private static Length? EdgeDistance(TorsionSubSection rectangle, IReadOnlyList<Point> barCentroids)
    {
        var minX = rectangle.MinX.Meters;
        var maxX = rectangle.MaxX.Meters;
        var minY = rectangle.MinY.Meters;
        var maxY = rectangle.MaxY.Meters;

        double? best = null;

        foreach (var centroid in barCentroids)
        {
            var x = centroid.X.Meters;
            var y = centroid.Y.Meters;

            if (x < minX - 1e-9 || x > maxX + 1e-9 || y < minY - 1e-9 || y > maxY + 1e-9)
            {
                continue;
            }

            // A bar's margin is its distance to the nearest of the four faces.
            var margin = Math.Max(0, Math.Min(Math.Min(x - minX, maxX - x), Math.Min(y - minY, maxY - y)));
            best = best is null ? margin : Math.Min(best.Value, margin);
        }

        if (best is null)
        {
            return null;
        }

        var distance = Length.FromMeters(best.Value).Millimeters;
        var limit = Math.Min(rectangle.Width.Millimeters, rectangle.Height.Millimeters);

        // The margin can never exceed half the shorter side, so this only snaps a value within
        // tolerance to exactly half. A bar at 150 mm in a 300 mm wall returns 150 mm.
        return Length.FromMillimeters(2 * distance >= limit - DegenerateWallToleranceMm ? limit / 2 : distance);
    }
}
