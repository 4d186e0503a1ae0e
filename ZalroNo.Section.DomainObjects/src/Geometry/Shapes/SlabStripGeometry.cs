/*
 * Builds rectangular cross-sections for slab strips. The plain strip is width by thickness, and
 * the per-metre variant fixes the width at 1 m. The composite stacks a topping rectangle on a
 * precast one. The hollow-core variant uses only the equivalent thickness. Each factory first
 * checks that its lengths are positive and its materials non-null, then delegates to
 * RectangularGeometry.Create.
 */
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Geometry.Shapes;

public static class SlabStripGeometry
{
    public static CPGeom Create(Length slabThickness, Length stripWidth, Material material)
    {
        // Zero is rejected as well as negative values.
        if (slabThickness <= Length.Zero)
            throw new ArgumentException("Slab thickness must be positive", nameof(slabThickness));
        if (stripWidth <= Length.Zero)
            throw new ArgumentException("Strip width must be positive", nameof(stripWidth));
        ArgumentNullException.ThrowIfNull(material);
        // The width goes first and the thickness second, the same order CreateComposite uses for
        // both layers.
        return RectangularGeometry.Create(stripWidth, slabThickness, material);
    }

    /// <summary>
    /// With the width fixed at 1 m, results are per metre of slab width.
    /// </summary>
    public static CPGeom CreatePerMeter(Length slabThickness, Material material) => Create(slabThickness, 1.0.Meters(), material);

    public static CompoundGeometry CreateComposite(Length preCastThickness, Length toppingThickness, Length stripWidth, Material preCastMaterial, Material toppingMaterial)
    {
        if (preCastThickness <= Length.Zero) throw new ArgumentException("Precast thickness must be positive", nameof(preCastThickness));
        if (toppingThickness <= Length.Zero) throw new ArgumentException("Topping thickness must be positive", nameof(toppingThickness));
        if (stripWidth <= Length.Zero) throw new ArgumentException("Strip width must be positive", nameof(stripWidth));
        ArgumentNullException.ThrowIfNull(preCastMaterial);
        ArgumentNullException.ThrowIfNull(toppingMaterial);
        var precast = RectangularGeometry.Create(stripWidth, preCastThickness, preCastMaterial);
        // The topping moves by zero horizontally and by the precast thickness vertically, so it
        // stacks on the precast layer. For example, 0.20 m precast under 0.05 m topping puts the
        // topping between 0.20 and 0.25 m.
        var topping = RectangularGeometry.Create(stripWidth, toppingThickness, toppingMaterial).ShiftSection(Length.Zero, preCastThickness);
        return new CompoundGeometry([precast, topping]);
    }

    public static CPGeom CreateHollowCoreEquivalent(Length overallThickness, Length equivalentThickness, Length stripWidth, Material material)
    {
        if (overallThickness <= Length.Zero) throw new ArgumentException("Overall thickness must be positive", nameof(overallThickness));
        if (equivalentThickness <= Length.Zero) throw new ArgumentException("Equivalent thickness must be positive", nameof(equivalentThickness));
        // Equal thicknesses are allowed. The overall thickness only bounds the equivalent one and
        // plays no part in the shape.
        if (equivalentThickness > overallThickness) throw new ArgumentException("Equivalent thickness cannot exceed overall thickness");
        if (stripWidth <= Length.Zero) throw new ArgumentException("Strip width must be positive", nameof(stripWidth));
        ArgumentNullException.ThrowIfNull(material);
        return RectangularGeometry.Create(stripWidth, equivalentThickness, material);
    }
}
