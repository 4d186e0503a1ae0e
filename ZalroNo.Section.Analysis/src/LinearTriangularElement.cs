/*
 * Computes one triangular mesh element's contribution to section properties and section forces. It
 * covers elastic and geometric second moments by three-point Gauss quadrature, ultimate forces
 * under a strain plane, and moment-curvature forces with their tangent. The constructor captures
 * the vertex coordinates and signed area once, and every other method reads only those fields plus
 * its arguments. Where a stress law changes form inside the element, the triangle is clipped along
 * lines of constant strain, and each clipped polygon is fan-split into Gauss-integrated
 * sub-triangles. A rectangular stress block is instead integrated from the clipped polygon's exact
 * area and centroid.
 */
using ZalroNo.Section.Analysis.Extensions;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using TriangleNet.Geometry;
using TriangleNet.Topology;
using static ZalroNo.Section.Analysis.Extensions.SectionUtils;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;

namespace ZalroNo.Section.Analysis;

public class LinearTriangularElement
{
    /// <summary>
    /// Vertex coordinates copied from the mesh triangle, plus the signed area: positive when
    /// vertices 0, 1, 2 run counter-clockwise, negative when clockwise.
    /// </summary>
    private readonly double _x0, _y0, _x1, _y1, _x2, _y2, _area;

    public LinearTriangularElement(Triangle triangle, IMaterial material)
    {
        var v0 = triangle.GetVertex(0);
        var v1 = triangle.GetVertex(1);
        var v2 = triangle.GetVertex(2);
        _x0 = v0.X; _x1 = v1.X; _x2 = v2.X;
        _y0 = v0.Y; _y1 = v1.Y; _y2 = v2.Y;

        // Cross product of the two edges leaving vertex 0. For (0,0), (1,0), (0,1) it gives 1*1 -
        // 0*0 = 1, so _area = 0.5. Reversing the vertex order flips the sign, and the area-based
        // force sums below carry that sign.
        var twiceArea = (_x1 - _x0) * (_y2 - _y0) - (_x2 - _x0) * (_y1 - _y0);
        _area = 0.5 * twiceArea;

        Material = material;
    }

    // Vertex coordinates in metres.
    internal double X0 => _x0;
    internal double X1 => _x1;
    internal double X2 => _x2;
    internal double Y0 => _y0;
    internal double Y1 => _y1;
    internal double Y2 => _y2;

    public IMaterial Material { get; }

    /// <summary>
    /// Returns the signed area from the constructor, so it is negative for a clockwise triangle.
    /// </summary>
    public double CalculateArea() => _area;

    /// <summary>
    /// Maps each vertex through PointExtensions.ToLocal and returns the largest v coordinate of the
    /// three.
    /// </summary>
    public double MaxLocalV(double cosTheta, double sinTheta)
    {
        var (_, v0) = PointExtensions.ToLocal(_x0, _y0, cosTheta, sinTheta);
        var (_, v1) = PointExtensions.ToLocal(_x1, _y1, cosTheta, sinTheta);
        var (_, v2) = PointExtensions.ToLocal(_x2, _y2, cosTheta, sinTheta);
        return System.Math.Max(v0, System.Math.Max(v1, v2));
    }

    /// <summary>
    /// Elastic second moments about the coordinate origin: E*y², E*x² and E*x*y integrated over the
    /// element. At each Gauss point the shape vector dotted with row 1 of the coordinate matrix
    /// (the three y values) interpolates y, and dotted with row 0 interpolates x. Weight times
    /// Jacobian scales each sample, and Sum reduces the three per-point triples into the result.
    /// </summary>
    public (double EIu, double EIv, double EIuv) Get_EI()
    {
        var coordinates = CoordinateMatrix();
        return FE_Utils.ThreeGaussPoints
            .Select(gaussPoint =>
            {
                var (shape, jacobian) = FE_Utils.GetShapeFunction(coordinates, gaussPoint);
                var dynamicWeight = gaussPoint.Weight * jacobian;
                // E in Pascals with coordinates in metres gives results in N·m².
                var E = Material.ElasticModulus.Pascals;
                return (
                    E * dynamicWeight * (shape.DotProduct(coordinates.Row(1)).Pow(2)),
                    E * dynamicWeight * (shape.DotProduct(coordinates.Row(0)).Pow(2)),
                    E * dynamicWeight * shape.DotProduct(coordinates.Row(1)) * shape.DotProduct(coordinates.Row(0)));
            })
            .Sum();
    }

