/*
 * Evaluates a concrete section's working state for a strain plane u, where the strain at (x, y) is
 * u[0] + u[1]·(y − yc) + u[2]·(x − xc) about the elastic centroid. It sums axial force, two
 * moments, their 3×3 tangent and absolute force and moment measures, each also split into
 * compression and tension. TryCreate resolves the concrete and grout laws first, swapping a
 * rectangular stress block for a parabola, and only then builds the integrand. The constructor
 * packs meshed triangles, lumped bars and bonded strands, and grout triangles into parts. The
 * per-point helpers all feed the same WorkingStateSums through a ref.
 */
using System.Collections.Concurrent;
using ZalroNo.Section.Analysis.Diagnostics;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.Analysis;

public partial class ConcreteSection
{
    /// <summary>
    /// The whole body of one working-state evaluation, compiled: the material laws have resolved
    /// to their profiles up front, the reinforcement and bonded strands are folded into one array,
    /// and the six-point triangle rule is inlined.
    /// </summary>
    /// <remarks>
    /// One evaluation accumulates the three resultants, their tangent and the absolute signals,
    /// each also separated into compression and tension.
    /// </remarks>
    private sealed partial class WorkingStateIntegrand
    {
        // The six-point symmetric triangle rule: barycentric coordinates and weights.
        private const double A1 = 0.445948490915965, W1 = 0.223381589678011;
        /// <summary>
        /// 1 − 2·A1 = 0.10810301816807 and 1 − 2·A2 = 0.816847572980458 are the third coordinates
        /// used below, and 3·W1 + 3·W2 ≈ 1, so each triangle's six weights add up to its signed
        /// area.
        /// </summary>
        private const double A2 = 0.091576213509771, W2 = 0.109951743655322;

        /// <summary>
        /// Elastic centroid in meters, the origin of every dx, dy and moment lever arm.
        /// </summary>
        private readonly double _xc;
        private readonly double _yc;
        /// <summary>
        /// Lumped holds the reinforcement first and then the bonded strands, and Reinforcement
        /// reports states in that order.
        /// </summary>
        private readonly MeshedPart[] _meshed;
        private readonly LumpedPart[] _lumped;
        private readonly GroutPart[] _grout;
        private readonly ConcreteCastAfterStressing _ductGrout;
        /// <summary>
        /// Largest band count over the meshed parts, or 0 when there are none.
        /// </summary>
        private readonly int _bandSlots;

        // Per precomputed Gauss point: dx, dy, reach and weight; six points per triangle.
        private const int GaussStride = 24;
        /// <summary>
        /// Per triangle: weight; first, second and third moments of dx and dy; and the same weight
        /// times reach r to order two.
        /// </summary>
        private const int MomentCount = 16;
        private const double RoundingMarginPerStrain = 1e-9;

        /// <summary>
        /// Cache of clipped box regions keyed by four 64-bit values; it is a concurrent dictionary,
        /// so lookups and inserts may come from several threads.
        /// </summary>
        private readonly ConcurrentDictionary<(long, long, long, long), BoxRegion[][]> _boxRegions = new();

