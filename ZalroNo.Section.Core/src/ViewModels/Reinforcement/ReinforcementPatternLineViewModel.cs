using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
///     The live pattern, in the engineer's terms.
///
///     <para>
///         It subscribes to <see cref="StateStore.State"/> from construction, because the
///         line is a statement about the model: it has to say what it knows whenever the
///         model changes, not only when something dirties the view it happens to be drawn on.
///     </para>
/// </summary>
public partial class ReinforcementPatternLineViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;

    [Reactive] private string? _message;

    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>
    /// The first DistinctUntilChanged skips states whose geometry, layout and stirrups all compare
    /// equal to the last ones. The second stops Message being reassigned when the recomputed text
    /// is unchanged.
    /// </summary>
    public ReinforcementPatternLineViewModel(StateStore stateStore)
    {
        _stateStore = stateStore;

        // Only the geometry, the layout and the stirrups decide the line. A detail diameter
        // the diagram merely shows -- a spiral's lateral steel -- is no reason to survey
        // every bar.
        stateStore.State
            .DistinctUntilChanged(s => (s.Geometry, s.Reinforcement.Layout, s.Stirrups))
            .Select(LineFor)
            .DistinctUntilChanged()
            .Subscribe(line => Message = line)
            .DisposeWith(_subscriptions);
    }

    /// <summary>The live pattern, if that is what is live.</summary>
    public ReinforcementLayout.Pattern? LivePattern =>
        _stateStore.CurrentState.Reinforcement.Layout as ReinforcementLayout.Pattern;

    /// <summary>
    ///     The statement, or <c>null</c> when there is no pattern -- which is what clears the
    ///     strip, rather than leaving the warning of a layout that is gone.
    /// </summary>
    private static string? LineFor(ApplicationState state)
    {
        // An explicit layout has no pattern, so the line clears.
        if (state.Reinforcement.Layout is not ReinforcementLayout.Pattern pattern)
        {
            return null;
        }

        // The seat is read only where the pattern has a bend. Everywhere else the line
        // measures from the pattern's own cover.
        var link = pattern.Request.Bend is null ? null : BarSeat.LinkOf(state);

        return LineFor(state.Geometry, pattern, link);
    }

    /// <remarks>
    ///     <paramref name="link"/> is the member's seat, or <c>null</c> where there is none,
    ///     in which case the pattern's requested cover is used.
    /// </remarks>
    private static string? LineFor(GeometryState geometry, ReinforcementLayout.Pattern p, SeatLink? link)
    {
        // The name depends on the geometry as well as the pattern kind, so a change of geometry
        // can rename the same pattern.
        var patternName = QuickPatternAvailability.NameOf(geometry, p.Request.Pattern);

        // A seat's cover replaces the requested cover, and seatConstrains tells the copy which of
        // the two it was given.
        return QuickPatternsCopy.FollowsTheSection(
            patternName,
            link?.Cover_mm ?? p.Request.Cover,
            coverIsTheLinks: link is not null,
            p.Request.Diameter,
            ReinforcementLayoutGenerator.TopRowDiameter(geometry, p.Request),
            PatternLayoutProjection.DisplacedByExtras(geometry, p.Request, p.Extras));
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
