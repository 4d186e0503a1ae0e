using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.DesignCodes.Reinforcement;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A single reinforcement row on one cross-section of a slab.
/// </summary>
public sealed record SlabReinforcementLayer : IEquatable<SlabReinforcementLayer>, ISlabBarLayer
{
    public required Guid Id { get; init; }
    public required double Diameter_mm { get; init; }
    /// <summary>
    /// A spacing of zero or less gives zero area per metre. A 200 mm spacing means five bars per
    /// metre, so the area is five bar areas.
    /// </summary>
    public required double Spacing_mm { get; init; }
    public required double Depth_Y_mm { get; init; }

    /// <summary>
    /// Anchor is not written to JSON, so after a round trip it comes back as its default value. It
    /// still counts in record equality.
    /// </summary>
    [JsonIgnore]
    public SlabLayerAnchor Anchor { get; init; }

    // Equatable<SlabReinforcementLayer>.Equals is synthesised by the record
    // declaration itself (structural equality across all init props) — declaring
    // it again here would be CS0111.

    /// <summary>Area per metre width.</summary>
    public double AsPerMetre_mm2 =>
        Spacing_mm > 0 ? ReinforcementBarCatalog.BarAreaMm2(Diameter_mm) / (Spacing_mm / 1000.0) : 0.0;

    /// <summary>
    /// Each call gets a fresh Id, so two layers with identical bar data stay distinct when they are
    /// removed or updated by Id.
    /// </summary>
    public static SlabReinforcementLayer Create(double diameter_mm, double spacing_mm, double depthY_mm)
        => new()
        {
            Id         = Guid.NewGuid(),
            Diameter_mm = diameter_mm,
            Spacing_mm  = spacing_mm,
            Depth_Y_mm  = depthY_mm,
        };
}

public enum SlabFaceRegion { Bottom, Middle, Top }

public static class SlabFaceRegions
{
    /// <summary>
    /// Values outside the three members throw, because the switch has no fallback arm.
    /// </summary>
    public static string DisplayName(this SlabFaceRegion region) => region switch
    {
        SlabFaceRegion.Bottom => "Bottom",
        SlabFaceRegion.Middle => "Middle",
        SlabFaceRegion.Top    => "Top",
    };
}