        private WorkingStateIntegrand(ConcreteSection section, StressStrainProfile[] laws, StressStrainProfile[] groutLaws, bool substitutesStressBlock)
        {
            AnalysisWorkScope.CountWorkingStateIntegrand();
            SubstitutesStressBlock = substitutesStressBlock;
            _xc = section.ElasticCentroid.X.Meters;
            _yc = section.ElasticCentroid.Y.Meters;
            _meshed = [.. section.MeshedGeometries.Select((g, i) =>
            {
                var law = laws[i];
                var triangles = section.GetAnalysisSection(g).Triangles;
                // Zero is always added as a break, and duplicates are dropped before sorting, e.g.
                // kink strains {0.002, 0.0035} give {0, 0.002, 0.0035}.
                var kinks = law.KinkStrains.Append(0d).Distinct().Order().ToArray();
                // Only concrete has its stress capped at the ultimate compressive strain; with
                // positive infinity, Math.Min never changes the strain for other materials.
                var heldPast = g.Material is Concrete ? law.UltimateCompressiveStrain : double.PositiveInfinity;
                var frame = MeshFrame.Of(triangles, _xc, _yc);
                var bands = BandLaws(law, kinks, heldPast, frame.Gauss);
                return new MeshedPart(
                    triangles,
                    law,
                    kinks,
                    heldPast,
                    law is ParabolicRectangularProfile ? 0d : double.NegativeInfinity,
                    frame.Reach,
                    frame.Offsets,
                    bands.Any(b => b is null) ? frame.Gauss : Array.Empty<double>(),
                    frame.Moments,
                    bands,
                    frame.Clusters(bands.Any(b => b is not null)));
            })];
            // The nullable cast makes Max return null instead of throwing on an empty array, which
            // then becomes 0.
            _bandSlots = _meshed.Max(p => (int?)p.Bands.Length) ?? 0;
            _lumped = [.. section.LumpedReinforcementGeometries
                .Select(b => new LumpedPart(b.Centroid, b.Area.SquareMeters, b.Material.StressStrainProfile, 0d))
                .Concat(section.BondedStrandGeometries
                    .Select(s => new LumpedPart(
                        s.Centroid,
                        s.Area.SquareMeters,
                        s.Material.StressStrainProfile,
                        LumpedForceIntegrator.EffectivePrestressStrainOffset(s.Material, section.DecompressionStrainAt(s.Centroid.X.Meters, s.Centroid.Y.Meters)))))];
            _ductGrout = section.Grout;
            _grout = [.. _ductGrout.Triangles.Select((t, i) => new GroutPart(
                t,
                groutLaws[i],
                groutLaws[i].KinkStrains.Append(0d).Distinct().Order().ToArray(),
                groutLaws[i].UltimateCompressiveStrain))];
            // Runs last, after every part array is filled, because integrating the zero plane
            // reads all of them.
            ZeroPlane = Integrate([0, 0, 0]);
        }

        /// <summary>The sums at the zero strain plane.</summary>
        public WorkingStateSums ZeroPlane { get; }

        /// <summary>
        /// Resolves every meshed material's law and every grout triangle's law, substituting a
        /// parabola for a rectangular stress block.
        /// </summary>
        /// <remarks>
        /// Returns <see langword="null"/> when a concrete or grout ultimate law is neither a
        /// <see cref="ParabolicRectangularProfile"/> nor a <see cref="RectangularStressBlock"/>
        /// with a parabola to stand in for it. A non-concrete meshed material keeps its own law.
        /// </remarks>
        public static WorkingStateIntegrand? TryCreate(ConcreteSection section, ParabolicRectangularProfile? stressBlockParabola)
        {
            var laws = new StressStrainProfile[section.MeshedGeometries.Count];
            var substitutes = false;
            for (int i = 0; i < laws.Length; i++)
            {
                var meshedMaterial = section.MeshedGeometries[i].Material;
                if (meshedMaterial is Concrete concrete)
                {
                    switch (concrete.UltimateStressStrainProfile)
                    {
                        case ParabolicRectangularProfile profile:
                            laws[i] = profile;
                            break;
                        // The surrogate is the given parabola if there is one, else the block's
                        // own ShortOfUltimate; if both are null the pattern fails and the default
                        // arm returns null.
                        case RectangularStressBlock block when (stressBlockParabola ?? block.Eurocode2?.ShortOfUltimate) is { } surrogate:
                            laws[i] = surrogate;
                            substitutes = true;
                            break;
                        default:
                            // One concrete law that cannot be resolved makes the whole integrand
                            // unavailable.
                            return null;
                    }
                }
                else
                {
                    // Non-concrete meshed materials use their ordinary stress-strain profile, not
                    // an ultimate one.
                    laws[i] = meshedMaterial.StressStrainProfile;
                }
            }

            var grout = section.Grout.Triangles;
            var groutLaws = new StressStrainProfile[grout.Count];
            // Grout has no non-concrete branch: every grout triangle must resolve the same way
            // concrete does, or creation fails.
            for (int i = 0; i < groutLaws.Length; i++)
            {
                switch (grout[i].Material.UltimateStressStrainProfile)
                {
                    case ParabolicRectangularProfile profile:
                        groutLaws[i] = profile;
                        break;
                    case RectangularStressBlock block when (stressBlockParabola ?? block.Eurocode2?.ShortOfUltimate) is { } surrogate:
                        groutLaws[i] = surrogate;
                        substitutes = true;
                        break;
                    default:
                        return null;
                }
            }
            return new WorkingStateIntegrand(section, laws, groutLaws, substitutes);
        }

