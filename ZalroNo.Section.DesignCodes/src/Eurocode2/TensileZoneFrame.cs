using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;
using static UnitsNet.Units.ForceUnit;
using static UnitsNet.Units.PressureUnit;
using static UnitsNet.Units.RatioUnit;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// The tensile-zone frame of a concrete section under a demand (N, Mx, My). It holds the
/// uncracked neutral axis, the tension partition of the bars, the neutral-axis depth x, the
/// section depth h and the effective depth d. It also holds the tension side (angle and face)
/// and the effective tension depth rule of the National Annex.
/// </summary>
public sealed record TensileZoneFrame
{
    private TensileZoneFrame(
        ConcreteSection section,
        UncrackedNeutralAxis? na,
        TensionPartition partition,
        Length x,
        Length h,
        Length d,
        (Angle Theta, TensionFace Face) tensionSide,
        EffectiveTensionDepthRule depthRule)
    {
        DepthRule = depthRule;
        Section = section;
        Na = na;
        Partition = partition;
        X = x;
        H = h;
        D = d;
        TensionSide = tensionSide;
    }

    public ConcreteSection Section { get; }

    public UncrackedNeutralAxis? Na { get; }

    public TensionPartition Partition { get; }

    public Length X { get; }

    public Length H { get; }

    public Length D { get; }

    public static TensileZoneFrame Resolve(
        ConcreteSection section, Force N, Torque Mx, Torque My,
        CrackSpacingCoefficients crackSpacing)
    {
        var na = section.UncrackedNeutralAxisLine(N, Mx, My);
        var partition = section.PartitionTensionBars(N, Mx, My);
        // x is zero when the section is wholly in tension or has no neutral axis, so every zone
        // measured from x spans the full depth h.
        var x = partition.IsWhollyTensile || na is null ? Length.Zero : na.Value.Depth;
        // Without a neutral axis, h falls back to the vertical extent of the section at angle
        // zero.
        var h = na is null ? VerticalDepth(section) : na.Value.SectionDepth;
        // The neutral axis measures d to the tension bars along its own direction; only without
        // one is the partition's effective depth used.
        var d = na?.EffectiveDepthOf(partition.Bars) ?? partition.EffectiveDepth;
        // Without a neutral axis there is no tension side to read off, so the face with the larger
        // crack spacing is taken at angle zero.
        var tension = na is null
            ? (Angle.Zero, UniformTensionFace.WithTheLargerCrackSpacing(section, crackSpacing))
            : (na.Value.Theta, na.Value.TensionFace);
        // The depth rule follows the National Annex named in the crack spacing coefficients.
        return new TensileZoneFrame(section, na, partition, x, h, d, tension, EffectiveTensionDepthRule.For(crackSpacing.NationalAnnex));
    }

    public EffectiveTensionDepthRule DepthRule { get; }

    /// <summary>
    /// The effective tension depth h_c,ef as a length.
    /// </summary>
    public Length HcEff => BandDepth.Value;

    /// <summary>
    /// h_c,ef before it is resolved to a depth, evaluated with the equivalent diameter of the
    /// tension bars.
    /// </summary>
    public EffectiveTensionDepth BandDepth => BendingDepth(
        EffectiveTensionDepthRule.EquivalentDiameterOfAreas(Partition.Bars.Select(bar => bar.Area)));

    /// <summary>
    /// h_c,ef under bending for the given diameter of the tension steel, with the diameters of
    /// the tension bars.
    /// </summary>
    public EffectiveTensionDepth BendingDepth(Length phiOfTensionSteel) =>
        DepthRule.Bending(H, D, X, phiOfTensionSteel,
            new EffectiveDepthSteel.Bars(
                Partition.Bars.Select(bar => RebarGeometry.DiameterOf(bar.Area)).ToArray()));

    /// <summary>The largest centre-to-centre bar spacing on the tension row, in mm.</summary>
    public double? TensionFaceBarSpacing_mm =>
        BarSpacingEvaluator.MaxCentreSpacingOnTensionRow(Section, TensionSide.Theta, TensionSide.Face);

    /// <summary>The cover to the tension row, in mm.</summary>
    public double? TensionFaceBarCover_mm =>
        BarSpacingEvaluator.CoverToTensionRow_mm(Section, TensionSide.Theta, TensionSide.Face);

    private (Angle Theta, TensionFace Face) TensionSide { get; }

    public TensionFace TensionFace => TensionSide.Face;

    public bool TensionFaceIsTop => TensionSide.Face.IsTopLocalFibre;

    /// <summary>Whether any reinforcement of the section lies at the tension face.</summary>
    public bool TensionFaceCarriesSteel
    {
        get
        {
            var (theta, face) = TensionSide;
            var h = H;
            return Section.LumpedReinforcementGeometries
                .Any(bar => CrackWidthNaFrame.IsTensionFaceSteel(bar.Centroid, theta, face, h));
        }
    }

    /// <summary>The full tensile zone between the neutral axis and the tension face; without a
    /// neutral axis, the whole depth measured from the bottom face.</summary>
    public IReadOnlyList<CPGeom> TensileZone()
    {
        // Without a neutral axis, a band of the full depth h from the bottom face covers the whole
        // section.
        if (Na is not { } line)
            return TensileZoneGeometry.EffectiveTensionBand(Section, Angle.Zero, TensionFace.Bottom(Section), H);
        // The depth is replaced by x, so a wholly tensile section (x = 0) yields the full depth
        // rather than the uncracked axis depth.
        return TensileZoneGeometry.TensileZone(Section, line with { Depth = X });
    }

