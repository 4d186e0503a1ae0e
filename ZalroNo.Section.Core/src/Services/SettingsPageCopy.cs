/*
 * The Settings page title, plus the per-machine section heading and its caption, each held once.
 */
namespace ZalroNo.Section.Core.Services;

/// <summary>The Settings page's headings.</summary>
public static class SettingsPageCopy {
    public const string Title = "Settings";
    public const string ThisComputer = "This computer";
    public const string ThisComputerCaption = "Applies to every project you open";
}
