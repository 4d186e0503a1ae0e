/*
 * Turns geometry state into a concrete surface, using the polygon of the section's render outline.
 */
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using NetTopologySuite.Geometries;
namespace ZalroNo.Section.Core.Services;
public static class SectionConcreteSurface
{
    public static ConcreteSurface For(GeometryState geometry)
        => ConcreteSurface.Of(OutlineOf(geometry));

    /// <summary>
    /// Yields null when no render outline is built, and For passes that null on.
    /// </summary>
    public static Geometry? OutlineOf(GeometryState geometry)
        => SectionGeometryBuilder.BuildRenderOutline(geometry)?.Polygon;
}
