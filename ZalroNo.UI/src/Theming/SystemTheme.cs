/*
 * Two system theme values, Light and Dark.
 */
namespace ZalroNo.UI.Theming;

public enum SystemTheme
{
    Light,
    Dark
}
