using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// Per-cause breakdown of camber.
/// </summary>
/// <param name="Prestress">Prestress contribution.</param>
/// <param name="SelfWeight">Self-weight contribution.</param>
/// <param name="AddedLoads">Contribution of loads added after casting.</param>
/// <param name="Creep">Creep contribution.</param>
/// <param name="Shrinkage">Shrinkage contribution.</param>
public sealed record CamberByCause(
    CalcValue<Length> Prestress,
    CalcValue<Length> SelfWeight,
    CalcValue<Length> AddedLoads,
    CalcValue<Length> Creep,
    CalcValue<Length> Shrinkage)
{
    /// <summary>
    /// Optional topping contribution.
    /// </summary>
    public CalcValue<Length>? Topping { get; init; }

    /// <summary>
    /// Optional differential shrinkage contribution.
    /// </summary>
    public CalcValue<Length>? DifferentialShrinkage { get; init; }
}
