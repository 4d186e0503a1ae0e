/*
 * Carries the gross section properties, the strand centroid, the tendon area and the net concrete
 * properties that prestress loss work takes as input. Every property is required and init-only, so
 * an instance must be fully set when it is built and cannot change afterward.
 */
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>Section properties used to work out prestress losses.</summary>
public sealed record PrestressLossBasis
{
    public required Area GrossArea { get; init; }

    public required AreaMomentOfInertia GrossSecondMoment { get; init; }

    public required AreaMomentOfInertia GrossSecondMomentYY { get; init; }

    /// <summary>
    /// The product moment, together with both second moments, fixes the gross section's inertia
    /// about any rotated axis.
    /// </summary>
    public required AreaMomentOfInertia GrossProductMoment { get; init; }

    public required Length StrandCentroidX { get; init; }

    public required Length StrandCentroidY { get; init; }

    public required Length GrossReferenceX { get; init; }

    public required Length GrossReferenceY { get; init; }

    public required Area TendonArea { get; init; }

    public required Area NetConcreteArea { get; init; }

    public required AreaMomentOfInertia ConcreteSecondMoment { get; init; }

    public required Point ConcreteCentroid { get; init; }
}
