namespace ZalroNo.Update;

/// <summary>
/// Configuration options for UpdateService.
/// </summary>
public sealed record UpdateOptions
{
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public UpdateOptions()
    {
        // Defaults apply unless an object initializer sets the property; UpdateUrl has no default
        // and must always be given.
        InitialCheckDelay = TimeSpan.FromSeconds(30);
        CheckInterval = TimeSpan.FromHours(4);
        // Compared with >= after incrementing, so a value of 0 or 1 notifies on every failure.
        FailureThreshold = 3;
        // Placeholder default for the manual download location; replace it for real deployments.
        ManualDownloadUrl = "https://www.zalrono.example/downloads";
    }

    /// <summary>
    /// Gets the URL to check for updates.
    /// </summary>
    public required string UpdateUrl { get; init; }

    /// <summary>
    /// Gets the delay before the first update check. Default is 30 seconds.
    /// </summary>
    public TimeSpan InitialCheckDelay { get; init; }

    /// <summary>
    /// Gets the interval between periodic update checks. Default is 4 hours.
    /// </summary>
    public TimeSpan CheckInterval { get; init; }

    /// <summary>
    /// Gets the number of consecutive failures before notifying the user. Default is 3.
    /// </summary>
    public int FailureThreshold { get; init; }

    /// <summary>
    /// Gets the URL for manual downloads.
    /// </summary>
    public string ManualDownloadUrl { get; init; }
}
