/*
 * Copies a WPF element to the clipboard as a bitmap at its monitor's DPI. A Control's or Panel's
 * background is set to white for the capture, the element is laid out again and rendered over a
 * white rectangle, and then the old background is restored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace BeamEC2.WPF.Services;

public class ClipboardService
{
    public static void CopyElementToClipboard(FrameworkElement element)
    {
        if (element == null) return;

        var originalBackground = (element as Control)?.Background ?? (element as Panel)?.Background;

        if (element is Control c)
        {
            // SetCurrentValue changes the effective value without replacing bindings or styles on
            // the property.
            c.SetCurrentValue(Control.BackgroundProperty, Brushes.White);
        }
        else if (element is Panel panel)
        {
            panel.SetCurrentValue(Panel.BackgroundProperty, Brushes.White);
        }

        element.Measure(element.RenderSize);
        element.UpdateLayout();

        var size = element.RenderSize;
        var dpi = VisualTreeHelper.GetDpi(element);

        // Pixel size is layout size times the DPI scale, rounded up: a 200 by 100 element at 150%
        // scaling gives a 300 by 150 bitmap at 144 DPI.
        var renderTarget = new RenderTargetBitmap(
            (int)Math.Ceiling(size.Width * dpi.DpiScaleX),
            (int)Math.Ceiling(size.Height * dpi.DpiScaleY),
            dpi.PixelsPerInchX,
            dpi.PixelsPerInchY,
            PixelFormats.Pbgra32);

        // Opaque backstop drawn behind the element. `RenderTargetBitmap` has transparent initial
        // pixels, so a fully transparent element would otherwise copy as transparent and paste
        // back as nothing.
        var backstop = new Rectangle
        {
            Width = size.Width,
            Height = size.Height,
            Fill = Brushes.White,
        };
        backstop.Measure(size);
        backstop.Arrange(new Rect(size));
        renderTarget.Render(backstop);

        renderTarget.Render(element);

        // Restored before the clipboard call; other element types were never changed.
        if (element is Control c1)
        {
            c1.SetCurrentValue(Control.BackgroundProperty, originalBackground);
        }
        else if (element is Panel panel1)
        {
            panel1.SetCurrentValue(Panel.BackgroundProperty, originalBackground);
        }

        Clipboard.SetImage(renderTarget);
    }
}