    /// <summary>
    /// Same integrals as Get_EI without the modulus, giving purely geometric second moments in m⁴
    /// about the coordinate origin.
    /// </summary>
    public (double Iu, double Iv, double Iuv) Get_I()
    {
        var coordinates = CoordinateMatrix();
        return FE_Utils.ThreeGaussPoints
            .Select(gaussPoint =>
            {
                var (shape, jacobian) = FE_Utils.GetShapeFunction(coordinates, gaussPoint);
                var dynamicWeight = gaussPoint.Weight * jacobian;
                return (
                    dynamicWeight * (shape.DotProduct(coordinates.Row(1)).Pow(2)),
                    dynamicWeight * (shape.DotProduct(coordinates.Row(0)).Pow(2)),
                    dynamicWeight * shape.DotProduct(coordinates.Row(1)) * shape.DotProduct(coordinates.Row(0)));
            })
            .Sum();
    }

    /// <summary>
    /// Row 0 holds the three x values and row 1 the three y values, in vertex order 0, 1, 2; Get_EI
    /// and Get_I depend on this row layout.
    /// </summary>
    private Matrix<double> CoordinateMatrix() =>
        Matrix<double>.Build.DenseOfArray(new[,] { { _x0, _x1, _x2 }, { _y0, _y1, _y2 } });

    /// <summary>
    /// Section forces this element carries under the ultimate strain plane. Concrete elements
    /// take the context's law built from their ultimate profile. A rectangular stress block takes
    /// the optimised path unless the neutral axis depth is infinite.
    /// </summary>
    public SectionForces CalculateUltimateActions(UltimateAnalysisContext ctx)
    {
        // Concrete does not use its own StressStrainProfile here; it takes the law the context
        // builds from its ultimate profile. Other materials use their profile unchanged.
        var local = Material is Concrete concreteM ? ctx.ConcreteLaw(concreteM.UltimateStressStrainProfile)
                                                   : Material.StressStrainProfile;

        // An infinite depth sends even a rectangular block to full quadrature, so the plateau
        // clipping only runs with a finite depth.
        if (double.IsPositiveInfinity(ctx.Plane.DepthNA_Meters)) // no finite neutral axis
            return CalculateUltimateActionsFullQuadrature(ctx.Plane, local);

        return local is RectangularStressBlock rectangularStressBlock
            ? CalculateUltimateActionsOptimized(ctx.Plane, rectangularStressBlock)
            : CalculateUltimateActionsFullQuadrature(ctx.Plane, local);
    }

    /// <summary>
    /// Starts from an empty accumulator, so the result is this element's share alone.
    /// AddStressBlockActions can also be handed an accumulator that already holds other elements'
    /// sums.
    /// </summary>
    private SectionForces CalculateUltimateActionsOptimized(UltimateStrainPlane plane, RectangularStressBlock stressBlock)
    {
        var sums = new SectionForceSumsInBaseUnits();
        AddStressBlockActions(plane, stressBlock.ThresholdStrain, stressBlock.PlateauStress.Pascals, ref sums);
        return sums.Forces;
    }

    /// <summary>
    /// Adds the element's plateau-stress contribution into the caller's accumulator.
    /// </summary>
    internal void AddStressBlockActions(UltimateStrainPlane plane, double threshold, double plateauStress_Pascals,
        ref SectionForceSumsInBaseUnits sums)
    {
        double s0 = GetUltimateStrain(_x0, _y0, plane);
        double s1 = GetUltimateStrain(_x1, _y1, plane);
        double s2 = GetUltimateStrain(_x2, _y2, plane);

        // A vertex counts as in the plateau when its strain is at or above the threshold; ClipEdge
        // uses the same >= split, so both agree on which side a vertex lies.
        bool vertex0InPlateau = s0 >= threshold;
        bool vertex1InPlateau = s1 >= threshold;
        bool vertex2InPlateau = s2 >= threshold;

        // Fast path: whole element in plateau.
        if (vertex0InPlateau && vertex1InPlateau && vertex2InPlateau)
        {
            // The plane's centroid is passed only as the moment reference; AddConstantStressForces
            // computes the element centroid itself.
            AddConstantStressForces(plateauStress_Pascals, plane.CentroidX_Meters, plane.CentroidY_Meters, ref sums);
            return;
        }

        // Fast path: whole element below threshold.
        if (!vertex0InPlateau && !vertex1InPlateau && !vertex2InPlateau)
            return;

        // Crossing case: clip triangle to the strain threshold and integrate exactly.
        AddClippedPlateau(plateauStress_Pascals, threshold, s0, s1, s2, plane, ref sums);
    }

