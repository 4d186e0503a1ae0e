/*
 * Checks the fire insulation thickness of a hollow-core slab for a fire duration. When Table G.1
 * has a value and the concrete area A_c reaches the share of b·h, the slab depth h is checked
 * against that tabulated minimum. Otherwise h is converted to an effective thickness t_e, which is
 * checked against FireSlabTable.H_s. The result also carries the limit checks that explain which
 * path was taken.
 */
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.EN1168;

public static class HollowCoreFireThickness
{
    private const string TableG1 = "EN 1168 Table G.1";
    private const string ConversionClause = "EN 1168 G.2";

    /// <summary>
    /// Fraction of the gross section b·h that A_c must reach for the tabulated depths to be used.
    /// </summary>
    public const double TableG1ConcreteShare = 0.4;

    public static HollowCoreFireThicknessResult Check(
        FireDuration duration,
        Length h,
        Length b,
        Expr A_c)
    {
        var hVar = Expr.Var("h", h, LengthUnit.Millimeter) with { Label = "slab depth" };
        var bVar = Expr.Var("b", b, LengthUnit.Millimeter) with { Label = "slab width" };

        // Only REI 30 returns null, so it goes straight to the effective-thickness route with a
        // note and no limit checks.
        if (TableG1_mm(duration) is not { } hsA)
            return EffectiveThickness(
                duration, hVar, bVar, A_c,
                why: "Table G.1 has no REI 30 column.",
                basis: []);

        var hsBMin = Expr.Step(
            "A_c,min",
            TableG1ConcreteShare * bVar * hVar,
            "Concrete area Table G.1 is based on",
            UnitConversion.SquareMillimeters)
            with { EurocodeRef = ConversionClause };

        // With b = 1200 mm and h = 200 mm, A_c,min = 0.4·1200·200 = 96000 mm², so A_c = 86400 mm²
        // takes the effective-thickness route.
        if (A_c.Evaluate() < hsBMin.Evaluate())
            return EffectiveThickness(
                duration, hVar, bVar, A_c,
                why: null,
                basis:
                [
                    new LimitCheck(
                        "Table G.1 does not apply",
                        A_c,
                        LimitOperator.GreaterOrEqual,
                        hsBMin,
                        ConversionClause),
                ]);

        // The tabulated depth is compared directly with h, so no effective thickness is reported
        // on this path.
        var hsTable = RatioCheck.For(
            Expr.Step(
                "h_min",
                new Const(hsA),
                "Minimum slab thickness for insulation",
                UnitConversion.Millimeters)
                with { EurocodeRef = TableG1 },
            hVar);

        var limit = new LimitCheck(
            "Table G.1 applies",
            A_c,
            LimitOperator.LessThan,
            hsBMin,
            ConversionClause);

        return new HollowCoreFireThicknessResult(
            hsTable,
            T_e: null,
            LimitChecks: [limit]);
    }

    private static HollowCoreFireThicknessResult EffectiveThickness(
        FireDuration duration,
        Expr hVar,
        Expr bVar,
        Expr A_c,
        string? why,
        IReadOnlyList<LimitCheck> basis)
    {
        // This equals sqrt(A_c·h/b); for 86400 mm², 1200 mm and 200 mm it gives 200·sqrt(0.36) =
        // 120 mm.
        var tEff = Expr.Step(
            "t_e",
            hVar * Expr.Sqrt(A_c / (bVar * hVar)),
            "Effective thickness",
            UnitConversion.Millimeters)
            with {
                EurocodeRef = ConversionClause,
                Annotation = why,
            };

        return new HollowCoreFireThicknessResult(
            RatioCheck.For(FireSlabTable.H_s(duration), tEff),
            tEff.AsCalcValue<Length>(),
            basis);
    }

    /// <summary>
    /// Values are in millimetres, and any duration outside these five arms throws.
    /// </summary>
    public static double? TableG1_mm(FireDuration duration) => duration switch
    {
        FireDuration.Minutes30 => null,
        FireDuration.Minutes60 => 130,
        FireDuration.Minutes90 => 160,
        FireDuration.Minutes120 => 200,
        FireDuration.Minutes180 => 250,
    };
}
