using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Licensing;
using ZalroNo.Licensing.Floating;
using ZalroNo.Licensing.Wire;

namespace ZalroNo.Section.WPF.Licensing;

/// <summary>
/// The one service <see cref="LicenseNag"/> and the About row hold, and the place a license
/// key takes effect: typing a key swaps the trial client for a seat client, which claims a
/// seat, and every view already bound to the state sees it move.
/// </summary>
/// <remarks>
/// The seat client comes from a factory rather than arriving as a field: a client's
/// identity includes its key (DC-0329), so replacing the key means constructing the client
/// again.
/// </remarks>
public sealed class ActivatingLicenseService : ILicenseService, ILicenseActivation
{
    private readonly ILicenseService _trial;
    private readonly Func<string, ILicenseService> _seatClientFor;
    private readonly ILicenseKeyStore _keys;
    private readonly DomainAutoActivation _autoActivation;
    private readonly string _softIdentity;
    private readonly BehaviorSubject<ILicenseService> _active;
    private ILicenseService? _seatClient;
    private string? _activatedKey;

    public ActivatingLicenseService(
        ILicenseService trial,
        Func<string, ILicenseService> seatClientFor,
        ILicenseKeyStore keys,
        DomainAutoActivation autoActivation,
        string softIdentity)
    {
        _trial = trial;
        _seatClientFor = seatClientFor;
        _keys = keys;
        _autoActivation = autoActivation;
        _softIdentity = softIdentity;
        // Starts on the trial. The BehaviorSubject hands the current service to every new State
        // subscriber.
        _active = new BehaviorSubject<ILicenseService>(trial);
    }

    // Switch resubscribes to whichever service is active when a key changes, so a view bound
    // to State is still bound after the swap, without ever being told.
    public IObservable<LicenseState> State => _active.Select(service => service.State).Switch();

    /// <summary>
    /// Reads whichever service is active at call time, so the answer can change after a key swap.
    /// </summary>
    public LicenseState CurrentState => _active.Value.CurrentState;

    /// <summary>The key currently in use, for telling a support desk apart from a download.</summary>
    public string? ActivatedKey => _activatedKey;

    /// <summary>The trial only -- a key produces a seat, and claiming one is a server round trip.</summary>
    public Task<LicenseState> StartOrResumeTrialAsync(CancellationToken cancellationToken = default) =>
        _active.Value.StartOrResumeTrialAsync(cancellationToken);

    /// <summary>The seat pool: answered by whichever service is active, a trial having none.</summary>
    public Task<LicenseState> ClaimSeatAsync(CancellationToken cancellationToken = default) =>
        _active.Value.ClaimSeatAsync(cancellationToken);

    public Task ReleaseSeatAsync(CancellationToken cancellationToken = default) =>
        _active.Value.ReleaseSeatAsync(cancellationToken);

    public Task<LicenseState> RefreshAsync(CancellationToken cancellationToken = default) =>
        _active.Value.RefreshAsync(cancellationToken);

    /// <remarks>
    /// The seat is claimed before anything is stored or swapped. A refused key must not be
    /// saved, and must not displace a client that already holds the user their own seat.
    /// </remarks>
    public async Task<LicenseState> ActivateAsync(string licenseKey, CancellationToken cancellationToken = default)
    {
        // The trimmed key is the one both claimed and saved, so whitespace pasted around a key
        // never reaches disk.
        var key = licenseKey.Trim();
        var client = _seatClientFor(key);
        var state = await client.ClaimSeatAsync(cancellationToken).ConfigureAwait(false);

        // These three states count as refusal; any other state is taken as a held seat. On refusal
        // the new client is disposed, nothing is saved, and the active client stays as it was.
        if (state is LicenseState.Unlicensed or LicenseState.Trial or LicenseState.ReadOnly)
        {
            client.Dispose();
            return state;
        }

        _keys.Save(key);
        Adopt(client, key);
        return state;
    }

    public async Task<LicenseState> ResumeSavedKeyAsync(CancellationToken cancellationToken = default)
    {
        var saved = _keys.Read();
        if (saved is null)
        {
            return CurrentState;
        }

        var client = _seatClientFor(saved);
        // Unlike ActivateAsync, the saved key is adopted before its claim, so State already
        // follows the seat client while the claim runs.
        Adopt(client, saved);
        var state = await client.ClaimSeatAsync(cancellationToken).ConfigureAwait(false);

        // The key came back refused. Holding it would keep the computer on a client that can
        // never claim -- locked out with nothing to point at, every later launch too.
        if (state is LicenseState.Unlicensed)
        {
            RemoveKey();
            return CurrentState;
        }

        return state;
    }

    /// <returns>The answer, so the caller can talk about what was found, or <see langword="null"/> when there was nothing to ask about.</returns>
    /// <remarks>
    /// A stored key always wins. Questioning the server is correct for a computer that has
    /// never owned this product, and an unnecessary round trip for every one that has.
    /// </remarks>
    public async Task<ValidateResponse?> AutoActivateAsync(CancellationToken cancellationToken = default)
    {
        if (_keys.Read() is not null)
        {
            return null;
        }

        var answer = await _autoActivation.AskAsync(_softIdentity, cancellationToken).ConfigureAwait(false);
        // A null answer, or one with no entitlement, activates nothing. The activation's own
        // result is not returned; the caller gets the server's answer either way.
        if (answer?.Entitlement is { LicenseKey: var key })
        {
            await ActivateAsync(key, cancellationToken).ConfigureAwait(false);
        }

        return answer;
    }

    /// <summary>Back to Trial, and gone from disk: the trial computer is anonymous (DC-0303).</summary>
    public void RemoveKey()
    {
        _keys.Clear();
        Adopt(null, null);
    }

    public void Dispose()
    {
        // Only the seat client is disposed here; this class never disposes the trial.
        _seatClient?.Dispose();
        _active.Dispose();
    }

    /// <remarks>
    /// Disposes the previously active client -- its heartbeat would otherwise hit a server
    /// whose seat record the new client now owns.
    /// </remarks>
    private void Adopt(ILicenseService? client, string? key)
    {
        var retired = _seatClient;
        _seatClient = client;
        _activatedKey = key;
        // The new service is published before the old one is disposed. Switch therefore drops its
        // subscription to the retired client before that client is torn down.
        _active.OnNext(client ?? _trial);
        retired?.Dispose();
    }
}
