namespace ZalroNo.Update;

/// <summary>
/// Configuration options for ReleaseNotesService.
/// </summary>
public sealed record ReleaseNotesOptions
{
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public ReleaseNotesOptions()
    {
        // Default timeout applied to every HTTP request of the service; an object initializer that
        // sets HttpTimeout overrides it, since the constructor runs first.
        HttpTimeout = TimeSpan.FromSeconds(10);
    }

    /// <summary>
    /// Gets the base URL for the blob container.
    /// </summary>
    public required string BlobBaseUrl { get; init; }

    /// <summary>
    /// Gets the product name used for cache folder path.
    /// </summary>
    public required string ProductName { get; init; }

    /// <summary>
    /// Gets the HTTP timeout for requests. Default is 10 seconds.
    /// </summary>
    public TimeSpan HttpTimeout { get; init; }

    /// <summary>
    /// Gets the path to bundled release notes (takes precedence over online).
    /// </summary>
    public string? BundledReleasesFolder { get; init; }
}
