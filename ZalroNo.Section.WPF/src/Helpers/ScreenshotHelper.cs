using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Static utility for capturing WPF element bitmaps.
/// </summary>
public static class ScreenshotHelper
{
    /// <summary>Empty border kept around the drawn content, in device-independent pixels.</summary>
    const int ContentMargin_Px = 16;

    /// <summary>
    /// Render a <see cref="FrameworkElement"/> to a PNG file at
    /// <paramref name="scale"/>x its layout size, cropped to what it drew plus a margin.
    /// </summary>
    public static void CaptureScreenshot(FrameworkElement element, string outputPath, double scale)
    {
        // The margin becomes device pixels: at 150% DPI and scale 2, 16 * 1.5 * 2 = 48 px. The X
        // scale is used for both axes.
        var (bitmap, background) = Render(element, scale);

        BitmapSource image;
        if (background is { } bg &&
            DrawnPixels(bitmap, bg, (int)(ContentMargin_Px * VisualTreeHelper.GetDpi(element).DpiScaleX * scale)) is { } keep)
        {
            image = new CroppedBitmap(bitmap, keep);
        }
        else
        {
            // Either nothing differed from the background, or the page's background
            // could not be sampled. Full size is the safe answer.
            image = bitmap;
        }

        // GetDirectoryName gives an empty string for a bare file name, and then no directory is
        // created. File.Create overwrites an existing file.
        var dir = Path.GetDirectoryName(outputPath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(image));
        using var fs = File.Create(outputPath);
        encoder.Save(fs);

        Console.WriteLine($"Screenshot saved: {outputPath} ({image.PixelWidth}x{image.PixelHeight})");
    }

    /// <summary>
    /// One still for a video, together with the area it was cut from.
    /// </summary>
    /// <remarks>
    /// A video needs every frame the same size, while <see cref="CaptureScreenshot"/>
    /// crops each still to its own content. Pass <paramref name="keep"/> with the area
    /// an earlier frame returned to hold that size; without it the area is measured
    /// from this frame, or is the whole render when nothing could be measured.
    /// </remarks>
    public static (BitmapSource Frame, Int32Rect? Area) Frame(
        FrameworkElement element, double scale, Int32Rect? keep)
    {
        var (bitmap, background) = Render(element, scale);

        // A passed area wins even when it no longer fits this render. Fitted then pads it, so
        // every frame keeps the same size.
        var area = keep ?? (background is { } bg &&
                    DrawnPixels(bitmap, bg, (int)(ContentMargin_Px * VisualTreeHelper.GetDpi(element).DpiScaleX * scale)) is { } measured
            ? measured
            : new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight));

