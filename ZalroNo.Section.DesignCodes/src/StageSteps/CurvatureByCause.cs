/*
 * Holds one section state's curvature split by cause and sums it twice: as a number in inverse
 * metres and as an expression built in the same term order.
 */
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.Section.DomainObjects.Expressions;

using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.StageSteps;

public sealed record CurvatureByCause(
    CalcValue<ReciprocalLength> Prestress,
    CalcValue<ReciprocalLength> SelfWeight,
    CalcValue<ReciprocalLength> AddedLoads,
    CalcValue<ReciprocalLength> Creep,
    CalcValue<ReciprocalLength> Shrinkage) {

    public CalcValue<ReciprocalLength>? Topping { get; init; }

    public CalcValue<ReciprocalLength>? DifferentialShrinkage { get; init; }

    /// <summary>
    /// Absent optional causes count as zero, so 0.001 prestress plus 0.002 self-weight without
    /// topping gives 0.003 before the remaining terms.
    /// </summary>
    public double SaggingTotal_perM =>
        Prestress.Value.InverseMeters
      + SelfWeight.Value.InverseMeters
      + (Topping?.Value.InverseMeters ?? 0.0)
      + AddedLoads.Value.InverseMeters
      + Creep.Value.InverseMeters
      + Shrinkage.Value.InverseMeters
      + (DifferentialShrinkage?.Value.InverseMeters ?? 0.0);

    public Expr SaggingTotal
    {
        get
        {
            Expr expr = Prestress.Expr + SelfWeight.Expr;

            // Topping enters between self-weight and added loads only when set, matching the
            // numeric sum's order.
            if (Topping is CalcValue<ReciprocalLength> topping)
                expr += topping.Expr;

            expr = expr + AddedLoads.Expr + Creep.Expr + Shrinkage.Expr;

            if (DifferentialShrinkage is not CalcValue<ReciprocalLength> diff)
                return expr;

            return expr + diff.Expr;
        }
    }

}
