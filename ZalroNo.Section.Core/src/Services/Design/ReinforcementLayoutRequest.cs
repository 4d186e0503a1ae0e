using ZalroNo.Section.Core.Helpers;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// The inputs for laying out a member's bars: the bar-layout pattern, the cover, the two bar
/// diameters, the bar counts per position, the layer counts, the spacing, the stack bars and the
/// link bend.
/// </summary>
public sealed record ReinforcementLayoutRequest
{
    /// <summary>
    /// Pattern, cover and both diameters must be set. Counts, layers and spacing left unset stay
    /// zero.
    /// </summary>
    public required string Pattern { get; init; }

    public required double Cover { get; init; }

    public required double Diameter { get; init; }

    public required double TopDiameter { get; init; }

    public int TopBars { get; init; }

    public int BottomBars { get; init; }

    public int SlabBottomBars { get; init; }

    public int SideBars { get; init; }

    public int TopLayers { get; init; }

    public int BottomLayers { get; init; }

    public double Spacing { get; init; }

    public int StackBars { get; init; }

    /// <summary>
    /// Stays "BothSides" unless the caller sets it.
    /// </summary>
    public string StackPosition { get; init; } = "BothSides";

    public LinkBend Bend { get; init; }
}
