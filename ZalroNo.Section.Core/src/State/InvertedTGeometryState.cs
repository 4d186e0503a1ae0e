using ZalroNo.Section.DomainObjects.Geometry;

using System.Text.Json.Serialization;

using UnitsNet;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// An inverted-T cross-section: a web below a wide top flange.
/// A principal outline shape in the same category as a rectangle or T-section.
/// </summary>
/// <remarks>
/// The web may be moved sideways along the flange, without resizing the flange, by entering
/// <see cref="LeftLedgeWidth"/>: how far the web's left face sits from the flange's left edge.
/// Left empty, the web is centred, with half the flange overhang on either side.
/// Changing <see cref="FlangeWidth"/> or <see cref="WebWidth"/> leaves an entered ledge as it is.
/// </remarks>
public sealed record InvertedTGeometryState : GeometryState {
    public double FlangeWidth { get; init; }

    public double FlangeThickness { get; init; }

    public double WebWidth { get; init; }

    public double WebDepth { get; init; }

    /// <summary>
    /// How far the web's left face sits from the flange's left edge, in millimetres; <c>null</c>
    /// places the web centrally, with half the flange overhang on either side.
    /// </summary>
    public double? LeftLedgeWidth { get; init; }

    /// <summary>The web's left face's gap from the flange's left edge, resolved with nothing entered.</summary>
    [JsonIgnore]
    public double LeftLedge => LeftLedgeWidth ?? (FlangeWidth - WebWidth) / 2;

    /// <summary>The gap from the web's right face to the flange's right edge.</summary>
    [JsonIgnore]
    public double RightLedge => FlangeWidth - WebWidth - LeftLedge;

    [JsonIgnore]
    public override SectionShape Shape => SectionShape.InvertedT;

    public override TResult Match<TResult>(Func<RectangularGeometryState, TResult> rectangular,
        Func<CircularGeometryState, TResult> circular,
        Func<TSectionGeometryState, TResult> tSection,
        Func<InvertedTGeometryState, TResult> invertedT,
        Func<SlabStripGeometryState, TResult> slabStrip,
        Func<IGirderGeometryState, TResult> iGirder,
        Func<HollowCoreGeometryState, TResult> hollowCore,
        Func<CustomOutlineGeometryState, TResult> customOutline) => invertedT(this);

    [JsonIgnore]
    public override double OverallWidth => FlangeWidth;

    [JsonIgnore]
    public override double OverallHeight => FlangeThickness + WebDepth;

    /// <summary>
    /// The flange and web areas add without overlap because the web starts where the flange's
    /// thickness ends.
    /// </summary>
    [JsonIgnore]
    public override double Area_mm2 => FlangeWidth * FlangeThickness + WebWidth * WebDepth;

    [JsonIgnore]
    public override double WebWidth_mm => WebWidth;

    [JsonIgnore]
    public override double TopPerimeter_mm => WebWidth + (FlangeWidth - WebWidth);

    [JsonIgnore]
    public override double BottomPerimeter_mm => FlangeWidth;

    [JsonIgnore]
    public override double LeftPerimeter_mm => FlangeThickness + WebDepth;

    [JsonIgnore]
    public override double RightPerimeter_mm => FlangeThickness + WebDepth;

    /// <summary>
    /// With no ledge entered the web is centred, so the centroid is at mid-flange. Otherwise it is
    /// the area-weighted mean: a 600×200 flange and a 200×400 web on a 100 ledge give (120000·300 +
    /// 80000·200) / 200000 = 260.
    /// </summary>
    [JsonIgnore]
    public override double CentroidX_mm => LeftLedgeWidth is null ?
        FlangeWidth / 2 :
            (FlangeWidth * FlangeThickness * FlangeWidth / 2 +
                WebWidth * WebDepth * (LeftLedge + WebWidth / 2)) / Area_mm2;

    /// <summary>
    /// The ring is closed by repeating its first point. A ledge of no width adds no step, so no
    /// zero-length edge appears. With web and flange equally wide the outline is a plain rectangle.
    /// </summary>
    public BoundaryRing Ring() {
        // The outline within its box (0 → OverallWidth, 0 → OverallHeight): the flange from 0 to its thickness, the web beyond it; a ledge's step is traced only where that ledge has width.
        var leftLedge = LeftLedge;
        var webWidth = WebWidth;
        var flangeWidth = FlangeWidth;
        var flangeThickness = FlangeThickness;
        var overallHeight = OverallHeight;

        (double X, double Y)[] ledgeOutline = [
            (0, 0),
            (flangeWidth, 0),
            .. RightLedge > 0 ? new (double X, double Y)[] { (flangeWidth, flangeThickness), (leftLedge + webWidth, flangeThickness) } : [],
            (leftLedge + webWidth, overallHeight),
            (leftLedge, overallHeight),
            .. leftLedge > 0 ? new (double X, double Y)[] { (leftLedge, flangeThickness), (0, flangeThickness) } : [],
            (0, 0)
        ];

        var points = new List<Point>();

        points.AddRange(ledgeOutline.Select(point => new Point(Length.FromMillimeters(point.X),
            Length.FromMillimeters(point.Y))));

        return BoundaryRing.Create(points);
    }

    /// <summary>
    /// The flange lies from 0 to its thickness and the web above it. For the same section:
    /// (120000·100 + 80000·400) / 200000 = 220.
    /// </summary>
    [JsonIgnore]
    public override double CentroidY_mm => (FlangeWidth * FlangeThickness * (FlangeThickness / 2) +
            WebWidth * WebDepth * (FlangeThickness + WebDepth / 2)) / Area_mm2;

    /// <summary>Widens only the top flange, keeping the web breadth - and its ledge placement - fixed;
    /// never below the web width plus any entered ledge.</summary>
    public InvertedTGeometryState WithFlangeWidth(double flangeWidth) =>
        this with {
            FlangeWidth = Math.Max(flangeWidth, (LeftLedgeWidth ?? 0) + WebWidth)
        };

    /// <summary>Changes only the web breadth, keeping the flange and any entered ledge fixed;
    /// never beyond the flange width less any entered ledge.</summary>
    public InvertedTGeometryState WithWebWidth(double webWidth) =>
        this with {
            WebWidth = Math.Min(webWidth, FlangeWidth - (LeftLedgeWidth ?? 0))
        };

    /// <summary>
    /// No ledge is set, so the web starts centred. A web as wide as the flange is allowed and
    /// leaves no ledges.
    /// </summary>
    public static InvertedTGeometryState Create(double flangeWidth,
        double flangeThickness,
        double webWidth,
        double webDepth) {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(flangeWidth);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(flangeThickness);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(webWidth);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(webDepth);
        if (flangeWidth < webWidth) {
            throw new ArgumentException("Flange width must be >= web width", nameof(flangeWidth));
        }

        return new InvertedTGeometryState {
            FlangeWidth = flangeWidth, FlangeThickness = flangeThickness, WebWidth = webWidth, WebDepth = webDepth,
        };
    }
}
