// Stand-in for LiveChartsCore.SkiaSharpView.WPF's CartesianChart: the WPF view of LiveCharts'
// CartesianChartEngine. It paints the engine's motion canvas on a Skia element (repainting every
// frame while the canvas animates), hands the mouse to the engine, relays the engine's events, and
// updates the engine when a chart property changes, the control is resized or loaded.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.Motion;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.SKCharts;
using LiveChartsCore.VisualElements;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;

namespace LiveChartsCore.SkiaSharpView.WPF;

public class CartesianChart : UserControl, ICartesianChartView
{
    public static readonly DependencyProperty SeriesProperty = Register<IEnumerable<ISeries>>(nameof(Series), []);
    public static readonly DependencyProperty XAxesProperty = Register<IEnumerable<ICartesianAxis>>(nameof(XAxes), null);
    public static readonly DependencyProperty YAxesProperty = Register<IEnumerable<ICartesianAxis>>(nameof(YAxes), null);
    public static readonly DependencyProperty SectionsProperty = Register<IEnumerable<CoreSection>>(nameof(Sections), []);
    public static readonly DependencyProperty DrawMarginProperty = Register<LiveChartsCore.Measure.Margin?>(nameof(DrawMargin), null);
    public static readonly DependencyProperty DrawMarginFrameProperty = Register<CoreDrawMarginFrame?>(nameof(DrawMarginFrame), null);
    public static readonly DependencyProperty TooltipPositionProperty = Register(nameof(TooltipPosition), TooltipPosition.Top);
    public static readonly DependencyProperty LegendPositionProperty = Register(nameof(LegendPosition), LegendPosition.Hidden);

    private readonly CoreMotionCanvas _motionCanvas = new();
    private readonly SKElement _canvas = new();
    private readonly CartesianChartEngine _core;
    private bool _repainting;

    public CartesianChart()
    {
        // The engine reads the throttling interval when it is built, so the defaults come first.
        LiveChartsSettings defaults = LiveCharts.DefaultSettings;
        AnimationsSpeed = defaults.AnimationsSpeed;
        EasingFunction = defaults.EasingFunction;
        UpdaterThrottler = defaults.UpdateThrottlingTimeout;
        ZoomMode = defaults.ZoomMode;
        ZoomingSpeed = defaults.ZoomSpeed;
        FindingStrategy = defaults.FindingStrategy;
        LegendTextSize = defaults.LegendTextSize;
        TooltipTextSize = defaults.TooltipTextSize;

        _core = new CartesianChartEngine(this, settings => settings.UseDefaults(), _motionCanvas);
        _core.Measuring += _ => Measuring?.Invoke(this);
        _core.UpdateStarted += _ => UpdateStarted?.Invoke(this);
        _core.UpdateFinished += _ => UpdateFinished?.Invoke(this);

        SetCurrentValue(TooltipPositionProperty, defaults.TooltipPosition);
        SetCurrentValue(LegendPositionProperty, defaults.LegendPosition);
        SetCurrentValue(XAxesProperty, new ICartesianAxis[] { new Axis() });
        SetCurrentValue(YAxesProperty, new ICartesianAxis[] { new Axis() });

        _canvas.PaintSurface += OnPaintSurface;
        _motionCanvas.Invalidated += _ => Dispatcher.BeginInvoke(StartRepainting);
        Content = _canvas;

        Loaded += (_, _) => _core.Load();
        Unloaded += (_, _) => _core.Unload();
        SizeChanged += (_, _) => _core.Update();
    }

    public event ChartPointsHandler? DataPointerDown;
    public event ChartPointHoverHandler? HoveredPointsChanged;
    public event ChartPointHandler? ChartPointPointerDown;
    public event ChartEventHandler? Measuring;
    public event ChartEventHandler? UpdateStarted;
    public event ChartEventHandler? UpdateFinished;
    public event VisualElementsHandler? VisualElementsPointerDown;

    public Chart CoreChart => _core;

    public CartesianChartEngine Core => _core;

