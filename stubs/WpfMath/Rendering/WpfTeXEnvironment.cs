// Stand-in for WpfMath's environment factory: style, size, text font and brushes of a render.
using System.Windows.Media;
using XamlMath;

namespace WpfMath.Rendering;

public static class WpfTeXEnvironment
{
    public static TexEnvironment Create(
        TexStyle style = TexStyle.Display,
        double scale = 20.0,
        string systemTextFontName = "Arial",
        Brush? foreground = null,
        Brush? background = null) =>
        new(style, scale, systemTextFontName, foreground, background);
}
