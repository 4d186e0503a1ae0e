using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using ZalroNo.Desktop.Markup;
using HelixToolkit.Wpf;

namespace ZalroNo.Section.WPF.Views.Charts;

/// <summary>
/// Renders an <see cref="InlineMath"/> (TeX) snippet into a 3D <see cref="BillboardVisual3D"/> that
/// always faces the camera. Uses a <see cref="DiffuseMaterial"/> carrying the rendered math image.
/// </summary>
internal static class MathBillboard
{
    /// <summary>
    /// Rendered dots-per-inch for the math image. 192 DPI is twice the standard 96 DPI.
    /// </summary>
    private const double RenderDpi = 192d;

    /// <summary>
    /// Creates a billboard positioned at <paramref name="position"/> with the given math markup, glyph
    /// size and foreground colour.
    /// </summary>
    public static BillboardVisual3D Create(
        string markup,
        Point3D position,
        double fontSize,
        Color foreground)
    {
        var billboard = new BillboardVisual3D { Position = position };
        Update(billboard, markup, fontSize, foreground);
        return billboard;
    }

    /// <summary>
    /// Re-renders an existing <paramref name="billboard"/> from new markup.
    /// </summary>
    public static void Update(
        BillboardVisual3D billboard,
        string markup,
        double fontSize,
        Color foreground)
    {
        var math = new TextBlock
        {
            FontSize = fontSize,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(foreground),
            TextWrapping = TextWrapping.NoWrap
        };
        InlineMath.SetText(math, markup);

        // The TextBlock never joins a visual tree, so layout is run by hand. Without it the size
        // stays zero and nothing renders.
        math.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Size size = math.DesiredSize;
        math.Arrange(new Rect(size));
        math.UpdateLayout();

        // Render at twice the layout size into an offscreen bitmap, then freeze it.
        const double renderScale = 2d;
        // Pixel size is layout size times renderScale, and 192 DPI is 96 times the same factor, so
        // the bitmap spans exactly the layout size at double resolution. A 40.3 × 18 layout gives
        // 81 × 36 pixels. Max(1, …) keeps empty markup from giving a zero-size bitmap, which
        // RenderTargetBitmap rejects.
        var rendered = new RenderTargetBitmap(
            Math.Max(1, (int)Math.Ceiling(size.Width * renderScale)),
            Math.Max(1, (int)Math.Ceiling(size.Height * renderScale)),
            dpiX: RenderDpi,
            dpiY: RenderDpi,
            PixelFormats.Pbgra32);
        rendered.Render(math);
        rendered.Freeze();

        var imageBrush = new ImageBrush(rendered) { Stretch = Stretch.Fill };
        imageBrush.Freeze();

        billboard.Material = new DiffuseMaterial(imageBrush);
        // Size the billboard in layout units, not pixels, so the render scale changes sharpness
        // only.
        billboard.Width = size.Width;
        billboard.Height = size.Height;
    }
}
