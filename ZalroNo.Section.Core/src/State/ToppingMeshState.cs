using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>The reinforcing mesh laid in a plank's structural topping (<see cref="StructuralToppingState.Mesh"/>):
/// bar diameter, bar spacing and cover to the topping's top surface.</summary>
public sealed record ToppingMeshState
{
    /// <summary>The mesh a fresh topping is pre-staged with: 8 mm bars at 150 mm centres with 20 mm cover.</summary>
    public static ToppingMeshState Seed { get; } = new()
    {
        Diameter_mm = 8.0,
        Spacing_mm = 150.0,
        Cover_mm = 20.0
    };

    /// <summary>
    /// Lengths are in mm and are not range-checked here.
    /// </summary>
    public required double Diameter_mm { get; init; }   // Diameter of each bar (mm)
    public required double Spacing_mm { get; init; }    // Centre-to-centre spacing of the bars (mm)
    /// <summary>
    /// Measured to the bar surface; CentreBelowTop_mm adds half a bar, so the seed mesh centre sits
    /// 20 + 8/2 = 24 mm below the top.
    /// </summary>
    public required double Cover_mm { get; init; }      // Clear cover from the topping's top surface to the bars (mm)

    /// <summary>Depth from the topping's top surface to the centreline of the mesh bars, in mm: the cover plus half
    /// a bar diameter.</summary>
    [JsonIgnore]
    public double CentreBelowTop_mm => Cover_mm + (Diameter_mm / 2.0);
}
