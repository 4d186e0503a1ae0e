using System.Buffers;
using ZalroNo.Section.NumericExtensions;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// A sweep across one axis of a polygonal ring set, taken at every level at which some edge starts or
/// stops crossing the main axis.
/// </summary>
internal static partial class WebWidthScan
{
    /// <summary>
    /// Offset below and above a found width at which IsADrawnLine measures again, in the rings' own
    /// units.
    /// </summary>
    private const double DraftingResolution = 1.0e-3;
    /// <summary>
    /// Slack with which WidthAt counts a level as inside a ribbon, so a level on a ribbon boundary
    /// matches the ribbons on both sides of it.
    /// </summary>
    private const double Tolerance = 1.0e-9;
    /// <summary>
    /// Each edge takes four doubles: across and level of its start, then across and level of its
    /// end. Edge k starts at index 4k.
    /// </summary>
    private const int EdgeStride = 4;
    private const int InitialEdgeCapacity = 64;

    /// <summary>
    /// The narrowest web in <paramref name="rings"/> between <paramref name="lower"/> and
    /// <paramref name="upper"/>: the narrowest width of material above zero that is not a drawn line, and
    /// the level it was found at. <c>+∞</c> when no such width exists.
    /// </summary>
    public static (double Width, double Level) Narrowest<TSlices>(
        IEnumerable<Coordinate[]> rings, double lower, double upper)
        where TSlices : IWebSlices
    {
        var intSupport = ArrayPool<double>.Shared;
        double[] rational = intSupport.Rent(256);
        double[]? levels = null;
        double[]? crossings = null;

        try
        {
            // The buffer is passed by ref, so the finally below returns whichever array it ends up
            // as.
            int edgeCount = CollectEdges<TSlices>(rings, ref rational, 0);
            var edges = rational.AsSpan(0, edgeCount * EdgeStride);

            // Only a level with an edge starting or stopping there marks a change in material; and
            // between two of lower, upper and those levels the material does not change.
            levels = intSupport.Rent(2 * edgeCount + 2);
            // Each edge gives at most two levels, plus lower and upper, hence 2·edgeCount + 2
            // slots.
            var levelCount = 0;
            for (var i = 0; i < edges.Length; i += EdgeStride)
            {
                double low = edges[i + 1];
                double high = edges[i + 3];
                // Only levels strictly inside the limits are taken here. The limits themselves are
                // added once below, so the sweep never leaves them.
                if (low > lower && low < upper) levels[levelCount++] = low;
                if (high > lower && high < upper) levels[levelCount++] = high;
            }

            levels[levelCount++] = lower;
            levels[levelCount++] = upper;
            var sorted = levels.AsSpan(0, DistinctAscending.InPlaceKeepingFirstOfEqual(levels.AsSpan(0, levelCount)));

            // One slot per edge is enough, since each spanning edge gives one crossing.
            crossings = intSupport.Rent(int.Max(edgeCount, 1));
            // An infinite limit sends the search to the per-ribbon filter. The incremental sweep
            // is used only between finite limits.
            if (!double.IsFinite(lower) || !double.IsFinite(upper))
            {
                return NarrowestByFullScan(edges, sorted, crossings, lower, upper);
            }

            // The sweep needs the ribbons in ascending order, as this loop visits them.
            var spanning = new SpanningEdges(edges, edgeCount);
            var width = double.PositiveInfinity;
            var at = upper;

            try
            {
                for (var i = 0; i + 1 < sorted.Length; i++)
                {
                    var spanningEdges = spanning.Spanning(sorted[i], sorted[i + 1]);
                    // Each inner level is measured twice, as the top of the ribbon below and the
                    // bottom of the ribbon above, with different spanning edges. Where a flange
                    // ends, the two widths differ and the narrower one counts.
                    foreach (var level in sorted.Slice(i, 2))
                    {
                        var candidate = MaterialAt(edges, spanningEdges, level, crossings);
                        // Zero is no material. A tie keeps the lower level found first.
                        if (candidate <= 0 || candidate >= width) continue;
                        if (IsADrawnLine(edges, sorted, crossings, lower, upper, level, candidate))
                            continue;

                        width = candidate;
                        at = level;
                    }
                }

                // When no level qualified, this stays (+∞, upper).
                return (width, at);
            }

            finally
            {
                // SpanningEdges holds its own pooled arrays, which are returned before the outer
                // buffers.
                spanning.Return();
            }
        }

        finally
        {
            intSupport.Return(rational, clearArray: false);
            if (levels is not null) intSupport.Return(levels, clearArray: false);
            if (crossings is not null) intSupport.Return(crossings, clearArray: false);
        }
    }

