namespace ZalroNo.Licensing;

/// <summary>
/// Maintains the licence state for the running session.
/// </summary>
/// <remarks>
/// State, not events: <see cref="State"/> emits the current value on each
/// subscription, so a caller that subscribes after the validation has finished still learns the
/// outcome rather than waiting forever for an event that already fired.
/// </remarks>
public interface ILicenseService : IDisposable
{
    /// <summary>State changes, beginning with the current value.</summary>
    IObservable<LicenseState> State { get; }

    /// <summary>The current value, without subscribing.</summary>
    LicenseState CurrentState { get; }

    /// <summary>
    /// Creates or resumes a trial.
    /// </summary>
    Task<LicenseState> StartOrResumeTrialAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Asks for a seat: admits this session, or says the pool is full.
    /// </summary>
    Task<LicenseState> ClaimSeatAsync(CancellationToken cancellationToken = default);

    /// <summary>Gives this session's seat back so another can take it.</summary>
    Task ReleaseSeatAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks the grant now, without waiting for the next scheduled check.
    /// </summary>
    /// <remarks>
    /// Where no seat is held, tries for one again, which is how a session that landed in the
    /// grace window finds a seat the moment one opens up.
    /// </remarks>
    Task<LicenseState> RefreshAsync(CancellationToken cancellationToken = default);
}
