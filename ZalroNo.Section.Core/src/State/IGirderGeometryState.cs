/*
 * An I-girder section whose dimensions all come from a fixed six-row table keyed by GirderType.
 * Only the type number is stored, and each width, height, area, perimeter and centroid is
 * recomputed from the table on every read. Create rejects types outside 1 to 6, and GetDimensions
 * throws for any such type, so a state holding an out-of-range GirderType fails on its first
 * derived property. The section is stacked as bottom flange, bottom haunch, web, top haunch and
 * top flange, with each haunch a trapezoid tapering from flange width to web width.
 */
using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

public sealed record IGirderGeometryState : GeometryState
{
    private readonly int _girderType;

    public int GirderType
    {
        get => _girderType;
        init => _girderType = value;
    }

    /// <summary>
    /// Derived values carry JsonIgnore so serialized data holds GirderType, and the geometry is
    /// rebuilt from the table when read back.
    /// </summary>
    [JsonIgnore]
    public override SectionShape Shape => SectionShape.IGirder;

    /// <summary>
    /// Visitor-style dispatch: an I-girder state invokes the iGirder callback with itself and
    /// ignores the other seven.
    /// </summary>
    public override TResult Match<TResult>(
        Func<RectangularGeometryState, TResult> rectangular,
        Func<CircularGeometryState, TResult> circular,
        Func<TSectionGeometryState, TResult> tSection,
        Func<InvertedTGeometryState, TResult> invertedT,
        Func<SlabStripGeometryState, TResult> slabStrip,
        Func<IGirderGeometryState, TResult> iGirder,
        Func<HollowCoreGeometryState, TResult> hollowCore,
        Func<CustomOutlineGeometryState, TResult> customOutline) =>
        iGirder(this);

    /// <summary>
    /// In every table row the bottom flange is at least as wide as the top, so it sets the overall
    /// width.
    /// </summary>
    [JsonIgnore]
    public override double OverallWidth => GetBottomFlangeWidth(GirderType);

    [JsonIgnore]
    public override double OverallHeight => GetTotalDepth(GirderType);

    [JsonIgnore]
    public override double Area_mm2 => CalculateArea(GirderType);

    [JsonIgnore]
    public override double WebWidth_mm => GetWebWidth(GirderType);

    [JsonIgnore]
    public override double TopPerimeter_mm => GetTopFlangeWidth(GirderType);

    [JsonIgnore]
    public override double BottomPerimeter_mm => GetBottomFlangeWidth(GirderType);

    [JsonIgnore]
    public override double LeftPerimeter_mm => CalculateSidePerimeter(GirderType);

    [JsonIgnore]
    public override double RightPerimeter_mm => CalculateSidePerimeter(GirderType);

    /// <summary>
    /// The shape is symmetric about its vertical axis, so the horizontal centroid sits at
    /// mid-width.
    /// </summary>
    [JsonIgnore]
    public override double CentroidX_mm => OverallWidth / 2;

    [JsonIgnore]
    public override double CentroidY_mm => CalculateCentroidY(GirderType);

    public static IGirderGeometryState Create(int girderType)
    {
        if (girderType < 1 || girderType > 6)
            throw new ArgumentOutOfRangeException(nameof(girderType), "Girder type must be between 1 and 6");

        return new IGirderGeometryState { GirderType = girderType };
    }

    private static double GetBottomFlangeWidth(int type) => GetDimensions(type).BottomFlangeWidth;
    private static double GetTopFlangeWidth(int type) => GetDimensions(type).TopFlangeWidth;
    private static double GetWebWidth(int type) => GetDimensions(type).WebWidth;
    /// <summary>
    /// Type 1: 100 + 40 + 420 + 90 + 100 = 750 mm.
    /// </summary>
    private static double GetTotalDepth(int type)
    {
        var (_, _, _, topFlangeThickness, topFilletDepth, webHeight, bottomFilletDepth, bottomFlangeThickness) = GetDimensions(type);
        return topFlangeThickness + topFilletDepth + webHeight + bottomFilletDepth + bottomFlangeThickness;
    }

    /// <summary>
    /// The web strip runs through both haunch zones, and each haunch adds two side triangles
    /// totalling half the flange overhang times its depth. Type 1: 20000 + 30000 + 120·550 = 66000,
    /// plus 40·40 = 1600 and 90·90 = 8100, giving 125700 mm².
    /// </summary>
    private static double CalculateArea(int type)
    {
        var (topFlangeWidth, bottomFlangeWidth, webWidth, topFlangeThickness, topFilletDepth, webHeight, bottomFilletDepth, bottomFlangeThickness) = GetDimensions(type);

        var topFlangeArea = topFlangeWidth * topFlangeThickness;
        var middleArea = webWidth * (topFilletDepth + webHeight + bottomFilletDepth);
        var bottomFlangeArea = bottomFlangeWidth * bottomFlangeThickness;
        var topFillet = ((topFlangeWidth - webWidth) / 2) * topFilletDepth;
        var bottomFillet = ((bottomFlangeWidth - webWidth) / 2) * bottomFilletDepth;

        return topFlangeArea + bottomFlangeArea + middleArea + topFillet + bottomFillet;
    }

