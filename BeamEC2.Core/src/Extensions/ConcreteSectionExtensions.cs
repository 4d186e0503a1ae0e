/*
 * Extension methods that give a section a new height or build a short label by switching on its
 * concrete type. WithHeight throws for any section type other than T, slab-strip and rectangular,
 * while the label falls back to SectionType.
 */
using System;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Utilities.Helpers;
using UnitsNet;

namespace BeamEC2.Core.Extensions;

public static class ConcreteSectionExtensions
{
    public static IConcreteSection WithHeight(this IConcreteSection section, Length newHeight)
    {
        // Equality with zero tolerance means only an exact match returns the same instance; any
        // difference builds a new section.
        if (newHeight.Equals(section.Height, Length.Zero))
        {
            return section;
        }

        // Rectangular sections keep their web width, while a slab strip is rebuilt from the height
        // alone.
        return section switch
        {
            TSection tSection => tSection.UpdateWith(default, newHeight, default, default, default, default),
            SlabStripSection => new SlabStripSection(newHeight),
            RectangularSection rect => new RectangularSection(rect.WebWidth, newHeight),
            _ => throw new NotSupportedException($"Section type {section.GetType().Name} is not supported for height override."),
        };
    }

    /// <summary>
    /// Returns a short human-readable designation, e.g. "T 400x700", "Slab h=150", "Rect 300x500".
    /// </summary>
    public static string GetDisplayName(this IConcreteSection section) => section switch
    {
        TSection t        => $"T {t.WebWidth.Millimeters:0}x{t.Height.Millimeters:0}",
        SlabStripSection s => $"Slab h={s.Height.Millimeters:0}",
        RectangularSection r => $"Rect {r.WebWidth.Millimeters:0}x{r.Height.Millimeters:0}",
        _ => section.SectionType
    };
}
