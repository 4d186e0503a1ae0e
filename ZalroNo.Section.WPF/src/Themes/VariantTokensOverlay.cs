using System.Windows;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.UI.Theming;

namespace ZalroNo.Section.WPF.Themes;

/// <summary>
/// Design-variant token overlay: loads the selected variant's token
/// dictionary and, when the variant provides scheme tokens, a light or dark
/// child that is swapped on theme changes. Empty when no variant is selected.
/// </summary>
public sealed class VariantTokensOverlay : ResourceDictionary
{
    private bool _isDark;

    public VariantTokensOverlay()
    {
        System.Uri overlay = DesignVariant.TokensOverlay;
        if (overlay is not null)
        {
            // Setting Source loads the variant's own dictionary first, so the slot counted below
            // lands after its merged children.
            Source = overlay;
        }

        // Only the light scheme overlay is probed. A variant without one gets no scheme child and
        // no theme subscription.
        if (DesignVariant.ThemeTokensOverlay(isDark: false) is null)
        {
            return;
        }

        _isDark = ApplicationThemeManager.GetAppTheme() == ApplicationTheme.Dark;
        // Appended last, the scheme child wins key lookups over the variant's earlier merged
        // dictionaries.
        int slot = MergedDictionaries.Count;
        MergedDictionaries.Add(ThemeTokens(_isDark));

        // The scheme child swaps in place on theme changes.
        ApplicationThemeManager.Changed += theme =>
        {
            bool isDark = theme == ApplicationTheme.Dark;
            if (isDark == _isDark)
            {
                return;
            }

            _isDark = isDark;
            // Swapping by the saved index keeps the scheme child's precedence over the variant's
            // base tokens.
            MergedDictionaries[slot] = ThemeTokens(isDark);
        };
    }

    /// <summary>
    /// The variant's color tokens for one scheme.
    /// </summary>
    private static ResourceDictionary ThemeTokens(bool isDark) => new()
    {
        Source = DesignVariant.ThemeTokensOverlay(isDark)
    };
}
