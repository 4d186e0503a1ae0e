using ZalroNo.Section.NumericExtensions;
using UnitsNet;
using static System.Math;

namespace ZalroNo.Section.DomainObjects.Section;

/// <summary>
/// A StripWidth within 1 mm of default(Length), which includes an omitted argument, counts as
/// unset, and EffectiveStripWidth then falls back to a 1 m per-metre strip. Read the width through
/// EffectiveStripWidth, not StripWidth.
/// </summary>
public record SlabStripSectionConfig(
    Length SlabThickness,
    Length StripWidth = default!)
{
    /// <summary>
    /// The effective width, defaulting to 1 meter (per-meter width).
    /// </summary>
    public Length EffectiveStripWidth =>
        StripWidth.Equals(default(Length), 1.Millimeters())
        ? 1d.Meters()
        : StripWidth;

    /// <summary>
    /// Creates a 1 meter wide slab strip (default per-meter basis).
    /// </summary>
    public static SlabStripSectionConfig PerMeter(Length slabThickness)
        => new(slabThickness, 1d.Meters());

    /// <summary>
    /// Creates a slab strip with the specified width.
    /// </summary>
    public static SlabStripSectionConfig WithWidth(Length slabThickness, Length stripWidth)
        => new(slabThickness, stripWidth);
}

/// <summary>
/// An unset StripWidth gets the same 1 m fallback. TotalThickness adds the two layers without
/// checking their signs.
/// </summary>
public record CompositeSlabStripConfig(
    Length PrecastThickness,
    Length ToppingThickness,
    Length StripWidth = default!)
{
    /// <summary>
    /// The effective width, defaulting to 1 meter (per-meter width).
    /// </summary>
    public Length EffectiveStripWidth =>
        StripWidth.Equals(default(Length), 1.Millimeters())
        ? 1d.Meters()
        : StripWidth;

    /// <summary>
    /// Calculates the total height of the composite section.
    /// </summary>
    public Length TotalThickness => PrecastThickness + ToppingThickness;

    /// <summary>
    /// Creates a 1 meter wide composite slab strip (default per-meter basis).
    /// </summary>
    public static CompositeSlabStripConfig PerMeter(Length precastThickness, Length toppingThickness)
        => new(precastThickness, toppingThickness, 1d.Meters());
}
