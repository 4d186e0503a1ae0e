using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using NetTopologySuite.Operation.Union;
using Serilog;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using UnitsNet;
using UnitsNet.Units;


namespace ZalroNo.Section.Analysis;

/// <summary>
/// ConcreteSection Class
/// </summary>
public partial class ConcreteSection
{
    /// <summary>
    /// Integrand of a working state whose per-mesh geometry is fixed.
    /// </summary>
    private sealed partial class WorkingStateIntegrand
    {
        /// <summary>
        /// Bounding-box tree over a mesh's triangles, with the triangles' moments summed per node.
        /// </summary>
        private sealed class TriangleClusters
        {
            public const int MaxPending = 256;

            /// <summary>
            /// Largest leaf of a split tree.
            /// </summary>
            private const int LeafTriangles = 4;

            private TriangleClusters(ClusterNode[] nodes, int[] order, double[] moments)
            {
                Nodes = nodes;
                Order = order;
                Moments = moments;
            }

            public ClusterNode[] Nodes { get; }

            public int[] Order { get; }

            public double[] Moments { get; }

            /// <summary>
            /// One node over the whole mesh.
            /// </summary>
            public static TriangleClusters Single(double[] offsets, double[] triangleMoments) => Build(offsets, triangleMoments, int.MaxValue);

            /// <summary>
            /// A tree split down to leaves of at most <see cref="LeafTriangles"/> triangles.
            /// </summary>
            public static TriangleClusters Of(double[] offsets, double[] triangleMoments) => Build(offsets, triangleMoments, LeafTriangles);

            private static TriangleClusters Build(double[] offsets, double[] triangleMoments, int leafTriangles)
            {
                var triangles = offsets.Length / 6;
                var order = Enumerable.Range(0, triangles).ToArray();
                // This is shared scratch indexed by position in order. Sibling ranges are
                // disjoint, so recursive sorts never overwrite each other's keys.
                var keys = new double[triangles];
                var nodes = new List<ClusterNode>();

                // The tree is built before moments are summed, because sorting permutes order and
                // node ranges index into the final order.
                Recurse(0, triangles, 0);
                // Each node gets 16 summed moments at i·16, the same layout as the per-triangle
                // moments.
                var moments = new double[nodes.Count * MomentCount];
                for (var i = 0; i < nodes.Count; i++)
                {
                    var into = moments.AsSpan(i * MomentCount, MomentCount);
                    // Triangle moments are read through order, because each node covers a
                    // contiguous run of order rather than of the triangles.
                    for (var q = nodes[i].Start; q < nodes[i].Start + nodes[i].Count; q++) AddMoments(into, triangleMoments.AsSpan(order[q] * MomentCount, MomentCount));
                }
                return new([.. nodes], order, moments);

                int Recurse(int start, int length, int depth)
                {
                    var oxMin = double.PositiveInfinity;
                    var oxMax = double.NegativeInfinity;
                    var oyMin = double.PositiveInfinity;
                    var oyMax = double.NegativeInfinity;

                    // Spread of the vertex sums, which picks the split axis.
                    var sumXMin = double.PositiveInfinity;
                    var sumXMax = double.NegativeInfinity;
                    var sumYMin = double.PositiveInfinity;
                    var sumYMax = double.NegativeInfinity;
                    for (var i = start; i < start + length; i++)
                    {
                        var triangle = order[i];
                        var into = 6 * triangle;
                        var sumX = 0d;
                        var sumY = 0d;
                        for (var k = 0; k < 6; k += 2)
                        {
                            var x = offsets[into + k];
                            var y = offsets[into + k + 1];
                            oxMin = Math.Min(oxMin, x);
                            oxMax = Math.Max(oxMax, x);
                            oyMin = Math.Min(oyMin, y);
                            oyMax = Math.Max(oyMax, y);
                            sumX += x;
                            sumY += y;
                        }
                        sumXMin = Math.Min(sumXMin, sumX);
                        sumXMax = Math.Max(sumXMax, sumX);
                        sumYMin = Math.Min(sumYMin, sumY);
                        sumYMax = Math.Max(sumYMax, sumY);
                    }

                    var node = nodes.Count;
                    nodes.Add(new(oxMin, oxMax, oyMin, oyMax, start, length, -1, -1));
                    // With no triangles, this returns a single leaf with count 0 and inverted
                    // infinite bounds. The depth cap bounds the recursion whatever the key spread.
                    if (length <= leafTriangles || depth >= 127) return node;
                    // On equal spread the split falls on x.
                    var key = sumYMax - sumYMin > sumXMax - sumXMin;
                    var into0 = key ? 1 : 0;
                    // The key is the sum of the three coordinates on the chosen axis, three times
                    // the centroid, which orders triangles the same way.
                    for (var i = start; i < start + length; i++) keys[i] = offsets[6 * order[i] + into0] + offsets[6 * order[i] + into0 + 2] + offsets[6 * order[i] + into0 + 4];
                    Array.Sort(keys, order, start, length);
                    // The median split gives the left half the floor: 9 triangles split into 4 and
                    // 5.
                    var half = length / 2;
                    var left = Recurse(start, half, depth + 1);
                    var right = Recurse(start + half, length - half, depth + 1);
                    // Child indices are known only after both subtrees are added, so the node is
                    // rewritten in place. Nodes stay in pre-order, with each parent before its
                    // children.
                    nodes[node] = nodes[node] with { Left = left, Right = right };
                    return node;
                }
            }
        }

        /// <summary>
        /// Stress and tangent of a law over one strain band, and whether the band's stress is compressive throughout.
        /// </summary>
        private sealed record BandLaw(StressPolynomial Stress, StressPolynomial Tangent, bool Compressive)
        {
            public bool Inert => Stress == StressPolynomial.Zero && Tangent == StressPolynomial.Zero;

