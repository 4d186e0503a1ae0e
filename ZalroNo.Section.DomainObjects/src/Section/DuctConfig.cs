/*
 * Describes prestressing ducts by one diameter and a list of (x, y) positions, and turns them into
 * circular void geometries for a section. Voids builds one polygon per position from a diameter
 * derived by SectionFactory and shifts it into place. The two sealed variants share this behaviour
 * and differ only by type, each offering a one-duct factory.
 */
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Geometry.Shapes;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Section;

public abstract record DuctConfig
{
    public required Length DuctDiameter { get; init; }
    public required IReadOnlyList<(Length x, Length y)> Positions { get; init; }

    // Returns the voids left by the ducts at their positions
    public IReadOnlyList<CPGeom> Voids(Material ductMaterial, int discretizationPoints)
    {
        // The polygon diameter depends on the point count, so the same discretizationPoints value
        // must go to CircularGeometry.Create below.
        var polygonDiameter = SectionFactory.CalculateDuctVoidDiameter(DuctDiameter, discretizationPoints);

        var voids = new List<CPGeom>();

        // One void per position, in the order of Positions; an empty Positions list gives an empty
        // result.
        voids.AddRange(Positions.Select(pos =>
            CircularGeometry.Create(polygonDiameter, ductMaterial, discretizationPoints)
                .ShiftSection(pos.x, pos.y)));

        return [..voids];
    }

    public sealed record GroutedMetal : DuctConfig
    {
        /// <summary>
        /// Builds a one-element Positions list, so Voids returns exactly one void.
        /// </summary>
        public static GroutedMetal SingleDuct(Length diameter, Length x, Length y) =>
            new() { DuctDiameter = diameter, Positions = [(x, y)] };
    }


    public sealed record NonGroutedOrPlastic : DuctConfig
    {
        public static NonGroutedOrPlastic SingleDuct(Length diameter, Length x, Length y) =>
            new() { DuctDiameter = diameter, Positions = [(x, y)] };
    }
}
