using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;
using ZalroNo.UI.Visualization;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Drawing;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.Motion;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// Decides where a design chart's point labels are drawn, each frame, once every series has been
/// measured.
///
/// <para>
/// Where each point's value is written is otherwise left to <c>DataLabelsPaint.GetPosition</c>,
/// which puts it at the point's own screen position regardless of what else is drawn there.
/// </para>
/// </summary>
/// <remarks>
/// <para>
/// A value is a number rather than a name, so a site may move off its anchor and nothing of
/// substance is lost. Labels are moved rather than dropped; only a label lying under the card is
/// hidden, and it is shown again once the card has cleared it.
/// </para>
/// </remarks>
internal static class ChartLabelDeclutter
{
	/// <summary>
	/// A moved label's centre stays within this many pixels of where the paint put it.
	/// </summary>
	private const double MaxDriftPx = 28d;

	/// <summary>
	/// Weak keys, so a collector lives only as long as its chart and never keeps the chart alive.
	/// </summary>
	private static readonly ConditionalWeakTable<IChartView, Collector> Collectors = new();

	/// <summary>The line series registered through <see cref="ObstructContour"/>.</summary>
	private static readonly ConditionalWeakTable<ISeries, object> Contours = new();

	/// <summary>One design view's worth of what has been measured, kept until its resolve.</summary>
	private sealed class Collector
	{
		/// <summary>
		/// Sites and Labels are appended together, so index i names the same point in both. Resolve
		/// depends on that pairing.
		/// </summary>
		public List<ChartLabelSite> Sites { get; } = new();
		public List<BaseLabelGeometry> Labels { get; } = new();
		public List<Rect> Obstacles { get; } = new();

		/// <summary>The rectangle the chart keeps clear of, as last set by <see cref="KeepClearOf"/>.</summary>
		public Rect Card { get; set; } = Rect.Empty;

		/// <summary>
		/// True only between Measuring and UpdateStarted. Points measured outside that window are
		/// ignored.
		/// </summary>
		public bool IsCollecting { get; set; }

		/// <summary>Labels currently faded out because they lie under the card.</summary>
		public HashSet<BaseLabelGeometry> HiddenUnderCard { get; } = new();
	}

	/// <summary>
	/// Stands every point's value away from every obstacle the chart is taking responsibility for.
	/// </summary>
	public static IDisposable Attach(params IChartView[] charts) =>
		new CompositeDisposable(charts.Select(AttachOne));

	private static IDisposable AttachOne(IChartView chart)
	{
		// Attaching the same chart twice shares one collector.
		var collector = Collectors.GetOrCreateValue(chart);

		// `Measuring` opens a frame before the series are measured, and `UpdateStarted` closes it
		// once every series is measured, so the resolve runs once per frame.
		ChartEventHandler onMeasuring = _ =>
		{
			collector.Sites.Clear();
			collector.Labels.Clear();
			collector.Obstacles.Clear();
			collector.IsCollecting = true;
		};

		ChartEventHandler onUpdateStarted = view =>
		{
			collector.IsCollecting = false;
			Resolve(view, collector);
		};

		chart.Measuring += onMeasuring;
		chart.UpdateStarted += onUpdateStarted;

		return Disposable.Create(() =>
		{
			chart.Measuring -= onMeasuring;
			chart.UpdateStarted -= onUpdateStarted;
			collector.IsCollecting = false;
			collector.Sites.Clear();
			collector.Labels.Clear();
			collector.Obstacles.Clear();
			collector.Card = Rect.Empty;
			// An empty set shows again every label the card had hidden, so detaching leaves none
			// faded out.
			ShowAgain(collector, new HashSet<BaseLabelGeometry>());
		});
	}