    /// <summary>
    /// One side of the outline from top to bottom: vertical flange edges, the web height, and each
    /// haunch as a straight slope across half the overhang and the haunch depth. Type 1: 100 +
    /// √(40²+40²) ≈ 56.6 + 420 + √(90²+90²) ≈ 127.3 + 100 ≈ 803.8 mm.
    /// </summary>
    private static double CalculateSidePerimeter(int type)
    {
        var (topFlangeWidth, bottomFlangeWidth, webWidth, topFlangeThickness, topFilletDepth, webHeight, bottomFilletDepth, bottomFlangeThickness) = GetDimensions(type);

        var topFilletLength = Math.Sqrt(Math.Pow((topFlangeWidth - webWidth) / 2, 2) + Math.Pow(topFilletDepth, 2));
        var bottomFilletLength = Math.Sqrt(Math.Pow((bottomFlangeWidth - webWidth) / 2, 2) + Math.Pow(bottomFilletDepth, 2));

        return topFlangeThickness + topFilletLength + webHeight + bottomFilletLength + bottomFlangeThickness;
    }

    /// <summary>
    /// Area-weighted mean height of five stacked parts measured from the bottom, with each haunch's
    /// centroid taken by the trapezoid formula from its lower edge. The trapezoid areas equal
    /// CalculateArea's web strip plus triangles, so totalArea matches Area_mm2. Type 1: about
    /// 42.32e6 / 125700 ≈ 336.7 mm, below the 375 mm mid-depth because the bottom flange and haunch
    /// are heavier.
    /// </summary>
    private static double CalculateCentroidY(int type)
    {
        var (topFlangeWidth, bottomFlangeWidth, webWidth, topFlangeThickness, topFilletDepth, webHeight, bottomFilletDepth, bottomFlangeThickness) = GetDimensions(type);
        var height = bottomFlangeThickness + bottomFilletDepth + webHeight + topFilletDepth + topFlangeThickness;

        var bottomFlangeArea = bottomFlangeWidth * bottomFlangeThickness;
        var bottomFlangeY = bottomFlangeThickness / 2;

        var bottomFilletArea = ((bottomFlangeWidth + webWidth) / 2) * bottomFilletDepth;
        var bottomFilletY = bottomFlangeThickness + (bottomFilletDepth * (2 * webWidth + bottomFlangeWidth) / (3 * (bottomFlangeWidth + webWidth)));

        var webArea = webWidth * webHeight;
        var webY = bottomFlangeThickness + bottomFilletDepth + (webHeight / 2);

        var topFilletArea = ((webWidth + topFlangeWidth) / 2) * topFilletDepth;
        var topFilletY = bottomFlangeThickness + bottomFilletDepth + webHeight + (topFilletDepth * (2 * topFlangeWidth + webWidth) / (3 * (webWidth + topFlangeWidth)));

        var topFlangeArea = topFlangeWidth * topFlangeThickness;
        var topFlangeY = height - (topFlangeThickness / 2);

        var totalArea = bottomFlangeArea + bottomFilletArea + webArea + topFilletArea + topFlangeArea;

        var weightedY = bottomFlangeArea * bottomFlangeY +
                       bottomFilletArea * bottomFilletY +
                       webArea * webY +
                       topFilletArea * topFilletY +
                       topFlangeArea * topFlangeY;

        return weightedY / totalArea;
    }

    /// <summary>
    /// Tuple order is top width, bottom width, web width, then depths from top down: top flange,
    /// top haunch, web, bottom haunch, bottom flange, all in millimetres. Types 4 to 6 differ only
    /// in web height.
    /// </summary>
    public static (double TopFlangeWidth, double BottomFlangeWidth, double WebWidth, double TopFlangeThickness,
        double TopFilletDepth, double WebHeight, double BottomFilletDepth, double BottomFlangeThickness)
        GetDimensions(int type)
    {
        var (topFlangeWidth, bottomFlangeWidth, webWidth, topFlangeThickness, topFilletDepth, webHeight, bottomFilletDepth, bottomFlangeThickness) = type switch
        {
            1 => (200, 300, 120, 100, 40, 420, 90, 100),
            2 => (350, 450, 150, 100, 100, 450, 150, 100),
            3 => (450, 500, 150, 130, 150, 545, 175, 150),
            4 => (500, 650, 150, 150, 175, 650, 250, 175),
            5 => (500, 650, 150, 150, 175, 750, 250, 175),
            6 => (500, 650, 150, 150, 175, 850, 250, 175),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, "AASHTO I-girder type must be between 1 and 6.")
        };

        return (topFlangeWidth, bottomFlangeWidth, webWidth, topFlangeThickness, topFilletDepth, webHeight, bottomFilletDepth, bottomFlangeThickness);
    }
}
