namespace ZalroNo.Licensing.Trial;

/// <summary>
/// Settles the trial's length once at launch: a qualifying licence held on this machine extends the trial's window to
/// <c>qualifyingWindow</c>; without one the product's own window stands.
/// </summary>
/// <param name="trial">The trial whose window is settled.</param>
/// <param name="qualifyingLicense">Whether a qualifying licence is held here.</param>
/// <param name="qualifyingWindow">The window a qualifying licence grants.</param>
public sealed class TrialLengthAtLaunch(LocalTrialLicenseService trial, IQualifyingLicense qualifyingLicense, TimeSpan qualifyingWindow)
{
    private readonly TaskCompletionSource _settled = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>Completes once <see cref="SettleAsync"/> has run, whatever it found.</summary>
    public Task Settled => _settled.Task;

    /// <summary>Asks for the qualifying licence and, when it is held, extends the trial's window.</summary>
    public async Task SettleAsync(CancellationToken cancellationToken)
    {
        try
        {
            if (await qualifyingLicense.IsHeldAsync(cancellationToken).ConfigureAwait(false))
            {
                await trial.StartOrResumeTrialAsync(qualifyingWindow, cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            _settled.TrySetResult();
        }
    }
}
