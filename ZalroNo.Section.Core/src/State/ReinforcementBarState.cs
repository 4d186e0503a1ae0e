using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Immutable state of one reinforcement bar: id, center coordinates [mm],
/// diameter [mm], and anchorage.
/// </summary>
public sealed record ReinforcementBarState
{
    /// <summary>
    /// Id identifies the bar across edits: UpdateBar and RemoveBar match on it, so keep it when
    /// replacing a bar through a with copy.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>Bar center X coordinate [mm].</summary>
    public required double X { get; init; }

    /// <summary>Bar center Y coordinate [mm].</summary>
    public required double Y { get; init; }

    /// <summary>Bar nominal diameter [mm].</summary>
    public required double Diameter { get; init; }

    /// <summary>Lap splice / anchorage definition. Defaults to fully anchored (no lap).</summary>
    [JsonIgnore]
    public BarAnchorage Anchorage { get; init; } = new BarAnchorage.FullyAnchored();

    /// <summary>
    /// Each call draws a new Guid, so two bars at the same point and diameter stay distinct.
    /// </summary>
    public static ReinforcementBarState Create(double x, double y, double diameter) =>
        new() { Id = Guid.NewGuid(), X = x, Y = y, Diameter = diameter };
}
