/*
 * Keeps the app's theme in static state, reads the Windows per-user apps light/dark setting, and
 * raises Changed after Apply stores a theme.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace ZalroNo.UI.Theming;

public static class ApplicationThemeManager
{
    const string PersonalizeKey = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize";
    static ApplicationTheme _current;
    public static event Action<ApplicationTheme>? Changed;
    
    public static ApplicationTheme GetAppTheme() =>_current;

    public static SystemTheme GetSystemTheme()
    {
        object? value = Registry.GetValue(PersonalizeKey, "AppsUseLightTheme", 1);
        // Only an int 0 yields Dark; a missing key, a missing value or a non-int value all give
        // Light.
        return value is int i && i == 0 ? SystemTheme.Dark : SystemTheme.Light;
    }
    
    internal static void Apply(ApplicationTheme theme)
    {
        _current = theme;
        Changed?.Invoke(theme);
    }
}
