namespace ZalroNo.Section.DesignCodes.Checks.Engine;



/// <summary>
/// Describes the structural outline type used in the fire check.
/// Each variant captures the geometry properties of its shape.
/// </summary>
public abstract record FireOutline
{
    /// <summary>
    /// The private constructor closes the hierarchy. Only the records nested here can derive from
    /// FireOutline, so a switch over these variants covers every outline that can exist. As records
    /// they compare by value, which makes two IGirder or two CustomOutline instances always equal
    /// because neither carries any members.
    /// </summary>
    private FireOutline()
    {
    }

    /// <summary>Rectangular column, beam, or slab strip.</summary>
    public sealed record Rectangle(double Width, double Height) : FireOutline;



    /// <summary>Rectangular wall.</summary>
    public sealed record RectangularWall(double Width, double Height) : FireOutline;



    /// <summary>Circular column or void. <paramref name="Diameter"/> in mm.</summary>
    public sealed record Circle(double Diameter) : FireOutline;



    /// <summary>
    /// T-shaped beam.
    /// All dimensions in mm.
    /// </summary>
    public sealed record TSection(
        double FlangeWidth,
        double WebWidth,
        double WebDepth,
        double OverallHeight,
        double Area_mm2) : FireOutline;

    /// <summary>
    /// Inverted-T beam.
    /// All dimensions in mm.
    /// </summary>
    public sealed record InvertedT(
        double FlangeWidth,
        double FlangeDepth,
        double WebWidth,
        double WebDepth,
        double LeftLedge) : FireOutline;


    /// <summary>
    /// One-way slab strip.
    /// <paramref name="Height"/> is the slab thickness in mm.
    /// </summary>
    public sealed record SlabStrip(double Height) : FireOutline;



    /// <summary>
    /// I-girder family.
    /// </summary>
    public sealed record IGirder : FireOutline;

    /// <summary>Hollow-core plank — geometry read from the attached <see cref="HollowCorePlank"/>.</summary>
    public sealed record HollowCore(HollowCorePlank Plank) : FireOutline;



    /// <summary>
    /// Outline for other sections (profiled deck, custom shape).
    /// </summary>
    public sealed record CustomOutline : FireOutline;
}
