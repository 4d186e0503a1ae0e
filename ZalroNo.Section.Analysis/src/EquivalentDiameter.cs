using UnitsNet;

// ReSharper disable once CheckNamespace
namespace ZalroNo.Section.Analysis;

/// <summary>
/// Diameter of the circle whose area equals a given area.
/// </summary>
public static class EquivalentDiameter {
    /// <summary>
    /// d = √(4A/π), so 314.16 mm² gives 20 mm.
    /// </summary>
    public static Length Of(Area area) => Length.FromMillimeters(Math.Sqrt(4.0 * area.SquareMillimeters / Math.PI));
}
