using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalroNo.Licensing.Trial;

/// <summary>
/// The local-only trial state machine behind the generic licensing contract, no network and no entitlement: <c>Trial → ReadOnly</c>
/// once both the calendar window and the active-usage allowance of its <see cref="TrialTerms"/> are reached.
///
/// <para>
/// <b>Active usage</b> accrues one <see cref="TrialTerms.HeartbeatInterval"/> per heartbeat, but only while the last
/// <see cref="RecordInteraction"/> lies less than <see cref="TrialTerms.IdleAfter"/> in the past; an idle session accrues nothing.
/// </para>
///
/// <para>
/// <b>High-water:</b> the record keeps the latest clock reading observed, never an earlier one, even when the clock is set back.
/// </para>
/// </summary>
public sealed class LocalTrialLicenseService : ILicenseService, IDisposable
{
    private readonly ITrialStore _store;
    private readonly IMachineFingerprint _fingerprint;
    private readonly TrialTerms _terms;
    private readonly TimeProvider _clock;
    private readonly ITimer _heartbeat;
    private readonly BehaviorSubject<LicenseState> _state = new(new LicenseState.Unlicensed());
    private readonly Lock _gate = new();

    private TrialRecord? _record;
    private DateTimeOffset _lastInteraction;
    private bool _disposed;

    /// <summary>
    /// Wraps <paramref name="store"/> and starts the session's heartbeat on <paramref name="terms"/>' interval; nothing is loaded until
    /// <see cref="StartOrResumeTrialAsync(TimeSpan, CancellationToken)"/> runs.
    /// </summary>
    /// <param name="store">Where the one trial record lives for the product</param>
    /// <param name="fingerprint">The product's machine fingerprint; binds the record to this machine</param>
    /// <param name="terms">The product's own <see cref="TrialTerms"/>; the durations are the product's, never assumed here</param>
    /// <param name="timeProvider">The clock (docs/11-testing-strategy.md#the-clock); <see cref="TimeProvider.System"/> by default</param>
    public LocalTrialLicenseService(ITrialStore store, IMachineFingerprint fingerprint, TrialTerms terms, TimeProvider? timeProvider = null)
    {
        _store = store;
        _fingerprint = fingerprint;
        _terms = terms;
        _clock = timeProvider ?? TimeProvider.System;
        _lastInteraction = _clock.GetUtcNow();

        // One session = one timer: the heartbeat (active-usage accrual, on the injected provider).
        _heartbeat = _clock.CreateTimer(_ => AccrueIfActive(), null, terms.HeartbeatInterval, terms.HeartbeatInterval);
    }

    /// <inheritdoc />
    public IObservable<LicenseState> State => _state.AsObservable();

    /// <inheritdoc />
    public LicenseState CurrentState => _state.Value;

    /// <summary>This library's own terms (docs/10-licensing-module.md#ours-to-define), as this instance was configured with.</summary>
    public TrialTerms Terms => _terms;

    /// <summary>
    /// The persisted record for this session, or <c>null</c> before <see cref="StartOrResumeTrialAsync(TimeSpan, CancellationToken)"/>
    /// has loaded one. Observation only: the snapshot is taken under the same lock every other record read uses, and emits no state.
    /// </summary>
    public TrialRecord? Record
    {
        get
        {
            lock (_gate)
            {
                return _record;
            }
        }
    }

    /// <summary>
    /// Records now as this session's last observed interaction, so the session counts as active for the next
    /// <see cref="TrialTerms.IdleAfter"/>.
    /// </summary>
    public void RecordInteraction()
    {
        lock (_gate)
        {
            _lastInteraction = _clock.GetUtcNow();
        }
    }

    /// <inheritdoc />
    public Task<LicenseState> StartOrResumeTrialAsync(CancellationToken cancellationToken = default)
        => StartOrResumeTrialAsync(_terms.CalendarWindow, cancellationToken);

    /// <summary>
    /// Starts the trial on first load with <paramref name="calendarWindow"/>, or resumes this machine's persisted record on every later
    /// load; a record bound to another machine's fingerprint is replaced by a fresh one. On a later load a longer
    /// <paramref name="calendarWindow"/> extends the persisted window and a shorter one is ignored, so the window is never shortened
    /// (<see cref="TrialRecord.CalendarWindow"/>).
    /// </summary>
    public Task<LicenseState> StartOrResumeTrialAsync(TimeSpan calendarWindow, CancellationToken cancellationToken = default)
    {
        LicenseState state;
        lock (_gate)
        {
            string fingerprint = _fingerprint.Current;
            DateTimeOffset now = _clock.GetUtcNow();
            TrialRecord? persisted = _store.Load();
            TrialRecord record = persisted is null || persisted.MachineFingerprint != fingerprint
                ? new TrialRecord(fingerprint, now, TimeSpan.Zero, now, calendarWindow)
                : persisted with
                {
                    CalendarWindow = Longer(persisted.CalendarWindow ?? _terms.CalendarWindow, calendarWindow),
                };

            _lastInteraction = now;
            state = AdvanceState(record, persisted);
        }

        return Task.FromResult(Emit(state));
    }

