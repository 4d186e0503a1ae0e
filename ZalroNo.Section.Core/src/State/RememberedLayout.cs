namespace ZalroNo.Section.Core.State;

/// <summary>
/// One cross-section's own reinforcement layout — the design's bars, slab bars,
/// stirrups, strands, and strand pattern. Captured from and applied to the
/// application state.
/// </summary>
public sealed record RememberedLayout
{
    /// <summary>
    /// Every member is an immutable record taken from the application state, so later edits build
    /// new records and leave a captured layout as it was.
    /// </summary>
    public required ReinforcementState Reinforcement { get; init; }

    public required SlabReinforcementState SlabReinforcement { get; init; }

    /// <summary>
    /// ApplyTo sets stirrups through WithStirrups after the other members, and changes only Layout
    /// and StrandPattern within Prestressing, keeping the rest.
    /// </summary>
    public required StirrupState Stirrups { get; init; }

    /// <summary>Full strand layout.</summary>
    public required PrestressLayout Layout { get; init; }

    /// <summary>The cross-section's strand-pattern origin.</summary>
    public required StrandPatternOrigin StrandPattern { get; init; }

    /// <summary>Snapshot the current app state's reinforcement layout.</summary>
    public static RememberedLayout Capture(ApplicationState state) => new()
    {
        Reinforcement     = state.Reinforcement,
        SlabReinforcement = state.SlabReinforcement,
        Stirrups          = state.Stirrups,
        Layout            = state.Prestressing.Layout,
        StrandPattern     = state.Prestressing.StrandPattern,
    };

    /// <summary>Returns <paramref name="state"/> with this layout applied.</summary>
    public ApplicationState ApplyTo(ApplicationState state) =>
        (state with
        {
            Reinforcement     = Reinforcement,
            SlabReinforcement = SlabReinforcement,
            Prestressing      = state.Prestressing with
            {
                Layout        = Layout,
                StrandPattern = StrandPattern,
            },
        }).WithStirrups(Stirrups);
}
