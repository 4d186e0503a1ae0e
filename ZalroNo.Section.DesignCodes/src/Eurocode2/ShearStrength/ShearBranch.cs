using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using SharedShearCheckCopy = ZalroNo.Section.DesignCodes.Checks.Copy.ShearCheckCopy;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// One branch's verdict: the resistance that branch supplies and its clause.
/// </summary>
public abstract record ShearBranch
{
    /// <summary>
    /// The private constructor closes the hierarchy: only records nested here can derive, so
    /// ConcreteCarries and LinksCarry are the only branches. Both build Line by casting V_Rdc.Expr
    /// to NamedExpr, so reading Line throws InvalidCastException when that expression is not a
    /// NamedExpr.
    /// </summary>
    private ShearBranch()
    {
    }

    /// <summary>The line naming which resistance governs</summary>
    public abstract string Line { get; }

    /// <summary>The branch the concrete's own compression resistance decides (EN 1992-1-1 6.2.2 (6.4))</summary>
    /// <param name="Demand">The demand being compared.</param>
    /// <param name="V_Rdc">The resistance the concrete supplies.</param>
    public sealed record ConcreteCarries(SymbolDef Demand, CalcValue<Force> V_Rdc) : ShearBranch
    {
        /// <inheritdoc />
        public override string Line =>
            SharedShearCheckCopy.ConcreteCarriesTheShear(this.Demand, ((NamedExpr)this.V_Rdc.Expr).Symbol);
    }

    /// <summary>The branch the lines of links decide, under the strut angle rules of clause 6.2.3(2)</summary>
    /// <param name="Demand">The demand being compared.</param>
    /// <param name="V_Rdc">The resistance the links supply.</param>
    public sealed record LinksCarry(SymbolDef Demand, CalcValue<Force> V_Rdc) : ShearBranch
    {
        /// <inheritdoc />
        public override string Line =>
            SharedShearCheckCopy.LinksCarryTheShear(this.Demand, ((NamedExpr)this.V_Rdc.Expr).Symbol);
    }
}
