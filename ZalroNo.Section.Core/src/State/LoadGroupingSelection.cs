namespace ZalroNo.Section.Core.State;

/// <summary>
/// The combination threaded across the application.
/// </summary>
public abstract record LoadGroupingSelection
{
    /// <summary>
    /// The private constructor means only the records nested here can derive, so a switch over
    /// these six cases covers every selection.
    /// </summary>
    private LoadGroupingSelection() { }

    /// <summary>
    /// Represents a state where no envelope is selected.
    /// </summary>
    public sealed record None : LoadGroupingSelection {
        /// <summary>
        /// Records compare by value, so any new None equals this shared instance. The same holds
        /// for the other parameterless cases.
        /// </summary>
        public static readonly None Instance = new();
    }

    /// <summary>
    /// Represents an envelope where the combination is not relevant.
    /// </summary>
    /// <param name="EnvelopeId">The unique identifier of the envelope.</param>
    public sealed record Envelope(Guid EnvelopeId) : LoadGroupingSelection;

    /// <summary>
    /// Represents the Ultimate Limit State design-envelopes bucket.
    /// </summary>
    public sealed record UlsDesignEnvelope : LoadGroupingSelection {
        public static readonly UlsDesignEnvelope Instance = new();
    }

    /// <summary>
    /// Represents a bare combination.
    /// </summary>
    /// <param name="CombinationId">The unique identifier of the combination.</param>
    public sealed record BareCombination(Guid CombinationId) : LoadGroupingSelection;

    /// <summary>
    /// Represents the Serviceability Limit State combinations bucket.
    /// </summary>
    public sealed record SlsCombinations : LoadGroupingSelection {
        public static readonly SlsCombinations Instance = new();
    }

    /// <summary>
    /// Represents the all combinations bucket.
    /// </summary>
    public sealed record AllCombinations : LoadGroupingSelection {
        public static readonly AllCombinations Instance = new();
    }
}
