namespace ZalroNo.Section.Core.Services;

/// <summary>Where a utilisation stands against the warning and failure thresholds.</summary>
public enum UtilizationStatus {
    /// <summary>
    /// Below the warning threshold is Safe; at or above the failure threshold is Failure.
    /// </summary>
    Safe,
    Warning,
    Failure,
}