    /// <summary>
    /// Builds the part of the triangle at or above the threshold by walking its three edges, then
    /// applies the constant plateau stress over it as one force at the polygon's centroid. A
    /// straight cut leaves at most four points (two kept vertices plus two crossings), which fits
    /// the spans. Example: vertices (0,0), (2,0), (0,2) with strain equal to y and threshold 1 give
    /// the polygon (1,1), (0,2), (0,1).
    /// </summary>
    private void AddClippedPlateau(double plateauStress_Pascals, double threshold,
        double s0, double s1, double s2, UltimateStrainPlane plane, ref SectionForceSumsInBaseUnits sums)
    {
        Span<double> px = stackalloc double[4];
        Span<double> py = stackalloc double[4];
        int n = 0;
        ClipEdge(_x0, _y0, s0, _x1, _y1, s1, threshold, px, py, ref n);
        ClipEdge(_x1, _y1, s1, _x2, _y2, s2, threshold, px, py, ref n);
        ClipEdge(_x2, _y2, s2, _x0, _y0, s0, threshold, px, py, ref n);

        if (n < 3)
            return; // degenerate clip (sliver tangent to the threshold)

        // Polygon area and centroid via shoelace.
        double twiceArea = 0, mx = 0, my = 0;
        // Shoelace sums: twiceArea is twice the signed area, and mx and my are six times area
        // times each centroid coordinate. For the example polygon they come to 1, 1 and 4, so the
        // area is 0.5 and the centroid is (1/3, 4/3). Points keep the triangle's vertex order, so
        // the sign matches _area.
        for (int i = 0; i < n; i++)
        {
            int j = i + 1 == n ? 0 : i + 1;
            double cross = px[i] * py[j] - px[j] * py[i];
            twiceArea += cross;
            mx += (px[i] + px[j]) * cross;
            my += (py[i] + py[j]) * cross;
        }

        // Guards the centroid division, since a collinear clipped polygon has zero area.
        if (twiceArea == 0)
            return;

        double polygonArea = 0.5 * twiceArea;
        double centroidX = mx / (3 * twiceArea);
        double centroidY = my / (3 * twiceArea);

        // Force is plateau stress times polygon area, applied at the polygon centroid with the
        // plane's centroid as moment reference.
        sums.AddPointForce(plateauStress_Pascals * polygonArea, centroidX, centroidY, plane.CentroidX_Meters, plane.CentroidY_Meters);
    }

    /// <summary>Force = stress * area, applied at the element centroid.</summary>
    private void AddConstantStressForces(double stress_Pascals, double centroidX_Meters, double centroidY_Meters, ref SectionForceSumsInBaseUnits sums)
    {
        // Element centroid is the mean of the three vertices; the centroidX_Meters and
        // centroidY_Meters arguments are only passed through as the moment reference.
        double centroidX = (_x0 + _x1 + _x2) / 3;
        double centroidY = (_y0 + _y1 + _y2) / 3;

        sums.AddPointForce(stress_Pascals * _area, centroidX, centroidY, centroidX_Meters, centroidY_Meters);
    }

    /// <summary>
    /// Emits the start vertex when it is in the plateau, then the crossing point when the edge
    /// straddles the threshold. Called once per edge in turn, this lists the clipped polygon's
    /// points in the triangle's own order. A straddling edge has si != sj, so the divisor is
    /// non-zero and t falls in [0, 1].
    /// </summary>
    private static void ClipEdge(double xi, double yi, double si, double xj, double yj, double sj,
        double threshold, Span<double> px, Span<double> py, ref int n)
    {
        bool vi = si >= threshold;
        bool vj = sj >= threshold;

        if (vi)
        {
            px[n] = xi;
            py[n] = yi;
            n++;
        }

        if (vi == vj) return;

        double t = (threshold - si) / (sj - si);

        px[n] = xi + t * (xj - xi);
        py[n] = yi + t * (yj - yi);
        n++;
    }

