namespace ZalroNo.Section.WPF.Controls;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using ZalroNo.UI.Controls;

/// <summary>
///     Arranges a toolbar's button groups in lines along one direction and, measured against the bounds it is given,
///     withholds the least important groups until the rest fit. Withheld groups are hidden and listed in
///     <see cref="OverflowedGroups"/>, and the strip's overflow button is shown exactly while a group is withheld.
///     <para>
///         Measurement decides which groups are withheld against the real size, so there is no width to predict and
///         nothing to estimate.
///     </para>
/// </summary>
public class OverflowToolbarPanel : Panel
{
    /// <summary>
    /// Added after every item along the main axis and between lines across it. The trailing spacing
    /// is taken back off each line's length and off the total thickness.
    /// </summary>
    public static readonly DependencyProperty ItemSpacingProperty =
        DependencyProperty.Register(nameof(ItemSpacing), typeof(double), typeof(OverflowToolbarPanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// Items that share a name, compared ordinally, are withheld or kept together. An item with a
    /// null or empty group is never withheld and is always placed.
    /// </summary>
    public static readonly DependencyProperty GroupProperty =
        DependencyProperty.RegisterAttached("Group", typeof(string), typeof(OverflowToolbarPanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

    /// <summary>
    /// Read only from the first visible item of each group; priorities set on the group's later
    /// items are not consulted.
    /// </summary>
    public static readonly DependencyProperty PriorityProperty =
        DependencyProperty.RegisterAttached("Priority", typeof(int), typeof(OverflowToolbarPanel),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

    /// <summary>
    ///     Marks the child as the strip's overflow button: it is visible exactly while a group is withheld, and it is
    ///     not counted as a group of its own.
    /// </summary>
    public static readonly DependencyProperty IsOverflowButtonProperty =
        DependencyProperty.RegisterAttached("IsOverflowButton", typeof(bool),
            typeof(OverflowToolbarPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

    public static readonly DependencyProperty StandsForProperty =
        DependencyProperty.RegisterAttached("StandsFor", typeof(string), typeof(OverflowToolbarPanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

    /// <summary>
    /// The key stays private so that only the panel, during arrange, writes this value.
    /// </summary>
    private static readonly DependencyPropertyKey StartsALinePropertyKey =
        DependencyProperty.RegisterAttachedReadOnly("StartsALine", typeof(bool),
            typeof(OverflowToolbarPanel), new PropertyMetadata(false));

    public static readonly DependencyProperty StartsALineProperty = StartsALinePropertyKey.DependencyProperty;

    /// <summary>
    ///     Marks an item that is left out when counting the lines each direction needs, which decides
    ///     <see cref="ResolvedOrientation"/>.
    /// </summary>
    public static readonly DependencyProperty ReshapesWithBarProperty =
        DependencyProperty.RegisterAttached("ReshapesWithBar", typeof(bool),
            typeof(OverflowToolbarPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(OverflowToolbarPanel),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

    private static readonly DependencyPropertyKey ResolvedOrientationPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(ResolvedOrientation), typeof(Orientation), typeof(OverflowToolbarPanel),
            new PropertyMetadata(Orientation.Horizontal));

    public static readonly DependencyProperty ResolvedOrientationProperty = ResolvedOrientationPropertyKey.DependencyProperty;

    private static readonly DependencyPropertyKey OverflowedGroupsPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(OverflowedGroups), typeof(IReadOnlyList<string>), typeof(OverflowToolbarPanel),
            new PropertyMetadata(Array.Empty<string>()));

    public static readonly DependencyProperty OverflowedGroupsProperty = OverflowedGroupsPropertyKey.DependencyProperty;

    private static readonly DependencyPropertyKey HasOverflowPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(HasOverflow), typeof(bool), typeof(OverflowToolbarPanel),
            new PropertyMetadata(false));

    public static readonly DependencyProperty HasOverflowProperty = HasOverflowPropertyKey.DependencyProperty;

    private static readonly DependencyPropertyKey WithheldGroupsPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(WithheldGroups), typeof(IReadOnlyList<string>), typeof(OverflowToolbarPanel),
            new PropertyMetadata(Array.Empty<string>()));

    public static readonly DependencyProperty WithheldGroupsProperty = WithheldGroupsPropertyKey.DependencyProperty;

    /// <summary>
    /// Filled by the last measure and read by arrange, which places only the items found here.
    /// </summary>
    private readonly List<ToolbarLine> _lines = new();

    public double ItemSpacing
    {
        get => (double) GetValue(ItemSpacingProperty);
        set => SetValue(ItemSpacingProperty, value);
    }

    public static string? GetGroup(DependencyObject element) => (string?) element.GetValue(GroupProperty);
    public static void SetGroup(DependencyObject element, string? value) => element.SetValue(GroupProperty, value);

    public static int GetPriority(DependencyObject element) => (int) element.GetValue(PriorityProperty);
    public static void SetPriority(DependencyObject element, int value) => element.SetValue(PriorityProperty, value);

    public static bool GetIsOverflowButton(DependencyObject element) =>
        (bool) element.GetValue(IsOverflowButtonProperty);

    public static void SetIsOverflowButton(DependencyObject element, bool value) =>
        element.SetValue(IsOverflowButtonProperty, value);

    /// <summary>
    ///     The group the strip's overflow button stands for; that group is left out of <see cref="WithheldGroups"/>.
    /// </summary>
    public static string? GetStandsFor(DependencyObject element) => (string?) element.GetValue(StandsForProperty);

    public static void SetStandsFor(DependencyObject element, string? value) =>
        element.SetValue(StandsForProperty, value);

    /// <summary>
    ///     Whether the element is the first item of its line. Read-only, for a view to draw the seam a new line
    ///     starts with; the panel itself hides nothing at that seam.
    /// </summary>
    public static bool GetStartsALine(DependencyObject element) => (bool) element.GetValue(StartsALineProperty);

    public static bool GetReshapesWithBar(DependencyObject element) =>
        (bool) element.GetValue(ReshapesWithBarProperty);

    public static void SetReshapesWithBar(DependencyObject element, bool value) =>
        element.SetValue(ReshapesWithBarProperty, value);

    public Orientation Orientation
    {
        get => (Orientation) GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    /// <summary>
    ///     The direction the strip's items currently share, which <see cref="Orientation"/> names but need not be: the
    ///     other direction is taken where it needs fewer lines within the bounds given. To ask what the strip was
    ///     asked for, read <see cref="Orientation"/>.
    /// </summary>
    public Orientation ResolvedOrientation => (Orientation) GetValue(ResolvedOrientationProperty);

    /// <summary>
    ///     The names of the groups the strip has currently withheld.
    /// </summary>
    public IReadOnlyList<string> OverflowedGroups => (IReadOnlyList<string>) GetValue(OverflowedGroupsProperty);

    /// <summary>
    ///     Whether anything is currently withheld, measured against the bounds the panel is given rather than asked
    ///     of it: the strip's overflow button is displayed exactly where this holds.
    /// </summary>
    public bool HasOverflow => (bool) GetValue(HasOverflowProperty);

    /// <summary>
    ///     The withheld groups other than the one the strip's overflow button stands for.
    /// </summary>
    public IReadOnlyList<string> WithheldGroups => (IReadOnlyList<string>) GetValue(WithheldGroupsProperty);

    /// <summary>
    /// Main sums each item's extent plus one spacing, so it carries a trailing spacing. Cross is
    /// the thickest item on the line.
    /// </summary>
    private sealed class ToolbarLine
    {
        public double Main { get; set; }
        public double Cross { get; set; }
        public List<UIElement> Items { get; } = new();
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // Each child is measured unbounded so its desired size is its natural size, the same
        // whatever bounds the strip gets. The fit checks below depend on that.
        var whole = new Size(double.PositiveInfinity, double.PositiveInfinity);
        var spacing = ItemSpacing;
        var contents = new List<UIElement>();
        UIElement? overflowButton = null;

        foreach (UIElement child in InternalChildren)
        {
            // Only Collapsed children are left out. Withheld items and the idle overflow button
            // are Hidden, not Collapsed, so they are measured again on every pass and a group can
            // return once space allows.
            if (child.Visibility == Visibility.Collapsed) continue;
            child.Measure(whole);
            // If more than one child is marked, the last one met becomes the overflow button.
            if (GetIsOverflowButton(child)) overflowButton = child;
            else contents.Add(child);
        }

        // Which way the strip runs is resolved before anything is withheld, and nothing below changes it, so the
        // withholding is accounted in the direction the result is left running in.
        var resolved = Resolve(contents, spacing, availableSize);
        // Written only on change, so listeners are not notified on every measure.
        if (ResolvedOrientation != resolved) SetValue(ResolvedOrientationPropertyKey, resolved);
        var horizontal = resolved == Orientation.Horizontal;

        // Groups keep the order in which their first item appears. A group's width sums extent
        // plus spacing over its items: items 40 and 60 wide with spacing 4 give 108.
        var groups = new List<ToolbarGroupWidth>();
        var groupIndex = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (UIElement child in contents)
        {
            var group = GetGroup(child);
            if (string.IsNullOrEmpty(group)) continue;
            var extent = Extent(child.DesiredSize, horizontal) + spacing;
            if (groupIndex.TryGetValue(group, out var n))
                groups[n] = groups[n] with { Width = groups[n].Width + extent };
            else
            {
                groupIndex[group] = groups.Count;
                groups.Add(new ToolbarGroupWidth(group, GetPriority(child), extent));
            }
        }

        var mainBudget = horizontal ? availableSize.Width : availableSize.Height;
        var crossBudget = horizontal ? availableSize.Height : availableSize.Width;
        // The test packs the retained groups, adding the overflow button only when asked. It fits
        // when both the packed length and the thickness are within the bounds plus FitEpsilon.
        var overflowed = ToolbarOverflow.Overflowed(groups, (retained, withOverflowButton) =>
        {
            var (main, cross) = Pack(contents, retained, withOverflowButton ? overflowButton : null,
                horizontal, spacing, mainBudget, lines: null);
            return cross <= crossBudget + FitEpsilon && main <= mainBudget + FitEpsilon;
        });
        // Visibility is updated before the final pack; that pack skips withheld groups by name,
        // not by visibility.
        Apply(overflowed, overflowButton);

        var retainedNames = groups.Select(group => group.Name)
            .Where(name => !overflowed.Contains(name)).ToHashSet(StringComparer.Ordinal);
        // Pack only appends, so the previous pass's lines are cleared first.
        _lines.Clear();
        // Repeats the accepted fit test's layout, so arrange places items exactly as they were
        // tested. The button is included only while a group is withheld.
        var (packedMain, packedCross) = Pack(contents, retainedNames, overflowed.Count > 0 ? overflowButton : null,
            horizontal, spacing, mainBudget, _lines);
        // Length and thickness are mapped back to width and height for the resolved direction.
        return horizontal ? new Size(packedMain, packedCross) : new Size(packedCross, packedMain);
    }

    /// <summary>
    ///     Chooses the direction the strip's items share: the one whose bound needs the fewer lines, while a tie or
    ///     an unbounded size leaves the direction asked for in charge.
    /// </summary>
    private Orientation Resolve(IReadOnlyList<UIElement> contents, double spacing, Size available)
    {
        double Budget(Orientation orientation, Size d) =>
            orientation == Orientation.Horizontal ? d.Width : d.Height;

        var requested = Orientation;
        var other = requested == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;
        // Line counts mean nothing against an unbounded size.
        if (double.IsInfinity(available.Width) || double.IsInfinity(available.Height)) return requested;

        var requestedLines = LinesNeeded(contents, spacing, Budget(requested, available));
        var otherLines = LinesNeeded(contents, spacing, Budget(other, available));
        // A tie keeps the requested direction.
        return otherLines < requestedLines ? other : requested;
    }

    /// <summary>
    ///     The count of lines the items not marked <see cref="ReshapesWithBarProperty"/> need within a bound, each
    ///     taking the larger of its desired width and height. An unbounded bound is one line.
    /// </summary>
    private static int LinesNeeded(IReadOnlyList<UIElement> contents, double spacing, double budget)
    {
        if (double.IsInfinity(budget)) return 1;
        var lines = 1;
        var main = 0.0;
        foreach (var child in contents)
        {
            if (GetReshapesWithBar(child)) continue;
            // Each item counts its larger side, so item lengths are the same in both directions
            // and only the bound differs.
            var extent = Math.Max(child.DesiredSize.Width, child.DesiredSize.Height);
            // A line never breaks before its first item, so an item longer than the bound takes a
            // line of its own. With bound 100, spacing 4 and items of 40, the running length goes
            // 0, 44, 88; then 88 + 40 = 128 exceeds 100.5, giving 2 lines.
            if (main > 0 && main + extent > budget + FitEpsilon)
            {
                lines++;
                main = 0;
            }
            main += extent + spacing;
        }
        return lines;
    }

    /// <summary>
    ///     Fills lines up to the bound along the main axis: a line keeps its children until a child would cross the
    ///     bound, then a new line starts. Children of groups not retained are skipped, and the overflow button, when
    ///     there is one, is placed last. Returns the longest line and the summed thickness of the lines, and adds
    ///     the lines to <paramref name="lines"/> when it is given.
    /// </summary>
    private static (double Main, double Cross) Pack(IReadOnlyList<UIElement> contents,
        IReadOnlySet<string> retained, UIElement? overflowButton, bool horizontal,
        double spacing, double mainBudget, List<ToolbarLine>? lines)
    {
        var line = new ToolbarLine();
        var packedMain = 0.0;
        var packedCross = 0.0;
        void Break()
        {
            // Main carries one trailing spacing, which is taken off here and floored at zero.
            packedMain = Math.Max(packedMain, Math.Max(0, line.Main - spacing));
            packedCross += line.Cross + spacing;
            lines?.Add(line);
            line = new ToolbarLine();
        }

        void Place(UIElement child)
        {
            var size = child.DesiredSize;
            line.Items.Add(child);
            line.Main += Extent(size, horizontal) + spacing;
            line.Cross = Math.Max(line.Cross, CrossExtent(size, horizontal));
        }

        foreach (var child in contents)
        {
            // A null group counts as empty, and such an item is always placed.
            var group = GetGroup(child) ?? string.Empty;
            if (group.Length > 0 && !retained.Contains(group)) continue;
            // line.Main already includes the spacing before this item, so that spacing counts
            // toward the bound but the item's own trailing spacing does not. With bound 100 and
            // spacing 4, a line holding an item of 60 still takes an item of 36.
            if (line.Items.Count > 0 && line.Main + Extent(child.DesiredSize, horizontal) > mainBudget + FitEpsilon)
                Break();
            Place(child);
        }
        // The button comes after every retained item and starts a new line when it would cross the
        // bound.
        if (overflowButton is not null)
        {
            if (line.Items.Count > 0
                && line.Main + Extent(overflowButton.DesiredSize, horizontal) > mainBudget + FitEpsilon)
                Break();
            Place(overflowButton);
        }
        // Flushes the last line. With nothing to place, no line is added and both results are 0.
        if (line.Items.Count > 0) Break();

        return (packedMain, Math.Max(0, packedCross - spacing));
    }

    /// <summary>
    ///     The space an item uses along the direction its items share: its width in a horizontal strip, its height
    ///     in a vertical one.
    /// </summary>
    private static double Extent(Size size, bool horizontal) => horizontal ? size.Width : size.Height;

    /// <summary>The space an item uses across the direction its items share.</summary>
    private static double CrossExtent(Size size, bool horizontal) => horizontal ? size.Height : size.Width;

    protected override Size ArrangeOverride(Size finalSize)
    {
        var spacing = ItemSpacing;
        var horizontal = ResolvedOrientation == Orientation.Horizontal;
        foreach (UIElement child in InternalChildren)
        {
            // Hidden children are in no line, so they are given a rect at the origin at their
            // desired size; they draw nothing there.
            if (child.Visibility != Visibility.Collapsed && child.Visibility != Visibility.Visible)
                child.Arrange(new Rect(0, 0, child.DesiredSize.Width, child.DesiredSize.Height));
        }

        // Offset of the current line across the main axis.
        var width = 0.0;
        foreach (var line in _lines)
        {
            var along = 0.0;
            foreach (var child in line.Items)
            {
                var starts = child == line.Items[0];
                // Written only on change, so a view's triggers are not re-run on every arrange.
                if (GetStartsALine(child) != starts)
                    child.SetValue(StartsALinePropertyKey, starts);
                var size = child.DesiredSize;
                if (horizontal)
                {
                    var top = Math.Max(0, (line.Cross - size.Height) / 2);
                    child.Arrange(new Rect(along, width + top, size.Width, size.Height));
                    along += size.Width + spacing;
                }
                else
                {
                    child.Arrange(new Rect(width, along, line.Cross, size.Height));
                    along += size.Height + spacing;
                }
            }
            // Advances by the same thickness plus spacing that Pack summed, so the lines land
            // within the measured size.
            width += line.Cross + spacing;
        }

        return finalSize;
    }

    /// <summary>
    /// A size that crosses a bound by at most half a unit still counts as fitting.
    /// </summary>
    private const double FitEpsilon = 0.5;

    /// <summary>
    ///     Hides the items of the groups named <paramref name="overflowed"/> and shows the others, shows the strip's
    ///     overflow button only while something is withheld, then publishes <see cref="WithheldGroups"/>,
    ///     <see cref="OverflowedGroups"/> and <see cref="HasOverflow"/>, skipping any that is unchanged.
    /// </summary>
    private void Apply(IReadOnlyList<string> overflowed, UIElement? overflowButton)
    {
        foreach (UIElement child in InternalChildren)
        {
            // A child collapsed from outside stays collapsed; only Hidden and Visible are set
            // here.
            if (child.Visibility == Visibility.Collapsed) continue;
            if (child == overflowButton) continue;
            var group = GetGroup(child);
            var visibility = !string.IsNullOrEmpty(group) && overflowed.Contains(group!)
                ? Visibility.Hidden
                : Visibility.Visible;
            if (child.Visibility != visibility) child.Visibility = visibility;
        }

        if (overflowButton is not null)
        {
            // Hidden rather than collapsed, so it is still measured and the fit test can weigh
            // placing it.
            var visibility = overflowed.Count > 0 ? Visibility.Visible : Visibility.Hidden;
            if (overflowButton.Visibility != visibility)
            {
                overflowButton.Visibility = visibility;
                // A hidden overflow button takes its open popup down with it.
                if (visibility == Visibility.Hidden && overflowButton is TogglePopupButton popupButton)
                    popupButton.IsPopupOpen = false;
                // A hidden combo box closes its drop-down the same way.
                if (visibility == Visibility.Hidden && overflowButton is ComboBox comboBox)
                    comboBox.IsDropDownOpen = false;
            }
        }

        // The group the overflow button stands for is not listed as withheld.
        var stripOverflow = overflowButton is null ? null : GetStandsFor(overflowButton);
        var withheld = overflowed.Where(group => stripOverflow is null
            || stripOverflow != group).ToList();
        // Each value is replaced only when its contents differ, so bindings do not receive a fresh
        // list on every measure.
        if (!WithheldGroups.SequenceEqual(withheld)) SetValue(WithheldGroupsPropertyKey, withheld);
        if (!OverflowedGroups.SequenceEqual(overflowed)) SetValue(OverflowedGroupsPropertyKey, overflowed);
        if (HasOverflow != overflowed.Count > 0) SetValue(HasOverflowPropertyKey, overflowed.Count > 0);
    }
}
