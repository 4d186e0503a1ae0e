namespace ZalroNo.Section.Core.Services.CrashReporting;

/// <summary>
/// Caps how many times one session will offer to keep itself alive after a crash before it stops
/// asking and lets the app die.
/// </summary>
public sealed class CrashRecoveryPolicy
{
    /// <summary>
    /// Recoveries a single session will offer before it settles for terminating.
    /// </summary>
    public const int MaxRecoveriesPerSession = 3;

    private int _recoveriesOffered;

    /// <summary>
    /// Recoveries offered so far this session, capped at <see cref="MaxRecoveriesPerSession"/>.
    /// </summary>
    public int RecoveriesOffered => _recoveriesOffered;

    /// <summary>
    /// Decides whether the session recovers from a crash or terminates. Every
    /// <see cref="CrashResponse.Recover"/> answer counts against <see cref="MaxRecoveriesPerSession"/>.
    /// </summary>
    /// <param name="inStartupPhase">
    /// The crash landed during startup, where there is no session worth keeping.
    /// </param>
    /// <param name="recoveryOnScreen">
    /// A recovery notice is still being shown, undismissed — the second-consecutive-crash case.
    /// </param>
    public CrashResponse Decide(bool inStartupPhase, bool recoveryOnScreen)
    {
        // A Terminate answer never increments the counter, so it stays at or below the cap. With a
        // cap of 3, the fourth eligible crash terminates.
        if (inStartupPhase || recoveryOnScreen || _recoveriesOffered >= MaxRecoveriesPerSession)
            return CrashResponse.Terminate;

        // Only Recover answers are counted. Startup and on-screen cases never consume the
        // allowance.
        _recoveriesOffered++;
        return CrashResponse.Recover;
    }
}
