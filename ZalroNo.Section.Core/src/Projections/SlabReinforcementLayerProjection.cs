/*
 * Geometry helpers for slab reinforcement layers, where Depth_Y_mm is the bar centre's height
 * above the bottom face. Face and cover conversions feed the immutable With* edits. Each edit
 * records whether cover or depth was set last, so a later diameter change keeps that value fixed.
 * Pairwise layer scans give the smallest clear vertical gap and the clear spacing with the highest
 * minimum-to-clear ratio. The crack-control methods keep only layers inside tension bands before
 * handing band geometry to SlabBarLayerBands.
 */
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.Analysis;
using UnitsNet;
using ZalroNo.Section.Core.Visualization;

namespace ZalroNo.Section.Core.Projections;

public static class SlabReinforcementLayerProjection
{
    /// <summary>
    /// A bar exactly at mid-height counts as bottom; with h=200, depth 100 is on the bottom face
    /// and depth 101 is on the top.
    /// </summary>
    public static SlabFace FaceOf(double depthY_mm, double sectionHeight_mm) =>
        depthY_mm <= sectionHeight_mm / 2d ? SlabFace.Bottom : SlabFace.Top;

    /// <summary>
    /// The three regions split at 0.33h and 0.66h; a depth equal to either threshold falls in
    /// Middle.
    /// </summary>
    public static SlabFaceRegion FaceRegionOf(double depthY_mm, double sectionHeight_mm)
    {
        if (depthY_mm > sectionHeight_mm * 0.66) return SlabFaceRegion.Top;
        if (depthY_mm < sectionHeight_mm * 0.33) return SlabFaceRegion.Bottom;
        return SlabFaceRegion.Middle;
    }

    /// <summary>
    /// Cover runs from the bar's own face to the bar's edge: with h=200, Ø16 at depth 40 gives
    /// 40−8=32 on the bottom, and at depth 160 gives 200−160−8=32 on the top.
    /// </summary>
    public static double CoverFromDepth(double depthY_mm, double diameter_mm, double sectionHeight_mm) =>
        FaceOf(depthY_mm, sectionHeight_mm) == SlabFace.Bottom
            ? depthY_mm - diameter_mm / 2d
            : sectionHeight_mm - depthY_mm - diameter_mm / 2d;

    /// <summary>
    /// The face comes from the current depth, not from the new cover, so the layer stays on its
    /// face: with h=200, cover 32 and Ø16 give depth 40 for a bottom layer and 160 for a top one.
    /// </summary>
    public static double DepthFromCover(double cover_mm, double diameter_mm, double sectionHeight_mm,
        double currentDepthY_mm) =>
        FaceOf(currentDepthY_mm, sectionHeight_mm) == SlabFace.Bottom
            ? cover_mm + diameter_mm / 2d
            : sectionHeight_mm - cover_mm - diameter_mm / 2d;

    /// <summary>
    /// Marks the layer as cover-anchored, so a later WithDiameter preserves this cover.
    /// </summary>
    public static SlabReinforcementLayer WithCover(
        this SlabReinforcementLayer layer, double cover_mm, double sectionHeight_mm) =>
        layer with
        {
            Depth_Y_mm = DepthFromCover(cover_mm, layer.Diameter_mm, sectionHeight_mm, layer.Depth_Y_mm),
            Anchor = SlabLayerAnchor.Cover
        };

    /// <summary>
    /// Marks the layer as depth-anchored, so a later WithDiameter leaves the depth unchanged.
    /// </summary>
    public static SlabReinforcementLayer WithDepth(this SlabReinforcementLayer layer, double depthY_mm) =>
        layer with { Depth_Y_mm = depthY_mm, Anchor = SlabLayerAnchor.Depth };

    /// <summary>
    /// Dispatches on Anchor; any anchor other than Cover keeps the depth.
    /// </summary>
    public static SlabReinforcementLayer WithDiameter(
        this SlabReinforcementLayer layer, double diameter_mm, double sectionHeight_mm) =>
        layer.Anchor == SlabLayerAnchor.Cover
            ? layer.WithDiameterKeepingCover(diameter_mm, sectionHeight_mm)
            : layer.WithDiameterKeepingDepth(diameter_mm);

