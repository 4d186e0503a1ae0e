using System;
using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Visualization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive.Disposables;

namespace ZalroNo.Section.Core.ViewModels.Visualization;

/// <summary>
/// The pan/zoom state of the strain-force canvas, kept as a view-model that
/// owns no rendering: the view reports its viewport size, wheel zooms and drag
/// deltas, and binds to <see cref="Zoom"/>, <see cref="PanX"/>,
/// <see cref="PanY"/> and the percentage readout.
///
/// The pan offset is clamped so that a zoomed sheet always covers the panel;
/// at 1x there is nothing to pan.
/// </summary>
public partial class StrainForceViewportViewModel : ReactiveObject, IDisposable
{
    public const double MinZoom = 1;
    public const double MaxZoom = 4;
    /// <summary>The factor one wheel notch multiplies the zoom by.</summary>
    public const double ZoomStep = 1.2;

    /// <summary>
    /// A clamped zoom target closer to the current zoom than this is a no-op.
    /// </summary>
    private const double ZoomEpsilon = 1e-6;

    private readonly CompositeDisposable _subscriptions = new();

    private double _frameWidth;
    private double _frameHeight;

    [Reactive] private double _zoom = MinZoom;
    [Reactive] private double _panX;
    [Reactive] private double _panY;
    [Reactive] private string _zoomPercentage;
    [Reactive] private bool _canFit;
    public StrainForceViewportViewModel()
    {
        _zoomPercentage = SectionFitMath.FormatZoomPercentage(MinZoom);

        this.WhenAnyValue(x => x.Zoom)
            .Subscribe(z => ZoomPercentage = SectionFitMath.FormatZoomPercentage(z))
            .DisposeWith(_subscriptions);

        // The epsilon lets a zoom that floating-point stepping has left just above 1 still count
        // as fitted. For example, 1.2 / 1.2 may not return exactly 1, and Math.Clamp leaves that
        // value alone.
        this.WhenAnyValue(x => x.Zoom, x => x.PanX, x => x.PanY)
            .Subscribe(_ => CanFit = Zoom > 1.0 + ZoomEpsilon || PanX != 0 || PanY != 0)
            .DisposeWith(_subscriptions);

        _subscriptions.SubscribeCommandErrors(
            new IHandleObservableErrors[] { ZoomInCommand, ZoomOutCommand, FitCommand });
    }

    // The zoom-in / zoom-out buttons step from whatever zoom the wheel had
    // left the viewport at.
    [ReactiveCommand]
    private void ZoomIn() => SetZoom(Zoom * ZoomStep);

    [ReactiveCommand]
    private void ZoomOut() => SetZoom(Zoom / ZoomStep);
    [ReactiveCommand]
    private void Fit()
    {
        Zoom = MinZoom;
        PanX = 0;
        PanY = 0;
    }

    /// <summary>The size of the live viewport; non-positive sizes are ignored.</summary>
    public void SetFrame(double width, double height)
    {
        // A collapsed or unmeasured panel keeps the last valid frame, so the pan bounds do not
        // drop to zero.
        if (width <= 0 || height <= 0)
        {
            return;
        }

        _frameWidth = width;
        _frameHeight = height;
        ClampPan();
    }

    public void SetZoom(double zoom)
    {
        // Unlike ZoomAt, this keeps no point fixed. The pan is only clamped to the new bounds.
        Zoom = Math.Clamp(zoom, MinZoom, MaxZoom);
        ClampPan();
    }

    /// <summary>
    /// Zoom by <paramref name="zoomFactor"/> keeping the panel point under
    /// (<paramref name="cursorX"/>, <paramref name="cursorY"/>) fixed. With
    /// <c>ratio</c> the new zoom over the old, the pan becomes
    /// <c>panX' = cursorX - (cursorX - panX) * ratio</c>.
    /// </summary>
    public void ZoomAt(double cursorX, double cursorY, double zoomFactor)
    {
        var previous = Zoom;
        var current = Math.Clamp(previous * zoomFactor, MinZoom, MaxZoom);

        // When the zoom is already pinned at MinZoom or MaxZoom, the clamped target equals the
        // current zoom, so the pan is left as it was rather than shifted by a ratio of 1.
        if (Math.Abs(current - previous) < ZoomEpsilon)
        {
            return;
        }

        // The ratio and both pans are computed from the old zoom and pan. Zoom is set after them
        // and before ClampPan, because the clamp bounds depend on the new zoom. For example,
        // zooming from 1 to 1.2 at cursorX 100 with panX 0 gives panX' = 100 − 100 × 1.2 = −20.
        var ratio = current / previous;
        PanX = cursorX - (cursorX - PanX) * ratio;
        PanY = cursorY - (cursorY - PanY) * ratio;
        Zoom = current;
        ClampPan();
    }

    /// <summary>Shift the viewport by a drag delta, clamped to the scaled sheet.</summary>
    public void PanBy(double dx, double dy)
    {
        PanX += dx;
        PanY += dy;
        ClampPan();
    }

    /// <summary>A zoomed sheet larger than the panel pans inside [-(zoom-1)*frame, 0].</summary>
    private void ClampPan()
    {
        double ClampAxis(double pan, double frame)
        {
            var maxPan = frame * (Zoom - 1);

            // At zoom 1, or before any frame has been set (frame 0), maxPan is 0 and the pan is
            // forced to 0. With frame 400 at zoom 2, the pan is kept within [−400, 0].
            return maxPan <= 0 ? 0 : Math.Clamp(pan, -maxPan, 0);
        }

        PanX = ClampAxis(PanX, _frameWidth);
        PanY = ClampAxis(PanY, _frameHeight);
    }

    public void Dispose() => _subscriptions.Dispose();
}
