using System.Collections.Immutable;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Services.FixLevers;

/// <summary>
/// Marks end of a run of successive fix levers.
/// </summary>
public abstract record LeverRunEnd
{
    /// <summary>
    /// The private constructor keeps the set of outcomes closed: only the nested Finished and
    /// Stopped can derive, so a match over these two covers every case.
    /// </summary>
    private LeverRunEnd()
    {
    }

    /// <summary>
    /// The run went through to its end.
    /// </summary>
    public sealed record Finished : LeverRunEnd
    {
        /// <summary>
        /// This record has no members, so every Finished equals every other by record equality.
        /// Instance only saves allocating one.
        /// </summary>
        public static Finished Instance { get; } = new();
    }

    /// <summary>
    /// The run stopped before its end.
    /// </summary>
    public sealed record Stopped : LeverRunEnd
    {
        public static Stopped Instance { get; } = new();
    }
}

/// <summary>
/// One lever adjustment against a design check result, with the state and takeoff it leads to.
/// </summary>
/// <param name="Change">The change this lever applies.</param>
/// <param name="Changed">The application state after the change.</param>
/// <param name="Row">The check result this lever addresses.</param>
/// <param name="Run">The check run the result belongs to.</param>
/// <param name="Takeoff">The quantity takeoff after the change.</param>
/// <param name="Deltas">How far each quantity moves with this lever.</param>
/// <param name="DetachesThePattern">Whether turning this lever detaches the pattern.</param>
public sealed record FixLever(
    LeverChange Change,
    ApplicationState Changed,
    DesignCheckResult Row,
    DesignCheckRun Run,
    QuantityTakeoff Takeoff,
    ImmutableArray<LeverDelta> Deltas,
    bool DetachesThePattern)
{
    /// <summary>
    /// Kind is read from Change each time, so it can never disagree with the change the lever
    /// applies.
    /// </summary>
    public LeverKind Kind => Change.Kind;

    /// <summary>The delta for one quantity, if this lever moves it.</summary>
    public LeverDelta? DeltaOf(LeverQuantity quantity) =>
        Deltas.FirstOrDefault(d => d.Quantity == quantity);
}
