/*
 * An axis-aligned rectangle given by its size and minimum corner, with its far corner, area,
 * perimeter and ordered sides derived from those values.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

using ZalroNo.Section.NumericExtensions;
using UnitsNet;

/// <summary>Position and dimensions of a rectangular torsion sub-section.</summary>
public readonly record struct TorsionSubSection(
    Length Width,
    Length Height,
    Length MinX,
    Length MinY)
{
    public Length MaxX => MinX + Width;
    public Length MaxY => MinY + Height;

    /// <summary>
    /// Multiplies in metres, so the area comes out in square metres whatever units the sides carry.
    /// </summary>
    public Area GrossArea => (Width.Meters * Height.Meters).SquareMeters();

    public Length OuterPerimeter => 2 * (Width + Height);

    /// <summary>
    /// When the sides are equal, both LongerSide and ShorterSide return the same length.
    /// </summary>
    public Length LongerSide => Width > Height ? Width : Height;

    public Length ShorterSide => Width > Height ? Height : Width;
}
