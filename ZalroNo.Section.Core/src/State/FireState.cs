using ZalroNo.Section.DesignCodes.Fire;

namespace ZalroNo.Section.Core.State;

public sealed record FireState
{
    public static FireState Empty { get; } = new();

    public bool IsOn { get; init; }

    public FireClass Class { get; init; }

    public BeamFireExposure? Exposure { get; init; }

    /// <summary>
    /// Exposure.HasValue goes in too, so no exposure hashes differently from an exposure whose hash
    /// is zero.
    /// </summary>
    public int ComputeHash() => HashCode.Combine(IsOn, Class, Exposure.HasValue, Exposure);

    // The class a fire design is checked to: nothing while the fire is off or no class is set, otherwise the class the user selected.
    public static FireClass? ClassInForce(FireState? fire) => fire is { IsOn: true, Class: { } in_force } ? in_force : null;
}
