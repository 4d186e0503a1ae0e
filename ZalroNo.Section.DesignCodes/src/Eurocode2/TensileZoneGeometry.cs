using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using NetTopologySuite.Operation.Union;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

public static class TensileZoneGeometry
{
    /// <summary>A piece of reinforcement: its centroid, its area and its diameter.</summary>
    public readonly record struct FaceSteel(Point Centroid, Area Area, Length Diameter);

    // Distance from a tendon within which tensile concrete counts as reached by it.
    private static readonly Length TendonReach = Length.FromMillimeters(150);

    // Gap under which two pieces of concrete count as touching.
    private static readonly Length Touching = Length.FromMicrometers(1);

    /// <summary>
    /// A section wholly in tension counts its gross concrete area.
    /// </summary>
    public static Area Act(ConcreteSection section, TensileZoneExtent extent) => extent switch
    {
        TensileZoneExtent.WhollyTensile whollyTensile => whollyTensile.GrossConcreteArea,
        TensileZoneExtent.ClippedByNeutralAxis clipped => AreaOf(TensileZone(section, clipped.Na)),
        _ => throw new SwitchExpressionException(extent)
    };

    public static IReadOnlyList<CPGeom> TensileZone(ConcreteSection section, UncrackedNeutralAxis na) =>
        ClipFromFace(section, na.Theta, na.TensionFace, na.SectionDepth - na.Depth);

    public static IReadOnlyList<CPGeom> EffectiveTensionBand(
        ConcreteSection section, Angle theta, TensionFace face, Length hcEff
    ) => ClipFromFace(section, theta, face, hcEff);

    // The effective tension area of a section in through tension: the bands of both faces.
    public static IReadOnlyList<CPGeom> ThroughTensionBands(ConcreteSection section, EffectiveTensionDepthRule rule)
    {
        var pieces = new List<CPGeom>();
        pieces.AddRange(ThroughTensionBandDepths(section, rule).SelectMany(band => EffectiveTensionBand(section, band.Theta, band.Face, band.Depth)));

        return pieces;
    }

    // The bars whose centroid lies in the band of either face.
    public static IReadOnlyList<CPGeom> BarsInThroughTensionBands(
        ConcreteSection section, IEnumerable<CPGeom> bars, EffectiveTensionDepthRule rule
    )
    {
        var bands = ThroughTensionBandDepths(section, rule);

        var inside = new List<CPGeom>();
        inside.AddRange(bars.Where(bar => bands.Any(band => band.Holds(bar.Centroid))));

        return inside;
    }

    // The bands of both faces, without their measured depths.
    public static IReadOnlyList<TensionBand> ThroughTensionBandDepths(
        ConcreteSection section, EffectiveTensionDepthRule rule
    )
    {
        var bands = new List<TensionBand>();
        bands.AddRange(ThroughTensionFaceBands(section, rule).Select(band => band.Band));

        return bands;
    }

    public static IReadOnlyList<FaceBandArea> ThroughTensionFaceBandAreas(
        ConcreteSection section, EffectiveTensionDepthRule rule
    )
    {
        var areas = new List<FaceBandArea>();
        areas.AddRange(ThroughTensionFaceBands(section, rule).Select(
            band => new FaceBandArea(
                band.Band,
                AreaOf(EffectiveTensionBand(section, band.Band.Theta, band.Band.Face, band.Band.Depth)),
                band.Depth
            )));

        return areas;
    }

    // A bar's diameter is read back from its area; a face that holds no steel has no band.
    public static IReadOnlyList<(TensionBand Band, EffectiveTensionDepth Depth)> ThroughTensionFaceBands(
        ConcreteSection section, EffectiveTensionDepthRule rule
    )
    {
        var bars = section.LumpedReinforcementGeometries
            .Select(r => new FaceSteel(r.Geom.Centroid, r.Geom.Area, RebarGeometry.DiameterOf(r.Geom.Area)))
            .ToList();

        var bands = new List<(TensionBand Band, EffectiveTensionDepth Depth)>();
        // Bottom face first, then top, both at θ = 0. A face without steel yields null, which
        // OfType drops.
        bands.AddRange(new[] { false, true }
            .Select(atTop => ThroughTensionDepthAt(section, Angle.Zero, atTop, bars, rule, HeldBars))
            .OfType<(TensionBand Band, EffectiveTensionDepth Depth)>());

        return bands;
    }

    public static EffectiveDepthSteel HeldBars(IReadOnlyList<Length> diameters) => new EffectiveDepthSteel.Bars(diameters);

    /// <summary>
    /// Only the number of tendons is passed on; their diameters are not.
    /// </summary>
    public static EffectiveDepthSteel HeldTendons(IReadOnlyList<Length> diameters) => new EffectiveDepthSteel.BondedTendons(diameters.Count);

    // The effective tension band at one face, or null where that face holds no steel.
    public static TensionBand? ThroughTensionBandAt(
        ConcreteSection section, Angle theta, bool atTop, IEnumerable<FaceSteel> steel, EffectiveTensionDepthRule rule
    )
    {
        var measured = ThroughTensionDepthAt(section, theta, atTop, steel, rule, HeldBars);
        return measured is null ? null : measured.Value.Band;
    }

