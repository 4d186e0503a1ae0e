using System;
using ZalroNo.Section.Analysis;
using ZalroNo.Desktop.Reactive;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Publishes the latest zero-slice curve set for the 2D/3D zero slice charts, only while
/// a chart that draws it demands it.
/// </summary>
public interface IZeroSliceProvider : IDemandGated {
    /// <summary>
    /// Gated by demand, so values come only while a chart that draws them is asking; CurrentCurves
    /// covers the first render.
    /// </summary>
    IObservable<Computed<InteractionCurves>> Curves { get; }

    /// <summary>Latest computed curve set (synchronous accessor used by initial-render guards).</summary>
    Computed<InteractionCurves> CurrentCurves { get; }
}
