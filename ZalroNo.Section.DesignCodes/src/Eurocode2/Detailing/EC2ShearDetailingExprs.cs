using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Expressions;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// Each step carries the clause it comes from. Where an input can take two forms, Match gives the
/// EC2 clause for one and the national annex clause for the other. The slab steps have fixed
/// factors and take no limits. The naming-qualified overloads exist so that links in different
/// shear planes get distinct step names.
/// </summary>
public static class EC2ShearDetailingExprs
{
    // EC2 9.2.2(5): ρ_w,min = c · √f_ck / f_yk, where c is the minimum shear
    // reinforcement coefficient (NA.9.2.2(5)).
    public static StepExpr MinimumShearReinforcementRatio(
        MinimumShearReinforcementCoefficient coefficient,
        Var f_ck, Var f_yk) =>
        Step("ρ_w,min",
            new Const(coefficient.Value) * Sqrt(f_ck) / f_yk,
            "Minimum shear reinforcement ratio",
            UnitConversion.Dimensionless) with
        {
            EurocodeRef = coefficient.Match(
                _ => "EC2 9.2.2(5)",
                _ => "NA.9.2.2(5)")
        };

    // EC2 9.3.2(2): minimum shear reinforcement ratio in slabs; same formula as 9.2.2(5).
    public static StepExpr MinimumSlabShearReinforcementRatio(
        MinimumShearReinforcementCoefficient coefficient,
        Var f_ck, Var f_yk) =>
        MinimumShearReinforcementRatio(coefficient, f_ck, f_yk) with
        {
            EurocodeRef = coefficient.Match(
                _ => "EC2 9.3.2(2)",
                _ => "NA.9.2.2(5) via EC2 9.3.2(2)")
        };

    // EC2 9.2.2(6): s_l,max = factor · depth; the national annex may take the depth as the
    // distance between the bar centroids (NA.9.2.2(6)).
    public static StepExpr MaxBeamStirrupSpacing(
        BeamLinkSpacingLimits limits, Expr depth)
        => MaxBeamStirrupSpacing(limits, depth, LinkPlaneNaming.Bare);

    // The naming-qualified overload, so links in different shear planes get distinct keys.
    internal static StepExpr MaxBeamStirrupSpacing(
        BeamLinkSpacingLimits limits, Expr depth, LinkPlaneNaming naming) =>
        Step(naming.Of("s_l,max"), Times(limits.LongitudinalFactor, depth),
            naming.Described("Maximum stirrup spacing"), UnitConversion.Millimeters) with
        {
            EurocodeRef = limits.Match(
                _ => "EC2 9.2.2(6)",
                _ => "NA.9.2.2(6)")
        };

    // EC2 9.3.2(4): slabs take one factor and no cap — s_l,max = 0.75·d.
    public static StepExpr MaxSlabLinkSpacing(Var d) =>
        Step("s_l,max", new Const(0.75) * d, "Maximum link spacing", UnitConversion.Millimeters) with
        {
            EurocodeRef = "EC2 9.3.2(4)"
        };

    // EC2 9.2.2(8): s_t,max = min(t_transverse · h, cap); the cap is the NA's.
    public static StepExpr MaxTransverseLegSpacing(
        BeamLinkSpacingLimits limits, Expr depth)
        => MaxTransverseLegSpacing(limits, depth, LinkPlaneNaming.Bare);

    /// <summary>
    /// The lower bound is null, so the product is only capped from above. With a factor of 0.75, a
    /// depth of 900 mm and a cap of 600 mm, 675 mm becomes 600 mm. At a depth of 600 mm, 450 mm
    /// stands. A factor of 1 drops out through Times, so the step shows the depth alone.
    /// </summary>
    internal static StepExpr MaxTransverseLegSpacing(
        BeamLinkSpacingLimits limits, Expr depth, LinkPlaneNaming naming) =>
        Step(naming.Of("s_t,max"),
            Clamp(Times(limits.TransverseFactor, depth),
                null,
                new Const(limits.TransverseCap.Millimeters)),
            naming.Described("Maximum transverse leg spacing"),
            UnitConversion.Millimeters) with
        {
            EurocodeRef = limits.Match(
                _ => "EC2 9.2.2(8)",
                _ => "NA.9.2.2(8)")
        };

    // NA.9.2.2(6): h' = d − d₂, the distance between the tension and compression bar centroids.
    internal static StepExpr ReinforcementCentroidDistance(
        Var d, Var d_2, LinkPlaneNaming naming) =>
        Step(naming.Of("h'"), d - d_2,
            naming.Described(
                "Distance between the tension and compression bar centroids, bars split at the elastic centroid"),
            UnitConversion.Millimeters) with
        { EurocodeRef = "NA.9.2.2(6)" };

    // A factor of 1 is left out, so the step reads as the depth alone.
    private static Expr Times(double factor, Expr depth)
        => factor == 1.0 ? depth : new Const(factor) * depth;

    // EC2 9.3.2(5): slabs take one factor and no cap — s_t,max = 1.5·d.
    public static StepExpr MaxSlabTransverseSpacing(Var d) =>
        Step("s_t,max", new Const(1.5) * d, "Maximum transverse link spacing", UnitConversion.Millimeters) with
        {
            EurocodeRef = "EC2 9.3.2(5)"
        };

    // EC2 9.3.2(1): h_min = 200 mm, the minimum slab depth with shear reinforcement.
    public static StepExpr MinimumSlabDepthWithShearReinforcement { get; } =
        Step("h_min", new Const(200.0), "Minimum slab depth with shear reinforcement",
            UnitConversion.Millimeters) with
        {
            EurocodeRef = "EC2 9.3.2(1)"
        };
}