    public CoreMotionCanvas CoreCanvas => _motionCanvas;

    public bool DesignerMode => DesignerProperties.GetIsInDesignMode(this);

    public LvcSize ControlSize => new((float)ActualWidth, (float)ActualHeight);

    public LvcColor BackColor
    {
        get => Background is SolidColorBrush { Color: var c } ? new LvcColor(c.R, c.G, c.B, c.A) : LvcColor.Empty;
        set => Background = new SolidColorBrush(Color.FromArgb(value.A, value.R, value.G, value.B));
    }

    public IEnumerable<ISeries> Series
    {
        get => (IEnumerable<ISeries>)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }

    public IEnumerable<ICartesianAxis> XAxes
    {
        get => (IEnumerable<ICartesianAxis>)GetValue(XAxesProperty);
        set => SetValue(XAxesProperty, value);
    }

    public IEnumerable<ICartesianAxis> YAxes
    {
        get => (IEnumerable<ICartesianAxis>)GetValue(YAxesProperty);
        set => SetValue(YAxesProperty, value);
    }

    public IEnumerable<CoreSection> Sections
    {
        get => (IEnumerable<CoreSection>)GetValue(SectionsProperty);
        set => SetValue(SectionsProperty, value);
    }

    public LiveChartsCore.Measure.Margin? DrawMargin
    {
        get => (LiveChartsCore.Measure.Margin?)GetValue(DrawMarginProperty);
        set => SetValue(DrawMarginProperty, value);
    }

    public CoreDrawMarginFrame? DrawMarginFrame
    {
        get => (CoreDrawMarginFrame?)GetValue(DrawMarginFrameProperty);
        set => SetValue(DrawMarginFrameProperty, value);
    }

    public TooltipPosition TooltipPosition
    {
        get => (TooltipPosition)GetValue(TooltipPositionProperty);
        set => SetValue(TooltipPositionProperty, value);
    }

    public LegendPosition LegendPosition
    {
        get => (LegendPosition)GetValue(LegendPositionProperty);
        set => SetValue(LegendPositionProperty, value);
    }

    /// <summary>
    /// From here on, the settings are plain properties, so setting one never updates the engine; in
    /// LiveCharts' own chart they are dependency properties, and changing one triggers an update.
    /// </summary>
    public TimeSpan AnimationsSpeed { get; set; }

    public Func<float, float>? EasingFunction { get; set; }

    public TimeSpan UpdaterThrottler { get; set; }

    public ZoomAndPanMode ZoomMode { get; set; }

    public FindingStrategy FindingStrategy { get; set; }

    public double ZoomingSpeed { get; set; }

    public bool MatchAxesScreenDataRatio { get; set; }

    public Paint? LegendTextPaint { get; set; }

    public Paint? LegendBackgroundPaint { get; set; }

    public double LegendTextSize { get; set; }

    public Paint? TooltipTextPaint { get; set; }

    public Paint? TooltipBackgroundPaint { get; set; }

    public double TooltipTextSize { get; set; }

    public bool AutoUpdateEnabled { get; set; } = true;

    public VisualElement? Title { get; set; }

    public IChartLegend? Legend { get; set; } = new SKDefaultLegend();

    public IChartTooltip? Tooltip { get; set; } = new SKDefaultTooltip();

    public IEnumerable<ChartElement> VisualElements { get; set; } = [];

    /// <summary>The motion canvas's own lock; this stand-in cannot hand the canvas another one.</summary>
    public object SyncContext
    {
        get => _motionCanvas.Sync;
        set => throw new NotSupportedException("The chart keeps the motion canvas's own lock.");
    }

    public IEnumerable<ChartPoint> GetPointsAt(LvcPointD point, FindingStrategy strategy = FindingStrategy.Automatic, FindPointFor findPointFor = FindPointFor.HoverEvent)
    {
        if (strategy == FindingStrategy.Automatic)
            strategy = _core.VisibleSeries.GetFindingStrategy();
        var at = new LvcPoint((float)point.X, (float)point.Y);
        return _core.VisibleSeries.SelectMany(series => series.FindHitPoints(_core, at, strategy, findPointFor));
    }

