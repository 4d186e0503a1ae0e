/*
 * Draws a sparkline by mapping a series of doubles onto three named elements from the XAML: a
 * polyline for the line, a polygon for the filled area beneath it, and a marker for the highest
 * point. Any change to Values, MaxValue or the control's size triggers a full Render. Brush and
 * marker-flag changes first copy the brushes and then re-render. Render builds new point
 * collections each time instead of editing the existing ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalroNo.UI.Controls;

/// <summary>
/// SparkLine - Canvas-based sparkline chart with Stroke + Fill support.
/// </summary>
public partial class SparkLine : UserControl
{
    public static readonly DependencyProperty ValuesProperty =
        DependencyProperty.Register(
            nameof(Values),
            typeof(IEnumerable<double>),
            typeof(SparkLine),
            new PropertyMetadata(null, OnValuesChanged));

    public static readonly DependencyProperty StrokeProperty =
        DependencyProperty.Register(
            nameof(Stroke),
            typeof(Brush),
            typeof(SparkLine),
            new PropertyMetadata(Brushes.DodgerBlue, OnAppearanceChanged));

    public static readonly DependencyProperty FillProperty =
        DependencyProperty.Register(
            nameof(Fill),
            typeof(Brush),
            typeof(SparkLine),
            new PropertyMetadata(null, OnAppearanceChanged));

    public static readonly DependencyProperty ShowMaxPointProperty =
        DependencyProperty.Register(
            nameof(ShowMaxPoint),
            typeof(bool),
            typeof(SparkLine),
            new PropertyMetadata(true, OnAppearanceChanged));

    /// <summary>
    /// Null means scale to the series' own maximum; it uses OnValuesChanged because it changes the
    /// point positions, not just brushes.
    /// </summary>
    public static readonly DependencyProperty MaxValueProperty =
        DependencyProperty.Register(
            nameof(MaxValue),
            typeof(double?),
            typeof(SparkLine),
            new PropertyMetadata(null, OnValuesChanged));

    public IEnumerable<double>? Values
    {
        get => (IEnumerable<double>?)GetValue(ValuesProperty);
        set => SetValue(ValuesProperty, value);
    }

    public Brush? Stroke
    {
        get => (Brush?)GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }

    public Brush? Fill
    {
        get => (Brush?)GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    public bool ShowMaxPoint
    {
        get => (bool)GetValue(ShowMaxPointProperty);
        set => SetValue(ShowMaxPointProperty, value);
    }

    public double? MaxValue
    {
        get => (double?)GetValue(MaxValueProperty);
        set => SetValue(MaxValueProperty, value);
    }

    public SparkLine()
    {
        InitializeComponent();
        // Every coordinate depends on ActualWidth and ActualHeight, so each resize redraws from
        // scratch.
        SizeChanged += (_, _) => Render();
    }

    private static void OnValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SparkLine sparkline)
            sparkline.Render();
    }

    private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SparkLine sparkline)
        {
            sparkline.UpdateAppearance();
            sparkline.Render();
        }
    }

    private void UpdateAppearance()
    {
        SparkPolyline.Stroke = Stroke;
        // Without a Fill, the area under the line is painted with the Stroke brush.
        FillPolygon.Fill = Fill ?? Stroke;
        MaxPointIndicator.Fill = Stroke;
    }

    private void Render()
    {
        // Before layout, or with no data, any previous drawing is cleared and the marker hidden
        // rather than left stale.
        if (Values == null || ActualWidth <= 0 || ActualHeight <= 0)
        {
            SparkPolyline.Points.Clear();
            FillPolygon.Points.Clear();
            MaxPointIndicator.Visibility = Visibility.Collapsed;
            return;
        }

        // Materialized once so Max, Count and indexing below all read the same snapshot of the
        // sequence.
        var values = Values.ToList();
        if (values.Count == 0)
        {
            SparkPolyline.Points.Clear();
            FillPolygon.Points.Clear();
            MaxPointIndicator.Visibility = Visibility.Collapsed;
            return;
        }

        double width = ActualWidth;
        double height = ActualHeight;

        // A maximum of zero or less is replaced by 1 to avoid dividing by zero or flipping the
        // chart; an all-zero series then draws flat along the bottom edge.
        double maxVal = MaxValue ?? values.Max();
        if (maxVal <= 0)
            maxVal = 1;

        var linePoints = new PointCollection();
        var fillPoints = new PointCollection();

        // Points are spread so the first sits at x = 0 and the last at the right edge. Example: 5
        // values across 200 px gives a step of 50 and x = 0, 50, 100, 150, 200.
        double xStep = values.Count > 1 ? width / (values.Count - 1) : width / 2;

        int maxIndex = 0;
        double minY = double.MaxValue;

        // The polygon starts and ends on the bottom corners so the region between the line and the
        // bottom edge is closed and filled.
        fillPoints.Add(new Point(0, height));

        for (int i = 0; i < values.Count; i++)
        {
            // A value equal to maxVal reaches 90% of the height. Example: with height 100, value =
            // maxVal gives y = 10. Ratios are capped at 1.5, so anything at or above 1.5 x maxVal
            // lands at y = -35, above the control's top. Negative values give y below the bottom.
            double normalized = Math.Min(values[i] / maxVal, 1.5);
            double x = i * xStep;
            double y = height - (normalized * height * 0.9);

            var point = new Point(x, y);
            linePoints.Add(point);
            fillPoints.Add(point);

            // The smallest y is the highest value, and the strict comparison keeps the first of
            // several equal peaks.
            if (y < minY)
            {
                minY = y;
                maxIndex = i;
            }
        }

        fillPoints.Add(new Point(width, height));

        SparkPolyline.Points = linePoints;
        FillPolygon.Points = fillPoints;

        if (ShowMaxPoint && values.Count > 0)
        {
            var maxPoint = linePoints[maxIndex];
            // Canvas.SetLeft and SetTop only take effect while the marker is a child of a Canvas;
            // the marker's top-left is placed 2 units up and left of the peak point.
            Canvas.SetLeft(MaxPointIndicator, maxPoint.X - 2);
            Canvas.SetTop(MaxPointIndicator, maxPoint.Y - 2);
            MaxPointIndicator.Visibility = Visibility.Visible;
        }
        else
        {
            MaxPointIndicator.Visibility = Visibility.Collapsed;
        }

        // Property-changed callbacks do not run for default values, so this is what first copies
        // the default DodgerBlue stroke onto the drawing elements.
        UpdateAppearance();
    }
}
