/*
 * Captures what a WPF element tree shows, as lines of visible text or as a PNG image. ShownText
 * keeps text from shown TextBlock and TextBox elements of the requested menu, drops immediate
 * repeats, then merges runs of single characters. Png lays the element out if it has no size, then
 * paints a background, the element and, for a window, its open popups into one DrawingVisual saved
 * as PNG.
 */
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace ZalroNo.Agent;
public sealed record ReactiveBinding(object Target, string TargetProperty, object Source, string SourceProperty, bool WritesBack);
public static class Snapshot
{
    public static IReadOnlyList<string> ShownText(DependencyObject root, string? menu = null)
    {
        var lines = new List<string>();
        foreach (var v in ElementTree.Walk(root))
        {
            // Menu must equal the argument exactly, so the default null matches only entries whose
            // Menu is null.
            if (!v.Shown || v.Menu != menu) continue;
            var text = v.Element switch { TextBlock block => ElementTree.TextOfBlock(block), TextBox box => box.Text, _ => null };
            if (string.IsNullOrWhiteSpace(text)) continue;
            var line = ElementTree.Collapse(text);
            if (lines.Count == 0 || lines[^1] != line) lines.Add(line);
        }
        return Joined(lines);
    }
    /// <summary>
    /// Merges each run of three or more one-character lines into one line: [a, b, c, Hi] gives
    /// [abc, Hi], while [a, b, Hi] is kept unchanged.
    /// </summary>
    static List<string> Joined(List<string> lines)
    {
        var result = new List<string>();
        for (var i = 0; i < lines.Count; i++)
        {
            var split = i;
            while (split < lines.Count && lines[split].Length == 1) split++;
            if (split - i >= 3) { result.Add(string.Concat(lines.Skip(i).Take(split - i))); i = split - 1; }
            else result.Add(lines[i]);
        }
        return result;
    }
    public static (int Width, int Height) Png(FrameworkElement element, string file)
    {
        if (element.ActualWidth < 1 || element.ActualHeight < 1) LayOut(element);
        // Sizes round up and stay at least 1, e.g. 100.2 wide becomes 101.
        var width = Math.Max(1, (int)Math.Ceiling(element.ActualWidth));
        var height = Math.Max(1, (int)Math.Ceiling(element.ActualHeight));
        var drawing = new DrawingVisual();
        using (var context = drawing.RenderOpen())
        {
            var extent = new Rect(0, 0, width, height);
            // The opaque base goes first so transparent parts show the window color or white.
            context.DrawRectangle(Background(element), null, extent);
            context.DrawRectangle(Brush(element), null, extent);
            // Popups are drawn on top at their offset from the window because they are not part of
            // the window's own visual.
            if (element is Window window)
                foreach (var (popup, place) in OpenPopups(window))
                    context.DrawRectangle(Brush(popup), null, new Rect(place, new Size(popup.ActualWidth, popup.ActualHeight)));
        }
        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(drawing);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        if (Path.GetDirectoryName(file) is { Length: > 0 } folder) Directory.CreateDirectory(folder);
        using var stream = File.Create(file);
        encoder.Save(stream);
        return (width, height);
    }
    /// <summary>
    /// Stretch None with top-left alignment paints the visual at its own size instead of scaling
    /// it.
    /// </summary>
    static VisualBrush Brush(Visual visual) => new VisualBrush(visual) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top };
    /// <summary>
    /// Lays out the topmost UIElement ancestor, stopping at a Popup, at its unconstrained desired
    /// size so the element gets an actual size.
    /// </summary>
    static void LayOut(FrameworkElement element)
    {
        UIElement root = element;
        for (DependencyObject? node = element; node is not null && node is not Popup; node = ElementTree.ParentOf(node))
            if (node is UIElement drawn) root = drawn;
        root.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        root.Arrange(new Rect(root.DesiredSize));
        root.UpdateLayout();
    }
    static IEnumerable<(FrameworkElement Popup, Point Place)> OpenPopups(Window window)
    {
        foreach (var v in ElementTree.Walk(window))
        {
            if (v.Element is not Popup { IsOpen: true, Child: FrameworkElement popup } || !v.Shown) continue;
            // Screen-point conversion needs both attached to a presentation source; a failed
            // conversion just skips that popup.
            if (PresentationSource.FromVisual(popup) is null || PresentationSource.FromVisual(window) is null) continue;
            Point place;
            try { place = window.PointFromScreen(popup.PointToScreen(default)); }
            catch (InvalidOperationException) { continue; }
            yield return (popup, place);
        }
    }
    static Brush Background(FrameworkElement element) => Window.GetWindow(element)?.Background is SolidColorBrush { Color.A: 255 } brush ? brush : Brushes.White;
}
