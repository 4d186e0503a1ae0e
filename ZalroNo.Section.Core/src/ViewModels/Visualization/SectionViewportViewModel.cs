using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Visualization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Rect2D = ZalroNo.Section.Core.Visualization.Rect2D;

namespace ZalroNo.Section.Core.ViewModels.Visualization;

public partial class SectionViewportViewModel : ReactiveObject, IDisposable
{
    // ── Zoom range ──────────────────────────────────────────────────────

    public const double MinZoom = 0.001;
    public const double MaxZoom = 20.0;
    public const double ZoomStep = 1.2;

    /// <summary>
    /// Engineering-viewport floor policy. The smallest dimension of the
    /// content bounds must occupy at least this many screen pixels at the
    /// effective minimum zoom, so a loaded section stays visibly populated.
    /// Section-size-dependent (unlike the absolute MinZoom spam-guard).
    /// Empty or zero-size content falls back to MinZoom.
    /// </summary>
    private const double MinSectionSmallestPxOnScreen = 30.0;

    // ── Dependencies ────────────────────────────────────────────────────

    private readonly CompositeDisposable _subscriptions;
    private readonly IFrameClock _frameClock;
    private readonly Action<SectionFitItems>? _contributeAnnotations;
    private volatile bool _disposed;

    // ── Animation state ─────────────────────────────────────────────────

    private bool _isAnimating;
    private IDisposable? _animationSubscription;
    private const int AnimationDurationMs = 250;

    /// <summary>
    /// Refit debounce delay. ~300ms — wide enough to outlast modal close
    /// + snapshot swap, but well under human perception thresholds for the
    /// initial fit. ZoomExtents() (toolbar button) remains immediate.
    /// </summary>
    private const int AutoZoomDelayMs = 300;

    // ── Stroke thickness constants ─────────────────────────────────────

    public const double BaseSectionStrokeThickness = 2.0;
    public const double BaseReinforcementStrokeThickness = 1.5;
    public const double BaseMeshEdgeStrokeThickness = 0.5;
    public const double BaseNeutralAxisStrokeThickness = 2.0;
    public const double BaseDimensionStrokeThickness = 1.0;
    public const double BaseHatchStrokeThickness = 1.0;

    // ── "Zoom to fit" (Zoom Extents) ───────────────────────────────────

    /// <summary>
    /// Fires when the viewport's ZoomExtents command executes (the toolbar "Zoom
    /// to fit" button and the auto re-fit). The window that hosts this viewport
    /// subscribes and focuses its canvas — a command on the toolbar button does
    /// not move keyboard focus out of the window, so this is what makes
    /// Home/Esc reachable after a fit.
    /// </summary>
    public IObservable<IReadOnlyList<GatedFitItem>> ZoomExtentsRequested => _zoomExtentsRequested.AsObservable();
    private readonly Subject<IReadOnlyList<GatedFitItem>> _zoomExtentsRequested = new();

    // ── Observable properties ───────────────────────────────────────────

    [Reactive] private double _zoomLevel = 1.0;
    [Reactive] private double _inverseZoomLevel = 1.0;
    [Reactive] private double _panX;
    [Reactive] private double _panY;
    [Reactive] private bool _isAutoZoomEnabled = true;
    [Reactive] private string _zoomPercentage = SectionFitMath.FormatZoomPercentage(1.0);
    [Reactive] private Rect2D _contentBounds = Rect2D.Empty;

    [Reactive] private double _sectionStrokeThickness = BaseSectionStrokeThickness;
    [Reactive] private double _reinforcementStrokeThickness = BaseReinforcementStrokeThickness;
    [Reactive] private double _meshEdgeStrokeThickness = BaseMeshEdgeStrokeThickness;
    [Reactive] private double _neutralAxisStrokeThickness = BaseNeutralAxisStrokeThickness;
    [Reactive] private double _dimensionStrokeThickness = BaseDimensionStrokeThickness;
    [Reactive] private double _hatchStrokeThickness = BaseHatchStrokeThickness;

    /// <summary>
    /// Plain property with no change notification; read it when needed instead of observing it.
    /// </summary>
    public bool IsAnimating => _isAnimating;

    // ── Constructor ─────────────────────────────────────────────────────

