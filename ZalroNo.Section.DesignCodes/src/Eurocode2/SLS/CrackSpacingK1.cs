using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// EC2 Eq. 7.11's bond-property coefficient <i>k₁</i> as a leaf built from the bond condition,
/// the member's height and its cover.
/// </summary>
public sealed class CrackSpacingK1
{
    /// <summary>
    /// Arguments in order: the bond condition, the member height in mm and the cover in mm.
    /// </summary>
    readonly Func<BondCondition, double, double, Var> _leaf;

    /// <summary>The CIRIA reading's <b>long-term</b> <i>k₁</i>, at its <paramref
    /// name="earlyAgeOutcome"/> verdict.</summary>
    public static CrackSpacingK1 CiriaLongTerm(EarlyAgeCrackingOutcome earlyAgeOutcome) => new(
        (bond, h_mm, cover_mm) =>
            CiriaBondFactor.K1Leaf(
                CiriaBondFactor.LongTerm(earlyAgeOutcome, h_mm, cover_mm),
                bond));

    /// <summary>
    /// Private, so the static members here are the only k₁ sources.
    /// </summary>
    CrackSpacingK1(Func<BondCondition, double, double, Var> leaf) => _leaf = leaf;

    /// <summary>
    /// The <i>k₁</i> leaf at the member's height and the section's cover.
    /// </summary>
    internal Var Leaf(BondCondition bond, double h_mm, double cover_mm) =>
        _leaf(bond, h_mm, cover_mm);

    /// <summary>The bar surface's EC2 <i>k₁</i>, independent of height and cover.</summary>
    public static readonly CrackSpacingK1 BarSurface = new((bond, _, _) => CrackSpacingExprs.K1Leaf(bond));

    /// <summary>The CIRIA reading's <b>early-age</b> <i>k₁</i>.</summary>
    public static readonly CrackSpacingK1 CiriaEarlyAge = new((bond, h_mm, cover_mm) =>
        CiriaBondFactor.K1Leaf(CiriaBondFactor.EarlyAge(h_mm, cover_mm), bond));
}
