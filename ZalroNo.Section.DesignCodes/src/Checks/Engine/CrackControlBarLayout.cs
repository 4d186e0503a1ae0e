using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// Bar figures of a tension band for crack control.
/// </summary>
internal static class CrackControlBarLayout
{
    /// <summary>
    /// sum(φ_i²)/sum(φ_i) over a band's bars, with each diameter read from the
    /// bar's own area.
    /// </summary>
    internal static double EquivalentDiameterOver(
        IReadOnlyList<CPGeom> bandBars)
    {
        var diameters_mm = bandBars.Select(
            bar => RebarGeometry.DiameterOf(bar.Area).Millimeters).ToList();
        // Example: bars of 16 and 25 give (256 + 625) / 41 ≈ 21.5 mm. An empty band gives 0/0,
        // which is NaN.
        return diameters_mm.Sum(phi => phi * phi) / diameters_mm.Sum();
    }
}
