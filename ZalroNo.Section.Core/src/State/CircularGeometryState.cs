using ZalroNo.Section.DomainObjects.Geometry;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Geometry information for circular sections captured at a deterministic step.
/// </summary>
public sealed record CircularGeometryState : GeometryState
{
    /// <summary>
    /// Diameter of the circular section (mm).
    /// </summary>
    public double Diameter { get; init; }

    [JsonIgnore]
    public override SectionShape Shape => SectionShape.Circular;

    public override TResult Match<TResult>(
        Func<RectangularGeometryState, TResult> rectangular,
        Func<CircularGeometryState, TResult> circular,
        Func<TSectionGeometryState, TResult> tSection,
        Func<InvertedTGeometryState, TResult> invertedT,
        Func<SlabStripGeometryState, TResult> slabStrip,
        Func<IGirderGeometryState, TResult> iGirder,
        Func<HollowCoreGeometryState, TResult> hollowCore,
        Func<CustomOutlineGeometryState, TResult> customOutline) =>
        circular(this);

    /// <summary>
    /// Width and height both equal the diameter, since a circle's bounding box is a D × D square.
    /// </summary>
    [JsonIgnore]
    public override double OverallWidth => Diameter;

    [JsonIgnore]
    public override double OverallHeight => Diameter;

    [JsonIgnore]
    // Area = π × D² / 4
    public override double Area_mm2 => Math.PI * Diameter * Diameter / 4;

    [JsonIgnore]
    public override double WebWidth_mm => OverallWidth;

    /// <summary>
    /// Each side gets a quarter of the circumference, so the four sides sum to π × D; D = 400 gives
    /// about 314.2 mm each.
    /// </summary>
    [JsonIgnore]
    public override double TopPerimeter_mm => Math.PI * Diameter / 4;

    [JsonIgnore]
    public override double BottomPerimeter_mm => Math.PI * Diameter / 4;

    [JsonIgnore]
    public override double LeftPerimeter_mm => Math.PI * Diameter / 4;

    [JsonIgnore]
    public override double RightPerimeter_mm => Math.PI * Diameter / 4;

    [JsonIgnore]
    public override double CentroidX_mm => Diameter / 2;  // distance from left of shape to geometric center in local X

    [JsonIgnore]
    public override double CentroidY_mm => Diameter / 2;  // distance from center of gravity if case is homogeneous

    public static CircularGeometryState Create(double diameter)
    {
        // Zero or negative diameters are rejected here; the init setter itself accepts any value.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(diameter);
        return new CircularGeometryState { Diameter = diameter };
    }
}