        var frame = Fitted(bitmap, area);
        // A frozen bitmap can be read from threads other than the one that rendered it.
        frame.Freeze();
        return (frame, area);
    }

    /// <summary>
    /// Cut <paramref name="area"/> out of the bitmap. Where the area reaches past the
    /// bitmap, the rest is left transparent, so the result is always the area's size.
    /// </summary>
    static BitmapSource Fitted(BitmapSource bitmap, Int32Rect area)
    {
        if (area.X + area.Width <= bitmap.PixelWidth && area.Y + area.Height <= bitmap.PixelHeight)
        {
            return new CroppedBitmap(bitmap, area);
        }

        // The area is bigger than the render; a crop cannot reach past it, so
        // draw the render into a bitmap of the area's size instead.
        var copy = new DrawingVisual();
        using (var dc = copy.RenderOpen())
        {
            // Drawing at (-X, -Y) puts the area's corner at the origin. At 96 DPI one drawing unit
            // is one pixel, so the render keeps its pixel size.
            dc.DrawImage(bitmap, new Rect(-area.X, -area.Y, bitmap.PixelWidth, bitmap.PixelHeight));
        }

        var padded = new RenderTargetBitmap(area.Width, area.Height, 96, 96, PixelFormats.Pbgra32);
        padded.Render(copy);
        return padded;
    }

    /// <summary>
    /// The bounds of what the element drew, in device-independent pixels, or null
    /// when nothing could be measured.
    /// </summary>
    public static Rect? DrawnBounds(FrameworkElement element)
    {
        var (bitmap, background) = Render(element, 1.0);

        if (background is not { } bg ||
            DrawnPixels(bitmap, bg, ContentMargin_Px) is not { } pixels) return null;

        // Device pixels back to DIP: pixel X 300 at 150% becomes 200.
        var dpi = VisualTreeHelper.GetDpi(element);
        return new Rect(
            pixels.X / dpi.DpiScaleX, pixels.Y / dpi.DpiScaleY,
            pixels.Width / dpi.DpiScaleX, pixels.Height / dpi.DpiScaleY);
    }

    /// <summary>
    /// Rasterise the element at <paramref name="scale"/> over the application
    /// background, and hand that background over as a colour when it is an opaque
    /// solid brush, so <see cref="DrawnPixels"/> can tell content from it. Null when
    /// it is not.
    /// </summary>
    static (RenderTargetBitmap Bitmap, Color? Background) Render(FrameworkElement element, double scale)
    {
        if (element.ActualWidth <= 0 || element.ActualHeight <= 0)
            throw new InvalidOperationException("Element has zero size - nothing to capture.");

        var dpi = VisualTreeHelper.GetDpi(element);

        // For example, 800 DIP * 1.5 * 2 = 2400 px, truncated. The bitmap DPI of 144 * 2 = 288
        // scales the drawing by the same factor, so it fills the bitmap.
        var pixelWidth = (int)(element.ActualWidth * dpi.DpiScaleX * scale);
        var pixelHeight = (int)(element.ActualHeight * dpi.DpiScaleY * scale);

        var bitmap = new RenderTargetBitmap(
            pixelWidth, pixelHeight,
            dpi.PixelsPerInchX * scale, dpi.PixelsPerInchY * scale,
            PixelFormats.Pbgra32);

        // Paint the application background underneath, so an element without a
        // background of its own still has one to be measured against.
        var backdrop = Application.Current.TryFindResource("ApplicationBackgroundBrush") as Brush
            ?? Brushes.White;
        var backed = new DrawingVisual();
        using (var dc = backed.RenderOpen())
        {
            // Sized in DIP, so at the bitmap's DPI it covers every pixel.
            dc.DrawRectangle(backdrop, null, new Rect(0, 0, element.ActualWidth, element.ActualHeight));
        }
        // Order matters: Render composes onto what the bitmap already holds, so the element lands
        // on top of the backdrop.
        bitmap.Render(backed);
        bitmap.Render(element);
        // Only an opaque solid backdrop gives a single colour to compare against.
        Color? background = backdrop is SolidColorBrush { Color.A: 255 } solid ? solid.Color : null;
        return (bitmap, background);
    }

    /// <summary>
    /// The pixel bounds of everything that differs from <paramref name="background"/>,
    /// grown by <paramref name="margin"/> and clamped to the bitmap.
    ///
    /// Returns null when every pixel matches the background.
    /// </summary>
    static Int32Rect? DrawnPixels(BitmapSource bitmap, Color background, int margin)
    {
        int w = bitmap.PixelWidth, h = bitmap.PixelHeight;
        // Pbgra32 is 4 bytes per pixel, and this stride has no row padding.
        int stride = w * 4;
        var px = new byte[stride * h];
        bitmap.CopyPixels(px, stride, 0);

        int minX = w, minY = h, maxX = -1, maxY = -1;
        for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            // Premultiplied and straight channels agree only at alpha 255. A match therefore also
            // requires full opacity, and any translucent pixel counts as drawn.
            int o = y * stride + x * 4;
            // Pbgra32: premultiplied BGRA in memory.
            if (px[o] == background.B && px[o + 1] == background.G && px[o + 2] == background.R && px[o + 3] == 255)
                continue;
            if (x < minX) minX = x;
            if (x > maxX) maxX = x;
            if (y < minY) minY = y;
            if (y > maxY) maxY = y;
        }

        // maxX stays -1 only when no pixel differed.
        if (maxX < 0) return null;

        // For example, content at x 100..200 with margin 48 becomes 52..248, clamped to 0..w-1.
        minX = Math.Max(0, minX - margin);
        minY = Math.Max(0, minY - margin);
        maxX = Math.Min(w - 1, maxX + margin);
        maxY = Math.Min(h - 1, maxY + margin);

        // The bounds are inclusive, so 52..248 gives a width of 197.
        return new Int32Rect(minX, minY, maxX - minX + 1, maxY - minY + 1);
    }
}
