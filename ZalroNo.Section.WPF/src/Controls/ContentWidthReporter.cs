using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Reports the widths of the content it carries — what a page hosting the wrapper sizes to.
///
/// It measures its child at the offered size (the result it returns), again at a wide preference probe,
/// and again unbounded, and reports the probe width as <see cref="PreferredWidth"/> and the unbounded width
/// as <see cref="MinimumWidth"/>. When the unbounded width does not fit inside the offer, the first measure is
/// re-run so the arrange that follows seats the child at the offered width.
/// </summary>
public class ContentWidthReporter : Decorator {
	/// <summary>
	/// A large finite width, kept apart from the unbounded measure that sets MinimumWidth.
	/// </summary>
	private const double PreferenceProbeWidth = 1e6;

	public static readonly DependencyProperty MinimumWidthProperty =
		DependencyProperty.Register(
			nameof(MinimumWidth),
			typeof(double),
			typeof(ContentWidthReporter),
			new FrameworkPropertyMetadata(
				0d,
				OnReportedWidthChanged));

	public static readonly RoutedEvent WidthReportChangedEvent =
		EventManager.RegisterRoutedEvent(
			nameof(WidthReportChanged),
			RoutingStrategy.Bubble,
			typeof(RoutedEventHandler),
			typeof(ContentWidthReporter));

	public static readonly DependencyProperty PreferredWidthProperty =
		DependencyProperty.Register(
			nameof(PreferredWidth),
			typeof(double),
			typeof(ContentWidthReporter),
			new FrameworkPropertyMetadata(
				0d,
				OnReportedWidthChanged));

	/// <summary>
	/// Read on the hosted ContentControl's Content, not on the child itself.
	/// </summary>
	public static readonly DependencyProperty StatesItsWidthProperty =
		DependencyProperty.RegisterAttached(
			"StatesItsWidth",
			typeof(bool),
			typeof(ContentWidthReporter),
			new FrameworkPropertyMetadata(false));

	public static bool GetStatesItsWidth(DependencyObject page) {
		ArgumentNullException.ThrowIfNull(page);
		return (bool)page.GetValue(StatesItsWidthProperty);
	}

	public static void SetStatesItsWidth(DependencyObject page, bool value) {
		ArgumentNullException.ThrowIfNull(page);
		page.SetValue(StatesItsWidthProperty, value);
	}

	/// <summary>Whether the hosted document says that its own width is what it asks for.</summary>
	public bool PageStatesItsWidth =>
		Child is ContentControl { Content: DependencyObject content } && GetStatesItsWidth(content);

	public double MinimumWidth {
		get => (double)GetValue(MinimumWidthProperty);
		// Private setters: only MeasureOverride writes the reported widths. Neither is registered
		// to affect layout, so writing them during measure does not re-invalidate it.
		private set => SetValue(MinimumWidthProperty, value);
	}

	public double PreferredWidth {
		get => (double)GetValue(PreferredWidthProperty);
		private set => SetValue(PreferredWidthProperty, value);
	}

	/// <summary>
	/// Raised, one dispatcher pass later, when <see cref="MinimumWidth"/> or <see cref="PreferredWidth"/> changes.
	/// </summary>
	public event RoutedEventHandler WidthReportChanged {
		add => AddHandler(WidthReportChangedEvent, value);
		remove => RemoveHandler(WidthReportChangedEvent, value);
	}

	protected override Size MeasureOverride(Size constraint) {
		UIElement? child = Child;
		if (child is null) {
			// With no child, both widths report 0 and the wrapper asks for no space.
			MinimumWidth = 0;
			PreferredWidth = 0;
			return default;
		}

		// The measure at the offered size carries the vertical result this method returns.
		child.Measure(constraint);
		// Captured now, because the probe measures below overwrite the child's DesiredSize.
		Size vertical = child.DesiredSize;

		// Two probes off the vertical result — the child's preferred width, then its unbounded width.
		double preferred;
		using (WidthProbe.Preference()) {
			child.Measure(new Size(PreferenceProbeWidth, constraint.Height));
		}
		preferred = child.DesiredSize.Width;

		child.Measure(new Size(double.PositiveInfinity, constraint.Height));
		double desired = child.DesiredSize.Width;
		// An infinite or NaN unbounded width keeps the last reported MinimumWidth.
		if (!double.IsNaN(desired) && !double.IsInfinity(desired)) {
			MinimumWidth = desired;
		}
		// A child that fits keeps its unbounded measure; with an offer of 400 and an unbounded
		// width of 520, the child is re-measured at the offer.
		if (!(desired < constraint.Width)) {
			// Restore the measure at the offered size so the arrange that follows seats the child at the
			// offered width.
			child.Measure(constraint);
		}

		// The width the host grants when there is room — the clamp keeps `PreferredWidth >= MinimumWidth`.
		if (!double.IsNaN(preferred) && !double.IsInfinity(preferred)) {
			// A preferred 300 against a minimum 450 reports 450.
			PreferredWidth = Math.Max(preferred, MinimumWidth);
		}
		// The first measure's size is returned whatever the probes found.
		return vertical;
	}

	private static void OnReportedWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		// The values change inside a measure pass; deferring one dispatcher pass delivers the event after
		// layout settles, and a newer value simply re-fires the callback.
		ContentWidthReporter reporter = (ContentWidthReporter)d;
		// Each changed property posts its own raise, so a measure that changes both widths
		// delivers two events.
		reporter.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => {
			reporter.RaiseEvent(new RoutedEventArgs(WidthReportChangedEvent, reporter));
		}));
	}
}
