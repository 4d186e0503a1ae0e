/*
 * Builds a linear strain plane in a frame rotated by theta. Each point is projected onto two local
 * axes, and its strain is the reference strain plus each curvature times the point's offset from
 * the reference point along the matching axis. All values are fixed at construction, so one
 * instance serves every StrainAt query in a solve.
 */
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Precomputed shared data for one moment-curvature solve: the rotated local frame, the
/// curvatures, the reference strain and the reference constants of the strain plane.
/// </summary>
public readonly struct MomentCurvatureContext
{
    public readonly double CosTheta;
    public readonly double SinTheta;
    public readonly double Kappa;
    public readonly double EpsR;
    public readonly double KappaAcrossTheta;
    public readonly double VRef;
    public readonly double WRef;
    public readonly double CentroidX_Meters;
    public readonly double CentroidY_Meters;
    public readonly bool ConcreteCarriesTensionUpToFctm;

    public MomentCurvatureContext(
        double kappa,
        double epsR,
        double kappaAcrossTheta,
        UnitsNet.Angle theta,
        Point referencePoint,
        Point centroid,
        bool concreteCarriesTensionUpToFctm)
    {
        CosTheta = Math.Cos(theta.Radians);
        SinTheta = Math.Sin(theta.Radians);
        Kappa = kappa;
        EpsR = epsR;
        KappaAcrossTheta = kappaAcrossTheta;
        // These are the reference point's projections onto both local axes. Subtracting them makes
        // the strain at the reference point equal EpsR.
        VRef = referencePoint.Y.Meters * CosTheta - referencePoint.X.Meters * SinTheta;
        WRef = LocalCoordinateAcrossTheta(referencePoint.X.Meters, referencePoint.Y.Meters);
        CentroidX_Meters = centroid.X.Meters;
        CentroidY_Meters = centroid.Y.Meters;
        ConcreteCarriesTensionUpToFctm = concreteCarriesTensionUpToFctm;
    }

    public double StrainAt(double x_meters, double y_meters)
    {
        var v = y_meters * CosTheta - x_meters * SinTheta;
        return EpsR + (v - VRef) * Kappa + StrainPerCurvatureAcrossTheta(x_meters, y_meters) * KappaAcrossTheta;
    }

    /// <summary>
    /// With theta zero the across-axis coordinate is -x, so a point 0.1 m right of the reference
    /// gives -0.1 per unit of across-theta curvature.
    /// </summary>
    public double StrainPerCurvatureAcrossTheta(double x_meters, double y_meters)
    {
        return LocalCoordinateAcrossTheta(x_meters, y_meters) - WRef;
    }

    private double LocalCoordinateAcrossTheta(double x_meters, double y_meters)
    {
        return -y_meters * SinTheta - x_meters * CosTheta;
    }
}
