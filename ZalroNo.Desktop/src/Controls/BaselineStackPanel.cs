using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using WpfMath.Controls;

namespace ZalroNo.Desktop.Controls;

/// <summary>
/// Lays children out in a single horizontal row, aligning each child's baseline (a text's baseline,
/// a formula control's expression baseline) with a shared baseline rather than centring it.
/// Consecutive children are separated by <see cref="Spacing"/>.
/// </summary>
public sealed class BaselineStackPanel : Panel
{
    public static readonly DependencyProperty SpacingProperty =
        DependencyProperty.Register(nameof(Spacing), typeof(double), typeof(BaselineStackPanel),
            new FrameworkPropertyMetadata(0.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

    public double Spacing
    {
        get => (double)GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    // The geometry of the row. Every child steps [Width + Spacing] to the right of the previous one and
    // is placed so that its own baseline sits on the tallest child's baseline. The panel is wide enough
    // for every child plus the gaps between them, and tall enough for the tallest part above the
    // baseline plus the deepest part below it.
    //
    // Exposed as a static computation so it can be used without a visual tree.
    public static LayoutResult ComputeLayout(IReadOnlyList<ChildMetrics> children, double spacing)
    {
        // Example: children (width 20, height 16, baseline 12) and (50, 30, 18) with spacing 4
        // give a 74 × 30 panel. The first sits at (0, 6) and the second at (24, 0). An empty list
        // gives a zero size and no offsets.
        var totalWidth = 0.0;
        var maxBaseline = 0.0;
        var maxBelowBaseline = 0.0;
        foreach (var child in children)
        {
            maxBaseline = Math.Max(maxBaseline, child.Baseline);
            maxBelowBaseline = Math.Max(maxBelowBaseline, child.Height - child.Baseline);
            totalWidth += child.Width;
        }

        // Spacing counts only between children, so a single child adds none.
        if (children.Count > 1)
            totalWidth += spacing * (children.Count - 1);

        var offsets = new Point[children.Count];
        var x = 0.0;
        for (var index = 0; index < children.Count; index++)
        {
            // The child with the highest baseline gets a zero top offset, and every other child
            // moves down by the difference.
            offsets[index] = new Point(x, maxBaseline - children[index].Baseline);
            x += children[index].Width + spacing;
        }

        return new LayoutResult(new Size(totalWidth, maxBaseline + maxBelowBaseline), offsets);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var (_, metrics) = CollectVisibleChildren(measure: true);
        return ComputeLayout(metrics, Spacing).PanelSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // Arrange recomputes from the DesiredSize that measure left behind, so the offsets agree
        // with the size measure reported.
        var (children, metrics) = CollectVisibleChildren(measure: false);
        var layout = ComputeLayout(metrics, Spacing);
        for (var index = 0; index < children.Count; index++)
            children[index].Arrange(new Rect(layout.Offsets[index], children[index].DesiredSize));

        return finalSize;
    }

    // The visible children, each paired with its measured metrics. When [measure] is true each child is
    // also measured first (MeasureOverride); when false the existing DesiredSize is what the metrics
    // are read from (ArrangeOverride).
    private (List<UIElement> Children, List<ChildMetrics> Metrics) CollectVisibleChildren(bool measure)
    {
        var children = new List<UIElement>();
        var metrics = new List<ChildMetrics>();
        foreach (UIElement child in InternalChildren)
        {
            // Collapsed children take no width or spacing, and they are neither measured nor
            // arranged here.
            if (child.Visibility == Visibility.Collapsed)
                continue;

            // The size is unbounded so each child reports its natural size; the panel's own
            // availableSize is not used.
            if (measure)
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var size = child.DesiredSize;
            children.Add(child);
            metrics.Add(new ChildMetrics(size.Width, size.Height, GetBaseline(child, size.Height)));
        }

        return (children, metrics);
    }

    // A FormulaControl's expression baseline is read directly; a TextBlock's baseline is its own
    // Padding's Top plus the ascent of its font. Every other child falls back to its full
    // DesiredSize.Height, so its bottom edge sits on the baseline.
    private static double GetBaseline(UIElement child, double height) => child switch
    {
        FormulaControl formula => formula.Baseline,
        TextBlock text => text.Padding.Top + MeasureTextBaseline(text),
        _ => height,
    };

    // The baseline of the given TextBlock's font as an offset from its own top edge, measured with
    // FormattedText using the TextBlock's own formatting mode and DPI.
    private static double MeasureTextBaseline(TextBlock text)
    {
        var typeface = new Typeface(text.FontFamily, text.FontStyle, text.FontWeight, text.FontStretch);
        var mode = TextOptions.GetTextFormattingMode(text);
        double pixelsPerDip;
        try
        {
            // Falls back to 1.0 if reading the DPI throws.
            pixelsPerDip = VisualTreeHelper.GetDpi(text).PixelsPerDip;
        }
        catch
        {
            pixelsPerDip = 1.0;
        }

        // One line of text is enough, because Baseline is the distance from that line's top down
        // to its baseline.
        var formattedText = new FormattedText("X", System.Globalization.CultureInfo.CurrentUICulture,
            text.FlowDirection, typeface, text.FontSize, Brushes.Black, new NumberSubstitution(), mode,
            pixelsPerDip);
        return formattedText.Baseline;
    }

    /// <summary>The measured width, full height, and own row baseline of one child.</summary>
    public readonly record struct ChildMetrics(double Width, double Height, double Baseline);

    /// <summary>
    /// The computed panel size and one top-left offset per child, in the panel's own
    /// (left-to-right) coordinate space.
    /// </summary>
    public readonly record struct LayoutResult(Size PanelSize, IReadOnlyList<Point> Offsets);
}
