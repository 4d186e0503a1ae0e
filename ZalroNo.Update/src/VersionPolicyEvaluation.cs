namespace ZalroNo.Update;

/// <summary>
/// Represents the result of evaluating a version policy against the current application version.
/// Provides all information needed to determine application behavior and user feedback.
/// </summary>
public sealed record VersionPolicyEvaluation
{
    /// <summary>
    /// Gets a value indicating whether the current version is allowed to operate.
    /// </summary>
    public required bool IsAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether a soft warning should be displayed to the user.
    /// </summary>
    public required bool ShowWarning { get; init; }

    /// <summary>
    /// Gets the enforcement level that determines the severity of any action taken.
    /// </summary>
    public required EnforcementLevel EnforcementLevel { get; init; }

    /// <summary>
    /// Gets the message to display to the user explaining the policy decision.
    /// </summary>
    public string? Message { get; init; }

    /// <summary>
    /// Gets the number of days remaining in the grace period, if applicable.
    /// </summary>
    public int? DaysRemaining { get; init; }

    /// <summary>
    /// Gets the required application version that users should upgrade to.
    /// </summary>
    public required string RequiredVersion { get; init; }

    /// <summary>
    /// Creates an evaluation that allows the current version with no warnings.
    /// </summary>
    public static VersionPolicyEvaluation CreateAllowed() => new()
    {
        IsAllowed = true,
        ShowWarning = false,
        EnforcementLevel = EnforcementLevel.None,
        RequiredVersion = "0.0.0"
    };
}
