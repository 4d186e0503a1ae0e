using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The junctions of an I-section's flanges and web. The shear flow a bandwidth resists crosses
/// these junctions: their shear stresses, the pull over the flange overhangs and the joint
/// reinforcement they imply (fib MC2010 7.7.4.3).
/// </summary>
public abstract record FlangeJunctions
{
    /// <summary>
    /// The private constructor closes the hierarchy. Only the nested Traced and Declared records
    /// can derive from it, so a match over those two cases covers every value. A third way of
    /// getting junctions has to be nested here as another case, and every switch over the hierarchy
    /// then needs a branch for it.
    /// </summary>
    private FlangeJunctions()
    {
    }

    /// <summary>
    /// The junctions are the two edges of each flange where it meets the web. Traced from the
    /// section's cut polygons.
    /// </summary>
    public sealed record Traced : FlangeJunctions;

    /// <summary>The junctions are declared by hand.</summary>
    /// <param name="Junctions">The flange to web junctions.</param>
    public sealed record Declared( IReadOnlyList<FlangeJunction> Junctions ) : FlangeJunctions;
}

/// <summary>Transverse bar reinforcement crossing a longitudinal joint.</summary>
/// <param name="BarArea">The area of one bar.</param>
/// <param name="Spacing">The spacing along the member.</param>
/// <param name="Fyk">The characteristic yield strength.</param>
/// <param name="Diameter">The bar diameter. Only the cut-band calculation takes one.</param>
/// <param name="Label">The bar size, for the ticket.</param>
public sealed record FlangeTransverseBars(
    Area BarArea,
    Length Spacing,
    Pressure Fyk,
    Length Diameter,
    string Label );

/// <summary>One junction between a flange and the web.</summary>
/// <param name="Name">Which flange this is, as the report calls it.</param>
/// <param name="FlangeWidth">The full width of the flange.</param>
/// <param name="WebWidth">The web thickness, which is the width of the bandwidth that meets it.</param>
/// <param name="FlangeThickness">The flange thickness, the lever of the shear flow.</param>
/// <param name="BandBottom">The level of the band's bottom edge, measured from the web. Negative.</param>
/// <param name="BandTop">The level of the band's top edge. Positive.</param>
/// <param name="FlangeIsAtTop">Whether this flange is at the top of the section.</param>
/// <param name="WebLeftFace">The web's left face, in the section frame.</param>
/// <param name="LeftOutstand">The left overhang: from the web's left face to the left edge of the flange.</param>
public readonly record struct FlangeJunction(
    string Name,
    Length FlangeWidth,
    Length WebWidth,
    Length FlangeThickness,
    Length BandBottom,
    Length BandTop,
    bool FlangeIsAtTop,
    Length WebLeftFace,
    Length LeftOutstand )
{
    /// <summary>The right overhang.</summary>
    public Length RightOutstand => FlangeWidth - WebWidth - LeftOutstand;
}
