/*
 * Holds the four dimensions of a T-shaped section, a flange above a narrower web, and derives the
 * outline sizes, area, perimeter lengths and centroid from them. Only the four dimensions are
 * serialized. Every derived value carries JsonIgnore and is recomputed whenever it is read. Create
 * rejects sizes that are not positive and a flange narrower than the web, and the With methods
 * clamp their input so that edits keep that ordering.
 */
using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

public sealed record TSectionGeometryState : GeometryState
{
    public double
        FlangeWidth
    {
        get;
        init;
    }

    public double
        FlangeThickness
    {
        get;
        init;
    }

    public double
        WebWidth
    {
        get;
        init;
    }

    public double
        WebDepth
    {
        get;
        init;
    }

    [JsonIgnore]
    public override SectionShape
        Shape => SectionShape.TSection;

    /// <summary>
    /// Calls only the tSection handler, so a caller branching on shape receives this record typed
    /// as a T-section.
    /// </summary>
    public override TResult
        Match<TResult>(Func<RectangularGeometryState, TResult> rectangular,
                       Func<CircularGeometryState, TResult>     circular,
                       Func<TSectionGeometryState, TResult>     tSection,
                       Func<InvertedTGeometryState, TResult>    invertedT,
                       Func<SlabStripGeometryState, TResult>    slabStrip,
                       Func<IGirderGeometryState, TResult>      iGirder,
                       Func<HollowCoreGeometryState, TResult>   hollowCore,
                       Func<CustomOutlineGeometryState, TResult> customOutline) => tSection(this);

    [JsonIgnore]
    public override double
        OverallWidth => FlangeWidth;

    [JsonIgnore]
    public override double
        OverallHeight => FlangeThickness + WebDepth;

    /// <summary>
    /// Adds the flange rectangle to the web rectangle. The two do not overlap, because the overall
    /// height stacks the web depth under the flange thickness.
    /// </summary>
    [JsonIgnore]
    public override double
        Area_mm2 => FlangeWidth * FlangeThickness + WebWidth * WebDepth;

    [JsonIgnore]
    public override double
        WebWidth_mm => WebWidth;

    [JsonIgnore]
    public override double
        TopPerimeter_mm => FlangeWidth;

    [JsonIgnore]
    public override double
        BottomPerimeter_mm => WebWidth + (FlangeWidth - WebWidth);

    [JsonIgnore]
    public override double
        LeftPerimeter_mm => FlangeThickness + WebDepth;

    [JsonIgnore]
    public override double
        RightPerimeter_mm => FlangeThickness + WebDepth;

    [JsonIgnore]
    public override double
        CentroidX_mm => FlangeWidth / 2;

    /// <summary>
    /// Measured from the bottom of the web. The flange's centre sits at WebDepth +
    /// FlangeThickness/2 and the web's at WebDepth/2, and each is weighted by its own area. For a
    /// 400 x 100 flange on a 200 x 500 web this gives (40000·550 + 100000·250) / 140000 ≈ 335.7.
    /// </summary>
    [JsonIgnore]
    public override double
        CentroidY_mm => (FlangeWidth * FlangeThickness * (WebDepth + FlangeThickness / 2) +
                         WebWidth * WebDepth * (WebDepth / 2)) /
                        Area_mm2;

    /// <summary>
    /// A requested flange width smaller than the current web width is raised to the web width, so
    /// the flange never ends up narrower than the web. Unlike Create, this method does not reject
    /// zero or negative values.
    /// </summary>
    public TSectionGeometryState WithFlangeWidth(double flangeWidth) =>
        this with
        {
            FlangeWidth = Math.Max(flangeWidth, WebWidth)
        };

    /// <summary>
    /// Works like WithFlangeWidth in the other direction: a web wider than the current flange is
    /// cut down to the flange width.
    /// </summary>
    public TSectionGeometryState WithWebWidth(double webWidth) =>
        this with
        {
            WebWidth = Math.Min(webWidth, FlangeWidth)
        };

    public static TSectionGeometryState Create(double flangeWidth,
                                               double flangeThickness,
                                               double webWidth,
                                               double webDepth)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(flangeWidth);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(flangeThickness);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(webWidth);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(webDepth);

        // Equal widths pass this check and give a plain rectangle of height FlangeThickness +
        // WebDepth.
        if (flangeWidth < webWidth)
        {
            throw new ArgumentException("Flange width must be >= web width", nameof(flangeWidth));
        }

        return new TSectionGeometryState
        { FlangeWidth = flangeWidth, FlangeThickness = flangeThickness, WebWidth = webWidth, WebDepth = webDepth };
    }
}