    public static (TensionBand Band, EffectiveTensionDepth Depth)? ThroughTensionDepthAt(
        ConcreteSection section, Angle theta, bool atTop, IEnumerable<FaceSteel> steel,
        EffectiveTensionDepthRule rule, Func<IReadOnlyList<Length>, EffectiveDepthSteel> heldSteel
    )
    {
        var (extreme, depth) = ConcreteSection.CalculateExtremeFibre_Local(section.Points, theta);
        var top = new TensionFace(extreme.Y, true);
        var bottom = new TensionFace(extreme.Y - depth, false);
        var h = top.LocalY - bottom.LocalY;
        // Bars at exactly mid-depth go to the bottom face unless they lie in both half-depth
        // bands.
        var midY = bottom.LocalY + h / 2;
        var face = atTop ? top : bottom;

        // A bar within half the depth of both faces belongs to either face; any other bar goes to the
        // face on its side of mid-depth.
        var faceSteel = steel
            .Select(s => (Y: s.Centroid.ToLocal(theta).Y, s.Area, s.Diameter))
            .Where(s => new TensionBand(theta, top, h / 2).HoldsAtLocalY(s.Y) && new TensionBand(theta, bottom, h / 2).HoldsAtLocalY(s.Y)
                ? true
                : atTop ? s.Y > midY : s.Y <= midY)
            .ToList();

        return Measure();

        (TensionBand Band, EffectiveTensionDepth Depth)? Measure()
        {
            // Each pass either returns or keeps a strict subset of the bars, so the loop ends. It
            // ends with a band once every remaining bar lies inside it, or with null once no bar
            // is left.
            while (true)
            {
                var areaSum = faceSteel.Sum(s => s.Area.SquareMeters);
                // Reached when the face never held steel, or when every bar has been dropped from
                // the band.
                if (areaSum <= 0)
                {
                    return null;
                }

                // Area-weighted distance from the face to the bar centroids. For example, 300 mm²
                // at 40 mm and 100 mm² at 60 mm give (40·300 + 60·100) / 400 = 45 mm.
                var meanCover = Length.FromMeters(faceSteel.Sum(s => (face.LocalY - s.Y).Abs().Meters * s.Area.SquareMeters) / areaSum);

                var measured = rule.ThroughTension(
                    meanCover,
                    h,
                    EffectiveTensionDepthRule.EquivalentDiameterOf(faceSteel.Select(s => s.Diameter)),
                    heldSteel(faceSteel.Select(s => s.Diameter).ToList())
                );

                var band = new TensionBand(theta, face, measured.Value);

                // Bars the band does not hold are dropped and the depth is measured again over the rest.
                var held = faceSteel.Where(s => band.HoldsAtLocalY(s.Y)).ToList();
                // Counts can only fall, so equal counts mean every bar is held.
                if (held.Count == faceSteel.Count)
                {
                    return (band, measured);
                }

                faceSteel = held;
            }
        }
    }

    /// <summary>
    /// Tensile concrete lying between depth d and the neutral axis. For example, h = 500, Depth =
    /// 200 and d = 450 subtract a 50 mm band from a 300 mm zone. Where d ≥ SectionDepth, the second
    /// clip is empty and nothing is subtracted.
    /// </summary>
    public static Area SkinZone(ConcreteSection section, UncrackedNeutralAxis na, Length d) =>
        AreaOf(ClipFromFace(section, na.Theta, na.TensionFace, na.SectionDepth - na.Depth))
        - AreaOf(ClipFromFace(section, na.Theta, na.TensionFace, na.SectionDepth - d));

    // The part of a zone that lies within TendonReach of a tendon.
    public static Area WithinTendonReach(IReadOnlyList<CPGeom> zone, IEnumerable<CPGeom> tendons)
    {
        // The buffers are merged first so that concrete within reach of two tendons is counted
        // once. Buffer distance and area are taken in metres.
        var reach = UnaryUnionOp.Union(tendons.Select(tendon => tendon.Polygon.Buffer(TendonReach.Meters)).ToList());
        return Area.FromSquareMeters(zone.Sum(piece => piece.Polygon.Intersection(reach).Area));
    }

