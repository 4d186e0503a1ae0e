/*
 * Renders a beam view model with SkiaSharp inside a WPF grid and lays an annotation canvas over
 * the Skia surface in the same cell. Each paint builds a fresh BeamSkiaDrawing from the current
 * view model, the display flags and the hovered element, then sizes both layers to the height it
 * returns. Mouse moves hit-test the drawing's hoverable elements and invalidate only when the
 * hovered element changes. The flag properties and the view model's Redraw stream also invalidate.
 * Hover does nothing until a paint has run, since the paint sets the drawing and matrix that
 * hit-testing reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BeamEC2.WPF.Controls.Skia;
using BeamEC2.WPF.Extensions;
using BeamEC2.WPF.ViewModels;
using BeamEC2.WPF.ViewModels.Visualization;
using ReactiveUI;
using Serilog;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Panel = System.Windows.Controls.Panel;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;

namespace BeamEC2.WPF.Controls;

public class BeamSkiaView : Grid
{
    private readonly SKElement _skElement = new();
    private readonly Canvas _annotationCanvas = new();
    /// <summary>
    /// Rebuilt on every paint; it stays null until the first paint that has a view model, and until
    /// then the mouse handlers return early or skip the redraw.
    /// </summary>
    private BeamSkiaDrawing? _drawing;
    /// <summary>
    /// Total matrix of the canvas at the end of the last paint, including the DPI scale; its
    /// translation is in device pixels and offsets mouse positions in the hit test.
    /// </summary>
    private SKMatrix _matrix;
    /// <summary>
    /// Id of the element under the mouse, or Guid.Empty when there is none; it is passed into each
    /// new drawing.
    /// </summary>
    private Guid _hoveredElement;
    /// <summary>
    /// Wraps SubscribeToRedraw and is reset whenever BeamViewModel changes, because
    /// SubscribeToRedraw reads the view model that is current when it runs.
    /// </summary>
    private readonly LoadedSubscription _redraw;

    public BeamSkiaView()
    {
        _redraw = new LoadedSubscription(this, SubscribeToRedraw);
        // Nearest-neighbour scaling and the layout rounding below keep the Skia bitmap on whole
        // device pixels, and the width check in SkElement_PaintSurface compares against those
        // pixels.
        RenderOptions.SetBitmapScalingMode(_skElement, BitmapScalingMode.NearestNeighbor);
        _skElement.PaintSurface += SkElement_PaintSurface;
        _skElement.UseLayoutRounding = true;
        _skElement.SnapsToDevicePixels = true;

        UseLayoutRounding = true;
        SnapsToDevicePixels = true;

        // Both children share the grid's single cell, so the annotation canvas, added last, sits
        // on top of the Skia surface.
        Children.Add(_skElement);
        Children.Add(_annotationCanvas);
        _skElement.MouseMove += BeamSkiaView_MouseMove;
        MouseLeave += (s, e) =>
        {
            // Leaving the control clears the hover. As in the mouse-move handler, the redraw is
            // skipped while a text box holds keyboard focus.
            _hoveredElement = Guid.Empty;
            if (_drawing != null && !_drawing.DrawingManager.HasTextBoxGotKeyboardFocus)
            {
                _skElement.InvalidateVisual();
            }
        };
    }

    private void BeamSkiaView_MouseMove(object sender, MouseEventArgs e)
    {
        if (_drawing == null) return;

        // The position is in device-independent units, but the matrix translation is in device
        // pixels, so the translation is divided by the density. For example, TransX 30 at density
        // 1.5 moves a mouse X of 120 to 100 before IsInside is tested.
        var p = e.GetPosition(_skElement);

        var (dpiX, dpiY) = GetPixelDensity();

        var possibleElements = _drawing.DrawingManager.HoverableElements
            .Where(tpl => SkiaSharpExtensions.IsInside((float)p.X - _matrix.TransX / dpiX, (float)p.Y - _matrix.TransY / dpiY, tpl.Value)).ToDictionary(x => x.Key, x => x.Value);

        // Don't change anything if the hovered element doesn't change
        if (possibleElements.ContainsKey(_hoveredElement))
        {
            // Keeping the current element while it is still among the hits stops the hover from
            // jumping to another overlapping element that happens to come first.
            return;
        }

        // With no hits this gives Guid.Empty, which clears the hover; with several hits, the first
        // in enumeration order wins.
        var newHoveredElement = possibleElements.Keys.FirstOrDefault(Guid.Empty);

        // Redraw only if the hovered element has changed
        if (_hoveredElement != newHoveredElement)
        {
            _hoveredElement = newHoveredElement;
            // Prevent telling the TextBox we want to use SKCanvas when user is editing
            if (!_drawing.DrawingManager.HasTextBoxGotKeyboardFocus)
            {
                _skElement.InvalidateVisual();
            }
        }
    }

    public static readonly DependencyProperty BeamViewModelProperty = DependencyProperty.Register(
        nameof(BeamViewModel), typeof(BeamViewModel), typeof(BeamSkiaView), new PropertyMetadata(default(BeamViewModel), OnBeamViewModelChanged));

    public BeamViewModel? BeamViewModel
    {
        get => (BeamViewModel?)GetValue(BeamViewModelProperty);
        set => SetValue(BeamViewModelProperty, value);
    }

    private static void OnBeamViewModelChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var s = (BeamSkiaView)sender;
        s._redraw.Reset();
    }

    public bool ShowLongitudinalReinforcement
    {
        get => (bool)GetValue(ShowLongitudinalReinforcementProperty);
        set => SetValue(ShowLongitudinalReinforcementProperty, value);
    }

    public bool ShowShearReinforcement
    {
        get => (bool)GetValue(ShowShearReinforcementProperty);
        set => SetValue(ShowShearReinforcementProperty, value);
    }

    /// <summary>
    /// Each display flag has a callback that only invalidates the Skia element; the new value is
    /// read when the next paint builds its drawing.
    /// </summary>
    public static readonly DependencyProperty ShowLongitudinalReinforcementProperty = DependencyProperty.Register(
        nameof(ShowLongitudinalReinforcement), typeof(bool), typeof(BeamSkiaView), new PropertyMetadata(default(bool), OnShowReinforcementChanged));
    public static readonly DependencyProperty ShowShearReinforcementProperty = DependencyProperty.Register(
        nameof(ShowShearReinforcement), typeof(bool), typeof(BeamSkiaView), new PropertyMetadata(default(bool), OnShowReinforcementChanged));

    private static void OnShowReinforcementChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        var skview = sender as BeamSkiaView;
        skview?._skElement.InvalidateVisual();
    }

    public bool ShowLoads
    {
        get => (bool)GetValue(ShowLoadsProperty);
        set => SetValue(ShowLoadsProperty, value);
    }

    public static readonly DependencyProperty ShowLoadsProperty = DependencyProperty.Register(
        nameof(ShowLoads), typeof(bool), typeof(BeamSkiaView), new PropertyMetadata(default(bool), OnShowLoadsChanged));

    private static void OnShowLoadsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        var skview = sender as BeamSkiaView;
        skview?._skElement.InvalidateVisual();
    }

    public bool DrawCrossSectionHeight
    {
        get => (bool)GetValue(DrawCrossSectionHeightProperty);
        set => SetValue(DrawCrossSectionHeightProperty, value);
    }

    public static readonly DependencyProperty DrawCrossSectionHeightProperty = DependencyProperty.Register(
        nameof(DrawCrossSectionHeight), typeof(bool), typeof(BeamSkiaView), new PropertyMetadata(default(bool), OnDrawCrossSectionHeightChanged));

    private static void OnDrawCrossSectionHeightChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        var skview = sender as BeamSkiaView;
        skview?._skElement.InvalidateVisual();
    }

    public bool DrawSpanLengths
    {
        get => (bool)GetValue(DrawSpanLengthsProperty);
        set => SetValue(DrawSpanLengthsProperty, value);
    }

    public static readonly DependencyProperty DrawSpanLengthsProperty = DependencyProperty.Register(
        nameof(DrawSpanLengths), typeof(bool), typeof(BeamSkiaView), new PropertyMetadata(default(bool), OnDrawSpanLengthsChanged));

    private static void OnDrawSpanLengthsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        var skview = sender as BeamSkiaView;
        skview?._skElement.InvalidateVisual();
    }

    public bool DrawTotalLength
    {
        get => (bool)GetValue(DrawTotalLengthProperty);
        set => SetValue(DrawTotalLengthProperty, value);
    }

    public static readonly DependencyProperty DrawTotalLengthProperty = DependencyProperty.Register(
        nameof(DrawTotalLength), typeof(bool), typeof(BeamSkiaView), new PropertyMetadata(default(bool), OnDrawTotalLengthChanged));

    private static void OnDrawTotalLengthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        var skview = sender as BeamSkiaView;
        skview?._skElement.InvalidateVisual();
    }

    public bool DrawSupportReactions
    {
        get => (bool)GetValue(DrawSupportReactionsProperty);
        set => SetValue(DrawSupportReactionsProperty, value);
    }

    public static readonly DependencyProperty DrawSupportReactionsProperty = DependencyProperty.Register(
        nameof(DrawSupportReactions), typeof(bool), typeof(BeamSkiaView), new PropertyMetadata(default(bool), OnDrawSupportReactionsChanged));

    private static void OnDrawSupportReactionsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        var skview = sender as BeamSkiaView;
        skview?._skElement.InvalidateVisual();
    }
    #region Skia

    private void SkElement_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
    {
        SKCanvas canvas = args.Surface.Canvas;
        // Without a view model the paint returns before the canvas is cleared or the drawing is
        // replaced.
        if (BeamViewModel == null) return;

        var (dpiX, dpiY) = GetPixelDensity();

        // Add scaling validation
        const float scaleTolerance = 0.5f;
        // ActualWidth is in device-independent units. For example, a width of 400 at density 1.25
        // expects 500 device pixels; a surface still 400 wide differs by 100, which exceeds the
        // half-pixel tolerance, so nothing is drawn on that pass.
        float expectedWidth = (float)ActualWidth * dpiX;
        float actualWidth = canvas.DeviceClipBounds.Width;

        if (Math.Abs(expectedWidth - actualWidth) > scaleTolerance)
        {
            return; // Skip drawing until scaling is correct
        }

        // Scaling the canvas lets the drawing work in device-independent units, and the scale
        // becomes part of the matrix saved at the end.
        canvas.Scale(dpiX, dpiY);
        // Cleared on each paint, so anything placed on it by the previous paint is removed before
        // the new drawing, which receives this canvas, runs.
        _annotationCanvas.Children.Clear(); // hack
        canvas.Clear(SKColors.White);
        
        // A new drawing per paint picks up the current flags and hovered element. Loads are
        // limited to load cases marked visible, or to none when ShowLoads is off, and the callback
        // lets the drawing request a repaint.
        _drawing = new BeamSkiaDrawing(BeamViewModel, ShowLoads ? BeamViewModel.LoadCaseManagerViewModel.LoadCaseViewModelsCache.Items.Where(x => x.IsVisible).ToList() : new List<LoadCaseViewModel>(),
            DrawCrossSectionHeight, ShowLongitudinalReinforcement, ShowShearReinforcement, DrawSpanLengths, DrawTotalLength, DrawSupportReactions, _hoveredElement,
            () => _skElement.InvalidateVisual(), _annotationCanvas, BeamViewModel.SpansViewModel.BaselineEdge);
        // The returned height sizes both layers, so the control grows with the content and the
        // annotation canvas covers the same area as the Skia surface.
        float height = _drawing.DrawAndReturnHeight(canvas, dpiX, dpiY);
        _skElement.Height = height;
        _annotationCanvas.Height = height; // Set the height of the annotation canvas to match the skia element 

        _matrix = canvas.TotalMatrix;
    }

    #endregion

    /// <summary>
    /// Reads the device scale from TransformToDevice, for example 1.5 at 144 DPI. It falls back to
    /// 1 while the control is not connected to a presentation source.
    /// </summary>
    private (float dpiX, float dpiY) GetPixelDensity()
    {
        var source = PresentationSource.FromVisual(this);
        if (source == null) return (1.0f, 1.0f);

        var transform = source.CompositionTarget;
        if (transform == null) return (1.0f, 1.0f);

        var matrix = transform.TransformToDevice;
        return ((float)matrix.M11, (float)matrix.M22);
    }

    private IDisposable? SubscribeToRedraw()
    {
        var beamVm = BeamViewModel;
        if (beamVm == null) return null;

        // Invalidation is moved onto the main-thread scheduler because InvalidateVisual must run
        // on the UI thread. Errors are logged by message only and end the subscription.
        return beamVm.Redraw
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Do(_ => _skElement.InvalidateVisual())
            .Subscribe(
                onNext: _ => { },
                onError: ex => { Log.Error(ex.Message); }
            );
    }
}
