using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// Speaks for a bar of a stirrup link that lies outside it, and offers the one-tap fix.
/// </summary>
/// <remarks>
/// The notice is republished whenever the geometry, the links, the bars, the exposure class or
/// the design code change, and speaks only of what <see cref="LinkFit"/> finds.
/// </remarks>
public partial class LinkFitViewModel : ReactiveObject, System.IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ICoordinateConventionSource _conventionSource;
    /// <summary>
    /// Holds the state subscription, which Dispose releases.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>
    /// The collision statement, empty while every bar lies within the link.
    /// </summary>
    [Reactive] private string _message = string.Empty;

    /// <summary>
    /// Moves the bars inside the link, or null when none would move.
    /// </summary>
    [Reactive] private string? _moveTheBarsInLabel;

    /// <summary>
    /// Enlarges the link's cover so that it encloses the bars, or null when no cover would.
    /// </summary>
    [Reactive] private string? _enlargeTheLinkLabel;

    public ReactiveCommand<Unit, Unit> MoveTheBarsInCommand { get; }

    public ReactiveCommand<Unit, Unit> EnlargeTheLinkCommand { get; }

    public LinkFitViewModel(StateStore stateStore, ICoordinateConventionSource conventionSource)
    {
        _stateStore = stateStore;
        _conventionSource = conventionSource;

        // Each command is enabled exactly while Publish has set its label, so the offered fix and
        // the command's availability always agree.
        MoveTheBarsInCommand = ReactiveCommand.Create(
            MoveTheBarsIn, this.WhenAnyValue(x => x.MoveTheBarsInLabel).Select(label => label != null));
        EnlargeTheLinkCommand = ReactiveCommand.Create(
            EnlargeTheLink, this.WhenAnyValue(x => x.EnlargeTheLinkLabel).Select(label => label != null));

        // State changes that touch none of these five parts are filtered out. Publish itself reads
        // the whole current state, not the emitted tuple.
        stateStore.State
            .Select(s => (s.Geometry, s.Stirrups, s.Reinforcement.Bars, s.ExposureClassParameters, s.DesignCode))
            .DistinctUntilChanged()
            .Subscribe(_ => Publish())
            .DisposeWith(_subscriptions);
    }

    private void Publish()
    {
        ApplicationState state = _stateStore.CurrentState;
        System.Collections.Generic.IReadOnlyList<LinkCollision> collisions = LinkFit.CollisionsIn(state);

        // With no collision both labels go to null, which also disables both commands.
        if (collisions.Count == 0)
        {
            Message = string.Empty;
            MoveTheBarsInLabel = null;
            EnlargeTheLinkLabel = null;
            return;
        }

        var labels = new PlacementPieceLabels(
            state.Reinforcement, state.SlabReinforcement, state.Prestressing,
            state.Geometry.OverallHeight, _conventionSource.Current);

        Message = LinkFitCopy.Line(collisions, labels);
        // Each fix is computed here only to decide whether it is offered. The command computes it
        // again when run.
        MoveTheBarsInLabel = LinkFit.WithTheBarsMovedIn(state) is null ? null : LinkFitCopy.MoveTheBarsIn;
        EnlargeTheLinkLabel = LinkFit.EnlargedCover_mm(state) is null ? null : LinkFitCopy.EnlargeTheLink;
    }

    private void MoveTheBarsIn()
    {
        // Works from the state at the time of the tap rather than what Publish saw, and does
        // nothing if no bar would move by then.
        ApplicationState state = _stateStore.CurrentState;
        ReinforcementState? movedIn = LinkFit.WithTheBarsMovedIn(state);
        if (movedIn is null)
        {
            return;
        }

        // The edit description is derived from the reinforcement before and after the move.
        _stateStore.DispatchImmediate(
            EditDescriptors.MoveBarsInsideTheLink(LinkFit.BarsMovedIn(state, movedIn)),
            s => s with { Reinforcement = movedIn });
    }

    private void EnlargeTheLink()
    {
        double? cover_mm = LinkFit.EnlargedCover_mm(_stateStore.CurrentState);
        if (cover_mm is not double mm)
        {
            return;
        }

        _stateStore.DispatchImmediate(
            EditDescriptors.EnlargeTheLink(mm),
            s => s.WithStirrups(s.Stirrups with { Cover = new LinkCoverSetting.Custom(mm) }));
    }

    /// <inheritdoc cref="System.IDisposable.Dispose" />
    public void Dispose() => _subscriptions.Dispose();
}
