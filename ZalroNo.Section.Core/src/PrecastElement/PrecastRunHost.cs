using System.Collections.Immutable;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Member;
using ZalroNo.Telemetry;
using ReactiveUI;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Runs a project's members as it changes and boards their answers. Whatever comes through the board is a
/// measured outcome - the verdict read off a solved member, the Faulted reason a member throws - never a
/// guess about an unsolvable one; a member that was not run means nothing about the file behind it.
///
/// This answers the member alone, not the section behind it. The section request is the screen's to
/// compose - zoom, reveal, whatever the screen means by sections - and a composer shared with the
/// screen coalesces by section. This service holds no shared lock; it runs the keys it is handed.
/// </summary>
public sealed class PrecastRunHost : IDisposable
{
    /// <summary>
    /// How many runs happen at once - serves the front pages of a job without holding the machine for its length.
    /// </summary>
    public const int ConcurrentRuns = 2;

    private readonly SemaphoreSlim _slots = new(ConcurrentRuns);
    private readonly object _gate = new();
    /// <summary>
    /// Holds only the newest run per member. A run that is no longer the entry here is stale, and
    /// its progress and its answer are dropped.
    /// </summary>
    private readonly Dictionary<Guid, MemberRun> _latest = [];
    private readonly BehaviorSubject<PrecastRunBoard> _board;
    private readonly IPrecastMemberRunner _runner;
    private readonly ITelemetryService _telemetry;
    private readonly BehaviorSubject<RunProgress> _progress = new(new RunProgress.Idle());
    private readonly Dictionary<Guid, int> _sectionsLastTime = [];
    private RunBatch? _batch;
    private readonly IDisposable _following;
    private PrecastProject? _followed;
    private bool _disposed;

    public PrecastRunHost(PrecastProjectStore store, IPrecastMemberRunner runner, ITelemetryService telemetry)
    {
        ArgumentNullException.ThrowIfNull(store);
        _runner = runner ?? throw new ArgumentNullException(nameof(runner));
        _telemetry = telemetry ?? throw new ArgumentNullException(nameof(telemetry));

        _board = new BehaviorSubject<PrecastRunBoard>(new PrecastRunBoard(store.Current, ImmutableDictionary<Guid, MemberRunState>.Empty));
        _following = store.Project.Subscribe(Follow);
    }

    public IObservable<PrecastRunBoard> Boards => _board.AsObservable();

    public PrecastRunBoard Current => _board.Value;

    public IObservable<RunProgress> Progress => _progress.AsObservable();

    /// <summary>
    /// Walks away from what is under way: what is done keeps its standing, what was not done is
    /// Cancelled rather than left as an answer about a solution there never was.
    /// </summary>
    public void Cancel()
    {
        lock (_gate)
        {
            if (_disposed || _latest.Count == 0)
            {
                return;
            }

            var board = _board.Value;
            var states = board.States;
            foreach (var run in _latest.Values)
            {
                // Flagged before cancelling, so the flag is already set whenever the cancelled run
                // reports to telemetry.
                run.ByEngineer = true;
                run.Cancellation.Cancel();
                states = states.SetItem(run.Member.Id, new MemberRunState.Cancelled());
            }

            // With the entries gone, every returning run fails the newest-run check and is
            // dropped, and Report falls back to Idle.
            _latest.Clear();
            _board.OnNext(new PrecastRunBoard(board.Project, states));
            Report();
        }
    }

    /// <summary>
    /// Works again what was walked away from - the members standing Cancelled - under the
    /// project they are followed against.
    /// </summary>
    public void Calculate()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            var board = _board.Value;
            var cancelled = board.Project.Members
                .Where(member => board.States.GetValueOrDefault(member.Id) is MemberRunState.Cancelled)
                .ToList();

            if (cancelled.Count == 0)
            {
                return;
            }

            var states = board.States;
            // Runs in flight once these start, recorded on each run as Queued for telemetry.
            var running = _latest.Count + cancelled.Count;
            foreach (var member in cancelled)
            {
                states = states.SetItem(member.Id, new MemberRunState.Running());
                Start(member, board.Project.Basis, running);
            }

            _board.OnNext(new PrecastRunBoard(board.Project, states));
            Report();
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _following.Dispose();
            foreach (var run in _latest.Values)
            {
                run.Cancellation.Cancel();
            }

