using System.Windows;
using System.Windows.Media;
using AD = ZalroNo.Section.Core.Visualization.SectionFigure;
using ZalroNo.Section.Core.Visualization;
using System.Collections.Generic;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Materialises Section figures as WPF geometry.
/// </summary>
/// <remarks>
/// The geometry itself is already rasterization-ready (straight segments with a
/// per-segment stroke flag); the presentation boundary stops at materialisation so
/// Core never takes a <c>System.Windows.Media</c> dependency.
/// </remarks>
public static class SectionFigureGeometry
{
    /// <summary>
    /// Materialises a layer's drawable figures as a single geometry, or null when
    /// the layer draws none.
    /// </summary>
    public static GeometryGroup ToGeometry(SectionLayer layer) => ToGeometry(layer.Figures);

    /// <summary>
    /// Materialises any figure stream as one geometry, or null when it is empty.
    /// </summary>
    public static GeometryGroup ToGeometry(IReadOnlyList<SectionFigure> figures)
    {
        if (figures.Count == 0) return null;
        var group = new GeometryGroup();
        foreach (var figure in figures) group.Children.Add(ToGeometry(figure));
        return group;
    }

    /// <summary>
    /// Materialises a layer's steel bars as a single geometry, or null when it
    /// has none.
    /// </summary>
    public static GeometryGroup ToGeometry(IReadOnlyList<BarVisual> bars)
    {
        if (bars.Count == 0) return null;
        var group = new GeometryGroup();
        // Only each bar's circle is drawn.
        foreach (var bar in bars) group.Children.Add(ToGeometry(bar.Circle));
        return group;
    }

    /// <summary>
    /// Materialises one figure as an animatable <see cref="Geometry"/>. Freezing is
    /// left to the caller.
    /// </summary>
    public static Geometry ToGeometry(SectionFigure figure) => figure switch
    {
        AD.Path p => ToPathGeometry(p),
        AD.Circle c => new EllipseGeometry(ToWpfPoint(c.Center), c.Diameter / 2, c.Diameter / 2),
        AD.RoundedRect { Radii.AreEqual: true } rr =>
            new RectangleGeometry(ToWpfRect(rr.Rect), rr.Radii.BottomLeft, rr.Radii.BottomLeft),
        AD.RoundedRect rr => ToRoundedPathGeometry(rr),
        AD.Segment s => new LineGeometry(ToWpfPoint(s.A), ToWpfPoint(s.B)),
    };

    static PathGeometry ToPathGeometry(AD.Path path)
    {
        // An empty path gives an empty geometry rather than reading Points[0].
        if (path.Points.Count == 0) return new PathGeometry();

        // Without per-segment stroke flags every segment is stroked and the figure
        // closes itself. With them, the closing edge is added explicitly so it can
        // carry its own flag.
        var start = ToWpfPoint(path.Points[0]);
        // Flag i-1 belongs to the edge that ends at point i. A closed path's closing edge takes
        // the last flag. For 4 closed points, flags 0..2 are the drawn edges and flag 3 is the
        // closing edge.
        if (path.SegmentStroked is not { } stroked)
        {
            // Open or self-closing: one segment for each point after the start.
            var uniform = new PathSegmentCollection(path.Points.Count - 1);
            for (var i = 1; i < path.Points.Count; i++)
                uniform.Add(new LineSegment(ToWpfPoint(path.Points[i]), true));

            return new PathGeometry([
                new PathFigure(start, uniform, path.IsClosed) { IsFilled = path.IsFilled },
            ]);
        }

        // Capacity includes one extra slot for the explicit closing edge.
        var segments = new PathSegmentCollection(path.Points.Count);
        for (var i = 1; i < path.Points.Count; i++)
            segments.Add(new LineSegment(ToWpfPoint(path.Points[i]), stroked[i - 1]));

        if (path.IsClosed) segments.Add(new LineSegment(start, stroked[^1]));

        // This must stay unclosed. A closed figure would add another closing edge that is always
        // stroked, hiding the closing edge's own flag.
        return new PathGeometry([
            new PathFigure(start, segments, closed: false) { IsFilled = path.IsFilled },
        ]);
    }

    static PathGeometry ToRoundedPathGeometry(AD.RoundedRect rr)
    {
        var rect = rr.Rect;
        var radii = rr.Radii;
        var left = rect.X;
        var top = rect.Y;
        var right = rect.X + rect.Width;
        var bottom = rect.Y + rect.Height;

        // Rotation 0, small arc, clockwise and stroked, which gives a quarter circle per corner.
        ArcSegment Arc(double x, double y, double radius) =>
            new(new System.Windows.Point(x, y), new System.Windows.Size(radius, radius),
                0, false, SweepDirection.Clockwise, true);

        LineSegment Line(double x, double y) =>
            new(new System.Windows.Point(x, y), true);

        // Clockwise with Y increasing downward (screen space). The radii are named in
        // Y-up model space, so the corners at the smaller Y take the Bottom radii.
        var segments = new PathSegment[]
        {
            Line(right - radii.BottomRight, top),        // along the top edge rightward
            Arc(right, top + radii.BottomRight, radii.BottomRight),  // top-right corner, turning down
            Line(right, bottom - radii.TopRight),        // along the right edge downward
            Arc(right - radii.TopRight, bottom, radii.TopRight),     // bottom-right corner, turning left
            Line(left + radii.TopLeft, bottom),          // along the bottom edge leftward
            Arc(left, bottom - radii.TopLeft, radii.TopLeft),        // bottom-left corner, turning up
            Line(left, top + radii.BottomLeft),          // along the left edge upward
            Arc(left + radii.BottomLeft, top, radii.BottomLeft),     // top-left corner, turning right
        };

        // The figure starts where the top-left arc ends. For example, with a 100 x 50 rect at the
        // origin and radius 5 everywhere, it starts at (5, 0), the first line ends at (95, 0), and
        // the first arc ends at (100, 5).
        return new PathGeometry([
            new PathFigure(new System.Windows.Point(left + radii.BottomLeft, top), segments, closed: true),
        ]);
    }

    /// <summary>
    /// Coordinates pass through unchanged, with no axis flip applied here.
    /// </summary>
    static System.Windows.Point ToWpfPoint(Core.Models.Point2D p) => new(p.X, p.Y);

    static System.Windows.Rect ToWpfRect(Rect2D r) => new(r.X, r.Y, r.Width, r.Height);
}
