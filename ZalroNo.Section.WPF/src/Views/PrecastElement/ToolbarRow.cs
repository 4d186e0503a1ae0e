using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// A toolbar row with two groups: a leading group at the left edge and a trailing group at the
/// right edge. The groups share one row while they fit side by side and take a line each when
/// they do not. A plain <see cref="WrapPanel"/> with two children does not keep the second group
/// at the right edge.
/// </summary>
/// <remarks>
/// The width the two groups need together is their widths side by side plus a gap. When they fit,
/// the row is one line as tall as the taller group. When they do not, the leading group is measured
/// again at the width left beside the trailing group. Its new width is read back, because a caption
/// that wraps can end up narrower than that width. If the groups now fit side by side, the row
/// arranges them that way. If they still do not, they take a line each.
/// </remarks>
public sealed class ToolbarRow : Panel
{
    /// <summary>
    /// Space between the groups when they are side by side. Every width sum here reserves it.
    /// </summary>
    private const double Gap = 16;

    /// <summary>True when the two groups cannot fit side by side at <paramref name="width"/>.</summary>
    private static bool Spills(Size leading, Size trailing, double width) =>
        !double.IsInfinity(width) && leading.Width + Gap + trailing.Width > width;

    protected override Size MeasureOverride(Size availableSize)
    {
        // Exactly two children, leading first, because ArrangeOverride indexes both without
        // checking.
        if (InternalChildren.Count != 2)
        {
            throw new InvalidOperationException("A toolbar row holds a leading and a trailing group.");
        }

        // Infinite width yields each group's natural, unwrapped width. Spills treats an infinite
        // offered width as always fitting.
        var unbounded = new Size(double.PositiveInfinity, availableSize.Height);
        foreach (UIElement group in InternalChildren)
        {
            group.Measure(unbounded);
        }
        Size leading = InternalChildren[0].DesiredSize;
        Size trailing = InternalChildren[1].DesiredSize;

        // The two groups fit the offered width at their natural sizes.
        if (!Spills(leading, trailing, availableSize.Width))
        {
            return new Size(leading.Width + Gap + trailing.Width, Math.Max(leading.Height, trailing.Height));
        }

        // They do not. Give the leading group the width left beside the trailing group and see how
        // narrow it needs to be, so the groups can stay side by side as the row narrows. The leading
        // group's width is read back, never assumed to be the rest of the row: a caption that wraps
        // can be narrower than what is left after its neighbour.
        InternalChildren[0].Measure(new Size(Math.Max(0, availableSize.Width - Gap - trailing.Width), availableSize.Height));
        leading = InternalChildren[0].DesiredSize;
        // Example: leading 300 and trailing 200 need 516. At 450 the leading group is offered 234.
        // If it wraps to 220, 220 + 16 + 200 = 436 fits.
        if (!Spills(leading, trailing, availableSize.Width))
        {
            // Takes the whole offered width so ArrangeOverride can put the trailing group at the
            // right edge.
            return new Size(availableSize.Width, Math.Max(leading.Height, trailing.Height));
        }

        // Narrower still than that, and the two groups take a line each. Measured the way
        // ArrangeOverride gives them the width - the leading group the whole of it.
        InternalChildren[0].Measure(new Size(availableSize.Width, availableSize.Height));
        leading = InternalChildren[0].DesiredSize;
        // The lines stack, so their heights add.
        return new Size(availableSize.Width, leading.Height + trailing.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        UIElement leading = InternalChildren[0];
        UIElement trailing = InternalChildren[1];
        // These are the sizes from the last measure, so the leading width is the one read back in
        // MeasureOverride.
        Size leadingSize = leading.DesiredSize;
        Size trailingSize = trailing.DesiredSize;

        // Mirror the measure pass: when the groups cannot be side by side they take a line each,
        // the leading group across the whole width and the trailing group below it at the right edge.
        if (Spills(leadingSize, trailingSize, finalSize.Width))
        {
            leading.Arrange(new Rect(0, 0, finalSize.Width, leadingSize.Height));
            // Clamped at zero so a trailing group wider than the row starts at the left edge, not
            // off it.
            trailing.Arrange(new Rect(Math.Max(0, finalSize.Width - trailingSize.Width), leadingSize.Height, trailingSize.Width, trailingSize.Height));
            return finalSize;
        }

        // Side by side: the leading group at the left edge and the trailing group at the right edge,
        // both keeping their widths and stretched to the height of the taller of the two.
        double height = Math.Max(leadingSize.Height, trailingSize.Height);
        leading.Arrange(new Rect(0, 0, leadingSize.Width, height));
        trailing.Arrange(new Rect(finalSize.Width - trailingSize.Width, 0, trailingSize.Width, height));

        return finalSize;
    }
}
