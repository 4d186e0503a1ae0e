using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using ReactiveUI;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// The app-wide design-proposal feed.
/// Each <see cref="DesignProposal"/> names one set of dimensions together with
/// its verified capacity ratio and its economy cost.
///
/// A new run is triggered by an explicit <see cref="RequestRun"/> call.
/// Cancelling a run returns the outcome slot to the result that stood before it.
/// </summary>
public sealed class DesignProposalProvider : IDesignProposalProvider, IDisposable
{
    // ==========================================================================
    // Fields
    // ==========================================================================

    private readonly BehaviorSubject<Computed<DesignProposalSet>> _results = new(Computed<DesignProposalSet>.Empty);

    // A null request cancels the run in flight.
    private readonly Subject<RunRequest?> _trigger = new();

    private readonly Subject<DesignProgress> _progress = new();
    private readonly Subject<DesignProposal> _verified = new();
    private readonly Subject<Unit> _cancelled = new();

    private readonly IScheduler _uiScheduler;
    private readonly IObservable<ProposalSetStaleness> _staleness;
    private readonly CompositeDisposable _disposables;

    // The channel currently feeding verified proposals to the UI — at most one
    // run verifies at a time, so this is the run that has not yet ended.
    private VerifiedChannel? _live;

    // What the outcome slot should say when a run ends that did not finish,
    // and whether the cancellation should be announced.
    private Settle? _settle;

    // ==========================================================================
    // Construction
    // ==========================================================================

    /// <summary>
    /// Runs the proposal search for each <see cref="RequestRun"/>; a newer request, or
    /// <see cref="CancelRun"/>, cancels the run in flight. A new, opened or recovered project forgets
    /// the proposals of the one before.
    /// </summary>
    public DesignProposalProvider(
        IDesignProposalService service,
        StateStore stateStore,
        IDesignCriteriaDefaults defaults,
        IScheduler? uiScheduler = null)
    {
        _uiScheduler = uiScheduler ?? RxSchedulers.MainThreadScheduler;
        _disposables = new CompositeDisposable();

        _disposables.Add(_trigger
            .Select(request => request is null
                // A cancel ends the run: the slot's own outcome, no longer in flight (RevertOnCancel
                // puts back what stood before the run).
                ? Observable.Return(new Computed<DesignProposalSet>(_results.Value.Outcome, false))
                : Observable.Return(new Computed<DesignProposalSet>(_results.Value.Outcome, true))
                    .Concat(Observable.FromAsync(ct => Run(service, request, ct))))
            .Switch()
            .Select(RevertOnCancel)
            .Subscribe(_results.OnNext));

        _disposables.Add(stateStore.StateChanges
            .Where(static e => e.Cause is EditCause.ProjectNew or EditCause.FileLoad or EditCause.CrashRecover)
            .Subscribe(_ => Forget()));

        _staleness = _results
            .CombineLatest(
                stateStore.State,
                defaults.Changed.StartWith(Unit.Default),
                (computed, state, _) => computed.Answer is { } set
                    ? StalenessNow(set, state, defaults)
                    : ProposalSetStaleness.Current.Instance)
            .DistinctUntilChanged();
    }

    private async Task<Computed<DesignProposalSet>> Run(IDesignProposalService service, RunRequest request, CancellationToken ct)
    {
        var live = OpenChannels();
        try
        {
            var set = await service.ProposeSectionDesignAsync(
                request.State,
                request.Criteria,
                request.Seed,
                new DesignRunSinks { Progress = new SubjectProgress(_progress), Verified = live },
                new EngineerStop(ct));
            live.Flush();
            return Computed<DesignProposalSet>.Success(set);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return new Computed<DesignProposalSet>(new Outcome<DesignProposalSet>.Failed(ex.Message), false);
        }
    }

    // ==========================================================================
    // IDesignProposalProvider
    // ==========================================================================

    /// <inheritdoc/>
    public IObservable<Computed<DesignProposalSet>> Proposals => _results.AsObservable();

    /// <inheritdoc/>
    public Computed<DesignProposalSet> Current => _results.Value;

    /// <inheritdoc/>
    public IObservable<DesignProgress> Progress => _progress.AsObservable();

    /// <inheritdoc/>
    public IObservable<DesignProposal> Verified => _verified.AsObservable();

    /// <inheritdoc/>
    public IObservable<ProposalSetStaleness> Staleness => _staleness;

    /// <inheritdoc/>
    public IObservable<Unit> Cancelled => _cancelled.AsObservable();

    /// <inheritdoc/>
    public void RequestRun(ApplicationState state, DesignCriteria criteria, int seed)
    {
        _trigger.OnNext(new RunRequest(state, criteria, seed));
    }

    /// <inheritdoc/>
    public void CancelRun()
    {
        // Stop forwarding verified proposals.
        Interlocked.Exchange(ref _live, null)?.Drop();

        // Captures the slot as it stands, Outcome included, and must be set before the null
        // trigger below, so the run's closing value finds it.
        _settle = new Settle(_results.Value, Announced: true);

        // Must follow the Drop and the Settle; a run's end is answered by RevertOnCancel reading
        // _settle.
        _trigger.OnNext(null); // Cancel
    }

