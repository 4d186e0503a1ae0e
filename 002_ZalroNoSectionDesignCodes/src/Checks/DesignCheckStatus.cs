namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The outcome of a design check.</summary>
public enum DesignCheckStatus {
    /// <summary>
    /// Pass is 0, so a status that is never assigned reads as Pass.
    /// </summary>
    Pass,
    Fail,
    Warning,
    NotApplicable,
    NotCalculated,
    NotRequired,
    NotImplemented,
}
