/*
 * A solid rectangle whose derived measures all follow from Width and Height. The area is their
 * product, and the centroid sits at half of each because the origin is the bottom-left corner. The
 * top and bottom edges measure the width, and the sides measure the height. The derived members
 * are JsonIgnore, so only Width and Height are written to a file.
 */
using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A solid rectangle, Width × Height in millimetres, with its origin at the bottom-left corner.
/// </summary>
public sealed record RectangularGeometryState : GeometryState
{
    public double Width { get; init; }

    public double Height { get; init; }

    [JsonIgnore]
    public override SectionShape Shape => SectionShape.Rectangular;

    public override TResult Match<TResult>(
        Func<RectangularGeometryState, TResult> rectangular,
        Func<CircularGeometryState, TResult> circular,
        Func<TSectionGeometryState, TResult> tSection,
        Func<InvertedTGeometryState, TResult> invertedT,
        Func<SlabStripGeometryState, TResult> slabStrip,
        Func<IGirderGeometryState, TResult> iGirder,
        Func<HollowCoreGeometryState, TResult> hollowCore,
        Func<CustomOutlineGeometryState, TResult> customOutline) =>
        rectangular(this);

    [JsonIgnore]
    public override double OverallWidth => Width;

    [JsonIgnore]
    public override double OverallHeight => Height;

    /// <summary>
    /// A 300 by 500 section gives 150000 mm².
    /// </summary>
    [JsonIgnore]
    public override double Area_mm2 => Width * Height;

    [JsonIgnore]
    public override double WebWidth_mm => Width;

    [JsonIgnore]
    public override double TopPerimeter_mm => Width;

    [JsonIgnore]
    public override double BottomPerimeter_mm => Width;

    [JsonIgnore]
    public override double LeftPerimeter_mm => Height;

    [JsonIgnore]
    public override double RightPerimeter_mm => Height;

    /// <summary>
    /// For a 300 mm wide section the centroid is at x = 150.
    /// </summary>
    [JsonIgnore]
    public override double CentroidX_mm => Width / 2;

    [JsonIgnore]
    public override double CentroidY_mm => Height / 2;

    /// <summary>
    /// Throws ArgumentOutOfRangeException for a zero or negative side. The init setters do no such
    /// check, so a state built with an object initializer or read from JSON is taken as given.
    /// </summary>
    public static RectangularGeometryState Create(double width, double height)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(width);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(height);
        return new RectangularGeometryState { Width = width, Height = height };
    }
}
