using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Charts;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Theming;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView.WPF;
using ReactiveUI;
using Splat;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

public partial class MemberDrawingView
{
    // The four diagrams, in chart order, each with its hit-test layer, its spec and its reading.
    private readonly HoverTarget[] _hovers;
    private readonly HoverCardPresenter _card;
    private CartesianChart? _marked;
    private Point _pointer;

    // The load popup is centred on the window as if it were this high, and keeps at least the
    // margin from the window's top.
    private const double LoadPopupReach_px = 560;
    private const double LoadPopupMargin_px = 24;

    // A diagram's least plot height while the deflection diagram is not drawn.
    private const double PlotFloor = 88;

    // The gap between the selected block and the cut-block popup.
    private const double PopupGap = 4;

    // While the deflection diagram is drawn, a diagram's least plot height per unit of its room
    // weight; a host grows at most by this much.
    private const double ThirdsFloor = 64;
    private const double PlotGrowsAtMost = 72;

    // A two-sided diagram takes half again the room; a side counts once its extremum reaches 20%
    // of the other side's.
    private const double TwoSidedWeight = 1.5;
    private const double TwoSidedShare = 0.2;

    // The reading's snap tolerance, in pixels along the axis.
    private const double EventSnap = 3;

    // Serial, because a new data context or a reload replaces every subscription at once; unloading
    // drops them.
    private readonly SerialDisposable _charts = new();

    public MemberDrawingView()
    {
        InitializeComponent();

        _hovers =
        [
            new HoverTarget(MomentChart, MomentHover, drawing => drawing.MomentChart,
                (hover, x_m, snap_m) => hover.MomentAt(x_m, snap_m)),
            new HoverTarget(ShearChart, ShearHover, drawing => drawing.ShearChart,
                (hover, x_m, snap_m) => hover.ShearAt(x_m, snap_m)),
            new HoverTarget(AxialChart, AxialHover, drawing => drawing.AxialChart,
                (hover, x_m, snap_m) => hover.AxialAt(x_m, snap_m)),
            new HoverTarget(DeflectionChart, DeflectionHover, drawing => drawing.DeflectionChart,
                (hover, x_m, snap_m) => hover.DeflectionAt(x_m, snap_m)),
        ];

        _card = new HoverCardPresenter(HoverCard, ClearMarks);
        HoverCard.SizeChanged += (_, _) =>
        {
            // The card's size changes with its rows, so it is placed again at the last pointer
            // position; a hidden card is left alone.
            if (!_card.IsShown)
            {
                return;
            }
            HoverCardPlacement.Place(HoverCard.Transform, HoverCard, CursorOverlay, _pointer);
            CursorOverlay.InvalidateVisual();
        };

        // A drag along a chart picks on every chart it crosses, so each layer picks while the
        // button is down rather than capturing the pointer.
        foreach (var hover in _hovers)
        {
            hover.Layer.MouseMove += (_, e) =>
            {
                // The reading is shown before any pick, so a drag both reads and picks on each
                // move.
                ShowReadout(hover, e.GetPosition(hover.Chart));
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    PickOnChart(hover, e.GetPosition(hover.Chart));
                }
            };
            hover.Layer.MouseLeftButtonDown += (_, e) => PickOnChart(hover, e.GetPosition(hover.Chart));
            hover.Layer.MouseLeave += (_, _) => HideCard();
        }

        EtaChart.MouseMove += (_, e) => ShowEtaReadout(e.GetPosition(EtaChart));
        EtaChart.MouseLeave += (_, _) => HideCard();

        foreach (var chart in new[] { MomentChart, ShearChart, AxialChart, DeflectionChart })
        {
            chart.DrawMargin = MemberAxis.ChartMargin(6, 8);
        }

        CursorOverlay.Strip = Elevation;
        CursorOverlay.Plots = [EtaChart, MomentChart, ShearChart, AxialChart, DeflectionChart];
        CursorOverlay.Labels = ElevationPanel;
        CursorOverlay.Boxes = [HoverCard];
        CursorOverlay.PlotLabels = chart =>
            DataContext is MemberTabViewModel { Drawing: { } drawing }
                ? ChartSpecPresenter.ExtremeLabels(chart, _hovers.Single(hover => hover.Chart == chart).Spec(drawing))
                : ImmutableArray<Rect>.Empty;
        // The overlay lies outside the scroller, so any scroll, resize or visibility change
        // beneath it redraws it.
        foreach (var box in CursorOverlay.Boxes)
        {
            box.IsVisibleChanged += (_, _) => CursorOverlay.InvalidateVisual();
        }

