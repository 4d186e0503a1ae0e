/*
 * Two application theme choices, Light and Dark.
 */
namespace ZalroNo.UI.Theming;

public enum ApplicationTheme
{
    Light,
    Dark
}