    /// <summary>Not used by the parts; LiveCharts keeps the hit test of visual elements to itself.</summary>
    public IEnumerable<IChartElement> GetVisualsAt(LvcPointD point) =>
        throw new NotSupportedException("Hit-testing visual elements is not part of this stand-in.");

    public LvcPointD ScalePixelsToData(LvcPointD point, int xAxisIndex = 0, int yAxisIndex = 0) =>
        new(_core.XAxes[xAxisIndex].GetNextScaler(_core).ToChartValues(point.X),
            _core.YAxes[yAxisIndex].GetNextScaler(_core).ToChartValues(point.Y));

    public LvcPointD ScaleDataToPixels(LvcPointD point, int xAxisIndex = 0, int yAxisIndex = 0) =>
        new(_core.XAxes[xAxisIndex].GetNextScaler(_core).ToPixels(point.X),
            _core.YAxes[yAxisIndex].GetNextScaler(_core).ToPixels(point.Y));

    public void OnDataPointerDown(IEnumerable<ChartPoint> points, LvcPoint pointer)
    {
        DataPointerDown?.Invoke(this, points);
        ChartPointPointerDown?.Invoke(this, points.FindClosestTo(pointer));
    }

    public void OnHoveredPointsChanged(IEnumerable<ChartPoint> newItems, IEnumerable<ChartPoint> oldItems) =>
        HoveredPointsChanged?.Invoke(this, newItems, oldItems);

    public void OnVisualElementPointerDown(IEnumerable<IInteractable> visualElements, LvcPoint pointer) =>
        VisualElementsPointerDown?.Invoke(this, new VisualElementsEventArgs(_core, visualElements, pointer));

    public void InvokeOnUIThread(Action action) => Dispatcher.Invoke(action);

    public void Invalidate() => _motionCanvas.Invalidate();

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        _core.InvokePointerMove(PointerAt(e));
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.ChangedButton is MouseButton.Left or MouseButton.Right)
            _core.InvokePointerDown(PointerAt(e), e.ChangedButton == MouseButton.Right);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);
        if (e.ChangedButton is MouseButton.Left or MouseButton.Right)
            _core.InvokePointerUp(PointerAt(e), e.ChangedButton == MouseButton.Right);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        _core.InvokePointerLeft();
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        _core.Zoom(PointerAt(e), e.Delta > 0 ? ZoomDirection.ZoomIn : ZoomDirection.ZoomOut, null, false);
    }

    private LvcPoint PointerAt(MouseEventArgs e)
    {
        Point at = e.GetPosition(this);
        return new LvcPoint((float)at.X, (float)at.Y);
    }

    private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
    {
        // The surface is in device pixels and the engine lays out in device-independent ones.
        if (ActualWidth > 0 && ActualHeight > 0)
            e.Surface.Canvas.Scale((float)(e.Info.Width / ActualWidth), (float)(e.Info.Height / ActualHeight));
        _motionCanvas.DrawFrame(new SkiaSharpDrawingContext(_motionCanvas, e.Info, e.Surface, e.Surface.Canvas, SKColors.Transparent, true));
    }

    private void StartRepainting()
    {
        if (_repainting)
            return;
        _repainting = true;
        CompositionTarget.Rendering += Repaint;
    }

    private void Repaint(object? sender, EventArgs e)
    {
        // Frames are painted until the canvas has no animation left to run.
        if (_motionCanvas.IsValid)
        {
            CompositionTarget.Rendering -= Repaint;
            _repainting = false;
            return;
        }
        _canvas.InvalidateVisual();
    }

    private static DependencyProperty Register<T>(string name, T defaultValue) =>
        DependencyProperty.Register(name, typeof(T), typeof(CartesianChart),
            new PropertyMetadata(defaultValue, (d, _) => ((CartesianChart)d)._core?.Update()));
}
