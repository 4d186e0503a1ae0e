// Stand-in for HelixToolkit.Wpf's HelixViewport3D: a WPF Viewport3D behind a hit-testable
// background, with a perspective camera by default. Dragging with the left or right button turns
// the camera about its target, the wheel moves it nearer or farther, ZoomExtents frames a box (at
// once: the animation time is not used), and CameraChanged is raised whenever the camera changes.
// Each frame it lays out the children that face the camera (billboards, screen-width lines).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

[ContentProperty(nameof(Children))]
public class HelixViewport3D : Control
{
    public static readonly DependencyProperty CameraProperty = DependencyProperty.Register(
        nameof(Camera), typeof(ProjectionCamera), typeof(HelixViewport3D), new PropertyMetadata(null, OnCameraPropertyChanged));

    public static readonly RoutedEvent CameraChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(CameraChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HelixViewport3D));

    private const double DegreesPerPixel = 0.5;
    private const double WheelStep = 0.9;

    private readonly Border _host;
    private Point? _dragFrom;
    private int _layoutVersion;

    public HelixViewport3D()
    {
        Viewport = new Viewport3D();
        _host = new Border { Background = Brushes.Transparent, Child = Viewport };
        AddVisualChild(_host);

        Camera = new PerspectiveCamera(new Point3D(0, 0, 10), new Vector3D(0, 0, -10), new Vector3D(0, 1, 0), 45);
        Loaded += (_, _) => CompositionTarget.Rendering += OnRendering;
        Unloaded += (_, _) => CompositionTarget.Rendering -= OnRendering;
        SizeChanged += (_, _) => _layoutVersion++;
    }

    public Viewport3D Viewport { get; }

    public Visual3DCollection Children => Viewport.Children;

    public ProjectionCamera? Camera
    {
        get => (ProjectionCamera?)GetValue(CameraProperty);
        set => SetValue(CameraProperty, value);
    }

    public event RoutedEventHandler CameraChanged
    {
        add => AddHandler(CameraChangedEvent, value);
        remove => RemoveHandler(CameraChangedEvent, value);
    }

    protected override int VisualChildrenCount => 1;

    public void ZoomExtents(Rect3D bounds, double animationTime = 0)
    {
        if (bounds.IsEmpty || Camera is not { } camera)
            return;

        var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
        double radius = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2;
        Vector3D direction = camera.LookDirection;
        if (direction.LengthSquared == 0)
            direction = new Vector3D(-1, -1, -1);
        direction.Normalize();
        double aspect = ActualWidth > 0 && ActualHeight > 0 ? ActualWidth / ActualHeight : 1;

        double distance;
        if (camera is PerspectiveCamera perspective)
        {
            // The tighter of the horizontal and vertical fields of view fits the bounding sphere.
            double horizontal = perspective.FieldOfView * Math.PI / 180;
            double vertical = 2 * Math.Atan(Math.Tan(horizontal / 2) / aspect);
            distance = radius / Math.Sin(Math.Min(horizontal, vertical) / 2);
        }
        else
        {
            if (camera is OrthographicCamera orthographic)
                orthographic.Width = 2 * radius * Math.Max(1, aspect);
            distance = 2 * radius;
        }

        camera.Position = center - direction * distance;
        camera.LookDirection = direction * distance;
    }

    protected override Visual GetVisualChild(int index) => index == 0 ? _host : throw new ArgumentOutOfRangeException(nameof(index));

    protected override Size MeasureOverride(Size constraint)
    {
        _host.Measure(constraint);
        return _host.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _host.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }

    /// <summary>
    /// Only turning is handled here; the package's viewport also pans, with the middle button by
    /// default.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.ChangedButton is MouseButton.Left or MouseButton.Right && CaptureMouse())
            _dragFrom = e.GetPosition(this);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (_dragFrom is not { } from || Camera is not { } camera)
            return;

        Point to = e.GetPosition(this);
        _dragFrom = to;
        Point3D target = camera.Position + camera.LookDirection;
        Vector3D up = camera.UpDirection;
        Vector3D right = Vector3D.CrossProduct(camera.LookDirection, up);
        if (up.LengthSquared == 0 || right.LengthSquared == 0)
            return;

        // Horizontal drag turns about the up direction, vertical drag about the camera's right
        // direction, both round the point the camera looks at.
        var turn = new Transform3DGroup();
        turn.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(up, -(to.X - from.X) * DegreesPerPixel)));
        turn.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(right, -(to.Y - from.Y) * DegreesPerPixel)));
        Vector3D look = turn.Transform(camera.LookDirection);

        // A turn that would look straight along the up direction is not taken.
        if (Vector3D.AngleBetween(look, up) is < 5 or > 175)
            return;
        camera.LookDirection = look;
        camera.Position = target - look;
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);
        if (_dragFrom is not null && e.ChangedButton is MouseButton.Left or MouseButton.Right)
        {
            _dragFrom = null;
            ReleaseMouseCapture();
        }
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        if (Camera is not { } camera)
            return;

        double factor = e.Delta > 0 ? WheelStep : 1 / WheelStep;
        Point3D target = camera.Position + camera.LookDirection;
        if (camera is OrthographicCamera orthographic)
            orthographic.Width *= factor;
        camera.LookDirection *= factor;
        camera.Position = target - camera.LookDirection;
        e.Handled = true;
    }

    private void OnRendering(object? sender, EventArgs e)
    {
        if (Camera is not { } camera || Viewport.ActualWidth <= 0)
            return;
        foreach (Visual3D child in Children)
            LayOutFacingVisuals(child, camera);
    }

    private void LayOutFacingVisuals(Visual3D visual, ProjectionCamera camera)
    {
        if (visual is ICameraFacing facing)
            facing.LayOut(camera, Viewport.ActualWidth, _layoutVersion);
        if (visual is ModelVisual3D model)
            foreach (Visual3D child in model.Children)
                LayOutFacingVisuals(child, camera);
    }

    private void OnCameraChanged(object? sender, EventArgs e)
    {
        _layoutVersion++;
        RaiseEvent(new RoutedEventArgs(CameraChangedEvent, this));
    }

    private static void OnCameraPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var viewport = (HelixViewport3D)d;
        if (e.OldValue is ProjectionCamera { IsFrozen: false } old)
            old.Changed -= viewport.OnCameraChanged;
        if (e.NewValue is ProjectionCamera { IsFrozen: false } camera)
            camera.Changed += viewport.OnCameraChanged;
        viewport.Viewport.Camera = (Camera?)e.NewValue;
        viewport.OnCameraChanged(viewport, EventArgs.Empty);
    }
}

/// <summary>A visual whose geometry depends on where the camera is, laid out once per camera or size change.</summary>
internal interface ICameraFacing
{
    void LayOut(ProjectionCamera camera, double viewportWidth, int layoutVersion);
}