        public bool SubstitutesStressBlock { get; }

        /// <summary>
        /// Clips every meshed triangle to the axis-aligned box [minX, maxX] × [minY, maxY] and
        /// returns the clipped polygons per meshed part, in part order.
        /// </summary>
        private BoxRegion[][] RegionsIn(double minX, double maxX, double minY, double maxY)
        {
            // Sixteen slots are ample: a triangle cut by four half-planes has at most 3 + 4 = 7
            // vertices.
            Span<double> field = stackalloc double[16];
            Span<double> tx = stackalloc double[16];
            Span<double> ty = stackalloc double[16];
            Span<double> ts = stackalloc double[16];
            Span<double> x = stackalloc double[16];
            Span<double> y = stackalloc double[16];
            var regions = new BoxRegion[_meshed.Length][];
            for (int part = 0; part < _meshed.Length; part++)
            {
                var xs = _meshed[part].Triangles.Xs;
                var ys = _meshed[part].Triangles.Ys;
                var inside = new List<BoxRegion>();
                for (int i = 0; i < xs.Length; i += 3)
                {
                    xs.AsSpan(i, 3).CopyTo(x);
                    ys.AsSpan(i, 3).CopyTo(y);
                    // Bounding-box rejection; the comparisons are inclusive, so a triangle that
                    // only touches a box edge is skipped without clipping.
                    if (Math.Max(x[0], Math.Max(x[1], x[2])) <= minX
                        || Math.Min(x[0], Math.Min(x[1], x[2])) >= maxX
                        || Math.Max(y[0], Math.Max(y[1], y[2])) <= minY
                        || Math.Min(y[0], Math.Min(y[1], y[2])) >= maxY)
                    {
                        continue;
                    }

                    // The four clips narrow the polygon held in x and y in place; each call uses
                    // the current count from the one before.
                    var count = ClipRegion(x, y, field, 3, x, minX, true, tx, ty, ts);
                    count = ClipRegion(x, y, field, count, x, maxX, false, tx, ty, ts);
                    count = ClipRegion(x, y, field, count, y, minY, true, tx, ty, ts);
                    count = ClipRegion(x, y, field, count, y, maxY, false, tx, ty, ts);
                    // Polygons left with fewer than three vertices have no area and are dropped.
                    if (count >= 3)
                        inside.Add(new BoxRegion(x[..count].ToArray(), y[..count].ToArray()));
                }
                regions[part] = inside.ToArray();
            }
            return regions;
        }

        private static int ClipRegion(Span<double> x, Span<double> y, Span<double> field, int n, ReadOnlySpan<double> coordinate, double threshold, bool keepAbove, Span<double> tx, Span<double> ty, Span<double> ts)
        {
            // The clip field is a separate copy of the current x or y values, so it stays apart
            // from the x and y spans the clip rewrites.
            coordinate[..n].CopyTo(field);
            return LinearTriangularElement.ClipPolygon(x, y, field, n, threshold, keepAbove, tx, ty, ts);
        }

