using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.DomainObjects.Extensions;

namespace ZalroNo.Section.Core.Visualization.StrainThumbnail;

/// <summary>
/// One 2-D sample of the section, projected by <see cref="StrainThumbnailProjection"/> to the U–Z plane:
/// U the section-local X coordinate (mm), Depth = extremeFibreY − pointY (mm), the offset of the sample
/// from the strain-extreme concrete fibre.
/// </summary>
public readonly record struct StrainThumbnailPoint(double U_mm, double Depth_mm);

/// <summary>A rebar or strand marker — the projected centroid plus its diameter and strain.</summary>
/// <remarks>
/// <para>The diameter is that of a circle with the bar's area. Strands carry no strain.</para>
/// </remarks>
public sealed record StrainThumbnailBar(double U_mm, double Depth_mm, double Diameter_mm, double? Strain, ThumbnailBarKind Kind);

/// <summary>Everything the thumbnail needs for one section at one load state — the silhouette, the markers and the strain plane to interpolate over them.</summary>
public sealed record StrainThumbnailData(
    IReadOnlyList<StrainThumbnailLoop> Silhouette,
    IReadOnlyList<StrainThumbnailBar> Bars,
    double SectionDepth_mm,
    double DepthNA_mm,
    double ConcreteStrainAtExtremeFibre,
    double StrainAtExtremeTensionFibre,
    bool CompressionAtBottom,
    double ConcreteWorkingDepth_mm);

/// <summary>
/// Projects a <see cref="ZalroNo.Section.Analysis.ConcreteSection"/> into the 2-D U–Z domain for the fan thumbnail.
/// Produces the projected silhouette loops, the <see cref="StrainThumbnailBar"/> markers and the
/// <see cref="StrainThumbnailData"/> the drawing interpolates.
/// </summary>
public static class StrainThumbnailProjection
{
    /// <summary>
    /// Projects <paramref name="section"/>'s silhouette and markers at load angle <paramref name="theta"/> and
    /// neutral-axis depth <paramref name="depthNA"/>. For a finite depth the bar strains and the extreme-fibre
    /// strain come from the section's ultimate strain state; for a depth of negative infinity (tension plateau)
    /// every rebar takes its material's ultimate tensile strain.
    /// </summary>
    public static StrainThumbnailData Build(ZalroNo.Section.Analysis.ConcreteSection section, UnitsNet.Angle theta, UnitsNet.Length depthNA)
    {
        // The extreme fibre gives both the origin for Depth and the section depth at this angle.
        var (ex, extremeFibreY) = ZalroNo.Section.Analysis.ConcreteSection.CalculateExtremeFibre_Local(section.Points, theta);
        var Ytop_mm = extremeFibreY.Millimeters;
        var depthNA_mm = depthNA.Millimeters;
        var ε_cu = section.ConcreteUltimateStrain;

        // Both infinities and NaN skip the strain state, so strains stays null and the fallbacks
        // below apply.
        var state = !ZalroNo.Section.Core.Services.UnboundedDepth.IsUnbounded_mm(depthNA_mm)
            ? section.GetUltimateStrainState(depthNA, theta)
            : null;
        // These are indexed by the rebar index, so their order must match
        // LumpedReinforcementGeometries.
        var strains = state?.Reinforcement;
        // With no strain state the extreme fibre is taken at the concrete ultimate strain.
        var extremeFibreStrain = state?.ExtremeFibreStrain ?? ε_cu;
        var tensionPlateau = depthNA_mm < 0 && ZalroNo.Section.Core.Services.UnboundedDepth.IsUnbounded_mm(depthNA_mm);

        // Bars: strain read from the strain state; without one, the plateau uses the ultimate tensile strain
        // and any other case the concrete ultimate strain.
        var bars = Bars(section, ex, theta, (i, _) => strains is null
            ? tensionPlateau
                ? section.LumpedReinforcementGeometries[i].Material.StressStrainProfile.UltimateTensileStrain
                : ε_cu
            : strains[i].Strain);

        // Finite depthNA → linear between the extreme fibre and the far fibre; tension plateau → a constant plane.
        var (strainAtExtreme, strainAtFarFibre) = tensionPlateau
            ? TensionPlateauPlane(bars)
            : !ZalroNo.Section.Core.Services.UnboundedDepth.IsUnbounded_mm(depthNA_mm) && depthNA_mm != 0
                ? (extremeFibreStrain, extremeFibreStrain * (depthNA_mm - Ytop_mm) / depthNA_mm)
                : (extremeFibreStrain, extremeFibreStrain);

        // The explicit overload supplies the silhouette and the plane. Its Bars are then replaced
        // so the markers keep the strain-state or plateau strains rather than values read off the
        // linear plane.
        return Build(section, theta, depthNA, strainAtExtreme, strainAtFarFibre, depthNA) with { Bars = bars };
    }

