using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Themes;
using ZalroNo.UI;
using ZalroNo.UI.Charts.Theming;
using ZalroNo.UI.Theming;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Applies a theme preference to the whole application: the brand theme, the section's own
/// brushes and the charts.
/// </summary>
public static class ThemeApplicator
{
    /// <summary>Whether a preference draws dark; System follows the Windows setting.</summary>
    public static bool IsDark(AppThemePreference preference) => preference switch
    {
        AppThemePreference.Dark => true,
        AppThemePreference.Light => false,
        _ => ApplicationThemeManager.GetSystemTheme() == SystemTheme.Dark,
    };

    public static void ApplyTheme(AppThemePreference preference, IChartThemeService chartTheme)
    {
        var dark = IsDark(preference);
        ZalroNoTheme.ApplyTheme(dark ? Wpf.Ui.Appearance.ApplicationTheme.Dark : Wpf.Ui.Appearance.ApplicationTheme.Light);
        DomainColors.ApplyTheme(dark);
        chartTheme.RaiseThemeChanged();
    }
}
