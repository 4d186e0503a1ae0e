using System.Windows;
using Microsoft.Win32;
using ZalroNo.Section.Core.Services;
using ZalroNo.UI.Charts.Theming;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Re-applies the theme when Windows switches between light and dark, while the preference is to
/// follow the system.
/// </summary>
public static class SystemThemeFollower
{
    /// <summary>Follows the system for as long as <paramref name="window"/> is open.</summary>
    public static void Follow(Window window, Func<AppThemePreference> preference, IChartThemeService chartTheme)
    {
        UserPreferenceChangedEventHandler changed = (_, e) =>
        {
            // Light and dark are a General preference; the preference is read at the change.
            if (e.Category != UserPreferenceCategory.General || preference() != AppThemePreference.System)
                return;
            window.Dispatcher.BeginInvoke(() => ThemeApplicator.ApplyTheme(AppThemePreference.System, chartTheme));
        };
        SystemEvents.UserPreferenceChanged += changed;
        // SystemEvents holds its handlers statically, so the handler goes with the window.
        window.Closed += (_, _) => SystemEvents.UserPreferenceChanged -= changed;
    }
}
