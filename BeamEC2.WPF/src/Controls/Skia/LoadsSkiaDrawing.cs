/*
 * Draws a beam's active loads from every load case on a SkiaSharp canvas: uniform and trapezoidal
 * distributed loads, point loads and point moments. The constructor scans all active loads once
 * and keeps the smallest and largest absolute amplitude of each kind, so each drawn size is scaled
 * against the other loads of its kind. DrawImpl stores the canvas and scale in fields and then
 * draws the four kinds in a fixed order. Each draw method builds a path, lets the drawing manager
 * position it, paints it according to the hover state and records a hoverable region keyed by load
 * id. A hovered load gets a deferred bold outline and WPF text boxes bound to its values on the
 * annotation canvas, while the other loads are faded.
 */
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.Extensions;
using BeamEC2.WPF.ViewModels;
using BeamEC2.WPF.ViewModels.Loads;
using BeamEC2.WPF.ViewModels.Visualization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TextBox = System.Windows.Controls.TextBox;

namespace BeamEC2.WPF.Controls.Skia;

public class LoadsSkiaDrawing : SkiaDrawingBase
{
    /// <summary>
    /// Base stroke width for every load outline; half of it pads bounding boxes so the stroke is
    /// not clipped, and hovered loads add 1 or 2 to it.
    /// </summary>
    private const float LoadStrokeThickness = 1.5f;

    private readonly IReadOnlyCollection<LoadCaseViewModel> _loadCaseViewModels;
    private readonly float _beamHeight;
    /// <summary>
    /// Id of the load under the pointer, or Guid.Empty when none is hovered; this choice decides
    /// between full drawing with labels, faded drawing, or text-box editing for each load.
    /// </summary>
    private readonly Guid _hoveredObject;

    /// <summary>
    /// Smallest and largest absolute point-load amplitude (kN) over active loads of all cases,
    /// passed to the path builder so arrow sizes are relative to each other.
    /// </summary>
    private readonly double _minPointLoad;
    private readonly double _maxPointLoad;

    private readonly double _minPointMoment;
    private readonly double _maxPointMoment;

    /// <summary>
    /// Shared range for uniform and trapezoidal loads (kN/m), so both kinds use one height scale.
    /// </summary>
    private readonly double _minDistributedLoad;
    private readonly double _maxDistributedLoad;

    private readonly BeamViewModel _beamViewModel;
    private readonly Canvas _annotationCanvas;

    /// <summary>
    /// Paths drawn during the current DrawImpl call, kept so their horizontal spans can be sent to
    /// the manager once all loads are drawn.
    /// </summary>
    private readonly List<SKPath> _drawnLoadPaths = new();
    /// <summary>
    /// Set at the start of each DrawImpl call and read by the helper methods; before the first draw
    /// it is null and the null-conditional calls draw nothing.
    /// </summary>
    private SKCanvas? _canvas;
    private float _scale;

    public LoadsSkiaDrawing(BeamViewModel beamViewModel, SkiaDrawingManager drawingManager, Canvas annotationCanvas,
        IReadOnlyCollection<LoadCaseViewModel> loadCases, float beamHeight, Guid hoveredObject) : base(null)
    {
        DrawingManager = drawingManager;
        _beamViewModel = beamViewModel;
        _annotationCanvas = annotationCanvas;
        _loadCaseViewModels = loadCases;
        _beamHeight = beamHeight;
        _hoveredObject = hoveredObject;

        // Inactive loads are left out, and the sign is dropped so an upward and a downward load of
        // equal size get the same height. DefaultIfEmpty gives one 0 when there are no active
        // point loads, so Min and Max do not throw and both become 0.
        var pointLoadAmplitudes = loadCases
            .SelectMany(lc => lc.PointLoads)
            .Where(x => !x.IsInactivated)
            .Select(x => Math.Abs(x?.Amplitude.Kilonewtons ?? 0)).DefaultIfEmpty().ToList();
        _minPointLoad = pointLoadAmplitudes.Min();
        _maxPointLoad = pointLoadAmplitudes.Max();

        var pointMomentAmplitudes = loadCases
            .SelectMany(lc => lc.PointMoments)
            .Where(x => !x.IsInactivated)
            .Select(x => Math.Abs(x?.Amplitude.KilonewtonMeters ?? 0)).DefaultIfEmpty().ToList();
        _minPointMoment = pointMomentAmplitudes.Min();
        _maxPointMoment = pointMomentAmplitudes.Max();

        // Each active trapezoidal load adds both end amplitudes, so the range covers the larger
        // and smaller end as well as every uniform load. DefaultIfEmpty sits before the projection
        // here, so an empty set gives a single default amplitude that then goes through
        // KilonewtonsPerMeter.
        var distributedAmplitudes = loadCases
            .SelectMany(lc => new[]
                {
                    lc.UniformLoads.Where(x => !x.IsInactivated).Select(ul => ul.Amplitude),
                    lc.TrapezoidalLoads.Where(x => !x.IsInactivated).Select(ul => ul.AmplitudeQ0),
                    lc.TrapezoidalLoads.Where(x => !x.IsInactivated).Select(ul => ul.AmplitudeQ1)
                }
                .SelectMany(x => x)
            ).DefaultIfEmpty()
            .Select(x => Math.Abs(x.KilonewtonsPerMeter))
            .ToList();
        _minDistributedLoad = distributedAmplitudes.Min();
        _maxDistributedLoad = distributedAmplitudes.Max();
    }

