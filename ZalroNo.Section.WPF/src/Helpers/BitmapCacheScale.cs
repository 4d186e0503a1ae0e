using System.Windows;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Zoom-keyed <see cref="BitmapCache.RenderAtScale"/>.
/// The cached bitmap's magnification follows the caller's effective zoom &#215; DPI, so a
/// bitmap-cached layer stays sharp while it is zoomed instead of being stretched from a
/// lower-resolution texture.
/// </summary>
public static class BitmapCacheScale
{
    /// <summary>
    /// 16 MP &#8212; the upper bound on a cached layer's texture. Layers whose content area
    /// &#215; effective magnification would exceed it drop their cache instead.
    /// </summary>
    private const double MaxTexturePixels = 16_000_000.0;

    /// <summary>
    /// Synchronous zoom feeding for a fixed-value layer: the bitmap magnification becomes
    /// <c>|zoom| &#215; DpiScaleX</c>, and the cache is removed when the resulting texture
    /// would be non-finite or exceed <see cref="MaxTexturePixels"/>.
    /// </summary>
    /// <param name="zoom">Effective zoom along the layer's dominant axis (may be negative for vertically-flipped units; magnification uses its magnitude).</param>
    /// <param name="contentSize">The layer's drawn content area in source units, for the size ceiling.</param>
    /// <param name="layers">The layers to feed &#8212; one zoom, one magnification.</param>
    public static void TrackZoom(double zoom, Size contentSize, params (FrameworkElement Layer, BitmapCache Cache)[] layers)
    {
        foreach (var (layer, cache) in layers)
        {
            // The 1e-6 floor keeps RenderAtScale positive when zoom is 0. For example, zoom -2 at
            // 150% DPI gives a scale of 2 × 1.5 = 3.
            var scale = Math.Max(1e-6, (Math.Abs(zoom)) * VisualTreeHelper.GetDpi(layer).DpiScaleX);
            // Texture area grows with the square of scale. A 2000 × 1500 layer at scale 3 comes to
            // 27 MP, which is over the 16 MP ceiling.
            var texturePixels = contentSize.Width * scale * contentSize.Height * scale;
            if (!double.IsFinite(texturePixels) || texturePixels > MaxTexturePixels)
            {
                // Without a cache the layer is drawn directly instead of being held as an
                // oversized or non-finite texture.
                layer.CacheMode = null;
                continue;
            }
            cache.RenderAtScale = scale;
            layer.CacheMode = cache;
        }
    }
}
