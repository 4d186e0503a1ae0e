using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using Path = System.Windows.Shapes.Path;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// A section drawn to fit its box: the outline, topping and bars, strands, cover lines and refused boundaries that
/// <see cref="SectionPreviewViewModel"/> builds, plus the editable dimensions and the outline's corner points to
/// click. A clicked dimension or corner is announced; the highlighted ones are drawn in the accent.
/// </summary>
public sealed class SectionPreviewControl : UserControl
{
    private const double MarkRadius = 5;
    private const double DimensionOffset = 24;
    private readonly SectionPreviewViewModel _model = new();
    private readonly Canvas _drawing = new();
    private readonly TranslateTransform _origin = new();

    public SectionPreviewControl()
    {
        _drawing.RenderTransform = _origin;
        Content = new Viewbox { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.Both, Child = _drawing, Margin = new Thickness(8) };
        Redraw();
    }

    /// <summary>A dimension line or its label was clicked.</summary>
    public event Action<Dimension>? DimensionClicked;

    /// <summary>A corner of the outline was clicked; the index is the corner's place in the outline.</summary>
    public event Action<int>? BoundaryPointClicked;

    /// <summary>A corner of the selected void was clicked.</summary>
    public event Action<int>? VoidBoundaryPointClicked;

    public static readonly DependencyProperty SectionGeometryProperty = Register<GeometryState?>(nameof(SectionGeometry), null);
    public GeometryState? SectionGeometry { get => (GeometryState?)GetValue(SectionGeometryProperty); set => SetValue(SectionGeometryProperty, value); }

    public static readonly DependencyProperty BarsProperty = Register<IReadOnlyList<BarDisplayData>>(nameof(Bars), []);
    public IReadOnlyList<BarDisplayData> Bars { get => (IReadOnlyList<BarDisplayData>)GetValue(BarsProperty); set => SetValue(BarsProperty, value); }

    public static readonly DependencyProperty ExistingBarsProperty = Register<IReadOnlyList<BarDisplayData>>(nameof(ExistingBars), []);
    public IReadOnlyList<BarDisplayData> ExistingBars { get => (IReadOnlyList<BarDisplayData>)GetValue(ExistingBarsProperty); set => SetValue(ExistingBarsProperty, value); }

    public static readonly DependencyProperty CollidingBarsProperty = Register<IReadOnlyList<BarDisplayData>>(nameof(CollidingBars), []);
    public IReadOnlyList<BarDisplayData> CollidingBars { get => (IReadOnlyList<BarDisplayData>)GetValue(CollidingBarsProperty); set => SetValue(CollidingBarsProperty, value); }

    public static readonly DependencyProperty StrandsProperty = Register<IReadOnlyList<StrandDisplayData>>(nameof(Strands), []);
    public IReadOnlyList<StrandDisplayData> Strands { get => (IReadOnlyList<StrandDisplayData>)GetValue(StrandsProperty); set => SetValue(StrandsProperty, value); }

    public static readonly DependencyProperty RefusedBoundariesProperty = Register<IReadOnlyList<RefusedBoundary>>(nameof(RefusedBoundaries), []);
    public IReadOnlyList<RefusedBoundary> RefusedBoundaries { get => (IReadOnlyList<RefusedBoundary>)GetValue(RefusedBoundariesProperty); set => SetValue(RefusedBoundariesProperty, value); }

    /// <summary>Fit the refused boundaries as well as the section, so a drawing's whole extent shows.</summary>
    public static readonly DependencyProperty FitsTheWholeDrawingProperty = Register(nameof(FitsTheWholeDrawing), false);
    public bool FitsTheWholeDrawing { get => (bool)GetValue(FitsTheWholeDrawingProperty); set => SetValue(FitsTheWholeDrawingProperty, value); }

    public static readonly DependencyProperty CoverDistanceProperty = Register(nameof(CoverDistance), 40d);
    public double CoverDistance { get => (double)GetValue(CoverDistanceProperty); set => SetValue(CoverDistanceProperty, value); }

    public static readonly DependencyProperty ShowCoverLinesProperty = Register(nameof(ShowCoverLines), false);
    public bool ShowCoverLines { get => (bool)GetValue(ShowCoverLinesProperty); set => SetValue(ShowCoverLinesProperty, value); }

    public static readonly DependencyProperty ShowBarLabelsProperty = Register(nameof(ShowBarLabels), false);
    public bool ShowBarLabels { get => (bool)GetValue(ShowBarLabelsProperty); set => SetValue(ShowBarLabelsProperty, value); }

    /// <summary>Draw the overall width and height even when no dimension is editable.</summary>
    public static readonly DependencyProperty ShowDimensionsProperty = Register(nameof(ShowDimensions), false);
    public bool ShowDimensions { get => (bool)GetValue(ShowDimensionsProperty); set => SetValue(ShowDimensionsProperty, value); }

    public static readonly DependencyProperty EditableDimensionsProperty = Register<IReadOnlyList<Dimension>>(nameof(EditableDimensions), []);
    public IReadOnlyList<Dimension> EditableDimensions { get => (IReadOnlyList<Dimension>)GetValue(EditableDimensionsProperty); set => SetValue(EditableDimensionsProperty, value); }