    internal override void DrawImpl(SKCanvas canvas, float scale)
    {
        // Store canvas and scale for the helpers, and clear the path list because this instance
        // can be drawn more than once.
        _canvas = canvas;
        _scale = scale;
        _drawnLoadPaths.Clear();

        // SingleOrDefault throws if more than one view model carries the self-weight load case;
        // null means self-weight is not shown.
        LoadCaseViewModel? selfweightLoadCase = _loadCaseViewModels.SingleOrDefault(lcVM => lcVM.LoadCase == LoadService.SelfWeightLoadCase);

        // The order is fixed: distributed loads are drawn first and point loads and moments after
        // them, so the latter are painted on top.
        DrawUniformLoads(selfweightLoadCase);
        DrawTrapezoidalLoads();
        DrawPointLoads();
        DrawPointMoments();

        foreach (SKPath drawnLoadPath in _drawnLoadPaths)
        {
            // Each annotation spans the path's tight horizontal extent, widened by half the stroke
            // on both sides, with zero height at y = 0.
            DrawingManager.AddAnnotation(new SKRect(drawnLoadPath.TightBounds.Left - 0.5f * LoadStrokeThickness, 0,
                drawnLoadPath.TightBounds.Right + 0.5f * LoadStrokeThickness, 0));
        }
    }