    /// <inheritdoc />
    public Task<LicenseState> RefreshAsync(CancellationToken cancellationToken = default)
    {
        // Nothing loaded yet means no proof held yet either — reported as-is, never materialised by a refresh.
        // Otherwise the clock is re-read against the record already held.
        LicenseState? asState;
        lock (_gate)
        {
            asState = _record is null ? null : AdvanceState(_record, persisted: _record);
        }

        return Task.FromResult(asState is null ? CurrentState : Emit(asState));
    }

    #region Unmeterable here

    // The local trial has no seat to free or a second activation to clear: these are no-ops, reporting the state unchanged rather
    // than throwing.
    #endregion

    /// <inheritdoc />
    public Task<LicenseState> ClaimSeatAsync(CancellationToken cancellationToken = default) => Task.FromResult(CurrentState);

    /// <inheritdoc />
    public Task ReleaseSeatAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

    /// <summary>Stops the session's heartbeat and the state stream; no state is emitted afterwards.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
        }

        _heartbeat.Dispose();
        _state.Dispose();
    }

    /// <summary>Charges one heartbeat's accrual if and only if this session is still active.</summary>
    private void AccrueIfActive()
    {
        LicenseState? next;
        lock (_gate)
        {
            if (_record is null)
                return;

            bool active = _clock.GetUtcNow() - _lastInteraction < _terms.IdleAfter;
            TrialRecord record = active
                ? _record with { ActiveUsage = _record.ActiveUsage + _terms.HeartbeatInterval }
                : _record;

            next = AdvanceState(record, persisted: _record);
        }

        Emit(next);
    }

    /// <summary>
    /// Stamps the high-water reading, persists the record if it differs from <paramref name="persisted"/>, and computes the state the
    /// record now puts this machine in — all before anything is emitted.
    /// </summary>
    private LicenseState AdvanceState(TrialRecord record, TrialRecord? persisted)
    {
        record = record with { LastSeenUtc = HighWater(record, _clock.GetUtcNow()) };
        _record = record;
        if (!record.Equals(persisted))
            _store.Save(record);

        return NextState(record);
    }

    /// <summary>
    /// Computes the state this record puts the machine in right now, off the injected clock: <see cref="LicenseState.ReadOnly"/> once both
    /// the calendar window and the active-usage allowance are reached, otherwise <see cref="LicenseState.Trial"/>.
    /// </summary>
    private LicenseState NextState(TrialRecord record)
    {
        DateTimeOffset now = _clock.GetUtcNow();
        TimeSpan window = record.CalendarWindow ?? _terms.CalendarWindow;
        bool windowReached = now - record.StartedUtc >= window;
        TimeSpan usageRemaining = _terms.ActiveUsageAllowance - record.ActiveUsage;
        bool usageReached = usageRemaining <= TimeSpan.Zero;

        if (!(windowReached && usageReached))
        {
            return new LicenseState.Trial(record.StartedUtc + window, window, usageRemaining > TimeSpan.Zero ? usageRemaining : TimeSpan.Zero);
        }

        return new LicenseState.ReadOnly(record.MachineFingerprint, record.StartedUtc, HighWater(record, now), record.ActiveUsage);
    }

    /// <summary>The longer of two windows: a record's window only ever extends (docs/05-purchase-and-license.md).</summary>
    private static TimeSpan Longer(TimeSpan a, TimeSpan b) => a > b ? a : b;

    /// <summary>The clock, but never earlier than the record's last-seen reading.</summary>
    private static DateTimeOffset HighWater(TrialRecord record, DateTimeOffset now)
        => record.LastSeenUtc is { } seen && seen > now ? seen : now;

    /// <summary>
    /// Pushes <paramref name="next"/> to subscribers only if it differs from the current state, and returns it either way.
    /// </summary>
    /// <remarks>
    /// Skipped entirely once disposed.
    /// </remarks>
    private LicenseState Emit(LicenseState next)
    {
        lock (_gate)
        {
            if (_disposed)
                return next;
        }

        if (!next.Equals(_state.Value))
            _state.OnNext(next);

        return next;
    }
}
