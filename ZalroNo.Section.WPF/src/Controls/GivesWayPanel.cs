using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Lays its children at the width the panel was given no matter what they
/// asked for. Offered unbounded width it reports the widest child as its own
/// desired width; offered a bound, it asks for no width at all.
///
/// <para>Children are measured at no more than the width the last arrange
/// handed them, so a host that arranges wider or narrower than it measured
/// gets a fresh measure at that width.</para>
/// </summary>
public class GivesWayPanel : Panel
{
    protected override Size MeasureOverride(Size availableSize)
    {
        // The first measure offers the full width, since no arrange has handed one yet.
        var offered = double.IsInfinity(availableSize.Width)
            ? availableSize
            : new Size(Math.Min(availableSize.Width, _handedWidth), availableSize.Height);

        double width = 0;
        double height = 0;

        foreach (UIElement child in InternalChildren)
        {
            child.Measure(offered);
            width = Math.Max(width, child.DesiredSize.Width);
            height = Math.Max(height, child.DesiredSize.Height);
        }

        // Asking for no width when bounded keeps the panel from pushing its host wider.
        return new Size(double.IsInfinity(availableSize.Width) ? width : 0, height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // Example: handed 300, arranged at 200, the children are measured again at no more than
        // 200. A difference under half a pixel changes nothing.
        if (!IsSameWidth(finalSize.Width, _handedWidth))
        {
            _handedWidth = finalSize.Width;
            InvalidateMeasure();
        }

        foreach (UIElement child in InternalChildren)
            child.Arrange(new Rect(finalSize));

        return finalSize;
    }

    /// <remarks>
    /// Widths closer than half a pixel count as the same.
    /// </remarks>
    private static bool IsSameWidth(double a, double b) =>
        double.IsInfinity(a) ? double.IsInfinity(b) : Math.Abs(a - b) < 0.5;

    /// <summary>The width the last arrange handed the children.</summary>
    private double _handedWidth = double.PositiveInfinity;
}
