namespace ZalroNo.Section.Core.Services;

/// <summary>The engineer's answer to the cover fix consent dialog.</summary>
public enum CoverFixConsent {
    Apply,
    Skip,
    /// <summary>
    /// NotShown keeps a dialog that never opened apart from Skip.
    /// </summary>
    NotShown,
}