        /// <summary>
        /// Splits one grout triangle into strain bands between consecutive kinks and integrates
        /// each band. Because strain is linear over the triangle, clipping on the vertex strains
        /// s0..s2 cuts exactly where the law kinks.
        /// </summary>
        private void GroutBands(ref WorkingStateSums sums, ReadOnlySpan<double> u, GroutPart part, GroutStrain strain, double s0, double s1, double s2, Span<double> ax, Span<double> ay, Span<double> asn, Span<double> bx, Span<double> by, Span<double> bsn)
        {
            var kinks = part.Kinks;
            var triangle = part.Triangle;
            var lowest = Math.Min(s0, Math.Min(s1, s2));
            var highest = Math.Max(s0, Math.Max(s1, s2));
            var first = 0;
            // first skips kinks at or below the lowest vertex strain, since they cannot cut the
            // triangle.
            while (first < kinks.Length && kinks[first] <= lowest)
                first++;

            var below = double.NegativeInfinity;
            for (var next = first; ; next++)
            {
                // Example: strains 0.001, 0.003, −0.001 with kinks {0, 0.002} give the bands (−∞,
                // 0], (0, 0.002] and (0.002, +∞), one pass each; the loop stops once above is +∞.
                var above = next < kinks.Length && kinks[next] < highest ? kinks[next] : double.PositiveInfinity;
                var count = 3;
                // The full triangle is reloaded on each pass, since the clips overwrite ax, ay and
                // asn.
                ax[0] = triangle.X0; ay[0] = triangle.Y0; asn[0] = s0;
                ax[1] = triangle.X1; ay[1] = triangle.Y1; asn[1] = s1;
                ax[2] = triangle.X2; ay[2] = triangle.Y2; asn[2] = s2;
                if (below > double.NegativeInfinity)
                    count = LinearTriangularElement.ClipPolygon(ax, ay, asn, count, below, true, bx, by, bsn);
                if (above < double.PositiveInfinity)
                    count = LinearTriangularElement.ClipPolygon(ax, ay, asn, count, above, false, bx, by, bsn);

                // Fan-triangulates the clipped convex polygon from vertex 0; a count below 3
                // yields no sub-triangles.
                for (int k = 1; k + 1 < count; k++)
                {
                    double x0 = ax[0], y0 = ay[0];
                    double x1 = ax[k], y1 = ay[k];
                    double x2 = ax[k + 1], y2 = ay[k + 1];
                    var area = 0.5 * ((x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0));
                    GroutPoint(ref sums, u, part, strain, x0, y0, x1, y1, x2, y2, A1, A1, W1 * area);
                    GroutPoint(ref sums, u, part, strain, x0, y0, x1, y1, x2, y2, A1, 0.10810301816807, W1 * area);
                    GroutPoint(ref sums, u, part, strain, x0, y0, x1, y1, x2, y2, 0.10810301816807, A1, W1 * area);
                    GroutPoint(ref sums, u, part, strain, x0, y0, x1, y1, x2, y2, A2, A2, W2 * area);
                    GroutPoint(ref sums, u, part, strain, x0, y0, x1, y1, x2, y2, A2, 0.816847572980458, W2 * area);
                    GroutPoint(ref sums, u, part, strain, x0, y0, x1, y1, x2, y2, 0.816847572980458, A2, W2 * area);
                }

                if (above == double.PositiveInfinity)
                    return;
                below = above;
            }
        }

