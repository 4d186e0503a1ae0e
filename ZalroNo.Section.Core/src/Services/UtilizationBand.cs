namespace ZalroNo.Section.Core.Services;

/// <summary>The colour band a utilisation reads in.</summary>
public enum UtilizationBand {
    /// <summary>
    /// Unlike UtilizationStatus, a band can be Neutral and show no verdict colour.
    /// </summary>
    Neutral,
    Safe,
    Warning,
    Fail,
}
