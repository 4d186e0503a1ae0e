// Stand-in for HelixToolkit.Wpf's scene visuals: default lights, a container (kept in insertion
// order: no sorting here), an arrow, a camera-facing image, a grid of lines on a plane and
// camera-facing line segments. Each builds its WPF geometry from its properties.
using System.Numerics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Geometry;

namespace HelixToolkit.Wpf;

public class DefaultLights : ModelVisual3D
{
    public DefaultLights()
    {
        var lights = new Model3DGroup();
        lights.Children.Add(new AmbientLight(Color.FromRgb(0x40, 0x40, 0x40)));
        lights.Children.Add(new DirectionalLight(Color.FromRgb(0xB4, 0xB4, 0xB4), new Vector3D(-1, -1, -1)));
        lights.Children.Add(new DirectionalLight(Color.FromRgb(0x78, 0x78, 0x78), new Vector3D(1, 1, -1)));
        lights.Children.Add(new DirectionalLight(Color.FromRgb(0x50, 0x50, 0x50), new Vector3D(0, 0, 1)));
        Content = lights;
    }
}

/// <summary>
/// HelixToolkit.Wpf's SortingVisual3D reorders its children by their distance from the camera, so
/// transparent models draw back to front; this stub never reorders them.
/// </summary>
public class SortingVisual3D : ModelVisual3D;

public class ArrowVisual3D : ModelVisual3D
{
    public static readonly DependencyProperty Point1Property = Register<Point3D>(nameof(Point1), default);
    public static readonly DependencyProperty Point2Property = Register<Point3D>(nameof(Point2), new Point3D(0, 0, 10));
    public static readonly DependencyProperty DiameterProperty = Register<double>(nameof(Diameter), 1.0);
    public static readonly DependencyProperty FillProperty = Register<Brush?>(nameof(Fill), Brushes.Blue);

    /// <summary>
    /// ThetaDiv and the head length (three diameters, fixed in Build) are constants in this stub;
    /// HelixToolkit.Wpf's ArrowVisual3D exposes both as dependency properties, ThetaDiv and
    /// HeadLength, with defaults 36 and 3.
    /// </summary>
    private const int ThetaDiv = 36;

    public ArrowVisual3D() => Build();

    public Point3D Point1
    {
        get => (Point3D)GetValue(Point1Property);
        set => SetValue(Point1Property, value);
    }

    public Point3D Point2
    {
        get => (Point3D)GetValue(Point2Property);
        set => SetValue(Point2Property, value);
    }

    public double Diameter
    {
        get => (double)GetValue(DiameterProperty);
        set => SetValue(DiameterProperty, value);
    }

    public Brush? Fill
    {
        get => (Brush?)GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    private void Build()
    {
        Vector3 from = Point1.ToVector3();
        Vector3 to = Point2.ToVector3();
        float length = Vector3.Distance(from, to);
        var builder = new MeshBuilder(true, false, false);
        if (length > 0)
        {
            // The head is three diameters long (at most the whole arrow) and twice as wide as the shaft.
            float diameter = (float)Diameter;
            float head = Math.Min(3 * diameter, length);
            Vector3 neck = to - (to - from) / length * head;
            builder.AddCylinder(from, neck, diameter, ThetaDiv);
            builder.AddCone(neck, to, diameter, ThetaDiv);
        }

        var material = new DiffuseMaterial(Fill);
        Content = new GeometryModel3D(builder.ToMesh().ToWndMeshGeometry3D(), material) { BackMaterial = material };
    }

    private static DependencyProperty Register<T>(string name, T defaultValue) =>
        DependencyProperty.Register(name, typeof(T), typeof(ArrowVisual3D),
            new PropertyMetadata(defaultValue, (d, _) => ((ArrowVisual3D)d).Build()));
}

public class BillboardVisual3D : ModelVisual3D, ICameraFacing
{
    public static readonly DependencyProperty PositionProperty = Register<Point3D>(nameof(Position), default);
    public static readonly DependencyProperty WidthProperty = Register<double>(nameof(Width), 10.0);
    public static readonly DependencyProperty HeightProperty = Register<double>(nameof(Height), 10.0);
    public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(
        nameof(Material), typeof(Material), typeof(BillboardVisual3D), new PropertyMetadata(null, OnMaterialChanged));

    private readonly GeometryModel3D _model = new() { Geometry = new MeshGeometry3D() };
    private int _laidOutVersion = -1;

    public BillboardVisual3D() => Content = _model;

    public Point3D Position
    {
        get => (Point3D)GetValue(PositionProperty);
        set => SetValue(PositionProperty, value);
    }

    /// <summary>Width on screen, in device-independent pixels.</summary>
    public double Width
    {
        get => (double)GetValue(WidthProperty);
        set => SetValue(WidthProperty, value);
    }

    /// <summary>Height on screen, in device-independent pixels.</summary>
    public double Height
    {
        get => (double)GetValue(HeightProperty);
        set => SetValue(HeightProperty, value);
    }

    public Material? Material
    {
        get => (Material?)GetValue(MaterialProperty);
        set => SetValue(MaterialProperty, value);
    }

