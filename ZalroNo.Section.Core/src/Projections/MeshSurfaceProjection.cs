using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Maps the mesh engine Computed to the union the mesh canvas binds to. Pure, in Core, so it is unit-testable
/// without a Window.
/// <para>
/// Shape is the success criterion, never the domain Result.Status: the domain FAILED verdict rides inside the
/// section while the Outcome is Success, so the shape match below keeps genuine failures on the analysed path
/// rather than misrouting them to the NotBuilt overlay. In particular, a section awaiting its first computation
/// has a NeverComputed outcome and renders as the deliberately-blank arm rather than as a FAILED state.
/// </para>
/// </summary>
public static class MeshSurfaceProjection
{
    /// <summary>
    /// InFlight wins, so a stale section or failure is never shown while computing. A Success with
    /// a null Value falls to the plain Success arm, so that arm must stay after the non-null one.
    /// An unlisted Outcome type throws at runtime.
    /// </summary>
    public static MeshSurfaceState Project(Computed<ConcreteSection> computed) =>
        computed.InFlight ? MeshSurfaceState.Ghost : computed.Outcome switch
        {
            Outcome<ConcreteSection>.Failed f => new MeshSurfaceState.NotBuilt(f.Message),
            Outcome<ConcreteSection>.Success { Value: { } section } => new MeshSurfaceState.Analysed(section),
            Outcome<ConcreteSection>.Success => MeshSurfaceState.Ghost,
            Outcome<ConcreteSection>.NeverComputed => MeshSurfaceState.Ghost,
        };
}