    /// <summary>The narrowest live width, at a level that has material spanning it at all.</summary>
    private static (double Width, double Level) NarrowestByFullScan(
        ReadOnlySpan<double> edges, ReadOnlySpan<double> sorted, Span<double> crossings,
        double lower, double upper)
    {
        var width = double.PositiveInfinity;
        var level = upper;
        for (var i = 0; i + 1 < sorted.Length; i++)
        {
            // Both ribbon ENDS.
            foreach (var l in sorted.Slice(i, 2))
            {
                double w = MaterialAt(edges, sorted[i], sorted[i + 1], l, crossings);
                if (w <= 0 || w >= width) continue;
                if (IsADrawnLine(edges, sorted, crossings, lower, upper, l, w)) continue;
                width = w;
                level = l;
            }
        }

        return (width, level);
    }

    /// <summary>
    /// The material's width at <paramref name="level"/> from only the edges that span the whole ribbon
    /// listed in <paramref name="spanning"/>.
    /// </summary>
    private static double MaterialAt(
        ReadOnlySpan<double> edges, ReadOnlySpan<int> spanning, double level, Span<double> scratch)
    {
        var count = 0;
        foreach (var edge in spanning)
        {
            var offset = edge * EdgeStride;
            double across1 = edges[offset];
            double level1 = edges[offset + 1];
            double across2 = edges[offset + 2];
            double level2 = edges[offset + 3];
            // Linear interpolation along the edge. The edge (0, 0)→(0.2, 1) at level 0.25 gives
            // 0.05.
            scratch[count++] = across1 + (level - level1) / (level2 - level1) * (across2 - across1);
        }

        return PairedOff(scratch[..count]);
    }

    /// <summary>
    /// Whether the width found at <paramref name="level"/> is only a drawn line: the material one
    /// <see cref="DraftingResolution"/> below and above it, where that lies within the limits, is at
    /// least twice as wide. False when neither side lies within the limits.
    /// </summary>
    private static bool IsADrawnLine(
        ReadOnlySpan<double> edges, ReadOnlySpan<double> levels, Span<double> scratch,
        double lower, double upper, double level, double width)
    {
        var lowLevel = level - DraftingResolution;
        var highLevel = level + DraftingResolution;

        var spanned = false;
        foreach (var end in new[] { lowLevel, highLevel })
        {
            if (!(end >= lower && end <= upper)) continue;
            spanned = true;
            // A side must be at least twice as wide: 0.002 with 0.3 on both sides is a drawn line.
            // A NaN side fails this test, so the width counts as real.
            if (!(WidthAt(edges, levels, scratch, end) >= 2 * width)) return false;
        }

        return spanned;
    }

    /// <summary>
    /// The narrowest material width among the ribbons whose levels take in <paramref name="level"/>
    /// (within <see cref="Tolerance"/>); zero when none does, NaN as soon as one gives NaN.
    /// </summary>
    private static double WidthAt(
        ReadOnlySpan<double> edges, ReadOnlySpan<double> levels, Span<double> scratch,
        double level)
    {
        var found = false;
        var narrowest = 0.0;
        for (var i = 0; i + 1 < levels.Length; i++)
        {
            // A level on a boundary falls within both neighbouring ribbons, and the narrower width
            // of the two is kept.
            if (!(levels[i] - Tolerance <= level && level <= levels[i + 1] + Tolerance)) continue;
            var width = MaterialAt(edges, levels[i], levels[i + 1], level, scratch);
            if (!found)
            {
                narrowest = width;
                found = true;
                if (double.IsNaN(width)) return width;
                continue;
            }

            // NaN is never less than narrowest, so it is caught in the else branch.
            if (width < narrowest) narrowest = width;
            else if (double.IsNaN(width)) return width;
        }

        return narrowest;
    }