	/// <summary>
	/// Declares the rectangle the chart must keep clear of from now on.
	///
	/// <para>
	/// Stored and acted on at the next resolve rather than now, since the resolve runs once every
	/// series has been measured.
	/// </para>
	/// </summary>
	public static void KeepClearOf(IChartView chart, Rect card)
	{
		// Ignored for a chart never attached. An unchanged card forces no extra redraw.
		if (!Collectors.TryGetValue(chart, out var collector) || collector.Card == card) return;
		collector.Card = card;

		// Marked for update so the declutter pass runs against the new card on the next frame.
		chart.CoreChart.Update(new ChartUpdateParams { IsAutomaticUpdate = false, Throttling = false });
	}

	/// <summary>
	/// Registers one series' value labels with the chart's declutter pass.
	///
	/// <para>
	/// Each point's own current position is captured at <c>PointMeasured</c> as where it would
	/// have been drawn, and the resolve moves it if a collision demands.
	/// </para>
	///
	/// <para>
	/// Transitions on the label's position are completed first, so the position read is the one
	/// the label is heading for rather than one in flight.
	/// </para>
	/// </summary>
	// Class constraints mirror the base `ChartPoint<TModel, TVisual, TLabel>` so C# resolves the overload.
	public static void Track<TModel, TVisual, TLabel>(
		Series<TModel, TVisual, TLabel> series,
		LabelMobility mobility,
		int priority,
		ChartLabelRole role = ChartLabelRole.Free)
			where TVisual : DrawnGeometry, new()
			where TLabel : BaseLabelGeometry, new() =>
		series.PointMeasured += point =>
		{
			var label = point.Label;
			// A label with no text is not a site and is neither moved nor hidden.
			if (label is null || string.IsNullOrEmpty(label.Text)) return;

			// Collected only inside a measure pass, so nothing accumulates between resolves.
			if (!Collectors.TryGetValue(point.Context.Chart, out var collector) || !collector.IsCollecting) return;

			label.CompleteTransition(nameof(BaseLabelGeometry.X), nameof(BaseLabelGeometry.Y));
			var size = label.Measure();
			// The label's X and Y are its centre. A 40×12 label at (100, 50) gives the rectangle
			// (80, 44, 40, 12).
			var desired = new Rect(
				label.X - size.Width / 2d, label.Y - size.Height / 2d,
				size.Width, size.Height);
			// Only a rectangular hover area gives a marker. Any other leaves it empty.
			var marker = point.Context.HoverArea is RectangleHoverArea ha
				? new Rect(ha.X, ha.Y, ha.Width, ha.Height)
				: Rect.Empty;
			collector.Sites.Add(new ChartLabelSite(
				$"{series.Name}#{point.Index}#{collector.Sites.Count}", desired, marker, mobility, priority, MaxDriftPx, role));
			collector.Labels.Add(label);
		};

	/// <summary>
	/// Registers a series' own geometry as immovable, with its hit area in the chart's drawn-margin
	/// pixels (the space <see cref="Collector.Card"/> is in). Per point rather than one bounds,
	/// since a line's bounds span everything the user has added.
	/// </summary>
	public static void Obstruct<TModel, TVisual, TLabel>(Series<TModel, TVisual, TLabel> series)
		where TVisual : DrawnGeometry, new()
		where TLabel : BaseLabelGeometry, new() =>
		series.PointMeasured += point =>
		{
			// Points whose hover area is not rectangular add no obstacle.
			if (point.Context.HoverArea is not RectangleHoverArea ha) return;
			if (!Collectors.TryGetValue(point.Context.Chart, out var collector) || !collector.IsCollecting) return;
			collector.Obstacles.Add(new Rect(ha.X, ha.Y, ha.Width, ha.Height));
		};

	/// <summary>
	/// Registers a line series as a solid wall, by its curve rather than its bounds.
	/// </summary>
	public static void ObstructContour(LineSeries<ObservablePoint> series) =>
		Contours.AddOrUpdate(series, Contours);

