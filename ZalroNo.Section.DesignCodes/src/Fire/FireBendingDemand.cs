using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// Demands checked on a section under fire.
/// </summary>
public abstract record FireBendingDemand
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so a match over Bending,
    /// Tension and NoSagging covers every demand.
    /// </summary>
    private FireBendingDemand()
    {
    }

    /// <summary>
    /// Bending demand against bending resistance.
    /// </summary>
    public sealed record Bending(Expr M_Ed_fi, Expr M_Rd) : FireBendingDemand;

    /// <summary>
    /// Axial tension demand against tension resistance.
    /// </summary>
    public sealed record Tension(Expr N_Ed_fi, Expr N_Rd) : FireBendingDemand;

    /// <summary>
    /// No sagging bending demand.
    /// </summary>
    public sealed record NoSagging : FireBendingDemand;
}
