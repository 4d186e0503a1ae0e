using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A prestressing tendon layer on a prestressed concrete slab section.
/// </summary>
public sealed record SlabPrestressLayer : IEquatable<SlabPrestressLayer>
{
    public required Guid   Id                { get; init; }
    public required double A_p_strand_mm2    { get; init; }
    public required double Diameter_mm       { get; init; }
    public required double Spacing_mm        { get; init; }
    /// <summary>
    /// Create never sets this, so layers made there start at 1395 MPa.
    /// </summary>
    public double          InitialStress_MPa { get; init; } = 1395.0;
    public required double Depth_Y_mm        { get; init; }

    /// <summary>
    /// Anchor is left out of JSON and returns as its default after deserialisation.
    /// </summary>
    [JsonIgnore]
    public SlabLayerAnchor Anchor { get; init; }

    // Equatable<SlabPrestressLayer>.Equals is synthesised by the record
    // declaration itself (structural equality across all init props) — declaring
    // it again here would be CS0111.

    /// <summary>Prestress area per metre width.</summary>
    public double ApPerMetre_mm2 =>
        Spacing_mm > 0 && A_p_strand_mm2 > 0
            ? A_p_strand_mm2 / (Spacing_mm / 1000.0)
            : 0;

    /// <summary>
    /// Diameter does not affect ApPerMetre_mm2. For example, 100 mm² per strand at 250 mm spacing
    /// gives 400 mm² per metre. A non-positive strand area or spacing gives 0.
    /// </summary>
    public static SlabPrestressLayer Create(double apStrand_mm2, double diameter_mm, double spacing_mm, double depthY_mm)
        => new()
        {
            Id              = Guid.NewGuid(),
            A_p_strand_mm2  = apStrand_mm2,
            Diameter_mm     = diameter_mm,
            Spacing_mm      = spacing_mm,
            Depth_Y_mm      = depthY_mm,
        };
}
