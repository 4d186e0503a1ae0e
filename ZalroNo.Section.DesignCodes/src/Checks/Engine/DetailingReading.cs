using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using NetTopologySuite.Geometries;
using UnitsNet;

#pragma warning disable CA1716 // `Engine` namespace — applicability-engine reading.

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// Detailing facts — bar centroids, links, laps, overall depth — harvested once and read by the
/// links, anchorage, and lap applicability rules. <see cref="PlacedCage"/> is lazy because only
/// the closed-link path needs it.
/// </summary>
public sealed record DetailingReading
{
    /// <summary>Reinforcement-bar centroids with their diameters.</summary>
    public required IReadOnlyList<DetailingBar> Bars { get; init; }

    /// <summary>Diameter assumed for the bars the centroid set alone omits, in mm.</summary>
    public required double DefaultBarDiameter_mm { get; init; }

    /// <summary>The design lap lengths.</summary>
    public required SectionLaps Laps { get; init; }

    /// <summary>The links reinforcement.</summary>
    public required LinksReading Links { get; init; }

    /// <summary>
    /// Yield strength the links are designed to — the authored link steel's characteristic
    /// <c>fyk</c>.
    /// </summary>
    public required Pressure LinkFyk { get; init; }

    /// <summary>The resolved closed-link cage; part of the links subsystem's closed-link path.</summary>
    public required Lazy<PlacedLinkCage> PlacedCage { get; init; }

    /// <summary>
    /// The section width the closed-link cage is checked against — each link leg must fit across
    /// the section.
    /// </summary>
    public required double SectionWidth_mm { get; init; }

    /// <summary>
    /// Whether the subsection carries a measurable cover element — reinforcement bars or a
    /// measured polygon.
    /// </summary>
    public required bool HasMeasurableCoverElement { get; init; }

    /// <summary>
    /// Whether the section carries capacity reinforcement to be detailed.
    /// </summary>
    public required bool HasCapacityReinforcement { get; init; }

    /// <summary>
    /// Whether the section lies in a maximum-moment or concentrated-load region.
    /// </summary>
    public required bool MaxMomentOrConcentratedLoadRegion { get; init; }

    /// <summary>
    /// The governing minimum nominal cover.
    /// </summary>
    public required IRequiredNominalCover NominalCover { get; init; }

    /// <summary>
    /// The lateral restraint of the column's bars.
    /// </summary>
    public required IColumnBarRestraint ColumnBarRestraint { get; init; }

    /// <summary>
    /// The section's wall reading — horizontal, vertical, and opening reinforcement.
    /// </summary>
    public required Lazy<WallReading> Wall { get; init; }

    /// <summary>
    /// The gross outline of the section.
    /// </summary>
    public required Lazy<Geometry> GrossOutline { get; init; }

    /// <summary>
    /// Whether bar placement refuses the section.
    /// </summary>
    public required Lazy<bool> PlacementRefusesTheSection { get; init; }

    /// <summary>
    /// The slab minimum clear spacings between bars, with the relation of the bar layers.
    /// </summary>
    public required Lazy<(double HorizontalMin_mm, double VerticalMin_mm, double JointHorizontalMin_mm, double JointVerticalMin_mm, BarLayerRelation Relation)?> SlabMinClearSpacing { get; init; }
}
