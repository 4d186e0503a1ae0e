/*
 * Passes the last-seen version straight through to the app settings service, reading it from there
 * and writing it back there.
 */
using ZalroNo.Section.Core.Services;
using ZalroNo.Update;

namespace ZalroNo.Section.WPF.Services;

public class WpfLastSeenVersionProvider : ILastSeenVersionProvider
{
    private readonly IAppSettingsService _settings;

    public WpfLastSeenVersionProvider(IAppSettingsService settings) => _settings = settings;

    public string GetLastSeenVersion() => _settings.LastSeenVersion;

    public void SetLastSeenVersion(string version) => _settings.SetLastSeenVersion(version);
}
