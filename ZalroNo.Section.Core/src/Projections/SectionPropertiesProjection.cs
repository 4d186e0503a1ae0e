using ZalroNo.Section.Analysis;
using UnitsNet;

namespace ZalroNo.Section.Core.Projections;

/// <summary>Geometric and inertia properties of a design section ready to render on any surface.</summary>
public readonly record struct SectionPropertiesProjection(
    Area Area,
    LinearDensity Weight,
    Length CentroidY,
    Length ElasticCentroidY,
    AreaMomentOfInertia Ixx,
    AreaMomentOfInertia Iyy)
{
    /// <summary>
    /// Both centroids are Length and both inertias are AreaMomentOfInertia, so swapping either pair
    /// here would still compile. The argument order must match the parameters.
    /// </summary>
    public static SectionPropertiesProjection FromSection(ConcreteSection section) => new(
        section.GeometricProps.Area.Value,
        section.GeometricProps.Mass.Value,
        section.GeometricCentroid.Y,
        section.ElasticCentroid.Y,
        section.GeometricProps.I_xx.Value,
        section.GeometricProps.I_yy.Value);
}
