/*
 * Renders a drawing in measuring passes followed by a real pass. Subclasses implement DrawImpl,
 * which may get a null canvas, in which case only the rectangles registered in the shared
 * SkiaDrawingManager are collected. GetScale and Fit repeat such passes to find a scale at which
 * the drawing objects, plus the annotations reaching past them, fit an available rectangle. The
 * public entry points then translate the canvas and draw again for the screen, a sized canvas or
 * an SVG stream, clearing the manager between measuring and drawing. Protected helpers build arrow
 * paths, place labels and create bound WPF text boxes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using BeamEC2.Utilities.Extensions;
using System.IO;
using BeamEC2.WPF.ViewModels;
using BeamEC2.WPF.ViewModels.Reinforcement;

namespace BeamEC2.WPF.Controls.Skia;

public abstract class SkiaDrawingBase
{
    /// <summary>
    /// Store that every pass writes its rectangles and deferred draw actions into; the scaling
    /// logic and the helpers below read it.
    /// </summary>
    public SkiaDrawingManager DrawingManager;

    protected const float StackPanelHeight = 17.96f;
    protected const double PointLoadMaxHeight = 50;
    protected const double PointLoadMinHeight = 20;
    protected const float ArrowDx = 5;
    protected const float ArrowDy = 10;

    /// <summary>
    /// Text boxes made by GetTextBox in the last pass; Draw clears their bindings before redrawing
    /// so earlier boxes stop tracking the view model.
    /// </summary>
    private readonly List<Control> _bindings = new List<Control>();

    public SkiaDrawingBase(Action? redrawAction = null)
    {
        DrawingManager = new SkiaDrawingManager(redrawAction);
    }

    internal abstract void DrawImpl(SKCanvas canvas, float scale);

    /// <summary>
    /// One pass: with a null canvas it only collects rectangles in DrawingManager, with a real
    /// canvas it also paints.
    /// </summary>
    internal void Draw(SKCanvas canvas, float scale)
    {
        _bindings.ForEach(x => BindingOperations.ClearAllBindings(x));
        _bindings.Clear();

        DrawImpl(canvas, scale);

        // Deferred actions run after DrawImpl, so whatever they paint lies over its output.
        foreach (var item in DrawingManager.DrawingQueue)
            item(canvas);
    }

    public void CalculateScaleAndDraw(SKCanvas canvas, float dpiX, float dpiY)
    {
        // GetScale translates this canvas as a side effect, so the following Draw lands fitted and
        // centred in the clip bounds.
        var scale = GetScale(canvas, (SKRect)canvas.DeviceClipBounds);
        Draw(canvas, scale);
    }

    public SKRect DrawAndReturnBounds(SKCanvas canvas, SKRect maxSize, float dpiX, float dpiY)
    {
        var scale = GetScale(null, maxSize);
        Draw(null, scale);
        // GetBounds unions object and annotation rectangles; Clear then empties the manager so the
        // real pass starts without stale rectangles or queued actions.
        var bounds = DrawingManager.GetBounds();
        DrawingManager.Clear();
        // Translating by the negated top-left puts the measured content at the origin, e.g. bounds
        // starting at (-20, 5) shift by (20, -5).
        canvas.Translate(-bounds.Left, -bounds.Top);
        Draw(canvas, scale);
        return bounds;
    }

    public float DrawAndReturnHeight(SKCanvas canvas, float dpiX, float dpiY)
    {
        // The span from float.MinValue to float.MaxValue overflows to an infinite height, so Fit's
        // scaleY is infinite and the width alone sets the scale.
        var availableSize = new SKRect(
            left: 0,
            top: float.MinValue,
            right: canvas.DeviceClipBounds.Width / dpiX,
            bottom: float.MaxValue
        );
        var scale = GetScale(null, availableSize);
        Draw(null, scale);
        var bounds = DrawingManager.GetBounds();
        DrawingManager.Clear();
        canvas.Translate(-bounds.Left, -bounds.Top);
        Draw(canvas, scale);
        return bounds.Height;
    }

    /// <summary>
    /// A first Fit at trial scale 1, then up to three more each fed the previous result, because
    /// the annotation margins Fit subtracts are measured at the trial scale and so move with it.
    /// </summary>
    private float GetScale(SKCanvas? canvas, SKRect availableSize)
    {
        var (scale, drawingObjectsBounds, annotationBounds, newAvailableSize) = Fit(availableSize, 1);

        for (int i = 0; i < 3; i++)
        {
            var (newScale, _, _, _) = Fit(availableSize, scale);

            //0.1% accuracy
            var hasConverged = Math.Abs(newScale - scale) <= 0.001f * scale;

            // Example: 2.000 then 2.001 differ by 0.001, within 0.1% of 2.0 (0.002), so 2.001 is
            // kept and the loop stops.
            scale = newScale;

            if (hasConverged)
                break;
        }


        // Uses the bounds from the trial-1 Fit: shifts by the annotation rectangle's top-left,
        // then by half the space left after scaling the objects, centring them; with a null canvas
        // nothing moves.
        canvas?.Translate(-annotationBounds.Left, -annotationBounds.Top);
        canvas?.Translate(
            0.5f * (newAvailableSize.Width - scale * drawingObjectsBounds.Width),
            0.5f * (newAvailableSize.Height - scale * drawingObjectsBounds.Height));

        return scale;
    }

    /// <summary>
    /// Measures at scale trial, clears the manager, shrinks availableSize by how far annotations
    /// reach past the objects on each side, and returns the scale that fits the objects into the
    /// rest.
    /// </summary>
    private (float scale, SKRect drawingObjectBounds, SKRect annotationBounds, SKRect newAvailableSize) Fit(SKRect availableSize, float trial)
    {
        Draw(null, trial);
        var drawingObjectBounds = DrawingManager.GetDrawingObjectBounds();

        var annotatationBounds = DrawingManager.GetAnnotationBounds();
        DrawingManager.Clear();

        // Each margin is zero when annotations stay inside the objects on that side; objects top
        // 10 with annotations top -15 give 25.
        var annotationOffsetTop = Math.Max(0, drawingObjectBounds.Top - annotatationBounds.Top);
        var annotationOffsetLeft = Math.Max(0, drawingObjectBounds.Left - annotatationBounds.Left);
        var annotationOffsetBottom = Math.Max(0, annotatationBounds.Bottom - drawingObjectBounds.Bottom);
        var annotationOffsetRight = Math.Max(0, annotatationBounds.Right - drawingObjectBounds.Right);

        var newAvailableSize = new SKRect(
            left: availableSize.Left + annotationOffsetLeft,
            top: availableSize.Top + annotationOffsetTop,
            right: availableSize.Right - annotationOffsetRight,
            bottom: availableSize.Bottom - annotationOffsetBottom
        );

        // Dividing by trial recovers the size at scale 1: width 720 and objects 400 wide at trial
        // 2 give 720 / 200 = 3.6; the smaller axis wins.
        var scaleX = newAvailableSize.Width / (drawingObjectBounds.Width / trial);
        var scaleY = newAvailableSize.Height / (drawingObjectBounds.Height / trial);
        var scale = Math.Min(scaleX, scaleY);

        // A scale rejected by IsNumeric, or not above zero, falls back to 1.
        if (!((double)scale).IsNumeric())
            scale = 1;

        if (scale <= 0)
            scale = 1;

        return (scale, drawingObjectBounds, annotatationBounds, newAvailableSize);
    }

    /// <summary>
    /// Writes an SVG of exactly width by height, with the drawing fitted and centred in it.
    /// </summary>
    public void SaveSvgImage(int width, int height, Stream stream)
    {

        using (var canvas = SKSvgCanvas.Create(SKRect.Create(width, height), stream))
        {
            CalculateScaleAndDraw(canvas, dpiX: 1, dpiY: 1);
        }
    }
    /// <summary>
    /// Writes an SVG of fixed width whose height is the measured drawing height at the scale that
    /// fits that width.
    /// </summary>
    public void SaveSvgImage(int width, Stream stream)
    {
        var availableSize = new SKRect(
            left: 0,
            top: float.MinValue,
            right: width,
            bottom: float.MaxValue
        );
        var scale = GetScale(null, availableSize);
        Draw(null, scale);
        var drawingObjectsBounds = DrawingManager.GetBounds();
        DrawingManager.Clear();

        using (var wstream = new SKManagedWStream(stream))
        using (var canvas = SKSvgCanvas.Create(SKRect.Create(width, drawingObjectsBounds.Height), wstream))
        {
            // The measured top-left is moved to the SVG origin, so content starts at the top edge.
            canvas.Translate(-drawingObjectsBounds.Left, -drawingObjectsBounds.Top);
            Draw(canvas, scale);
        }
    }

    /// <summary>
    /// Box of the annotation's rounded value text, its bottom centre on textPoint, rotated about
    /// that point by the annotation line's angle.
    /// </summary>
    protected static SKRect GetTextBounds(CSAnnotation annotation, SKPoint textPoint)
    {
        var text = annotation.PropertyValue.RoundToDisplayString(0, 1);
        var textBounds = SKRect.Empty;
        Paints.BlackTextPaint.MeasureText(text, ref textBounds);

        //  Text zentrieren
        textBounds.Offset(-textBounds.Left, -textBounds.Top);
        // The box now starts at the origin; this makes it span -w/2..w/2 and -h..0, so adding
        // textPoint puts its bottom centre there.
        textBounds.Offset(-textBounds.MidX, -textBounds.Height);
        textBounds.Offset(textPoint);

        // MapRect returns the axis-aligned bounds of the rotated box, larger than the text at
        // angles other than multiples of 90.
        var matrix = SKMatrix.CreateRotationDegrees(annotation.AnnotationLine.Angle, textPoint.X, textPoint.Y);
        return matrix.MapRect(textBounds);
    }

    /// <summary>
    /// Draws text anchored at (x, y), optionally over a LabelPaint box, and registers the padded
    /// box as an annotation, so labels count toward fitting even with a null canvas.
    /// </summary>
    protected void DrawLabel(SKCanvas? canvas, SKPaint paint, string text, float x, float y, SKTextAlign align = SKTextAlign.Center, VerticalAlignment verticalAlignment = VerticalAlignment.Center, bool drawRect = true)
    {
        var point = new SKPoint(x, y);


        var textBounds = new SKRect();
        // Measured with BlackTextPaint whatever paint is passed, so the box is sized for that
        // paint's text size.
        Paints.BlackTextPaint.MeasureText(text, ref textBounds);
        // -Top is the text height above its baseline, used to turn the anchor y into a baseline
        // position.
        var offset = -textBounds.Top;

        switch (align)
        {
            case SKTextAlign.Left:
                textBounds.Offset(point.X - 0f * textBounds.Width, 0);
                break;
            case SKTextAlign.Center:
                textBounds.Offset(point.X - 0.5f * textBounds.Width, 0);
                break;
            case SKTextAlign.Right:
                textBounds.Offset(point.X - 1f * textBounds.Width, 0);
                break;
            default:
                break;
        }

        // Top puts the text above y, Center around y and Bottom below y by moving the baseline;
        // Stretch leaves the baseline at y.
        switch (verticalAlignment)
        {
            case VerticalAlignment.Top:
                point.Offset(0, offset - 1.0f * textBounds.Height);
                textBounds.Offset(0, y + 0.5f * offset - 0.5f * textBounds.Height - 1.5f);
                break;
            case VerticalAlignment.Center:
                point.Offset(0, offset - 0.5f * textBounds.Height);
                textBounds.Offset(0, y + 0.5f * offset);
                break;
            case VerticalAlignment.Bottom:
                point.Offset(0, offset - 0.0f * textBounds.Height); //align left top corner
                textBounds.Offset(0, y + 0.5f * offset + 0.5f * textBounds.Height - 1.5f);
                break;
            case VerticalAlignment.Stretch:
                break;
            default:
                break;
        }

        // Three units of padding on each side before drawing and registering.
        textBounds.Inflate(3, 3);

        if (drawRect)
            canvas?.DrawRect(textBounds, Paints.LabelPaint);

        // Center keeps the caller's paint; other alignments copy its antialiasing, colour and size
        // into a paint with the matching TextAlign, so x is the correct edge.
        canvas?.DrawText(text, point, align == SKTextAlign.Center ? paint : new SKPaint
        {
            IsAntialias = paint.IsAntialias,
            Color = paint.Color,
            TextSize = paint.TextSize,
            TextAlign = align
        });
        DrawingManager.AddAnnotation(textBounds);
    }

    /// <summary>
    /// TextBox bound to propertyName on viewModel; the converter is looked up by resource key
    /// (FindResource throws if missing), an empty name means none, and isOneWay both disables the
    /// box and makes the binding one-way.
    /// </summary>
    protected TextBox GetTextBox(IViewModelBase viewModel, string propertyName, string converter = "LengthToDoubleConverter", bool isOneWay = false, string stringFormat = "", SolidColorBrush? background = null, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center)
    {
        var txt = new TextBox
        {
            Margin = new Thickness(-1, 0, -1, 0),
            BorderThickness = new Thickness(1),
            Background = background ?? Brushes.White,
            BorderBrush = Brushes.Transparent,
            IsEnabled = !isOneWay,
            DataContext = viewModel,
            MinWidth = 0,
            Padding = new Thickness(0),
            HorizontalAlignment = horizontalAlignment,
        };
        var binding = new Binding(propertyName)
        {
            Converter = string.IsNullOrEmpty(converter) ? null : (IValueConverter)Application.Current.FindResource(converter),
            Mode = isOneWay ? BindingMode.OneWay : BindingMode.TwoWay,
            StringFormat = stringFormat
        };
        txt.SetBinding(TextBox.TextProperty, binding);
        // Registered so the next Draw clears this binding.
        _bindings.Add(txt);

        txt.StyleTextBoxAsTextBlockWhenNotFocused(DrawingManager);
        return txt;
    }

    /// <summary>
    /// Adds uiElement centred on textPoint and returns its box in drawing coordinates; canvas
    /// translation is divided by scale: TransX 100, ScaleX 2, textPoint.X 40, width 20 give left 50
    /// + 30 = 80.
    /// </summary>
    protected static SKRect PositionControl(SKCanvas? canvas, Canvas annotationCanvas, SKPoint textPoint, UIElement uiElement, float width = 0, float height = 0)
    {
        var matrix = canvas?.TotalMatrix ?? SKMatrix.Empty;
        var tx = matrix.TransX;
        var ty = matrix.TransY;
        var scaleX = matrix.ScaleX;
        var scaleY = matrix.ScaleY;

        var x = textPoint.X - 0.5f * width;
        var y = textPoint.Y - 0.5f * height;

        annotationCanvas.Children.Add(uiElement);
        Canvas.SetLeft(uiElement, tx / scaleX + x);
        Canvas.SetTop(uiElement, ty / scaleY + y);

        return new SKRect(
            left: x,
            top: y,
            right: x + width,
            bottom: y + height
        );
    }

    /// <summary>
    /// Passes the absolute amplitude to LinInterp with the PointLoadMinHeight and
    /// PointLoadMaxHeight limits, so the sign does not change the arrow size.
    /// </summary>
    protected static SKPath GetPointLoadPath(double amplitude, double minAmplitude, double maxAmplitude)
        => GetPointLoadPath(
            loadHeight: DoubleMixins.LinInterp(Math.Abs(amplitude),
                minAmplitude,
                maxAmplitude,
                SkiaDrawingBase.PointLoadMinHeight,
                SkiaDrawingBase.PointLoadMaxHeight
            )
        );

    /// <summary>
    /// Downward arrow: a shaft of loadHeight from the origin (positive y is down), with the head's
    /// tip at the shaft end.
    /// </summary>
    protected static SKPath GetPointLoadPath(double loadHeight)
    {
        // Capped by loadHeight so a short shaft keeps a head no longer than itself: loadHeight 8
        // gives dx 5, dy 8.
        var dx = Math.Min(loadHeight, ArrowDx);
        var dy = Math.Min(loadHeight, ArrowDy);

        // Invariant formatting keeps '.' as the decimal separator that SVG path data needs in
        // every culture.
        return SKPath.ParseSvgPathData(
             FormattableString.Invariant($"M0,0 v{loadHeight} m-{dx},-{dy} l{dx},{dy} l{dx},{-dy}")
            );
    }

    /// <summary>
    /// Quadratic curve from the origin down to (0, arrowHeight) bulging right, with its head at the
    /// origin; heights run from 25 up to PointLoadMaxHeight.
    /// </summary>
    protected static SKPath GetPointMomentPath(double amplitude, double minAmplitude, double maxAmplitude)
    {
        var arrowHeight = DoubleMixins.LinInterp(Math.Abs(amplitude),
                minAmplitude,
                maxAmplitude,
                25,
                SkiaDrawingBase.PointLoadMaxHeight
            );

        // (x, y) is the direction from the origin to the curve's control point; arrowHeight 40
        // gives s 20, x 24, y 20.
        var s = arrowHeight * 0.5;
        var x = (arrowHeight - s) * 1.2;
        var y = arrowHeight - s;

        // atan(x/y) is the curve's start tangent measured from straight down; negating it turns
        // the head wings, defined pointing down, onto that tangent, about -50.2 degrees above.
        var angle = -Math.Atan((x - 0) / y) * 180 / Math.PI; //degrees
        var mx = SKMatrix.CreateRotationDegrees((float)(angle + 4));

        var startPoint = mx.MapPoint(new SKPoint(-ArrowDx, ArrowDy));
        var endPoint = mx.MapPoint(new SKPoint(ArrowDx, ArrowDy));

        var x1 = startPoint.X;
        var y1 = startPoint.Y;
        var x3 = endPoint.X;
        var y3 = endPoint.Y;

        return SKPath.ParseSvgPathData(
             FormattableString.Invariant($"M0,0 Q{x},{0.5 * arrowHeight} 0,{arrowHeight} M{x1},{y1} L0,0 L{x3},{y3}")
            );
    }
}