    /// <summary>
    /// The material's width across its main axis, from the edges of the profile's ring set. One
    /// <see cref="WebWidthStrip"/> between each pair of adjacent distinct levels at which some edge STARTS
    /// or STOPS crossing the main axis: nothing changes between two of them.
    /// </summary>
    public static IReadOnlyList<WebWidthStrip> Profile<TSlices>(IEnumerable<Coordinate[]> rings)
        where TSlices : IWebSlices
    {
        var intSupport = ArrayPool<double>.Shared;
        double[] rational = intSupport.Rent(256);
        double[]? levels = null;
        double[]? crossings = null;
        try
        {
            int edgeCount = CollectEdges<TSlices>(rings, ref rational, 0);
            var edges = rational.AsSpan(0, edgeCount * EdgeStride);

            levels = intSupport.Rent(int.Max(2 * edgeCount, 1));
            var sorted = DistinctLevels(edges, levels);

            crossings = intSupport.Rent(int.Max(edgeCount, 1));
            // Fewer than two distinct levels, for example no edges at all, give an empty profile.
            var strips = new WebWidthStrip[int.Max(sorted.Length - 1, 0)];
            for (var i = 0; i < strips.Length; i++)
            {
                double low = sorted[i];
                double high = sorted[i + 1];
                strips[i] = new WebWidthStrip(
                    Low: low,
                    High: high,
                    WidthAtLow: MaterialAt(edges, low, high, low, crossings),
                    WidthAtHigh: MaterialAt(edges, low, high, high, crossings));
            }

            return strips;
        }

        finally
        {
            intSupport.Return(rational, clearArray: false);
            if (levels is not null) intSupport.Return(levels, clearArray: false);
            if (crossings is not null) intSupport.Return(crossings, clearArray: false);
        }
    }

    /// <summary>
    /// The lowest level at which the holes take at least half the width of the section, interpolated
    /// linearly within a strip; <c>null</c> when no level does.
    /// </summary>
    public static double? HalfVoidLevel(IReadOnlyList<Coordinate[]> shells, IReadOnlyList<Coordinate[]> holes)
    {
        var intSupport = ArrayPool<double>.Shared;
        double[] rational = intSupport.Rent(256);
        double[]? levels = null;
        double[]? crossings = null;
        try
        {
            int shellCount = CollectEdges<HorizontalSlices>(shells, ref rational, 0);
            // Hole edges are appended after the shell edges, so holesOnly below is the tail of
            // edges. edgeCount counts both.
            int edgeCount = CollectEdges<HorizontalSlices>(holes, ref rational, shellCount);
            var edges = rational.AsSpan(0, edgeCount * EdgeStride);
            // The holes' edges alone.
            ReadOnlySpan<double> holesOnly = edges[(shellCount * EdgeStride)..];

            levels = intSupport.Rent(int.Max(2 * edgeCount, 1));
            var sorted = DistinctLevels(edges, levels);

            crossings = intSupport.Rent(int.Max(edgeCount, 1));
            for (var i = 0; i + 1 < sorted.Length; i++)
            {
                double low = sorted[i];
                double high = sorted[i + 1];
                // Holes alone give the hole width H, and all edges together give the material S −
                // H by even-odd pairing. The difference 2H − S is twice the margin of H over half
                // of S. Shell 0..0.6 with hole 0.1..0.4 gives 0.3 − 0.3 = 0, which qualifies.
                var doubledMarginAtLow = MaterialAt(holesOnly, low, high, low, crossings)
                                         - MaterialAt(edges, low, high, low, crossings);
                var doubledMarginAtHigh = MaterialAt(holesOnly, low, high, high, crossings)
                                          - MaterialAt(edges, low, high, high, crossings);
                // Strips ascend, so the first hit is the lowest level.
                if (doubledMarginAtLow >= 0) return low;
                if (doubledMarginAtHigh >= 0)
                    return low + (high - low) * doubledMarginAtLow / (doubledMarginAtLow - doubledMarginAtHigh);
            }

            return null;
        }

        finally
        {
            intSupport.Return(rational, clearArray: false);
            if (levels is not null) intSupport.Return(levels, clearArray: false);
            if (crossings is not null) intSupport.Return(crossings, clearArray: false);
        }
    }

    /// <summary>Replaces <paramref name="buffer"/> by a pooled one twice as large, keeping its first <paramref name="used"/> values.</summary>
    private static void Grow(ref double[] buffer, int used)
    {
        var pool = ArrayPool<double>.Shared;
        // The old array goes back to the pool. Spans taken from it before the call must not be
        // used afterwards.
        double[] grown = pool.Rent(2 * buffer.Length);
        buffer.AsSpan(0, used).CopyTo(grown);
        pool.Return(buffer, clearArray: false);
        buffer = grown;
    }

    /// <summary>Both levels of every edge, ascending and without repeats.</summary>
    private static ReadOnlySpan<double> DistinctLevels(ReadOnlySpan<double> edges, double[] levelBuffer)
    {
        var count = 0;
        for (var i = 0; i < edges.Length; i += EdgeStride)
        {
            levelBuffer[count++] = edges[i + 1];
            levelBuffer[count++] = edges[i + 3];
        }

        return levelBuffer.AsSpan(0, DistinctAscending.InPlaceKeepingFirstOfEqual(levelBuffer.AsSpan(0, count)));
    }