            _latest.Clear();
            _batch = null;
        }

        // Completed outside the lock, so subscribers' completion handlers never run while _gate is
        // held.
        _board.OnCompleted();
        _progress.OnCompleted();
    }

    private void Follow(PrecastProject project)
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            var states = _board.Value.States;
            // A first project or a changed basis reruns every member. Otherwise members are
            // compared by reference, so an unchanged member must keep the same instance in the new
            // project.
            var everyMember = _followed is null || !Equals(_followed.Basis, project.Basis);
            var toRun = project.Members
                .Where(member =>
                {
                    if (everyMember)
                    {
                        return true;
                    }

                    var old = _followed?.Find(member.Id);
                    return old is null || !ReferenceEquals(old, member);
                })
                .ToList();

            // Runs in flight for members still present, plus those about to start, each member
            // counted once. Example: 3 in flight and 2 to start, 1 of them already in flight,
            // gives 4.
            var numbered = _latest.Keys.Where(id => project.Find(id) is not null).Union(toRun.Select(member => member.Id)).Count();
            foreach (var member in toRun)
            {
                states = states.SetItem(member.Id, new MemberRunState.Running());
                Start(member, project.Basis, numbered);
            }

            // Members no longer in the project lose both their run and their state.
            var departed = states.Keys.Where(id => project.Find(id) is null).ToList();
            foreach (var id in departed)
            {
                if (_latest.Remove(id, out var run))
                {
                    run.Cancellation.Cancel();
                }
            }

            _followed = project;
            _board.OnNext(new PrecastRunBoard(project, states.RemoveRange(departed)));
            Report();
        }
    }

    /// <summary>
    /// Said once the landed member is on the screen.
    /// </summary>
    public void Shown(PrecastRunBoard board)
    {
        ArgumentNullException.ThrowIfNull(board);

        // What could not be said inside the run's own window, carried on the board the service published:
        // the gap between the answer landing and being drawn is the switch to the tab and the member's
        // parts being drawn.
        if (board.Landed is { } landing)
        {
            _telemetry.TrackEvent("PrecastElement.MemberRun", PrecastTelemetry.Landed(landing, Stopwatch.GetElapsedTime(landing.LandedAt)));
        }
    }

    private void Start(PrecastMember member, PrecastBasis basis, int queued)
    {
        // A newer run for the same member cancels the older one. Even if the older run finishes,
        // its answer fails the newest-run check.
        if (_latest.Remove(member.Id, out var superseded))
        {
            superseded.Cancellation.Cancel();
        }

        // The total reached last time seeds the section estimate, so progress has an aim before
        // the runner reports one.
        var run = new MemberRun(member, basis, basis.StrandDetailing, Stopwatch.GetTimestamp(), queued, _sectionsLastTime.GetValueOrDefault(member.Id), Solved);
        _latest[member.Id] = run;
        // A batch opens with the first run when none is under way, and Report closes it once
        // nothing is.
        _batch ??= new RunBatch(Stopwatch.GetTimestamp());

        // The slot wait happens inside the task, so Start never blocks while the caller holds
        // _gate.
        _ = Task.Run(() => ExecuteAsync(run));
    }

    private async Task ExecuteAsync(MemberRun run)
    {
        var ct = run.Cancellation.Token;

        try
        {
            // Taken outside the try below, so a wait cancelled in the queue never releases a slot
            // it did not take.
            await _slots.WaitAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            _telemetry.TrackEvent("PrecastElement.MemberRun", PrecastTelemetry.CancelledInQueue(Stopwatch.GetElapsedTime(run.Requested), run.Queued, run.ByEngineer));
            return;
        }

        var waited = Stopwatch.GetElapsedTime(run.Requested);
        var stopwatch = Stopwatch.StartNew();
        MemberRunState? state;
        string? faultType = null;
        try
        {
            state = MemberRunState.Of(_runner.Run(run.Member, run.Basis, run.StrandDetailing, run, ct));
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            state = null;
        }
        catch (Exception exception)
        {
            // Unhandled exceptions when appraising a member should go to telemetry
            _telemetry.TrackException(exception);
            faultType = exception.GetType().Name;
            state = new MemberRunState.Faulted(exception.Message);
        }
        finally
        {
            stopwatch.Stop();
            // The slot is freed before taking _gate, whether or not the answer is kept.
            _slots.Release();
        }

        lock (_gate)
        {
            // What was computed when nothing wanted it any more says nothing about what is wanted now -
            // a cancelled run is not evidence that the file would not solve.
            if (ct.IsCancellationRequested || !_latest.TryGetValue(run.Member.Id, out var latest) || !ReferenceEquals(latest, run) || state is null)
            {
                _telemetry.TrackEvent("PrecastElement.MemberRun", PrecastTelemetry.Cancelled(stopwatch.Elapsed, waited, run.Queued, run.ByEngineer));
                return;
            }

            _latest.Remove(run.Member.Id);
            // Only a solved member seeds the next run's section estimate; a fault leaves the
            // previous one in place.
            if (state is MemberRunState.Ran)
            {
                _sectionsLastTime[run.Member.Id] = run.Sections.Total;
            }

            _batch?.Landed(run.Sections.Total);
            var board = _board.Value;
            _board.OnNext(board with { States = board.States.SetItem(run.Member.Id, state), Landed = new MemberLanding(state, faultType, waited, stopwatch.Elapsed, run.Queued, Stopwatch.GetTimestamp(), run.Member.Topping is not null) });
            Report();
        }
    }

    /// <summary>
    /// The run charter asks the runner; this is only where the question wakes up and where its answer
    /// later lands - both checked against what the member has been meant since, so no answer is
    /// reported into a run that is not looking for it. It is counted, not forwarded: the screen reads
    /// the composer's totals, sections solved for any reason, while the strip reads what this host
    /// charted - sections only this member needed, and what the last rung's section said it would need.
    /// </summary>
    private void Solved(MemberRun run, SectionsSolved solved)
    {
        lock (_gate)
        {
            // Reports from a superseded or cancelled run are dropped, so they never reach the
            // strip.
            if (!_latest.TryGetValue(run.Member.Id, out var latest) || !ReferenceEquals(latest, run))
            {
                return;
            }

            run.Count(solved);
            Report();
        }
    }

    /// <summary>
    /// Tells the strip where the batch stands - members and sections done out of those known so far, and the
    /// share of the work behind it - or Idle once nothing is under way.
    /// </summary>
    private void Report()
    {
        // Always called under _gate. Idle is published only on the change, so repeated calls while
        // idle add nothing to the stream.
        if (_latest.Count == 0 || _batch is not { } batch)
        {
            _batch = null;
            if (_progress.Value is not RunProgress.Idle)
            {
                _progress.OnNext(new RunProgress.Idle());
            }

            return;
        }

        var sections = _latest.Values.Select(run => run.Sections).ToList();
        var members = batch.MembersDone + sections.Count;
        // Finished members count 1 each, running ones their done/total share, and 0 when no total
        // is known. Example: 2 done, with runs at 3/6 and 0/0, gives (2 + 0.5 + 0) / 4 = 0.625.
        var share = batch.MembersDone + sections.Sum(solved => solved.Total == 0 ? 0d : (double)solved.Done / solved.Total);
        _progress.OnNext(new RunProgress.Running(
            batch.MembersDone,
            members,
            batch.SectionsDone + sections.Sum(solved => solved.Done),
            batch.SectionsDone + sections.Sum(solved => solved.Total),
            share / members,
            batch.StartedAt));
    }

    /// <summary>
    /// What the member has charted since it was met - on its own, never an aim and never a call on a
    /// section the runner has not begun. <see cref="Sections"/> keeps the best the member has reported.
    /// </summary>
    private sealed class MemberRun(
        PrecastMember member,
        PrecastBasis basis,
        StrandDetailing strandDetailing,
        long requested,
        int queued,
        int sectionsLastTime,
        Action<MemberRun, SectionsSolved> solved) : IProgress<SectionsSolved>
    {
        public PrecastMember Member => member;

        public PrecastBasis Basis => basis;

        public StrandDetailing StrandDetailing => strandDetailing;

        public CancellationTokenSource Cancellation { get; } = new();

        public long Requested => requested;

        public int Queued => queued;

        /// <summary>
        /// Whether the engineer walked away from the run - set when the run service cancels what is
        /// under way, and carried to telemetry when the run comes back cancelled.
        /// </summary>
        public bool ByEngineer { get; set; }

        public SectionsSolved Sections { get; private set; } = new(0, sectionsLastTime);

        public void Report(SectionsSolved value) => solved(this, value);

        /// <summary>
        /// A worker counts once per section it runs, so its own reports only climb; what the interpreter's
        /// retries have added lands as one report at the end, and counting that is what keeps the chart
        /// from climbing past its aim.
        /// </summary>
        public void Count(SectionsSolved value) =>
            Sections = new SectionsSolved(Math.Max(Sections.Done, value.Done), Math.Max(Sections.Total, value.Total));
    }

    /// <summary>
    /// A calculation's run - from the first member started at a time where there was none until
    /// nothing is under way any more: what the members did, what the section solver did, how long
    /// it all took.
    /// </summary>
    private sealed class RunBatch(long startedAt)
    {
        public long StartedAt => startedAt;

        /// <summary>Members whose answer landed.</summary>
        public int MembersDone { get; private set; }

        /// <summary>Sections solved, across all of them.</summary>
        public int SectionsDone { get; private set; }

        public void Landed(int sections)
        {
            MembersDone++;
            SectionsDone += sections;
        }
    }
}