    public static readonly DependencyProperty HighlightedDimensionProperty = Register<Dimension?>(nameof(HighlightedDimension), null);
    public Dimension? HighlightedDimension { get => (Dimension?)GetValue(HighlightedDimensionProperty); set => SetValue(HighlightedDimensionProperty, value); }

    public static readonly DependencyProperty HighlightedBoundaryPointProperty = Register(nameof(HighlightedBoundaryPoint), -1);
    public int HighlightedBoundaryPoint { get => (int)GetValue(HighlightedBoundaryPointProperty); set => SetValue(HighlightedBoundaryPointProperty, value); }

    /// <summary>The void whose corners are shown to pick; null shows none.</summary>
    public static readonly DependencyProperty SelectedVoidIndexProperty = Register<int?>(nameof(SelectedVoidIndex), null);
    public int? SelectedVoidIndex { get => (int?)GetValue(SelectedVoidIndexProperty); set => SetValue(SelectedVoidIndexProperty, value); }

    public static readonly DependencyProperty HighlightedVoidPointProperty = Register(nameof(HighlightedVoidPoint), -1);
    public int HighlightedVoidPoint { get => (int)GetValue(HighlightedVoidPointProperty); set => SetValue(HighlightedVoidPointProperty, value); }

    private static DependencyProperty Register<T>(string name, T fallback) =>
        DependencyProperty.Register(name, typeof(T), typeof(SectionPreviewControl),
            new PropertyMetadata(fallback, (d, _) => ((SectionPreviewControl)d).Update()));

    /// <summary>Hands every input to the model, which rebuilds its geometry, then draws it afresh.</summary>
    private void Update()
    {
        _model.UpdateSection(SectionGeometry);
        _model.UpdateBars(Bars, SectionPreviewViewModel.BarCategory.Primary);
        _model.UpdateBars(ExistingBars, SectionPreviewViewModel.BarCategory.Existing);
        _model.UpdateBars(CollidingBars, SectionPreviewViewModel.BarCategory.Colliding);
        _model.UpdateStrands(Strands);
        _model.UpdateCoverLines(ShowCoverLines, CoverDistance);
        _model.UpdateRefusedBoundaries(RefusedBoundaries);
        _model.UpdateBarLabels(Bars, ShowBarLabels);
        Redraw();
    }

    private void Redraw()
    {
        _drawing.Children.Clear();
        var bounds = _model.ContentBounds.IsEmpty ? new Rect(0, 0, 0, 0) : _model.ContentBounds;
        if (FitsTheWholeDrawing)
        {
            foreach (var refusal in new[] { _model.RefusalGeometry, _model.HighlightedRefusalGeometry })
                if (refusal is { Bounds.IsEmpty: false }) bounds.Union(refusal.Bounds);
        }
        // Room around the section for the dimension lines.
        bounds.Inflate(DimensionOffset * 2, DimensionOffset * 2);
        _origin.X = -bounds.X;
        _origin.Y = -bounds.Y;
        _drawing.Width = Math.Max(1, bounds.Width);
        _drawing.Height = Math.Max(1, bounds.Height);

        Add(_model.CutAwayGeometry, null, "TextFillColorTertiaryBrush", _model.SectionStrokeThickness, dashed: true);
        Add(_model.SectionPath, "CardBackgroundFillColorSecondaryBrush", "TextFillColorPrimaryBrush", _model.SectionStrokeThickness);
        Add(_model.ToppingGeometry, "CardBackgroundFillColorDefaultBrush", "TextFillColorSecondaryBrush", _model.SectionStrokeThickness);
        Add(_model.SlabClipEdgeGeometry, null, "TextFillColorSecondaryBrush", _model.SlabClipEdgeStrokeThickness, dashed: true);
        Add(_model.CoverLineGeometry, null, "TextFillColorTertiaryBrush", _model.CoverLineStrokeThickness, dashed: true);
        Add(_model.StirrupGeometry, null, "TextFillColorSecondaryBrush", _model.StirrupStrokeThickness);
        Add(_model.DuctGeometry, null, "TextFillColorSecondaryBrush", _model.BarStrokeThickness);
        Add(_model.ExistingBarGeometry, "TextFillColorTertiaryBrush", null, _model.BarStrokeThickness);
        Add(_model.BarGeometry, "TextFillColorPrimaryBrush", null, _model.BarStrokeThickness);
        Add(_model.CollidingBarGeometry, "SystemFillColorCriticalBrush", null, _model.BarStrokeThickness);
        Add(_model.StrandGeometry, "AccentFillColorDefaultBrush", null, _model.BarStrokeThickness);
        Add(_model.RefusalGeometry, null, "SystemFillColorCautionBrush", _model.RefusalStrokeThickness, dashed: true);
        Add(_model.HighlightedRefusalGeometry, null, "SystemFillColorCriticalBrush", _model.HighlightedRefusalStrokeThickness);

        foreach (var label in _model.BarLabels)
            Place(new TextBlock { Text = label.Text, FontSize = 10 }, label.X, label.Y);

        if (SectionGeometry is { } geometry)
        {
            DrawDimensions(geometry);
            DrawCorners(geometry);
        }
    }