    /// <summary>
    /// Projects <paramref name="section"/>'s silhouette and markers with an explicit strain plane:
    /// <paramref name="strainAtExtremeCompressionFibre"/> at Depth = 0 and <paramref name="strainAtFarFibre"/> at
    /// the section depth. Every marker's strain is interpolated linearly along its Depth.
    /// <paramref name="concreteWorkingDepth"/> is stored in millimetres as <c>ConcreteWorkingDepth_mm</c>.
    /// </summary>
    public static StrainThumbnailData Build(ZalroNo.Section.Analysis.ConcreteSection section, UnitsNet.Angle theta, UnitsNet.Length depthNA, double strainAtExtremeCompressionFibre, double strainAtFarFibre, UnitsNet.Length concreteWorkingDepth)
    {
        // Positions are Depth = extremeFibreY − fibreY; U stays the local X.
        var (ex, extremeFibreY) = ZalroNo.Section.Analysis.ConcreteSection.CalculateExtremeFibre_Local(section.Points, theta);
        var extremeFibreY_mm = extremeFibreY.Millimeters;
        // The slope runs over the section depth, strain per mm of Depth. With strains −0.0035 and
        // 0.01 over 500 mm the slope is 0.000027 per mm, and a bar at Depth 450 gets 0.00865. A
        // zero or negative depth gives a flat plane instead of a division by zero.
        var slope = extremeFibreY_mm > 0 ? (strainAtFarFibre - strainAtExtremeCompressionFibre) / extremeFibreY_mm : 0;
        var bars = Bars(section, ex, theta, (_, at) => strainAtExtremeCompressionFibre + slope * at.Depth_mm);
        return new StrainThumbnailData(Silhouette(section, ex, theta), bars, extremeFibreY_mm, depthNA.Millimeters, strainAtExtremeCompressionFibre, strainAtFarFibre, IsCompressionAtBottom(theta), concreteWorkingDepth.Millimeters);
    }

    /// <summary>
    /// The tension-plateau strain plane: constant across the whole fan at the minimum of the negative bar
    /// strains (0 when there are none).
    /// </summary>
    private static (double longTerm, double mirrored) TensionPlateauPlane(IReadOnlyList<StrainThumbnailBar> bars)
    {
        // The `is < 0` test drops strands, whose strain is null. Min picks the most negative
        // strain, and DefaultIfEmpty gives 0 instead of an exception when no bar is in tension.
        var tension = bars.Where(b => b.Strain is < 0).Select(b => b.Strain!.Value).DefaultIfEmpty(0).Min();
        return (tension, tension);
    }

    /// <summary>
    /// True when compression sits at the bottom: θ folded to [−180°, +180°) lies more than 90° from 90°.
    /// </summary>
    private static bool IsCompressionAtBottom(UnitsNet.Angle theta)
    {
        // C# % keeps the dividend's sign, so the +540 brings negative angles into range first. For
        // θ = −30° the steps give −30, 510, 150 and −30. For θ = 180° the result is −180. Exactly
        // ±90 counts as false.
        var d = ((theta.Degrees % 360) + 540) % 360 - 180;
        return Math.Abs(d) > 90;
    }

