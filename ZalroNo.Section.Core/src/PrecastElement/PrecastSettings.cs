using System.IO;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Materials.Services;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The settings a precast unit's profile is made with: how its strands are detailed.
/// </summary>
public sealed record PrecastSettings(StrandDetailing StrandDetailing)
{
    public static PrecastSettings Default { get; } = new(new StrandDetailing.SuppliersPositions());
}

public sealed class PrecastSettingsService : IPrecastSettingsService
{
    public static string DefaultFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalroNo", "PrecastElement");

    /// <summary>
    /// A null folder falls back to the local application data folder.
    /// </summary>
    public PrecastSettingsService(string? storageFolder = null)
    {
        var path = Path.Combine(storageFolder ?? DefaultFolder, "settings.json");
        // Read once here; Current is never reloaded during this instance's life.
        Current = UsageStorage.Load(path, PrecastSettingsFile.Of(PrecastSettings.Default)).Settings;
    }

    public PrecastSettings Current { get; }
}

/// <summary>
/// The settings as persisted to disk, with the strand detailing held as a boolean.
/// </summary>
public sealed record PrecastSettingsFile
{
    public bool StrandDetailingChecked { get; init; }

    public PrecastSettings Settings => new(StrandDetailing.Of(StrandDetailingChecked));

    /// <summary>
    /// Only Checked is saved as true; every other detailing is written as false.
    /// </summary>
    public static PrecastSettingsFile Of(PrecastSettings settings) => new()
    {
        StrandDetailingChecked = settings.StrandDetailing is StrandDetailing.Checked
    };
}