        private void GroutPoint(ref WorkingStateSums sums, ReadOnlySpan<double> u, GroutPart part, GroutStrain read, double x0, double y0, double x1, double y1, double x2, double y2, double l1, double l2, double weight)
        {
            var l0 = 1d - l1 - l2;
            var x = l0 * x0 + l1 * x1 + l2 * x2;
            var y = l0 * y0 + l1 * y1 + l2 * y2;
            // Offset mode measures strain from the grout's strain at stressing; AsTheMember uses
            // the member strain and flips the sign of force and stiffness.
            var (strain, sign) = read switch
            {
                GroutStrain.Offset => (StrainAt(u, x, y) - _ductGrout.StrainAtStressing(x, y), 1d),
                GroutStrain.AsTheMember => (StrainAt(u, x, y), -1d),
            };
            var force = part.Law.StressInPascals(Math.Min(strain, part.StressHeldPast)) * weight;
            var signed = sign * force;
            var dx = x - _xc;
            var dy = y - _yc;
            sums.N += signed;
            sums.Mx += signed * dy;
            sums.My += signed * dx;
            // Absolute sums and the compression or tension split follow the law's own stress sign,
            // before the sign flip.
            sums.AbsoluteN += Math.Abs(force);
            sums.AbsoluteM += Math.Abs(force) * Math.Sqrt(dx * dx + dy * dy);
            if (force > 0d)
            {
                sums.CompressionN += signed;
                sums.CompressionMx += signed * dy;
                sums.CompressionMy += signed * dx;
            }
            else if (force < 0d)
            {
                sums.TensionN += signed;
                sums.TensionMx += signed * dy;
                sums.TensionMy += signed * dx;
            }
            // The tangent is taken at the uncapped strain, while the stress above used the strain
            // capped at StressHeldPast.
            var stiffness = sign * part.Law.TangentModulusInPascals(strain) * weight;
            sums.K00 += stiffness;
            sums.K01 += stiffness * dy;
            sums.K02 += stiffness * dx;
            sums.K11 += stiffness * dy * dy;
            sums.K12 += stiffness * dy * dx;
            sums.K22 += stiffness * dx * dx;
        }

        public IReadOnlyList<WorkingReinforcementState> Reinforcement(ReadOnlySpan<double> u)
        {
            var states = new WorkingReinforcementState[_lumped.Length];
            for (int i = 0; i < _lumped.Length; i++)
            {
                var part = _lumped[i];
                // The strand prestrain offset is added to the plane strain; the stress is reported
                // with its sign flipped from the law's value.
                var strain = StrainAt(u, part.Centroid.X.Meters, part.Centroid.Y.Meters) + part.PrestrainOffset;
                states[i] = new WorkingReinforcementState(part.Centroid, part.Area.SquareMeters(), strain, -part.Law.GetStress(strain));
            }
            return states;
        }

        /// <summary>
        /// Positive u[1] raises strain with y and positive u[2] raises it with x; the moment sums
        /// use the same pairing, with Mx from dy and My from dx.
        /// </summary>
        private double StrainAt(ReadOnlySpan<double> u, double x, double y) =>
            u[0] + u[1] * (y - _yc) + u[2] * (x - _xc);

        /// <summary>
        /// Integrates a meshed triangle from its raw coordinates with the six-point rule; the
        /// weights carry the signed area, so vertex order sets the sign.
        /// </summary>
        private void Triangle(ref WorkingStateSums sums, ReadOnlySpan<double> u, MeshedPart part, double x0, double y0, double x1, double y1, double x2, double y2)
        {
            var area = 0.5 * ((x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0));
            GaussPoint(ref sums, u, part, x0, y0, x1, y1, x2, y2, A1, A1, W1 * area);
            GaussPoint(ref sums, u, part, x0, y0, x1, y1, x2, y2, A1, 0.10810301816807, W1 * area);
            GaussPoint(ref sums, u, part, x0, y0, x1, y1, x2, y2, 0.10810301816807, A1, W1 * area);
            GaussPoint(ref sums, u, part, x0, y0, x1, y1, x2, y2, A2, A2, W2 * area);
            GaussPoint(ref sums, u, part, x0, y0, x1, y1, x2, y2, A2, 0.816847572980458, W2 * area);
            GaussPoint(ref sums, u, part, x0, y0, x1, y1, x2, y2, 0.816847572980458, A2, W2 * area);
        }

        /// <summary>
        /// Like Triangle, but it adds only the axial force and skips moments, absolute sums and
        /// tangent.
        /// </summary>
        private void NormalForceOfTriangle(ref double normal, ReadOnlySpan<double> u, MeshedPart part, double x0, double y0, double x1, double y1, double x2, double y2)
        {
            var area = 0.5 * ((x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0));
            normal += NormalForceAt(u, part, x0, y0, x1, y1, x2, y2, A1, A1, W1 * area);
            normal += NormalForceAt(u, part, x0, y0, x1, y1, x2, y2, A1, 0.10810301816807, W1 * area);
            normal += NormalForceAt(u, part, x0, y0, x1, y1, x2, y2, 0.10810301816807, A1, W1 * area);
            normal += NormalForceAt(u, part, x0, y0, x1, y1, x2, y2, A2, A2, W2 * area);
            normal += NormalForceAt(u, part, x0, y0, x1, y1, x2, y2, A2, 0.816847572980458, W2 * area);
            normal += NormalForceAt(u, part, x0, y0, x1, y1, x2, y2, 0.816847572980458, A2, W2 * area);
        }

