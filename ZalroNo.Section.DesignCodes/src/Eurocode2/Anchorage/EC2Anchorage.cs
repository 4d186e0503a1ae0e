using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;
using static ZalroNo.Section.DomainObjects.Formatting.ClauseCitation;
using static ZalroNo.Section.DomainObjects.Expressions.UnitConversion;
using static ZalroNo.Section.DomainObjects.Expressions.ExprExtensions;
using static ZalroNo.Section.DesignCodes.Eurocode2.Materials.MaterialExprs;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;

/// <summary>The design anchorage lengths of a bar in tension and in compression.</summary>
public sealed record BarAnchorageLengths(
    CalcValue<Length> Tension,
    CalcValue<Length> Compression);

/// <summary>
/// EN 1992-1-1 §8.4 — anchorage and lap of ribbed reinforcing bars: the anchored length <c>l_x</c>,
/// the design anchorage and lap lengths, and the bar stress the anchorage allows.
/// </summary>
public static class EC2BarAnchorage
{
    /// <summary>Ceiling on the concrete tensile strength in the anchorage-bond expression [MPa] (C60/75).</summary>
    public const double FctkCeiling_MPa = 3.1;
    /// <summary>k<sub>ls</sub>: the 2023 lap length factor.</summary>
    public const double LapFactor2023 = 1.2;

    // ── Design tensile strength (basis of bond) ───────────────────────────────

    /// <summary>
    /// Design tensile strength <c>f_ctd = α_ct·f_ctk,0.05/γ_c</c>, with the characteristic strength
    /// capped at <see cref="FctkCeiling_MPa"/> — the tensile strength entering the bond expression.
    /// </summary>
    public static CalcValue<Pressure> DesignTensileStrength(Pressure f_ctk_0_05, double gamma_c, double alpha_ct)
        => Fctd(Expr.Min(Expr.Var("f_ctk,0.05", f_ctk_0_05, UnitsNet.Units.PressureUnit.Megapascal) with { Label = "characteristic tensile strength" },
                   Expr.Var("f_{ctk,0.05,C60/75}", FctkCeiling_MPa, "MPa") with { Label = "tensile strength ceiling at C60/75" }),
                gamma_c, alpha_ct,
                "Design tensile strength for anchorage",
                ClauseCitation.Reference("8.4.2(2)")).AsCalcValue<Pressure>();

    /// <summary>
    /// The cover dimension <c>c_d</c> of Fig. 8.3 for a single bar, where no clear spacing enters:
    /// the clear cover itself.
    /// </summary>
    public static StepExpr CoverDimension(Length clearCover, int? bar = null) =>
        Step(Symbol("c_d", bar),
            Expr.Var(Symbol("c", bar), clearCover, UnitsNet.Units.LengthUnit.Millimeter) with { Label = "clear cover" },
            "Cover dimension for anchorage", Millimeters)
            with { EurocodeRef = "EC2 Figure 8.3" };

    /// <summary>
    /// The cover dimension <c>c_d = min(a/2, c)</c> of Fig. 8.3: half the clear spacing between
    /// the bars, capped by the clear cover.
    /// </summary>
    public static StepExpr CoverDimension(Length clearCover, Length clearSpacing, int? bar = null)
    {
        var cd = Symbol("c_d", bar);
        // Half the clear spacing. Bars 50 mm apart with 35 mm cover give c_d = min(25, 35) = 25
        // mm.
        var half = (Expr.Var(Symbol("a", bar), clearSpacing, UnitsNet.Units.LengthUnit.Millimeter) with { Label = "clear spacing between bars" }) / 2;
        Expr expr = Min(half, Expr.Var(Symbol("c", bar), clearCover, UnitsNet.Units.LengthUnit.Millimeter) with { Label = "clear cover" });
        return Step(cd, expr, "Cover dimension for anchorage", Millimeters) with { EurocodeRef = "EC2 Figure 8.3" };
    }

