using System.Runtime.CompilerServices;
using System.Windows.Media;
using WpfMath.Rendering;
using XamlMath;

namespace ZalroNo.Desktop.Services;

/// <summary>
/// Hands out a <see cref="TexEnvironment"/> per render without rebuilding the font
/// catalogue on every call. One environment is created per (scale, font name) and
/// foreground brush through WpfMath's own factory; each call then gets a shallow copy.
/// </summary>
/// <remarks>
/// The caches are thread-static, so each thread builds its own environments.
/// </remarks>
internal static class TexEnvironments
{
    [ThreadStatic]
    private static Dictionary<(double Scale, string FontName), TexEnvironment>? _uncoloured;
    [ThreadStatic]
    private static ConditionalWeakTable<Brush, Dictionary<(double Scale, string FontName), TexEnvironment>>? _coloured;

    public static TexEnvironment FreshCopyWithCachedFonts(
        double scale,
        string systemTextFontName = "Arial",
        Brush? foreground = null)
    {
        Dictionary<(double, string), TexEnvironment> cache;
        if (foreground is not null)
        {
            _coloured ??= new ConditionalWeakTable<Brush, Dictionary<(double, string), TexEnvironment>>();
            cache = _coloured.GetValue(
                foreground,
                static _ => new Dictionary<(double, string), TexEnvironment>());
        }
        else
        {
            cache = _uncoloured ??= new Dictionary<(double, string), TexEnvironment>();
        }

        var key = (scale, systemTextFontName);
        // Building an environment loads fonts, so each scale and font name is built only once for
        // each brush.
        if (!cache.TryGetValue(key, out var master))
        {
            master = WpfMath.Rendering.WpfTeXEnvironment.Create(
                TexStyle.Display,
                scale,
                systemTextFontName,
                foreground,
                null);
            cache[key] = master;
        }

        // The copy keeps changes a caller makes to the returned record away from the cached
        // master.
        return master with { };
    }
}
