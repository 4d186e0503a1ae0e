using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// A piece of tensile reinforcement whose stress is capped by its anchorage at the section: its area and that anchorage.
public sealed record PartlyAnchoredTension(Area Area, BarAnchorageAtSection Anchorage)
{
    /// <summary>
    /// Keeps only pieces whose profile is anchorage-capped and skips the rest, so an empty or
    /// all-plain input gives an empty array.
    /// </summary>
    public static ImmutableArray<PartlyAnchoredTension> Of(IEnumerable<CPGeom> pieces) => pieces
        .Where(g => g.Material.StressStrainProfile is AnchorageCappedBarProfile)
        .Select(g => new PartlyAnchoredTension(g.Area, ((AnchorageCappedBarProfile)g.Material.StressStrainProfile).Anchorage))
        .ToArray().ToImmutableArray();
}