    /// <summary>
    /// Full Gauss quadrature under the given law: the element is cut at the law's kink strains
    /// and each piece is integrated separately.
    /// </summary>
    private SectionForces CalculateUltimateActionsFullQuadrature(UltimateStrainPlane plane, StressStrainProfile law)
    {
        double s0 = plane.StrainAt(_x0, _y0);
        double s1 = plane.StrainAt(_x1, _y1);
        double s2 = plane.StrainAt(_x2, _y2);

        // Only the vertex strain range is needed to decide which kinks cut the element, because
        // the clipping interpolates strain linearly along edges.
        double strainLow = System.Math.Min(s0, System.Math.Min(s1, s2));
        double strainHigh = System.Math.Max(s0, System.Math.Max(s1, s2));

        var bounds = law.KinkStrains; // ascending

        // Skips kinks at or below the lowest vertex strain; the first remaining one is the lowest
        // that could cut the element.
        int firstInteriorBound = 0;
        while (firstInteriorBound < bounds.Count && bounds[firstInteriorBound] <= strainLow)
            firstInteriorBound++;

        // With no kink strictly between the lowest and highest vertex strains, the law has one
        // form over the whole element, so one Gauss triangle suffices.
        if (firstInteriorBound == bounds.Count || bounds[firstInteriorBound] >= strainHigh)
            return GaussTriangle(_x0, _y0, _x1, _y1, _x2, _y2, plane, law); // single piece: no chopping

        // Stack scratch for the clipped polygon and its clip target.
        Span<double> ax = stackalloc double[8];
        // Eight slots exceed the five points a triangle can reach after two straight cuts.
        Span<double> ay = stackalloc double[8];
        Span<double> aStrain = stackalloc double[8];
        Span<double> bx = stackalloc double[8];
        Span<double> by = stackalloc double[8];
        Span<double> bStrain = stackalloc double[8];
        SectionForces result = SectionForces.Zero;

        double low = double.NegativeInfinity;   // the open cell below the first interior kink
        // cellIndex walks only the kinks that lie inside the element's strain range.
        int cellIndex = firstInteriorBound;
        while (true) // one cell per strain interval between kinks
        {
            // The upper limit is the next kink if it lies below the highest vertex strain,
            // otherwise +infinity, which marks the last cell. Example: kinks 0.002 and 0.0035 with
            // vertex strains from 0.001 to 0.003 give a first cell up to 0.002, then a second from
            // 0.002 upward, after which the loop returns.
            double high = cellIndex < bounds.Count && bounds[cellIndex] < strainHigh ? bounds[cellIndex] : double.PositiveInfinity;

            // Every cell clips a fresh copy of the whole triangle, so each cell's polygon depends
            // only on its own two limits.
            int n = 3;                            // clip the element to the cell
            ax[0] = _x0; ay[0] = _y0; aStrain[0] = s0;
            ax[1] = _x1; ay[1] = _y1; aStrain[1] = s1;
            ax[2] = _x2; ay[2] = _y2; aStrain[2] = s2;

            if (low > double.NegativeInfinity) // keep {strain >= low}
                n = ClipPolygon(ax, ay, aStrain, n, low, keepAtOrAbove: true, bx, by, bStrain);

            if (high < double.PositiveInfinity) // then keep {strain <= high}
                n = ClipPolygon(ax, ay, aStrain, n, high, keepAtOrAbove: false, bx, by, bStrain);

            // Fanning from point 0 gives n - 2 sub-triangles, and none when fewer than three
            // points remain. The fan is valid because a triangle clipped by half-planes stays
            // convex.
            for (int i = 1; i + 1 < n; i++)   // fan over the clipped polygon
                result += GaussTriangle(ax[0], ay[0], ax[i], ay[i], ax[i + 1], ay[i + 1], plane, law);

            if (high == double.PositiveInfinity)
                return result;

            // The cell's upper kink becomes the next cell's lower limit, so adjacent cells meet
            // exactly on the kink line.
            low = high;
            cellIndex++;
        }
    }

