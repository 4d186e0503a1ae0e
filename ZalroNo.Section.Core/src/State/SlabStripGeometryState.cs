namespace ZalroNo.Section.Core.State;

using ZalroNo.Section.DomainObjects.Geometry;

using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

/// <summary>
/// A per-metre strip of a slab. The strip's width is fixed at one metre rather than taken from the caller, so no 
/// caller has to keep restating a width that never varies.
/// </summary>
public sealed record SlabStripGeometryState : GeometryState
{
    /// <summary>
    /// The one-metre strip width, in millimetres.
    /// </summary>
    public const double PerMetreStripWidth_mm = 1000;

    /// <summary>
    /// Backs <see cref="Width"/>.
    /// </summary>
    private readonly double _width = PerMetreStripWidth_mm;

    /// <summary>
    /// Gets the strip's width — always <see cref="PerMetreStripWidth_mm"/>, whatever the object initialiser wrote: 
    /// the init accessor discards the value.
    /// </summary>
    public double Width
    {
        // Every derived measure uses this fixed width. With Height 250, the area is 1000 × 250 =
        // 250000 mm² and the centroid sits at (500, 125).
        get => _width;
        // The written value is thrown away, so an initialiser, a with-expression or JSON
        // deserialisation through this accessor all leave 1000.
        init => _width = PerMetreStripWidth_mm;
    }

    /// <summary>Gets the height.</summary>
    public double Height { get; init; }

    /// <summary>
    /// Gets the structural topping the strip bears.</summary>
    public StructuralToppingState Topping { get; init; }

    /// <inheritdoc/>
    [JsonIgnore]
    public override SectionShape Shape => SectionShape.SlabStrip;

    /// <summary>
    /// Creates a strip of <paramref name="height"/>, both arguments measured in millimetres.
    /// </summary>
    /// <param name="width">
    /// The requested width, in millimetres; must be positive. The strip keeps <see cref="PerMetreStripWidth_mm"/> 
    /// regardless.
    /// </param>
    /// <param name="height">
    /// The strip's thickness, in millimetres; must be positive.
    /// </param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="width"/> is zero or negative.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="height"/> is zero or negative.
    /// </exception>
    public static SlabStripGeometryState Create(double width, double height)
    {
        // Width is still checked although it is discarded: Create(0, 200) throws, while
        // Create(600, 200) gives a 1000 mm strip.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(width);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(height);
        // Assigning Width here changes nothing; the field initialiser already holds the strip
        // width.
        return new()
        {
            Width = width,
            Height = height,
        };
    }

#nullable disable
    /// <inheritdoc/>
    public override TResult Match<TResult>(
        Func<RectangularGeometryState, TResult> rectangular,
        Func<CircularGeometryState, TResult> circular,
        Func<TSectionGeometryState, TResult> tSection,
        Func<InvertedTGeometryState, TResult> invertedT,
        Func<SlabStripGeometryState, TResult> slabStrip,
        Func<IGirderGeometryState, TResult> iGirder,
        Func<HollowCoreGeometryState, TResult> hollowCore,
        Func<CustomOutlineGeometryState, TResult> customOutline) => slabStrip(this);

    /// <inheritdoc/>
    [JsonIgnore]
    public override double OverallWidth => Width;

    /// <inheritdoc/>
    [JsonIgnore]
    public override double OverallHeight => Height;

    /// <inheritdoc/>
    [JsonIgnore]
    public override double Area_mm2 => Width * Height;

    /// <inheritdoc/>
    [JsonIgnore]
    public override double WebWidth_mm => Width;

    /// <inheritdoc/>
    [JsonIgnore]
    public override double TopPerimeter_mm => Width;

    /// <inheritdoc/>
    [JsonIgnore]
    public override double BottomPerimeter_mm => Width;

    /// <inheritdoc/>
    [JsonIgnore]
    public override double LeftPerimeter_mm => 0;

    /// <inheritdoc/>
    [JsonIgnore]
    public override double RightPerimeter_mm => 0;

    /// <inheritdoc/>
    [JsonIgnore]
    public override double CentroidX_mm => Width / 2;

    /// <inheritdoc/>
    [JsonIgnore]
    public override double CentroidY_mm => Height / 2;
#nullable enable
}
