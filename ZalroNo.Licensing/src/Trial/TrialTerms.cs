namespace ZalroNo.Licensing.Trial;

/// <summary>How long a local trial runs and how its active use is counted.</summary>
/// <param name="CalendarWindow">The calendar days the trial runs from its start.</param>
/// <param name="ActiveUsageAllowance">The active use the trial allows; read-only needs this spent and the window ended.</param>
/// <param name="HeartbeatInterval">The gap between heartbeats; each active one accrues this much use.</param>
/// <param name="IdleAfter">How long after the last interaction a session stops counting as active.</param>
public sealed record TrialTerms(
    TimeSpan CalendarWindow,
    TimeSpan ActiveUsageAllowance,
    TimeSpan HeartbeatInterval,
    TimeSpan IdleAfter)
{
    /// <summary>Thirty days, ten hours of active use, a heartbeat a minute, idle after five minutes.</summary>
    public static TrialTerms Default { get; } =
        new(TimeSpan.FromDays(30), TimeSpan.FromHours(10), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5));
}
