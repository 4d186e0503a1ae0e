namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// A vertex of a traced outline: its position and the bulge of the segment leaving it (zero by default).
/// </summary>
public readonly record struct TracedVertex(Point Position, double Bulge = 0d);
