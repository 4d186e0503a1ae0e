// Stand-in for WpfMath's rendering calls: draws a formula's text at (x, y) with the given em size
// and returns the size it took; a synthetic weight thickens the glyphs with an outline of that
// width.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using XamlMath;

namespace WpfMath.Rendering;

public static class WpfTeXFormulaExtensions
{
    public static Size RenderTo(this TexFormula formula, DrawingContext drawingContext, TexEnvironment environment, double scale, double x, double y) =>
        formula.RenderTo(drawingContext, environment, scale, x, y, 1.0, 0.0);

    public static Size RenderTo(
        this TexFormula formula,
        DrawingContext drawingContext,
        TexEnvironment environment,
        double scale,
        double x,
        double y,
        double pixelsPerDip,
        double syntheticWeight)
    {
        FormattedText text = formula.Format(environment, scale, pixelsPerDip);
        var size = new Size(text.WidthIncludingTrailingWhitespace, text.Height);
        if (environment.Background is { } background)
            drawingContext.DrawRectangle(background, null, new Rect(new Point(x, y), size));

        if (syntheticWeight > 0)
        {
            Brush foreground = environment.Foreground ?? Brushes.Black;
            drawingContext.DrawGeometry(foreground, new Pen(foreground, syntheticWeight), text.BuildGeometry(new Point(x, y)));
        }
        else
        {
            drawingContext.DrawText(text, new Point(x, y));
        }

        return size;
    }

    public static BitmapSource RenderToBitmap(this TexFormula formula, TexEnvironment environment, double scale = 20.0, double x = 0, double y = 0, double dpi = 96)
    {
        var visual = new DrawingVisual();
        Size size;
        using (DrawingContext drawingContext = visual.RenderOpen())
            size = formula.RenderTo(drawingContext, environment, scale, x, y, dpi / 96, 0.0);

        var bitmap = new RenderTargetBitmap(
            Math.Max(1, (int)Math.Ceiling((x + size.Width) * dpi / 96)),
            Math.Max(1, (int)Math.Ceiling((y + size.Height) * dpi / 96)),
            dpi, dpi, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        return bitmap;
    }
}