    /// <summary>
    /// This stub rebuilds its quad only when a caller passes a new layout version, so it faces the
    /// camera only as often as it is called; HelixToolkit.Wpf's BillboardVisual3D updates itself as
    /// WPF renders each frame.
    /// </summary>
    void ICameraFacing.LayOut(ProjectionCamera camera, double viewportWidth, int layoutVersion)
    {
        if (_laidOutVersion == layoutVersion)
            return;
        _laidOutVersion = layoutVersion;

        // A quad square to the view, centred on Position, sized so it covers Width × Height pixels.
        Vector3D right = Vector3D.CrossProduct(camera.LookDirection, camera.UpDirection);
        Vector3D up = Vector3D.CrossProduct(right, camera.LookDirection);
        if (right.LengthSquared == 0 || up.LengthSquared == 0)
            return;
        right.Normalize();
        up.Normalize();
        double scale = Viewport3DHelper.WorldPerPixel(camera, viewportWidth, Position);
        Vector3D halfWidth = right * (Width * scale / 2);
        Vector3D halfHeight = up * (Height * scale / 2);
        _model.Geometry = new MeshGeometry3D
        {
            Positions = [Position - halfWidth - halfHeight, Position + halfWidth - halfHeight, Position + halfWidth + halfHeight, Position - halfWidth + halfHeight],
            TextureCoordinates = [new Point(0, 1), new Point(1, 1), new Point(1, 0), new Point(0, 0)],
            TriangleIndices = [0, 1, 2, 0, 2, 3]
        };
    }

    private static void OnMaterialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var billboard = (BillboardVisual3D)d;
        billboard._model.Material = (Material?)e.NewValue;
        billboard._model.BackMaterial = (Material?)e.NewValue;
    }

    private static DependencyProperty Register<T>(string name, T defaultValue) =>
        DependencyProperty.Register(name, typeof(T), typeof(BillboardVisual3D),
            new PropertyMetadata(defaultValue, (d, _) => ((BillboardVisual3D)d)._laidOutVersion = -1));
}

public class LinesVisual3D : ModelVisual3D, ICameraFacing
{
    public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
        nameof(Points), typeof(Point3DCollection), typeof(LinesVisual3D), new PropertyMetadata(null, OnPointsChanged));

    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
        nameof(Color), typeof(Color), typeof(LinesVisual3D), new PropertyMetadata(Colors.Black, OnColorChanged));

    public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
        nameof(Thickness), typeof(double), typeof(LinesVisual3D), new PropertyMetadata(1.0, (d, _) => ((LinesVisual3D)d)._laidOutVersion = -1));

    private readonly GeometryModel3D _model = new() { Geometry = new MeshGeometry3D() };
    private int _laidOutVersion = -1;

    public LinesVisual3D()
    {
        Content = _model;
        Points = [];
        ApplyColor();
    }

    /// <summary>Segment end points, two per segment.</summary>
    public Point3DCollection Points
    {
        get => (Point3DCollection)GetValue(PointsProperty);
        set => SetValue(PointsProperty, value);
    }

    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    /// <summary>Line width on screen, in device-independent pixels.</summary>
    public double Thickness
    {
        get => (double)GetValue(ThicknessProperty);
        set => SetValue(ThicknessProperty, value);
    }

    void ICameraFacing.LayOut(ProjectionCamera camera, double viewportWidth, int layoutVersion)
    {
        if (_laidOutVersion == layoutVersion)
            return;
        _laidOutVersion = layoutVersion;

        // Each segment becomes a flat ribbon turned towards the camera, as wide as Thickness pixels
        // at its middle.
        var mesh = new MeshGeometry3D();
        for (int i = 0; i + 1 < Points.Count; i += 2)
        {
            Point3D from = Points[i];
            Point3D to = Points[i + 1];
            Point3D middle = from + (to - from) / 2;
            Vector3D view = camera is PerspectiveCamera ? middle - camera.Position : camera.LookDirection;
            Vector3D side = Vector3D.CrossProduct(to - from, view);
            if (side.LengthSquared == 0)
                continue;
            side.Normalize();
            // HelixToolkit.Wpf's LinesVisual3D builds its ribbons in screen space, so a line keeps
            // Thickness pixels along its whole length; here the world width is fixed from the
            // middle, so under a perspective camera the nearer end looks wider and the farther end
            // narrower.
            side *= Thickness * Viewport3DHelper.WorldPerPixel(camera, viewportWidth, middle) / 2;

            int start = mesh.Positions.Count;
            mesh.Positions.Add(from - side);
            mesh.Positions.Add(from + side);
            mesh.Positions.Add(to + side);
            mesh.Positions.Add(to - side);
            foreach (int index in (int[])[0, 1, 2, 0, 2, 3])
                mesh.TriangleIndices.Add(start + index);
        }
        _model.Geometry = mesh;
    }

    private void ApplyColor()
    {
        // Lines keep their colour whatever the lighting.
        var material = new MaterialGroup();
        material.Children.Add(new DiffuseMaterial(Brushes.Black));
        material.Children.Add(new EmissiveMaterial(new SolidColorBrush(Color)));
        _model.Material = material;
        _model.BackMaterial = material;
    }

    private void OnPointsCollectionChanged(object? sender, EventArgs e) => _laidOutVersion = -1;

    private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((LinesVisual3D)d).ApplyColor();

    private static void OnPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var lines = (LinesVisual3D)d;
        if (e.OldValue is Point3DCollection { IsFrozen: false } old)
            old.Changed -= lines.OnPointsCollectionChanged;
        if (e.NewValue is Point3DCollection { IsFrozen: false } points)
            points.Changed += lines.OnPointsCollectionChanged;
        lines._laidOutVersion = -1;
    }
}