            /// <summary>
            /// The law over [lower, upper], held at its stress at heldPast beyond that strain; null where heldPast lies inside
            /// the band, the law has no single polynomial there, or the stress changes sign.
            /// </summary>
            public static BandLaw? Of(StressStrainProfile law, double lower, double upper, double heldPast)
            {
                // A band that straddles heldPast has two stress shapes, so it is rejected. Only
                // wholly-beyond or wholly-below bands pass.
                if (lower < heldPast && heldPast < upper) return null;
                if (law.StressPolynomialBetween(lower, upper) is not StressPolynomial polynomial) return null;
                // Below heldPast this is the strain derivative of the polynomial, b + 2a·e, so it
                // has no quadratic term. Beyond heldPast the held stress has zero slope.
                var tangent = lower >= heldPast ? StressPolynomial.Zero : new StressPolynomial(polynomial.Linear, 2d * polynomial.Quadratic, 0d);
                // For example, band [2, 5] with heldPast 1 carries the constant stress at 1, while
                // band [0, 1] keeps the polynomial.
                var stress = lower >= heldPast ? StressPolynomial.Uniform(law.StressInPascals(heldPast)) : polynomial;
                if (CompressiveOver(stress, lower, upper) is not bool compressive) return null;
                return new(stress, tangent, compressive);
            }

            private static bool? CompressiveOver(StressPolynomial stress, double lower, double upper)
            {
                var finite = double.IsFinite(lower) && double.IsFinite(upper);
                // On an unbounded band a non-constant polynomial has no finite extreme, so only a
                // constant's sign can be judged.
                if (!finite && (stress.Linear != 0d || stress.Quadratic != 0d)) return null;
                if (!finite) return stress.Constant >= 0d;
                var atLower = stress.At(lower);
                var atUpper = stress.At(upper);
                // The parabola's extremum counts only when strictly inside the band. Otherwise the
                // lower value stands in, which leaves min and max unchanged.
                var vertex = stress.Quadratic == 0d ? lower : -stress.Linear / (2d * stress.Quadratic);
                var atVertex = vertex > lower && vertex < upper ? stress.At(vertex) : atLower;
                var min = Math.Min(atLower, Math.Min(atUpper, atVertex));
                var max = Math.Max(atLower, Math.Max(atUpper, atVertex));
                // Non-negative stress counts as compressive, so an all-zero band is compressive.
                if (min >= 0d) return true;
                if (max <= 0d) return false;
                // A sign change yields null. For example, e² − 1 on [0, 2] runs from −1 to 3.
                return null;
            }
        }

        /// <summary>
        /// Geometry of one mesh about one frame center, cached per mesh.
        /// </summary>
        private sealed class MeshFrame
        {
            /// <summary>
            /// The most recently built frames of each mesh, at most <see cref="MaxCentroidsPerMesh"/> per mesh.
            /// </summary>
            private static readonly ConditionalWeakTable<TriangleCoordinates, List<MeshFrame>> Frames = new();
            private const int MaxCentroidsPerMesh = 8;

            private TriangleClusters? _split;
            private TriangleClusters? _single;

            private MeshFrame(TriangleCoordinates triangles, double xc, double yc)
            {
                Xc = xc;
                Yc = yc;
                Gauss = GaussPoints(triangles, xc, yc);
                Offsets = VertexOffsets(triangles, xc, yc);
                // Moments are computed from Gauss, so Gauss must be assigned first.
                Moments = WorkingStateIntegrand.Moments(Gauss);
                Reach = CoordinateReach(triangles, xc, yc);
            }

            public double Xc { get; }

            public double Yc { get; }

            public double[] Gauss { get; }

            public double[] Offsets { get; }

            public double[] Moments { get; }

            public double Reach { get; }

            public static MeshFrame Of(TriangleCoordinates triangles, double xc, double yc)
            {
                // The table holds its mesh key weakly, so a mesh's frames are released once the
                // mesh itself is collected.
                var its = Frames.GetValue(triangles, _ => []);
                lock (its)
                {
                    foreach (var found in its)
                    {
                        // Centres match only on identical bits, so 0.0 and -0.0 build separate
                        // frames, and a NaN centre matches a NaN with the same bits.
                        if (BitConverter.DoubleToInt64Bits(found.Xc) == BitConverter.DoubleToInt64Bits(xc) && BitConverter.DoubleToInt64Bits(found.Yc) == BitConverter.DoubleToInt64Bits(yc)) return found;
                    }
                    // The frame is built while the lock is held, so concurrent callers for the
                    // same mesh wait rather than building the same centre twice.
                    var made = new MeshFrame(triangles, xc, yc);
                    // Eviction is first-in, first-out: a cache hit does not move a frame, so the
                    // oldest-built frame goes first, even if it was just used. An evicted frame
                    // stays usable by callers that already hold it.
                    if (its.Count >= MaxCentroidsPerMesh) its.RemoveAt(0);
                    its.Add(made);
                    return made;
                }
            }

            /// <summary>
            /// The split tree, or a single cluster over the whole mesh.
            /// </summary>
            public TriangleClusters Clusters(bool split) => split
                ? LazyInitializer.EnsureInitialized(ref _split, () => TriangleClusters.Of(Offsets, Moments))
                : LazyInitializer.EnsureInitialized(ref _single, () => TriangleClusters.Single(Offsets, Moments));
        }

        /// <summary>
        /// A steel part lumped at its centroid.
        /// </summary>
        private sealed record LumpedPart(Point Centroid, double Area, StressStrainProfile Law, double PrestrainOffset);

        private enum GroutStrain
        {
            Offset = 0,
            AsTheMember = 1,
        }
    }
}
