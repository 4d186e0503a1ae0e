namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

using ZalroNo.Section.Core.State;

/// <summary>
/// The patterns that a section's geometry offers, and the names of its top and bottom rows.
/// </summary>
/// <remarks>
/// Box-like shapes offer every pattern. A circle or a custom outline offers only the perimeter
/// ring. A T-section or an inverted T offers the simple beam and multi-layer patterns, with
/// their rows named for the flange and the web. A hollow core offers none. This is kept apart
/// from <see cref="ApplicationState"/>, so the availability can be found from the geometry
/// alone when the live state is not at hand.
/// </remarks>
public sealed record QuickPatternAvailability
{
    /// <summary>
    /// Every pattern is offered and the rows are named top and bottom. Several geometry kinds in
    /// For share this one instance.
    /// </summary>
    private static QuickPatternAvailability BoundingBox { get; } = new(
        fourCorner: true,
        simpleBeam: true,
        perimeter: true,
        multiLayer: true,
        slabStrip: true,
        verticalStack: true,
        topLabel: "Top bars",
        bottomLabel: "Bottom bars",
        noneReason: null);

    /// <summary>
    /// Only the ring is offered, so the top-row field is labelled as a bar count rather than a row.
    /// The bottom label keeps its usual text.
    /// </summary>
    private static QuickPatternAvailability Circular { get; } = new(
        fourCorner: false,
        simpleBeam: false,
        perimeter: true,
        multiLayer: false,
        slabStrip: false,
        verticalStack: false,
        topLabel: "Number of bars",
        bottomLabel: "Bottom bars",
        noneReason: null);

    /// <summary>
    /// This offers the same single ring pattern as Circular but keeps the top and bottom row
    /// labels, so only the top label differs between the two.
    /// </summary>
    private static QuickPatternAvailability AlongTheOutline { get; } = new(
        fourCorner: false,
        simpleBeam: false,
        perimeter: true,
        multiLayer: false,
        slabStrip: false,
        verticalStack: false,
        topLabel: "Top bars",
        bottomLabel: "Bottom bars",
        noneReason: null);

    /// <summary>
    /// The constructor is private, so every instance comes from the presets, FlangedBeam or None.
    /// Only None sets a reason.
    /// </summary>
    private QuickPatternAvailability(bool fourCorner, bool simpleBeam, bool perimeter, bool multiLayer, bool slabStrip, bool verticalStack, string topLabel, string bottomLabel, string? noneReason)
    {
        FourCorner = fourCorner;
        SimpleBeam = simpleBeam;
        Perimeter = perimeter;
        MultiLayer = multiLayer;
        SlabStrip = slabStrip;
        VerticalStack = verticalStack;
        TopLabel = topLabel;
        BottomLabel = bottomLabel;
        NoneReason = noneReason;
    }

    /// <summary>Whether the four-corner pattern is offered.</summary>
    public bool FourCorner { get; }

    /// <summary>Whether the simple beam pattern is offered.</summary>
    public bool SimpleBeam { get; }

    /// <summary>Whether the perimeter ring pattern is offered.</summary>
    public bool Perimeter { get; }

    /// <summary>Whether the multi-layer pattern is offered.</summary>
    public bool MultiLayer { get; }

    /// <summary>Whether the slab strip pattern is offered.</summary>
    public bool SlabStrip { get; }

    /// <summary>Whether the vertical stack pattern is offered.</summary>
    public bool VerticalStack { get; }

    /// <summary>The label of the top-row field on this geometry.</summary>
    public string TopLabel { get; }

    /// <summary>The label of the bottom-row field on this geometry.</summary>
    public string BottomLabel { get; }

    /// <summary>Why no pattern applies to the geometry, when none does.</summary>
    public string? NoneReason { get; }

    /// <summary>Whether any pattern applies to the geometry.</summary>
    public bool OffersAny => FourCorner || SimpleBeam || Perimeter || MultiLayer || SlabStrip || VerticalStack;

    /// <summary>Whether the pattern with the given key, as stored in
    /// <see cref="ApplicationState.PerimeterPattern"/>, is offered.</summary>
    public bool Offers(string patternKey) => patternKey switch
    {
        "4Corner" => FourCorner,
        "SimpleBeam" => SimpleBeam,
        "Perimeter" => Perimeter,
        "MultiLayer" => MultiLayer,
        "SlabStrip" => SlabStrip,
        "VerticalStack" => VerticalStack,
        _ => false,
    };

    /// <summary>The pattern availability for a geometry kind.</summary>
    public static QuickPatternAvailability For(GeometryState geometry) => geometry.Match(
        _ => BoundingBox,
        _ => Circular,
        _ => FlangedBeam("Slab top bars", "Web bars"),
        _ => FlangedBeam("Web bars", "Flange bottom bars"),
        _ => BoundingBox,
        _ => BoundingBox,
        _ => None("Quick patterns are laid out on the bounding box or on a ring."),
        _ => AlongTheOutline);

    /// <summary>The picker's name for a pattern on a geometry. Box-like shapes give each
    /// pattern its own name. The other shapes use one name for their shape.</summary>
    public static string NameOf(GeometryState geometry, string pattern) => geometry.Match(
        _ => BoundingBoxName(pattern),
        _ => "Circular Perimeter",
        _ => "T-Section Beam",
        _ => "Inverted T Beam",
        _ => BoundingBoxName(pattern),
        _ => BoundingBoxName(pattern),
        _ => BoundingBoxName(pattern),
        _ => "Outline Perimeter");

    /// <summary>
    /// An unknown key is shown as it stands. Offers returns false for the same key, so such a name
    /// is never marked as offered.
    /// </summary>
    private static string BoundingBoxName(string pattern) => pattern switch
    {
        "4Corner" => "4 Corner",
        "SimpleBeam" => "Simple Beam",
        "Perimeter" => "Perimeter",
        "MultiLayer" => "Multi-layer",
        "SlabStrip" => "Slab Strip",
        "VerticalStack" => "Vertical Stack",
        _ => pattern,
    };

    /// <summary>The simple beam and multi-layer patterns, with the two rows named for where
    /// they run on the shape: a T-section's slab top and web, or an inverted T's web and
    /// flange bottom.</summary>
    private static QuickPatternAvailability FlangedBeam(string topLabel, string bottomLabel) => new(
        fourCorner: false,
        simpleBeam: true,
        perimeter: false,
        multiLayer: true,
        slabStrip: false,
        verticalStack: false,
        topLabel: topLabel,
        bottomLabel: bottomLabel,
        noneReason: null);

    /// <summary>
    /// With every flag false, OffersAny is false, and this is the only place NoneReason is set. The
    /// row labels keep their usual text, so the fields are never left unnamed.
    /// </summary>
    private static QuickPatternAvailability None(string reason) => new(
        fourCorner: false,
        simpleBeam: false,
        perimeter: false,
        multiLayer: false,
        slabStrip: false,
        verticalStack: false,
        topLabel: "Top bars",
        bottomLabel: "Bottom bars",
        noneReason: reason);
}
