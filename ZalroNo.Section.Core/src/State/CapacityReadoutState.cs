namespace ZalroNo.Section.Core.State;

/// <summary>
/// Input for the capacity readout.
/// </summary>
public sealed record CapacityReadoutState
{
    public double AxialForce_kN { get; init; }

    /// <summary>
    /// Kept equal to ComputeHash, matching the generated equality on AxialForce_kN.
    /// </summary>
    public override int GetHashCode() => ComputeHash();

    public int ComputeHash() => AxialForce_kN.GetHashCode();

    public static CapacityReadoutState Empty { get; } = new();
}
