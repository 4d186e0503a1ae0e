using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The leaves a certificate proves but its <see cref="Var"/>s do not carry:
/// the default coefficient (<c>= 1.00</c> at each step) and the neutral axis depth
/// (set by <c>FindNeutralAxis</c>). The two mix within one chain — <c>k_c</c> has a Φ and no <c>x</c>,
/// while <c>f_c,eff</c> has both — so the chain is built per leaf rather than
/// from a single default-and-setter pair. Flows with the rate, which is
/// what keeps the proven value equal to the substituted one.
/// </summary>
/// <param name="Phi">The default coefficient leaf, or <c>null</c> when the chain has none.</param>
/// <param name="X">The neutral axis depth leaf, or <c>null</c> when the chain has none.</param>
public readonly record struct ChainLeaves(Expr? Phi, Var? X) {
    /// <summary>
    /// A chain with no leaves at all — every fallback certificate's, which prove
    /// none of the rule's internal steps.
    /// </summary>
    public static ChainLeaves None => new(Phi: null, X: null);
}
