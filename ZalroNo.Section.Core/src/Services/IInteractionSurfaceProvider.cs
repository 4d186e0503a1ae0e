/*
 * Demand-gated stream of the computed interaction surface, with its current value readable
 * directly.
 */
using System;

using ZalroNo.Desktop.Reactive;

namespace ZalroNo.Section.Core.Services;

public interface IInteractionSurfaceProvider : IDemandGated {
    IObservable<Computed<Interaction3DSurface>> Surface { get; }

    Computed<Interaction3DSurface> CurrentSurface { get; }
}
