using System.Windows;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// A repeating 16 device-independent-pixel grid tile drawn with the application's
/// preview grid line brush. A <see cref="DrawingBrush"/> is used so the tile repeats.
/// </summary>
internal static class PreviewGridTexture
{
    /// <summary>
    /// Returns null when the PreviewGridLineBrush resource is missing or is not a SolidColorBrush,
    /// so callers must handle having no grid.
    /// </summary>
    public static DrawingBrush? TryCreateBrush()
    {
        if (Application.Current.Resources["PreviewGridLineBrush"] is not SolidColorBrush line)
            return null;

        GeometryDrawing drawing = new() { Pen = new Pen(line, 0.5) };

        GeometryGroup crosshair = new();
        // Only the top and left edges of each 16 px tile are drawn; tiling supplies the rest, so
        // neighbouring tiles never draw a line twice.
        crosshair.Children.Add(new LineGeometry(new(0, 0), new(16, 0)));
        crosshair.Children.Add(new LineGeometry(new(0, 0), new(0, 16)));
        drawing.Geometry = crosshair;

        DrawingBrush brush = new(drawing)
        {
            TileMode = TileMode.Tile,
            Viewport = new(0, 0, 16, 16),
            ViewportUnits = BrushMappingMode.Absolute,
        };
        // Frozen so the brush can no longer change and may be shared.
        brush.Freeze();

        return brush;
    }
}