    private void Forget()
    {
        // With nothing in flight no run will end to consume a Settle, so the empty outcome is
        // published directly.
        if (!_results.Value.InFlight)
        {
            _results.OnNext(Computed<DesignProposalSet>.Empty);
            return;
        }

        // Dropped before the cancel so proposals from the abandoned run stop reaching the UI
        // first.
        Interlocked.Exchange(ref _live, null)?.Drop();

        // Announced is false: clearing is silent, and the slot ends empty rather than restored.
        _settle = new Settle(Computed<DesignProposalSet>.Empty, Announced: false);

        _trigger.OnNext(null); // Cancel
    }

    private Computed<DesignProposalSet> RevertOnCancel(
        Computed<DesignProposalSet> computed)
    {
        // In-flight values pass untouched; only the value that ends a run may be replaced.
        if (computed.InFlight)
        {
            return computed;
        }

        // The exchange consumes a Settle once, so a later run that finishes normally keeps its own
        // outcome.
        Settle? settle = Interlocked.Exchange(ref _settle, null);
        if (settle is null)
        {
            return computed;
        }

        if (settle.Announced)
        {
            _cancelled.OnNext(Unit.Default);
        }

        // Keeps the captured Outcome but clears InFlight, since the run is over.
        return new Computed<DesignProposalSet>(settle.To.Outcome, false);
    }

    private VerifiedChannel OpenChannels()
    {
        VerifiedChannel live = new(sink: _verified, ui: _uiScheduler);
        // Replacing the live channel drops the previous one, so only the newest run forwards
        // proposals.
        Interlocked.Exchange(ref _live, live)?.Drop();
        return live;
    }

    /// <summary>
    /// Whether <paramref name="set"/> is what <paramref name="state"/> would open today.
    /// Three checks: the design itself (a design that was moved says it was
    /// moved), the stored restrictions, then the criteria the stored defaults
    /// resolve to for the current state (objective and rates).
    /// </summary>
    internal static ProposalSetStaleness StalenessNow(
        DesignProposalSet set,
        ApplicationState state,
        IDesignCriteriaDefaults defaults)
    {
        DesignCriteria searched = set.SourceCriteria;

        // No discard arm: a standing not listed here throws at runtime instead of counting as
        // current.
        bool designMoved = set.StandingIn(state) switch
        {
            DesignRunStanding.DesignMoved => true,
            DesignRunStanding.AtTheSearchedDesign or DesignRunStanding.Applied => false,
        };

        if (designMoved)
        {
            return new ProposalSetStaleness.Stale(StaleInput.Design.Instance);
        }

        DesignCriteriaPreferences stored = defaults.Current;

        // Check order fixes the reported input: design first, then restrictions and objective
        // (both Brief), then rates.
        if (searched.Restrictions != stored.ToRestrictions())
        {
            return new ProposalSetStaleness.Stale(StaleInput.Brief.Instance);
        }

        // The stored defaults alone say nothing for a section that sets none of
        // its own; the criteria the next Run would use are what the cascade
        // answers, and the same question answers here.
        DesignCriteriaResolution resolved = DesignCriteriaResolver.Resolve(stored, state);

        // With no resolved criteria there is nothing to compare, so the set counts as current.
        if (resolved.Criteria is not { } now)
        {
            return ProposalSetStaleness.Current.Instance;
        }

        if (searched.Objective != now.Objective)
        {
            return new ProposalSetStaleness.Stale(StaleInput.Brief.Instance);
        }

        if (searched.Rates != now.Rates)
        {
            return new ProposalSetStaleness.Stale(StaleInput.Rates.Instance);
        }

        return ProposalSetStaleness.Current.Instance;
    }

    // ==========================================================================
    // IDisposable
    // ==========================================================================

    /// <inheritdoc/>
    public void Dispose()
    {
        // Dropped first so no queued proposal is forwarded while the rest is torn down.
        Interlocked.Exchange(ref _live, null)?.Drop();
        _disposables.Dispose();
    }

    // ==========================================================================
    // Types
    // ==========================================================================

    private sealed record RunRequest(ApplicationState State, DesignCriteria Criteria, int Seed);

    private sealed class SubjectProgress(Subject<DesignProgress> sink) : IProgress<DesignProgress>
    {
        public void Report(DesignProgress value)
        {
            // Forwarded on the reporting thread, unlike verified proposals, which are moved to the
            // UI scheduler.
            sink.OnNext(value);
        }
    }

    /// <summary>
    /// Forwards verified proposals of one run to the sink, one at a time,
    /// on the UI scheduler.
    /// </summary>
    private sealed class VerifiedChannel : IProgress<DesignProposal>
    {
        private readonly Subject<DesignProposal> _ticks = new();
        private readonly IDisposable _subscription;

        public VerifiedChannel(IObserver<DesignProposal> sink, IScheduler ui)
        {
            // Synchronize serializes concurrent Report calls, since a Subject's observers must not
            // be called concurrently.
            _subscription = _ticks
                            // Reports may arrive from several threads.
                            .Synchronize()
                            // And land them on the UI thread.
                            .ObserveOn(ui)
                            .Subscribe(sink.OnNext);
        }

        public void Report(DesignProposal value) => _ticks.OnNext(value);

        /// <summary>
        /// Completion is not passed on, because only OnNext is subscribed, so the shared sink stays
        /// open across runs.
        /// </summary>
        public void Flush() => _ticks.OnCompleted();

        /// <summary>
        /// Disposing also stops items already queued on the UI scheduler.
        /// </summary>
        public void Drop() => _subscription.Dispose();
    }

    /// <summary>Where a run ends if it stopped early: the outcome to restore, and whether to announce the cancellation.</summary>
    private sealed record Settle(
        Computed<DesignProposalSet> To,
        bool Announced);
}
