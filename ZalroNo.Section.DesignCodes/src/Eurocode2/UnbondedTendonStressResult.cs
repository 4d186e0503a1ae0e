using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.NumericExtensions;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <param name="σ_pud">
///     Calculated value of the unbonded-tendon stress <c>σ_pud</c> in MPa.
/// </param>
/// <param name="CalculationNotes">
///     Formula, symbol definitions, and source citation for each term.
/// </param>
public record UnbondedTendonStressResult(Expr σ_pud, string CalculationNotes)
{
    /// <summary>
    /// The expression is re-evaluated on every call, and its bare number is taken as megapascals.
    /// </summary>
    public Pressure GetStress() => σ_pud.Evaluate().Megapascals();
}
