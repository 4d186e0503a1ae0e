namespace ZalroNo.Licensing.Floating;

/// <summary>How long a licence holds up while the licence server is unreachable.</summary>
public sealed record OfflineGraceTerms(TimeSpan ReconnectWindow, int FailedDaysBeforeWarning)
{
    /// <summary>Fourteen days without a successful check, and failures on at least three days.</summary>
    public static OfflineGraceTerms Default { get; } = new(TimeSpan.FromDays(14), 3);
}