public class GridLinesVisual3D : ModelVisual3D
{
    public static readonly DependencyProperty CenterProperty = Register<Point3D>(nameof(Center), default);
    public static readonly DependencyProperty NormalProperty = Register<Vector3D>(nameof(Normal), new Vector3D(0, 0, 1));
    public static readonly DependencyProperty WidthProperty = Register<double>(nameof(Width), 10.0);
    public static readonly DependencyProperty LengthProperty = Register<double>(nameof(Length), 10.0);
    public static readonly DependencyProperty MinorDistanceProperty = Register<double>(nameof(MinorDistance), 2.5);
    public static readonly DependencyProperty MajorDistanceProperty = Register<double>(nameof(MajorDistance), 10.0);
    public static readonly DependencyProperty ThicknessProperty = Register<double>(nameof(Thickness), 0.08);
    public static readonly DependencyProperty FillProperty = Register<Brush?>(nameof(Fill), Brushes.Gray);

    public GridLinesVisual3D() => Build();

    public Point3D Center
    {
        get => (Point3D)GetValue(CenterProperty);
        set => SetValue(CenterProperty, value);
    }

    public Vector3D Normal
    {
        get => (Vector3D)GetValue(NormalProperty);
        set => SetValue(NormalProperty, value);
    }

    public double Width
    {
        get => (double)GetValue(WidthProperty);
        set => SetValue(WidthProperty, value);
    }

    public double Length
    {
        get => (double)GetValue(LengthProperty);
        set => SetValue(LengthProperty, value);
    }

    public double MinorDistance
    {
        get => (double)GetValue(MinorDistanceProperty);
        set => SetValue(MinorDistanceProperty, value);
    }

    public double MajorDistance
    {
        get => (double)GetValue(MajorDistanceProperty);
        set => SetValue(MajorDistanceProperty, value);
    }

    /// <summary>Width in world units of a minor line; major lines are twice as wide.</summary>
    public double Thickness
    {
        get => (double)GetValue(ThicknessProperty);
        set => SetValue(ThicknessProperty, value);
    }

    public Brush? Fill
    {
        get => (Brush?)GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    private void Build()
    {
        var mesh = new MeshGeometry3D();
        Vector3D normal = Normal;
        if (normal.LengthSquared > 0 && MinorDistance > 0)
        {
            normal.Normalize();
            // Length runs along the X axis laid into the plane (Y when the normal is along X);
            // Width runs square to it within the plane.
            Vector3D seed = Math.Abs(normal.X) < 0.9 ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0);
            Vector3D along = seed - normal * Vector3D.DotProduct(seed, normal);
            along.Normalize();
            Vector3D across = Vector3D.CrossProduct(normal, along);

            AddLines(mesh, along, across, Length, Width);
            AddLines(mesh, across, along, Width, Length);
        }

        var material = new DiffuseMaterial(Fill);
        Content = new GeometryModel3D(mesh, material) { BackMaterial = material };
    }

    /// <summary>Lines running along <paramref name="direction"/>, spaced along <paramref name="spacing"/>.</summary>
    private void AddLines(MeshGeometry3D mesh, Vector3D direction, Vector3D spacing, double lineLength, double extent)
    {
        int count = (int)Math.Floor(extent / 2 / MinorDistance);
        for (int i = -count; i <= count; i++)
        {
            double offset = i * MinorDistance;
            bool major = MajorDistance > 0 && Math.Abs(Math.IEEERemainder(offset, MajorDistance)) < MinorDistance / 1000;
            Vector3D halfWidth = spacing * ((major ? 2 : 1) * Thickness / 2);
            Point3D middle = Center + spacing * offset;
            Vector3D halfLength = direction * (lineLength / 2);

            int start = mesh.Positions.Count;
            mesh.Positions.Add(middle - halfLength - halfWidth);
            mesh.Positions.Add(middle + halfLength - halfWidth);
            mesh.Positions.Add(middle + halfLength + halfWidth);
            mesh.Positions.Add(middle - halfLength + halfWidth);
            foreach (int index in (int[])[0, 1, 2, 0, 2, 3])
                mesh.TriangleIndices.Add(start + index);
        }
    }

    private static DependencyProperty Register<T>(string name, T defaultValue) =>
        DependencyProperty.Register(name, typeof(T), typeof(GridLinesVisual3D),
            new PropertyMetadata(defaultValue, (d, _) => ((GridLinesVisual3D)d).Build()));
}
