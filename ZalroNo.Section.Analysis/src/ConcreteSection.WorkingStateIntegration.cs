namespace ZalroNo.Section.Analysis;

public partial class ConcreteSection
{
    private sealed partial class WorkingStateIntegrand
    {
        /// <summary>
        /// The sums of the whole section at the strain plane <paramref name="u"/>: every meshed part, the grout's
        /// correction and the lumped reinforcement.
        /// </summary>
        /// <remarks>
        /// A cluster whose strain range lies inside one band of its law is integrated exactly from its summed moments;
        /// the others are opened down to their triangles, and a triangle that spans a kink is cut at it and each piece
        /// taken by the six-point rule.
        /// </remarks>
        public WorkingStateSums Integrate(ReadOnlySpan<double> u)
        {
            var sums = new WorkingStateSums();
            Span<double> ax = stackalloc double[16], ay = stackalloc double[16], asn = stackalloc double[16];
            Span<double> bx = stackalloc double[16], by = stackalloc double[16], bsn = stackalloc double[16];
            var pending = new Stack<int>(TriangleClusters.MaxPending);

            foreach (var part in _meshed)
            {
                var clusters = part.Clusters;
                pending.Push(0);
                while (pending.Count > 0)
                {
                    var index = pending.Pop();
                    var node = clusters.Nodes[index];
                    if (node.Count == 0)
                        continue;
                    var (low, high) = StrainRange(u, node.OxMin, node.OxMax, node.OyMin, node.OyMax);
                    // A region wholly below the strain the law is inert at carries nothing.
                    if (high < part.InertBelowStrain)
                        continue;
                    if (BandOf(part.Kinks, low, high) is int band && part.Bands[band] is { } law)
                    {
                        if (!law.Inert)
                            AddBand(ref sums, u, law, clusters.Moments.AsSpan(index * MomentCount, MomentCount));
                        continue;
                    }
                    if (node.Left >= 0)
                    {
                        pending.Push(node.Right);
                        pending.Push(node.Left);
                        continue;
                    }
                    for (var q = node.Start; q < node.Start + node.Count; q++)
                        MeshedTriangle(ref sums, u, part, clusters.Order[q], ax, ay, asn, bx, by, bsn);
                }
            }

            foreach (var part in _grout)
            {
                var t = part.Triangle;
                double m0 = StrainAt(u, t.X0, t.Y0), m1 = StrainAt(u, t.X1, t.Y1), m2 = StrainAt(u, t.X2, t.Y2);
                // The grout's area is meshed with the member, so the member's reading of it is taken off and the grout's
                // own, offset by its strain at stressing, put in its place.
                GroutBands(ref sums, u, part, GroutStrain.AsTheMember, m0, m1, m2, ax, ay, asn, bx, by, bsn);
                GroutBands(ref sums, u, part, GroutStrain.Offset,
                    m0 - _ductGrout.StrainAtStressing(t.X0, t.Y0),
                    m1 - _ductGrout.StrainAtStressing(t.X1, t.Y1),
                    m2 - _ductGrout.StrainAtStressing(t.X2, t.Y2),
                    ax, ay, asn, bx, by, bsn);
            }

            foreach (var part in _lumped)
            {
                var x = part.Centroid.X.Meters;
                var y = part.Centroid.Y.Meters;
                var strain = StrainAt(u, x, y) + part.PrestrainOffset;
                Accumulate(ref sums, x, y, part.Area, part.Law.StressInPascals(strain), part.Law.TangentModulusInPascals(strain));
            }

            return sums;
        }

        /// <summary>
        /// The axial force of the meshed concrete inside the box under <paramref name="plane"/>, compression negative.
        /// </summary>
        public double NormalForceIn(WorkingStrainPlane plane, double minX, double maxX, double minY, double maxY)
        {
            var key = (BitConverter.DoubleToInt64Bits(minX), BitConverter.DoubleToInt64Bits(maxX),
                BitConverter.DoubleToInt64Bits(minY), BitConverter.DoubleToInt64Bits(maxY));
            var regions = _boxRegions.GetOrAdd(key, _ => RegionsIn(minX, maxX, minY, maxY));
            ReadOnlySpan<double> u = [plane.Epsilon0, plane.KappaX, plane.KappaY];
            double normal = 0d;
            for (int part = 0; part < regions.Length; part++)
            {
                foreach (var region in regions[part])
                {
                    // A triangle clipped to a box stays convex, so a fan from its first corner covers it.
                    for (int k = 1; k + 1 < region.X.Length; k++)
                        NormalForceOfTriangle(ref normal, u, _meshed[part], region.X[0], region.Y[0], region.X[k], region.Y[k], region.X[k + 1], region.Y[k + 1]);
                }
            }
            return -normal;
        }

