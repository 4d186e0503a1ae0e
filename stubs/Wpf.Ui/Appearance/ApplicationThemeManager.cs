// Stand-in for WPF-UI's theme managers. No theme dictionaries ship with this stand-in, so applying a
// theme or an accent records it; the callers write the brushes they need themselves.
using System.Windows.Media;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Unknown,
    Dark,
    Light,
    HighContrast
}

public static class ApplicationThemeManager
{
    private static ApplicationTheme _current = ApplicationTheme.Unknown;

    public static ApplicationTheme GetAppTheme() => _current;

    public static void Apply(ApplicationTheme applicationTheme, WindowBackdropType backgroundEffect = WindowBackdropType.Mica, bool updateAccent = true) =>
        _current = applicationTheme;
}

public static class ApplicationAccentColorManager
{
    public static Color SystemAccent { get; private set; } = Color.FromRgb(0x00, 0x78, 0xD4);

    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme = ApplicationTheme.Light, bool updateAccent = true, bool updateAppearance = true) =>
        SystemAccent = systemAccent;
}
