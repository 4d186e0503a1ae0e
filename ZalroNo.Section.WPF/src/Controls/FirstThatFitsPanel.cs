using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Measures its children at unbounded width and shows the first whose natural width
/// fits the width it is given; if none fits it shows the last, whose
/// <see cref="IsLastChildChosen"/> turns on. A child that is not shown is arranged
/// to nothing.
///
/// <para>The panel asks for the last child's natural width, or for none at all
/// while <see cref="AsksNoWidth"/> is set.</para>
///
/// <para>When the shown child keeps changing between arrange passes, the panel counts
/// the changes within one dispatcher turn; past eight it holds at the last child
/// until the turn is over.</para>
/// </summary>
public class FirstThatFitsPanel : Panel
{
    /// <remarks>
    /// How many changes of the shown child one dispatcher turn allows before the
    /// panel holds at the last child.
    /// </remarks>
    private const int ChangesBeforeItHolds = 8;

    private int _changes;
    /// <summary>
    /// While set, measure tries no earlier child and arrange shows the last.
    /// </summary>
    private bool _holding;

    /// <summary>
    /// The size a child's natural width is measured at: unbounded width, the height
    /// this measure was offered.
    /// </summary>
    private Size _offered;

    /// <summary>The child the last measure chose, or -1.</summary>
    private int _chosen = -1;

    /// <summary>
    /// Each child's width at the offered size, or NaN while unmeasured.
    /// </summary>
    private double[] _natural = System.Array.Empty<double>();

    /// <summary>The child the previous arrange pass drew, or -1.</summary>
    private int _drawn = -1;

    /// <summary>Every child that has been measured for its natural width.</summary>
    private readonly System.Collections.Generic.HashSet<UIElement> _measured = new();

    // A panel that is hidden reports no drawn width and no need for the room beside it.
    public FirstThatFitsPanel()
    {
        IsVisibleChanged += (_, _) =>
        {
            if (!IsVisible) Report(0, false);
        };
    }

    /// <summary>Whether the last child is the one shown.</summary>
    public static readonly DependencyProperty IsLastChildChosenProperty = DependencyProperty.Register(
        nameof(IsLastChildChosen),
        typeof(bool),
        typeof(FirstThatFitsPanel),
        new PropertyMetadata(false));

    public bool IsLastChildChosen
    {
        get => (bool)GetValue(IsLastChildChosenProperty);
        private set => SetValue(IsLastChildChosenProperty, value);
    }

    /// <summary>
    /// Whether the panel asks its host for no width at all rather than for the last
    /// child's natural width.
    /// </summary>
    public bool AsksNoWidth
    {
        get => (bool)GetValue(AsksNoWidthProperty);
        set => SetValue(AsksNoWidthProperty, value);
    }

    public static readonly DependencyProperty AsksNoWidthProperty = DependencyProperty.Register(
        nameof(AsksNoWidth),
        typeof(bool),
        typeof(FirstThatFitsPanel),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// The width the panel's surroundings take up beside it, or none.
    /// </summary>
    public double RoomTakenBeside
    {
        get => (double)GetValue(RoomTakenBesideProperty);
        set => SetValue(RoomTakenBesideProperty, value);
    }

    public static readonly DependencyProperty RoomTakenBesideProperty = DependencyProperty.Register(
        nameof(RoomTakenBeside),
        typeof(double),
        typeof(FirstThatFitsPanel),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsArrange));

    /// <summary>The natural width of the shown child - see <see cref="DrawnWidthProperty"/>.</summary>
    private static readonly DependencyPropertyKey DrawnWidthKey = DependencyProperty.RegisterReadOnly(
        nameof(DrawnWidth),
        typeof(double),
        typeof(FirstThatFitsPanel),
        new PropertyMetadata(0d));

    /// <summary>
    /// The natural width of the child shown in the last arrange, or 0 while none is known
    /// or the panel is hidden.
    /// </summary>
    public double DrawnWidth => (double)GetValue(DrawnWidthProperty);

    /// <summary>Whether the shown child needs the room beside the panel - see <see cref="NeedsTheWholeWidthProperty"/>.</summary>
    private static readonly DependencyPropertyKey NeedsTheWholeWidthKey = DependencyProperty.RegisterReadOnly(
        nameof(NeedsTheWholeWidth),
        typeof(bool),
        typeof(FirstThatFitsPanel),
        new PropertyMetadata(false));

    public static readonly DependencyProperty DrawnWidthProperty = DrawnWidthKey.DependencyProperty;

    /// <summary>
    /// Whether giving up <see cref="RoomTakenBeside"/> would change the child shown in the
    /// last arrange - a wider child would fit with the whole width, or the last child
    /// would not fit without it.
    /// </summary>
    public bool NeedsTheWholeWidth => (bool)GetValue(NeedsTheWholeWidthProperty);

    public static readonly DependencyProperty NeedsTheWholeWidthProperty = NeedsTheWholeWidthKey.DependencyProperty;

