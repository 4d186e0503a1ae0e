using ZalroNo.Section.Analysis.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The strain plane an ultimate flexure analysis solves at one neutral axis — its orientation, neutral-axis
/// depth, extreme-fibre strain and curvature — together with the limiting <see cref="UltimatePivot">pivot</see>
/// it was built from.
/// </summary>
/// <remarks>
/// The only way to build one is a static factory naming its pivot, so a strain plane without a pivot
/// cannot exist. <see cref="ConcreteGoverns"/> is <c>true</c> exactly when the pivot is
/// <see cref="UltimatePivot.ConcreteCrushing"/>.
/// </remarks>
public sealed class UltimateStrainPlane
{
    //initialise cosine and sine for speed
    public readonly double CosTheta;
    public readonly double SinTheta;

    //set V of N.A. for speed
    public readonly double PointNA_V;
    /// <summary>
    /// A positive infinity here marks a uniform plane, and StrainAt checks for it before doing any
    /// geometric evaluation.
    /// </summary>
    public readonly double DepthNA_Meters;

    /// <summary>
    /// The fibre strain at the extreme fibre the plane was fitted to — the concrete's ultimate strain at a
    /// concrete-crushing plane, otherwise the strain implied by the governing pivot.
    /// </summary>
    public readonly double ExtremeFibreStrain;

    /// <summary>The plane's curvature (1/m) — <c>0</c> for an infinite-depth plane.</summary>
    public readonly double Curvature;

    public readonly double CentroidX_Meters;
    public readonly double CentroidY_Meters;

    /// <summary>
    /// The limiting pivot this plane was built from.
    /// </summary>
    public readonly UltimatePivot Pivot;

    /// <summary>
    /// This constructor is private, so the extreme-fibre strain, curvature and pivot always come
    /// from one factory's computation from the same inputs.
    /// </summary>
    private UltimateStrainPlane(Point point_NA, Length depth_NA, Angle theta, Point centroid,
                                double extremeFibreStrain, double curvature, UltimatePivot pivot)
    {
        // Cosine and sine are computed once per plane, so each strain evaluation reuses them
        // instead of recomputing them.
        CosTheta = Math.Cos(theta.Radians);
        SinTheta = Math.Sin(theta.Radians);
        DepthNA_Meters = depth_NA.Meters;
        ExtremeFibreStrain = extremeFibreStrain;
        Curvature = curvature;
        CentroidX_Meters = centroid.X.Meters;
        CentroidY_Meters = centroid.Y.Meters;
        Pivot = pivot;
        //The N.A. point's V-coordinate, Y·cosθ − X·sinθ.
        PointNA_V = point_NA.Y.Meters * CosTheta - point_NA.X.Meters * SinTheta;
    }

    /// <summary>
    /// <b>Concrete crushes first</b>: the extreme fibre sits at the concrete's ultimate strain and the
    /// curvature is that strain over the neutral-axis depth.
    /// </summary>
    public static UltimateStrainPlane AtConcreteCrushing(Point point_NA, Length depth_NA,
        Angle theta, double concreteUltimateStrain, Point centroid) =>
        new(point_NA, depth_NA, theta, centroid,
            concreteUltimateStrain, concreteUltimateStrain / depth_NA.Meters,
            UltimatePivot.ConcreteCrushing.Instance);

    /// <summary>
    /// The plane pinned so the strain is exactly <paramref name="pivotStrain"/> at the depth
    /// <paramref name="pivotDepth"/>. For an infinitely deep neutral axis the extreme-fibre strain is the
    /// pivot strain itself.
    /// </summary>
    internal static UltimateStrainPlane AtCompressionPivot(Point point_NA, Length depth_NA,
        Angle theta, double pivotStrain, double pivotDepth, Point centroid)
    {
        double depth = depth_NA.Meters;
        // Strain falls linearly to zero at the neutral axis, so dividing the pivot strain by the
        // pivot's distance from the axis gives the curvature. For example, a pivot strain of 0.002
        // at 0.1 m with the axis at 0.5 m gives 0.002 / 0.4 = 0.005 per m. An infinite depth gives
        // a curvature of 0.
        double curvature = pivotStrain / (depth - pivotDepth);
        // An infinite depth would make curvature × depth equal to 0 × ∞, which is NaN. In that
        // case the uniform pivot strain is used as the extreme-fibre strain. Otherwise, with the
        // example numbers, this is 0.005 × 0.5 = 0.0025.
        double extemeFibreStrain = double.IsPositiveInfinity(depth) ? pivotStrain : curvature * depth;
        return new(point_NA, depth_NA, theta, centroid, extemeFibreStrain, curvature,
            new UltimatePivot.FullyCompressed(pivotStrain, pivotDepth, extemeFibreStrain));
    }

    /// <summary>
    /// The <b>reinforcement-strain-limited</b> plane: pinned so the reinforcement at
    /// <paramref name="pivotDepth"/> reaches the strain limit of <paramref name="branch"/>; see
    /// <see cref="UltimatePivot.ReinforcementStrainLimit"/>.
    /// </summary>
    internal static UltimateStrainPlane AtReinforcementStrainLimit(Point point_NA, Length depth_NA,
        Angle theta, InclinedTopBranch branch, Length pivotDepth, Point centroid)
    {
        // The bar sits beyond the neutral axis, so the pivot depth minus the axis depth is
        // positive. For example, a limit of 0.01 at 0.45 m with the axis at 0.09 m gives 0.01 /
        // 0.36 ≈ 0.0278 per m.
        double curvature = branch.StrainLimit / (pivotDepth.Meters - depth_NA.Meters);
        // The extreme-fibre strain follows from the same line: with the example numbers, 0.0278 ×
        // 0.09 ≈ 0.0025.
        double extemeFibreStrain = curvature * depth_NA.Meters;
        return new(point_NA, depth_NA, theta, centroid, extemeFibreStrain, curvature,
            new UltimatePivot.ReinforcementStrainLimit(branch, pivotDepth, extemeFibreStrain));
    }

    /// <summary>
    /// <c>true</c> iff this plane is the concrete-crushing plane. Derived from the
    /// <see cref="Pivot">pivot</see> itself, so the two can never disagree.
    /// </summary>
    public bool ConcreteGoverns => Pivot is UltimatePivot.ConcreteCrushing;

    /// <summary>
    /// The fibre strain at a local point. An infinitely deep plane has the extreme-fibre strain everywhere.
    /// </summary>
    public double StrainAt(double x_meters, double y_meters) => double.IsPositiveInfinity(DepthNA_Meters)
        ? ExtremeFibreStrain
        : SectionUtils.GetUltimateStrain(x_meters, y_meters, this);
}
