/*
 * Holds one ψ0, ψ1, ψ2 triple for each imposed-load category and for wind and temperature, all
 * fixed at initialisation, and returns the triple for an imposed category through Resolve.
 */
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;

/// <summary>
/// Printed ψ0, ψ1, ψ2 per single-load action class (EN 1990 Table A1.1).
/// </summary>
public sealed record VariableActionPsiTable
{
    /// <summary>
    /// Every triple is required, so an object initializer that leaves out any of the ten does not
    /// compile; the values are not range-checked here.
    /// </summary>
    public required (double Psi0, double Psi1, double Psi2) CategoryA { get; init; }
    public required (double Psi0, double Psi1, double Psi2) CategoryB { get; init; }
    public required (double Psi0, double Psi1, double Psi2) CategoryC { get; init; }
    public required (double Psi0, double Psi1, double Psi2) CategoryD { get; init; }
    public required (double Psi0, double Psi1, double Psi2) CategoryE { get; init; }
    public required (double Psi0, double Psi1, double Psi2) CategoryF { get; init; }
    public required (double Psi0, double Psi1, double Psi2) CategoryG { get; init; }
    public required (double Psi0, double Psi1, double Psi2) CategoryH { get; init; }
    /// <summary>
    /// Resolve has no arm for wind or temperature, so callers read these two properties directly.
    /// </summary>
    public required (double Psi0, double Psi1, double Psi2) Wind { get; init; }
    public required (double Psi0, double Psi1, double Psi2) Temperature { get; init; }

    /// <summary>
    /// Maps each of the eight categories to its matching property; the switch has no default arm,
    /// so a value outside CategoryA–CategoryH, such as a cast integer, throws at run time.
    /// </summary>
    public (double Psi0, double Psi1, double Psi2) Resolve(ImposedCategory category) =>
        category switch
        {
            ImposedCategory.CategoryA => CategoryA,
            ImposedCategory.CategoryB => CategoryB,
            ImposedCategory.CategoryC => CategoryC,
            ImposedCategory.CategoryD => CategoryD,
            ImposedCategory.CategoryE => CategoryE,
            ImposedCategory.CategoryF => CategoryF,
            ImposedCategory.CategoryG => CategoryG,
            ImposedCategory.CategoryH => CategoryH,
        };
}