    /// <summary>One-plane Sutherland-Hodgman clip in place; drops anything on the wrong side.</summary>
    /// <remarks>
    /// Zero-length edges never hit the divide: if the vertices straddle the plane their strains
    /// differ, so the divisor (sj - si) is non-zero.
    /// </remarks>
    internal static int ClipPolygon(Span<double> x, Span<double> y, Span<double> s, int n,
        double threshold, bool keepAtOrAbove, Span<double> tx, Span<double> ty, Span<double> ts)
    {
        // Writes kept points and crossings into tx, ty and ts, then copies the first m back over
        // x, y and s. The caller's spans hold the result, and the t spans are only scratch.
        // Crossings get strain exactly equal to the threshold, so a later clip against a higher
        // limit keeps them. Clipping a convex n-gon by one line yields at most n + 1 points, which
        // both sets of spans must hold.
        int m = 0;
        for (int i = 0; i < n; i++)
        {
            // j wraps to 0 so the closing edge from the last point back to the first is tested
            // too.
            int j = i + 1 == n ? 0 : i + 1;
            bool iKept = keepAtOrAbove ? s[i] >= threshold : s[i] <= threshold;
            bool jKept = keepAtOrAbove ? s[j] >= threshold : s[j] <= threshold;

            if (iKept)
            {
                tx[m] = x[i]; ty[m] = y[i]; ts[m] = s[i]; m++;
            }

            if (iKept != jKept)
            {
                double t = (threshold - s[i]) / (s[j] - s[i]);
                tx[m] = x[i] + t * (x[j] - x[i]); ty[m] = y[i] + t * (y[j] - y[i]); ts[m] = threshold; m++;
            }
        }

        tx.Slice(0, m).CopyTo(x);
        ty.Slice(0, m).CopyTo(y);
        ts.Slice(0, m).CopyTo(s);
        return m;
    }

    /// <summary>
    /// Three-point Gauss quadrature of one sub-triangle, every point's stress read from the
    /// supplied law.
    /// </summary>
    private static SectionForces GaussTriangle(double x0, double y0, double x1, double y1, double x2, double y2,
        UltimateStrainPlane plane, StressStrainProfile law)
    {
        // twiceArea is the Jacobian of the map from the reference triangle, so it scales each
        // Gauss weight. It is signed, so a sub-triangle's orientation sets the sign of its forces.
        double twiceArea = (x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0);

        var gaussPoints = FE_Utils.ThreeGaussPoints;
        SectionForces forces = SectionForces.Zero;

        for (int ipoint = 0; ipoint < gaussPoints.Count; ipoint++)
        {
            var gaussPoint = gaussPoints[ipoint];
            // Barycentric weights of the Gauss point map it from the reference triangle to (x, y)
            // in this sub-triangle.
            double l0 = 1 - gaussPoint.xi - gaussPoint.eta;
            double l1 = gaussPoint.xi;
            double l2 = gaussPoint.eta;
            double x = l0 * x0 + l1 * x1 + l2 * x2;
            double y = l0 * y0 + l1 * y1 + l2 * y2;

            // Stress is read at the plane's strain at the Gauss point, and the sampled force is
            // applied at that point about the plane's centroid, so moments come from the sample
            // locations.
            Pressure sigma = law.GetStress(plane.StrainAt(x, y));
            double dynamicWeight = gaussPoint.Weight * twiceArea;

            Force force = sigma * dynamicWeight.SquareMeters();
            forces += SectionForces.FromPointForce(force, x, y, plane.CentroidX_Meters, plane.CentroidY_Meters);
        }

        return forces;
    }

    /// <summary>
    /// Two-point Gauss-Legendre nodes on [0,1] (1/2 +/- sqrt(3)/6).
    /// </summary>
    private static readonly double[] GaussLegendreTwoPoints = [0.5 - 0.5 / System.Math.Sqrt(3), 0.5 + 0.5 / System.Math.Sqrt(3)];

