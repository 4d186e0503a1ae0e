using ZalroNo.Desktop.Reactive;
namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Whether the rendered mesh should be cleared right now: only when there is no ghost to show and no recompute is in
/// flight.
/// </summary>
public static class SurfaceVisualGate
{
    /// <summary>
    /// A ghost still on show or a recompute in flight keeps the old mesh.
    /// </summary>
    public static bool ShouldClear<T>(Computed<T> computed)
        => computed.Ghost is null && !computed.InFlight;
}
