using NetTopologySuite.Geometries;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// The direction a web is sliced in: which coordinate is the level and which runs across it.
/// </summary>
internal interface IWebSlices
{
    static abstract double Level(Coordinate c);

    static abstract double Across(Coordinate c);
}
