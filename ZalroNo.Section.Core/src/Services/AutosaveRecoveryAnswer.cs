namespace ZalroNo.Section.Core.Services;

/// <summary>The engineer's answer to the autosave recovery dialog.</summary>
public enum AutosaveRecoveryAnswer {
    Recover,
    Discard,
    /// <summary>
    /// NotShown lets callers tell a dialog that never opened apart from Discard.
    /// </summary>
    NotShown,
    OpenAnother,
}
