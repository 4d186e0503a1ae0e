using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

// The labeled expressions that size a stirrup panel.
//
// Both panels share one form:
//     web panel    A_sw / s = n · π·ϕ² / (4·s)
//     slab panel   A_sw / s = SmearedSlabLinks.Asw(stripWidth, ϕ, transverseSpacing) / s
// Each step carries its own label and display unit, so the design section reads like a
// hand-worked sizing.
public static class EC2StirrupPanelDerivations
{
    // n legs of diameter ϕ at spacing s give the stirrup area per unit length
    //     A_sw / s = n · π·ϕ² / (4·s),
    // the area of the legs spread over the spacing along the beam.
    public static StepExpr AswPerS(int legCount, double diameter_mm, double spacing_mm)
    {
        var n = Expr.Var("n", legCount) with { Label = "number of link legs" };
        var phi = Expr.Var("ϕ", diameter_mm, "mm") with { Label = "link diameter" };
        var s = Expr.Var("s", spacing_mm, "mm") with { Label = "link spacing" };
        var pi = Expr.Named("π", new Const(Math.PI));
        // Example: two legs of 8 mm at 200 mm give 2·π·64 / (4·200) ≈ 0.503 mm²/mm.
        var raw = n * pi * new PowExpr(phi, 2) / (new Const(4) * s);
        // The web and slab panels assign the same symbol and display unit, so both steps read as
        // the same quantity.
        return Expr.Step(StirrupSymbols.AswPerS, raw, "Stirrup area per unit length", UnitConversion.SquareMillimetersPerMillimetre, 3);
    }

    // The slab panel smears its links over the strip width and takes the same form,
    //     A_sw / s = SmearedSlabLinks.Asw(stripWidth, ϕ, transverseSpacing) / s.
    public static StepExpr SlabAswPerS(double stripWidth_mm, double diameter_mm, double spacing_mm, double transverseSpacing_mm)
    {
        // The transverse spacing only feeds the area smeared across the strip, while s is the
        // spacing along the beam. Swapping the two arguments changes the result.
        var asw = SmearedSlabLinks.Asw(stripWidth_mm, diameter_mm, transverseSpacing_mm);
        var s = Expr.Var("s", spacing_mm, "mm") with { Label = "link spacing" };
        return Expr.Step(StirrupSymbols.AswPerS, asw / s, "Stirrup area per unit length", UnitConversion.SquareMillimetersPerMillimetre, 3);
    }

    // The minimum stirrup area per unit length,
    //     A_sw,min / s = ρ_w,min·b_w,
    // with the minimum ratio shown as its value times its symbol and the step citing the
    // ratio's clause.
    public static StepExpr AswMinPerS(MinimumShearReinforcementCoefficient coefficient, double f_ck_MPa, double f_yk_MPa, double b_w_mm)
    {
        var b_w = Expr.Var("b_w", b_w_mm, "mm") with { Label = "web width" };
        var ratio = EC2ShearDetailingExprs.MinimumShearReinforcementRatio(
                coefficient,
                Expr.Var("f_ck", f_ck_MPa, "MPa") with { Label = "characteristic concrete strength" },
                Expr.Var("f_yk", f_yk_MPa, "MPa") with { Label = "characteristic link yield strength" })
            with
        { Display = RatioDisplay.None };
        // The ratio is dimensionless, so ratio·b_w in mm comes out directly in mm²/mm. For
        // example, 0.0008 · 300 mm = 0.240 mm²/mm. The step takes the ratio's clause reference,
        // since it only scales that ratio.
        return Expr.Step(StirrupSymbols.AswMinPerS, ratio * b_w, "Minimum stirrup area per unit length",
                UnitConversion.SquareMillimetersPerMillimetre, 3)
            with
        { EurocodeRef = ratio.EurocodeRef };
    }
}

// Symbols for the stirrup-panel expressions. Each names the quantity the step assigns;
// the label written above it carries the description.
internal static class StirrupSymbols
{
    // The provided stirrup area per unit length,
    //     A_sw / s.
    public static readonly SymbolDef AswPerS = new("\\frac{A_{\\mathrm{sw}}}{s}");

    // The minimum stirrup area per unit length,
    //     A_sw,min / s.
    public static readonly SymbolDef AswMinPerS = new("\\frac{A_{\\mathrm{sw,min}}}{s}");
}
