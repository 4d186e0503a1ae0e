using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

/// <summary>
/// The strands' cover check, and the commands that fix or ignore it.
/// </summary>
public partial class StrandCoverViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ICoverAdequacyService _coverAdequacyService;
    private readonly CompositeDisposable _subscriptions = new();

    // Strands whose cover violation the designer has chosen to ignore this session.
    private readonly BehaviorSubject<ImmutableHashSet<Guid>> _sessionIgnoredStrandIds =
        new(ImmutableHashSet<Guid>.Empty);

    [ObservableAsProperty]
    private IReadOnlyList<DetailingCheckDisplay> _detailingChecks = [];

    [ObservableAsProperty]
    private bool _coverHasViolation;

    [ObservableAsProperty]
    private bool _coverCanBeFixed;

    [Reactive]
    private string _coverMessage = string.Empty;

    public StrandCoverViewModel(
        StateStore stateStore,
        ICoverAdequacyService coverAdequacyService,
        IScheduler mainScheduler)
    {
        _stateStore = stateStore;
        _coverAdequacyService = coverAdequacyService;
        // The subject is disposed with the view model.
        _subscriptions.Add(_sessionIgnoredStrandIds);

        // State changes that leave the minimum equal emit nothing.
        RequiredClearCoverToStrand = _stateStore.State
            .Select(s => _coverAdequacyService.StrandCoverDemand(s).Minimum)
            .DistinctUntilChanged()
            .ObserveOn(mainScheduler);

        StrandFootprint = _stateStore.State
            .Select(s => ReinforcementOccupancy.StrandFootprint(
                s.Prestressing.System, DiscreteDiameterOf(s.Prestressing)))
            .DistinctUntilChanged()
            .ObserveOn(mainScheduler);

        // The resolver is rebuilt only when the geometry changes, not on every state change.
        StrandCoverResolver = _stateStore.State
            .Select(s => s.Geometry)
            .DistinctUntilChanged()
            .Select(ReinforcementCoverViewModel.CreateCoverResolver)
            .ObserveOn(mainScheduler);

        // This emits on every state change, whether or not the judgements changed.
        HollowCoreStrandJudgements = _stateStore.State
            .Select(JudgementsOf)
            .ObserveOn(mainScheduler);

        // Each result rebuilds the rows from the service's current value and the current state,
        // not from the emitted item. ObserveOn comes first so the rebuild runs on the main
        // scheduler.
        _detailingChecksHelper = _coverAdequacyService.Result
            .ObserveOn(mainScheduler)
            .Select(_ => BuildDetailingChecks())
            .ToProperty(this, x => x.DetailingChecks)
            .DisposeWith(_subscriptions);

        _coverHasViolationHelper = this
            .WhenAnyValue(x => x.DetailingChecks)
            .Select(checks => checks.Any(c => c.ShowsCoverViolation))
            .ToProperty(this, x => x.CoverHasViolation);

        _coverCanBeFixedHelper = _stateStore.State
            .Select(s => CoverFixCommand.CanApply(s.Geometry))
            .DistinctUntilChanged()
            .ObserveOn(mainScheduler)
            .ToProperty(this, x => x.CoverCanBeFixed)
            .DisposeWith(_subscriptions);

        _subscriptions.SubscribeCommandErrors(
            FixCoverCommand,
            FixStrandCoverViolationCommand,
            IgnoreStrandCoverViolationCommand);
    }

    /// <summary>
    /// The minimum clear cover the strands require.
    /// </summary>
    public IObservable<CoverMinimum> RequiredClearCoverToStrand { get; }

    /// <summary>
    /// The footprint a strand occupies, in mm, and the kind of element it counts as.
    /// </summary>
    public IObservable<(double Footprint_mm, ElementKind Kind)> StrandFootprint { get; }

    /// <summary>
    /// The cover resolver for the current geometry.
    /// </summary>
    public IObservable<IBarCoverResolver> StrandCoverResolver { get; }

    /// <summary>
    /// The judgement for each strand against the hollow-core regions, or <see langword="null"/>
    /// when there is none.
    /// </summary>
    public IObservable<IReadOnlyDictionary<Guid, StrandFaceJudgement>?> HollowCoreStrandJudgements { get; }

    /// <summary>
    /// The strands whose cover violation is ignored this session.
    /// </summary>
    public IObservable<ImmutableHashSet<Guid>> SessionIgnoredStrandIds => _sessionIgnoredStrandIds.AsObservable();

    private IReadOnlyList<DetailingCheckDisplay> BuildDetailingChecks()
    {
        // Checks exist only for a discrete layout with at least one strand. Any other layout, or
        // an empty one, yields no rows, so no violation is reported and Fix cover stays disabled.
        if (_stateStore.CurrentState.Prestressing.Layout is not DiscreteStrands { Strands: { IsEmpty: false } })
            return [];
        return [CoverAdequacyDisplay.Compute(_coverAdequacyService.Current).Row];
    }

    /// <summary>
    /// The strands' cover demand in the current state.
    /// </summary>
    internal CoverDemand CurrentStrandDemand() => _coverAdequacyService.StrandCoverDemand(_stateStore.CurrentState);

    /// <summary>
    /// The strand judgements for the current state.
    /// </summary>
    internal IReadOnlyDictionary<Guid, StrandFaceJudgement>? CurrentJudgements() =>
        JudgementsOf(_stateStore.CurrentState);

    /// <summary>
    /// This is null unless the state has hollow-core cover and the geometry gives a concrete
    /// outline.
    /// </summary>
    private static IReadOnlyDictionary<Guid, StrandFaceJudgement>? JudgementsOf(ApplicationState state) =>
        HollowCoreStrandCover.Of(state) is { } cover
        && CoverFixDomain.Of(state.Geometry) is CoverFixDomain.ConcreteOutline outline
            ? cover.RowJudgements(outline.Regions)
            : null;

    /// <summary>
    /// Whether the designer has ignored this strand's cover violation this session.
    /// </summary>
    internal bool IsSessionIgnored(Guid strandId) => _sessionIgnoredStrandIds.Value.Contains(strandId);

    /// <summary>
    /// What a strand occupies in the current state, in model millimetres.
    /// </summary>
    internal (double Footprint_mm, ElementKind Kind) CurrentFootprint()
    {
        var ps = _stateStore.CurrentState.Prestressing;
        return ReinforcementOccupancy.StrandFootprint(ps.System, DiscreteDiameterOf(ps));
    }

    /// <summary>
    /// A non-discrete layout falls back to the default strand diameter, so a footprint can always
    /// be computed.
    /// </summary>
    private static double DiscreteDiameterOf(PrestressingState ps) =>
        ps.Layout is DiscreteStrands d ? d.IndividualStrandDiameter_mm : new DiscreteStrands().IndividualStrandDiameter_mm;

    /// <summary>
    /// Fix cover needs both a shown violation and geometry the sweep can work on.
    /// </summary>
    private IObservable<bool> CanFixCover =>
        this.WhenAnyValue(
            x => x.CoverHasViolation,
            x => x.CoverCanBeFixed,
            (v, f) => v && f);

    [ReactiveCommand(CanExecute = nameof(CanFixCover))]
    private void FixCover()
    {
        var outcome = CoverFixCommand.Apply(_stateStore, _coverAdequacyService);
        // The message is set even when the sweep moved nothing, and reports both moves and
        // refusals.
        CoverMessage = ReinforcementCoverStrings.SweepMovedSomeBars(outcome.Moves.Length, outcome.Refusals.Length, outcome.Kinds);
    }

    /// <summary>
    /// Moves one strand to fix its cover violation, and says why when it cannot.
    /// </summary>
    [ReactiveCommand]
    private void FixStrandCoverViolation(StrandRowViewModel strand)
    {
        if (strand is null) return;
        var state = _stateStore.CurrentState;
        // Without a fix domain the command returns silently and leaves the previous message in
        // place.
        if (CoverFixDomain.Of(state.Geometry) is not { } domain) return;

        var pieces = CoverFixCommand.PiecesOf(state, _coverAdequacyService);
        var result = CoverFixService.FixSinglePiece(pieces, strand.Id, domain);
        // Only the first refusal is shown. With no refusals the message becomes empty, which
        // clears any earlier text.
        CoverMessage = result.Refusals
            .Select(r => ReinforcementCoverViewModel.RefusalMessage(r, strand.RefusalCover, strand.Footprint))
            .FirstOrDefault(string.Empty);
        // The message is set before this check, so a refusal is still shown when nothing moved.
        if (!result.AnyChanges) return;
        _stateStore.DispatchImmediate(EditDescriptors.FixStrandCoverViolation(), s => s with { Prestressing = result.NewPrestressing });
        // The move clears any session ignore on this strand, so the ignore does not carry over to
        // its new position.
        if (_sessionIgnoredStrandIds.Value.Contains(strand.Id))
        {
            _sessionIgnoredStrandIds.OnNext(_sessionIgnoredStrandIds.Value.Remove(strand.Id));
        }
    }

    /// <summary>
    /// Judges this strand's cover violation as known and accepted, for the session.
    /// </summary>
    /// <remarks>
    /// Not a state change, so it is a plain command and not a recorded edit.
    /// </remarks>
    [ReactiveCommand]
    private void IgnoreStrandCoverViolation(StrandRowViewModel strand)
    {
        // Ignoring a strand that is already ignored emits nothing, so subscribers see no duplicate
        // set.
        if (strand is null || _sessionIgnoredStrandIds.Value.Contains(strand.Id)) return;
        _sessionIgnoredStrandIds.OnNext(_sessionIgnoredStrandIds.Value.Add(strand.Id));
    }

    /// <summary>
    /// Moves one strand to the cover asked for, or says why it cannot.
    /// </summary>
    /// <param name="targetCoverMm">The inset the designer asked for, in model millimetres.</param>
    internal void EditStrandDesiredCover(StrandRowViewModel row, double targetCoverMm)
    {
        if (row.CoverResolver is not { } resolver) { row.NotifyEditRejected(nameof(row.DesiredCover)); return; }
        // A target within 1e-4 mm of the current cover counts as no change. For example, 35.00005
        // against 35 returns without moving anything, setting a message or flagging a rejection.
        if (Math.Abs(targetCoverMm - row.Cover) < 1e-4) return;

        var state = _stateStore.CurrentState;
        // A non-discrete layout or an unknown strand returns silently, with no message and no
        // rejection.
        if (state.Prestressing.Layout is not DiscreteStrands d) return;
        var index = d.Strands.FindIndex(s => s.Id == row.Id);
        if (index < 0) return;
        var s = d.Strands[index];
        var (footprint_mm, kind) = CurrentFootprint();

        var message = resolver.ResolveForTargetCover(
            new OccupancyDisk(s.Id, s.X, s.Y, footprint_mm, kind),
            targetCoverMm,
            ReinforcementOccupancy.From(state.IsSlab, state.Reinforcement, state.Prestressing).ToArray())
            .Match(
                (x, y) =>
                {
                    // The edit works on the state passed in at dispatch and looks the strand up by
                    // id again, so a strand removed in the meantime leaves the layout unchanged
                    // instead of failing.
                    _stateStore.DispatchImmediate(
                        EditDescriptors.EditStrandCover(),
                        st => st with { Prestressing = WithStrandMoved(st.Prestressing, row.Id, x, y) });
                    return string.Empty;
                },
                () => string.Empty,
                () => ReinforcementCoverStrings.NoPositionInSection(kind, targetCoverMm, footprint_mm),
                () => ReinforcementCoverStrings.NoPositionNearThisBar(kind, targetCoverMm),
                () => ReinforcementCoverStrings.BlockedByANeighbour(targetCoverMm),
                () => "The saw left this strand short of splitting cover to the sawn face. It was cast before the slab was sawn, so Fix cover leaves it where it is.");

        // The message is always overwritten, and an empty one clears the previous text. Only a
        // non-empty message marks the edit as rejected.
        CoverMessage = message;
        if (message.Length > 0) row.NotifyEditRejected(nameof(row.DesiredCover));
    }

    /// <summary>
    /// The layout with one strand moved to (<paramref name="x"/>, <paramref name="y"/>).
    /// </summary>
    private static PrestressingState WithStrandMoved(
        PrestressingState prestressing, Guid id, double x, double y)
    {
        // The layout is returned unchanged when it is not discrete or the id is absent.
        if (prestressing.Layout is not DiscreteStrands d) return prestressing;
        var index = d.Strands.FindIndex(s => s.Id == id);
        if (index < 0) return prestressing;
        return prestressing with { Layout = d with { Strands = d.Strands.SetItem(index, d.Strands[index] with { X = x, Y = y }) } };
    }

    public void Dispose() => _subscriptions.Dispose();
}
