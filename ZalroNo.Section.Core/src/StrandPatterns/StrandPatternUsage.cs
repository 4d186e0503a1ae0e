using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.StrandPatterns;

/// <summary>
/// How many times the designer has applied one saved pattern and when last, as stored under <see cref="StrandPatternUsageData.Stats"/>' keys.
/// </summary>
public sealed record StrandPatternUsageEntry
{
    /// <summary>
    /// This repeats the Stats key it is stored under.
    /// </summary>
    public required Guid PatternId { get; init; }

    /// <summary>How many times this pattern has been applied.</summary>
    public required int UseCount { get; init; }

    /// <summary>
    /// These are UTC ticks: LastUsedTime rebuilds them with a zero offset, so ticks taken from a
    /// local time would show shifted.
    /// </summary>
    public required long LastUsedTicks { get; init; }

    /// <summary>
    /// Left out of the JSON so the ticks are the only stored form of the time.
    /// </summary>
    [JsonIgnore]
    public DateTimeOffset LastUsedTime => new(LastUsedTicks, TimeSpan.Zero);
}

/// <summary>
/// The saved strand-pattern library's usage record: how many times each pattern has been applied and when last.
/// </summary>
public sealed record StrandPatternUsageData
{
    /// <summary>Nothing recorded yet.</summary>
    public static StrandPatternUsageData Default
        => new() { Stats = ImmutableDictionary<Guid, StrandPatternUsageEntry>.Empty };

    /// <summary>Keyed by <see cref="SavedStrandPattern.Id"/>.</summary>
    public required ImmutableDictionary<Guid, StrandPatternUsageEntry> Stats { get; init; }
}