    private void Add(Geometry? geometry, string? fillKey, string? strokeKey, double thickness, bool dashed = false)
    {
        if (geometry is null || geometry.Bounds.IsEmpty) return;
        var path = new Path { Data = geometry, StrokeThickness = thickness, IsHitTestVisible = false };
        if (fillKey is not null) path.SetResourceReference(Shape.FillProperty, fillKey);
        if (strokeKey is not null) path.SetResourceReference(Shape.StrokeProperty, strokeKey);
        if (dashed) path.StrokeDashArray = [4, 3];
        _drawing.Children.Add(path);
    }

    private void Place(UIElement element, double x, double y)
    {
        Canvas.SetLeft(element, x);
        Canvas.SetTop(element, y);
        _drawing.Children.Add(element);
    }

    /// <summary>
    /// The overall width under the section and the overall height beside it: each editable dimension that measures
    /// one of them draws it (with its own name), and <see cref="ShowDimensions"/> draws both regardless.
    /// </summary>
    private void DrawDimensions(GeometryState geometry)
    {
        double width = geometry.OverallWidth, height = geometry.OverallHeight;
        Dimension? widthDimension = EditableDimensions.FirstOrDefault(d => d == Dimension.Width || d == Dimension.Diameter || d == Dimension.FlangeWidth);
        Dimension? heightDimension = EditableDimensions.FirstOrDefault(d => d == Dimension.Height || d == Dimension.TotalHeight);
        if (widthDimension is not null || ShowDimensions)
            DrawDimension(widthDimension, new Point(0, height + DimensionOffset), new Point(width, height + DimensionOffset), width);
        if (heightDimension is not null || ShowDimensions)
            DrawDimension(heightDimension, new Point(-DimensionOffset, 0), new Point(-DimensionOffset, height), height);
    }

    private void DrawDimension(Dimension? dimension, Point from, Point to, double value_mm)
    {
        bool highlighted = dimension is not null && dimension == HighlightedDimension;
        var line = new Line { X1 = from.X, Y1 = from.Y, X2 = to.X, Y2 = to.Y, StrokeThickness = highlighted ? 2 : 1 };
        line.SetResourceReference(Shape.StrokeProperty, highlighted ? "AccentFillColorDefaultBrush" : "TextFillColorSecondaryBrush");
        var label = new TextBlock { Text = $"{value_mm:0}", FontSize = 12, Padding = new Thickness(2) };
        label.SetResourceReference(TextBlock.ForegroundProperty, highlighted ? "AccentFillColorDefaultBrush" : "TextFillColorSecondaryBrush");
        if (dimension is not null)
        {
            label.ToolTip = dimension.DisplayName;
            label.Cursor = Cursors.Hand;
            line.Cursor = Cursors.Hand;
            MouseButtonEventHandler clicked = (_, e) =>
            {
                e.Handled = true;
                DimensionClicked?.Invoke(dimension);
            };
            label.MouseLeftButtonDown += clicked;
            line.MouseLeftButtonDown += clicked;
        }

        _drawing.Children.Add(line);
        Place(label, (from.X + to.X) / 2, (from.Y + to.Y) / 2);
    }

    /// <summary>The stated outline's corners, and the selected void's, as marks to click.</summary>
    private void DrawCorners(GeometryState geometry)
    {
        if (geometry is not VoidedOutlineGeometryState stated || stated.Outline is not SectionOutline.Explicit) return;
        var ring = stated.Outline.ResolveRing().Points;
        double minX = ring.Min(p => p.X.Millimeters), minY = ring.Min(p => p.Y.Millimeters);
        for (int i = 0; i < ring.Count; i++)
        {
            int index = i;
            AddMark(ring[i].X.Millimeters - minX, ring[i].Y.Millimeters - minY, i == HighlightedBoundaryPoint,
                () => BoundaryPointClicked?.Invoke(index));
        }

        if (SelectedVoidIndex is not { } selected || selected < 0 || selected >= stated.Voids.Count) return;
        var voidRing = stated.Voids[selected].ResolveRing().Points;
        for (int i = 0; i < voidRing.Count; i++)
        {
            int index = i;
            AddMark(voidRing[i].X.Millimeters - minX, voidRing[i].Y.Millimeters - minY, i == HighlightedVoidPoint,
                () => VoidBoundaryPointClicked?.Invoke(index));
        }
    }

    private void AddMark(double x, double y, bool highlighted, Action clicked)
    {
        var mark = new Ellipse { Width = MarkRadius * 2, Height = MarkRadius * 2, Cursor = Cursors.Hand, StrokeThickness = 1 };
        mark.SetResourceReference(Shape.FillProperty, highlighted ? "AccentFillColorDefaultBrush" : "CardBackgroundFillColorDefaultBrush");
        mark.SetResourceReference(Shape.StrokeProperty, "TextFillColorPrimaryBrush");
        mark.MouseLeftButtonDown += (_, e) =>
        {
            e.Handled = true;
            clicked();
        };
        Place(mark, x - MarkRadius, y - MarkRadius);
    }
}