    /// <summary>The effective tension band of depth h_c,ef at the tension face; without a neutral
    /// axis, the through-tension bands of the depth rule.</summary>
    public IReadOnlyList<CPGeom> EffectiveTensionBand()
    {
        if (Na is not { } line) return TensileZoneGeometry.ThroughTensionBands(Section, DepthRule);
        return TensileZoneGeometry.EffectiveTensionBand(Section, line.Theta, line.TensionFace, HcEff);
    }

    /// <summary>The tension bars inside the effective tension band.</summary>
    public IReadOnlyList<CPGeom> BarsInEffectiveBand()
    {
        if (Na is not { } line)
            return TensileZoneGeometry.BarsInThroughTensionBands(Section, Partition.Bars, DepthRule);
        var zone = new TensionBand(line.Theta, line.TensionFace, HcEff);
        // A bar counts only by its centroid, so a bar partly inside the band is kept or dropped
        // whole.
        return [.. Partition.Bars.Where(bar => zone.Holds(bar.Centroid))];
    }

    /// <summary>The bonded tendons inside the tensile zone; empty without a neutral axis.</summary>
    public IReadOnlyList<StrandStress> TendonsInTensileZone(IReadOnlyList<StrandStress> bonded) =>
        Na is { } line ? TendonsInTensileZone(line with { Depth = X }, bonded) : [];

    /// <summary>The bonded tendons with a positive stress change from zero concrete strain that
    /// lie inside the tensile zone of the given neutral axis.</summary>
    public static IReadOnlyList<StrandStress> TendonsInTensileZone(
        UncrackedNeutralAxis line, IReadOnlyList<StrandStress> bonded)
    {
        // This overload uses the depth of the given line as it stands; the instance overload first
        // replaces it with x.
        var zone = TensileZoneOf(line);
        // Tendons with a zero or negative stress change are left out even when they lie inside the
        // zone.
        return [.. bonded.Where(t => t.ChangeFromZeroConcreteStrain > Pressure.Zero
            && zone.Holds(t.Strand.Geom.Centroid))];
    }

    /// <summary>The zone depth and the smallest depth from the face of the bonded tendons when
    /// none of them lies inside the tensile zone; null without a neutral axis, without tendons or
    /// when any tendon lies inside the zone.</summary>
    public TendonsOutsideBand? TendonsOutsideTensileZone(IReadOnlyList<StrandStress> bonded)
    {
        // The guard also keeps Min below from running on an empty list, which would throw.
        if (!(Na is { } na && bonded.Count > 0)) return null;
        var on = na with { Depth = X };
        var zone = TensileZoneOf(on);
        if (bonded.Any(t => zone.Holds(t.Strand.Geom.Centroid))) return null;
        return new TendonsOutsideBand(zone.Depth, bonded.Min(t => zone.DepthFromFace(t.Strand.Geom.Centroid)));
    }

    /// <summary>The band between the neutral axis and the tension face.</summary>
    private static TensionBand TensileZoneOf(UncrackedNeutralAxis line) =>
        new(line.Theta, line.TensionFace, line.SectionDepth - line.Depth);

    /// <summary>The mean width of the tensile zone: its area over its height. Null when the
    /// tensile zone has no depth.</summary>
    public Length? MeanTensionZoneWidth()
    {
        // For example, h = 500 mm and x = 200 mm give a height of 300 mm; an area of 90000 mm²
        // then gives a mean width of 300 mm.
        var heightOfTensileZone = H - X;
        // A zero or negative height would make the division below meaningless.
        if (heightOfTensileZone <= Length.Zero) return null;
        var areaOfTheTensileZone = TensileZoneGeometry.AreaOf(TensileZone());
        return Length.FromMillimeters(areaOfTheTensileZone.SquareMillimeters / heightOfTensileZone.Millimeters);
    }

    /// <summary>
    /// The skin zone between the neutral axis and the effective depth, and the area of the bars
    /// whose depth lies strictly between x and d. Null when the section is wholly in tension,
    /// has no neutral axis, or d does not exceed x.
    /// </summary>
    public (Area Skin, Area Steel)? SkinReinforcementRegion()
    {
        // With d at or above x there is no skin zone between them.
        if (Partition.IsWhollyTensile || Na is not { } line || D <= X) return null;
        var line0 = line with { Depth = X };
        var steel = Area.Zero;
        foreach (var bar in Partition.Bars)
        {
            // A bar whose depth cannot be measured yields null and adds no area.
            var depth = line0.EffectiveDepthOf([bar]);
            // The strict bounds leave out bars lying exactly at x or at d.
            if (depth is { } d && d > X && d < D) steel += bar.Area;
        }
        return (TensileZoneGeometry.SkinZone(Section, line0, D), steel);
    }

    /// <summary>The extent of the tensile zone: clipped by the neutral axis, or the whole gross
    /// concrete area when the section is wholly in tension or has no neutral axis.</summary>
    public TensileZoneExtent Extent(Area grossConcreteArea) =>
        (Partition.IsWhollyTensile, Na) switch
        {
            (false, UncrackedNeutralAxis na) => new TensileZoneExtent.ClippedByNeutralAxis(na),
            _ => new TensileZoneExtent.WhollyTensile(grossConcreteArea),
        };

    /// <summary>
    /// The span of the extreme fibres at angle zero is the vertical extent of the section.
    /// </summary>
    private static Length VerticalDepth(ConcreteSection section)
        => ConcreteSection.CalculateExtremeFibre_Local(section.Points, Angle.Zero).maxDepth;
}
