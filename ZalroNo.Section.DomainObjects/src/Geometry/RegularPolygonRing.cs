namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// The ring of a regular polygon, given its centre, circumradius and number of sides.
/// </summary>
internal static class RegularPolygonRing
{
    /// <returns>
    /// The ring's vertices counter-clockwise, closed.
    /// </returns>
    public static (double X, double Y)[] Closed(
        double centerX, double centerY, double circumradius, int sides)
    {
        var ring = new (double X, double Y)[sides + 1];
        for (var i = 0; i < sides; i++)
        {
            // Vertex 0 lies on +X and the angles rise, which gives counter-clockwise order.
            var theta = i * 2 * Math.PI / sides;
            ring[i] = (
                centerX + circumradius * Math.Cos(theta),
                centerY + circumradius * Math.Sin(theta));
        }
        // The extra slot repeats the first vertex to close the ring.
        ring[sides] = ring[0];
        return ring;
    }
}