	/// <summary>
	/// One chart's contour series as drawn-margin point runs, split wherever a point is missing
	/// or has no value.
	/// </summary>
	private static List<IReadOnlyList<Point>> DrawnContours(IChartView view)
	{
		var runs = new List<IReadOnlyList<Point>>();
		if (view is not ICartesianChartView chart) return runs;
		foreach (var series in chart.Series.OfType<LineSeries<ObservablePoint>>())
		{
			// Only visible series registered through ObstructContour count.
			if (!series.IsVisible || !Contours.TryGetValue(series, out _)) continue;

			if (series.Values is not { } values) continue;
			var run = new List<Point>();
			foreach (var p in values)
			{
				// A point missing X or Y ends the current run, so the curve is never bridged
				// across a gap.
				if (p is { X: { } x, Y: { } y })
				{
					// Axis indices 0, 0: scaled against the first X and first Y axis.
					var at = chart.ScaleDataToPixels(new LvcPointD(x, y), 0, 0);
					run.Add(new Point(at.X, at.Y));
				}
				else
				{
					// A run of one point has no segment and is dropped.
					if (run.Count > 1) runs.Add(run);
					run = new();
				}
			}
			if (run.Count > 1) runs.Add(run);
		}
		return runs;
	}

	/// <summary>
	/// Runs once per drawn frame: hides labels under the card, shows again those the card has
	/// cleared, and moves the rest wherever the layout asks.
	/// </summary>
	private static void Resolve(IChartView view, Collector collector)
	{
		// The index into Sites relies on its pairing with Labels.
		var underCard = collector.Labels
			.Where((_, i) => ChartLabelLayout.IsUnderCard(collector.Sites[i], collector.Card))
			.ToHashSet();
		// Runs before hiding, so a label still under the card stays hidden rather than flickering
		// back.
		ShowAgain(collector, underCard);

		foreach (var label in underCard)
		{
			label.Opacity = 0;
			// Completed at once, so the label vanishes rather than fading.
			label.CompleteTransition(nameof(BaseLabelGeometry.Opacity));
			collector.HiddenUnderCard.Add(label);
		}
		// Checked after the card pass, so an empty frame still shows again every hidden label.
		if (collector.Sites.Count == 0) return;

		var origin = view.CoreChart.DrawMarginLocation;
		var tray = view.CoreChart.DrawMarginSize;
		var canvas = new Rect(origin.X, origin.Y, tray.Width, tray.Height);

		// Contours are scaled only when some site is DesignForce.
		var contours = collector.Sites.Any(s => s.Role == ChartLabelRole.DesignForce)
			? DrawnContours(view)
			: new List<IReadOnlyList<Point>>();

		var moveBy = ChartLabelLayout.Solve(collector.Sites, collector.Obstacles, contours, canvas, collector.Card);
		if (moveBy.Count == 0) return;

		for (var i = 0; i < collector.Sites.Count; i++)
		{
			var site = collector.Sites[i];
			// Only sites the layout moved have an entry. The others keep the paint's position.
			if (!moveBy.TryGetValue(site.Id, out var delta)) continue;
			var label = collector.Labels[i];
			// Desired (80, 44, 40, 12) moved by (0, -15) puts the centre at (100, 35).
			var desired = site.Desired;

			// Absolute centre of the moved rectangle.
			(label.X, label.Y) = (
				(float)(desired.X + delta.X + desired.Width / 2d),
				(float)(desired.Y + delta.Y + desired.Height / 2d));
			// Snaps to the new position rather than animating from the paint's.
			label.CompleteTransition(nameof(BaseLabelGeometry.X), nameof(BaseLabelGeometry.Y));
		}
	}

	/// <summary>Shows again any hidden label that is no longer under the card.</summary>
	private static void ShowAgain(Collector collector, HashSet<BaseLabelGeometry> stillUnderCard)
	{
		foreach (var label in collector.HiddenUnderCard.Where(l => !stillUnderCard.Contains(l)).ToList())
		{
			label.Opacity = 1;
			label.CompleteTransition(nameof(BaseLabelGeometry.Opacity));
			collector.HiddenUnderCard.Remove(label);
		}
	}
}