    /// <summary>The projected silhouette — one loop per silhouette ring of every concrete geometry.
    /// A ring with fewer than 3 points yields no polygon and is skipped.</summary>
    private static IReadOnlyList<StrainThumbnailLoop> Silhouette(ZalroNo.Section.Analysis.ConcreteSection section, ZalroNo.Section.DomainObjects.Geometry.Point extremeFibre, UnitsNet.Angle theta)
    {
        var loops = new List<StrainThumbnailLoop>();
        foreach (var geometry in section.ConcreteGeometries)
        {
            foreach (var ring in geometry.SilhouetteLoops(section.ReinforcementCentroids))
            {
                // A ring with fewer than 3 points cannot enclose an area, so it is left out.
                if (ring.Count >= 3)
                {
                    var points = new List<StrainThumbnailPoint>();
                    points.AddRange(ring.Select(p => Project(p, extremeFibre, theta)));
                    loops.Add(new StrainThumbnailLoop(points));
                }
            }
        }
        return loops;
    }

    /// <summary>One marker per reinforcement centroid: the lumped reinforcement as Rebar, the tendons as Strand.
    /// <paramref name="rebarStrain"/> supplies each rebar's strain from its index and projected position;
    /// strands carry no strain.</summary>
    private static IReadOnlyList<StrainThumbnailBar> Bars(ZalroNo.Section.Analysis.ConcreteSection section, ZalroNo.Section.DomainObjects.Geometry.Point extremeFibre, UnitsNet.Angle theta, Func<int, StrainThumbnailPoint, double> rebarStrain)
    {
        // Rebar first so the strain indexing matches the reinforcement list.
        StrainThumbnailBar Dot(StrainThumbnailPoint at, UnitsNet.Area area, ThumbnailBarKind kind, double? strain) => new(at.U_mm, at.Depth_mm, DiameterOf(area).Millimeters, strain, kind);

        var markers = new List<StrainThumbnailBar>(section.LumpedReinforcementGeometries.Count + section.BondedStrandGeometries.Count);
        // The index i is handed to the strain callback, which reads the strain state by the same
        // index. Rebars must therefore come first, in list order.
        for (var i = 0; i < section.LumpedReinforcementGeometries.Count; i++)
        {
            var rebar = section.LumpedReinforcementGeometries[i];
            var at = Project(rebar.Centroid, extremeFibre, theta);
            markers.Add(Dot(at, rebar.Area, ThumbnailBarKind.Rebar, rebarStrain(i, at)));
        }

        // Strands follow every rebar and carry a null strain, so they take no part in the plateau
        // minimum.
        foreach (var tendon in section.Tendons)
        {
            var at = Project(tendon.Centroid, extremeFibre, theta);
            markers.Add(Dot(at, tendon.Area, ThumbnailBarKind.Strand, null));
        }

        return markers;
    }

    /// <summary>The diameter of a circle of the given area, 2·sqrt(max(area, 0)/π).</summary>
    private static UnitsNet.Length DiameterOf(UnitsNet.Area area) =>
        UnitsNet.Length.FromMeters(2 * Math.Sqrt(Math.Max(area.SquareMeters, 0) / Math.PI));

    /// <summary>Projects one 2-D point to the U–Z plane at rotation θ: U = local X, Depth = extremeFibreY − local Y.</summary>
    private static StrainThumbnailPoint Project(ZalroNo.Section.DomainObjects.Geometry.Point point, ZalroNo.Section.DomainObjects.Geometry.Point extremeFibre, UnitsNet.Angle theta)
    {
        var local = point.ToLocal(theta);
        // Depth is 0 at the extreme fibre and grows away from it, which is the axis the strain
        // plane is interpolated along.
        return new(local.X.Millimeters, (extremeFibre.Y - local.Y).Millimeters);
    }
}
