using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Gives its child whole or not at all: when the slot's width cannot carry the child's full desired width,
/// the slot collapses to zero wide instead of handing the child a clipped or re-wrapped rendering.
/// </summary>
public sealed class WholeOrNone : Decorator
{
    public WholeOrNone() => ClipToBounds = true;

    /// <summary>True while the child is withheld: the slot then collapses regardless of the width
    /// available.</summary>
    internal bool Withheld { get; set; }

    protected override Size MeasureOverride(Size constraint)
    {
        if (Child is null) return default;
        // An unbounded width gives the child's full unwrapped width, which the show-or-hide test
        // needs.
        Child.Measure(new Size(double.PositiveInfinity, constraint.Height));
        // A collapsed slot still reports the child's height.
        return Shows(constraint.Width) ? Child.DesiredSize : new Size(0, Child.DesiredSize.Height);
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        if (Child is null) return arrangeSize;
        double width = Child.DesiredSize.Width;
        // When shown, the child is right-aligned, so a 100 px child in a 120 px slot sits at x 20.
        // When hidden, it sits just past the right edge, where clipping hides it.
        Child.Arrange(Shows(arrangeSize.Width)
            ? new Rect(arrangeSize.Width - width, 0, width, arrangeSize.Height)
            : new Rect(arrangeSize.Width, 0, width, arrangeSize.Height));
        return arrangeSize;
    }

    /// <summary>
    /// The half-pixel tolerance absorbs layout rounding. Withheld is only read here, so a change to
    /// it takes effect at the next measure and arrange.
    /// </summary>
    private bool Shows(double available) => !Withheld && Child.DesiredSize.Width <= available + 0.5;
}
