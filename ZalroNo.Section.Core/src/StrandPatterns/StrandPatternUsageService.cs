using ZalroNo.Section.Materials.Services;

namespace ZalroNo.Section.Core.StrandPatterns;

/// <summary>
/// Owns strand-pattern usage: recording a use, forgetting an entry, reporting an entry and
/// persisting it. A strand pattern is a whole object, so usage is one entry per pattern id.
/// </summary>
public sealed class StrandPatternUsageService
{
    /// <summary>
    /// Full path of the JSON file. Every change rewrites it in full.
    /// </summary>
    private readonly string _storagePath;
    private StrandPatternUsageData _usage;

    public StrandPatternUsageService(string? storageFolder = null)
    {
        _storagePath = Path.Combine(
            storageFolder ?? UsageStorage.DefaultFolder, "strand-pattern-usage.json");
        _usage = UsageStorage.Load(_storagePath, StrandPatternUsageData.Default);
    }

    /// <summary>Raised on the calling thread after every change, so the UI may marshal.</summary>
    public event Action? UsageChanged;

    public void Record(Guid patternId)
    {
        // A pattern with no entry counts from zero, so its first use gets UseCount 1.
        var current = _usage.Stats.GetValueOrDefault(patternId);
        var entry = new StrandPatternUsageEntry
        {
            PatternId = patternId,
            UseCount = (current?.UseCount ?? 0) + 1,
            LastUsedTicks = DateTimeOffset.UtcNow.Ticks,
        };
        // The new data replaces the old before saving, so Usage reflects it even if Save fails.
        // UsageChanged is raised only after Save, so handlers read the saved state.
        _usage = _usage with { Stats = _usage.Stats.SetItem(patternId, entry) };
        UsageStorage.Save(_storagePath, _usage);
        UsageChanged?.Invoke();
    }

    /// <summary>
    /// Drops a pattern's usage entry outright. Forgetting an entry that does not exist is a
    /// no-op.
    /// </summary>
    public void Forget(Guid patternId)
    {
        // Returning early skips both the file write and UsageChanged when nothing would change.
        if (!_usage.Stats.ContainsKey(patternId))
            return;

        _usage = _usage with { Stats = _usage.Stats.Remove(patternId) };
        UsageStorage.Save(_storagePath, _usage);
        UsageChanged?.Invoke();
    }

    /// <summary>Null for a pattern never recorded.</summary>
    public StrandPatternUsageEntry? Usage(Guid patternId) =>
        _usage.Stats.GetValueOrDefault(patternId);
}
