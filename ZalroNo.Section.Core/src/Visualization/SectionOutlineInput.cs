using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// A blueprint the drawing layer can re-generate at will. The formal inputs
/// let the UI tweak edge length, diameter, or tee dimensions without
/// re-deriving them from raw points.
/// </summary>
public abstract record SectionOutlineInput
{
    /// <summary>
    /// A private constructor can only be reached from inside this record, so the nested records
    /// below are the only possible derived types. Code elsewhere cannot add another outline kind,
    /// and a switch over these six cases covers every instance apart from null.
    /// </summary>
    private SectionOutlineInput()
    {
    }

    /// <summary>Contour point list for an arbitrary polygon, with its holes.</summary>
    public sealed record Polygon(
        IReadOnlyList<Point2D> Points,
        IReadOnlyList<IReadOnlyList<Point2D>> Holes) : SectionOutlineInput;

    /// <summary>
    /// Plate rectangle.
    /// </summary>
    public sealed record Rect(Rect2D Bounds) : SectionOutlineInput;

    /// <summary>
    /// Solid circle given by its center and diameter.
    /// </summary>
    public sealed record Circle(Point2D Center, double Diameter) : SectionOutlineInput;

    /// <summary>
    /// Tee outline parameterized by flange and stem dimensions, an
    /// <paramref name="Inverted"/> flag and the stem offset
    /// <paramref name="WebLeft"/>.
    /// </summary>
    public sealed record Tee(
        double FlangeWidth,
        double FlangeThickness,
        double WebWidth,
        double WebDepth,
        bool Inverted,
        double WebLeft) : SectionOutlineInput;

    /// <summary>
    /// Slab strip given by its width and height.
    /// </summary>
    public sealed record SlabStrip(double Width, double Height) : SectionOutlineInput;

    /// <summary>
    /// Multi-shape section made of several polygons.
    /// </summary>
    public sealed record Pieces(IReadOnlyList<Polygon> Parts) : SectionOutlineInput;
}
