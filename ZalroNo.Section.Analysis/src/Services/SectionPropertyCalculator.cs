using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.Analysis.Services;

/// <summary>
/// All results are raw SI doubles (m², m³, m⁴), multiplied by the weight when a modulus in Pa is
/// used.
/// </summary>
public static class SectionPropertyCalculator
{
    /// <summary>
    /// Modular ratio first moment: ∑(A·n, A·n·y, A·n·x).
    /// </summary>
    public static (double EA, double EQ_y, double EQ_x) CalculateFirstMoments(
        IEnumerable<CPGeom> geometries,
        Func<CPGeom, double> modulusRatio)
    {
        double EA = 0, EQ_y = 0, EQ_x = 0;
        foreach (var geom in geometries)
        {
            var area = geom.Area.SquareMeters;
            var x = geom.Centroid.X.Meters;
            var y = geom.Centroid.Y.Meters;
            var E = modulusRatio(geom);

            EA += area * E;
            EQ_y += area * E * y;  // first moment about x
            EQ_x += area * E * x;  // first moment about y
        }
        return (EA, EQ_y, EQ_x);
    }

    /// <summary>
    /// Centroid location: the first argument and the second argument, each divided by EA.
    /// </summary>
    public static (Length xbar_x, Length xbar_y) CalculateCentroid(
        double EQ_y, double EQ_x, double EA)
    {
        // An empty or zero-weight set puts the centroid at the origin instead of dividing by zero.
        if (Math.Abs(EA) < 1e-30)
            return (Length.Zero, Length.Zero);

        var xbar_y = (EQ_y / EA).Meters();
        var xbar_x = (EQ_x / EA).Meters();
        // The first tuple element is the first argument over EA, whatever the element names say;
        // callers rely on position.
        return (xbar_y, xbar_x);
    }

    /// <summary>
    /// Global (modulus-weighted) section second moments about the origin.
    /// Meshed geometries use polygon boundary integrals; lumped geometries use the equivalent-diameter convention.
    /// </summary>
    public static (double EI_xx_g, double EI_yy_g, double EI_xy_g) CalculateGlobalSecondMoments(
        IEnumerable<CPGeom> geometries,
        Func<CPGeom, double> modulusRatio)
    {
        double EI_xx_g = 0, EI_yy_g = 0, EI_xy_g = 0;
        foreach (var geom in geometries)
        {
            var E = modulusRatio(geom);
            // Meshed geometries are integrated exactly over their polygon; everything else is
            // treated as a point bar.
            if (geom.Material.IsMeshed)
            {
                // Polygon boundary integrals (divergence theorem)
                var (ixx, iyy, ixy) = PolygonSecondMoments.AboutOrigin(geom.Polygon);
                EI_xx_g += E * ixx;
                EI_yy_g += E * iyy;
                EI_xy_g += E * ixy;
            }
            else
            {
                var (ixx_lumped, iyy_lumped, ixy_lumped) = CalculateLumpedSecondMoments(geom, E);
                EI_xx_g += ixx_lumped;
                EI_yy_g += iyy_lumped;
                EI_xy_g += ixy_lumped;
            }
        }
        return (EI_xx_g, EI_yy_g, EI_xy_g);
    }

    private static (double EI_xx, double EI_yy, double EI_xy) CalculateLumpedSecondMoments(CPGeom geom, double E)
    {
        var area = geom.Area.SquareMeters;
        // The bar's own term is that of a circle of diameter de. Example: de = 0.02 m gives
        // π·0.02⁴/64 ≈ 7.85e-9 m⁴.
        var de = EquivalentDiameter.Of(geom.Area).Meters;
        var x = geom.Centroid.X.Meters;
        var y = geom.Centroid.Y.Meters;

        // Own second moment of the equivalent circle.
        var I_dia_moments = Math.PI * Math.Pow(de, 4) / 64;
        // Transfer terms: y²·A for I_xx, x²·A for I_yy, xy·A for I_xy
        var transInertia_yy = area * y * y;
        var transInertia_xx = area * x * x;
        var transProduct_xy = area * x * y;
        var EI_xx = E * (I_dia_moments + transInertia_yy);
        var EI_yy = E * (I_dia_moments + transInertia_xx);
        // A circle has no own product moment, so only the transfer term enters I_xy.
        var EI_xy = E * transProduct_xy;

        return (EI_xx, EI_yy, EI_xy);
    }

