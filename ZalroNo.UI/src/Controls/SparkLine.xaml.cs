/*
 * Draws a small line chart from a sequence of numbers into three named elements: a polyline for
 * the line, a polygon that fills the area beneath it, and a marker on the highest drawn point.
 * Changes to Values or MaxValue, and every resize, call Render; changes to Stroke, Fill or
 * ShowMaxPoint first reapply the brushes and then call Render. Render clears the drawing when
 * there is no data or no size yet. Otherwise it rebuilds both point collections from scratch and
 * ends by reapplying the brushes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalroNo.UI.Controls;

public partial class SparkLine : UserControl
{
    public static readonly DependencyProperty ValuesProperty =
        DependencyProperty.Register(nameof(Values), typeof(IEnumerable<double>), typeof(SparkLine),
            new PropertyMetadata(null, OnValuesChanged));

    public static readonly DependencyProperty StrokeProperty =
        DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(SparkLine),
            new PropertyMetadata(Brushes.DodgerBlue, OnAppearanceChanged));

    public static readonly DependencyProperty FillProperty =
        DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(SparkLine),
            new PropertyMetadata(null, OnAppearanceChanged));

    public static readonly DependencyProperty ShowMaxPointProperty =
        DependencyProperty.Register(nameof(ShowMaxPoint), typeof(bool), typeof(SparkLine),
            new PropertyMetadata(true, OnAppearanceChanged));

    /// <summary>
    /// Shares OnValuesChanged with Values, so changing the ceiling rescales the chart without
    /// touching the brushes.
    /// </summary>
    public static readonly DependencyProperty MaxValueProperty =
        DependencyProperty.Register(nameof(MaxValue), typeof(double?), typeof(SparkLine),
            new PropertyMetadata(null, OnValuesChanged));

    public IEnumerable<double>? Values
    {
        get => (IEnumerable<double>?)GetValue(ValuesProperty);
        set => SetValue(ValuesProperty, value);
    }

    public Brush Stroke
    {
        get => (Brush)GetValue(StrokeProperty);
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

    // Calibrated ceiling for the chart. When null, Render scales against the largest value shown.
    public double? MaxValue
    {
        get => (double?)GetValue(MaxValueProperty);
        set => SetValue(MaxValueProperty, value);
    }

    public SparkLine()
    {
        InitializeComponent();
        // ActualWidth and ActualHeight stay 0 until layout runs, so the first real drawing comes
        // from this handler rather than from setting Values.
        SizeChanged += (_, _) => Render();
    }

    private static void OnValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SparkLine sparkline)
        {
            sparkline.Render();
        }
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
        // Without a Fill, the area under the line is painted with the stroke brush.
        FillPolygon.Fill = Fill ?? Stroke;
        MaxPointIndicator.Fill = Stroke;
    }

    private void Render()
    {
        if (Values == null || ActualWidth <= 0 || ActualHeight <= 0)
        {
            SparkPolyline.Points.Clear();
            FillPolygon.Points.Clear();
            MaxPointIndicator.Visibility = Visibility.Collapsed;
            return;
        }

        // The sequence is copied into a list once, so the Count and index lookups below don't
        // enumerate the caller's source again.
        var valueList = Values.ToList();
        if (valueList.Count == 0)
        {
            SparkPolyline.Points.Clear();
            FillPolygon.Points.Clear();
            MaxPointIndicator.Visibility = Visibility.Collapsed;
            return;
        }

        double width = ActualWidth;
        double height = ActualHeight;

        // With Values [2, 5, 3] and no MaxValue, max is 5. If all values are zero or negative, or
        // MaxValue is 0 or less, max becomes 1, which avoids dividing by zero or flipping the
        // chart.
        double max = MaxValue ?? valueList.Max();
        if (max <= 0)
        {
            max = 1;
        }

        var linePoints = new PointCollection();
        var fillPoints = new PointCollection();

        // Five values over a width of 100 give a step of 25, so points land at x = 0, 25, 50, 75
        // and 100. A single value sits at x = 0, because i is 0.
        double xStep = valueList.Count > 1 ? width / (valueList.Count - 1) : width / 2;
        int maxPointIndex = 0;
        double minY = double.MaxValue;

        // The polygon starts and ends on the bottom edge, so the fill closes along the base under
        // the line.
        fillPoints.Add(new Point(0, height));

        for (int i = 0; i < valueList.Count; i++)
        {
            // A value equal to max reaches 90% of the height: with height 40 and value 5 of max 5,
            // y = 40 - 36 = 4. Values above max are capped at 1.5 times max, so they can sit above
            // the top edge (here y = -14).
            double normalizedValue = System.Math.Min(valueList[i] / max, 1.5);
            double x = i * xStep;
            double y = height - (normalizedValue * height * 0.9);

            var point = new Point(x, y);
            linePoints.Add(point);
            fillPoints.Add(point);

            // The smallest y is the highest drawn point. The strict comparison keeps the first
            // point on ties, including several values capped at 1.5.
            if (y < minY)
            {
                minY = y;
                maxPointIndex = i;
            }
        }

        fillPoints.Add(new Point(width, height));

        SparkPolyline.Points = linePoints;
        FillPolygon.Points = fillPoints;

        if (ShowMaxPoint && valueList.Count > 0)
        {
            var maxPoint = linePoints[maxPointIndex];
            Canvas.SetLeft(MaxPointIndicator, maxPoint.X - 2);
            Canvas.SetTop(MaxPointIndicator, maxPoint.Y - 2);
            MaxPointIndicator.Visibility = Visibility.Visible;
        }
        else
        {
            MaxPointIndicator.Visibility = Visibility.Collapsed;
        }

        // Default property values never raise the change callbacks, so this call is what first
        // gives the elements the default Stroke when only Values has been set.
        UpdateAppearance();
    }
}
