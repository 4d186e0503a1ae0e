using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.DomainObjects.Expressions;
using Var = ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Stirrup area of a strip of slab, treated as one equivalent member, and the transverse
/// spacing of the individual links that make it up.
/// </summary>
public static class SmearedSlabLinks
{
    /// <summary>
    /// The area of the links across a strip of slab: the area of one link bar times the
    /// strip width, divided by the transverse link spacing $s_t$.
    /// </summary>
    public static StepExpr Asw(
        double stripWidth_mm,
        double diameter_mm,
        double transverseSpacing_mm)
    {
        // The area of one bar is looked up from its diameter in the catalog.
        var A_phi = Var.Var("A_ϕ", ReinforcementBarCatalog.BarAreaMm2(diameter_mm), "mm²")
            with { Label = "area of one link bar" };

        var b = Var.Var("b", stripWidth_mm, "mm") with { Label = "strip width" };

        var s_t = Var.Var("s_t", transverseSpacing_mm, "mm")
            with { Label = "transverse link spacing" };

        // s_t must be non-zero, because it divides. Example: a bar of 78.5 mm² over b = 1000 at
        // s_t = 200 gives 392.5 mm².
        return Var.Step(
            "A_sw",
            A_phi * b / s_t,
            "Link area across the strip",
            UnitConversion.SquareMillimeters);
    }
}
