using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>A line drawn dashed, as the points it runs through; a boundary whose free ends stand on it was cut short there.</summary>
internal sealed record CadBrokenLine(ImmutableArray<Point> Points);
