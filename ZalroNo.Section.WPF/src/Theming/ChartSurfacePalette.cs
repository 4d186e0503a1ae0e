using LiveChartsCore.Drawing;
using SkiaSharp;
using System.Windows;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Theming;

/// <summary>
/// The surface a chart draws on, read from the resource the card behind the
/// chart carries.
/// </summary>
public static class ChartSurfacePalette
{
    /// <summary>The surface the card behind the chart draws.</summary>
    const string ChartSurfaceKey = "CardBackgroundFillColorSecondaryBrush";

    /// <summary>
    /// How far the label plate's own alpha scales the surface behind it.
    /// </summary>
    const double LabelPlateOpacity = 0.8;

    /// <summary>
    /// The card surface the chart draws on, with its alpha preserved.
    /// </summary>
    /// <remarks>
    /// Falls back to <paramref name="fallback"/> when there is no application
    /// or the resource is not found.
    /// </remarks>
    public static LvcColor ChartSurface(SKColor fallback)
    {
        // Application.Current is null outside a running WPF application. A resource that is
        // missing, or that is some other kind of brush, also takes the fallback.
        if (Application.Current?.TryFindResource(ChartSurfaceKey) is SolidColorBrush brush)
        {
            Color c = brush.Color;
            // Alpha is carried through so a translucent card stays translucent behind the chart.
            return new LvcColor(c.R, c.G, c.B, c.A);
        }

        return new LvcColor(fallback.Red, fallback.Green, fallback.Blue, fallback.Alpha);
    }

    /// <summary>
    /// The chart's surface at reduced opacity, as a backing plate for a label.
    /// </summary>
    public static LvcColor LabelPlate(SKColor fallback)
    {
        LvcColor surface = ChartSurface(fallback);
        // The cast truncates: an opaque surface (255) gives 204, and 128 gives 102 (from 102.4).
        return new LvcColor(surface.R, surface.G, surface.B, (byte)(surface.A * LabelPlateOpacity));
    }
}
