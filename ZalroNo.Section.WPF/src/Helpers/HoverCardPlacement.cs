using System.Windows;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Puts a hover card just below and to the right of the pointer, flipped to the pointer's other side where it would
/// run past the host's right or bottom edge, and never above or left of the host.
/// </summary>
public static class HoverCardPlacement
{
    /// <summary>Gap between the pointer and the card.</summary>
    private const double Offset = 15;

    public static void Place(TranslateTransform transform, FrameworkElement card, FrameworkElement host, Point position)
    {
        double width = card.ActualWidth, height = card.ActualHeight;
        double x = position.X + Offset, y = position.Y + Offset;
        if (x + width > host.ActualWidth) x = position.X - Offset - width;
        if (y + height > host.ActualHeight) y = position.Y - Offset - height;
        transform.X = Math.Max(0, x);
        transform.Y = Math.Max(0, y);
    }
}