    public static SlabReinforcementLayer WithDiameterKeepingDepth(
        this SlabReinforcementLayer layer, double diameter_mm) =>
        layer with { Diameter_mm = diameter_mm };

    /// <summary>
    /// Reads the cover with the old diameter, then rebuilds the depth with the new one: with h=200,
    /// Ø16 at depth 40 has cover 32, so switching to Ø20 moves the centre to 42.
    /// </summary>
    public static SlabReinforcementLayer WithDiameterKeepingCover(
        this SlabReinforcementLayer layer, double diameter_mm, double sectionHeight_mm)
    {
        double cover = CoverFromDepth(layer.Depth_Y_mm, layer.Diameter_mm, sectionHeight_mm);
        double depth = DepthFromCover(cover, diameter_mm, sectionHeight_mm, layer.Depth_Y_mm);
        return layer with { Diameter_mm = diameter_mm, Depth_Y_mm = depth };
    }

    /// <summary>
    /// Clear gap is the centre distance minus the two half-diameters, taken over every pair and not
    /// just neighbours; it goes negative when bars overlap. Depths 40 and 70 with Ø16 and Ø12 give
    /// 30−14=16. Fewer than two layers yields null.
    /// </summary>
    public static double? MinClearVerticalGap(IReadOnlyList<SlabReinforcementLayer> layers)
    {
        if (layers.Count < 2) return null;
        var min = double.PositiveInfinity;
        for (var i = 0; i < layers.Count; i++)
        for (var k = i + 1; k < layers.Count; k++)
        {
            double gap = Math.Abs(layers[i].Depth_Y_mm - layers[k].Depth_Y_mm)
                       - (layers[i].Diameter_mm + layers[k].Diameter_mm) / 2d;
            if (gap < min) min = gap;
        }
        return min;
    }

    // The worst clear spacing against its own bar layer EC2 §8.2 measures it from. A flat row is
    // read against the bar diameter; a pair of layers, against the larger of the two.
    public static (double Clear_mm, double Minimum_mm, double Utilization, double Phi_mm,
        ZalroNo.Section.DesignCodes.Eurocode2.Detailing.BarLayerRelation Relation)?
        GoverningMinClearSpacing(
            IReadOnlyList<SlabReinforcementLayer> layers,
            double aggregateSize_mm,
            ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.BarClearSpacingK1 k1)
    {
        // An empty list has nothing to check, so the result is null; a single layer is judged only
        // on its in-row spacing.
        if (layers.Count == 0) return null;
        (double Clear_mm, double Minimum_mm, double Utilization, double Phi_mm,
            ZalroNo.Section.DesignCodes.Eurocode2.Detailing.BarLayerRelation Relation)? worst = null;

        void Consider(double clear_mm, double phi_mm,
            ZalroNo.Section.DesignCodes.Eurocode2.Detailing.BarLayerRelation relation)
        {
            double minimum = ZalroNo.Section.DesignCodes.Eurocode2.Detailing.EC2DetailingChecker
                .MinimumClearSpacing(phi_mm, aggregateSize_mm, k1, relation);
            // Utilization is the required spacing over the actual clear spacing, so a value above
            // 1 means the bars are too close. Zero or negative clear spacing ranks as infinite,
            // which no finite ratio can beat. The strict > keeps the first of equal ratios.
            double utilization = clear_mm > 0 ? minimum / clear_mm : double.PositiveInfinity;
            if (worst is null || utilization > worst.Value.Utilization)
                worst = (clear_mm, minimum, utilization, phi_mm, relation);
        }

        // In-row clear spacing is the centre spacing minus one diameter; for example, 150 mm
        // spacing with Ø16 leaves 134 mm.
        foreach (SlabReinforcementLayer layer in layers)
            Consider(layer.Spacing_mm - layer.Diameter_mm, layer.Diameter_mm,
                ZalroNo.Section.DesignCodes.Eurocode2.Detailing.BarLayerRelation.Within);
        // Every pair of layers uses the same clear-gap formula as MinClearVerticalGap.
        for (var i = 0; i < layers.Count; i++)
            for (var k = i + 1; k < layers.Count; k++)
                Consider(
                    clear_mm: Math.Abs(layers[i].Depth_Y_mm - layers[k].Depth_Y_mm)
                              - (layers[i].Diameter_mm + layers[k].Diameter_mm) / 2d,
                    phi_mm: Math.Max(layers[i].Diameter_mm, layers[k].Diameter_mm),
                    relation: ZalroNo.Section.DesignCodes.Eurocode2.Detailing.BarLayerRelation.Between);
        return worst;
    }

