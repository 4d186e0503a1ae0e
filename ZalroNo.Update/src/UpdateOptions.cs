namespace ZalroNo.Update;

/// <summary>
/// Configuration for the in-app updater.
/// </summary>
public sealed record UpdateOptions
{
    /// <summary>
    /// The manifest server URL.
    /// </summary>
    public required string UpdateUrl { get; init; }

    /// <summary>
    /// How often to check for updates while the application is running.
    /// </summary>
    public TimeSpan CheckInterval { get; init; } = TimeSpan.FromHours(4);

    /// <summary>
    /// How many consecutive failed checks or downloads are tolerated.
    /// </summary>
    public int FailureThreshold { get; init; } = 3;

    /// <summary>
    /// Waits before each of the extra attempts at fetching a release.
    /// </summary>
    public IReadOnlyList<TimeSpan> DownloadRetryDelays { get; init; } =
        [TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(45)];

    /// <summary>
    /// Where to send the user to download an installer by hand.
    /// </summary>
    public string ManualDownloadUrl { get; init; } = "https://www.zalrono.example/downloads";
}