        private double NormalForceAt(ReadOnlySpan<double> u, MeshedPart part, double x0, double y0, double x1, double y1, double x2, double y2, double l1, double l2, double weight)
        {
            var l0 = 1d - l1 - l2;
            var x = l0 * x0 + l1 * x1 + l2 * x2;
            var y = l0 * y0 + l1 * y1 + l2 * y2;
            return part.Law.StressInPascals(Math.Min(StrainAt(u, x, y), part.StressHeldPast)) * weight;
        }

        private void GaussPoint(ref WorkingStateSums sums, ReadOnlySpan<double> u, MeshedPart part, double x0, double y0, double x1, double y1, double x2, double y2, double l1, double l2, double weight)
        {
            var l0 = 1d - l1 - l2;
            var x = l0 * x0 + l1 * x1 + l2 * x2;
            var y = l0 * y0 + l1 * y1 + l2 * y2;
            var strain = StrainAt(u, x, y);
            Accumulate(ref sums, x, y, weight, part.Law.StressInPascals(Math.Min(strain, part.StressHeldPast)), part.Law.TangentModulusInPascals(strain));
        }

        /// <summary>
        /// at is the triangle's first index in GaussPoints; the six stored points already hold dx
        /// and dy relative to the centroid, so no coordinate mapping is needed.
        /// </summary>
        private static void PrecomputedTriangle(ref WorkingStateSums sums, ReadOnlySpan<double> u, MeshedPart part, int at)
        {
            var gauss = part.GaussPoints;
            for (var end = at + GaussStride; at < end; at += 4)
            {
                var dx = gauss[at];
                var dy = gauss[at + 1];
                var strain = u[0] + u[1] * dy + u[2] * dx;
                Accumulate(ref sums, dx, dy, gauss[at + 2], gauss[at + 3], part.Law.StressInPascals(Math.Min(strain, part.StressHeldPast)), part.Law.TangentModulusInPascals(strain));
            }
        }

        private void Accumulate(ref WorkingStateSums sums, double x, double y, double area, double stress, double tangent)
        {
            var dx = x - _xc;
            var dy = y - _yc;
            Accumulate(ref sums, dx, dy, Math.Sqrt(dx * dx + dy * dy), area, stress, tangent);
        }

        /// <summary>
        /// A positive force counts as compression and a negative one as tension; a force of exactly
        /// zero goes into neither split but still adds tangent stiffness.
        /// </summary>
        private static void Accumulate(ref WorkingStateSums sums, double dx, double dy, double reach, double area, double stress, double tangent)
        {
            var force = stress * area;
            sums.N += force;
            sums.Mx += force * dy;
            sums.My += force * dx;
            sums.AbsoluteN += Math.Abs(force);
            sums.AbsoluteM += Math.Abs(force) * reach;
            if (force > 0d)
            {
                sums.CompressionN += force;
                sums.CompressionMx += force * dy;
                sums.CompressionMy += force * dx;
            }
            else if (force < 0d)
            {
                sums.TensionN += force;
                sums.TensionMx += force * dy;
                sums.TensionMy += force * dx;
            }
            // K is the derivative of (N, Mx, My) with respect to (u0, u1, u2): K01 = ∫E·dy, K11 =
            // ∫E·dy², K12 = ∫E·dy·dx.
            var stiffness = tangent * area;
            sums.K00 += stiffness;
            sums.K01 += stiffness * dy;
            sums.K02 += stiffness * dx;
            sums.K11 += stiffness * dy * dy;
            sums.K12 += stiffness * dy * dx;
            sums.K22 += stiffness * dx * dx;
        }