    /// <summary>
    /// §8.4.2 — the anchorage lengths of a straight ribbed bar: the design anchorage length in
    /// tension and the minimum anchorage length, and the design anchorage length in compression.
    /// The compression set takes all α factors as 1.
    /// </summary>
    public static BarAnchorageLengths For(Length diameter, CalcValue<Pressure> f_yd, CalcValue<Pressure> f_ctd,
        BarBondCondition bond, StepExpr c_d, int? bar = null)
    {
        var phi = Expr.Var(Symbol("ϕ", bar), diameter, UnitsNet.Units.LengthUnit.Millimeter) with { Label = "bar diameter" };

        // η_2 is 1 up to and including ϕ 32 mm. Above that it falls with diameter: ϕ 40 gives (132
        // − 40)/100 = 0.92. Only the larger-bar case appears as its own step.
        Expr eta2 = diameter.Millimeters <= 32
            ? Expr.Var("η_2", 1) with { Label = "bar size factor" }
            : Step(Symbol("η_2", bar), (132 - phi) / 100, "Bar size factor", Dimensionless) with { EurocodeRef = ClauseCitation.Reference("8.4.2(2)") };
        var fBd = Symbol("f_bd", bar);
        // f_bd = 2.25·η_1·η_2·f_ctd. With η_1 = η_2 = 1 and f_ctd = 1.33 MPa, f_bd ≈ 3.0 MPa.
        var bond_strength = 2.25 * (Expr.Var("η_1", bond.Eta1) with { Label = "bond condition factor", Explanation = bond.Explanation }) * eta2 * f_ctd.Expr;
        var Eq_8_2 = Step(fBd, bond_strength, "Ultimate bond stress", Megapascals)
        with { EurocodeRef = "EC2 Eq. 8.2" };

        // The bar is taken at the full f_yd. For ϕ 16, f_yd = 435 MPa and f_bd = 3.0 MPa, l_b,rqd
        // = 4 · 145 = 580 mm.
        var lBrqd = Step(Symbol("l_b,rqd", bar), (phi / 4) * (f_yd.Expr / Eq_8_2), "Basic required anchorage length", Millimeters)
        with { EurocodeRef = "EC2 Eq. 8.3" };

        // α_2 is the only factor below 1 in the tension length. Clamping to [0.7, 1] holds cover
        // under one diameter at 1. With c_d = 40 and ϕ 16, α_2 = 1 − 0.15·24/16 = 0.775.
        var Eq_8_4 = Step(Symbol("α_2",bar) , Clamp(1 - (0.15 * (c_d - phi)/phi), new Const(0.7),new Const(1)),
                            "Effect of concrete cover", Dimensionless)
        with { EurocodeRef = "EC2 Table 8.2" };

        // This is the largest of 0.3·l_b,rqd, 10ϕ and 100 mm. The example gives 174, 160 and 100,
        // so 174 mm.
        var Eq_8_6 = Step(Symbol("l_b,min", bar), Max(Max(0.3 * lBrqd, 10 * phi), new Const(100)),
                                "Minimum anchorage length in tension", Millimeters)
        with { EurocodeRef = "EC2 Eq. 8.6" };

        // The minimum governs whenever α_2·l_b,rqd falls below it. Here 0.775 · 580 ≈ 450 mm
        // exceeds 174 mm, so l_bd ≈ 450 mm.
        CalcValue<Length> Eq_8_4result = (Step(Symbol("l_bd",bar), Max(Eq_8_4 * lBrqd, Eq_8_6), "Design anchorage length in tension", Millimeters)
        with { EurocodeRef = "EC2 Eq. 8.4", Explanation = @"Straight bar: $\alpha_1 = \alpha_3 = \alpha_4 = \alpha_5 = 1$.", }).AsCalcValue<Length>();

        // Compression uses 0.6 in place of 0.3: 0.6 · 580 = 348 mm.
        var Eq_8_7 = Step(Symbol("l_b,min,c", bar), Max(Max(0.6 * lBrqd, 10 * phi), new Const(100)), "Minimum anchorage length in compression", Millimeters)
        with { EurocodeRef = "EC2 Eq. 8.7" };

        // With every α = 1, l_b,rqd governs unless 10ϕ or 100 mm exceeds it. The example gives 580
        // mm.
        CalcValue<Length> Eq_8_4result2 = (Step(Symbol("l_bd,c",bar), Max(lBrqd, Eq_8_7), "Design anchorage length in compression", Millimeters)
        with { EurocodeRef = "EC2 Eq. 8.4", Explanation = @"Bar in compression: $\alpha_1 = \alpha_2 = \alpha_3 = \alpha_4 = \alpha_5 = 1$." }).AsCalcValue<Length>();

        return new BarAnchorageLengths(
            Tension: Eq_8_4result,
            Compression: Eq_8_4result2);
    }

