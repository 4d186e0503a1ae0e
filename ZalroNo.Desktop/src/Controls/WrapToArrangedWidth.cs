using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Desktop.Controls;

/// <summary>
/// Measures its child at the width it was last arranged to, so wrapping text fills the width the
/// parent gives it instead of sizing the layout to the text's own one-line width.
/// </summary>
public sealed class WrapToArrangedWidth : Decorator
{
    /// <summary>
    /// The wrap width never drops below 160. A narrower arrange lets the child overflow instead of
    /// wrapping into a thin column.
    /// </summary>
    public const double MinimumWrapWidth = 160;

    /// <summary>
    /// Infinity until the first arrange, so the first measure wraps at the constraint width alone.
    /// </summary>
    private double _arrangedWidth = double.PositiveInfinity;

    protected override Size MeasureOverride(Size constraint)
    {
        if (Child is null)
        {
            return default;
        }

        // Example: constraint 500 and last arranged 300 gives 300. Constraint 100 before any
        // arrange gives 160.
        var wrapWidth = Math.Max(MinimumWrapWidth, Math.Min(constraint.Width, _arrangedWidth));

        // Ask the content for its wrapped height, but report zero width so the parent's arranged
        // width, not the content's, decides where the text wraps.
        Child.Measure(new Size(wrapWidth, constraint.Height));
        return new Size(0, Child.DesiredSize.Height);
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        if (Child is null)
        {
            return arrangeSize;
        }

        // The 0.5 px tolerance stops rounding jitter from triggering endless measure and arrange
        // passes. A real width change remeasures so the height follows the new wrap.
        if (Math.Abs(arrangeSize.Width - _arrangedWidth) > 0.5)
        {
            _arrangedWidth = arrangeSize.Width;
            InvalidateMeasure();
        }

        Child.Arrange(new Rect(0, 0, Math.Max(MinimumWrapWidth, arrangeSize.Width), arrangeSize.Height));
        return arrangeSize;
    }
}
