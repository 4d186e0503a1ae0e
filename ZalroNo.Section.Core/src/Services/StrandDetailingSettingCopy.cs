using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The copy the Settings page's strand detailing row carries, kept here so
/// the words are named in one place.
/// </summary>
public static class StrandDetailingSettingCopy {
    /// <summary>
    /// Where spells out SettingsPageCopy.Title, then ThisComputer, then this Label. Rename any of
    /// those and update Where to match.
    /// </summary>
    public const string Label = "Concrete cover and strand spacing";

    public const string Description =
        "Checks the cover and spacing of pre-tensioned strands in a section. "
        + "Off accepts the strands as placed. A Precast Element project keeps its own choice on its Project card.";

    public const string Switch = "Check the cover and spacing of pre-tensioned strands";

    /// <summary>Where the control sits.</summary>
    public const string Where = "Settings, This computer, Concrete cover and strand spacing.";
}
