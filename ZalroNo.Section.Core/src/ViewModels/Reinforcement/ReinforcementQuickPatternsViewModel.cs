using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
///     The quick patterns, as a surface of their own.
///
///     <para>
///         Thin: every visibility, enablement and disabled-reason decision lives in
///         <c>QuickPatternAvailability</c> and <c>QuickPatternsCopy</c>. Nothing here is
///         <c>[Reactive]</c> or ObservableAsProperty; this surface reads the state and forwards
///         to <c>_cover</c> and <c>_bars</c>.
///     </para>
/// </summary>
public class ReinforcementQuickPatternsViewModel
{
    private readonly StateStore _stateStore;
    /// <summary>
    /// Seat reads this view model's cover on each access, so a layout is seated at whatever cover
    /// is set when it is applied.
    /// </summary>
    private readonly ReinforcementCoverViewModel _cover;
    private readonly ReinforcementBarsViewModel _bars;

    public ReinforcementQuickPatternsViewModel(
        StateStore stateStore,
        ReinforcementCoverViewModel cover,
        ReinforcementBarsViewModel bars)
    {
        _stateStore = stateStore;
        _cover = cover;
        _bars = bars;

        // Each subscriber gets its own subscription to State. None is held here, so this class has
        // nothing to dispose. A subscriber is told again only when the reason text changes,
        // including to or from null.
        NoPatternsReason = stateStore.State
            .Select(s => QuickPatternAvailability.For(s.Geometry).NoneReason)
            .DistinctUntilChanged();
    }

    /// <summary>
    ///     The reason the quick patterns offer nothing, or <c>null</c> when they do.
    /// </summary>
    public IObservable<string?> NoPatternsReason { get; }

    /// <summary>The current geometry, read live.</summary>
    public GeometryState CurrentGeometry => _stateStore.CurrentState.Geometry;

    /// <summary>The current reinforcement, read live.</summary>
    public ReinforcementState CurrentReinforcement => _stateStore.CurrentState.Reinforcement;

    /// <summary>How the present bars sit, read where a layout is applied -- so it is never stale.</summary>
    public BarFaces Faces => BarFaces.For(_stateStore.CurrentState);

    /// <summary>
    ///     How the page seats an applied layout: the cover view model's longitudinal bar cover
    ///     and the member's seat.
    /// </summary>
    public LayoutSeat Seat => new(
        _cover.SpecifiedLongitudinalBarCoverMm,
        BarSeat.LinkOf(_stateStore.CurrentState));

    /// <summary>
    ///     Applies a quick-pattern layout at the cover the engineer stated.
    /// </summary>
    public void ApplyQuickPattern(ReinforcementLayoutRequest request, IReadOnlyList<ReinforcementBarState> bars, bool append) =>
        _cover.LayBarsAtACoverTheEngineerStated(() => _bars.ApplyQuickPattern(request, bars, append));
}
