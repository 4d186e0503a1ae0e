using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Bands over a slab's bar layers. A layer's <see cref="ISlabBarLayer.Depth_Y_mm"/> is measured from the bottom fibre; under <see cref="BendingSense.Sagging"/> its depth from the
/// tension face is the section height less that depth.
/// </summary>
public static class SlabBarLayerBands
{
    /// <summary>
    /// The steel of the layers within <c>bandDepth_mm</c> of the tension face, as <c>(As per metre, mean diameter Σnφ²/Σnφ, largest spacing, cover from
    /// <see cref="CrackSpacingCover"/>)</c>; <see langword="null"/> when no layer lies there.
    /// </summary>
    public static (double AsPerMetre_mm2, double Diameter_mm, double Spacing_mm, double SpacingCover_mm)? CrackControlBand(IReadOnlyList<ISlabBarLayer> layers,
                                                                                                                           double                   sectionHeight_mm,
                                                                                                                           double                   bandDepth_mm,
                                                                                                                           BendingSense             sense)
    {
        // LayersInBand drops layers with a non-positive diameter or spacing before the band test.
        // A band holding only such layers therefore comes back empty.
        var band = LayersInBand(layers, sectionHeight_mm, bandDepth_mm, sense);

        // The empty check must come first because Summarise takes the Max spacing, which throws on
        // an empty sequence. Every layer counts in full here.
        return band == null || band.Count <= 0 ? null : Summarise(band, _ => 1d, sectionHeight_mm, sense);
    }

    /// <summary>
    /// <see cref="CrackControlBand"/> for the given tension face, each layer counted by its tie-face share at its depth; the scope tells whether any layer in the band is only
    /// partly shared. <see langword="null"/> when no layer lies in the band.
    /// </summary>
    public static ((double As_per_metre_mm2, double Diameter_mm, double Spacing_mm, double SpacingCover_mm), CrackControlSteelScope)? TieFaceCrackControlBand(IReadOnlyList<ISlabBarLayer> layers,
                                                                                                                                         ConcreteSection          section,
                                                                                                                                         double                   sectionHeight_mm,
                                                                                                                                         double                   bandDepth_mm,
                                                                                                                                         Analysis.TensionFace     face,
                                                                                                                                         EffectiveTensionDepthRule depthRule)
    {
        // A top tension face maps to PositiveM, so DepthFromFace_mm measures h − d from the top
        // fibre. A bottom face uses d as it stands.
        var senseForLayers = face.IsTopLocalFibre ? BendingSense.Sagging : BendingSense.Hogging;
        var band           = LayersInBand(layers, sectionHeight_mm, bandDepth_mm, senseForLayers);

        if (band == null || band.Count <= 0)
            return null;

        // Layer depths are taken from the bottom fibre, so soffit plus depth gives the layer's
        // local Y, where the share is read.
        var soffit   = Analysis.TensionFace.Bottom(section).LocalY;
        var shareAt  = CrackWidthNaFrame.TieFaceShare(section, UnitsNet.Angle.Zero, face, depthRule);

        // The share is read at x = 0 on the unrotated section, so only the layer's height varies.
        double Share(ISlabBarLayer layer) => shareAt(new Point(UnitsNet.Length.Zero, soffit + UnitsNet.Length.FromMillimeters(layer.Depth_Y_mm)));

        var summary  = Summarise(band, Share, sectionHeight_mm, senseForLayers);
        // Only a share below 1 marks the scope as sharing mid-depth steel. If every layer is at
        // full share, the scope stays the effective tension band.
        var scope    = band.Any(layer => Share(layer) < 1d)
                     ? (CrackControlSteelScope)new CrackControlSteelScope.TieBandSharingMidDepthSteel()
                     : new CrackControlSteelScope.EffectiveTensionBand();

        return (summary, scope);
    }

    /// <summary>
    /// The layers with a positive diameter and spacing whose depth from the tension face lies within <paramref name="bandDepth_mm"/>.
    /// </summary>
    private static List<ISlabBarLayer>? LayersInBand(IReadOnlyList<ISlabBarLayer> layers,
                                                     double                       sectionHeight_mm,
                                                     double                       bandDepth_mm,
                                                     BendingSense                 sense)
    {
        // Zero or negative spacing is excluded here because Summarise divides 1000 by the spacing.
        return layers.Where(l => l.Diameter_mm > 0d && l.Spacing_mm > 0d)
                     .Where(l => TensionBand.Holds(UnitsNet.Length.FromMillimeters(DepthFromFace_mm(l, sectionHeight_mm, sense)),
                                                   UnitsNet.Length.FromMillimeters(bandDepth_mm)))
                     .ToList();
    }

