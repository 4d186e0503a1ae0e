using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
///     Wraps a <see cref="ScrollViewer" /> so its viewport ends on a scrolling-view row instead of cutting one.
///     Inside a tool pane a calculation row grows — some lengths just take more words — and the scroller keeps its height from the last measure, so the fixed viewport ends
///     partway through a row and the part below it lands outside. Wrapping turns the pane's scroll height into whole rows: each bit of extra height now brings up the next
///     row, already in full. Until the last row is reached the list ends where that row ends;
///     <see cref="EndsOnFade" /> lets it run to its natural length instead. Rows that can never fit whole are left to cut, as they do
///     anywhere, unless the figures on them are <see cref="MayCutProperty" /> and come in behind the slot's edge, in which case the pane slips between two of their
///     lines.
/// </summary>
public sealed class WholeRowsViewport : Decorator
{
	/// <summary>When <c>True</c>, a row on any panel under this element is taken whole or left out whole, instead of being cut by the slot's edge.</summary>
	public static readonly DependencyProperty IsRowProperty = DependencyProperty.RegisterAttached("IsRow", typeof(bool), typeof(WholeRowsViewport),
		new PropertyMetadata(false));

	/// <summary>
	///     The <see cref="IsRowProperty" /> allowance, for a figure that is easier to read than the words laid out beside it: it may come in behind the slot's edge, while
	///     the rest of the list stays whole rows.
	/// </summary>
	public static readonly DependencyProperty MayCutProperty = DependencyProperty.RegisterAttached("MayCut", typeof(bool), typeof(WholeRowsViewport),
		new PropertyMetadata(false));

	/// <summary>
	/// Read only when the list scrolls, so changing it shows from the next scroll on.
	/// </summary>
	public static readonly DependencyProperty FadesEdgesProperty = DependencyProperty.Register(nameof(FadesEdges), typeof(bool), typeof(WholeRowsViewport), new PropertyMetadata(true));

