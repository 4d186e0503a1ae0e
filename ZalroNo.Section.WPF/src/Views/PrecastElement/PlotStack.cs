namespace ZalroNo.Section.WPF.Views.PrecastElement;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
/// <summary>
/// Stacks its children at the width it is given and scrolls by rows rather than by pixels:
/// a child that is not wholly in view, unless its top is at the viewport's top, is moved out of
/// the panel, which clips it.</summary>
/// <remarks>
/// <para>
/// The children's heights are asked of them at the width given, then each is measured again
/// at the height it is assigned.
/// </para>
/// <para>
/// Children marked <see cref="SharesRoomProperty"/> share what is left of the room once the
/// children have their desired heights — each holds its own desired height plus its weighted
/// share of the surplus, up to an optional cap (<see cref="GrowsAtMostProperty"/>). An
/// infinite available height leaves no surplus to share.
/// </para>
/// </remarks>
public sealed partial class PlotStack : Panel, IScrollInfo
{
    /// <summary>Declares the child as sharing the room its siblings leave over (see the class documentation).</summary>
    public static readonly DependencyProperty SharesRoomProperty =
        DependencyProperty.RegisterAttached(nameof(GetSharesRoom).AsSpan(3).ToString(), typeof(bool),
            typeof(PlotStack), new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsParentMeasure));

    /// <inheritdoc cref="SharesRoomProperty"/>
    public static bool GetSharesRoom(DependencyObject element) => (bool)element.GetValue(SharesRoomProperty);

    /// <inheritdoc cref="SharesRoomProperty"/>
    public static void SetSharesRoom(DependencyObject element, bool value) => element.SetValue(SharesRoomProperty, value);

    /// <summary>The weight of the child's share of the surplus, if it is a sharer (default 1).</summary>
    public static readonly DependencyProperty RoomWeightProperty =
        DependencyProperty.RegisterAttached(nameof(GetRoomWeight).AsSpan(3).ToString(), typeof(double),
            typeof(PlotStack), new FrameworkPropertyMetadata(1d,
                FrameworkPropertyMetadataOptions.AffectsParentMeasure));

    /// <inheritdoc cref="RoomWeightProperty"/>
    public static double GetRoomWeight(DependencyObject element) => (double)element.GetValue(RoomWeightProperty);

    /// <inheritdoc cref="RoomWeightProperty"/>
    public static void SetRoomWeight(DependencyObject element, double value) => element.SetValue(RoomWeightProperty, value);

    /// <summary>The most a sharer grows by per unit of weight (default unbounded).</summary>
    public static readonly DependencyProperty GrowsAtMostProperty =
        DependencyProperty.RegisterAttached(nameof(GetGrowsAtMost).AsSpan(3).ToString(), typeof(double),
            typeof(PlotStack), new FrameworkPropertyMetadata(double.PositiveInfinity,
                FrameworkPropertyMetadataOptions.AffectsParentMeasure));

    /// <inheritdoc cref="GrowsAtMostProperty"/>
    public static double GetGrowsAtMost(DependencyObject element) => (double)element.GetValue(GrowsAtMostProperty);

    /// <inheritdoc cref="GrowsAtMostProperty"/>
    public static void SetGrowsAtMost(DependencyObject element, double value) => element.SetValue(GrowsAtMostProperty, value);

    /// <summary>The top edge of every child's region from the content's top, in panel order.</summary>
    private readonly List<double> _tops = [];

    /// <summary>The heights assigned last measure, for the arrange that follows, so the arrange
    /// reuses them rather than recomputing the split.</summary>
    private List<double> _heights = [];

    /// <summary>The visible part of the content.</summary>
    private Size _viewport;

    /// <summary>The whole of the content.</summary>
    private Size _extent;

    /// <summary>The vertical scroll offset.</summary>
    private double _offset;

    /// <summary>
    /// The distance past the panel's end at which a child not wholly in view is placed.
    /// </summary>
    private const double Hidden = 10000d;

    public PlotStack()
    {
        // The clip hides the children parked past the panel's end.
        ClipToBounds = true;
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var width = availableSize.Width;
        // An infinite height counts as no room, so there is no surplus to share and each child
        // keeps its desired height.
        var room = double.IsInfinity(availableSize.Height) ? 0d
            : availableSize.Height;
        var shown = Shown().ToList();

        // The children's own heights, at this panel's width.
        foreach (var child in shown)
        {
            // The first measure only asks each child's desired height. The split then depends on
            // those heights.
            child.Measure(new Size(width, double.PositiveInfinity));
        }

        var heights = Heights(shown, room);

        // Re-measured at the height each child then holds.
        foreach (var (child, height) in shown.Zip(heights))
        {
            // The second measure lets each child lay itself out to the height it was given.
            child.Measure(new(width, height));
        }

        _heights = heights;
        var extentHeight = heights.Sum();
        _viewport = new(double.IsInfinity(width) ? 0d : width, room);
        _extent = new(_viewport.Width, extentHeight);
        ScrollOwner?.InvalidateScrollInfo();

        // At infinite width the widest child's desired width is offered back.
        return new(double.IsInfinity(width)
            ? shown.Select(child => child.DesiredSize.Width).DefaultIfEmpty()
                .Max()
            : width, Math.Min(extentHeight, room > 0d ? room : extentHeight));
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var shown = Shown().ToList();
        // The heights the measure handed out when they still match the children; otherwise
        // the room is split as the measure would.
        var heights = _heights.Count == shown.Count ? _heights : Heights(shown, finalSize.Height);
        _tops.Clear();

        var top = 0d;
        foreach (var height in heights)
        {
            _tops.Add(top);
            top += height;
        }
        // When the content shrinks, the offset is pulled back to the last reachable row.
        _offset = Math.Min(_offset, Limit());

        foreach (var (child, index) in shown.Select((child, index) => (child, index)))
        {
            var height = heights[index];
            var region = _tops[index] - _offset;

            // A child wholly in the viewport, or one whose top is at the viewport's top, is placed
            // at its row; any other is parked past the panel's end.
            var crowded = region < -0.5 || region > 0.5 && region + height > finalSize.Height + 0.5;
            child.Arrange(new(0d, crowded ? finalSize.Height + Hidden : region,
                finalSize.Width, height));
        }

        // Collapsed children get an empty arrange, so they do not keep their last place.
        foreach (UIElement child in this.InternalChildren)
        {
            if (child.Visibility == Visibility.Collapsed)
            {
                child.Arrange(default);
            }
        }

        return finalSize;
    }

    /// <summary>The children to lay out: every one not collapsed.</summary>
    private IEnumerable<UIElement> Shown()
        => this.InternalChildren.Cast<UIElement>().Where(child => child.Visibility != Visibility.Collapsed);

    /// <summary>
    /// The children's heights, in order: each one's desired height, with the room left over
    /// shared by the <see cref="SharesRoomProperty">sharers</see> in proportion to their
    /// weights, each up to its <see cref="GrowsAtMostProperty">cap</see>, what a cap gives
    /// back being re-shared among the rest. Shares are rounded down to whole pixels.</summary>
    private static List<double> Heights(List<UIElement> shown, double room)
    {
        var desired = shown.Select(child => child.DesiredSize.Height).ToList();
        // Non-sharers and negative weights get weight 0. They start out capped, so the open set
        // only holds positive weights and the division below never divides by zero.
        var weights = shown.Select(child => GetSharesRoom(child) ? Math.Max(0d, GetRoomWeight(child)) : 0d).ToList();
        var caps = shown.Select(GetGrowsAtMost).ToList();
        // When the children overflow the room, the remainder is 0 rather than negative.
        var remainder = Math.Max(0d, room - desired.Sum());

        var capped = weights.Select(weight => weight == 0d).ToList();
        var unit = 0d;

        // Each round caps at least one sharer or stops, so there are at most as many rounds as
        // children. For example, with a remainder of 300, weights 1 and 2 and a cap of 50 on the
        // first, the unit is 100, so the first is capped. The unit then becomes (300 − 50) / 2 =
        // 125, and the sharers grow by 50 and 250.
        while (true)
        {
            var open = Enumerable.Range(0, desired.Count).Where(index => !capped[index])
                .ToList();
            if (open.Count == 0)
            {
                break;
            }

            // What the capped sharers take from the remainder.
            var fixedTake = Enumerable.Range(0, desired.Count)
                .Where(index => capped[index] && weights[index] > 0d)
                .Sum(index => weights[index] * caps[index]);
            unit = (remainder - fixedTake) / open.Sum(index => weights[index]);

            var newlyCapped = open.Where(index => caps[index] < unit).ToList();
            if (newlyCapped.Count == 0)
            {
                break;
            }
            foreach (var index in newlyCapped)
            {
                capped[index] = true;
            }
        }

        // Shares are rounded down, so together they never exceed the remainder. A negative unit
        // gives no growth.
        return desired.Select((height, index) => weights[index] == 0d ? height
            : height + Math.Floor(weights[index] * (capped[index] ? caps[index]
                : Math.Max(0d, unit))))
                .ToList();
    }

    /// <summary>The largest offset scrolling can reach: the first row top from which the rest fits.</summary>
    private double Limit()
        => _tops.Where(top => top >= _extent.Height - _viewport.Height - 0.5).DefaultIfEmpty(0d).Min();

    /// <summary>Positions the stack at the top of the row at or above the offset.</summary>
    private void ScrollTo(double offset)
    {
        // The offset snaps to the row top at or above it and never passes the limit.
        var offered = Math.Min(_tops.Where(top => top <= offset + 0.5).DefaultIfEmpty(0d).Max(), Limit());
        // A move of less than half a pixel is ignored, so no arrange is requested.
        if (Math.Abs(offered - _offset) < 0.5)
        {
            return;
        }

        _offset = offered;
        ScrollOwner?.InvalidateScrollInfo();
        InvalidateArrange();
    }

    /// <summary>Moves the displayed window a whole number of rows.</summary>
    private void Step(int rows)
    {
        if (_tops.Count == 0)
        {
            return;
        }
        var current = _tops.FindLastIndex(tops => tops <= _offset + 0.5);

        // Stepping stops at the first and last rows. ScrollTo then applies the limit.
        ScrollTo(_tops[Math.Clamp(current + rows, 0, _tops.Count - 1)]);
    }
    #region IScrollInfo
    public bool CanVerticallyScroll { get; set; }

    public bool CanHorizontallyScroll { get; set; }

    public double ExtentWidth => _extent.Width;

    public double ExtentHeight => _extent.Height;

    public double ViewportWidth => _viewport.Width;

    public double ViewportHeight => _viewport.Height;

    public double HorizontalOffset => 0d;

    public double VerticalOffset => _offset;

    public ScrollViewer? ScrollOwner { get; set; }

    public void LineUp() => Step(-1);

    public void LineDown() => Step(1);

    /// <summary>
    /// A page moves one row, as a line does.
    /// </summary>
    public void PageUp() => Step(-1);

    public void PageDown() => Step(1);

    public void MouseWheelUp() => Step(-1);

    public void MouseWheelDown() => Step(1);
    // No horizontal scrolling: the width always fits.

    public void LineLeft() { }

    public void LineRight() { }

    public void PageLeft() { }

    public void PageRight() { }

    public void MouseWheelLeft() { }

    public void MouseWheelRight() { }

    public void SetHorizontalOffset(double offset) { }

    public void SetVerticalOffset(double offset) => ScrollTo(offset);

    /// <summary>
    /// Scrolls the row holding the visual into view: up to its top when it lies above the
    /// viewport, and down as far as its bottom needs, but never past its top, when it lies
    /// below.</summary>
    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        var shown = Shown().ToList();
        // The row is either the visual itself or the child that contains it.
        var index = shown.FindIndex(child => ReferenceEquals(child, visual) || visual is not null && child.IsAncestorOf(visual));

        // Before the first arrange there are no row tops, so nothing scrolls.
        if (index >= 0 && index < _tops.Count)
        {
            var bottom = index + 1 < _tops.Count ? _tops[index + 1] : _extent.Height;

            if (_tops[index] < _offset)
            {
                ScrollTo(_tops[index]);
            }
            else if (bottom > _offset + _viewport.Height)
            {
                // Scrolls to the first row top from which this row's bottom fits in the viewport,
                // but never past the row's own top. A row taller than the viewport therefore shows
                // its top.
                ScrollTo(Math.Min(_tops[index], _tops.Where(top => top >= bottom - _viewport.Height - 0.5).DefaultIfEmpty(_tops[index]).Min()));
            }
        }

        // The rectangle is handed back unchanged.
        return rectangle;
    }
    #endregion
}
