using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Checks.Engine;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// The reinforcement at the web / projected-flange joint of a T, Double-T
/// or Inverted-T.
/// <para>
/// The picture holds the section outline, one bar across each flange, the region the
/// picture is cut to with its partial lines, and the longitudinal plan of transverse
/// sections derived from the stated diameter and spacing.
/// </para>
/// </summary>
/// <param name="Outline">The section the picture is taken over.</param>
/// <param name="Bars">The flange bars, one per junction, as segments across the flange.</param>
/// <param name="Crop">The region the picture is cut to: from mid-web to the end of the longer outstand, around the band.</param>
/// <param name="CropCuts">The lines that mark where the picture is cut.</param>
/// <param name="DrawnDiameter_mm">The transverse bar's diameter mm as drawn — the stated one, or the stirrups' diameter when unstated.</param>
/// <param name="Diameter_mm">The <b>stated</b> transverse diameter, or <c>null</c> when unstated.</param>
/// <param name="Spacing_mm">The <b>stated</b> transverse spacing, or <c>null</c> when unstated.</param>
/// <param name="Plan">The longitudinal plan along the flange.</param>
/// <param name="IsLedge">Whether the geometry is an inverted T.</param>
public sealed record JunctionBarsFigure(SectionLayer Outline, IReadOnlyList<SectionFigure.Segment> Bars,
    Rect2D Crop, IReadOnlyList<SectionFigure.Segment> CropCuts, double DrawnDiameter_mm,
    double? Diameter_mm, double? Spacing_mm, JunctionPlan Plan, bool IsLedge)
{
    /// <summary>The length of the plan along the member, mm.</summary>
    public const double PlanLength_mm = 1000;

    /// <summary>The transverse spacing drawn when none is stated, mm.</summary>
    public const double UnstatedSpacing_mm = 200;

    /// <summary>The stated transverse diameter is positive. <c>0</c> and <c>null</c> both count as unstated.</summary>
    public bool IsDiameterStated => Diameter_mm is > 0;

    /// <summary>The stated transverse spacing is positive.</summary>
    public bool IsSpacingStated => Spacing_mm is > 0;

    /// <summary>Both transverse values are stated.</summary>
    public bool IsStated => IsDiameterStated && IsSpacingStated;

    /// <summary>
    /// The flange bars drawn over the whole section, from the state's own flange
    /// transverse reinforcement — or <c>null</c> when that reinforcement has no positive
    /// diameter and spacing, or the geometry declares no junction.
    /// </summary>
    /// <param name="state">The domain data.</param>
    public static JunctionBarsOnSection? OnSection(ApplicationState state)
    {
        var transverse = StirrupState.FlangeBarsOf(state.Stirrups);
        // Unlike For, this returns nothing unless the state's flange reinforcement has both a
        // positive diameter and a positive spacing. There is no fallback here.
        if (transverse is null || transverse.Diameter <= 0 || transverse.Spacing <= 0)
            return null;
        var junctions = JunctionsOf(state);
        if (junctions is null)
            return null;
        var isLedge = state.Geometry is InvertedTGeometryState;
        var cage = StirrupCage.For(state);
        var cover = cage.AsPlaced?.OuterCover_mm ?? ReinforcementOccupancy.NominalCover_mm(state);
        return new JunctionBarsOnSection(BarsAcross(junctions, cover, transverse.Diameter, isLedge),
            transverse.Diameter, transverse.Spacing, isLedge);
    }

    /// <summary>
    /// The junction figure of a member with a projected flange — or <c>null</c> when the
    /// geometry declares no junction.
    /// <para>
    /// The transverse bar is drawn at the stated diameter, or at the stirrups' diameter when
    /// none is stated. The plan's stations use the stated spacing, or
    /// <see cref="UnstatedSpacing_mm"/> when none is stated, and are centred along
    /// <see cref="PlanLength_mm"/>.
    /// </para>
    /// </summary>
    /// <param name="state">The domain data.</param>
    /// <param name="diameter_mm">The stated transverse diameter, or <c>null</c> when unstated.</param>
    /// <param name="spacing_mm">The stated transverse spacing, or <c>null</c> when unstated.</param>
    public static JunctionBarsFigure? For(ApplicationState state, double? diameter_mm, double? spacing_mm)
    {
        var junctions = JunctionsOf(state);
        if (junctions is null)
            return null;
        var geometry = state.Geometry;
        var cover = CoverOf(state);
        var isLedge = geometry is InvertedTGeometryState;
        // Without a positive stated diameter, the stirrups' diameter is drawn instead, so the
        // figure is still built when nothing is stated.
        var drawn_d = diameter_mm is > 0 ? diameter_mm.Value : state.Stirrups.Diameter;
        var bars = BarsAcross(junctions, cover, drawn_d, isLedge);
        // Bars are drawn for every junction, but the crop and the plan are taken from the first
        // junction only.
        var first = junctions[0];
        var webLeft = first.WebLeftFace.Millimeters;
        var webRight = webLeft + first.WebWidth.Millimeters;
        var flangeLeft = FlangeLeftOf(first);
        var flangeRight = flangeLeft + first.FlangeWidth.Millimeters;
        var figure = SectionRenderer.Build(SectionRenderInput.Empty with
        {
            Outline = SectionRenderInputFactory.OutlineFromGeometryState(geometry, true,
                SectionGeometryBuilder.BuildRenderOutline(geometry)),
        });
        // A zero, negative or null spacing falls back to 200 mm, which also keeps the division
        // above from seeing zero. That gives 5 stations at 100, 300, 500, 700 and 900.
        var spacing = spacing_mm is > 0 ? spacing_mm.Value : UnstatedSpacing_mm;
        // The station count is how many whole spacings fit in the 1000 mm plan, never fewer than
        // one. At 300 mm that gives 3 stations; at 1200 mm it gives 1.
        var stations = Math.Max(1, (int)Math.Floor(PlanLength_mm / spacing));
        // This centres the run of stations so the leftover length is split evenly at both ends. At
        // 300 mm, (1000 − 2·300)/2 = 200, giving stations at 200, 500 and 800. A single station
        // always lands at 500.
        var first_mm = (PlanLength_mm - (stations - 1) * spacing) / 2;
        var stations_mm = Enumerable.Range(0, stations).Select(k => first_mm + k * spacing).ToList();
        var (crop, cuts) = CropAround(first, webLeft, webRight, flangeLeft, flangeRight, geometry.OverallHeight);
        // Non-positive stated values are passed on as null, so IsDiameterStated and
        // IsSpacingStated agree with what was drawn.
        return new JunctionBarsFigure(figure.Outline, bars, crop, cuts, drawn_d,
            diameter_mm is > 0 ? diameter_mm : null,
            spacing_mm is > 0 ? spacing_mm : null,
            new JunctionPlan(first.FlangeWidth.Millimeters, webLeft - flangeLeft,
                webRight - flangeLeft, cover, stations_mm),
            isLedge);
    }

    /// <summary>
    /// A declared junction list with no entries counts the same as no junction.
    /// </summary>
    private static IReadOnlyList<FlangeJunction>? JunctionsOf(ApplicationState state) =>
        EngineInputs.JunctionsOf(state.Geometry) is FlangeJunctions.Declared { Junctions.Count: > 0 } junctions
            ? junctions.Junctions : null;

    private static double CoverOf(ApplicationState state) =>
        StirrupCage.For(state).AsPlaced?.OuterCover_mm ?? ReinforcementOccupancy.NominalCover_mm(state);

    // The flange's left end in absolute mm: one left outstand out from the web's left face.
    private static double FlangeLeftOf(FlangeJunction junction) =>
        junction.WebLeftFace.Millimeters - junction.LeftOutstand.Millimeters;

    /// <summary>The flange bars, one per junction.</summary>
    private static IReadOnlyList<SectionFigure.Segment> BarsAcross(IReadOnlyList<FlangeJunction> junctions,
        double cover_mm, double diameter_mm, bool isLedge) =>
        [.. junctions.Select(j => BarAcross(j, cover_mm, diameter_mm, isLedge))];

    /// <summary>
    /// One bar's chord across a flange, a cover in from each end: a cover and a radius
    /// below the band's top face for a flange at the top or an inverted T, a cover and a
    /// radius above the band's bottom face otherwise.
    /// </summary>
    private static SectionFigure.Segment BarAcross(FlangeJunction junction, double cover_mm, double diameter_mm, bool isLedge)
    {
        // The bar stops a cover short of each flange end. A 1000 mm flange with 30 mm cover gives
        // a bar from 30 to 970 along the flange.
        var left = FlangeLeftOf(junction) + cover_mm;
        var right = FlangeLeftOf(junction) + junction.FlangeWidth.Millimeters - cover_mm;
        // For an inverted T, the bar sits below the band's top face even when the flange is not at
        // the top. The half diameter puts the bar's centre, not its edge, a cover from the face.
        var height = isLedge || junction.FlangeIsAtTop
            ? junction.BandTop.Millimeters - (cover_mm + diameter_mm / 2)
            : junction.BandBottom.Millimeters + (cover_mm + diameter_mm / 2);
        return new SectionFigure.Segment(new Point2D(left, height), new Point2D(right, height));
    }

    /// <summary>
    /// The slice of the member the picture is of: from mid-web to the end of the longer
    /// outstand, and from the band out to a margin of 0.8 flange thicknesses beyond it
    /// (held within the member), with a line at mid-web and one where the margin cuts the member.
    /// </summary>
    private static (Rect2D, IReadOnlyList<SectionFigure.Segment>) CropAround(FlangeJunction junction,
        double webLeft, double webRight, double flangeLeft, double flangeRight, double height)
    {
        var web_mid = (webLeft + webRight) / 2;
        // The crop runs from mid-web to the end of the longer outstand.
        var (left, right) = (flangeRight - webRight) >= (webLeft - flangeLeft)
            ? (web_mid, flangeRight)
            : (flangeLeft, web_mid);

        var thickness = junction.FlangeThickness.Millimeters;
        var band_lower = junction.BandBottom.Millimeters;
        var band_upper = junction.BandTop.Millimeters;
        // The margin beyond the band.
        var pad = 0.8 * thickness;
        // The margin is clamped to the member. With a 150 mm flange, the pad is 120 mm; below zero
        // or above the overall height it is cut back to that edge.
        var (bottom, top) = junction.FlangeIsAtTop
            ? (Math.Max(0, band_lower - pad), band_upper)
            : (band_lower, Math.Min(height, band_upper + pad));

        var cuts = new List<SectionFigure.Segment>
        {
            new(new Point2D(web_mid, bottom), new Point2D(web_mid, top)),
        };
        // A cut line is added only where the margin ends inside the member. When it is clamped to
        // the member's edge, that edge bounds the picture instead.
        if (junction.FlangeIsAtTop && bottom > 0)
            cuts.Add(new SectionFigure.Segment(new Point2D(left, bottom), new Point2D(right, bottom)));
        if (!junction.FlangeIsAtTop && top < height)
            cuts.Add(new SectionFigure.Segment(new Point2D(left, top), new Point2D(right, top)));
        return (new Rect2D(left, bottom, right - left, top - bottom), cuts);
    }
}