	/// <summary>
	///     Set, the list runs until its own end, across the viewport's edge, likely part-way through a row. Clear, the list stops where its last whole row ends.
	/// </summary>
	public static readonly DependencyProperty EndsOnFadeProperty = DependencyProperty.Register(nameof(EndsOnFade), typeof(bool), typeof(WholeRowsViewport),
		new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

	/// <summary>
	///     Whether the list's bar is seen at the height the viewport is given.
	/// </summary>
	private static readonly DependencyProperty BarShownProperty =
		DependencyProperty.Register("BarShown", typeof(Visibility), typeof(WholeRowsViewport), new PropertyMetadata(Visibility.Collapsed, static (viewport, _) => ((WholeRowsViewport)viewport).HoldTheBar()));

	/// <summary>
	/// The viewer whose wheel and scroll events are hooked; it changes only when the child becomes
	/// a different ScrollViewer.
	/// </summary>
	private ScrollViewer? _wheeled;

	/// <summary>Whether the list's bar was left on Auto, so this viewport decides when it is shown.</summary>
	private bool _decidesTheBar;

	/// <summary>Whether the pinned bar has already been handed back to Auto for the current room.</summary>
	private bool _barLetGo;

	/// <summary>Measures of one layout pass, bounded so two ends can't be chased round forever if a resume turns out not to hold.</summary>
	private const int SnapsInOneLayoutPass = 8;

	/// <summary>
	/// Zero means no LayoutUpdated handler is attached.
	/// </summary>
	private int _snaps;

	/// <summary>
	/// Height of each faded band. A list 32 or less high gets no fade at all.
	/// </summary>
	private const double FadeEdge = 16;

	/// <summary>What one line of the wheel scrolls, before <see cref="SystemParameters.WheelScrollLines" />.</summary>
	private const double WheelLine = 16;

	/// <summary>
	/// NaN means the last measure applied no snap.
	/// </summary>
	private double _snapped = double.NaN;
	/// <summary>
	/// Infinite until the first measure, so Snapped returns NaN before then.
	/// </summary>
	private double _available = double.PositiveInfinity;

	/// <summary>The size last measured the list under, to spot the pane's size changing.</summary>
	private Size _room = new(double.NaN, double.NaN);

	public WholeRowsViewport()
		=> IsVisibleChanged += (_, _) =>
		{
			// shown again, the snapped height is checked once layout has loaded
			if (IsVisible)
				Dispatcher.BeginInvoke(Resnap, DispatcherPriority.Loaded);
		};

	public bool FadesEdges
	{
		get => (bool)GetValue(FadesEdgesProperty);
		set => SetValue(FadesEdgesProperty, value);
	}

	public bool EndsOnFade
	{
		get => (bool)GetValue(EndsOnFadeProperty);
		set => SetValue(EndsOnFadeProperty, value);
	}

	public static bool GetIsRow(DependencyObject element) => (bool)element.GetValue(IsRowProperty);
	public static void SetIsRow(DependencyObject element, bool value) => element.SetValue(IsRowProperty, value);

	public static bool GetMayCut(DependencyObject element) => (bool)element.GetValue(MayCutProperty);
	public static void SetMayCut(DependencyObject element, bool value) => element.SetValue(MayCutProperty, value);

	protected override Size MeasureOverride(Size constraint)
	{
		if (Child is not ScrollViewer list)
			return base.MeasureOverride(constraint);

		// Hooked first, so the bar setting is known before the room check below.
		Wheel(list);
		// Kept because arrange and Resnap see only the slot, not the constraint.
		_available = constraint.Height;

		// a new room lets the bar decide again under Auto;
		// every change of size passes back through here
		if (_decidesTheBar && !SameRoom(constraint, _room))
		{
			_room = constraint;
			_barLetGo = false;
			list.SetCurrentValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
		}

		// Measured at the full constraint first, so the content's desired height is current when
		// Snapped compares it with the room.
		list.Measure(constraint);
		var desired = list.DesiredSize;

		// to end on the cut row the list is also measured at the height it rests at;
		// to the end of the list, there's nothing to rest
		_snapped = EndsOnFade ? double.NaN : Snapped(list, _available);
		if (double.IsNaN(_snapped))
			return desired;

		// The last measure decides the viewport and extent. Example: 300 available, rows ending at
		// 95, 190, 290 and 390 give 290, and the size returned is the smaller of the desired
		// height and 290.
		list.Measure(new Size(constraint.Width, _snapped));
		return new Size(desired.Width, Math.Min(desired.Height, _snapped));
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		if (Child is not ScrollViewer list)
			return base.ArrangeOverride(arrangeSize);

		// Arranged at the full slot first, so row positions are current before Snapped reads them.
		list.Arrange(new Rect(arrangeSize));

		// the viewport can only be given what the slot has, so the extra height can't be taken here — the list is trimmed to end on its last whole row
		var snapped = EndsOnFade
			? double.NaN
			: Snapped(list, Math.Max(arrangeSize.Height, _available));

		// Trimmed only when more than half a pixel shorter; otherwise the full-slot arrange
		// stands.
		if (!double.IsNaN(snapped) && snapped < arrangeSize.Height - 0.5)
			list.Arrange(new Rect(0, 0, arrangeSize.Width, snapped));

		// the height found here differs from the one measured, so it's measured again, a bounded number of times per layout pass
		if (!SameHeight(snapped, _snapped)
			&& MaySnapAgain())
			InvalidateMeasure();

		// returning the slot, not the trimmed size, keeps what's laid out beneath it placed as it would at the pane's height
		return arrangeSize;
	}

	/// <summary>Counts the re-measures within one layout pass; the count is reset once layout has settled.</summary>
	private bool MaySnapAgain()
	{
		// Attached on the first re-measure of a pass; OnLaidOut detaches it and starts the count
		// again.
		if (_snaps == 0)
			this.LayoutUpdated += OnLaidOut;

		// The ninth request in one pass is refused, leaving the height the last measure gave.
		return ++_snaps <= SnapsInOneLayoutPass;
	}

	private void OnLaidOut(object? sender, EventArgs e)
	{
		LayoutUpdated -= OnLaidOut;
		_snaps = 0;
	}

	/// <summary>
	///     Once the bar has shown under Auto, it is pinned visible, so the list keeps its width while its height snaps.
	/// </summary>
	private void HoldTheBar()
	{
		// Pins only from Auto. After one let-go, a bar that shows again stays pinned until the
		// room changes.
		if (_decidesTheBar && _wheeled is { ComputedVerticalScrollBarVisibility: Visibility.Visible, VerticalScrollBarVisibility: ScrollBarVisibility.Auto })
			_wheeled.SetCurrentValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
	}

	/// <summary>
	///     Hands a pinned bar back to Auto once the whole list fits, and then leaves it alone until the room changes.
	/// </summary>
	private void LetTheBarGoOnce(ScrollViewer viewer)
	{
		// Counts as fitting when the extent is within half a pixel of the viewport.
		if (!_decidesTheBar || _barLetGo || viewer.VerticalScrollBarVisibility != ScrollBarVisibility.Visible || viewer.ExtentHeight > viewer.ViewportHeight + 0.5)
			return;

		_barLetGo = true;
		viewer.SetCurrentValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
	}

	private static bool SameRoom(Size a, Size b) => SameLength(a.Width, b.Width) && SameLength(a.Height, b.Height);
	/// <summary>
	/// Equals makes NaN match NaN and infinity match infinity, where the subtraction would give
	/// NaN. The NaN first room therefore never matches.
	/// </summary>
	private static bool SameLength(double a, double b) => a.Equals(b) || Math.Abs(a - b) < 0.5;

	/// <summary>Within half a pixel; no height matches only no height.</summary>
	private static bool SameHeight(double a, double b)
		=> double.IsNaN(a)
			? double.IsNaN(b)
			: !double.IsNaN(b) && Math.Abs(a - b) < 0.5;

	/// <summary>
	///     The height that ends the list on a wholly presented row, where the list can't be presented in full — where the last wholly presented row ends at or before the
	///     available height.
	/// </summary>
	private static double Snapped(ScrollViewer viewer, double available)
	{
		// With unbounded height, as under an auto row, there is nothing to snap to.
		if (double.IsInfinity(available) || viewer.Content is not FrameworkElement content)
			return double.NaN;

		// before the content has been measured, its arranged height stands in
		var natural = content.DesiredSize.Height > 0 ? content.DesiredSize.Height : content.ActualHeight;
		if (natural <= available + 0.5)
			return double.NaN;

		// Bottom of the lowest row ending within the room, with half a pixel's slack. Bottoms of
		// 95.2, 190.4, 299.8 and 390 against 300 give 299.8, rounded up to 300.
		var cut = 0.0;
		var foundARow = false;

		foreach (var row in Rows(content))
		{
			foundARow = true;
			// Taken relative to the content, so the result does not depend on the scroll offset.
			var bottom = row.TransformToAncestor(content)
				.Transform(new Point(0, row.ActualHeight))
				.Y;

			if (bottom <= available + 0.5 && bottom > cut)
				cut = bottom;
		}

		// a figure that may be cut and spans the edge lets the list rest between two of its lines instead of before it
		foreach (var figure in Marked(content, MayCutProperty).Where(figure => Spans(figure, content, available)))
			cut = Math.Max(cut, BetweenLines(figure, content, available));

		// no rows found, or none ending within the room — nothing to end on
		return foundARow && cut > 0
			? Math.Ceiling(cut)
			: double.NaN;
	}

	/// <summary>
	///     The lowest place within the available height, at or below the figure's top, where a cut falls clear of every one of the figure's lines.
	/// </summary>
	private static double BetweenLines(FrameworkElement figure, FrameworkElement content, double available)
	{
		// Shapes, such as drawn rules, and zero-height leaves are not lines a cut must avoid.
		var lines = Leaves(figure)
			.Where(static leaf => leaf is not Shape)
			.Select(leaf => leaf.TransformToAncestor(content).TransformBounds(new Rect(0, 0, leaf.ActualWidth, leaf.ActualHeight)))
			.Where(static bounds => bounds.Height > 0)
			.ToList();

		// Nothing above the figure's top is a candidate, so the cut never moves back before it.
		var top = figure.TransformToAncestor(content)
			.Transform(new Point(0, 0))
			.Y;

		// a candidate is a line's edge, or the available height, that no line runs across
		return new[]
			{
				lines.SelectMany(static line => (IEnumerable<double>)[line.Top, line.Bottom])
					.Append(available)
					.Where(cut => cut >= top && cut <= available + 0.5 && !lines.Any(line => line.Top < cut - 0.5 && line.Bottom > cut + 0.5))
			}.SelectMany(static cut => cut)
			.DefaultIfEmpty(top)
			.Max();
	}

	/// <summary>The text-bearing leaves, whatever the caption structure one level down happens to be.</summary>
	private static IEnumerable<FrameworkElement> Leaves(DependencyObject parent)
	{
		for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
		{
			// A hidden or packed-away child is skipped together with its subtree.
			if (VisualTreeHelper.GetChild(parent, i) is not FrameworkElement element || !element.IsVisible || IsArrangedAway(element))
				continue;

			// A TextBlock counts as one line, whatever it holds.
			if (element is TextBlock)
				yield return element;
			else if (VisualTreeHelper.GetChildrenCount(element) > 0)
				foreach (var leaf in Leaves(element))
					yield return leaf;
			else if (element is not (Panel or Decorator or ContentPresenter))
				yield return element;
		}
	}

	/// <summary>
	///     Packed away rather than visible — given no room in its layout slot — and so never part of where a cut may rest.
	/// </summary>
	private static bool IsArrangedAway(FrameworkElement element)
	{
		var slot = LayoutInformation.GetLayoutSlot(element);

		return slot.Width == 0 || slot.Height == 0;
	}

	private void Wheel(ScrollViewer viewer)
	{
		// The bar setting is read only when a viewer is first hooked. Read again later, it would
		// see the Visible this class pins and stop managing the bar.
		if (ReferenceEquals(_wheeled, viewer))
			return;

		// The previous viewer's handlers come off, so it no longer steps or fades.
		if (_wheeled is not null)
		{
			_wheeled.PreviewMouseWheel -= OnWheel;
			_wheeled.ScrollChanged -= OnScrolled;
		}

		_wheeled = viewer;
		viewer.PreviewMouseWheel += OnWheel;
		viewer.ScrollChanged += OnScrolled;

		// only a list whose bar is on Auto has its bar managed here
		_decidesTheBar = viewer.VerticalScrollBarVisibility == ScrollBarVisibility.Auto;
		// A reset room makes the next measure count as new and put the bar back on Auto.
		_room = new Size(double.NaN, double.NaN);

		if (_decidesTheBar)
			SetBinding(BarShownProperty, new Binding(nameof(ScrollViewer.ComputedVerticalScrollBarVisibility)) { Source = viewer });
		else
			BindingOperations.ClearBinding(this, BarShownProperty);
	}

	private void OnScrolled(object sender, ScrollChangedEventArgs e)
	{
		if (sender is not ScrollViewer viewer)
			return;

		if (FadesEdges)
			Fade(viewer);

		// A change of offset alone leaves every row where it was, so the snap holds.
		if (e.ExtentHeightChange == 0)
			return;

		// a changed extent may let a pinned bar go again, and may move where the last whole row ends
		LetTheBarGoOnce(viewer);
		Resnap();
	}

	/// <summary>Measures the gap to the last row again, now the list's extent is what it really is.</summary>
	private void Resnap()
	{
		// Skipped while hidden; the visibility handler catches up once shown.
		if (IsVisible && Child is ScrollViewer list
			&& !EndsOnFade
			&& !SameHeight(Snapped(list, _available), _snapped))
			InvalidateMeasure();
	}

	/// <summary>Fades the top and bottom edges of the list where there is more to scroll to beyond them.</summary>
	private static void Fade(ScrollViewer viewer)
	{
		var height = viewer.ActualHeight;
		var moreAbove = viewer.VerticalOffset > 0.5;
		var moreBelow = viewer.VerticalOffset < viewer.ScrollableHeight - 0.5;

		if (height <= 2 * FadeEdge || !(moreAbove | moreBelow))
		{
			viewer.OpacityMask = null;
			return;
		}

		// Example: at a height of 200, the bands run from 0 to 0.08 and from 0.92 to 1.
		var edge = FadeEdge / height;
		var mask = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
		mask.GradientStops.Add(new GradientStop(moreAbove ? Colors.Transparent : Colors.Black, 0));
		mask.GradientStops.Add(new GradientStop(Colors.Black, edge));
		mask.GradientStops.Add(new GradientStop(Colors.Black, 1 - edge));
		mask.GradientStops.Add(new GradientStop(moreBelow ? Colors.Transparent : Colors.Black, 1));
		// Frozen, because a new mask is made for every scroll.
		mask.Freeze();

		viewer.OpacityMask = mask;
	}

	/// <summary>
	///     Where to scroll to next: to the farthest row top within a step of the scroll on the side it's heading, or to the next row, when there
	///     is none close enough — a gap too wide for one step to cross in one go isn't passed over.
	/// </summary>
	private static void OnWheel(object sender, MouseWheelEventArgs e)
	{
		// Left unhandled, the default scroll applies over a popup or when there's nothing to
		// scroll.
		if (sender is not ScrollViewer viewer || viewer.Content is not FrameworkElement content || viewer.ScrollableHeight <= 0 || !IsDrawnInside(viewer, e.OriginalSource as DependencyObject))

			return;

		var offset = viewer.VerticalOffset;

		// to the floored grid the bar scrolls a list that can't fit in whole-pixel amounts, which is what the drawn positions sit on — measuring them and scrolling on raw extents land up to a pixel
		// short of a row on a display scaled to more than 100%

		var tops = Rows(content)
			.Select(row => Math.Floor(row.TransformToAncestor(content)
				.Transform(new Point(0, 0))
				.Y))
			.Distinct()
			.Order()
			.ToList();

		if (tops.Count == 0)
			return;

		var step = WheelStep(viewer, e.Delta);

		// Tops are ascending. Example: offset 100, a 48 step and tops 0, 40, 70, 130, 160 and 300
		// move down to 130 and up to 70. Casting to double? makes an empty match null, not 0.
		var next = e.Delta >= 0
			? tops.Where(top => top < offset - 0.5 && top >= offset - step - 0.5).Cast<double?>().FirstOrDefault()
			  ?? tops.Where(top => top < offset - 0.5).Cast<double?>().LastOrDefault() ?? 0d
			: tops.Where(top => top > offset + 0.5 && top <= offset + step + 0.5).Cast<double?>().LastOrDefault()
			  ?? tops.Where(top => top > offset + 0.5).Cast<double?>().FirstOrDefault() ?? viewer.ScrollableHeight;

		// A row top past the end scrolls only to the end.
		viewer.ScrollToVerticalOffset(Math.Clamp(next, 0, viewer.ScrollableHeight));
		e.Handled = true;
	}

	private static double WheelStep(ScrollViewer viewer, int delta)
	{
		// 120 is one notch; high-resolution wheels send fractions. One notch at 3 lines gives 48.
		var notches = Math.Abs(delta) / 120d;

		// a user setting of SystemParameters.WheelScrollLines reports -1, and one WHEEL_DELTA then scrolls a viewport
		return SystemParameters.WheelScrollLines >= 0
			? notches * SystemParameters.WheelScrollLines * WheelLine
			: notches * viewer.ViewportHeight;
	}

	/// <summary>
	///     True where the wheel is over the list's own visual tree, rather than over a popup opened from within it.
	/// </summary>
	internal static bool IsDrawnInside(ScrollViewer viewer, DependencyObject? wheeledOver)
	{
		foreach (var ancestor in wheeledOver.SelfAndAncestors())
		{
			if (ReferenceEquals(ancestor, viewer))
				return true;

			// A Popup reached before the viewer means the wheel is over popup content.
			if (ancestor is Popup)
				return false;
		}

		return false;
	}

	/// <summary>Whether a figure's slot runs across the given height.</summary>
	private static bool Spans(FrameworkElement figure, FrameworkElement content, double y)
	{
		var top = figure.TransformToAncestor(content).Transform(new Point(0, 0)).Y;

		// Strict on both sides, so a figure that ends exactly at the height doesn't span it.
		return top < y && top + figure.ActualHeight > y;
	}

	/// <summary>The scrolling-view rows under a parent, whatever panels the layout puts between them.</summary>
	internal static IEnumerable<FrameworkElement> Rows(DependencyObject parent) => Marked(parent, IsRowProperty);

	/// <summary>
	///     The visible elements under a parent that carry the given mark, including those nested inside other marked ones; hidden subtrees aren't searched.
	/// </summary>
	private static IEnumerable<FrameworkElement> Marked(DependencyObject parent, DependencyProperty mark)
	{
		for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
		{
			var child = VisualTreeHelper.GetChild(parent, i);

			// A marked element is still searched inside for nested marks.
			if (child is FrameworkElement element && element.IsVisible && (bool)element.GetValue(mark))
				yield return element;

			// Only UIElements can be hidden; any other child is always searched.
			if (child is not UIElement u || u.IsVisible)

				foreach (var row in Marked(child, mark))
					yield return row;
		}
	}
}
