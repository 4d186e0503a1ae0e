namespace ZalroNo.Licensing.Floating;

using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Licensing.Wire;

/// <summary>
/// Admits one seat from the pool ahead of a session, keeps it warm with a heartbeat, gives it
/// back when the session ends, and stands in while the connection is down.
/// </summary>
/// <remarks>
/// <para>
/// The client asks for <b>one seat at a time</b> and the licence server keeps a record of each
/// one it holds. The pool grants on that record.
/// </para>
/// <para>A server that answers is believed; one that cannot be reached is not a server that
/// answered. With no seat held and none cached, the session goes into grace without a grant.</para>
/// </remarks>
public sealed class FloatingSeatClient : ILicenseService
{
    /// <summary>The gap between heartbeats while a seat is held.</summary>
    public static readonly TimeSpan DefaultHeartbeatInterval = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Starts as Unlicensed so a subscriber gets a value at once. Nothing is claimed until
    /// ClaimSeatAsync or a refresh runs.
    /// </summary>
    readonly BehaviorSubject<LicenseState> _state = new(new LicenseState.Unlicensed());
    readonly ISeatBackend _backend;
    readonly SeatIdentity _identity;
    readonly IEntitlementCache _cache;
    readonly OfflineGraceTerms _terms;
    readonly string _licenseKey;
    readonly TimeProvider _clock;
    readonly ITimer _heartbeat;
    /// <summary>
    /// One gate around claim, release, refresh and the heartbeat tick, so _seatHeld and _cached are
    /// never changed by two callers at once.
    /// </summary>
    readonly SemaphoreSlim _gate = new(1, 1);

    CachedEntitlement? _cached;
    bool _seatHeld;
    bool _disposed;

    public FloatingSeatClient(
        string licenseKey,
        ISeatBackend backend,
        SeatIdentity identity,
        IEntitlementCache cache,
        OfflineGraceTerms terms,
        TimeSpan heartbeatInterval,
        TimeProvider? timeProvider = null)
    {
        _licenseKey = licenseKey;
        _backend = backend;
        _identity = identity;
        _cache = cache;
        _terms = terms;
        // A grant cached under a different licence key is ignored. It is left on disk until the
        // next Save or Clear replaces it.
        _cached = cache.Load() is { } loaded && loaded.Entitlement.LicenseKey == licenseKey
            ? loaded
            : null;
        _clock = timeProvider ?? TimeProvider.System;
        // Ticks begin one interval after construction whether or not a seat was claimed. With no
        // seat held and the state Unlicensed, a tick does nothing.
        _heartbeat = _clock.CreateTimer(state => _ = RenewSafelyAsync(), null, heartbeatInterval, heartbeatInterval);
    }

    /// <inheritdoc />
    public IObservable<LicenseState> State => _state.AsObservable();

    /// <inheritdoc />
    public LicenseState CurrentState => _state.Value;

    /// <inheritdoc />
    public Task<LicenseState> StartOrResumeTrialAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(CurrentState);

    /// <inheritdoc />
    public async Task<LicenseState> ClaimSeatAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await CheckOutAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task ReleaseSeatAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (!_seatHeld)
            {
                return;
            }

            // Free the seat before this session stops asking for it.
            await _backend.CheckInSeatAsync(
                new SeatCheckInRequest(_licenseKey, _identity.SessionId),
                cancellationToken).ConfigureAwait(false);
            // Cleared only after check-in returns. If check-in throws, the seat still counts as
            // held and the exception reaches the caller.
            _seatHeld = false;

            Publish(new LicenseState.Unlicensed());
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<LicenseState> RefreshAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (!_seatHeld)
            {
                // Nothing to renew, so try for one again. This is what lets a session that
                // landed in the grace window find a seat the moment one opens up.
                return await CheckOutAsync(cancellationToken).ConfigureAwait(false);
            }

            try
            {
                await RenewAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // A failed renewal never throws from here. The caller gets the offline state
                // instead.
                Publish(GoOffline());
            }

            // Read back rather than returned directly, because RenewAsync may already have
            // published a new state through CheckOutAsync.
            return CurrentState;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        _heartbeat.Dispose();
        // Set before the release below so its Publish becomes a no-op once _state is disposed.
        _disposed = true;

        // Give the seat back so this session is not the thing holding a pool full. Best effort:
        // the timeout recovers it if this call never lands.
        if (_seatHeld)
        {
            _ = ReleaseQuietlyAsync();
        }

