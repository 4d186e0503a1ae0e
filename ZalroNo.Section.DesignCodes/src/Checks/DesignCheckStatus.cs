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

    // Statuses ZalroNo.Section.Core's pages read; no row of the engine carries them.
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
    // Statuses ZalroNo.Section.WPF's result views read; no row of the engine carries them.
    Informational,
    Caveat,
    Accepted,
}
