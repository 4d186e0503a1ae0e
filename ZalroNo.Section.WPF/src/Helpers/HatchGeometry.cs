namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Produces frozen line-hatch geometry for a rectangle region, horizontal or diagonal,
/// with the number of lines capped so a tiny spacing over a large region stays bounded.
/// </summary>
/// <remarks>
/// Spacing is given in the geometry's own units; <see cref="SpacingForScreenPitch"/>
/// converts a screen pitch using the zoom step from <see cref="HatchZoomStep"/>, which
/// quantizes the zoom level to powers of 2^(1/3).
/// </remarks>
public static class HatchGeometry
{
    /// <summary>The canonical compression-hatch screen pitch, in device-independent Pixels.</summary>
    public const double CompressionHatchPitchPx = 10;

    /// <summary>
    /// Caps the lines per region; BoundedSpacing widens the spacing to stay under it.
    /// </summary>
    private const int MaxHatchLines = 1000;

    /// <summary>
    /// Quantizes a zoom level to the nearest power of 2^(1/3), so the hatch pitch changes in
    /// steps rather than continuously. A non-positive zoom yields 1, holding the pitch still.
    /// </summary>
    public static double HatchZoomStep(double zoomLevel) =>
        zoomLevel > 0d ? Math.Pow(2d, Math.Round(Math.Log2(zoomLevel) * 3d) / 3d) : 1d;

    /// <summary>
    /// Converts a screen pitch in Pixels to the geometry's own units, spacing = pitch / zoomStep;
    /// a non-positive zoom step leaves the pitch unchanged.
    /// </summary>
    public static double SpacingForScreenPitch(double pitchPx, double zoomStep) =>
        zoomStep > 0d ? pitchPx / zoomStep : pitchPx;

    /// <summary>
    /// Widens spacing by a whole multiple, never narrows it, so lines stay on the same grid. Extent
    /// 10000 at spacing 1: 10000 / 1 / 1000 = 10, so spacing becomes 10, giving 1000 lines.
    /// </summary>
    private static double BoundedSpacing(double extent, double spacing) =>
        spacing * Math.Max(1d, Math.Ceiling(extent / spacing / MaxHatchLines));

    public static System.Windows.Media.GeometryGroup CreateHorizontalHatchGeometry(
        System.Windows.Rect bounds, double spacing = 6)
    {
        var group = new System.Windows.Media.GeometryGroup();
        // A degenerate rectangle yields an empty group.
        if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0) return group;

        spacing = BoundedSpacing(bounds.Height, spacing);
        // Starts one spacing in and stops strictly short of the far edge, so no line lies on the
        // top or bottom edge.
        double y = bounds.Y + spacing;
        while (y < bounds.Y + bounds.Height)
        {
            group.Children.Add(new System.Windows.Media.LineGeometry(
                new(bounds.X, y),
                new(bounds.X + bounds.Width, y)));
            y += spacing;
        }

        // Frozen so the geometry can be shared and rendered without change tracking.
        group.Freeze();
        return group;
    }

    /// <summary>
    /// 45° hatch lines clipped to the rectangle. With <see cref="HatchCanvas.YUp"/> the lines
    /// are mirrored vertically within the bounds, for canvases whose Y axis points up.
    /// </summary>
    public static System.Windows.Media.GeometryGroup CreateDiagonalHatchGeometry(
        System.Windows.Rect bounds, double spacing, HatchCanvas canvas)
    {
        var group = new System.Windows.Media.GeometryGroup();
        if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0) return group;

        double width = bounds.Width;
        double height = bounds.Height;
        double totalSpan = width + height;
        spacing = BoundedSpacing(totalSpan, spacing);
        double distanceFromOrigin = 0;

        while (distanceFromOrigin <= totalSpan)
        {
            // Each line is x + y = distance, cut off at the rectangle's edges.
            double startX = distanceFromOrigin <= width
                ? distanceFromOrigin : width;
            double startY = distanceFromOrigin <= width
                ? 0 : distanceFromOrigin - width;

            double endX = distanceFromOrigin <= height
                ? 0 : distanceFromOrigin - height;
            double endY = distanceFromOrigin <= height
                ? distanceFromOrigin : height;

            bool crossesClippingRectangle = startX >= 0 && startY >= 0
                && endX <= width && endY <= height;

            // At distance 0 and at width + height both ends meet in a single corner, so the
            // zero-length segment is skipped.
            if (crossesClippingRectangle && (startX != endX || startY != endY))
            {
                // For a Y-up canvas each y is mirrored within the bounds, so the lines slope the
                // opposite way on screen.
                double y1 = canvas == HatchCanvas.YUp ? height - startY : startY;
                double y2 = canvas == HatchCanvas.YUp ? height - endY : endY;
                var geometry = new System.Windows.Media.LineGeometry(
                    new(bounds.X + startX, bounds.Y + y1),
                    new(bounds.X + endX, bounds.Y + y2));
                group.Children.Add(geometry);
            }

            distanceFromOrigin += spacing;
        }

        group.Freeze();
        return group;
    }
}