    /// <summary>
    /// The material's width at <paramref name="level"/> from the edges that span the whole ribbon between
    /// <paramref name="low"/> and <paramref name="high"/>.
    /// </summary>
    private static double MaterialAt(
        ReadOnlySpan<double> edges, double low, double high, double level, Span<double> scratch)
    {
        var count = 0;
        for (var i = 0; i < edges.Length; i += EdgeStride)
        {
            double across1 = edges[i];
            double level1 = edges[i + 1];
            double across2 = edges[i + 2];
            double level2 = edges[i + 3];
            // Levels differ within a ribbon (low < high), so a horizontal edge never spans one and
            // level2 − level1 is never zero below.
            if (Math.Min(level1, level2) <= low && Math.Max(level1, level2) >= high)
            {
                scratch[count++] = across1 + (level - level1) / (level2 - level1) * (across2 - across1);
            }
        }

        return PairedOff(scratch[..count]);
    }

    /// <summary>The summed length between consecutive pairs of the sorted crossings.</summary>
    private static double PairedOff(Span<double> crossings)
    {
        // Sorts the caller's scratch in place. Crossings 0, 0.1, 0.3, 0.5 pair to 0.1 + 0.2 = 0.3:
        // material either side of a hole.
        crossings.Sort();
        var width = 0.0;
        // With an odd count, the last crossing is left unpaired and ignored.
        for (var i = 0; i + 1 < crossings.Length; i += 2)
        {
            width += crossings[i + 1] - crossings[i];
        }

        return width;
    }

    /// <summary>
    /// The edges spanning each ribbon of an ascending sweep, kept in pooled buffers until
    /// <see cref="Return"/>.
    /// </summary>
    private sealed class SpanningEdges
    {
        private readonly double[] _bottoms;
        private readonly double[] _tops;
        private readonly int[] _byBottom;
        private readonly int[] _active;
        private readonly int _edgeCount;
        private int _added;
        private int _activeCount;

        public SpanningEdges(ReadOnlySpan<double> edges, int edgeCount)
        {
            _edgeCount = edgeCount;
            _bottoms = ArrayPool<double>.Shared.Rent(int.Max(edgeCount, 1));
            _tops = ArrayPool<double>.Shared.Rent(int.Max(edgeCount, 1));
            _byBottom = ArrayPool<int>.Shared.Rent(int.Max(edgeCount, 1));
            _active = ArrayPool<int>.Shared.Rent(int.Max(edgeCount, 1));
            double[] keys = ArrayPool<double>.Shared.Rent(int.Max(edgeCount, 1));
            for (var i = 0; i < edgeCount; i++)
            {
                double start = edges[i * EdgeStride + 1];
                double end = edges[i * EdgeStride + 3];
                _bottoms[i] = Math.Min(start, end);
                _tops[i] = Math.Max(start, end);
                keys[i] = _bottoms[i];
                _byBottom[i] = i;
            }

            // Sorts the indices by bottom level. Spanning walks this order, adding each edge once,
            // so _active never needs more than edgeCount slots.
            Array.Sort(keys, _byBottom, 0, edgeCount);
            ArrayPool<double>.Shared.Return(keys, clearArray: false);
        }

        /// <summary>The edges spanning from <paramref name="low"/> to <paramref name="high"/>; calls must ascend.</summary>
        public ReadOnlySpan<int> Spanning(double low, double high)
        {
            // Adds every edge starting at or below low.
            while (_added < _edgeCount && !(_bottoms[_byBottom[_added]] > low))
            {
                _active[_activeCount++] = _byBottom[_added++];
            }

            var kept = 0;
            for (var i = 0; i < _activeCount; i++)
            {
                int edge = _active[i];
                // Drops edges ending below high. Later calls only raise high, so a dropped edge is
                // never needed again.
                if (_tops[edge] >= high)
                {
                    _active[kept++] = edge;
                }
            }

            _activeCount = kept;
            // The span aliases _active and is valid only until the next Spanning or Return.
            return _active.AsSpan(0, _activeCount);
        }

        public void Return()
        {
            // Call once, after the last Spanning.
            ArrayPool<double>.Shared.Return(_bottoms, clearArray: false);
            ArrayPool<double>.Shared.Return(_tops, clearArray: false);
            ArrayPool<int>.Shared.Return(_byBottom, clearArray: false);
            ArrayPool<int>.Shared.Return(_active, clearArray: false);
        }
    }
}
