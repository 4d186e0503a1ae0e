using System.Collections.Immutable;
using ZalroNo.Section.Materials.Models;

namespace ZalroNo.Section.Materials.Services;

/// <summary>
/// Persists per-grade frecency records (use count + last-used timestamp) in the usage
/// storage folder. Keyed by stable library entry ID, so records survive renames and
/// number changes. Loads eagerly at construction, saves eagerly on every <see cref="Record"/>.
/// </summary>
public sealed class GradeUsageService
{
    private readonly string _storagePath;
    private GradeUsageData _usage = GradeUsageData.Default;

    /// <summary>Raised after <see cref="Record"/> persists, so catalogue consumers re-rank.</summary>
    public event Action? UsageChanged;

    /// <summary>
    /// Create a frecency service, optionally specifying a storage folder for testability.
    /// </summary>
    /// <param name="storageFolder">Directory for persistence (defaults to production path).</param>
    public GradeUsageService(string? storageFolder = null)
    {
        _storagePath = Path.Combine(storageFolder ?? UsageStorage.DefaultFolder, "grade-usage.json");
        // Loading may rewrite the file at once when old data is migrated.
        Load();
    }

    /// <summary>
    /// Record that the grade with <paramref name="gradeId"/> was used, bumping its count and
    /// last-used time, then persist. Eagerly saves after every call.
    /// </summary>
    public void Record(string gradeId)
    {
        // Null or empty IDs are ignored, so nothing is saved and no event fires.
        if (string.IsNullOrEmpty(gradeId))
        {
            return;
        }

        GradeUsageEntry? current = _usage.GradeUsageStats.GetValueOrDefault(gradeId);
        // The first use gives a count of 1, and LastUsedTicks is taken in UTC.
        var updated = new GradeUsageEntry
        {
            GradeId = gradeId,
            UseCount = (current?.UseCount ?? 0) + 1,
            LastUsedTicks = DateTimeOffset.UtcNow.Ticks,
        };

        _usage = _usage with { GradeUsageStats = _usage.GradeUsageStats.SetItem(gradeId, updated) };

        // Saving happens before the event, so listeners re-rank against state already written.
        Save();
        UsageChanged?.Invoke();
    }

    /// <summary>Find the recorded usage for a grade by ID, or null if never used.</summary>
    public GradeUsageEntry? Usage(string gradeId) => _usage.GradeUsageStats?.GetValueOrDefault(gradeId);

    private void Load()
    {
        (GradeUsageData data, bool migrated) = MigrateIfNeeded(
            UsageStorage.Load(_storagePath, GradeUsageData.Default));

        _usage = data;

        // Only a migration rewrites the file here, which drops the old list from disk.
        if (migrated)
        {
            Save();
        }
    }

    /// <summary>
    /// One-shot migration from the retired recency-only schema: each ID in
    /// <see cref="GradeUsageData.RecentGradeIds"/> becomes a usage record, with use counts
    /// descending and last-used times spaced half a day apart so list order is preserved
    /// under the new scorer.
    /// </summary>
    private static (GradeUsageData Data, bool Migrated) MigrateIfNeeded(GradeUsageData data)
    {
        // There is no migration once any usage record exists or when the old list is null or
        // empty; the old list is cleared in memory either way.
        if ((data.GradeUsageStats?.Count ?? 0) > 0 || data.RecentGradeIds is not { Count: > 0 } recentGradeIds)
        {
            return (data with { RecentGradeIds = null }, false);
        }

        // One timestamp for all entries keeps the half-day spacing exact.
        DateTimeOffset now = DateTimeOffset.UtcNow;
        var entries = ImmutableDictionary<string, GradeUsageEntry>.Empty;
        
        for (var i = 0; i < recentGradeIds.Count; i++)
        {
            // For example, [A, B, C] gives A 3 uses now, B 2 uses half a day ago and C 1 use a day
            // ago. A repeated ID keeps its later, lower entry.
            entries = entries.SetItem(recentGradeIds[i], new GradeUsageEntry
            {
                GradeId = recentGradeIds[i],
                UseCount = recentGradeIds.Count - i,
                LastUsedTicks = now.AddDays(-i * 0.5).Ticks,
            });
        }
        
        return (data with { GradeUsageStats = entries, RecentGradeIds = null }, true);
    }

    private void Save() => UsageStorage.Save(_storagePath, _usage);
}