    // The tensile zone of a topped section whose cracking reaches the topping: the concrete that cracks
    // first, joined by the tensile concrete of the other part where that touches it.
    public static ToppedTensileZone ReachingTheTopping(
        ToppedSection topped, ToppedCrackingState.ReachesTheTopping cracking
    )
    {
        var composite = topped.Composite;
        var cavities = composite.ReinforcementCentroids;

        var inSlab = InTension(topped.Slab.ConcreteGeometries, cracking.Slab, cavities);
        var inTopping = InTension([.. topped.ToppingConcrete], cracking.Topping, cavities);

        var (cracked, uncracked) = cracking.FirstCrackInTheTopping
            ? (inTopping, inSlab)
            : (inSlab, inTopping);

        // The part that cracks first must hold some tension at its own cracking state.
        if (cracked.Count == 0)
        {
            throw new InvalidOperationException("The concrete that cracks first holds no tension at first cracking.");
        }

        // The other part joins the zone only when one of its pieces lies within Touching of the
        // cracked concrete.
        var touchesCracked = uncracked.Any(
            piece => cracked.Any(other => other.Polygon.Distance(piece.Polygon) <= Touching.Meters));
        var frameZone = touchesCracked
            ? cracked.Concat(uncracked).ToArray()
            : cracked;

        // The frame follows the stress plane of the part that cracks first, measured over the
        // joined zone.
        var frame = FrameOf(composite, cracking.FirstCrackInTheTopping ? cracking.Topping : cracking.Slab, frameZone);

        // Argument order is fixed: the slab's concrete first, then the topping's, whichever part
        // cracked.
        return cracking.FirstCrackInTheTopping
            ? new ToppedTensileZone(touchesCracked ? uncracked : [], cracked, frame)
            : new ToppedTensileZone(cracked, touchesCracked ? uncracked : [], frame);
    }

    private static IReadOnlyList<CPGeom> InTension(
        IReadOnlyList<CPGeom> pieces, ConcreteStressPlane plane, IReadOnlyList<Point> cavities
    )
    {
        // No corner in tension: no tensile concrete.
        var corners = pieces.SelectMany(piece => piece.Points).ToList();
        // The stress plane is linear, so its greatest value over a polygon lies at a corner.
        // Positive stress is tension here.
        if (corners.All(corner => plane.At(corner) <= Pressure.Zero))
        {
            return [];
        }

        var theta = GradientAngle(plane);
        var alongGradient = Math.Sqrt(Math.Pow(plane.AlongX_PascalsPerMetre, 2) + Math.Pow(plane.AlongY_PascalsPerMetre, 2));
        var localY = corners.Select(corner => corner.ToLocal(theta).Y).ToList();

        // The zero-stress line along the gradient, or the lowest corner where every corner is in tension.
        var zeroLine = corners.All(corner => plane.At(corner) > Pressure.Zero)
            ? localY.Min()
            : Length.FromMeters(-plane.AtOrigin.Pascals / alongGradient);

        return pieces
            .SelectMany(piece => piece.ClipToBand(theta, zeroLine, localY.Max(), cavities))
            .ToList();
    }

    // The neutral axis that frames a tensile zone, taken across the gradient of the cracking stress plane.
    private static UncrackedNeutralAxis FrameOf(ConcreteSection composite, ConcreteStressPlane cracking, IReadOnlyList<CPGeom> zone)
    {
        var theta = GradientAngle(cracking);

        // The gradient angle folded into (-π/2, π/2].
        var along = theta.Radians;
        var positiveTowardsTheTopOfGradient = along > -Math.PI / 2 && along <= Math.PI / 2;
        var computedTheta = Angle.FromRadians(
            positiveTowardsTheTopOfGradient
                ? along
                : along > 0
                    ? along - Math.PI
                    : along + Math.PI
        );

        var frameY = zone
            .SelectMany(piece => piece.Points)
            .Select(corner => corner.ToLocal(computedTheta).Y)
            .ToList();

        var (extreme, extremeDepth) = ConcreteSection.CalculateExtremeFibre_Local(composite.Points, computedTheta);
        // When the angle was folded by π, local Y runs the other way, so the tension face is the
        // lowest corner instead of the highest.
        var (tensionFaceY, farEdgeY, oppositeFibreY) = positiveTowardsTheTopOfGradient
            ? (frameY.Max(), frameY.Min(), extreme.Y - extremeDepth)
            : (frameY.Min(), frameY.Max(), extreme.Y);
        var sectionDepth = (tensionFaceY - oppositeFibreY).Abs();

        return new UncrackedNeutralAxis(
            computedTheta,
            sectionDepth - (tensionFaceY - farEdgeY).Abs(),
            sectionDepth,
            new TensionFace(tensionFaceY, positiveTowardsTheTopOfGradient)
        );
    }

    private static Angle GradientAngle(ConcreteStressPlane plane) => Angle.FromRadians(
        Math.Atan2(-plane.AlongX_PascalsPerMetre, plane.AlongY_PascalsPerMetre)
    );

    public static Area AreaOf(IReadOnlyList<CPGeom> clipped) => Area.FromSquareMeters(clipped.Sum(piece => piece.Area.SquareMeters));

    private static IReadOnlyList<CPGeom> ClipFromFace(ConcreteSection section, Angle theta, TensionFace face, Length depth)
    {
        // A neutral axis at or beyond the tension face leaves no tensile concrete to clip.
        if (depth <= Length.Zero)
        {
            return new List<CPGeom>();
        }

        var deep = face.At(depth);
        return section.ConcreteGeometries
            .SelectMany(g => g.ClipToBand(theta, face.LocalY, deep, section.ReinforcementCentroids))
            .ToList();
    }
}
