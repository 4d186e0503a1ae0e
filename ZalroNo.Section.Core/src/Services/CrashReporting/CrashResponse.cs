namespace ZalroNo.Section.Core.Services.CrashReporting;

/// <summary>What the app does after a crash.</summary>
public enum CrashResponse {
    /// <summary>
    /// Recover is first, so default(CrashResponse) is Recover rather than Terminate.
    /// </summary>
    Recover,
    Terminate,
}
