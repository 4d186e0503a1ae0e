using NetTopologySuite.Geometries;

namespace ZalroNo.Section.DomainObjects.Geometry;

internal static partial class WebWidthScan
{
    /// <summary>
    /// Writes every edge of <paramref name="rings"/> that crosses the main axis into <paramref name="buffer"/>,
    /// from edge <paramref name="firstEdge"/> on, as across and level of its start then of its end, growing the
    /// buffer as needed. Each ring is closed, its last coordinate repeating its first. Returns the edge count
    /// including the <paramref name="firstEdge"/> already there.
    /// </summary>
    private static int CollectEdges<TSlices>(IEnumerable<Coordinate[]> rings, ref double[] buffer, int firstEdge)
        where TSlices : IWebSlices
    {
        var count = firstEdge;
        foreach (var ring in rings)
        {
            for (var i = 0; i + 1 < ring.Length; i++)
            {
                double level1 = TSlices.Level(ring[i]);
                double level2 = TSlices.Level(ring[i + 1]);
                // An edge along a level crosses nothing.
                if (level1 == level2) continue;

                if ((count + 1) * EdgeStride > buffer.Length) Grow(ref buffer, count * EdgeStride);
                var offset = count * EdgeStride;
                buffer[offset] = TSlices.Across(ring[i]);
                buffer[offset + 1] = level1;
                buffer[offset + 2] = TSlices.Across(ring[i + 1]);
                buffer[offset + 3] = level2;
                count++;
            }
        }

        return count;
    }
}