    /// <summary>
    /// Self-weight loads get a "g=" label and are not registered as hoverable, so they can be shown
    /// but not picked.
    /// </summary>
    private void DrawUniformLoads(LoadCaseViewModel? selfweightLoadCase)
    {
        // Sorting puts self-weight loads first and then longer loads before shorter ones; e.g. a
        // 0–6000 mm load is handled before a 1000–3000 mm load in the same group.
        var uniformLoadInfo = _loadCaseViewModels
            .SelectMany(lcVM => lcVM.UniformLoads
                .Where(load => !load.IsInactivated).Select(load => (lcVM, load)))
            .OrderByDescending(x => x.lcVM.LoadCase == LoadService.SelfWeightLoadCase ? 1 : 0)
            .ThenByDescending(x => x.load.X1_Global - x.load.X0_Global);

        foreach ((LoadCaseViewModel loadCaseVM, UniformLoadViewModel loadVM) in uniformLoadInfo)
        {
            var load = loadVM.UniformLoad;
            // Global positions in millimetres times the scale give drawing units; with scale 0.1 a
            // load from 1000 to 4000 mm covers x0 = 100 to x1 = 400.
            float x0 = _scale * (float)load.X0_Global.Millimeters;
            float x1 = _scale * (float)load.X1_Global.Millimeters;

            // Passing the same amplitude at both ends gives a rectangle of equal arrows; the end
            // heights are not needed for uniform loads.
            var (loadPath, _, _) = GetTrapezoidalLoadPath(load.Amplitude.KilonewtonsPerMeter,
                load.Amplitude.KilonewtonsPerMeter,
                x1 - x0, _minDistributedLoad, _maxDistributedLoad);

            // The rectangle given to DrawObject spans x0..x1 across and the path's tight height
            // plus half a stroke at top and bottom.
            SKRect loadPathBounds = DrawingManager.DrawObject(DrawingDirection.Up,
                loadPath, new SKRect(x0, loadPath.TightBounds.Top - 0.5f * LoadStrokeThickness, x1,
                    loadPath.TightBounds.Bottom + 0.5f * LoadStrokeThickness), x0);

            // Enlarge bounds to account for arrow heads and paint stroke width
            loadPathBounds.Inflate(0, LoadStrokeThickness);

            bool isHovered = load.Id == _hoveredObject;

            // The hovered load gets a stroke one unit thicker; this paint is also captured by the
            // queued lambda below.
            var borderPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(loadCaseVM.LoadCase.StrokeBrush),
                StrokeWidth = LoadStrokeThickness + (isHovered ? 1 : 0)
            };
            if (isHovered)
            {
                // Adding the outline to the manager's queue instead of drawing now lets it be
                // painted at a later stage; the text boxes then replace the bounds so hovering
                // still holds while the pointer is over them.
                DrawingManager.DrawingQueue.Add(canvas => canvas?.DrawPath(loadPath, borderPaint));
                loadPathBounds = PlaceUniformLoadTextBoxes(loadVM, loadPathBounds);
            }
            else
            {
                // A load counts as self-weight when the self-weight case's load list contains it,
                // and its label then gets a "g=" prefix.
                string loadText = selfweightLoadCase is not null && selfweightLoadCase.LoadCase.Loads.Contains(load)
                    ? $"g={load.Amplitude.ToUnitValue(0, 1).ToText()}"
                    : $"{load.Amplitude.ToUnitValue(0, 1).ToText()}";
                // Labels are drawn only when nothing is hovered; if another load is hovered this
                // one is drawn at alpha 51 of 255 without a label.
                if (_hoveredObject == Guid.Empty)
                {
                    _canvas?.DrawPath(loadPath, borderPaint);
                    DrawLabel(loadText, loadPath);
                }
                else
                {
                    _canvas?.DrawPath(loadPath, new SKPaint
                    {
                        IsAntialias = true,
                        Style = SKPaintStyle.Stroke,
                        Color = SKColor.Parse(loadCaseVM.LoadCase.StrokeBrush).WithAlpha(51),
                        StrokeWidth = LoadStrokeThickness
                    });
                }
            }

            _drawnLoadPaths.Add(loadPath);
            if (loadCaseVM != selfweightLoadCase)
            {
                // The last assignment for an id wins if the same id is met twice.
                DrawingManager.HoverableElements[load.Id] = loadPathBounds;
            }
        }
    }

    /// <summary>
    /// Adds bound text boxes for amplitude, start and end to the annotation canvas, centred
    /// vertically on the load, and returns their combined horizontal extent in drawing coordinates.
    /// </summary>
    private SKRect PlaceUniformLoadTextBoxes(UniformLoadViewModel loadVM, SKRect bounds)
    {
        var tbA = GetTextBox(loadVM, nameof(loadVM.Amplitude), "ForcePerLengthToDoubleConverter", stringFormat: "{0:0.# kN/m}", background: Brushes.White);
        var tbX0 = GetTextBox(loadVM, nameof(loadVM.X0_Global), "LengthToDoubleConverter", stringFormat: "{0:# ##0.# mm}", background: Brushes.White);
        var tbX1 = GetTextBox(loadVM, nameof(loadVM.X1_Global), "LengthToDoubleConverter", stringFormat: "{0:# ##0.# mm}", background: Brushes.White);

        // Boxes are added to the canvas before they are measured, and measuring with infinite
        // space sets DesiredSize to each box's natural size, which the placement below relies on.
        _annotationCanvas.Children.Add(tbA);
        _annotationCanvas.Children.Add(tbX0);
        _annotationCanvas.Children.Add(tbX1);

        tbA.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        tbX0.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        tbX1.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

        // Canvas.SetLeft/SetTop use the annotation canvas's coordinates, so the canvas translation
        // divided by its scale is added to drawing coordinates here and subtracted again in the
        // returned rectangle.
        SKMatrix matrix = _canvas?.TotalMatrix ?? SKMatrix.Empty;
        float translationX = matrix.TransX / matrix.ScaleX;
        float translationY = matrix.TransY / matrix.ScaleY;

        // Place tbA in the middle of the load
        double left = translationX + bounds.MidX - 0.5 * tbA.DesiredSize.Width;
        Canvas.SetLeft(tbA, left);
        Canvas.SetTop(tbA, translationY + bounds.MidY - 0.5 * tbA.DesiredSize.Height);

        // Place tbX0 immediately to the left of tbA and vertically in the middle of the load, but avoid overlap
        double left2 = Math.Min(translationX + bounds.Left - 0.5 * tbX0.DesiredSize.Width, left - tbX0.DesiredSize.Width - 5);
        // Whichever is further left wins. With zero translation, bounds 100..400 and widths 60 for
        // tbA and 50 for tbX0: left = 220 and the choice is min(75, 165) = 75. For a short load at
        // 200..260: left = 200 and min(175, 145) = 145, leaving a 5-unit gap.
        Canvas.SetLeft(tbX0, left2);
        Canvas.SetTop(tbX0, translationY + bounds.MidY - 0.5 * tbX0.DesiredSize.Height);

        // Place tbX1 immediately to the right of tbA and vertically in the middle of the load, but avoid overlap
        double left3 = Math.Max(translationX + bounds.Right - 0.5 * tbX1.DesiredSize.Width, left + tbA.DesiredSize.Width + 5);
        // Mirrors the left case: Max keeps tbX1 at least 5 units right of tbA's right edge.
        Canvas.SetLeft(tbX1, left3);
        Canvas.SetTop(tbX1, translationY + bounds.MidY - 0.5 * tbX1.DesiredSize.Height);

        // Spans from tbX0's left edge to tbX1's right edge but keeps the load's own vertical
        // bounds.
        return new SKRect((float)left2 - translationX,
            bounds.Top,
            (float)left3 + (float)tbX1.DesiredSize.Width - translationX,
            bounds.Bottom);
    }

    /// <summary>
    /// Trapezoidal loads are drawn in source order with no sorting, and all of them are registered
    /// as hoverable whatever their load case.
    /// </summary>
    private void DrawTrapezoidalLoads()
    {
        var uniformLoadInfo = _loadCaseViewModels
            .SelectMany(x => x.TrapezoidalLoads
                .Where(load => !load.IsInactivated).Select(load => (x, load)));

        foreach ((LoadCaseViewModel loadCaseVM, TrapezoidalLoadViewModel loadVM) in uniformLoadInfo)
        {
            var load = loadVM.TrapezoidalLoad;
            float x0 = _scale * (float)load.X0_Global.Millimeters;
            float x1 = _scale * (float)load.X1_Global.Millimeters;

            // h0 and h1 are the end arrow heights, kept for label and text-box placement at each
            // end.
            var (loadPath, h0, h1) = GetTrapezoidalLoadPath(load.AmplitudeQ0.KilonewtonsPerMeter,
                load.AmplitudeQ1.KilonewtonsPerMeter,
                x1 - x0, _minDistributedLoad, _maxDistributedLoad);

            SKRect loadPathBounds = DrawingManager.DrawObject(DrawingDirection.Up,
                loadPath, new SKRect(x0, loadPath.TightBounds.Top - 0.5f * LoadStrokeThickness, x1,
                    loadPath.TightBounds.Bottom + 0.5f * LoadStrokeThickness), x0);

            // Enlarge bounds to account for arrow heads and paint stroke width
            loadPathBounds.Inflate(0, LoadStrokeThickness);

            bool isHovered = load.Id == _hoveredObject;

            var borderPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(loadCaseVM.LoadCase.StrokeBrush),
                StrokeWidth = LoadStrokeThickness + (isHovered ? 1 : 0)
            };
            if (isHovered)
            {
                DrawingManager.DrawingQueue.Add(canvas => canvas?.DrawPath(loadPath, borderPaint));
                loadPathBounds = PlaceTrapezoidalLoadTextBoxes(loadVM, loadPathBounds, h0, h1);
            }
            else if (_hoveredObject == Guid.Empty)
            {
                _canvas?.DrawPath(loadPath, borderPaint);
                // The end labels sit 4 units inside each end at half that end's arrow height above
                // the path bottom; left and right alignment make each label run inward from its
                // end.
                DrawLabel(load.AmplitudeQ0.ToUnitValue(0, 1).ToText(), loadPathBounds.Left + 4f, loadPath.TightBounds.Bottom - 0.5f * h0,
                    SKTextAlign.Left);

                DrawLabel(load.AmplitudeQ1.ToUnitValue(0, 1).ToText(), loadPathBounds.Right - 4f, loadPath.TightBounds.Bottom - 0.5f * h1,
                    SKTextAlign.Right);
            }
            else
            {
                // Another load is hovered, so this one is faded to alpha 51 without labels.
                _canvas?.DrawPath(loadPath, new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Stroke,
                    Color = SKColor.Parse(loadCaseVM.LoadCase.StrokeBrush).WithAlpha(51),
                    StrokeWidth = LoadStrokeThickness
                });
            }

            _drawnLoadPaths.Add(loadPath);
            DrawingManager.HoverableElements[load.Id] = loadPathBounds;
        }
    }

    /// <summary>
    /// Places four bound text boxes at the two ends of a trapezoidal load, using the end heights to
    /// find the middle of each end arrow, and returns a rectangle holding the load and all boxes.
    /// </summary>
    private SKRect PlaceTrapezoidalLoadTextBoxes(TrapezoidalLoadViewModel loadVM, SKRect bounds, float h0, float h1)
    {
        var tbA0 = GetTextBox(loadVM, nameof(loadVM.AmplitudeQ0), "ForcePerLengthToDoubleConverter", stringFormat: "{0:0.# kN/m}", background: Brushes.White);
        var tbA1 = GetTextBox(loadVM, nameof(loadVM.AmplitudeQ1), "ForcePerLengthToDoubleConverter", stringFormat: "{0:0.# kN/m}", background: Brushes.White);
        var tbX0 = GetTextBox(loadVM, nameof(loadVM.X0_Global), "LengthToDoubleConverter", stringFormat: "{0:# ##0.# mm}", background: Brushes.White);
        var tbX1 = GetTextBox(loadVM, nameof(loadVM.X1_Global), "LengthToDoubleConverter", stringFormat: "{0:# ##0.# mm}", background: Brushes.White);

        _annotationCanvas.Children.Add(tbA0);
        _annotationCanvas.Children.Add(tbA1);
        _annotationCanvas.Children.Add(tbX0);
        _annotationCanvas.Children.Add(tbX1);

        tbA0.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        tbA1.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        tbX0.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        tbX1.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

        SKMatrix matrix = _canvas?.TotalMatrix ?? SKMatrix.Empty;
        float translationX = matrix.TransX / matrix.ScaleX;
        float translationY = matrix.TransY / matrix.ScaleY;

        // Place tbX0 below the load on the left side
        double left2 = bounds.Left - 0.5 * tbX0.DesiredSize.Width;
        // Stored left values stay in drawing coordinates; only the value given to the canvas gets
        // the translation.
        Canvas.SetLeft(tbX0, translationX + left2);
        // For each end, the position box ends 1 unit before the mid-height of that end's arrow and
        // the amplitude box starts 1 unit after it, so the pair straddles that point with a 2-unit
        // gap.
        Canvas.SetTop(tbX0, translationY + bounds.Bottom - 0.5f * h0 - tbX0.DesiredSize.Height - 1);

        // Place tbX1 below the load on the right side
        double left3 = bounds.Right - 0.5 * tbX1.DesiredSize.Width;
        Canvas.SetLeft(tbX1, translationX + left3);
        Canvas.SetTop(tbX1, translationY + bounds.Bottom - 0.5f * h1 - tbX1.DesiredSize.Height - 1);

        // Place tbA0 above the left side of the load
        double left0 = bounds.Left - 0.5 * tbA0.DesiredSize.Width;
        Canvas.SetLeft(tbA0, translationX + left0);
        Canvas.SetTop(tbA0, translationY + bounds.Bottom - 0.5f * h0 + 1);

        // Place tbA1 above the right side of the load
        double left1 = bounds.Right - 0.5 * tbA1.DesiredSize.Width;
        Canvas.SetLeft(tbA1, translationX + left1);
        Canvas.SetTop(tbA1, translationY + bounds.Bottom - 0.5f * h1 + 1);

        // Across: the leftmost of the two left-end boxes to the rightmost right edge of the
        // right-end boxes. Up and down: the load bounds widened to include the position boxes'
        // tops and the amplitude boxes' bottoms, each taken back into drawing coordinates.
        return new SKRect((float)Math.Min(left2, left0),
            new[] { bounds.Top, (float)Canvas.GetTop(tbX0) - translationY, (float)Canvas.GetTop(tbX1) - translationY }.Min(),
            (float)Math.Max(left3 + tbX1.DesiredSize.Width, left1 + tbA1.DesiredSize.Width),
            new[]
            {
                bounds.Bottom, (float)Canvas.GetTop(tbA0) + (float)tbA0.DesiredSize.Height - translationY,
                (float)Canvas.GetTop(tbA1) + (float)tbA1.DesiredSize.Height - translationY
            }.Max());
    }

    /// <summary>
    /// Point loads use the unshown size overload with the point-load range; DrawObject gets no
    /// rectangle, and hovered arrows get a stroke two units thicker.
    /// </summary>
    private void DrawPointLoads()
    {
        var pointLoadInfo = _loadCaseViewModels
            .SelectMany(x => x.PointLoads
                .Where(load => !load.IsInactivated).Select(load => (x, load)));

        foreach ((LoadCaseViewModel loadCaseVM, PointLoadViewModel loadVM) in pointLoadInfo)
        {
            PointLoad load = loadVM.PointLoad;
            float x = _scale * (float)load.X_Global.Millimeters;
            var loadPath = GetPointLoadPath(load.Amplitude.Kilonewtons, _minPointLoad, _maxPointLoad);

            // Only x is given for placement; the returned bounds become the hover region unless
            // text boxes replace them.
            var loadPathBounds = DrawingManager.DrawObject(DrawingDirection.Up, loadPath, null, x);

            bool isHovered = load.Id == _hoveredObject;

            var borderPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(loadCaseVM.LoadCase.StrokeBrush),
                StrokeWidth = LoadStrokeThickness + (isHovered ? 2 : 0)
            };
            if (isHovered)
            {
                DrawingManager.DrawingQueue.Add(canvas => canvas?.DrawPath(loadPath, borderPaint));
                loadPathBounds = PlacePointLoadTextBoxes(loadVM, loadPath);
            }
            else if (_hoveredObject == Guid.Empty)
            {
                _canvas?.DrawPath(loadPath, borderPaint);
                // The label is centred on the arrow's tight bounds.
                DrawLabel(loadVM.Amplitude.ToUnitValue(0, 1).ToText(), loadPath);
            }
            else
            {
                _canvas?.DrawPath(loadPath, new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Stroke,
                    Color = SKColor.Parse(loadCaseVM.LoadCase.StrokeBrush).WithAlpha(51),
                    StrokeWidth = LoadStrokeThickness
                });
            }

            _drawnLoadPaths.Add(loadPath);
            DrawingManager.HoverableElements[load.Id] = loadPathBounds;
        }
    }

    /// <summary>
    /// Centres both boxes across the arrow's bounds: the position box ends 1 unit before the
    /// vertical centre and the amplitude box starts 1 unit after it.
    /// </summary>
    private SKRect PlacePointLoadTextBoxes(PointLoadViewModel loadVM, SKPath loadPath)
    {
        var tbA = GetTextBox(loadVM, nameof(loadVM.Amplitude), "ForceToDoubleConverter", stringFormat: "{0:0.# kN}", background: Brushes.White);
        var tbX = GetTextBox(loadVM, nameof(loadVM.X_Global), "LengthToDoubleConverter", stringFormat: "{0:# ##0.# mm}", background: Brushes.White);

        _annotationCanvas.Children.Add(tbA);
        _annotationCanvas.Children.Add(tbX);

        tbA.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        tbX.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

        SKMatrix matrix = _canvas?.TotalMatrix ?? SKMatrix.Empty;
        float translationX = matrix.TransX / matrix.ScaleX;
        float translationY = matrix.TransY / matrix.ScaleY;

        // Place tbX above tbA
        double left = loadPath.Bounds.MidX - 0.5 * tbX.DesiredSize.Width;
        Canvas.SetLeft(tbX, translationX + left);
        Canvas.SetTop(tbX, translationY + loadPath.Bounds.MidY - tbX.DesiredSize.Height - 1);

        // Place tbA below the load
        double left2 = loadPath.Bounds.MidX - 0.5 * tbA.DesiredSize.Width;
        Canvas.SetLeft(tbA, translationX + left2);
        Canvas.SetTop(tbA, translationY + loadPath.Bounds.MidY + 1);

        // The result is the union of the arrow's tight bounds and both boxes, taken back into
        // drawing coordinates, so the hover region takes in the boxes.
        return new SKRect(new[] { loadPath.TightBounds.Left, (float)Canvas.GetLeft(tbA) - translationX, (float)Canvas.GetLeft(tbX) - translationX }.Min(),
            new[] { loadPath.TightBounds.Top, (float)Canvas.GetTop(tbA) - translationY, (float)Canvas.GetTop(tbX) - translationY }.Min(),
            new[] { loadPath.TightBounds.Right, (float)Canvas.GetLeft(tbX) + (float)tbX.DesiredSize.Width - translationX, (float)Canvas.GetLeft(tbA) + (float)tbA.DesiredSize.Width - translationX }.Max(),
            new[] { loadPath.TightBounds.Bottom, (float)Canvas.GetTop(tbX) + (float)tbX.DesiredSize.Height - translationY, (float)Canvas.GetTop(tbA) + (float)tbA.DesiredSize.Height - translationY }.Max());
    }

    /// <summary>
    /// Same flow as point loads but with moment paths, the moment range and the moment text-box
    /// overload.
    /// </summary>
    private void DrawPointMoments()
    {
        var pointLoadInfo = _loadCaseViewModels
            .SelectMany(x => x.PointMoments
                .Where(load => !load.IsInactivated).Select(load => (x, load)));

        foreach ((LoadCaseViewModel loadCaseVM, PointMomentViewModel loadVM) in pointLoadInfo)
        {
            PointMoment load = loadVM.PointMoment;
            float x = _scale * (float)load.X_Global.Millimeters;
            var loadPath = GetPointMomentPath(load.Amplitude.KilonewtonMeters, _minPointMoment, _maxPointMoment);

            var loadPathBounds = DrawingManager.DrawObject(DrawingDirection.Up, loadPath, null, x);

            bool isHovered = load.Id == _hoveredObject;

            var borderPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(loadCaseVM.LoadCase.StrokeBrush),
                StrokeWidth = LoadStrokeThickness + (isHovered ? 2 : 0)
            };
            if (isHovered)
            {
                DrawingManager.DrawingQueue.Add(canvas => canvas?.DrawPath(loadPath, borderPaint));
                // The argument type is PointMomentViewModel, so the moment overload is picked,
                // with torque conversion and kNm format.
                loadPathBounds = PlacePointLoadTextBoxes(loadVM, loadPath);
            }
            else if (_hoveredObject == Guid.Empty)
            {
                _canvas?.DrawPath(loadPath, borderPaint);
                DrawLabel(loadVM.Amplitude.ToUnitValue(0, 1).ToText(), loadPath);
            }
            else
            {
                _canvas?.DrawPath(loadPath, new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Stroke,
                    Color = SKColor.Parse(loadCaseVM.LoadCase.StrokeBrush).WithAlpha(51),
                    StrokeWidth = LoadStrokeThickness
                });
            }

            _drawnLoadPaths.Add(loadPath);
            DrawingManager.HoverableElements[load.Id] = loadPathBounds;
        }
    }

    /// <summary>
    /// Same layout as the point-load overload; only the bound view model, converter and kNm format
    /// differ.
    /// </summary>
    private SKRect PlacePointLoadTextBoxes(PointMomentViewModel loadVM, SKPath loadPath)
    {
        var tbA = GetTextBox(loadVM, nameof(loadVM.Amplitude), "TorqueToDoubleConverter", stringFormat: "{0:0.# kNm}", background: Brushes.White);
        var tbX = GetTextBox(loadVM, nameof(loadVM.X_Global), "LengthToDoubleConverter", stringFormat: "{0:# ##0.# mm}", background: Brushes.White);

        _annotationCanvas.Children.Add(tbA);
        _annotationCanvas.Children.Add(tbX);

        tbA.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        tbX.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

        SKMatrix matrix = _canvas?.TotalMatrix ?? SKMatrix.Empty;
        float translationX = matrix.TransX / matrix.ScaleX;
        float translationY = matrix.TransY / matrix.ScaleY;

        // Place tbX above tbA
        double left = loadPath.Bounds.MidX - 0.5 * tbX.DesiredSize.Width;
        Canvas.SetLeft(tbX, translationX + left);
        Canvas.SetTop(tbX, translationY + loadPath.Bounds.MidY - tbX.DesiredSize.Height - 1);

        // Place tbA below the load
        double left2 = loadPath.Bounds.MidX - 0.5 * tbA.DesiredSize.Width;
        Canvas.SetLeft(tbA, translationX + left2);
        Canvas.SetTop(tbA, translationY + loadPath.Bounds.MidY + 1);

        return new SKRect(new[] { loadPath.TightBounds.Left, (float)Canvas.GetLeft(tbA) - translationX, (float)Canvas.GetLeft(tbX) - translationX }.Min(),
            new[] { loadPath.TightBounds.Top, (float)Canvas.GetTop(tbA) - translationY, (float)Canvas.GetTop(tbX) - translationY }.Min(),
            new[] { loadPath.TightBounds.Right, (float)Canvas.GetLeft(tbX) + (float)tbX.DesiredSize.Width - translationX, (float)Canvas.GetLeft(tbA) + (float)tbA.DesiredSize.Width - translationX }.Max(),
            new[] { loadPath.TightBounds.Bottom, (float)Canvas.GetTop(tbX) + (float)tbX.DesiredSize.Height - translationY, (float)Canvas.GetTop(tbA) + (float)tbA.DesiredSize.Height - translationY }.Max());
    }

    /// <summary>
    /// Centres the text on the path's tight bounds.
    /// </summary>
    private void DrawLabel(string text, SKPath loadPath)
    {
        DrawLabel(text, loadPath.TightBounds.MidX, loadPath.TightBounds.MidY);
    }

    private void DrawLabel(string text, float x, float y, SKTextAlign align = SKTextAlign.Center)
    {
        // Forwards to the base drawing routine with the stored canvas and the shared load text
        // paint.
        DrawLabel(_canvas, Paints.LoadTextPaint, text, x, y, align);
    }

    /// <summary>
    /// Builds a trapezoid of evenly spaced arrows whose heights vary linearly from the start to the
    /// end, with a slanted edge through the arrow offsets and a flat line across the whole length,
    /// then moves the path so its top is at y = 0. Also returns the two end heights.
    /// </summary>
    public static (SKPath loadPath, float h0, float h1) GetTrapezoidalLoadPath(double amplitude0, double amplitude1, float length, double minAmplitude, double maxAmplitude)
    {
        // The absolute amplitude, the min/max range and the values 20 and 50 go to
        // DoubleMixins.LinInterp; the result is the end arrow height in drawing units.
        float h0 = (float)DoubleMixins.LinInterp(Math.Abs(amplitude0), minAmplitude, maxAmplitude, 20, 50);
        float h1 = (float)DoubleMixins.LinInterp(Math.Abs(amplitude1), minAmplitude, maxAmplitude, 20, 50);

        var path = new SKPath();

        // Segments of arrows
        double n = Math.Max(1, Math.Round(length / 30));
        // The segment count keeps arrow spacing near 30 units and never drops below 1. With length
        // 100, n = round(3.33) = 3 and dx = 33.3; with length 10, round gives 0 and n becomes 1.
        // Math.Round rounds halves to even, so 75 gives 2.
        float dx = (float)(length / n);

        float hPrev = 0;
        // The inclusive bound draws n + 1 arrows, so both ends get one.
        for (int i = 0; i <= n; i++)
        {
            float x = i * dx;
            // Height grows linearly along the length; the length check avoids dividing by zero on
            // a zero-length load, which keeps h = h0. Example: h0 = 20, h1 = 50, length 90 gives
            // arrows of 20, 30, 40 and 50.
            float h = h0 + (length != 0 ? x / length : 0) * (h1 - h0);

            var arrowPath = SkiaDrawingBase.GetPointLoadPath(h);
            // Each arrow is shifted down by h0 − h, which is 0, −10, −20 and −30 in the example,
            // so arrows whose height differs from the first are offset by that difference.
            path.AddPath(arrowPath, x, h0 - h, SKPathAddMode.Append);

            // Draw trapez border segments
            if (i > 0)
            {
                // Joins the previous arrow's offset point to this one, building the slanted edge
                // piece by piece.
                path.DrawLine(x - dx, h0 - hPrev, x, h0 - h);
            }

            // Kept for the next segment's starting point.
            hPrev = h;
        }
        // Line above arrows
        path.DrawLine(0, h0 + 0.75f, length, h0 + 0.75f);

        // Correct Y = 0
        if (path.TightBounds.Top != 0)
        {
            // Moves the whole path so its tight top is at y = 0.
            path.Offset(0, -path.TightBounds.Top);
        }

        // The caller owns the new path; the draw methods keep it in _drawnLoadPaths and the queued
        // lambdas.
        return (path, h0, h1);
    }
}
