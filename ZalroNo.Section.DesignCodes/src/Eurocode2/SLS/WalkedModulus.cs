/*
 * Pairs a concrete modulus with its modular-ratio symbol and label, created only through the two
 * factories.
 */
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

internal sealed record WalkedModulus
{
    private WalkedModulus ( Expr concrete, SymbolDef barRatio, string ratioDescription )
    {
        Concrete = concrete;
        BarRatio = barRatio;
        RatioDescription = ratioDescription;
    }

    internal Expr Concrete { get; }
    internal SymbolDef BarRatio { get; }
    internal string RatioDescription { get; }
    /// <summary>
    /// Uses the modulus at loading directly, with plain α_e symbol.
    /// </summary>
    public static WalkedModulus AtLoading ( Var modulus )
       => new(modulus, SymbolDef.Natural("α_e"), "Modular ratio");

    /// <summary>
    /// Long-term case: the string is implicitly converted to SymbolDef.
    /// </summary>
    public static WalkedModulus Of ( ConcreteStiffness.LongTerm stiffness )
        => new(stiffness.EffectiveModulus.Expr,
               @"\alpha_{\mathrm{eff}}",
               "Effective modular ratio");
}
