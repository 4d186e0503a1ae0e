namespace ZalroNo.Section.Analysis;

using System;
using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using MathNet.Numerics.LinearAlgebra;
using Serilog;
using UnitsNet;
using UnitsNet.Units;
using NetTopologySuite.Geometries;
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics.LinearAlgebra.Storage;

public partial class ConcreteSection
{
    private sealed partial class WorkingStateIntegrand
    {
        /// <summary>
        /// Adds one band's axial force, moments, compression and tension shares and tangent stiffness to the sums.
        /// The strain plane is e0 + ey*y + ex*x; the moments are the region's integrals of the monomials in x and y.
        /// </summary>
        private static void AddBand(ref WorkingStateSums sums, ReadOnlySpan<double> plane, BandLaw band, ReadOnlySpan<double> moments)
        {
            double e0 = plane[0];
            double ey = plane[1];
            double ex = plane[2];
            StressPolynomial stress = band.Stress;
            // Moments 0 to 9 are read in the order 1, x, y, x², xy, y², x³, x²y, xy², y³. N
            // weights by 1, Mx by y and My by x, so each index set is the N set shifted by one
            // power.
            double n = Stressed(stress, moments, e0, ey, ex, 0, 1, 2, 3, 4, 5);
            double mx = Stressed(stress, moments, e0, ey, ex, 2, 4, 5, 7, 8, 9);
            double my = Stressed(stress, moments, e0, ey, ex, 1, 3, 4, 6, 7, 8);
            // Indices 10 to 15 are a separate block, read in the same 1, x, y, x², xy, y² order as
            // 0 to 5.
            double absoluteM = Stressed(stress, moments, e0, ey, ex, 10, 11, 12, 13, 14, 15);
            sums.N += n;
            sums.Mx += mx;
            sums.My += my;
            // Every band adds to N, Mx and My. AbsoluteN and AbsoluteM take compressive bands with
            // their sign and tensile bands negated, so the two kinds count with opposite signs.
            if (band.Compressive)
            {
                sums.AbsoluteN += n;
                sums.AbsoluteM += absoluteM;
                sums.CompressionN += n;
                sums.CompressionMx += mx;
                sums.CompressionMy += my;
            }
            else
            {
                sums.AbsoluteN -= n;
                sums.AbsoluteM -= absoluteM;
                sums.TensionN += n;
                sums.TensionMx += mx;
                sums.TensionMy += my;
            }

            StressPolynomial tangent = band.Tangent;
            // Only the upper triangle of the symmetric tangent matrix is summed: K00 weights by 1,
            // K01 by y, K02 by x, K11 by y², K12 by xy and K22 by x². The tangent is linear in
            // strain, so moments up to cubic suffice.
            sums.K00 += Stiffened(tangent, moments, e0, ey, ex, 0, 1, 2);
            sums.K01 += Stiffened(tangent, moments, e0, ey, ex, 2, 4, 5);
            sums.K02 += Stiffened(tangent, moments, e0, ey, ex, 1, 3, 4);
            sums.K11 += Stiffened(tangent, moments, e0, ey, ex, 5, 8, 9);
            sums.K12 += Stiffened(tangent, moments, e0, ey, ex, 4, 7, 8);
            sums.K22 += Stiffened(tangent, moments, e0, ey, ex, 3, 6, 7);
        }

        /// <summary> Integral of the stress polynomial of the plane strain against the weight moment at g. </summary>
        private static double Stressed(StressPolynomial stress, ReadOnlySpan<double> moments, double e0, double ey, double ex, int g, int gx, int gy, int gxx, int gxy, int gyy)
        {
            double linear = e0 * moments[g] + ey * moments[gy] + ex * moments[gx];
            // This is (e0 + ey·y + ex·x)² expanded against the weight. It is skipped when the
            // quadratic coefficient is zero.
            double quadratic = stress.Quadratic == 0d
                ? 0d
                : e0 * e0 * moments[g] + 2d * e0 * ey * moments[gy] + 2d * e0 * ex * moments[gx] + ey * ey * moments[gyy] + 2d * ey * ex * moments[gxy] + ex * ex * moments[gxx];
            return stress.Constant * moments[g] + stress.Linear * linear + stress.Quadratic * quadratic;
        }

        /// <summary> Integral of the linear tangent of the plane strain against the weight moment at g. </summary>
        private static double Stiffened(StressPolynomial tangent, ReadOnlySpan<double> moments, double e0, double ey, double ex, int g, int gx, int gy)
        {
            return tangent.Constant * moments[g] + tangent.Linear * (e0 * moments[g] + ey * moments[gy] + ex * moments[gx]);
        }