        /// <summary>One meshed triangle: whole where one band of its law holds over it, else cut at the kinks it spans.</summary>
        private void MeshedTriangle(ref WorkingStateSums sums, ReadOnlySpan<double> u, MeshedPart part, int triangle,
            Span<double> ax, Span<double> ay, Span<double> asn, Span<double> bx, Span<double> by, Span<double> bsn)
        {
            var offsets = part.VertexOffsets.AsSpan(6 * triangle, 6);
            double s0 = u[0] + u[1] * offsets[1] + u[2] * offsets[0];
            double s1 = u[0] + u[1] * offsets[3] + u[2] * offsets[2];
            double s2 = u[0] + u[1] * offsets[5] + u[2] * offsets[4];
            var low = Math.Min(s0, Math.Min(s1, s2));
            var high = Math.Max(s0, Math.Max(s1, s2));
            if (high < part.InertBelowStrain)
                return;
            if (BandOf(part.Kinks, low, high) is int band && !(low < part.StressHeldPast && part.StressHeldPast < high))
            {
                if (part.Bands[band] is { } law)
                {
                    if (!law.Inert)
                        AddBand(ref sums, u, law, part.Moments.AsSpan(triangle * MomentCount, MomentCount));
                }
                else
                {
                    PrecomputedTriangle(ref sums, u, part, triangle * GaussStride);
                }
                return;
            }

            var xs = part.Triangles.Xs;
            var ys = part.Triangles.Ys;
            var at = 3 * triangle;
            var below = double.NegativeInfinity;
            var next = 0;
            while (true)
            {
                // The next cut above the last: a kink, or the strain past which the stress is held, whichever is lower.
                while (next < part.Kinks.Length && part.Kinks[next] <= Math.Max(low, below))
                    next++;
                var above = next < part.Kinks.Length && part.Kinks[next] < high ? part.Kinks[next] : double.PositiveInfinity;
                if (part.StressHeldPast > Math.Max(low, below) && part.StressHeldPast < Math.Min(high, above))
                    above = part.StressHeldPast;

                var count = 3;
                ax[0] = xs[at]; ay[0] = ys[at]; asn[0] = s0;
                ax[1] = xs[at + 1]; ay[1] = ys[at + 1]; asn[1] = s1;
                ax[2] = xs[at + 2]; ay[2] = ys[at + 2]; asn[2] = s2;
                if (below > double.NegativeInfinity)
                    count = LinearTriangularElement.ClipPolygon(ax, ay, asn, count, below, true, bx, by, bsn);
                if (above < double.PositiveInfinity)
                    count = LinearTriangularElement.ClipPolygon(ax, ay, asn, count, above, false, bx, by, bsn);
                for (int k = 1; k + 1 < count; k++)
                    Triangle(ref sums, u, part, ax[0], ay[0], ax[k], ay[k], ax[k + 1], ay[k + 1]);

                if (above == double.PositiveInfinity)
                    return;
                below = above;
            }
        }

        /// <summary>The least and greatest strain of the plane over a box of offsets from the centroid.</summary>
        private static (double Low, double High) StrainRange(ReadOnlySpan<double> u, double oxMin, double oxMax, double oyMin, double oyMax)
        {
            var (xLow, xHigh) = u[2] >= 0 ? (u[2] * oxMin, u[2] * oxMax) : (u[2] * oxMax, u[2] * oxMin);
            var (yLow, yHigh) = u[1] >= 0 ? (u[1] * oyMin, u[1] * oyMax) : (u[1] * oyMax, u[1] * oyMin);
            return (u[0] + xLow + yLow, u[0] + xHigh + yHigh);
        }

        /// <summary>The band between two neighbouring kinks that holds the whole strain range, or null where a kink lies inside it.</summary>
        private static int? BandOf(double[] kinks, double low, double high)
        {
            var band = 0;
            while (band < kinks.Length && kinks[band] <= low)
                band++;
            return band == kinks.Length || high <= kinks[band] ? band : null;
        }
    }
}
