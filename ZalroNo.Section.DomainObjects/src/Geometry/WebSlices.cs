namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// Horizontal web sections: the level is y, the position across is x.
/// </summary>
internal readonly struct HorizontalSlices : IWebSlices
{
    public static double Level(NetTopologySuite.Geometries.Coordinate c) => c.Y;

    public static double Across(NetTopologySuite.Geometries.Coordinate c) => c.X;
}

/// <summary>
/// Vertical web sections: the level is x and the position across is y, mirroring HorizontalSlices.
/// </summary>
internal readonly struct VerticalSlices : IWebSlices
{
    public static double Level(NetTopologySuite.Geometries.Coordinate c) => c.X;

    public static double Across(NetTopologySuite.Geometries.Coordinate c) => c.Y;
}