        _state.Dispose();
    }

    async Task ReleaseQuietlyAsync()
    {
        try
        {
            await ReleaseSeatAsync().ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Giving a seat back is never worth a crash at shutdown. The timeout is the backstop.
        }
    }

    /// <summary>Asks the licence server for a seat and publishes what came back.</summary>
    /// <remarks>An unreachable server is not a server that answered, and is not a refusal either.</remarks>
    private async Task<LicenseState> CheckOutAsync(CancellationToken cancellationToken)
    {
        SeatCheckOutResponse answer;
        try
        {
            answer = await _backend.CheckOutSeatAsync(
                new SeatCheckOutRequest(
                    _licenseKey,
                    _identity.Product,
                    _identity.SessionId,
                    _identity.MachineId,
                    _identity.OsUser,
                    _identity.SoftIdentity),
                cancellationToken).ConfigureAwait(false);
        }
        catch (Exception)
        {
            return Publish(GoOffline());
        }

        // Told whether a seat is held, so renewal knows what it has to give back and to whom.
        _seatHeld = answer.Admitted;

        if (answer.Entitlement is not { } entitlement)
        {
            // No licence on file. Cut the cache too, or offline grace would resurrect it.
            _cached = null;
            _cache.Clear();

            return Publish(new LicenseState.Unlicensed());
        }

        // A fresh answer from the server starts the outage count over: zero failed days, no last
        // failed day.
        Remember(new CachedEntitlement(entitlement, _clock.GetUtcNow(), 0, null));

        // A full pool still caches the entitlement, so a later outage can coast on it in grace.
        LicenseState next = answer.Admitted
            ? new LicenseState.Licensed(entitlement, answer.SeatsUsed)
            : new LicenseState.SeatsFull(entitlement);

        return Publish(next);
    }

    /// <summary>Renews the held seat's expiry.</summary>
    private async Task RenewAsync(CancellationToken cancellationToken)
    {
        // Failures propagate to RefreshAsync or RenewSafelyAsync, which turn them into the offline
        // state.
        SeatHeartbeatResponse answer = await _backend.HeartbeatSeatAsync(
            new SeatHeartbeatRequest(_licenseKey, _identity.SessionId),
            cancellationToken).ConfigureAwait(false);

        // A heartbeat that succeeds while the state is not Licensed, such as WarnReconnect after
        // an outage, also falls through to a fresh check-out. That check-out is what publishes the
        // recovered state.
        if (!answer.Revoked && CurrentState is LicenseState.Licensed)
        {
            // Still held, still yours. Stretch the grace from here if the server stops answering.
            if (_cached is { } cached)
            {
                Remember(cached with
                {
                    LastValidatedUtc = _clock.GetUtcNow(),
                    FailedDayCount = 0,
                    LastFailedDayUtc = null,
                });
            }

            return;
        }

        // This session is no longer on the seat, and renewing again would do nothing. So ask
        // again; the pool decides whether there is still a seat to give.
        _seatHeld = false;
        await CheckOutAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>The heartbeat's own entry point.</summary>
    /// <remarks>
    /// A faulted tick must not take the service with it. Where no seat is held, a session still
    /// waiting for one gets another try.
    /// </remarks>
    private async Task RenewSafelyAsync()
    {
        // No cancellation here. A tick that arrives during a claim waits its turn instead of
        // interleaving with it.
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_seatHeld)
            {
                await RenewAsync(CancellationToken.None).ConfigureAwait(false);
            }
            else if (CurrentState is LicenseState.Grace or LicenseState.WarnReconnect
                or LicenseState.SeatsFull)
            {
                await CheckOutAsync(CancellationToken.None).ConfigureAwait(false);
            }
        }
        catch (Exception)
        {
            Publish(GoOffline());
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// The answer when the server cannot be reached: the cached grant, or nothing if there is
    /// nothing to coast on.
    /// </summary>
    private LicenseState GoOffline()
    {
        if (_cached is not { } cached)
        {
            // With no grant cached, a held seat keeps its current state and anything else gets a
            // grant-less Grace.
            return _seatHeld ? CurrentState : new LicenseState.Grace(null);
        }

        DateTimeOffset now = _clock.GetUtcNow();

        // The day counter ticks at most once per day, so one bad evening cannot push the licence
        // into the warning.
        DateOnly today = DateOnly.FromDateTime(now.UtcDateTime);
        // Days are UTC dates. For example, failures at 09:00 and 22:00 UTC on one day count once,
        // but 23:30 and 00:30 count as two.
        if (cached.LastFailedDayUtc != today)
        {
            cached = cached with
            {
                FailedDayCount = cached.FailedDayCount + 1,
                LastFailedDayUtc = today,
            };

            Remember(cached);
        }

        // Both conditions must hold. With the default terms, a grant last validated 15 days ago
        // that has failed on only 2 separate days is still not warned. The third failing day
        // warns.
        bool stale = now - cached.LastValidatedUtc >= _terms.ReconnectWindow;
        bool repeatedlyFailed = cached.FailedDayCount >= _terms.FailedDaysBeforeWarning;

        // WarnReconnect overrides even a held seat.
        return stale && repeatedlyFailed
            ? new LicenseState.WarnReconnect(cached)
            // A held seat keeps running through an outage on its current state.
            : _seatHeld ? CurrentState : new LicenseState.Grace(cached);
    }

    /// <summary>Keeps the grant for <see cref="GoOffline">the next outage</see>.</summary>
    private void Remember(CachedEntitlement cached)
    {
        // Memory and disk are updated together, so the next outage sees the same counts after a
        // restart.
        _cached = cached;
        _cache.Save(cached);
    }

    /// <summary>Publishes a state, unless it is the one already current.</summary>
    private LicenseState Publish(LicenseState next)
    {
        // _disposed must be tested first, because reading Value on a disposed BehaviorSubject
        // throws. A state equal to the current one is dropped, so subscribers only see changes.
        if (!_disposed && !next.Equals(_state.Value))
        {
            _state.OnNext(next);
        }

        return next;
    }
}
