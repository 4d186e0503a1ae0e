namespace ZalroNo.Section.Core.State;

/// <summary>Reads, writes and carries the <see cref="StructuralToppingState"/> switch that slab-strip and
/// hollow-core geometries hold.</summary>
public static class StructuralToppingOf
{
    /// <summary>The topping a geometry carries - <see cref="SlabStripGeometryState.Topping"/> or
    /// <see cref="HollowCoreGeometryState.Topping"/>, else <c>null</c>.</summary>
    public static StructuralToppingState? Geometry(GeometryState geometry) => geometry.Match(
        rectangular: _ => null,
        circular: _ => null,
        tSection: _ => null,
        invertedT: _ => null,
        slabStrip: s => s.Topping,
        iGirder: _ => null,
        hollowCore: h => h.Topping,
        customOutline: _ => null);

    /// <summary>Returns <paramref name="plank"/> with the topping of <paramref name="from"/> (null included), so a
    /// plank produced from a slab strip inherits the strip's topping and one produced from any other kind carries
    /// none.</summary>
    public static HollowCoreGeometryState CarriedOnto(GeometryState from, HollowCoreGeometryState plank) =>
        plank with
        {
            Topping = Geometry(from),
        };

    /// <summary>Whether a geometry kind takes a structural topping - only slab strips and hollow-core planks do.</summary>
    public static bool Takes(GeometryState geometry) => geometry.Match(
        rectangular: _ => false,
        circular: _ => false,
        tSection: _ => false,
        invertedT: _ => false,
        slabStrip: _ => true,
        iGirder: _ => false,
        hollowCore: _ => true,
        customOutline: _ => false);

    /// <summary>Sets the topping on a slab strip or hollow-core plank; every other geometry kind is returned
    /// unchanged.</summary>
    public static GeometryState With(GeometryState geometry, StructuralToppingState? topping) => geometry.Match<GeometryState>(
        rectangular: r => r,
        circular: c => c,
        tSection: t => t,
        invertedT: i => i,
        slabStrip: s => s with { Topping = topping },
        iGirder: g => g,
        hollowCore: h => h with { Topping = topping },
        customOutline: o => o);
}