    /// <summary>
    /// Parallel-axis transfer from origin to centroid: EI_c = EI_o − EQ²/EA.
    /// </summary>
    public static (double EI_xx_c, double EI_yy_c, double EI_xy_c) TransferToCentroidal(
        double EI_xx_g, double EI_yy_g, double EI_xy_g,
        double EQ_x, double EQ_y, double EA)
    {
        // With no weighted area there is no centroid, so the origin moments are returned
        // unchanged.
        if (Math.Abs(EA) < 1e-30)
            return (EI_xx_g, EI_yy_g, EI_xy_g);

        // The EQ_x parameter is squared against I_xx, so it must carry Σ(A·n·y), the EQ_y output
        // of CalculateFirstMoments.
        var EI_xx_c = EI_xx_g - EQ_x * EQ_x / EA;
        var EI_yy_c = EI_yy_g - EQ_y * EQ_y / EA;
        var EI_xy_c = EI_xy_g - EQ_x * EQ_y / EA;

        return (EI_xx_c, EI_yy_c, EI_xy_c);
    }

    /// <summary>
    /// Principal moments and angle via Mohr's circle.
    /// I1 = (I_xx+I_yy)/2 + R, I2 = (I_xx+I_yy)/2 - R, θ = atan2(I_xx_c - I1, I_xy).
    /// Uses relative tolerance (1e-12) for machine-precision edge cases.
    /// </summary>
    public static (double I1, double I2, Angle theta) CalculatePrincipalMoments(
        double EI_xx_c, double EI_yy_c, double EI_xy_c)
    {
        var R = Math.Sqrt(Math.Pow((EI_xx_c - EI_yy_c) / 2, 2) + Math.Pow(EI_xy_c, 2));
        var EI_1 = (EI_xx_c + EI_yy_c) / 2 + R;
        var EI_2 = (EI_xx_c + EI_yy_c) / 2 - R;
        // When I_xx is already the major moment, the angle is zero. Example: I_xx = 4, I_yy = 2,
        // I_xy = 1 gives R ≈ 1.414, I1 ≈ 4.414 and θ = atan2(−0.414, 1) ≈ −0.393 rad.
        var theta = Math.Abs(EI_xx_c - EI_1) < 1e-12 * EI_1
            ? Angle.Zero
            : Math.Atan2(EI_xx_c - EI_1, EI_xy_c).Radians();
        return (EI_1, EI_2, theta);
    }

    /// <summary>
    /// Rotated second moment at angle θ: I(θ) = I_yy_c·sin²θ + I_xx_c·cos²θ − 2·I_xy_c·sinθ·cosθ.
    /// </summary>
    public static double CalculateRotatedSecondMoment(
        double EI_xx_c, double EI_yy_c, double EI_xy_c, Angle theta) =>
        EI_yy_c * Math.Pow(Math.Sin(theta.Radians), 2) +
        EI_xx_c * Math.Pow(Math.Cos(theta.Radians), 2) -
        2 * EI_xy_c * Math.Sin(theta.Radians) * Math.Cos(theta.Radians);

    /// <summary>Geometric first moments (n = 1).</summary>
    public static (double EA, double EQ_y, double EQ_x) CalculateGeometricFirstMoments(
        IEnumerable<CPGeom> geometries) =>
        CalculateFirstMoments(geometries, _ => 1.0);

    /// <summary>First moments weighted by the actual material moduli.</summary>
    public static (double EA, double EQ_y, double EQ_x) CalculateElasticFirstMoments(
        IEnumerable<CPGeom> geometries) =>
        CalculateFirstMoments(geometries, g => g.Material.ElasticModulus.Pascals);

    /// <summary>Geometric global second moments (n = 1).</summary>
    public static (double EI_xx_g, double EI_yy_g, double EI_xy_g) CalculateGeometricGlobalSecondMoments(
        IEnumerable<CPGeom> geometries) =>
        CalculateGlobalSecondMoments(geometries, _ => 1.0);

    /// <summary>Global second moments weighted by the actual material moduli.</summary>
    public static (double EI_xx_g, double EI_yy_g, double EI_xy_g) CalculateElasticGlobalSecondMoments(
        IEnumerable<CPGeom> geometries) =>
        CalculateGlobalSecondMoments(geometries, g => g.Material.ElasticModulus.Pascals);
}
