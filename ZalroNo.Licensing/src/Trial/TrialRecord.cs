namespace ZalroNo.Licensing.Trial;

/// <summary>
/// The one persisted trial of a product on this machine, as <see cref="ITrialStore"/> keeps it.
/// </summary>
/// <param name="MachineFingerprint">The machine the trial was started on; a record read on another machine starts over.</param>
/// <param name="StartedUtc">When the trial started; the calendar window runs from here.</param>
/// <param name="ActiveUsage">The active use accrued so far.</param>
/// <param name="LastSeenUtc">The latest clock reading observed, never moved back.</param>
/// <param name="CalendarWindow">
/// The window this record was granted; only ever extended. <c>null</c> takes the terms' window.
/// </param>
public sealed record TrialRecord(
    string MachineFingerprint,
    DateTimeOffset StartedUtc,
    TimeSpan ActiveUsage,
    DateTimeOffset? LastSeenUtc,
    TimeSpan? CalendarWindow);