    /// <summary>
    /// Per-element moment-curvature force and tangent contributions. Concrete below the cracking
    /// strain carries nothing; where the element is partly cracked, the crack front adds its own
    /// tangent term.
    /// </summary>
    public (SectionForces Forces, MomentCurvatureTangent Tangent) CalculateMomentCurvatureActionsAndTangent(MomentCurvatureContext ctx)
    {
        // Only concrete is split at a cracking strain; any other material is integrated over the
        // whole triangle with its own profile.
        StressStrainProfile law = Material.StressStrainProfile;

        if (Material is not Concrete concrete)
            return GaussMomentCurvature(_x0, _y0, _x1, _y1, _x2, _y2, ctx, law);

        // Tension is negative here. With tension allowed up to fctm, the cracking strain is minus
        // fctm/E; for example, 3 MPa over 30 GPa gives -0.0001. Otherwise any tensile strain
        // counts as cracked.
        double crackingStrain = ctx.ConcreteCarriesTensionUpToFctm
            ? -(concrete.MeanTensileStrength / concrete.ElasticModulus)
            : 0;

        double s0 = ctx.StrainAt(_x0, _y0);
        double s1 = ctx.StrainAt(_x1, _y1);
        double s2 = ctx.StrainAt(_x2, _y2);
        double low = System.Math.Min(s0, System.Math.Min(s1, s2));
        double high = System.Math.Max(s0, System.Math.Max(s1, s2));

        // With every vertex at or above the cracking strain, no part is cracked, so no crack-front
        // term is added.
        if (low >= crackingStrain)
            return GaussMomentCurvature(_x0, _y0, _x1, _y1, _x2, _y2, ctx, law);

        // Cracked or mixed: only the part above the cracking strain contributes, plus the
        // crack-front tangent; a fully cracked element contributes nothing.
        if (high <= crackingStrain)
            return (SectionForces.Zero, MomentCurvatureTangent.Zero);

        // Four slots hold the at most four points left after one straight cut of a triangle.
        Span<double> ax = stackalloc double[4];
        Span<double> ay = stackalloc double[4];
        Span<double> aStrain = stackalloc double[4];
        Span<double> bx = stackalloc double[4];
        Span<double> by = stackalloc double[4];
        Span<double> bStrain = stackalloc double[4];

        ax[0] = _x0; ay[0] = _y0; aStrain[0] = s0;
        ax[1] = _x1; ay[1] = _y1; aStrain[1] = s1;
        ax[2] = _x2; ay[2] = _y2; aStrain[2] = s2;
        // Keeps the part at or above the cracking strain; the part below contributes neither force
        // nor tangent.
        int n = ClipPolygon(ax, ay, aStrain, 3, crackingStrain, keepAtOrAbove: true, bx, by, bStrain);

        SectionForces compression = SectionForces.Zero;
        MomentCurvatureTangent compressionTangent = MomentCurvatureTangent.Zero;
        for (int i = 1; i + 1 < n; i++)
        {
            var (fanForces, fanTangent) = GaussMomentCurvature(ax[0], ay[0], ax[i], ay[i], ax[i + 1], ay[i + 1], ctx, law);
            compression += fanForces;
            compressionTangent += fanTangent;
        }

        // The crack-front term adds to the tangent only, never to the forces.
        return (compression, compressionTangent + CrackFrontTangent(ctx, law, crackingStrain, s0, s1, s2));
    }

