namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// An axis-aligned rectangle in section coordinates (mm, Y up): X and Y are its lower-left corner.
/// </summary>
public readonly record struct Rect2D(double X, double Y, double Width, double Height)
{
    /// <summary>No extent, at the origin.</summary>
    public static Rect2D Empty { get; } = new(0, 0, 0, 0);

    public bool IsEmpty => Width == 0 && Height == 0;

    public double Left => X;

    public double Right => X + Width;

    public double Bottom => Y;

    public double Top => Y + Height;

    public double MinX => Math.Min(X, X + Width);

    public double MaxX => Math.Max(X, X + Width);

    public double MinY => Math.Min(Y, Y + Height);

    public double MaxY => Math.Max(Y, Y + Height);

    /// <summary>The smallest rectangle holding both; an empty rectangle adds nothing.</summary>
    public Rect2D Union(Rect2D other)
    {
        if (IsEmpty) return other;
        if (other.IsEmpty) return this;
        var minX = Math.Min(MinX, other.MinX);
        var minY = Math.Min(MinY, other.MinY);
        return new Rect2D(minX, minY, Math.Max(MaxX, other.MaxX) - minX, Math.Max(MaxY, other.MaxY) - minY);
    }
}
