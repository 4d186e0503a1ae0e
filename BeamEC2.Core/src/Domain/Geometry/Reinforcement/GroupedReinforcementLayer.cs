using BeamEC2.Core.Reporting;
using UnitsNet;

namespace BeamEC2.Core.Domain.Geometry.Reinforcement;

/// <summary>
/// A group of reinforcement layers that share the same distance to edge.
/// </summary>
public readonly partial struct GroupedReinforcementLayer
{
    /// <summary>
    /// Layers sharing a distance to edge are treated as one row; bar counts and spacing describe
    /// the whole row.
    /// </summary>
    private readonly double _numberOfAnchoredBars;

    public Length DistanceToEdge { get; }
    public Length MaxDiameter { get; }
    public double NumberOfBars { get; }
    /// <summary>
    /// The layers merged into this group, all at DistanceToEdge.
    /// </summary>
    public ReinforcementLayer[] ReinforcementLayers { get; }
    public Calculation<Length>? ActualBarSpacing { get; }
    public Length VisualizationBarSpacing { get; }
}
