using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

/// <summary>
/// The CIRIA bond coefficient k<sub>1</sub> for restraint cracking, chosen from the section's thickness and cover.
/// </summary>
public static class CiriaBondFactor
{
    /// <summary>
    /// k<sub>1</sub> for full bond.
    /// </summary>
    public const double FullBond = 0.8;

    /// <summary>
    /// k<sub>1</sub> for poor early-age bond, used when <c>h &gt; 300 mm and cover ≤ 50 mm</c>.
    /// </summary>
    public const double PoorEarlyAgeBond = 1.14;

    /// <summary>
    /// 1.14 above 300 mm deep at 50 mm or less of cover, else 0.8.
    /// </summary>
    public static double EarlyAge(double h_mm, double cover_mm) => h_mm > 300 && cover_mm <= 50 ? PoorEarlyAgeBond : FullBond;

    /// <summary>
    /// k<sub>1</sub> for long-term cracking: full bond unless the section cracked at early age, in which case the early-age rule applies.
    /// </summary>
    public static double LongTerm(EarlyAgeCrackingOutcome earlyAgeOutcome, double h_mm, double cover_mm) => earlyAgeOutcome switch
    {
        EarlyAgeCrackingOutcome.Uncracked => FullBond,
        EarlyAgeCrackingOutcome.Cracked => EarlyAge(h_mm, cover_mm)
    };

    /// <summary>
    /// The k<sub>1</sub> leaf for a calculation, annotated as set by thickness and cover rather than by the bar surface.
    /// </summary>
    public static Var K1Leaf(double k1, BondCondition bond) => Expr.Var("k_1", k1) with
    {
        Label = "bond coefficient",
        Annotation = $"C766 $k_1$: thickness/cover (§3.5.2), not from bar surface." + DisregardedSurfaceNote(bond)
    };

    /// <summary>
    /// Ribbed bars add nothing, so the annotation ends at the §3.5.2 sentence. Every other note
    /// starts with a space because it is appended straight after that sentence. Neither switch has
    /// a default arm, so an unlisted surface or profiled source throws a SwitchExpressionException
    /// rather than giving an empty note.
    /// </summary>
    private static string DisregardedSurfaceNote(BondCondition bond) => bond.Surface switch
    {
        BondType.HighBond => "",
        BondType.Plain => " These bars are plain and ignored here; EN 1992-3 applies the grade.",
        BondType.Profiled => bond.ProfiledSource switch
        {
            ProfiledBarBondSource.Bbk04 => " These bars are profiled and ignored here; EN 1992-3 applies the grade.",
            ProfiledBarBondSource.En1992 => " These bars are profiled, read as effectively plain, and ignored here; EN 1992-3 applies the grade."
        }
    };
}
