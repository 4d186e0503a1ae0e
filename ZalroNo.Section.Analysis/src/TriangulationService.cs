using System.Collections.Concurrent;
using ZalroNo.Section.Analysis.Diagnostics;
using ZalroNo.Section.DomainObjects.Extensions;
using NetTopologySuite.Geometries;
using TriangleNet;
using TriangleNet.Geometry;
using TriangleNet.Meshing;

namespace ZalroNo.Section.Analysis;

public static class TriangulationService
{
        // Meshing is deterministic via a fixed-seed generator and per-thread
        // predicate scratch.
        private const int MeshSeed = 1;
        private const double MinimumAngleDegrees = 20.0;
        private const int MaxRefinedMeshes = 16;

        private static readonly ThreadLocal<ScratchRobustPredicates> ThreadPredicates =
                new(() => new ScratchRobustPredicates());

        /// <summary>
        /// Runs on whichever thread first evaluates the cache entry, using that thread's scratch.
        /// </summary>
        private static IMesh TriangulateThreadSafe(IPolygon polygon)
                => TriangulateThreadSafe(polygon, ThreadPredicates.Value!);

        /// <summary>
        /// Quality-refined mesh memoised per exact ring geometry, in a small
        /// bounded in-process cache keyed by ordinate bit patterns. Concurrent
        /// callers share a single computation per ring, and the predicate
        /// scratch is thread-local so no two threads ever share a mesher.
        /// </summary>
        private static readonly ConcurrentDictionary<RingOrdinates, Lazy<IMesh>> RefinedMeshes = new();

        public static IMesh RefinedMeshOf(NetTopologySuite.Geometries.Polygon polygon)
        {
                var key = new RingOrdinates(polygon);
                if (RefinedMeshes.TryGetValue(key, out var cached))
                        return cached.Value;
                // Eviction is all-or-nothing: reaching 16 entries drops every cached mesh, and
                // later requests rebuild them.
                if (RefinedMeshes.Count >= MaxRefinedMeshes)
                        RefinedMeshes.Clear();
                // A throwing factory is evicted so failures are never memoised.
                var entry = RefinedMeshes.GetOrAdd(key,
                        _ => new Lazy<IMesh>(
                                () => TriangulateThreadSafe(polygon.ToTriangleNetPolygon()),
                                LazyThreadSafetyMode.ExecutionAndPublication));
                try
                {
                        // Lazy in ExecutionAndPublication mode caches a thrown exception, so
                        // without the removal below every later caller would rethrow it.
                        return entry.Value;
                }
                catch
                {
                        // Removing the key-value pair evicts only this exact Lazy, leaving any
                        // replacement another thread has already added.
                        RefinedMeshes.TryRemove(KeyValuePair.Create(key, entry));
                        throw;
                }
        }

        /// <summary>
        /// Ring identity by exact ordinate bits plus the per-ring vertex
        /// counts: the ordinates on their own alias arrangements with an
        /// identical total count but different ring partitioning, so ring
        /// vertex counts are part of the key.
        /// </summary>
        private sealed class RingOrdinates : IEquatable<RingOrdinates>
        {
                private readonly int[] _ringLengths;
                private readonly long[] _ordinateBits;
                private readonly int _hash;

                public RingOrdinates(NetTopologySuite.Geometries.Polygon polygon)
                {
                        var rings = new[] { polygon.ExteriorRing }
                                .Concat(polygon.InteriorRings)
                                .ToArray();
                        _ringLengths = rings.Select(ring => ring.NumPoints).ToArray();
                        _ordinateBits = new long[2 * _ringLengths.Sum()];
                        var hash = new HashCode();
                        var index = 0;
                        foreach (var ring in rings)
                        {
                                foreach (var c in ring.Coordinates)
                                {
                                        // Raw bits make the key exact: 0.0 and -0.0 are different
                                        // keys, and a NaN ordinate still matches itself.
                                        _ordinateBits[index++] = BitConverter.DoubleToInt64Bits(c.X);
                                        _ordinateBits[index++] = BitConverter.DoubleToInt64Bits(c.Y);
                                }
                                hash.Add(ring.NumPoints);
                        }
                        foreach (var bits in _ordinateBits)
                                hash.Add(bits);
                        _hash = hash.ToHashCode();
                }

                /// <summary>
                /// Cached hashes are compared first so most mismatches skip the array scans.
                /// </summary>
                public bool Equals(RingOrdinates? other) =>
                        other is not null && _hash == other._hash
                        && _ringLengths.AsSpan().SequenceEqual(other._ringLengths)
                        && _ordinateBits.AsSpan().SequenceEqual(other._ordinateBits);

                public override bool Equals(object? obj) => Equals(obj as RingOrdinates);

                public override int GetHashCode() => _hash;
        }

        /// <summary>
        /// Refined mesh of <paramref name="polygon"/> whose maximum element
        /// area follows the polygon's bounding-box footprint: the element
        /// budget is 200 * sqrt(footprint / 0.25), clamped to [200, 2000].
        /// </summary>
        internal static IMesh TriangulateThreadSafe(IPolygon polygon, IPredicates predicates)
        {
                var area = polygon.Bounds();
                var footprint = area.Width * area.Height;
                // Example: footprint 1.0 gives 200 * sqrt(4) = 400 elements and maximum area
                // 0.0025; footprints of 25 or more hit the 2000 cap.
                var elementCap = Math.Clamp(200.0 * Math.Sqrt(footprint / 0.25), 200.0, 2000.0);
                var maximumArea = footprint / elementCap;
                var options = new QualityOptions { MaximumArea = maximumArea, MinimumAngle = MinimumAngleDegrees };
                return SeededMesher(predicates).Triangulate(polygon, options);
        }

        /// <summary>
        /// Not cached; each call triangulates again with the calling thread's scratch.
        /// </summary>
        public static IMesh TriangulateUnrefined(IPolygon polygon) =>
                SeededMesher(ThreadPredicates.Value!).Triangulate(polygon);

        /// <summary>
        /// Every instance built here holds <paramref name="predicates"/>'
        /// scratch state, so it must never cross threads. Instances are never
        /// cached.
        /// </summary>
        private static GenericMesher SeededMesher(IPredicates predicates)
        {
                // Counted once per mesher, so unrefined meshes and refined cache misses both count
                // while cache hits do not.
                AnalysisWorkScope.CountTriangulation();
                // Per-mesher generator (never the static TriangleNet.Behavior.Random)
                // and per-mesher pool: meshing results depend only on the polygon,
                // identical across runs and across concurrent threads.
                var random = new Random(MeshSeed);
                var configuration = new Configuration
                {
                        Predicates = () => predicates,
                        TrianglePool = () => new TrianglePool(),
                        RandomSource = () => random
                };
                return new GenericMesher(configuration);
        }
}
