using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// EC2 (2004) §3.1.7 concrete ULS stress block shape — fck-scaled λ / η /
/// ζ reduction factors, and the §3.1.7(3)P narrowing reduction that applies
/// when bar rows make the stress block overlap tension reinforcement.
/// Shape-level constants only; compressive stress / E_cd / fTd live in
/// <c>ConcreteMode</c>.
/// </summary>
public static class Ec2_2004StressBlock
{
    /// <summary>
    /// §3.1.7(3)P narrowing reduction applied when bar rows sit inside the
    /// shortened stress block. 0.10 mandated by EC2 §3.1.7(3)P.
    /// </summary>
    public const double NarrowingZoneReduction = 0.10;

    /// <summary>
    /// EC2 §3.1.7(3) Table 3.1 λ — height ratio of the stress block. 0.8 for
    /// fck ≤ 50 MPa, linear down to 0.7 at fck = 90 MPa.
    /// </summary>
    public static double Lambda(double fck_MPa) =>
        fck_MPa <= 50.0 ? 0.8 : Math.Max(0.7, 0.8 - (fck_MPa - 50.0) / 400.0);

    /// <summary>
    /// EC2 §3.1.7(3) Table 3.1 η — strength ratio of the stress block. 1.0 for
    /// fck ≤ 50 MPa, linear down to 0.7 at fck = 90 MPa.
    /// </summary>
    public static double Eta(double fck_MPa) =>
        fck_MPa <= 50.0 ? 1.0 : Math.Max(0.7, 1.0 - (fck_MPa - 50.0) / 200.0);

    /// <summary>
    /// EC2 §3.1.6(1)P long-term compression factor α_cc — the fixed
    /// reduction that scales f_ck to f_cd:
    /// <c>f_cd = α_cc × f_ck / γ_c</c>.
    /// Returned as a literal <see cref="Expr"/> so the rendered formula
    /// carries the reduction factor before any value is substituted.
    /// Paired with the §3.1.6(1)P citation suffix for the rendered design step.
    /// </summary>
    public static (Expr Expr, string Clause) FcdReduction(double alpha_cc) =>
        (Expr.Var("α_cc", alpha_cc) with { Label = "long-term compression factor" },
         ClauseCitation.Reference("3.1.6(1)P"));

    /// <summary>
    /// <c>f_cd = α_cc × f_ck / γ_c</c> — design compressive strength. Named
    /// factory so callers don't have to wire the reduction + division shape
    /// at each site.
    /// </summary>
    public static DesignCompressiveStrength Fcd(
        UnitsNet.Pressure f_ck, double alpha_cc, double gamma_c)
    {
        // The clause from FcdReduction is passed through so the rendered step cites §3.1.6(1)P
        // beside its formula.
        var (reduction, clause) = FcdReduction(alpha_cc);
        return DesignCompressiveStrength.Of(reduction, clause, f_ck, gamma_c);
    }

    /// <summary>
    /// EC2 §3.1.7(3) Table 3.1 εC2 — compressive strain for the shortened
    /// block, as a dimensionless ratio (permille / 1000).
    /// </summary>
    public static double EpsilonC2(double fck_MPa) =>
        GradeAt(fck_MPa).EpsilonC2_Permille.Value / 1000.0;

    /// <summary>
    /// EC2 §3.1.7(3) Table 3.1 εCu2 — ultimate strain for the shortened block,
    /// as a dimensionless ratio.
    /// </summary>
    public static double EpsilonCu2(double fck_MPa) =>
        GradeAt(fck_MPa).EpsilonCu2_Permille.Value / 1000.0;

    /// <summary>
    /// EC2 §3.1.7(3) Table 3.1 n — short-of-ultimate exponent.
    /// </summary>
    public static double NParabolic(double fck_MPa) =>
        GradeAt(fck_MPa).NParabolic.Value;

    // Lookup pivots on f_ck alone. f_cd / f_ctm don't affect any coefficient —
    // γ_c and long-term duration only rescale f_cd via §3.1.6(1)P's α_cc.
    private static ConcreteGrade GradeAt(double fck_MPa) =>
        StandardMaterials.Concrete.GradeFor(UnitsNet.Pressure.FromMegapascals(fck_MPa));

    /// <summary>
    /// Returned as the base type, so callers reach the fields by pattern match. Example at fck = 60
    /// MPa: λ = 0.8 − 10/400 = 0.775, η = 1 − 10/200 = 0.95, and the narrowing reduction stays at
    /// 0.10.
    /// </summary>
    public static ConcreteUlsBlock Rectangular(double fck_MPa) => new ConcreteUlsBlock.Rectangular(
        Lambda(fck_MPa), Eta(fck_MPa), NarrowingZoneReduction, ParabolaRectangle(fck_MPa));

    /// <summary>
    /// Each coefficient repeats the grade lookup for the same fck. Strains arrive as ratios (3.5‰
    /// becomes 0.0035). Alpha and Beta depend only on strain ratios, so this scaling leaves them
    /// unchanged.
    /// </summary>
    public static ConcreteUlsBlock.ParabolaRectangle ParabolaRectangle(double fck_MPa) =>
        new ConcreteUlsBlock.ParabolaRectangle(
            EpsilonC2(fck_MPa), EpsilonCu2(fck_MPa), NParabolic(fck_MPa));
}
