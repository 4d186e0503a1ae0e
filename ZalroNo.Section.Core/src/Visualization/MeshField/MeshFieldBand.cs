using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization.MeshField;

/// <summary>
/// One band of the stress or strain field drawn over the mesh: the
/// triangles of the field trimmed to that band's value range.
/// </summary>
/// <param name="Index">The band's position in <see cref="MeshFieldScale.Bands"/>, 0 for the lowest.</param>
/// <param name="Lower">Lower edge of the band in the field's unit.</param>
/// <param name="Upper">Upper edge of the band, exclusive except in the last band.</param>
/// <param name="RampPosition">The band's position along the colour ramp.</param>
/// <param name="Polygons">The trimmed triangles, each a closed ring of section coordinates.</param>
public sealed record MeshFieldBand(
    int Index,
    double Lower,
    double Upper,
    double RampPosition,
    IReadOnlyList<IReadOnlyList<Point2D>> Polygons);
