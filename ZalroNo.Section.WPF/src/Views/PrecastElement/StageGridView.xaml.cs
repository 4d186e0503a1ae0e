/*
 * Code-behind for a stage grid control. Its bool and width dependency properties decide which
 * bands show, whether the grid can be edited and how wide the label column is. Attached properties
 * on Grids build equal star columns and collapse one chosen column. Scroll handlers keep gutter
 * margins, a pinned group heading and left-pinned labels in step with the scroll offsets. Load-bar
 * thumbs turn the mouse x over a Grid named LoadBars into a column index and pass drags and drops
 * to the row's LoadRowViewModel. Escape asks the view model to close a popover.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.MarkupExtensions;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

public partial class StageGridView : UserControl
{
    private const double StageTitleInset = 8.0;
    private const double CellBorder = 1.0;
    private const double CellTrailingPadding = 4.0;
    private const double MenuPadding = 4.0;

    /// <summary>
    /// Default for LeadColumnWidth; LeadEdgeMargin is derived from it once, at type initialisation.
    /// </summary>
    public static GridLength LeadWidth { get; } = new(272.0);
    public static GridLength CompactLeadWidth { get; } = new(256.0);
    /// <summary>
    /// A change writes the new width and its edge margin into this view's Resources under
    /// StageLabelWidth and StageLeadEdgeMargin. The callback runs only when the value changes, so
    /// while the default is in force this code does not write those keys.
    /// </summary>
    public static readonly DependencyProperty LeadColumnWidthProperty =
        DependencyProperty.Register(nameof(LeadColumnWidth), typeof(GridLength), typeof(StageGridView),
            new PropertyMetadata(LeadWidth, OnLeadColumnWidthChanged));
    /// <summary>
    /// With the 272 default this is a left margin of 271.
    /// </summary>
    public static Thickness LeadEdgeMargin { get; } = LeadEdgeOf(LeadWidth);
    public static GridLength PairGapWidth { get; } = new(8.0);
    public static Thickness ReadOnlyCellPadding { get; } = new(7.0, 0, CellTrailingPadding, 0);
    /// <summary>
    /// Negative horizontal margins equal to the right inset of FigureSlot.FieldTextInset, applied
    /// on both sides.
    /// </summary>
    public static Thickness ReadOnlyFieldBleed { get; } =
        new(-FigureSlot.FieldTextInset.Right, 0, -FigureSlot.FieldTextInset.Right, 0);
    /// <summary>
    /// Moves a menu left by MenuPadding and takes the same amount off on the right, so its width is
    /// unchanged.
    /// </summary>
    public static Thickness ReadOnlyMenuBleed { get; } = new(-MenuPadding, 0, MenuPadding, 0);
    public static Thickness ReadOnlyToggleBleed { get; } = new(-5.0, 0, 0, 0);
    public static double ScrollGutter { get; } = 8.0;
    public static Thickness ScrollGutterMargin { get; } = new(0, 0, ScrollGutter, 0);

    /// <summary>
    /// Attached to a Grid. Each change clears the grid's columns, adds that many new ones, then
    /// reapplies the hidden-column widths. A count of zero or less leaves no columns. Attaching it
    /// to anything but a Grid fails the cast.
    /// </summary>
    public static readonly DependencyProperty StageColumnCountProperty =
        DependencyProperty.RegisterAttached("StageColumnCount", typeof(int), typeof(StageGridView),
            new PropertyMetadata(0, (owner, e) =>
            {
                var grid = (Grid)owner;
                grid.ColumnDefinitions.Clear();
                for (int i = 0; i < (int)e.NewValue; i++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                HideStageColumn(grid);
            }));
    /// <summary>
    /// The default of -1 matches no index, so every column stays 1*. A change reapplies the widths
    /// to the columns that already exist. An index at or past the column count hides nothing.
    /// </summary>
    public static readonly DependencyProperty HiddenStageColumnProperty =
        DependencyProperty.RegisterAttached("HiddenStageColumn", typeof(int), typeof(StageGridView),
            new PropertyMetadata(-1, (owner, _) => HideStageColumn((Grid)owner)));

    /// <summary>
    /// All five view switches share OnRowsChanged, which recomputes every band from the current
    /// values. The order in which they are set therefore does not matter.
    /// </summary>
    public static readonly DependencyProperty ShowsInputsProperty =
        DependencyProperty.Register(nameof(ShowsInputs), typeof(bool), typeof(StageGridView),
            new PropertyMetadata(true, OnRowsChanged));
    public static readonly DependencyProperty ShowsValuesProperty =
        DependencyProperty.Register(nameof(ShowsValues), typeof(bool), typeof(StageGridView),
            new PropertyMetadata(true, OnRowsChanged));
    public static readonly DependencyProperty ShowsHeaderProperty =
        DependencyProperty.Register(nameof(ShowsHeader), typeof(bool), typeof(StageGridView),
            new PropertyMetadata(true, OnRowsChanged));
    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(StageGridView),
            new PropertyMetadata(false, OnRowsChanged));
    public static readonly DependencyProperty FoldsValuesProperty =
        DependencyProperty.Register(nameof(FoldsValues), typeof(bool), typeof(StageGridView),
            new PropertyMetadata(false, OnRowsChanged));
    /// <summary>
    /// Shares the LabelShift callback, so marking a label after a horizontal scroll pins it at
    /// once.
    /// </summary>
    public static readonly DependencyProperty PinsLeftProperty =
        DependencyProperty.RegisterAttached("PinsLeft", typeof(bool), typeof(StageGridView),
            new PropertyMetadata(false, OnLabelPinChanged));

    public static int GetHiddenStageColumn(Grid grid) => (int)grid.GetValue(HiddenStageColumnProperty);

    public static void SetHiddenStageColumn(Grid grid, int column) => grid.SetValue(HiddenStageColumnProperty, column);

    /// <summary>
    /// Every column gets 1* except the hidden one, which gets 0. For example, four columns with
    /// hidden = 2 become 1*, 1*, 0, 1*.
    /// </summary>
    private static void HideStageColumn(Grid grid)
    {
        int hidden = GetHiddenStageColumn(grid);
        for (int i = 0; i < grid.ColumnDefinitions.Count; i++)
            grid.ColumnDefinitions[i].Width =
                i == hidden ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
    }
    public static int GetStageColumnCount(Grid grid)
        => (int)grid.GetValue(StageColumnCountProperty);

    public static void SetStageColumnCount(Grid grid, int count)
        => grid.SetValue(StageColumnCountProperty, count);

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }
    public bool FoldsValues
    {
        get => (bool)GetValue(FoldsValuesProperty);
        set => SetValue(FoldsValuesProperty, value);
    }
    public bool ShowsInputs
    {
        get => (bool)GetValue(ShowsInputsProperty);
        set => SetValue(ShowsInputsProperty, value);
    }
    public bool ShowsValues
    {
        get => (bool)GetValue(ShowsValuesProperty);
        set => SetValue(ShowsValuesProperty, value);
    }
    public GridLength LeadColumnWidth
    {
        get => (GridLength)GetValue(LeadColumnWidthProperty);
        set => SetValue(LeadColumnWidthProperty, value);
    }

    public bool ShowsHeader
    {
        get => (bool)GetValue(ShowsHeaderProperty);
        set => SetValue(ShowsHeaderProperty, value);
    }

    /// <summary>
    /// Reads only lead.Value and ignores its unit, so 256 gives a left margin of 255.
    /// </summary>
    private static Thickness LeadEdgeOf(GridLength lead) => new(lead.Value - 1.0, 0, 0, 0);

    private static void OnLeadColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var view = (StageGridView)d;
        var lead = (GridLength)e.NewValue;
        view.Resources["StageLabelWidth"] = lead;
        view.Resources["StageLeadEdgeMargin"] = LeadEdgeOf(lead);
    }

    private static void OnRowsChanged(DependencyObject owner, DependencyPropertyChangedEventArgs e)
        => ((StageGridView)owner).ShowRows();

    /// <summary>
    /// Rebuilds every visibility and hit-test setting from the current property values on each
    /// call.
    /// </summary>
    private void ShowRows()
    {
        foreach (FrameworkElement band in new[] { StrengthBand, CamberBand, ShorteningBand, ReactionsBand, FrequentBand })
            band.Visibility = ShowsValues ? Visibility.Visible : Visibility.Collapsed;
        foreach (FrameworkElement row in new FrameworkElement[] { StartsBand, SupportsBand, BearingLengthsBand, BearingOnBand,
                                                 LoadsHeading, LoadRows })
            row.Visibility = ShowsInputs ? Visibility.Visible : Visibility.Collapsed;
        // When read-only, every direct child of BodyRows stops taking mouse input except
        // HumidityBand, which stays clickable.
        foreach (UIElement row in System.Linq.Enumerable.OfType<UIElement>(BodyRows.Children))
            row.IsHitTestVisible = !IsReadOnly || row == HumidityBand;
        HeaderBand.IsHitTestVisible = !IsReadOnly;
        // Read-only removes this control from Tab navigation, so the keyboard cannot move into its
        // cells.
        KeyboardNavigation.SetTabNavigation(this, IsReadOnly ? KeyboardNavigationMode.None : KeyboardNavigationMode.Continue);
        // These two bands are not in the inputs array but still follow ShowsInputs.
        if (!ShowsInputs)
        {
            HumidityBand.Visibility = Visibility.Collapsed;
            HeldAgainstRotationBand.Visibility = Visibility.Collapsed;
        }
        else
        {
            HumidityBand.Visibility = Visibility.Visible;
            HeldAgainstRotationBand.Visibility = Visibility.Visible;
        }
        HeaderBand.Visibility = ShowsHeader ? Visibility.Visible : Visibility.Collapsed;
        ValuesFold.Visibility = FoldsValues ? Visibility.Visible : Visibility.Collapsed;
        // When values fold, ValuesFold is shown and both computed headings are collapsed;
        // otherwise the headings show and the fold is hidden.
        if (FoldsValues)
        {
            ComputedAgeingHeading.Visibility = Visibility.Collapsed;
            ComputedHeading.Visibility = Visibility.Collapsed;
        }
        else
        {
            ComputedAgeingHeading.Visibility = Visibility.Visible;
            ComputedHeading.Visibility = Visibility.Visible;
        }
    }

    public event RoutedEventHandler InputLinkClick
    {
        add => AddHandler(InputLinkClickEvent, value);
        remove => RemoveHandler(InputLinkClickEvent, value);
    }
    /// <summary>
    /// Marks the incoming click handled and raises InputLinkClick from this control, with the
    /// clicked element as source, so it bubbles up under this control's own event.
    /// </summary>
    private void OnInputLinkClick(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        RaiseEvent(new RoutedEventArgs(InputLinkClickEvent, sender));
    }
    public static readonly RoutedEvent InputLinkClickEvent = EventManager.RegisterRoutedEvent(nameof(InputLinkClick),
        RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StageGridView));

    public StageGridView()
    {
        InitializeComponent();
        PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        // Escape closes an open popover.
        KeyDown += OnKeyDown;
    }

    /// <summary>
    /// Escape that is already handled is ignored. The key is marked handled only when the view
    /// model reports that it closed a popover, so an Escape with nothing to close keeps routing.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape || e.Handled) return;
        if (DataContext is StageGridViewModel { } grid && grid.ClosePopover())
            e.Handled = true;
    }

    private void OnBodyScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // ActualWidth minus ViewportWidth gives the width the vertical scrollbar takes. BodyRows
        // gets whatever remains of the 8 gutter: 8 with no scrollbar, 0 with a 12-wide one.
        // Header, drawn columns and pinned head always keep the full 8.
        BodyRows.Margin = new Thickness(0, 0, System.Math.Max(0, ScrollGutter - (Body.ActualWidth - Body.ViewportWidth)), 0);
        DrawnColumns.Margin = ScrollGutterMargin;
        HeaderBand.Margin = ScrollGutterMargin;
        PinnedHead.Margin = ScrollGutterMargin;
        PinGroupHead();
    }

    /// <summary>
    /// Scrolls the row into view, then gives it keyboard focus.
    /// </summary>
    public void Reveal(FrameworkElement row)
    {
        row.BringIntoView();
        Keyboard.Focus(row);
    }

    /// <summary>
    /// Finds the visible group heading whose top, measured in BodyRows, lies more than half a pixel
    /// above the vertical offset, and takes the lowest of those. At the very top nothing is pinned.
    /// </summary>
    private void PinGroupHead()
    {
        FrameworkElement? above = Body.VerticalOffset <= 0.5 ? null
            : new FrameworkElement?[] { ComputedAgeingHeading, ComputedHeading, LoadsHeading }
                .Where(head => head!.IsVisible)
                .Select(head => (head: head!, y: head!.TranslatePoint(new Point(), BodyRows).Y))
                .Where(head => head.y < Body.VerticalOffset - 0.5)
                .OrderBy(head => head.y).Select(head => head.head).LastOrDefault();
        // Any heading other than LoadsHeading gets the computed caption. The text is set even when
        // nothing is pinned.
        PinnedHeadText.Text = above == LoadsHeading ? "Loads" : "Computed from the inputs, read only";
        bool pinning = above is not null && PinnedHead.Visibility != Visibility.Visible;
        PinnedHead.Visibility = above is null ? Visibility.Collapsed : Visibility.Visible;
        // Only when the pinned head first appears does the body scroll down by the head's Height.
        // The ScrollChanged this raises reruns the method, but the head is already visible by
        // then, so it does not scroll again.
        if (pinning) Body.ScrollToVerticalOffset(Body.VerticalOffset + PinnedHead.Height);
    }

    // The labels ride the same distance the columns travel.
    private void OnAcrossScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Vertical scrolling alone changes none of these, so the labels are left as they are.
        if (e.HorizontalChange != 0 || e.ExtentWidthChange != 0 || e.ViewportWidthChange != 0)
        {
            // LabelShift inherits, so every element under AcrossRows receives the horizontal
            // offset. LeadEdge shows once the offset passes half a pixel.
            SetLabelShift(AcrossRows, Across.HorizontalOffset);
            LeadEdge.Visibility = Across.HorizontalOffset > 0.5 ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public static bool GetPinsLeft(DependencyObject element) => (bool)element.GetValue(PinsLeftProperty);

    public static void SetPinsLeft(DependencyObject element, bool value) => element.SetValue(PinsLeftProperty, value);

    private static void SetLabelShift(DependencyObject element, double value) => element.SetValue(LabelShiftProperty, value);

    private static readonly DependencyProperty LabelShiftProperty = DependencyProperty.RegisterAttached(
        "LabelShift", typeof(double), typeof(StageGridView),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Inherits, OnLabelPinChanged));

    /// <summary>
    /// Runs on every element the inherited shift reaches, but returns unless that element is marked
    /// PinsLeft.
    /// </summary>
    private static void OnLabelPinChanged(DependencyObject owner, DependencyPropertyChangedEventArgs e)
    {
        if (owner is not FrameworkElement label || !GetPinsLeft(label)) return;
        double shift = (double)label.GetValue(LabelShiftProperty);
        // Above half a pixel the label is moved right by the scroll offset, which keeps it at the
        // left edge while the columns move. It is raised above them at z 1. For example, an offset
        // of 120 gives TranslateTransform(120, 0).
        label.RenderTransform = shift > 0.5 ? new TranslateTransform(shift, 0) : Transform.Identity;
        Panel.SetZIndex(label, shift > 0.5 ? 1 : 0);
        object? pinned = shift > 0.5 ? "CardBackgroundFillColorDefaultBrush" : null;
        // Only Panel, Border and TextBlock get the card background. Other labels still get the
        // transform and z-index.
        DependencyProperty? background = label switch
        {
            Panel => Panel.BackgroundProperty,
            Border => Border.BackgroundProperty,
            TextBlock => TextBlock.BackgroundProperty,
            _ => null,
        };
        if (background is null) return;
        // Clearing removes the local resource reference, so the element's own style or default
        // background returns.
        if (pinned is null) label.ClearValue(background);
        else label.SetResourceReference(background, pinned);
    }

    private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Ignored when read-only. Otherwise a press inside this control that is not within a text
        // box, button or thumb calls Focus on the control.
        if (IsReadOnly || e.OriginalSource is not DependencyObject source) return;
        if (source is Visual visual && IsAncestorOf(visual) && !IsInsideAControl(source)) Focus();
    }

    /// <summary>
    /// Walks from the pressed element up to, but not including, this view.
    /// </summary>
    private bool IsInsideAControl(DependencyObject source)
        => ElementTree.SelfAndAncestors(source).TakeWhile(ancestor => ancestor != this)
            .Any(ancestor => ancestor is TextBoxBase or ButtonBase or Thumb);

    private void OnLoadStartDragged(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
        // Each drag step uses the mouse position mapped to a column, not the step's delta.
        if (DraggedLoad(sender) is var (load, into)) load.DragStartTo(into);
    }
    private void OnLoadEndDragged(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
        if (DraggedLoad(sender) is var (load, into)) load.DragEndTo(into);
    }
    private void OnLoadStartDropped(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
        // A cancelled drag calls CancelDrag. Otherwise the load drops at the column under the
        // mouse, which can be -1 or the column count when outside the bars.
        if (DraggedLoad(sender) is not var (load, onto)) return;
        if (e.Canceled) load.CancelDrag(); else load.DropStartAt(onto);
    }
    private void OnLoadEndDropped(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
        if (DraggedLoad(sender) is not var (load, onto)) return;
        if (e.Canceled) load.CancelDrag(); else load.DropEndAt(onto);
    }

    /// <summary>
    /// Returns null unless the sender is a Thumb whose DataContext is a LoadRowViewModel and it
    /// sits inside a laid-out Grid named LoadBars.
    /// </summary>
    private static (LoadRowViewModel load, int column)? DraggedLoad(object sender)
    {
        if (sender is not System.Windows.Controls.Primitives.Thumb { DataContext: LoadRowViewModel load } thumb) return null;
        var bars = ElementTree.SelfAndAncestors(thumb).OfType<Grid>().FirstOrDefault(grid => grid.Name == "LoadBars");
        if (bars is null || bars.ActualWidth <= 0) return null;
        return (load, ColumnAt(bars, Mouse.GetPosition(bars).X));
    }

    /// <summary>
    /// Adds column widths from the left until x falls short of the running edge. Widths 100, 0, 100
    /// with x = 150 give 2, because the zero-width column never matches. x &lt; 0 gives -1, and x
    /// past the last edge gives the column count.
    /// </summary>
    private static int ColumnAt(Grid bars, double x)
    {
        if (x < 0) return -1;
        double edge = 0;
        for (int i = 0; i < bars.ColumnDefinitions.Count; i++)
            if (x < (edge += bars.ColumnDefinitions[i].ActualWidth)) return i;
        return bars.ColumnDefinitions.Count;
    }
}