        /// <summary>
        /// Builds kinks.Length + 1 band laws, e.g. kinks {0, 0.002} give (−∞, 0], (0, 0.002] and
        /// (0.002, +∞). If any Gauss weight is not positive (NaN included), it returns an array of
        /// nulls instead.
        /// </summary>
        private static BandLaw[] BandLaws(StressStrainProfile law, double[] kinks, double heldPast, double[] gauss)
        {
            var bands = new BandLaw[kinks.Length + 1];
            for (int i = 3; i < gauss.Length; i += 4)
            {
                if (!(gauss[i] > 0d))
                    return bands;
            }
            for (int band = 0; band < bands.Length; band++)
            {
                bands[band] = BandLaw.Of(
                    law,
                    band == 0 ? double.NegativeInfinity : kinks[band - 1],
                    band == kinks.Length ? double.PositiveInfinity : kinks[band],
                    heldPast);
            }
            return bands;
        }

        private static double[] Moments(double[] gauss)
        {
            // One block of 16 moments per triangle; point index i maps to block i / 24, e.g. i =
            // 28 lands in triangle 1, slots 16–31.
            var moments = new double[gauss.Length / GaussStride * MomentCount];
            for (int i = 0; i < gauss.Length; i += 4)
                AddPointMoments(moments.AsSpan(i / GaussStride * MomentCount, MomentCount), gauss[i], gauss[i + 1], gauss[i + 2], gauss[i + 3]);
            return moments;
        }

        /// <summary>
        /// Computes the same 16 moments as Moments, but from raw vertex coordinates rather than
        /// precomputed points.
        /// </summary>
        private void AddTriangleMoments(Span<double> into, double x0, double y0, double x1, double y1, double x2, double y2)
        {
            var area = 0.5 * ((x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0));
            AddPointMoments(into, x0, y0, x1, y1, x2, y2, A1, A1, W1 * area);
            AddPointMoments(into, x0, y0, x1, y1, x2, y2, A1, 0.10810301816807, W1 * area);
            AddPointMoments(into, x0, y0, x1, y1, x2, y2, 0.10810301816807, A1, W1 * area);
            AddPointMoments(into, x0, y0, x1, y1, x2, y2, A2, A2, W2 * area);
            AddPointMoments(into, x0, y0, x1, y1, x2, y2, A2, 0.816847572980458, W2 * area);
            AddPointMoments(into, x0, y0, x1, y1, x2, y2, 0.816847572980458, A2, W2 * area);
        }

        private void AddPointMoments(Span<double> into, double x0, double y0, double x1, double y1, double x2, double y2, double l1, double l2, double weight)
        {
            var l0 = 1d - l1 - l2;
            var dx = l0 * x0 + l1 * x1 + l2 * x2 - _xc;
            var dy = l0 * y0 + l1 * y1 + l2 * y2 - _yc;
            AddPointMoments(into, dx, dy, Math.Sqrt(dx * dx + dy * dy), weight);
        }

        private static void AddPointMoments(Span<double> m, double dx, double dy, double r, double w)
        {
            m[0] += w;
            m[1] += w * dx;
            m[2] += w * dy;
            m[3] += w * dx * dx;
            m[4] += w * dx * dy;
            m[5] += w * dy * dy;
            m[6] += w * dx * dx * dx;
            m[7] += w * dx * dx * dy;
            m[8] += w * dx * dy * dy;
            m[9] += w * dy * dy * dy;
            m[10] += w * r;
            m[11] += w * r * dx;
            m[12] += w * r * dy;
            m[13] += w * r * dx * dx;
            m[14] += w * r * dx * dy;
            m[15] += w * r * dy * dy;
        }

        /// <summary>
        /// Adds one triangle's 16 moments into a running total, slot by slot.
        /// </summary>
        private static void AddMoments(Span<double> into, ReadOnlySpan<double> moments)
        {
            for (int i = 0; i < MomentCount; i++)
                into[i] += moments[i];
        }
    }
}