        PlotScroller.ScrollChanged += (_, _) => CursorOverlay.InvalidateVisual();
        CombinationSwitch.SizeChanged += (_, _) => CursorOverlay.InvalidateVisual();
        LoadSwitch.SizeChanged += (_, _) => CursorOverlay.InvalidateVisual();
        foreach (var plot in new FrameworkElement[] { Elevation, EtaChart, MomentChart, ShearChart, AxialChart, DeflectionChart })
        {
            plot.IsVisibleChanged += (_, _) => CursorOverlay.InvalidateVisual();
            plot.SizeChanged += (_, _) => CursorOverlay.InvalidateVisual();
        }

        Elevation.SectionPicked += OnSectionPicked;
        LoadPopup.Opened += (_, _) => LoadEditor.FocusAsThePopupOpens();
        LoadPopup.CustomPopupPlacementCallback = CentredOnThePage;
        Elevation.LinkZonePicked += OnLinkZonePicked;
        // Section picks raised inside the ETA chart's tree are routed to the same handler as the
        // elevation's.
        EtaChart.AddHandler(MemberElevationView.SectionPickedEvent, new EventHandler<SectionPickedEventArgs>(OnSectionPicked));
        Plan.BlockCut += OnBlockCut;
        Plan.BlockPicked += OnBlockPicked;

        // The callback works in device pixels, the plan in device-independent ones.
        CutBlockPopup.CustomPopupPlacementCallback = (popup, _, _) =>
        {
            var dpi = VisualTreeHelper.GetDpi(Plan);
            // The popup's size arrives in device pixels and goes back out in them. At 150% scaling
            // a 300 px wide popup measures 200 in plan units.
            var at = CutBlockPopupAt(new Size(popup.Width / dpi.DpiScaleX, popup.Height / dpi.DpiScaleY));
            return [new CustomPopupPlacement(new Point(at.X * dpi.DpiScaleX, at.Y * dpi.DpiScaleY), PopupPrimaryAxis.None)];
        };
        CutBlockPopup.Closed += (_, _) =>
        {
            // Closing the popup also closes the inspector, but only while it is open.
            if (DataContext is MemberTabViewModel { Drawing.Inspector: { IsOpen: true } inspector })
            {
                inspector.CloseCommand.Execute().Subscribe();
            }
        };
        CutBlockInspector.PreviewKeyDown += (_, e) =>
        {
            // Escape in the inspector closes it and hands the focus back to the view. Marking it
            // handled stops the key going further.
            if (e.Key != Key.Escape || DataContext is not MemberTabViewModel tab)
            {
                return;
            }
            tab.Drawing.Inspector.CloseCommand.Execute().Subscribe();
            Focus();
            e.Handled = true;
        };
        KeyDown += (_, e) =>
        {
            // Escape clears only an existing pick; otherwise it is left unhandled for outer
            // handlers.
            if (e.Key != Key.Escape || DataContext is not MemberTabViewModel { Drawing.PickedSection: not null } tab)
            {
                return;
            }
            tab.Drawing.ClearPick();
            e.Handled = true;
        };
        CutBlockInspector.SizeChanged += (_, _) => PlaceCutBlockPopup();
        Plan.SizeChanged += (_, _) => PlaceCutBlockPopup();

