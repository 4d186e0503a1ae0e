// Stand-in for SkiaSharp.Views.Desktop's paint arguments: the surface to draw on and its size.
namespace SkiaSharp.Views.Desktop;

public class SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) : EventArgs
{
    public SKSurface Surface { get; } = surface;

    public SKImageInfo Info { get; } = info;
}
