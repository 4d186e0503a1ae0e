/*
 * Records the rectangles a drawing pass occupies, split into drawing objects and annotations plus
 * a combined list. The combined list is used to stack new paths above, below, left or right of
 * what is already placed. The placement helpers move the passed SKPath in place, so callers get
 * the path already positioned. Union helpers report each group's extent for fitting, and Clear
 * resets every list and the queue of deferred draw actions between passes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SkiaSharp;
using SkiaSharp.Views.Desktop;

namespace BeamEC2.WPF.Controls.Skia;

public class SkiaDrawingManager
{
    /// <summary>
    /// Every registered rectangle, objects and annotations alike; all stacking queries search this
    /// list.
    /// </summary>
    private readonly List<SKRect> _totalBounds = [];
    private readonly List<SKRect> _objectBounds = [];
    private readonly List<SKRect> _annotationBounds = [];

    public readonly Action? RedrawAction;
    public bool HasTextBoxGotKeyboardFocus { get; set; }
    public Guid HoveredElement { get; set; }
    public Dictionary<Guid, SKRect> HoverableElements = [];

    /// <summary>
    /// Actions Draw runs after DrawImpl; Clear empties it.
    /// </summary>
    public readonly List<Action<SKCanvas>> DrawingQueue = [];

    public SkiaDrawingManager(Action? redrawAction = null)
    {
        RedrawAction = redrawAction;
    }

    /// <summary>
    /// Moves path down by translateY and draws it, returning the moved bounds (customBounds shifted
    /// the same way when given); nothing is registered, so later stacking ignores it.
    /// </summary>
    public static SKRect DrawPathDownwards(SKCanvas? canvas, float translateY, SKPath path, SKPaint paint, SKRect? customBounds = null)
    {
        var drawnObject = Translate(path, customBounds, translateY: translateY);
        canvas?.DrawPath(path, paint);
        return drawnObject;
    }

    /// <summary>
    /// Draws the path where it is and registers customBounds, or else its tight bounds, as a
    /// drawing object.
    /// </summary>
    public SKRect DrawObject(SKCanvas? canvas, SKPath path, SKPaint paint, SKRect? customBounds = null)
    {
        var bounds = customBounds ?? path.TightBounds;

        canvas?.DrawPath(path, paint);
        AddDrawingObject(bounds);

        return bounds;
    }



    public void DrawAnnotation(SKCanvas? canvas, SKPath path, SKPaint paint, SKRect? customBounds = null)
    {
        canvas?.DrawPath(path, paint);
        AddAnnotation(customBounds ?? path.TightBounds);
    }

    /// <summary>
    /// Places the path beside existing shapes in direction, then draws it and registers the result
    /// as an annotation.
    /// </summary>
    public void DrawAnnotation(SKCanvas? canvas, DrawingDirection direction, SKPath path, SKPaint paint, SKRect? customBounds = null, float x0 = 0f, float y0 = 0f, float margin_x = 0f, float margin_y = 0f)
    {
        var bounds = DrawPath(direction, path, customBounds, x0, y0, margin_x, margin_y);
        canvas?.DrawPath(path, paint);
        AddAnnotation(bounds);
    }

    public SKRect DrawObject(DrawingDirection direction, SKPath path, SKRect? customBounds = null, float x0 = 0f, float y0 = 0f, float margin_x = 0f, float margin_y = 0f)
    {
        var bounds = DrawPath(direction, path, customBounds, x0, y0, margin_x, margin_y);
        AddDrawingObject(bounds);
        return bounds;
    }
    /// <summary>
    /// Offsets path by (x0, y0), then moves it along one axis: Up/Down leave x at 0 and Left/Right
    /// leave y at 0.
    /// </summary>
    private SKRect DrawPath(DrawingDirection direction, SKPath path, SKRect? customBounds, float x0 = 0f, float y0 = 0f, float margin_x = 0f, float margin_y = 0f)
    {
        path.Offset(x0, y0);

        // Down: bottoms 30 and 45 selected by IntersectsWithX with margin 5 give y = 50; Up:
        // smallest top 10, height 12, margin 2 give -4. With no match DefaultIfEmpty yields a zero
        // rectangle, so the edge is 0.
        var y = direction switch
        {
            DrawingDirection.Up => _totalBounds
                .Where(otherBound => otherBound.IntersectsWithX(customBounds ?? path.TightBounds))
                .DefaultIfEmpty()
                .Min(intersectingShape => intersectingShape.Top)
                - (customBounds ?? path.TightBounds).Height - margin_y,
            DrawingDirection.Down => _totalBounds
                .Where(shape => shape.IntersectsWithX(customBounds ?? path.TightBounds))
                .DefaultIfEmpty()
                .Max(intersectingShape => intersectingShape.Bottom)
                + margin_y,
            _ => 0f
        };
        var x = direction switch
        {
            DrawingDirection.Left => _totalBounds
                .Where(shape => shape.IntersectsWithY(customBounds ?? path.TightBounds))
                .DefaultIfEmpty()
                .Min(intersectingShape => intersectingShape.Left)
                - (customBounds ?? path.TightBounds).Width - margin_x,
            DrawingDirection.Right => _totalBounds
                .Where(shape => shape.IntersectsWithY(customBounds ?? path.TightBounds))
                .DefaultIfEmpty()
                .Max(intersectingShape => intersectingShape.Right)
                + margin_x,
            _ => 0f
        };

        // The computed value is applied as an offset to the path's current position.
        return Translate(path, customBounds, x, y);
    }

    /// <summary>
    /// Shifts path by x0 (the shift persists) and returns the largest bottom among shapes
    /// IntersectsWithX selects, or 0 if none.
    /// </summary>
    public float GetYCoordinateDownwards(float x0, SKPath path)
    {
        path.Offset(x0, 0);

        return _totalBounds
            .Where(shape => shape.IntersectsWithX(path.TightBounds))
            .DefaultIfEmpty()
            .Max(intersectingShape => intersectingShape.Bottom);
    }

    /// <summary>
    /// Transforms path in place and returns its new tight bounds, or customBounds mapped by the
    /// same translation.
    /// </summary>
    private static SKRect Translate(SKPath path, SKRect? customBounds, float translateX = 0f, float translateY = 0f)
    {
        var matrix = SKMatrix.CreateTranslation(translateX, translateY);
        path.Transform(matrix);

        if (!customBounds.HasValue)
            return path.TightBounds;

        return matrix.MapRect(customBounds.Value);
    }

    internal void AddDrawingObject(SKRect bounds)
    {
        _objectBounds.Add(bounds);
        _totalBounds.Add(bounds);
    }

    internal void AddAnnotation(SKRect bounds)
    {
        _annotationBounds.Add(bounds);
        _totalBounds.Add(bounds);
    }

    /// <summary>
    /// Union starting from the first object rectangle; SKRect.Empty when none were registered.
    /// </summary>
    internal SKRect GetDrawingObjectBounds()
    {
        if (!_objectBounds.Any())
            return SKRect.Empty;

        var rect = _objectBounds.First();
        _objectBounds.ForEach(x => rect.Union(x));
        return rect;
    }

    internal SKRect GetAnnotationBounds()
    {
        if (!_annotationBounds.Any())
            return SKRect.Empty;

        var rect = _annotationBounds.First();
        _annotationBounds.ForEach(x => rect.Union(x));
        return rect;
    }

    /// <summary>
    /// Without this, the next pass would stack against and fit to the previous pass's rectangles,
    /// and queued actions would repeat.
    /// </summary>
    internal void Clear()
    {
        _objectBounds.Clear();
        _annotationBounds.Clear();
        _totalBounds.Clear();
        DrawingQueue.Clear();
    }

    /// <summary>
    /// Union of objects and annotations, used to size and shift the final output.
    /// </summary>
    internal SKRect GetBounds()
    {
        var rect = new SKRect();
        _totalBounds.ForEach(x => rect.Union(x));
        return rect;
    }

    /// <summary>
    /// Among rectangles whose MidX lies within tolerance of x (x 100, tolerance 5 accepts 95 to
    /// 105), returns the smallest Left, or the largest Right when findLeftmost is false; null if
    /// none match.
    /// </summary>
    public SKRect? GetBoundsNearX(float x, float tolerance, bool findLeftmost = true)
    {
        IEnumerable<SKRect> matchingRects = _totalBounds.Where(b =>
            b.MidX >= x - tolerance && b.MidX <= x + tolerance);

        if (!matchingRects.Any()) 
            return null;

        return findLeftmost 
            ? matchingRects.OrderBy(b => b.Left).First() 
            : matchingRects.OrderByDescending(b => b.Right).First();
    }
}