    /// <summary>
    /// Creates a viewport ViewModel.
    /// </summary>
    /// <param name="refitTriggers">
    /// Observable of "wall is refit-worthy" pulses. The viewport subscribes
    /// to it, debounces by ~300ms, and re-fits via <see cref="ZoomExtents"/>.
    /// Pass <see cref="Observable.Never{T}"/> to disable auto re-fit.
    /// </param>
    /// <param name="contributeAnnotations">
    /// Optional hook the viewport's window invokes when <see cref="ZoomExtents"/>
    /// runs, so the computed fit can include rendered annotation labels (which
    /// live in the window's own view-model, outside this viewport). Without it
    /// labelled repeated rebar can still fall outside the fitted section.
    /// </param>
    /// <param name="frameClock">
    /// Per-element frame clock driving animation frames. Production windows
    /// pass the shared visual-root clock; tests pass a manual clock and
    /// pulse it directly.
    /// </param>
    /// <param name="scheduler">Optional scheduler override for the refit
    /// debounce. Defaults to <see cref="Scheduler.Default"/>; tests pass a
    /// worker scheduler so the throttle fires under headless WPF.</param>
    public SectionViewportViewModel(
        IObservable<Unit> refitTriggers,
        Action<SectionFitItems>? contributeAnnotations,
        IFrameClock frameClock,
        IScheduler? scheduler = null)
    {
        _subscriptions = [];

        _frameClock = frameClock;
        _contributeAnnotations = contributeAnnotations;

        // Throttle restarts its 300 ms window on every pulse, so only the last pulse of a burst
        // refits. The auto-zoom flag is read when the window closes, not when the pulse arrives.
        // ZoomExtents then runs on the main thread.
        refitTriggers
            .Throttle(TimeSpan.FromMilliseconds(AutoZoomDelayMs), scheduler ?? Scheduler.Default)
            .Where(_ => IsAutoZoomEnabled)
            .ObserveOn(RxSchedulers.MainThreadScheduler!)
            .Subscribe(_ => ZoomExtents())
            .DisposeWith(_subscriptions);

        this.WhenAnyValue(x => x.ZoomLevel)
            .Subscribe(z =>
            {
                ZoomPercentage = SectionFitMath.FormatZoomPercentage(z);
                // Dividing the base widths by zoom keeps strokes a constant screen width. At zoom
                // 4, the section stroke is 0.5 world units, which draws as 2 px.
                InverseZoomLevel = 1.0 / z;
                SectionStrokeThickness = BaseSectionStrokeThickness / z;
                ReinforcementStrokeThickness = BaseReinforcementStrokeThickness / z;
                MeshEdgeStrokeThickness = BaseMeshEdgeStrokeThickness / z;
                NeutralAxisStrokeThickness = BaseNeutralAxisStrokeThickness / z;
                DimensionStrokeThickness = BaseDimensionStrokeThickness / z;
                HatchStrokeThickness = BaseHatchStrokeThickness / z;
            })
            .DisposeWith(_subscriptions);

        // Fault-wire the toolbar-button commands so an unhandled command
        // exception does not tear the process down.
        _subscriptions.SubscribeCommandErrors(
            ZoomInCommand,
            ZoomOutCommand,
            ToggleAutoZoomCommand,
            ZoomExtentsCommand);
    }

    // ── Commands ────────────────────────────────────────────────────────

    [ReactiveCommand]
    private void ZoomIn() => SetZoomLevel(ZoomLevel * ZoomStep);

    [ReactiveCommand]
    private void ZoomOut() => SetZoomLevel(ZoomLevel / ZoomStep);

    [ReactiveCommand]
    private void ToggleAutoZoom()
    {
        IsAutoZoomEnabled = !IsAutoZoomEnabled;
        // Turning auto-zoom back on fits at once instead of waiting for the next refit pulse.
        if (IsAutoZoomEnabled)
            ZoomExtents();
    }

    public void SetZoomLevel(double newZoom)
    {
        // Cancel first so the next animation frame does not overwrite the zoom set here.
        CancelAnimation();
        ZoomLevel = Math.Clamp(newZoom, ComputeEffectiveMinZoom(), MaxZoom);
    }

    public void PanBy(double dx, double dy)
    {
        CancelAnimation();
        PanX += dx;
        PanY += dy;
    }

    /// <summary>
    /// The effective minimum zoom, applying the engineering-viewport visibility
    /// floor on top of the absolute <see cref="MinZoom"/> spam-guard:
    /// <c>max(MinZoom, MinSectionSmallestPxOnScreen / smallestFitDimension)</c>.
    ///
    /// Returns MinZoom when ContentBounds is empty (an empty box has no fit
    /// dimension — keep the original spam-guard floor). For solid content it
    /// ensures the section is at least
    /// <see cref="MinSectionSmallestPxOnScreen"/> pixels at the smallest fit
    /// dimension.
    /// </summary>
    private double ComputeEffectiveMinZoom()
    {
        Rect2D bounds = ContentBounds;
        if (bounds.IsEmpty) return MinZoom;

        double smallestWorlds = Math.Min(bounds.Width, bounds.Height);
        // A zero-area box would give +Inf — fall back to the spam-guard floor.
        if (smallestWorlds <= 0.0) return MinZoom;

        // Example: 300 × 600 world bounds give 30 / 300 = 0.1, so the section can shrink no
        // further than 30 px across its short side.
        double ratio = MinSectionSmallestPxOnScreen / smallestWorlds;
        return Math.Max(MinZoom, ratio);
    }