        // The view takes the focus on any press so that its KeyDown receives Escape.
        PreviewMouseLeftButtonDown += (_, _) => Focus();
        DataContextChanged += (_, _) => BindCharts();
        Unloaded += (_, _) => _charts.Disposable = null;
        Loaded += (_, _) => BindCharts();
    }

    // The load popup sits centred on the window's content; until the column is laid out in a window,
    // it sits centred over its target.
    private CustomPopupPlacement[] CentredOnThePage(Size popup, Size target, Point offset)
    {
        // Without a laid-out panel inside the window's content there is nothing to centre on, and
        // the division above would be by zero.
        if (ElevationPanel.ActualHeight <= 0 ||
            Window.GetWindow(ElevationPanel)?.Content is not FrameworkElement page ||
            !ElevationPanel.IsDescendantOf(page))
        {
            return [new CustomPopupPlacement(new Point((target.Width - popup.Width) / 2, 0), PopupPrimaryAxis.None)];
        }

        // This scale turns the panel's device-independent units into the callback's units. A
        // 400-unit-high panel whose target is 600 high gives 1.5.
        var scale = target.Height / ElevationPanel.ActualHeight;
        var origin = ElevationPanel.TranslatePoint(default, page);
        // Worked numbers: an 800-high page gives max(24, (800 − 560) / 2) = 120. A 500-high page
        // gives max(24, −30) = 24.
        var top = Math.Max(LoadPopupMargin_px, (page.ActualHeight - LoadPopupReach_px) / 2);
        return
        [
            new CustomPopupPlacement(
                new Point((page.ActualWidth * scale - popup.Width) / 2 - origin.X * scale, (top - origin.Y) * scale),
                PopupPrimaryAxis.None),
        ];
    }

    private void BindCharts()
    {
        // Binding needs both a tab and a loaded view, which is why Loaded and DataContextChanged
        // both call this. Either one missing drops every subscription.
        if (DataContext is not MemberTabViewModel tab || !IsLoaded)
        {
            _charts.Disposable = null;
            return;
        }

        // Fails loudly rather than drawing unthemed charts.
        var theme = Locator.Current.GetService<ISectionChartTheme>()
            ?? throw new InvalidOperationException("The Section chart theme is not registered.");

        var drawing = tab.Drawing;
        // One deflection observable feeds every diagram's floor, so all four switch between floors
        // together.
        var thirds = drawing.WhenAnyValue(x => x.DrawsDeflection);

        // A new chart on any diagram hides the card and its marks.
        _charts.Disposable = new CompositeDisposable(
            drawing.WhenAnyValue(x => x.Elevation).Subscribe(_ => CursorOverlay.InvalidateVisual()),
            drawing.WhenAnyValue(x => x.MomentChart, x => x.ShearChart, x => x.AxialChart, x => x.DeflectionChart)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => HideCard()),
            drawing.WhenAnyValue(x => x.Plan).ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => PlaceCutBlockPopup()),
            drawing.WhenAnyValue(x => x.DrawsDeflection)
                .Subscribe(open => PlotStack.SetSharesRoom(DeflectionBlock, open)),

            // A revealed demand scrolls its diagram into view.
            drawing.Reveals.ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(demand => Reveal(demand is GoverningDemand.Shear ? ShearChart : MomentChart)),
            Bind(
                MomentChart,
                drawing.WhenAnyValue(x => x.MomentChart), drawing.WhenAnyValue(x => x.MomentReading), thirds,
                new ForceChartTheme(
                    theme, "ChartDemandBrush", "ChartDemandAreaBrush", "ChartResistanceBrush", "ChartResistanceAreaBrush")),
            Bind(
                ShearChart,
                drawing.WhenAnyValue(x => x.ShearChart), drawing.WhenAnyValue(x => x.ShearReading), thirds,
                new ForceChartTheme(
                    theme, "ChartDemandBrush", "ChartDemandAreaBrush", "ChartResistanceBrush", "ChartResistanceAreaBrush")),
            Bind(
                AxialChart,
                drawing.WhenAnyValue(x => x.AxialChart), drawing.WhenAnyValue(x => x.AxialReading), thirds,
                new ForceChartTheme(
                    theme, "ChartDemandBrush", "ChartDemandAreaBrush", "ChartResistanceBrush", "ChartResistanceAreaBrush")),
            Bind(
                DeflectionChart,
                drawing.WhenAnyValue(x => x.DeflectionChart), drawing.WhenAnyValue(x => x.DeflectionReading), thirds,
                new ForceChartTheme(
                    theme, "ChartDemandBrush", "ChartDemandAreaBrush", "ChartResistanceBrush", "ChartResistanceAreaBrush")));
    }

    /// <summary>
    /// Deferred to Render priority so it runs after pending higher-priority work, such as binding
    /// updates from the revealed demand.
    /// </summary>
    private void Reveal(FrameworkElement chart) =>
        Dispatcher.InvokeAsync(chart.BringIntoView, System.Windows.Threading.DispatcherPriority.Render);

    // Below the selected block where the plan has more room below it, else above it.
    public Point CutBlockPopupAt(Size popup)
    {
        var block = Plan.SelectedBlockBounds ?? default;
        // The popup is kept inside the plan's width first and then clamped at 0, so a popup wider
        // than the plan sits at the left edge.
        var left = Math.Max(0, Math.Min(block.Left, Plan.ActualWidth - popup.Width));
        // Below is capped so the popup stays inside the plan's height, even if that overlaps the
        // block. Above is floored at the plan's top.
        var below = Math.Min(block.Bottom + PopupGap, Plan.ActualHeight - popup.Height);
        var above = Math.Max(0, block.Top - PopupGap - popup.Height);
        // A tie in room goes below. With no selected block the bounds are an empty rect at the
        // origin, so the popup sits at the top left.
        return new Point(left, Plan.ActualHeight - block.Bottom >= block.Top ? below : above);
    }

    // WPF places an open popup again only when one of its offsets changes, so a turn of the
    // horizontal offset forces the placement callback to run.
    private void PlaceCutBlockPopup()
    {
        if (!CutBlockPopup.IsOpen)
        {
            return;
        }

        var nudge = CutBlockPopup.HorizontalOffset;
        // Setting the offset back in the same pass leaves it unchanged while still counting as a
        // change.
        CutBlockPopup.HorizontalOffset = nudge + 1;
        CutBlockPopup.HorizontalOffset = nudge;
    }

    // Test seam: the experience a mouse over a plot produces, for a chart addressed by
    // identity rather than by its place in the layout.
    public void HoverOver(CartesianChart chart, Point at) => ShowReadout(_hovers.Single(hover => hover.Chart == chart), at);

    public void HoverOverEta(Point at) => ShowEtaReadout(at);

    private void HideCard()
    {
        _card.HideNow();
        ClearMarks();
    }

    // The marks the card names go with the card.
    private void ClearMarks()
    {
        if (_marked is { } chart)
        {
            EnvelopeHoverSeries.ClearIndicators(chart.Series);
        }
        // Cleared whether or not a chart was marked, and the ETA mark goes with it.
        _marked = null;
        EtaChart.Marked = null;
    }

    private void ShowCard(EnvelopeHoverCard card, FrameworkElement host, Point at)
    {
        HoverCard.Title = card.Heading;
        HoverRows.Show(card.Rows);
        // Kept in overlay coordinates so a later size change can place the card again without a
        // pointer event.
        _pointer = host.TranslatePoint(at, CursorOverlay);
        _card.ShowAt(HoverCard.Transform, CursorOverlay, _pointer);
        CursorOverlay.InvalidateVisual();
    }

    // A press or a drag on a chart picks the section under the pointer, inside the plot's margins.
    private void PickOnChart(HoverTarget hover, Point at)
    {
        if (DataContext is not MemberTabViewModel tab ||
            hover.Chart.DrawMargin is not { } area || at.X < area.Left || at.X > hover.Chart.ActualWidth - area.Right)
        {
            return;
        }

        if (ChartScale.PixelsToData(hover.Chart, new(at.X, at.Y)) is not { } datum)
        {
            return;
        }

        tab.PickOnStrip(datum.X);
    }

    private void ShowReadout(HoverTarget hover, Point at)
    {
        if (DataContext is not MemberTabViewModel { Drawing: { } drawing } ||
            hover.Chart.DrawMargin is not { } area || at.X < area.Left || at.X > hover.Chart.ActualWidth - area.Right ||
            ChartScale.PixelsToData(hover.Chart, new(at.X, at.Y)) is not { } datum ||
            ChartScale.PixelsToData(hover.Chart, new(at.X + EventSnap, at.Y)) is not { } grab ||
            hover.Read(drawing.Hover, datum.X, Math.Abs(grab.X - datum.X)) is not { } reading)
        {
            HideCard();
            return;
        }

        // A stale indicator that the chart no longer shows is removed, so a moved section's indicator
        // is not doubled while the new one is placed.
        if (_marked is { } stale && stale != hover.Chart)
        {
            EnvelopeHoverSeries.ClearIndicators(stale.Series);
        }
        // Only one chart carries marks at a time, so the ETA chart's mark is dropped before this
        // chart's are placed.
        EtaChart.Marked = null;
        _marked = hover.Chart;
        var indicated = new List<(double X, double Y)>();
        indicated.AddRange(reading.Marks.Select(mark => (mark.X, mark.Y)));
        EnvelopeHoverSeries.Indicate(hover.Chart.Series, indicated);
        ShowCard(reading.Card, hover.Chart, at);
    }

    private void ShowEtaReadout(Point at)
    {
        // A pick drag holds the mouse capture; the reading shows only outside a drag.
        if (!EtaChart.IsMouseCaptured && EtaChart.HoverAt(at) is (var card, var point))
        {
            if (_marked is { } stale)
            {
                EnvelopeHoverSeries.ClearIndicators(stale.Series);
            }
            _marked = null;
            EtaChart.Marked = point;
            ShowCard(card, EtaChart, at);
            return;
        }
        HideCard();
    }

    // A diagram's floor follows its spec and whether the deflection diagram is drawn; a two-sided
    // diagram's host takes the larger room weight in the stack.
    private static IDisposable Bind(
        CartesianChart chart, IObservable<ChartSpec?> specs, IObservable<CurveSeriesData?> readings, IObservable<bool> thirds,
        ISectionChartTheme theme) =>
        new CompositeDisposable(
            specs.CombineLatest(thirds).ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(state =>
            {
                var (spec, third) = state;
                var pieces = TwoSided(spec) ? TwoSidedWeight : 1;
                // Worked numbers: a two-sided diagram with deflection drawn gets 14 + max(1.5 × 64
                // = 96, spec minimum). Without deflection the room weight plays no part, so any
                // diagram gets 14 + max(88, spec minimum) = at least 102.
                chart.MinHeight = 14 + Math.Max(third ? pieces * ThirdsFloor : PlotFloor, ChartSpecPresenter.MinimumPlotHeight(spec));
                // A chart without a UIElement parent gets only its floor; there is no host to
                // weight.
                if (chart.Parent is not UIElement host)
                {
                    return;
                }
                PlotStack.SetRoomWeight(host, pieces);
                PlotStack.SetGrowsAtMost(host, PlotGrowsAtMost);
            }),
            ChartSpecPresenter.Bind(chart, specs, readings, theme));

    // The response reaches well to both sides of zero: the smaller side's extremum not under 20% of
    // the larger, so a one-sided chart never lends its plot another side's room.
    private static bool TwoSided(ChartSpec? spec)
    {
        // Only the first Response series counts. A null spec, no such series, or no points means
        // one-sided.
        if (spec?.Series.FirstOrDefault(series => series.Role == CurveRole.Primary)?.Points
            is not { Length: > 0 } points)
        {
            return false;
        }

        // A run where one side is absent entirely is not two-sided: there is no second side to budget.
        var negative = -Math.Min(0, points.Min(point => point.Y));
        var positive = Math.Max(0, points.Max(point => point.Y));
        var larger = Math.Max(negative, positive);
        var smaller = Math.Min(negative, positive);
        // Worked numbers: extremes −3 and +10 give 3 ≥ 0.2 × 10 = 2, so it is two-sided. Extremes
        // −1 and +10 give 1 < 2, so it is not. Without larger > 0, an all-zero response would pass
        // as 0 ≥ 0.
        return smaller >= TwoSidedShare * larger && larger > 0;
    }

    // The plan strip: a drag cuts a block, a click picks one; either hands the focus back to the view.
    private void OnBlockCut(object? sender, BlockCutEventArgs e)
    {
        if (DataContext is MemberTabViewModel tab)
        {
            tab.Drawing.Cut(e.FromX_m, e.FromLeftEdge_mm, e.ToX_m, e.ToLeftEdge_mm);
        }
        // The focus comes back to the view even when there is no tab to cut on.
        Focus();
    }

    private void OnBlockPicked(object? sender, BlockPickedEventArgs e)
    {
        if (DataContext is not MemberTabViewModel tab)
        {
            return;
        }
        // A click off every block also picks the section at that position, and then clears the
        // picked block.
        if (e.Index is null)
        {
            tab.PickOnStrip(e.X_m);
        }
        tab.Drawing.PickBlock(e.Index);
        Focus();
    }

    private void OnSectionPicked(object? sender, SectionPickedEventArgs e)
    {
        if (DataContext is MemberTabViewModel tab)
        {
            tab.Drawing.PickOrClearAt(e.X_m);
        }
        Focus();
    }

    private void OnLinkZonePicked(object? sender, LinkZonePickedEventArgs e) =>
        (DataContext as MemberTabViewModel)?.Drawing.LinkZones.Pick(e.Index);

    /// <summary>
    /// One diagram's interaction: the chart that owns the plot, the transparent <see cref="Canvas"/>
    /// hit-test layer over it, its spec, and its reading near an axis value.
    /// </summary>
    /// <param name="Chart">The chart that owns the plot, kept visible beneath the layer.</param>
    /// <param name="Layer">The transparent Canvas hit-test layer; the pointer events land on it.</param>
    /// <param name="Spec">Reads this diagram's chart from the drawing.</param>
    /// <param name="Read">The diagram's reading near an axis value, within a snap tolerance.</param>
    private sealed record HoverTarget(
        CartesianChart Chart,
        Canvas Layer,
        Func<MemberDrawingViewModel, ChartSpec?> Spec,
        Func<MemberDiagramHover, double, double, MemberHoverReading?> Read);
}
