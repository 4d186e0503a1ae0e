/*
 * Helpers for the strut angle: finding which clause capped a cot θ step, reading the annex's
 * flattest limit, and making shear and torsion agree.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Expressions;
using static StrutAngleRange;

public static class StrutAngleCap
{
    public const string Clause = "NA.6.2.3(2)";

    public const string ShearClause2023 = "EC2 8.2.3(4)";

    public const string TorsionClause2023 = "EC2 8.3.4(4)";

    /// <summary>
    /// Returns the clause only for a step with a clamped inner value citing one of the three
    /// clauses above; anything else gives null.
    /// </summary>
    public static string? ClauseThatCapped(Expr cotTheta) => cotTheta switch
    {
        StepExpr { ClampInner: not null, EurocodeRef: Clause or ShearClause2023 or TorsionClause2023 } step => step.EurocodeRef,
        _ => null,
    };
}

public static class AnnexStrutAngle
{
    /// <summary>
    /// Prestressed members take the annex's separate prestressed limit.
    /// </summary>
    public static double Flattest(IEurocode2NationalAnnex nationalAnnex, bool prestressed) =>
        prestressed ? nationalAnnex.CotThetaMaxPrestressed : nationalAnnex.CotThetaMax;
}

public static class OneStrutAngle
{
    const double Tolerance = 1.0e-6;

    public static void RefuseMismatch(double shearCotTheta, double torsionCotTheta)
    {
        // Differences up to 1e-6 pass, so 2.5 and 2.5000005 agree while 2.5 and 2.4 throw.
        if (System.Math.Abs(shearCotTheta - torsionCotTheta) > Tolerance)
        {
            throw new System.ArgumentException(
                $"Shear (cot θ = {shearCotTheta}) and torsion (cot θ = {torsionCotTheta}) "
                + "must share one strut angle (EC2 6.3.2(2)).");
        }
    }
}
