using System;
using System.Collections.Immutable;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// Discriminated union (sum type) for concrete geometry regions.
/// Polygons use ImmutableArray to preserve vertex ordering without cloning overhead.
/// </summary>
public abstract record ConcreteRegion
{
    /// <summary>
    /// Private so that new region kinds are declared as nested records here. Any switch over
    /// SolidPolygon, VoidPolygon and VoidCircle must gain a branch when one is added.
    /// </summary>
    private ConcreteRegion() { }

    /// Solid polygon: chain of section points defining a concrete outline.
    public sealed record SolidPolygon(ImmutableArray<SectionPoint> Vertices) : ConcreteRegion;

    /// Void polygon: chain of section points tracing an opening boundary.
    public sealed record VoidPolygon(ImmutableArray<SectionPoint> Vertices) : ConcreteRegion;

    /// Circular void (e.g., post-tension duct): centre point and radius in metres.
    public sealed record VoidCircle(SectionPoint Centre, double Radius_m) : ConcreteRegion;
}
