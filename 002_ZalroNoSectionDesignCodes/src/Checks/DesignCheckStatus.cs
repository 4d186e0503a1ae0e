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
    NotRun,
    NotChecked,
    OutOfRange,
    SignRetaining,

    // Names the callers in 007 use (issue 13).
    NotActivated,
    Unverified,
    Incomplete,
    Unconservative,
    Interference,
    Vacuous,
    MaxSpacing,
    MinSpacing,
    NoData,
    NotYetVerified,
    NotStarted,
    NotDesigned,
    // Names the callers in 022 use (issue 15).
    Informational,
    Caveat,
    Accepted,
}
