using System.Collections.Immutable;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The complete reinforcement design state for a single slab component,
/// held as a single immutable value.
/// </summary>
public sealed record SlabReinforcementState : IEquatable<SlabReinforcementState>
{
    public ImmutableList<SlabReinforcementLayer> Layers { get; init; }
        = ImmutableList<SlabReinforcementLayer>.Empty;

    public string DefaultSteelGrade { get; init; } = "B500B";

    // Equatable<SlabReinforcementState>.Equals and GetHashCode are synthesised
    // by the record declaration itself (value/hash equality across all init
    // props). Only TotalAreaPerMetre_mm2, ComputeHash, Empty, and the Add/
    // Remove/Update helpers below are hand-written.

    /// <summary>Total reinforcing steel area, lumped per metre width.</summary>
    public double TotalAreaPerMetre_mm2 => Layers.Sum(l => l.AsPerMetre_mm2);

    /// <summary>
    /// Each access builds a new instance: no layers, grade B500B.
    /// </summary>
    public static SlabReinforcementState Empty => new();

    public SlabReinforcementState AddLayer(SlabReinforcementLayer layer)
        => this with { Layers = Layers.Add(layer) };

    /// <summary>
    /// Removes every layer with that Id. An unknown Id leaves the content unchanged.
    /// </summary>
    public SlabReinforcementState RemoveLayer(Guid layerId)
        => this with { Layers = Layers.RemoveAll(l => l.Id == layerId) };

    public SlabReinforcementState UpdateLayer(SlabReinforcementLayer updatedLayer)
    {
        // Only the first layer with a matching Id is replaced. If there is no match, this same
        // instance is returned.
        var idx = Layers.FindIndex(l => l.Id == updatedLayer.Id);
        return idx >= 0
            ? this with { Layers = Layers.SetItem(idx, updatedLayer) }
            : this;
    }

    /// <summary>
    /// A cheap hash over the steel grade and every layer's id, diameter,
    /// spacing and depth, in layer order.
    /// </summary>
    public int ComputeHash()
    {
        // HashCode is seeded randomly per process, so the result is only comparable within one run
        // and should not be persisted.
        var hash = new HashCode();
        hash.Add(DefaultSteelGrade);
        // Layer order feeds the hash, so reordering the same layers changes it. Anchor is not
        // included.
        foreach (var layer in Layers)
        {
            hash.Add(layer.Id);
            hash.Add(layer.Diameter_mm);
            hash.Add(layer.Spacing_mm);
            hash.Add(layer.Depth_Y_mm);
        }
        return hash.ToHashCode();
    }
}
