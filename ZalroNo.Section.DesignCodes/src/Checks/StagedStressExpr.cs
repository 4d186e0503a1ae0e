using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks;

using static SymbolDef;

// One step of a staged stress path, written the way the hand calc
// writes it: the stress under the loads on the slab alone (condition I)
// plus the stress under the loads on the composite section
// (condition II), each carrying the given sign, with the differential
// shrinkage subtracted when the sign is negative and added otherwise.
// The load subscript rides the symbol as a suffix: I for the slab
// alone, II for the composite section.
public static class StagedStressExpr
{
    /// <summary>
    /// A stress path step that sums the CSS deck increments with their
    /// carried sign: <paramref name="symbol"/> I + <paramref name="symbol"/> II, minus the shrinkage
    /// when <paramref name="sign"/> is negative and plus it otherwise.
    /// </summary>
    public static StepExpr Sum(
            [NaturalNotation] string symbol,
            StagedStress stress,
            double sign,
            string description)
    {
        // The sign scales both condition stresses, so -1 turns a slab-alone stress of 4 MPa into
        // -4 MPa. A sign of 0 zeroes them both.
        Var onSlabAlone = Expr.Var(
                Natural(symbol).WithSubscriptSuffix("I"),
                Pressure.FromMegapascals(sign * stress.SlabAlone.Megapascals),
                PressureUnit.Megapascal) with
        {
                Label = "stress on the slab alone",
                Explanation = "Stress under the loads on the slab alone (condition I)"
        };

        Var onComposite = Expr.Var(
                Natural(symbol).WithSubscriptSuffix("II"),
                Pressure.FromMegapascals(sign * stress.Composite.Megapascals),
                PressureUnit.Megapascal) with
        {
                Label = "stress on the composite section",
                Explanation = "Stress under the loads on the composite section (condition II)"
        };

        // The differential shrinkage: subtracted when the sign is
        // negative, added otherwise.
        Expr shrinkage = stress.DifferentialShrinkage.Expr;

        // The shrinkage term is never scaled by the sign, only added or subtracted. With slab
        // alone 4, composite 2 and shrinkage 1 MPa, sign -1 gives -4 + -2 - 1 = -7 and sign +1
        // gives 4 + 2 + 1 = 7. A sign of 0 counts as positive and leaves just +1.
        Expr sum = sign < 0
                ? onSlabAlone + onComposite - shrinkage
                : onSlabAlone + onComposite + shrinkage;

        return Expr.Step(
                symbol,
                sum,
                description,
                UnitConversion.Megapascals);
    }
}