        /// <summary> Every vertex as an interleaved (x, y) offset from the given centre. </summary>
        private static double[] VertexOffsets(TriangleCoordinates triangles, double xc, double yc)
        {
            double[] offsets = new double[2 * triangles.Xs.Length];
            for (int i = 0; i < triangles.Xs.Length; i++)
            {
                offsets[2 * i] = triangles.Xs[i] - xc;
                offsets[2 * i + 1] = triangles.Ys[i] - yc;
            }

            return offsets;
        }

        /// <summary>
        /// Six Gauss points per triangle, each stored as offset x, offset y, distance from the centre and weight times area.
        /// </summary>
        private static double[] GaussPoints(TriangleCoordinates triangles, double xc, double yc)
        {
            double[] xs = triangles.Xs;
            double[] ys = triangles.Ys;
            // Vertices come in consecutive triples, one per triangle, so the length of Xs must be
            // a multiple of three and Ys at least as long. Each triangle takes 24 entries: six
            // points of four values.
            double[] points = new double[xs.Length / 3 * GaussStride];
            for (int i = 0; i < xs.Length; i += 3)
            {
                double x0 = xs[i];
                double y0 = ys[i];
                double x1 = xs[i + 1];
                double y1 = ys[i + 1];
                double x2 = xs[i + 2];
                double y2 = ys[i + 2];
                // The area is signed, so clockwise triangles give negative weights and flip the
                // sign of every integral over them.
                double area = 0.5 * ((x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0));
                int at = i / 3 * GaussStride;
                // The six points form two groups of three, each group sharing one weight. Within a
                // group, the last two points swap the given barycentric coordinates.
                at = GaussPoint(points, at, xc, yc, x0, y0, x1, y1, x2, y2, A1, A1, W1 * area);
                at = GaussPoint(points, at, xc, yc, x0, y0, x1, y1, x2, y2, A1, 0.10810301816807, W1 * area);
                at = GaussPoint(points, at, xc, yc, x0, y0, x1, y1, x2, y2, 0.10810301816807, A1, W1 * area);
                at = GaussPoint(points, at, xc, yc, x0, y0, x1, y1, x2, y2, A2, A2, W2 * area);
                at = GaussPoint(points, at, xc, yc, x0, y0, x1, y1, x2, y2, A2, 0.816847572980458, W2 * area);
                GaussPoint(points, at, xc, yc, x0, y0, x1, y1, x2, y2, 0.816847572980458, A2, W2 * area);
            }

            return points;
        }

        /// <summary> Writes one Gauss point at the given position and returns the position after it. </summary>
        private static int GaussPoint(double[] gauss, int at, double xc, double yc, double x0, double y0, double x1, double y1, double x2, double y2, double l1, double l2, double weight)
        {
            // Barycentric coordinates sum to one, so the first follows from the other two.
            double l0 = 1d - l1 - l2;
            double x = l0 * x0 + l1 * x1 + l2 * x2;
            double y = l0 * y0 + l1 * y1 + l2 * y2;
            double ox = x - xc;
            double oy = y - yc;
            gauss[at] = ox;
            gauss[at + 1] = oy;
            gauss[at + 2] = Math.Sqrt(ox * ox + oy * oy);
            gauss[at + 3] = weight;
            return at + 4;
        }

        /// <summary> The largest sum of absolute coordinates and absolute offsets from the centre over all vertices. </summary>
        private static double CoordinateReach(TriangleCoordinates triangles, double xc, double yc)
        {
            // Never negative, and zero when there are no vertices.
            double reach = 0d;
            for (int i = 0; i < triangles.Xs.Length; i++)
            {
                reach = Math.Max(reach, Math.Abs(triangles.Xs[i]) + Math.Abs(triangles.Ys[i]) + Math.Abs(triangles.Xs[i] - xc) + Math.Abs(triangles.Ys[i] - yc));
            }

            return reach;
        }

        /// <summary> A region given by its corner coordinates. </summary>
        private sealed record BoxRegion(double[] X, double[] Y);

        /// <summary> A grouted triangle with its stress-strain law. </summary>
        private sealed record GroutPart(CastTriangle Triangle, StressStrainProfile Law, double[] Kinks, double StressHeldPast);

        /// <summary> A meshed region with its law and the data prepared for integrating over it. </summary>
        private sealed record MeshedPart(
            TriangleCoordinates Triangles,
            StressStrainProfile Law,
            double[] Kinks,
            double StressHeldPast,
            double InertBelowStrain,
            double CoordinateReach,
            double[] VertexOffsets,
            double[] GaussPoints,
            double[] Moments,
            BandLaw[] Bands,
            TriangleClusters Clusters);

        /// <summary> A node of the triangle cluster tree: its offset bounds, its range of items and its children. </summary>
        private readonly partial record struct ClusterNode(double OxMin, double OxMax, double OyMin, double OyMax, int Start, int Count, int Left, int Right);
    }
}