    /// <summary>
    /// Tangent contribution of the crack front: the stress at the cracking strain, divided by the
    /// curvature magnitude, spread along the front and integrated at two Gauss-Legendre points.
    /// </summary>
    private MomentCurvatureTangent CrackFrontTangent(MomentCurvatureContext ctx, StressStrainProfile law, double crackingStrain,
        double s0, double s1, double s2)
    {
        // Magnitude of the curvature vector from its two components.
        double curvatureMagnitude = System.Math.Sqrt(ctx.Kappa * ctx.Kappa + ctx.KappaAcrossTheta * ctx.KappaAcrossTheta);

        // No curvature or no stress at the cracking strain: no front term.
        double crackStress = law.GetStress(crackingStrain).Pascals;
        // !(x > 0) also returns zero for a NaN magnitude, and both checks keep the division below
        // from using a zero divisor.
        if (!(curvatureMagnitude > 0) || crackStress == 0)
            return MomentCurvatureTangent.Zero;

        Span<double> fx = stackalloc double[2];
        Span<double> fy = stackalloc double[2];
        int m = 0;
        // Collects the two points where the cracking-strain line crosses the edges; fewer than two
        // means no front crosses the element.
        FrontCrossing(_x0, _y0, s0, _x1, _y1, s1, crackingStrain, fx, fy, ref m);
        FrontCrossing(_x1, _y1, s1, _x2, _y2, s2, crackingStrain, fx, fy, ref m);
        FrontCrossing(_x2, _y2, s2, _x0, _y0, s0, crackingStrain, fx, fy, ref m);
        if (m < 2)
            return MomentCurvatureTangent.Zero;

        double frontLength = System.Math.Sqrt((fx[1] - fx[0]) * (fx[1] - fx[0]) + (fy[1] - fy[0]) * (fy[1] - fy[0]));
        // Weight per node: stress at the cracking strain divided by curvature magnitude, times
        // front length, times the equal 1/2 weight of each of the two Gauss-Legendre nodes.
        double area = crackStress / curvatureMagnitude * frontLength / 2;

        var tangent = MomentCurvatureTangent.Zero;
        // Nodes of about 0.211 and 0.789 are fractions of the way along the front from the first
        // crossing to the second.
        foreach (double eta in GaussLegendreTwoPoints)
        {
            double x = fx[0] + eta * (fx[1] - fx[0]);
            double y = fy[0] + eta * (fy[1] - fy[0]);
            tangent += MomentCurvatureTangent.AtFibre(area, ctx.StrainPerCurvatureAcrossTheta(x, y));
        }
        return tangent;
    }

    /// <summary>
    /// Appends the linearly interpolated point where edge i-j reaches the cracking strain; the m ==
    /// 2 check keeps writes inside the two-slot spans.
    /// </summary>
    private static void FrontCrossing(double xi, double yi, double si, double xj, double yj, double sj,
        double crackingStrain, Span<double> fx, Span<double> fy, ref int m)
    {
        // This uses the same >= split as the keepAtOrAbove clip, so the front matches the clipped
        // polygon's boundary. Any crossing after the second is ignored.
        if ((si >= crackingStrain) == (sj >= crackingStrain) || m == 2)
            return;

        double t = (crackingStrain - si) / (sj - si);
        fx[m] = xi + t * (xj - xi);
        fy[m] = yi + t * (yj - yi);
        m++;
    }

    /// <summary>Three-point Gauss on a full triangle, force and tangent taken from the law at each point.</summary>
    private static (SectionForces Forces, MomentCurvatureTangent Tangent) GaussMomentCurvature(
        double x0, double y0, double x1, double y1, double x2, double y2,
        MomentCurvatureContext ctx, StressStrainProfile law)
    {
        // Same sampling as GaussTriangle, but strain comes from the moment-curvature context and
        // each point also adds to the tangent.
        double twiceArea = (x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0);

        var gaussPoints = FE_Utils.ThreeGaussPoints;
        SectionForces forces = SectionForces.Zero;
        MomentCurvatureTangent tangent = MomentCurvatureTangent.Zero;

        for (int ipoint = 0; ipoint < gaussPoints.Count; ipoint++)
        {
            var gaussPoint = gaussPoints[ipoint];
            double l0 = 1 - gaussPoint.xi - gaussPoint.eta;
            double l1 = gaussPoint.xi;
            double l2 = gaussPoint.eta;
            double x = l0 * x0 + l1 * x1 + l2 * x2;
            double y = l0 * y0 + l1 * y1 + l2 * y2;

            double strain = ctx.StrainAt(x, y);
            Pressure sigma = law.GetStress(strain);
            Pressure modulus = law.TangentModulus(strain);

            double dynamicWeight = gaussPoint.Weight * twiceArea;
            Force force = sigma * dynamicWeight.SquareMeters();
            forces += SectionForces.FromPointForce(force, x, y, ctx.CentroidX_Meters, ctx.CentroidY_Meters);

            // Tangent sample is the tangent modulus times the point's weighted area, paired with
            // the context's StrainPerCurvatureAcrossTheta at that point.
            tangent += MomentCurvatureTangent.AtFibre(modulus.Pascals * dynamicWeight, ctx.StrainPerCurvatureAcrossTheta(x, y));
        }

        return (forces, tangent);
    }
}