    /// <summary>
    /// Zooms at a specific viewport point, keeping that point stationary.
    /// Point is in viewport pixel coordinates.
    /// </summary>
    public void ZoomAtPoint(Point2D viewportPoint, double zoomDelta)
    {
        double oldZoom = ZoomLevel;
        double newZoom = Math.Clamp(oldZoom * zoomDelta, ComputeEffectiveMinZoom(), MaxZoom);

        // Zoom changes smaller than MinZoom, including a wheel step already clamped at either
        // bound, return early, so a running animation keeps going and the pan is left as it is.
        if (Math.Abs(newZoom - oldZoom) < MinZoom)
            return;

        CancelAnimation();

        double ratio = newZoom / oldZoom;
        // Keeps viewportPoint fixed under screen = world * zoom + pan. For example, a point at x =
        // 100 with pan 0 and zoom 1 → 2 gives ratio 2 and new pan -100; world x 100 then maps to
        // 100 * 2 - 100 = 100 again.
        double newPanX = viewportPoint.X * (1.0 - ratio) + PanX * ratio;
        double newPanY = viewportPoint.Y * (1.0 - ratio) + PanY * ratio;

        ZoomLevel = newZoom;
        PanX = newPanX;
        PanY = newPanY;
    }

    [ReactiveCommand]
    private void ZoomExtents()
    {
        // A throttled refit already queued to the main thread can arrive after Dispose; it is
        // dropped here.
        if (_disposed) return;

        Rect2D bounds = ContentBounds;
        // With no content there is nothing to fit, so no request is published.
        if (bounds.IsEmpty) return;

        // The complete 2D picture gets this fit — model bounds plus the
        // rendered annotation labels the window reports back through the hook.
        var items = new SectionFitItems();
        items.AddWorldRect(bounds);
        _contributeAnnotations?.Invoke(items);

        // The fit itself is not applied here: ZoomLevel and Pan stay unchanged until a subscriber
        // acts on these items.
        _zoomExtentsRequested.OnNext(items.Items);
    }

    // ── Animation ───────────────────────────────────────────────────────

    public void AnimateTo(double targetZoom, double targetPanX, double targetPanY, Action? onCompleted = null)
    {
        CancelAnimation();
        _isAnimating = true;

        TimeSpan startTime = TimeSpan.Zero;
        double startZoom = ZoomLevel;
        double startPanX = PanX;
        double startPanY = PanY;

        // Always animate via the per-element frame clock. Tests that want to
        // drive a frame push synthetic timestamps from a manual clock;
        // production callers pass the shared impl.
        _animationSubscription = _frameClock.Subscribe(renderingTime =>
        {
            // TimeSpan.Zero marks "not started"; the first frame becomes time 0, so the first
            // frame applied has t = 0 and leaves the values at their start.
            if (startTime == TimeSpan.Zero)
                startTime = renderingTime;

            double elapsedMs = (renderingTime - startTime).TotalMilliseconds;
            double t = Math.Min(1.0, elapsedMs / AnimationDurationMs);
            // Quadratic ease-out: t = 0.5 gives 0.75 of the way, t = 1 gives exactly 1.
            double eased = 1.0 - Math.Pow(1.0 - t, 2);

            ZoomLevel = startZoom + (targetZoom - startZoom) * eased;
            PanX = startPanX + (targetPanX - startPanX) * eased;
            PanY = startPanY + (targetPanY - startPanY) * eased;

            if (t < 1.0)
                return;

            // Snap to the exact targets so the end state does not carry interpolation rounding.
            ZoomLevel = targetZoom;
            PanX = targetPanX;
            PanY = targetPanY;

            // Clear the field and the flag before disposing and before onCompleted. A new
            // AnimateTo started from the callback then finds nothing to cancel and keeps its own
            // subscription.
            var finished = _animationSubscription;
            _animationSubscription = null;
            _isAnimating = false;
            finished?.Dispose();

            onCompleted?.Invoke();
        });
    }

    public void CancelAnimation()
    {
        if (_animationSubscription is null)
            return;

        // Same order as the animation's own finish: the field is nulled before Dispose, so a
        // re-entrant call sees no animation to cancel.
        var subscription = _animationSubscription;
        _animationSubscription = null;
        _isAnimating = false;
        subscription.Dispose();
    }

    // ── IDisposable ─────────────────────────────────────────────────────

    public void Dispose()
    {
        // Set before cancelling and disposing, so a ZoomExtents that runs after this point sees it
        // and returns.
        _disposed = true;
        CancelAnimation();
        _subscriptions.Dispose();
    }
}
