/*
 * Measure and arrange both get the two children through Columns and make the same choice between
 * side by side and stacked through IsTwoColumns, so both passes follow one width rule. With
 * SizesNumbersToContent, measure must run first: it stores the numbers column's natural width,
 * which NumbersWidth, DrawingWidth and that choice read back during arrange. Each column is
 * arranged at the height it desired.
 */
namespace ZalroNo.Section.WPF.Controls;

using System;
using System.Windows;
using System.Windows.Controls;

/// <summary>
///     Arranges two columns by the width it is given: side by side, the drawing filling what is left after the
///     numbers column takes its width, at and above <see cref="TwoColumnsFrom"/> and where the drawing is no
///     narrower than <see cref="LeastDrawingWidth"/>; otherwise stacked, the numbers column above the drawing's.
///     An infinite width always stacks. The numbers column takes half of the width left by <see cref="ColumnGap"/>,
///     or its own natural width where <see cref="SizesNumbersToContent"/> holds.
/// </summary>
public class PageColumnsPanel : Panel
{
    public static readonly DependencyProperty ColumnGapProperty = DependencyProperty.Register(
        nameof(ColumnGap), typeof(double), typeof(PageColumnsPanel),
        new FrameworkPropertyMetadata(32.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty TwoColumnsFromProperty = DependencyProperty.Register(
        nameof(TwoColumnsFrom), typeof(double), typeof(PageColumnsPanel),
        new FrameworkPropertyMetadata(600.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty SizesNumbersToContentProperty = DependencyProperty.Register(
        nameof(SizesNumbersToContent), typeof(bool), typeof(PageColumnsPanel),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty LeastDrawingWidthProperty = DependencyProperty.Register(
        nameof(LeastDrawingWidth), typeof(double), typeof(PageColumnsPanel),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// Only measure sets this, and only while SizesNumbersToContent holds. NumbersWidth then reads
    /// it instead of splitting the width; otherwise it keeps whatever the last such measure left.
    /// </summary>
    private double _naturalNumbersWidth;

    public double ColumnGap
    {
        get => (double) GetValue(ColumnGapProperty);
        set => SetValue(ColumnGapProperty, value);
    }

    public double TwoColumnsFrom
    {
        get => (double) GetValue(TwoColumnsFromProperty);
        set => SetValue(TwoColumnsFromProperty, value);
    }

    public bool SizesNumbersToContent
    {
        get => (bool) GetValue(SizesNumbersToContentProperty);
        set => SetValue(SizesNumbersToContentProperty, value);
    }

    public double LeastDrawingWidth
    {
        get => (double) GetValue(LeastDrawingWidthProperty);
        set => SetValue(LeastDrawingWidthProperty, value);
    }

    /// <summary>
    /// Child 0 is always the numbers column and child 1 the drawing; any other child count throws
    /// in both layout passes.
    /// </summary>
    private (UIElement Numbers, UIElement Drawing) Columns()
    {
        if (InternalChildren.Count != 2)
            throw new InvalidOperationException(
                $"{nameof(PageColumnsPanel)} lays out exactly two columns; it holds {InternalChildren.Count}.");
        return (InternalChildren[0], InternalChildren[1]);
    }

    /// <summary>
    /// Without SizesNumbersToContent, the gap is taken off first and the rest is halved: width 800
    /// with gap 32 gives 384. A width below the gap gives 0, not a negative.
    /// </summary>
    private double NumbersWidth(double width)
    {
        if (SizesNumbersToContent) return _naturalNumbersWidth;
        return Math.Max(0, (width - ColumnGap) / 2);
    }

    /// <summary>
    /// The drawing gets whatever the numbers column and gap leave. With a natural numbers width
    /// wider than the bound this goes negative, and below -0.5 the default LeastDrawingWidth of 0
    /// stacks the columns.
    /// </summary>
    private double DrawingWidth(double width) => width - NumbersWidth(width) - ColumnGap;

    /// <summary>
    /// Both thresholds allow half a unit of slack: with TwoColumnsFrom at 600, a width of 599.6
    /// still lays out side by side.
    /// </summary>
    private bool IsTwoColumns(double width) =>
        !double.IsInfinity(width) && width + 0.5 >= TwoColumnsFrom && DrawingWidth(width) + 0.5 >= LeastDrawingWidth;

    protected override Size MeasureOverride(Size availableSize)
    {
        var (numbers, drawing) = Columns();
        if (SizesNumbersToContent)
        {
            // Natural width first, which the split below gives the numbers column.
            numbers.Measure(new Size(double.PositiveInfinity, availableSize.Height));
            _naturalNumbersWidth = numbers.DesiredSize.Width;
        }
        if (IsTwoColumns(availableSize.Width))
        {
            // When sized to content, the numbers column keeps its unbounded measure from above
            // rather than being measured again.
            if (!SizesNumbersToContent) numbers.Measure(new Size(NumbersWidth(availableSize.Width), availableSize.Height));
            drawing.Measure(new Size(DrawingWidth(availableSize.Width), availableSize.Height));
            return new Size(numbers.DesiredSize.Width + ColumnGap + drawing.DesiredSize.Width,
                Math.Max(numbers.DesiredSize.Height, drawing.DesiredSize.Height));
        }

        // Stacked, both columns get the full bound; the result is the wider of the two and their
        // heights added together.
        numbers.Measure(availableSize);
        drawing.Measure(availableSize);
        return new Size(Math.Max(numbers.DesiredSize.Width, drawing.DesiredSize.Width),
            numbers.DesiredSize.Height + drawing.DesiredSize.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var (numbers, drawing) = Columns();
        // The choice is made again against the final width, which may differ from the width
        // measure saw.
        if (IsTwoColumns(finalSize.Width))
        {
            var numbersWidth = NumbersWidth(finalSize.Width);
            numbers.Arrange(new Rect(0, 0, numbersWidth, numbers.DesiredSize.Height));
            drawing.Arrange(new Rect(numbersWidth + ColumnGap, 0, DrawingWidth(finalSize.Width), drawing.DesiredSize.Height));
        }
        else
        {
            numbers.Arrange(new Rect(0, 0, finalSize.Width, numbers.DesiredSize.Height));
            // The drawing starts right below the numbers column's desired height, with no gap
            // between them.
            drawing.Arrange(new Rect(0, numbers.DesiredSize.Height, finalSize.Width, drawing.DesiredSize.Height));
        }

        return finalSize;
    }
}