    /// <summary>
    /// Example: offered 300 wide with natural widths 420, 280, 150, child 1 is chosen and the panel
    /// asks for 150, the last child's width.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        var children = InternalChildren;
        _offered = new Size(double.PositiveInfinity, availableSize.Height);
        _chosen = -1;
        // Natural widths are thrown away on every measure, so each pass measures children afresh
        // at unbounded width.
        _natural = new double[children.Count];
        System.Array.Fill(_natural, double.NaN);
        if (children.Count == 0) return new Size(0, 0);

        var last = children.Count - 1;
        for (var i = 0; i < last && _chosen < 0; i++)
        {
            if (!_holding && Natural(i) <= availableSize.Width)
            {
                _chosen = i;
            }
        }

        // The last child is always measured, since its width is the desired width unless
        // AsksNoWidth is set.
        var trailing = Natural(last);
        if (_chosen < 0)
            _chosen = last;

        var chosen = children[_chosen];
        // Measured again at the real offer after the unbounded measure, so the height the panel
        // reports is taken at the width offered.
        chosen.Measure(availableSize);
        return new Size(AsksNoWidth ? 0 : trailing, chosen.DesiredSize.Height);
    }

    /// <summary>The child's natural width, measured the first time it is asked for.</summary>
    private double Natural(int i)
    {
        if (double.IsNaN(_natural[i]))
        {
            var child = InternalChildren[i];
            child.Measure(_offered);
            _measured.Add(child);
            _natural[i] = child.DesiredSize.Width;
        }
        return _natural[i];
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var children = InternalChildren;
        // ChosenAt only moves forward from the measure's choice: measured at 300 choosing child 1,
        // an arrange at 200 shows child 2, one at 500 still child 1.
        var newChosen = ChosenAt(finalSize.Width);

        // A change of the shown child counts towards holding; once holding, the last child is shown.
        if (newChosen != _drawn && _drawn >= 0 && Changed())
            newChosen = ChosenAt(finalSize.Width);
        _drawn = newChosen;

        var lastChosen = newChosen >= 0 && newChosen == children.Count - 1;
        if (IsLastChildChosen != lastChosen)
            SetCurrentValue(IsLastChildChosenProperty, lastChosen);

        for (var i = 0; i < children.Count; i++)
        {
            if (i == newChosen)
            {
                children[i].Arrange(new Rect(finalSize));
            }
            else if (_measured.Contains(children[i]))
            {
                children[i].Arrange(new Rect(0, 0, 0, 0));
            }
        }

        // If children were added or removed since the measure, the widths no longer match and 0
        // and false are reported.
        var known = _natural.Length == children.Count && newChosen >= 0;
        Report(known ? _natural[newChosen] : 0, known && NeedsTheRoomBeside(finalSize.Width));
        return finalSize;
    }

    /// <remarks>
    /// Reported only while the value moves, so restating the same value sets nothing.
    /// </remarks>
    private void Report(double drawnWidth, bool needsTheWholeWidth)
    {
        if (DrawnWidth != drawnWidth) SetValue(DrawnWidthKey, drawnWidth);
        if (NeedsTheWholeWidth != needsTheWholeWidth) SetValue(NeedsTheWholeWidthKey, needsTheWholeWidth);
    }

    /// <summary>
    /// Example: natural widths 420, 280, 150, width 500 with 250 beside: child 0 fits 500 but only
    /// child 2 fits 250, so true.
    /// </summary>
    private bool NeedsTheRoomBeside(double width)
    {
        if (RoomTakenBeside <= 0) return false;

        var without = width - RoomTakenBeside;
        var last = _natural.Length - 1;
        var fittingWithout = FirstFitting(without);
        return FirstFitting(width) < fittingWithout || (fittingWithout == last && _natural[last] > without);
    }

    /// <summary>
    /// Starts at child 0, unlike ChosenAt, so it can measure children the measure pass skipped.
    /// </summary>
    private int FirstFitting(double width)
    {
        for (var i = 0; i < _natural.Length - 1; i++)
            if (Natural(i) <= width) return i;
        return _natural.Length - 1;
    }

    /// <summary>
    /// Counts a change of the shown child. The first change of a dispatcher turn queues
    /// the reset of the count; past <see cref="ChangesBeforeItHolds"/> the panel holds.
    /// </summary>
    private bool Changed()
    {
        // Only the first change queues the reset, which clears the count and holding together.
        if (_changes++ == 0)
            Dispatcher.InvokeAsync(() => (_changes, _holding) = (0, false), DispatcherPriority.Normal);
        // The count is taken after the increment, so holding starts at the ninth change in a turn
        // and lasts until the queued reset runs.
        return _holding = _changes > ChangesBeforeItHolds;
    }

    private int ChosenAt(double width)
    {
        // Before any measure, or after the child count changed, the measure's choice is returned
        // unchecked.
        if (_chosen < 0 || _natural.Length != InternalChildren.Count) return _chosen;
        if (_holding) return _natural.Length - 1;

        for (var i = _chosen; i < _natural.Length - 1; i++)
            if (Natural(i) <= width) return i;
        return _natural.Length - 1;
    }
}
