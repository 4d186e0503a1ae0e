namespace ZalroNo.Section.Analysis;

/// <summary>Why the working state is unavailable — a section with no working state has no service
/// state to design from.</summary>
public abstract record WorkingStateUnavailability
{
    /// <summary>
    /// Private, so only the nested records can derive from it; the reasons form a closed set a
    /// switch can cover.
    /// </summary>
    private WorkingStateUnavailability() { }

    /// <summary>The concrete is described by a stress block, which has no working-state stress–strain curve.</summary>
    public sealed record StressBlockConcrete : WorkingStateUnavailability;

    /// <summary>The section holds an unbonded tendon.</summary>
    public sealed record UnbondedTendon : WorkingStateUnavailability;

    /// <summary>The section carries no bonded reinforcement.</summary>
    public sealed record NoBondedReinforcement : WorkingStateUnavailability;
}
