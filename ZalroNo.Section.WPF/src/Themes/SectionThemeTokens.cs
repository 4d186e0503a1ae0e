using System.Windows;
using ZalroNo.UI.Theming;

namespace ZalroNo.Section.WPF.Themes;

/// <summary>
/// The section editors' semantic token layer: the light or dark
/// <c>Themes/SurfaceTokens.{Scheme}.xaml</c> dictionary, merged as a single
/// child that is swapped when the application theme changes.
/// </summary>
public sealed class SectionThemeTokens : ResourceDictionary
{
    /// <summary>
    /// %20 encodes the space in the assembly name inside the pack URI.
    /// </summary>
    private const string SourceFormat
        = "pack://application:,,,/ZalroNo%20Section;component/Themes/SurfaceTokens.{0}.xaml";

    private bool _isDark;

    public SectionThemeTokens()
    {
        // Captured once so the change handler can skip notifications that keep the same scheme.
        _isDark = ApplicationThemeManager.GetAppTheme() == ApplicationTheme.Dark;

        MergedDictionaries.Add(Surfaces(_isDark));

        ApplicationThemeManager.Changed += theme =>
        {
            bool isDark = theme == ApplicationTheme.Dark;
            // Any theme other than Dark counts as light, so switching between two non-dark themes
            // reloads nothing.
            if (isDark == _isDark)
            {
                return;
            }

            _isDark = isDark;
            // Replaced in place at index 0, so the scheme dictionary must stay the only merged
            // child.
            MergedDictionaries[0] = Surfaces(isDark);
        };
    }

    private static ResourceDictionary Surfaces(bool isDark)
        => new() { Source = new System.Uri(string.Format(SourceFormat, isDark ? "Dark" : "Light"), System.UriKind.Absolute) };
}
