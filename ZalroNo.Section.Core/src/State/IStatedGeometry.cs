using ZalroNo.Section.Core.Helpers;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A geometry an outline editor states: the project's own, or one held uncommitted.
/// </summary>
public interface IStatedGeometry
{
    IObservable<GeometryState> Geometry { get; }

    GeometryState Current { get; }

    /// <summary>Restates the geometry as one edit.</summary>
    void Restate(EditDescriptor edit, DispatchMode mode, Func<GeometryState, GeometryState> restated);
}
