using System.Diagnostics.CodeAnalysis;

namespace ZalroNo.Update;

/// <summary>
/// Configuration options for version policy checking behavior.
/// Controls how frequently policies are checked and network timeout settings.
/// </summary>
public sealed record VersionPolicyOptions
{
    /// <summary>
    /// Gets the URL the version policy is read from.
    /// </summary>
    public required string PolicyUrl { get; init; }

    /// <summary>
    /// Gets the product name the policy is filed under (for example, "zalrono").
    /// Must be supplied by the embedding application.
    /// </summary>
    public required string ProductName { get; init; }

    /// <summary>
    /// Gets the interval between policy checks.
    /// </summary>
    public TimeSpan CheckInterval { get; init; } = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Gets the delay before the first startup policy check. <see cref="TimeSpan.Zero"/> checks immediately.
    /// </summary>
    public TimeSpan InitialDelay { get; init; } = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Gets the HTTP timeout for policy-server requests.
    /// Default is 10 seconds.
    /// </summary>
    public TimeSpan HttpTimeout { get; init; } = TimeSpan.FromSeconds(10);
}
