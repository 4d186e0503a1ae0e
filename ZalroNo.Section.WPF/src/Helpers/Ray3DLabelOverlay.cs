/*
 * Pins a text label and an "×" marker, both WPF elements on a canvas, to 3D world points in a
 * Helix viewport by projecting those points to screen coordinates. Update stores the data and sets
 * the text and colour, then places both elements at once and again on the next Rendering frame.
 * Reproject repeats the placement from the stored data, so callers can invoke it when the view
 * changes. The label sits above the on-screen edge of a sphere, and the marker is centred on its
 * point. An element whose point cannot be projected, such as one at or behind the camera, is
 * collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace ZalroNo.Section.WPF.Helpers;

public sealed class Ray3DLabelOverlay
{
    private const double LabelFontSize = 13;
    private const double MarkerFontSize = 18;
    private const double Gap = 6;
    private const double FallbackScreenRadius = 12;

    private readonly HelixViewport3D _viewport;
    private readonly Border _labelBorder;
    private readonly TextBlock _labelText;
    private readonly TextBlock _marker;
    /// <summary>
    /// Last data passed to Update; null hides both elements and makes Reproject a no-op.
    /// </summary>
    private RayLabelData? _data;

    public Ray3DLabelOverlay(HelixViewport3D viewport, Canvas canvas)
    {
        _viewport = viewport;

        _labelText = new TextBlock
        {
            FontSize = LabelFontSize,
            FontWeight = FontWeights.SemiBold
        };

        _labelBorder = new Border
        {
            Child = _labelText,
            Padding = new Thickness(6, 2, 6, 2),
            BorderThickness = new Thickness(1),
            Opacity = 0.90,
            Visibility = Visibility.Collapsed,
            IsHitTestVisible = false
        };

        _labelBorder.SetResourceReference(
            Border.BackgroundProperty,
            "CardBackgroundFillColorDefaultBrush");
        _labelBorder.SetResourceReference(
            Border.BorderBrushProperty,
            "ControlStrokeColorDefaultBrush");
        _labelBorder.SetResourceReference(
            Border.CornerRadiusProperty,
            "RadiusSM");

        _marker = new TextBlock
        {
            Text = "×",
            FontSize = MarkerFontSize,
            FontWeight = FontWeights.Bold,
            Visibility = Visibility.Collapsed,
            IsHitTestVisible = false
        };

        canvas.Children.Add(_marker);
        // Added after the marker, so with equal ZIndex the label draws on top where they overlap.
        canvas.Children.Add(_labelBorder);
    }

    public void Update(RayLabelData? data)
    {
        _data = data;

        if (data is not { } value)
        {
            _labelBorder.Visibility = Visibility.Collapsed;
            _marker.Visibility = Visibility.Collapsed;

            return;
        }

        // One frozen brush is shared by the label text and the marker.
        SolidColorBrush brush = new(value.Color);
        brush.Freeze();

        _labelText.Text = value.LabelText;
        _labelText.Foreground = brush;
        _marker.Foreground = brush;

        Reproject();
        // Places the elements once more on the next CompositionTarget.Rendering callback, using
        // the viewport transform as it stands then.
        ScheduleReprojectAfterRender();
    }

    public void Reproject()
    {
        if (_data is not { } value)
            return;

        PlaceLabelAboveSphere(
            _labelBorder,
            value.LabelWorldPos,
            value.SphereRadius);

        Place(
            _marker,
            value.MarkerWorldPos);
    }

    private void ScheduleReprojectAfterRender()
    {
        // Removing before adding keeps at most one subscription, so several Updates within one
        // frame schedule a single extra pass.
        CompositionTarget.Rendering -= OnRenderingOnce;
        CompositionTarget.Rendering += OnRenderingOnce;
    }

    private void OnRenderingOnce(object? sender, EventArgs e)
    {
        // Unsubscribes first so the handler runs only once per scheduling.
        CompositionTarget.Rendering -= OnRenderingOnce;
        Reproject();
    }

    private void Place(
        FrameworkElement element,
        Point3D worldPoint)
    {
        if (!TryProject(worldPoint, out Point screen))
        {
            element.Visibility = Visibility.Collapsed;

            return;
        }

        // An infinite available size makes DesiredSize the element's natural size, which reflects
        // the current text even before layout runs.
        element.Measure(new Size(
            double.PositiveInfinity,
            double.PositiveInfinity));

        Size size = element.DesiredSize;

        // Centres the element on the point, e.g. 20×24 at (100,50) gives left 90 and top 38.
        Canvas.SetLeft(element, screen.X - size.Width / 2);
        Canvas.SetTop(element, screen.Y - size.Height / 2);

        element.Visibility = Visibility.Visible;
    }

    private void PlaceLabelAboveSphere(
        FrameworkElement element,
        Point3D sphereCenterWorld,
        double sphereRadiusWorld)
    {
        if (!TryProject(sphereCenterWorld, out Point center))
        {
            element.Visibility = Visibility.Collapsed;

            return;
        }

        double screenRadius = EstimateScreenRadius(
            sphereCenterWorld,
            sphereRadiusWorld);

        element.Measure(new Size(
            double.PositiveInfinity,
            double.PositiveInfinity));

        Size size = element.DesiredSize;

        Canvas.SetLeft(
            element,
            center.X - size.Width / 2);

        // The bottom edge sits Gap pixels above the sphere's projected top. For example, a centre
        // at y=200 with radius 30 and height 20 gives top 200−30−6−20=144.
        Canvas.SetTop(
            element,
            center.Y - screenRadius - Gap - size.Height);

        element.Visibility = Visibility.Visible;
    }

    private double EstimateScreenRadius(
        Point3D sphereCenterWorld,
        double sphereRadiusWorld)
    {
        // Offsets the centre along the camera's up direction, normalised, to find a point on the
        // sphere's rim; +Y is used when there is no camera or the vector is zero.
        Vector3D up = _viewport.Camera?.UpDirection ??
                      new Vector3D(0, 1, 0);

        if (up.LengthSquared <= 0)
            up = new Vector3D(0, 1, 0);

        up.Normalize();

        Point3D edgeWorld = sphereCenterWorld +
                            (up * sphereRadiusWorld);

        if (!TryProject(sphereCenterWorld, out Point centerScreen) ||
            !TryProject(edgeWorld, out Point edgeScreen))
        {
            return FallbackScreenRadius;
        }

        // Distance between the projected centre and rim, e.g. (100,200) and (100,170) gives 30.
        double radius = (edgeScreen - centerScreen).Length;

        if (!IsFinite(radius) || radius <= 0)
            return FallbackScreenRadius;

        return radius;
    }

    private bool TryProject(
        Point3D worldPoint,
        out Point screen)
    {
        screen = default;

        // Combined world-to-screen matrix of the viewport, applied in homogeneous coordinates.
        Matrix3D total = Viewport3DHelper.GetTotalTransform(_viewport.Viewport);

        Point4D p = total.Transform(
            new Point4D(
                worldPoint.X,
                worldPoint.Y,
                worldPoint.Z,
                1));

        // W at or below zero marks a point on or behind the camera plane, which cannot be
        // projected.
        if (p.W <= 0 ||
            !IsFinite(p.X) ||
            !IsFinite(p.Y) ||
            !IsFinite(p.W))
        {
            return false;
        }

        // Perspective divide turns homogeneous coordinates into viewport pixels.
        double x = p.X / p.W;
        double y = p.Y / p.W;

        if (!IsFinite(x) || !IsFinite(y))
            return false;

        screen = new Point(x, y);

        return true;
    }

    private static bool IsFinite(double v) =>
        !double.IsNaN(v) &&
        !double.IsInfinity(v);
}

/// <summary>
/// Everything one label needs, with SphereRadius in world units. Line is not read by the overlay.
/// </summary>
public readonly record struct RayLabelData(
    Point3D LabelWorldPos,
    Point3D MarkerWorldPos,
    string LabelText,
    Color Color,
    double SphereRadius,
    RayLine3D Line);