    /// <summary>
    /// Delegates unchanged to SlabBarLayerBands.
    /// </summary>
    public static (double Depth, double Spacing_mm, double Width_mm, double Height_mm)? CrackControlBand(
        IReadOnlyList<SlabReinforcementLayer> layers,
        double sectionHeight_mm,
        double bandDepth_mm,
        BendingSense sense) =>
        SlabBarLayerBands.CrackControlBand(layers, sectionHeight_mm, bandDepth_mm, sense);

    // "Through tension" needs both the net bottom tensile band and the band on the tension face, taken over
    // half the section height first and over the full height when that yields none.
    public static ((double Depth, double Spacing_mm, double Width_mm, double Height_mm) NetBottomTension,
        (double Depth, double Spacing_mm, double Width_mm, double Height_mm) ThroughThickness)?
        ThroughTensionCrackControl(IReadOnlyList<SlabReinforcementLayer> layers, ConcreteSection section,
            double sectionHeight_mm, TensionFace tensionFace, EffectiveTensionDepthRule depthRule)
    {
        // A layer takes part only if its centre, placed at soffit plus Depth_Y_mm in section-local
        // coordinates, lies in some tension band. All other layers are left out of both bands
        // below.
        IReadOnlyList<TensionBand> bands =
            TensileZoneGeometry.ThroughTensionBandDepths(section, depthRule);
        Length soffit = TensionFace.Bottom(section).LocalY;
        List<SlabReinforcementLayer> throughTensionLayers = [.. layers.Where(layer => bands
            .Any(band => band.HoldsAtLocalY(
                soffit + Length.FromMillimeters(layer.Depth_Y_mm))))];

        // Tension on the top fibre means hogging and otherwise sagging, so the local band is taken
        // on the face that is in tension.
        BendingSense tensionSense = tensionFace.IsTopLocalFibre ? BendingSense.Hogging : BendingSense.Sagging;

        // The net bottom band always uses the full height and sagging, whichever face is in
        // tension.
        var bottomNet = CrackControlBand(throughTensionLayers, sectionHeight_mm, sectionHeight_mm, BendingSense.Sagging);
        (double Depth, double Spacing_mm, double Width_mm, double Height_mm)? local =
            CrackControlBand(throughTensionLayers, sectionHeight_mm, sectionHeight_mm / 2d, tensionSense)
            ?? CrackControlBand(throughTensionLayers, sectionHeight_mm, sectionHeight_mm, tensionSense);
        // Both bands must exist; if either one is missing, the whole result is null.
        if (bottomNet is { } net && local is { } through)
            return (net, through);
        return null;
    }

    /// <summary>
    /// Converts the layers to render layers and expands them into representative bars across the
    /// given width; the overload below does the same for a single layer.
    /// </summary>
    public static IReadOnlyList<SlabRepresentativeBar> RepresentativeBars(
        SlabReinforcementState slab, double width_mm) =>
        SlabRepresentativeBars.Expand(SectionRenderInputFactory.ToSlabRenderLayers(slab.Layers), width_mm);

    public static IReadOnlyList<SlabRepresentativeBar> RepresentativeBars(
        SlabReinforcementLayer layer, double width_mm) =>
        SlabRepresentativeBars.ExpandLayer(SectionRenderInputFactory.ToSlabRenderLayer(layer), width_mm);
}
