using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Columns side by side, each as wide as it asks (a <see cref="PreferredWidthPanel"/> asks its preferred width),
/// sharing any width left over equally; when their widths together do not fit, the columns stack one under the
/// other at the full width.
/// </summary>
public sealed class SideBySidePanel : Panel
{
    private bool _stacked;

    protected override Size MeasureOverride(Size availableSize)
    {
        var children = InternalChildren.Cast<UIElement>().Where(c => c.Visibility != Visibility.Collapsed).ToList();
        double width = 0, height = 0;
        foreach (var child in children)
        {
            child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
            width += child.DesiredSize.Width;
            height = Math.Max(height, child.DesiredSize.Height);
        }

        _stacked = width > availableSize.Width;
        if (!_stacked) return new Size(width, height);

        double stackedHeight = 0, widest = 0;
        foreach (var child in children)
        {
            child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
            stackedHeight += child.DesiredSize.Height;
            widest = Math.Max(widest, child.DesiredSize.Width);
        }
        return new Size(Math.Min(widest, availableSize.Width), stackedHeight);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var children = InternalChildren.Cast<UIElement>().Where(c => c.Visibility != Visibility.Collapsed).ToList();
        if (_stacked)
        {
            double y = 0;
            foreach (var child in children)
            {
                child.Arrange(new Rect(0, y, finalSize.Width, child.DesiredSize.Height));
                y += child.DesiredSize.Height;
            }
            return finalSize;
        }

        double spare = Math.Max(0, finalSize.Width - children.Sum(c => c.DesiredSize.Width));
        double share = children.Count > 0 ? spare / children.Count : 0;
        double x = 0;
        foreach (var child in children)
        {
            double w = child.DesiredSize.Width + share;
            child.Arrange(new Rect(x, 0, w, finalSize.Height));
            x += w;
        }
        return finalSize;
    }
}
