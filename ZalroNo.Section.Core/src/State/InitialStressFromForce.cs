/*
 * Builds the worked calculation step for initial strand stress from a tensioning force per strand,
 * and finds the single strand area such a step can use.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using SymbolDef = ZalroNo.Section.DomainObjects.Expressions.SymbolDef;

namespace ZalroNo.Section.Core.State;

public static class InitialStressFromForce
{
    /// <summary>
    /// Produces σp0 = F / A with F in kN and A in mm², converted to MPa; for example 150 kN over
    /// 140 mm² is about 1.071 kN/mm², shown as 1071.4 MPa.
    /// </summary>
    public static StepExpr Step(Var force, double areaPerStrand_mm2, string description)
    {
        var A = new Var(SymbolDef.Simple("A", "p"), areaPerStrand_mm2, unit: "mm²")
        {
            Label = "area per strand", MandatoryDecimals = 0, OptionalDecimals = 2,
        };
        return Expr.Step(SymbolDef.Greek("sigma", "p0"), force / A, description,
            conversion: UnitConversion.KilonewtonPerSquareMm_to_MPa,
            mandatoryDecimals: 0, optionalDecimals: 1);
    }

    public static StepExpr Typed(double force_kN, double areaPerStrand_mm2) =>
        Step(
            force: new Var(SymbolDef.Simple("F", "p"), force_kN, unit: "kN")
            {
                Label = "force per strand", MandatoryDecimals = 0, OptionalDecimals = 2,
            },
            areaPerStrand_mm2: areaPerStrand_mm2,
            description: "Tensioning stress from the force per strand typed");

    /// <summary>
    /// Returns an area only for discrete strands that all share one A_p_strand_mm2 value, since
    /// Distinct collapses duplicates and the list pattern needs exactly one element. An empty
    /// strand list, mixed areas or any other layout give null.
    /// </summary>
    public static double? UniformAreaPerStrand_mm2(PrestressLayout layout)
    {
        if (layout is DiscreteStrands discrete
            && discrete.Strands.Select(strand => strand.A_p_strand_mm2).Distinct().ToList() is [var area])
            return area;
        return null;
    }
}