    /// <summary>The anchored length <c>l_x</c> a resolver passes in — a geometric fact, never a default.</summary>
    public static Var AnchoredLength(Length distanceToEnd, int? bar = null) =>
        Expr.Var(Symbol("l_x", bar), distanceToEnd, UnitsNet.Units.LengthUnit.Millimeter)
            with { Label = "distance to the bar end", Explanation = "Distance from the section to the end of the bar." };

    /// <summary>The bar stress the anchorage allows in tension, <c>f_yd·min(l_x / l_bd, 1)</c>.</summary>
    public static CalcValue<Pressure> TensionCap(Expr l_x, CalcValue<Pressure> f_yd, CalcValue<Length> l_bd, int? bar = null) =>
        Cap(Symbol("σ_s,cap", bar), l_x, f_yd, l_bd, "Bar stress the anchorage allows in tension");

    /// <summary>The bar stress the anchorage allows in compression, from <c>l_bd,c</c>.</summary>
    public static CalcValue<Pressure> CompressionCap(Expr l_x, CalcValue<Pressure> f_yd, CalcValue<Length> l_bdc, int? bar = null) =>
        Cap(Symbol("σ_sc,cap", bar), l_x, f_yd, l_bdc, "Bar stress the anchorage allows in compression");

    /// <summary>Design lap length (2023 Table 11.3) — <c>l_s = max(k_ls·l_bd, 15·ϕ)</c>, k<sub>ls</sub> = 1.2.</summary>
    public static CalcValue<Length> LapLength2023(CalcValue<Length> l_bd, Length diameter, int? bar = null)
    {
        var ls = Symbol("l_sd", bar);
        // The factor scales the given l_bd. For 450 mm and ϕ 16, 1.2 · 450 = 540 mm beats 15 · 16
        // = 240 mm.
        Expr required = (Expr.Var("k_ls", LapFactor2023) with { Label = "lap length factor" }) * l_bd.Expr;
        Expr detailing = Max(required, 15 * (Expr.Var(Symbol("ϕ", bar), diameter, UnitsNet.Units.LengthUnit.Millimeter) with { Label = "bar diameter" }));
        StepExpr lap = Step(ls, detailing, "Design lap length",Millimeters)
        with { EurocodeRef = "EN 1992-1-1:2023 Table 11.3"};
        return lap.AsCalcValue<Length>();
    }

    private static CalcValue<Pressure> Cap(SymbolDef symbol, Expr l_x, CalcValue<Pressure> f_yd, CalcValue<Length> l_bd, string description)
    {
        // The allowed stress rises linearly with l_x and reaches f_yd at l_x = l_bd, never beyond
        // it. At l_x = 0 no stress is allowed. With l_x = 200 mm, l_bd = 400 mm and f_yd = 435
        // MPa, the cap is 0.5 · 435 = 217.5 MPa.
        Expr cap = f_yd.Expr * Min(l_x / l_bd.Expr, new Const(1));
        StepExpr step = Step(symbol, cap, description, Megapascals)
        with
        {
            EurocodeRef = ClauseCitation.Reference("8.4.3")
        };
        return step.AsCalcValue<Pressure>();
    }

    private static SymbolDef Symbol([NaturalNotation] string symbol, int? bar) => SymbolDef.Natural(symbol).Indexed(bar);
}
