using System.Text.Json.Serialization;

namespace ZalroNo.Update;

/// <summary>
/// Represents a version policy: the minimum and recommended versions, the grace period
/// and the enforcement level applied to versions below the minimum.
/// </summary>
public sealed record VersionPolicy
{
    /// <summary>
    /// Gets the minimum required application version.
    /// Versions below this threshold will trigger enforcement based on EnforcementLevel.
    /// </summary>
    [JsonPropertyName("minimumVersion")]
    public required string MinimumVersion { get; init; }

    /// <summary>
    /// Gets the recommended minimum version that triggers warnings when the user is below it.
    /// Null means no soft warning is emitted — only the hard <see cref="MinimumVersion"/> gate applies.
    /// Use this to encourage upgrades ahead of an impending MinimumVersion bump while still allowing operation.
    /// </summary>
    [JsonPropertyName("warningVersion")]
    public string? WarningVersion { get; init; }

    /// <summary>
    /// Gets the grace period end date. Versions below MinimumVersion can continue operating
    /// until this date, at which point the enforcement level applies.
    /// Null means no grace period - immediate enforcement applies.
    /// </summary>
    [JsonPropertyName("graceEndDate")]
    public DateTimeOffset? GraceEndDate { get; init; }

    /// <summary>
    /// Gets the user-facing message explaining the version requirement or update instructions.
    /// </summary>
    [JsonPropertyName("message")]
    public string? Message { get; init; }

    /// <summary>
    /// Gets the enforcement level that determines application behavior for non-compliant versions.
    /// </summary>
    [JsonPropertyName("enforcementLevel")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EnforcementLevel EnforcementLevel { get; init; }

    /// <summary>
    /// Gets the policy version number from the policy source.
    /// </summary>
    [JsonPropertyName("policyVersion")]
    public int PolicyVersion { get; init; }

    /// <summary>
    /// Gets the timestamp when this policy was last updated.
    /// </summary>
    [JsonPropertyName("lastUpdated")]
    public DateTimeOffset LastUpdated { get; init; }

    /// <summary>
    /// Creates a default policy that allows all versions with no enforcement.
    /// </summary>
    public static VersionPolicy CreateDefault() => new()
    {
        MinimumVersion = "0.0.0",
        EnforcementLevel = EnforcementLevel.None,
        PolicyVersion = 1,
        LastUpdated = DateTimeOffset.UtcNow
    };
}