    /// <summary>The layer's depth from the tension face: <c>h − d</c> under <see cref="BendingSense.Sagging"/>, otherwise <c>d</c>.</summary>
    private static double DepthFromFace_mm(ISlabBarLayer l, double sectionHeight_mm, BendingSense sense)
    {
        // Example: h = 250 and d = 40 give 210 under PositiveM and 40 otherwise.
        return sense == BendingSense.Sagging ? sectionHeight_mm - l.Depth_Y_mm : l.Depth_Y_mm;
    }

    /// <summary>
    /// <paramref name="band"/>'s steel per metre and mean diameter, each layer weighted by <paramref name="share"/>, with its largest spacing and the cover of its layers
    /// measured from the tension face.
    /// </summary>
    private static (double As_per_metre_mm2, double Diameter_mm, double Spacing_mm, double SpacingCover_mm) Summarise(List<ISlabBarLayer> band,
                                                                                                                      Func<ISlabBarLayer, double> share,
                                                                                                                      double                     sectionHeight_mm,
                                                                                                                      BendingSense               sense)
    {
        var as_per_metre = band.Sum(l => share(l) * l.AsPerMetre_mm2);
        // With n = 1000/s bars per metre, the mean diameter is Σnφ²/Σnφ. Example: φ12 @150 (n
        // 6.67) and φ16 @200 (n 5) give 2240/160 = 14 mm.
        var barsInBand   = band.Sum(l => share(l) * (1000d / l.Spacing_mm) * l.Diameter_mm * l.Diameter_mm);
        var barWidths    = band.Sum(l => share(l) * (1000d / l.Spacing_mm) * l.Diameter_mm);
        // When every share is zero the weights sum to zero, and the diameter is then 0 rather than
        // NaN.
        var diameter     = barWidths > 0d ? barsInBand / barWidths : 0d;
        // Spacing and cover ignore the shares, so a layer with a share of zero still sets them.
        var spacing      = band.Max(l => l.Spacing_mm);
        var cover        = CrackSpacingCover.Of(band.Select(l => (depth_mm: DepthFromFace_mm(l, sectionHeight_mm, sense), diameter_mm: l.Diameter_mm)));
        return (as_per_metre, diameter, spacing, cover);
    }

    /// <summary>
    /// The layers whose depth matches the depth of one of <paramref name="barCentroids"/> above the section's bottom fibre, as slab layer marks.
    /// </summary>
    /// <param name="section">
    /// Supplies the bottom fibre the bar depths are measured from.
    /// </param>
    public static EffectiveDepthSteel.SlabLayers AtBars(IReadOnlyList<ISlabBarLayer>               layers,
                                                        ConcreteSection                            section,
                                                        IEnumerable<Point> barCentroids)
    {
        var held = HeldDepths(section, barCentroids);

        return Of(from layer in layers
                  where held(layer.Depth_Y_mm)
                  select layer);
    }

    /// <summary>The held-depth test <see cref="AtBars"/> applies: a layer depth is held when a centroid sits at it above the bottom fibre.</summary>
    internal static Func<double, bool> HeldDepths(ConcreteSection section, IEnumerable<Point> centroids)
    {
        var soffit = Analysis.TensionFace.Bottom(section).LocalY;
        // The list is built once so the centroids are read once, not on each layer test. These
        // depths are in the same bottom-fibre frame as Depth_Y_mm.
        var depths = centroids.Select(centroid => centroid.Y - soffit).ToList();

        // Held = some centroid depth equals the layer's depth to display precision.
        return depthY_mm => depths.Any(depth => LengthPrecision.ShowsAsZero(depth - UnitsNet.Length.FromMillimeters(depthY_mm)));
    }

    /// <summary>The layers whose height above the section's bottom fibre <paramref name="band"/> holds.</summary>
    public static EffectiveDepthSteel InBand(IReadOnlyList<ISlabBarLayer> layers, ConcreteSection section, TensionBand band)
    {
        var soffit = Analysis.TensionFace.Bottom(section).LocalY;
        return Of(layers.Where(layer => band.HoldsAtLocalY(soffit + UnitsNet.Length.FromMillimeters(layer.Depth_Y_mm))));
    }

    private static EffectiveDepthSteel.SlabLayers Of(IEnumerable<ISlabBarLayer> layers)
    {
        var marks = new List<SlabLayerMark>();
        // AtBars and InBand pass their layers in unfiltered, so bars with no diameter or spacing
        // are dropped here and get no mark.
        marks.AddRange(layers.Where(layer => layer.Diameter_mm > 0 && layer.Spacing_mm > 0)
                             .Select(layer => new SlabLayerMark(UnitsNet.Length.FromMillimeters(layer.Diameter_mm),
                                                                UnitsNet.Length.FromMillimeters(layer.Spacing_mm))));
        return new EffectiveDepthSteel.SlabLayers(marks.AsReadOnly());
    }
}
