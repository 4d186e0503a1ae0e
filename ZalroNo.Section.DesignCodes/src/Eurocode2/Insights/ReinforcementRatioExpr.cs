using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;
using Expressions = ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Insights;

/// <summary>
/// The reinforcement ratio <c>ρ = A<sub>s</sub> / A<sub>c</sub>&#160;·&#160;100&#160;%</c> that
/// EN 1992‑1‑1 §9.5.2, §9.6.1, §9.6.2 and §9.2.1.1 all state alike.
/// </summary>
/// <remarks>
/// The total reading of §9.5.2, §9.6.1 and §9.6.2 is recorded under <see cref="AllBars"/>,
/// the tension reading of §9.2.1.1 under <see cref="TensionBars"/>.
/// </remarks>
public static class ReinforcementRatioExpr
{
    /// <summary>
    /// Total longitudinal reinforcement over the concrete area, EN 1992‑1‑1 §9.5.2 for a column,
    /// §9.6.1 for a brace and §9.6.2 for a wall. The subscript keeps it apart from the tension
    /// reading of §9.2.1.1.
    /// </summary>
    public static SymbolDef AllBars { get; } =
        SymbolDef.Natural("ρ_tot");

    /// <summary>
    /// Tension reinforcement over the concrete area, EN 1992‑1‑1 §9.2.1.1 and §5.4.
    /// </summary>
    public static SymbolDef TensionBars { get; } =
        SymbolDef.Natural("ρ_s");

    /// <summary>
    /// The ratio as a step.
    /// </summary>
    /// <remarks>
    /// Evaluates to nothing when the concrete area is not positive.
    /// </remarks>
    /// <param name="symbol">
    /// The symbol the reading is written under. The tension reading is §9.2.1.1's and nobody
    /// else's; the total reading is everybody else's.
    /// </param>
    public static CalcValue<Ratio>? Rho(
        SymbolDef symbol, Expr steel, Expr concreteArea, string description, string eurocodeRef)
    {
        // The area is evaluated up front so that a zero or negative concrete area yields no step
        // instead of a division by zero or a ratio with a flipped sign.
        if (concreteArea.Evaluate() <= 0)
        {
            return null;
        }

        // The value stays a decimal fraction, with no factor of 100 applied here.
        // RatioDisplay.Percent scales it only for display, so 1256 mm² of steel over 90000 mm²
        // of concrete is stored as 0.01396 and shown as 1.40 %.
        return (Expressions.Step(symbol, steel / concreteArea, description,
                UnitConversion.Dimensionless) with
        {
            EurocodeRef = eurocodeRef,
            Display = RatioDisplay.Percent,
        }).AsCalcValue<Ratio>(RatioUnit.DecimalFraction);
    }
}
