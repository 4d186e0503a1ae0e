/*
 * Toggles the saved theme preference: Light and Dark swap, and any other value becomes the
 * opposite of the current system theme; Flip then stores the result through the settings service.
 */
using ZalroNo.UI.Theming;

namespace ZalroNo.Section.Core.Services;

public static class AppThemePreferences
{
  public static void Flip(IAppSettingsService settings) =>
    settings.SetTheme(Toggle(settings.Theme, ApplicationThemeManager.GetSystemTheme() == SystemTheme.Dark));

  public static AppThemePreference Toggle(
    AppThemePreference current, bool systemIsDark) => current switch
  {
    AppThemePreference.Light => AppThemePreference.Dark,
    AppThemePreference.Dark => AppThemePreference.Light,
    _ => systemIsDark ? AppThemePreference.Light : AppThemePreference.Dark,
  };
}
