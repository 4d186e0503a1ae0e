using ZalroNo.Section.Analysis;
using UnitsNet;
namespace ZalroNo.Section.Core.Visualization;
/// <summary>One slab bar at its planned position. Area is the bar's own share of the layer, so a strip that runs fewer
/// of the layer's bars than the full set weighs proportionally less than a full-width sample's copy of the same layer.</summary>
public readonly record struct SlabRepresentativeBar(double X_mm, double Y_mm, double LayerDiameter_mm, double Area_mm2)
{
    /// <summary>
    /// This is derived back from the bar's area share, so it differs from LayerDiameter_mm whenever
    /// width over spacing is not a whole number.
    /// </summary>
    public double Diameter_mm => RebarGeometry.DiameterOf(Area.FromSquareMillimeters(Area_mm2)).Millimeters;
}
