using System.IO;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Materials.Services;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Tracks how often and how recently each section has been used. The usage data is loaded once from a small JSON
/// file in the storage folder and saved back after every recorded use.
/// </summary>
public sealed class SectionUsageService
{
    private readonly string _storagePath;
    private SectionUsageData _usage;

    /// <summary>Raised when a section is marked as used.</summary>
    public event System.Action? UsageChanged;

    public SectionUsageService(string? storageFolder = null)
    {
        // The folder is optional, but the file name is fixed, so two services on one folder share
        // the file.
        _storagePath = Path.Combine(storageFolder ?? UsageStorage.DefaultFolder, "section-usage.json");
        _usage = UsageStorage.Load(_storagePath, SectionUsageData.Default);
    }

    public void Record(string sectionId)
    {
        // Null or empty ids are ignored: nothing is stored, saved or raised.
        if (string.IsNullOrEmpty(sectionId)) return;
        var existing = _usage.SectionUsageStats.GetValueOrDefault(sectionId);
        var updated = new SectionUsageEntry
        {
            SectionId = sectionId,
            UseCount = (existing?.UseCount ?? 0) + 1,
            LastUsedTicks = System.DateTimeOffset.UtcNow.Ticks,
        };
        _usage = _usage with { SectionUsageStats = _usage.SectionUsageStats.SetItem(sectionId, updated) };
        // The file is saved before the event is raised, so listeners run after the file holds the
        // new count.
        UsageStorage.Save(_storagePath, _usage);
        UsageChanged?.Invoke();
    }

    public SectionUsageEntry? Usage(string sectionId) =>
        _usage.SectionUsageStats.GetValueOrDefault(sectionId);
}
