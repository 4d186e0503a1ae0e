using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The horizontal width <c>b</c> available to a shear stress as a function of the level the stress
/// acts at, for one shear direction of one section: the centroid-centred profile of the concrete
/// cross-section.
///
/// The profile is built once (<see cref="Of"/> memoises it per single geometry), so asking for it at
/// any level is cheap after construction.
/// </summary>
public sealed class ShearLevelProfile
{
    // Profiles are memoised per geometry instance, keyed weakly on that instance, and per shear
    // axis, centroid and reinforcement centroids within it.
    private static readonly ConditionalWeakTable<CPGeom, ConcurrentDictionary<ProfileKey, ShearLevelProfile>> ByGeometry = new();

    private const int MaxProfilesPerGeometry = 64;

    private readonly WebWidthStrip[] _strips;
    private readonly double[] _firstMomentAboveStrip;
    private readonly double[] _areaAboveStrip;
    // each geometry's outlined fibres, in one ring's coordinate order,
    // restricted in OutlineFibresWithin to the requested band
    private readonly ShearBandFibre[][] _outlines;

    private ShearLevelProfile(WebWidthStrip[] strips, double centroidLevelMm, double centroidAcrossMm, ShearBandFibre[][] outlines)
    {
        _strips = strips;
        CentroidLevelMm = centroidLevelMm;
        CentroidAcrossMm = centroidAcrossMm;
        _outlines = outlines;

        _firstMomentAboveStrip = new double[strips.Length];
        _areaAboveStrip = new double[strips.Length];

        // prefix sums from the top down (the write is offset by one
        // strip so the arrays read naturally as "everything above strip k")
        double above = 0;
        double area = 0;
        // Walking downwards, each entry is written before its own strip is added: with strip areas
        // 10, 20, 30 from the bottom, _areaAboveStrip is 50, 30, 0.
        for (int k = strips.Length - 1; k >= 0; k--)
        {
            _firstMomentAboveStrip[k] = above;
            _areaAboveStrip[k] = area;
            above += FirstMomentWithin(strips[k], strips[k].Low);
            area += AreaWithin(strips[k], strips[k].Low);
        }
    }

    /// <summary>The integral of the strip width from <paramref name="levelMm"/> to the profile's top, in mm².</summary>
    public double AreaAboveMm2(double levelMm)
    {
        if (_strips.Length == 0 || levelMm >= TopMm)
            return 0;
        // At or below the bottom the whole cross-section lies above, so the lowest strip is
        // counted in full.
        if (levelMm <= BottomMm)
            return _areaAboveStrip[0] + AreaWithin(_strips[0], _strips[0].Low);

        // The cut strip adds only its part from the level up; a level on a shared edge finds the
        // lower strip, which then adds zero.
        int index = StripIndexAt(levelMm);
        return _areaAboveStrip[index] + AreaWithin(_strips[index], levelMm);
    }

    /// <summary>
    /// The trapezoid rule is exact because width is linear within a strip: a constant 300 mm from
    /// 100 to 400 mm gives 90000 mm².
    /// </summary>
    private static double AreaWithin(WebWidthStrip strip, double fromMm) => (strip.WidthAt(fromMm) + strip.WidthAtHigh) / 2 * (strip.High - fromMm);

    /// <summary>The geometric centroid of the profile's cross-section, in the centroid's level coordinate, mm.</summary>
    public double CentroidLevelMm { get; }

    /// <summary>The geometric centroid of the profile's cross-section, in the centroid's across coordinate, mm.</summary>
    public double CentroidAcrossMm { get; }

    /// <summary>The level of the profile's centroid.</summary>
    public Length CentroidLevel => Length.FromMillimeters(CentroidLevelMm);

    /// <summary>The strips of the profile, strictly increasing in level: each the region of the cross-section lying between two consecutive distinct strip edge levels, its width summed over the geometries.</summary>
    public IReadOnlyList<WebWidthStrip> Strips => _strips;

    /// <summary>Builds, or reads back from a shared memoisation, the profile of one shear direction of <paramref name="concrete"/>, using <paramref name="reinforcementCentroids"/> and <paramref name="centroid"/>.</summary>
    public static ShearLevelProfile Of(ShearAxis axis, IReadOnlyList<CPGeom> concrete, IReadOnlyList<Point> reinforcementCentroids, Point centroid)
    {
        // The key covers only one geometry instance, so a set of several geometries is rebuilt on
        // every call.
        if (concrete.Count != 1)
            return Built(axis, concrete, reinforcementCentroids, centroid);

        // Centroid values are keyed by their exact bit patterns together with their unit, so the
        // same position given in another unit, or 0.0 against -0.0, makes a separate entry.
        // Reinforcement centroids are keyed in metres, in the given order.
        var key = new ProfileKey(axis, BitConverter.DoubleToInt64Bits(centroid.X.Value), centroid.X.Unit, BitConverter.DoubleToInt64Bits(centroid.Y.Value), centroid.Y.Unit,
            string.Join(",", reinforcementCentroids.Select(c => $"{BitConverter.DoubleToInt64Bits(c.X.Meters):X}:{BitConverter.DoubleToInt64Bits(c.Y.Meters):X}")));
        // The table holds the geometry weakly and matches it by reference, so its profiles go once
        // that instance is no longer referenced.
        var perGeometry = ByGeometry.GetValue(concrete[0], _ => new());
        if (perGeometry.TryGetValue(key, out var cached))
            return cached;
        // Each geometry's memo holds at most 64 profiles; once full, every entry is dropped and
        // rebuilt on demand rather than one being evicted.
        if (perGeometry.Count >= MaxProfilesPerGeometry)
            perGeometry.Clear();
        // Under concurrent calls Built may run more than once for a key, but only one result is
        // stored and returned to all callers.
        return perGeometry.GetOrAdd(key, _ => Built(axis, concrete, reinforcementCentroids, centroid));
    }

    private readonly record struct ProfileKey(ShearAxis Axis, long CentroidX, UnitsNet.Units.LengthUnit CentroidXUnit, long CentroidY, UnitsNet.Units.LengthUnit CentroidYUnit, string ReinforcementCentroids);

    private static ShearLevelProfile Built(ShearAxis axis, IReadOnlyList<CPGeom> concrete, IReadOnlyList<Point> reinforcementCentroids, Point centroid)
    {
        // Any axis other than Vy or Vx throws from the switch expression.
        var (level, across) = axis switch
        {
            ShearAxis.Vy => (centroid.Y, centroid.X),
            ShearAxis.Vx => (centroid.X, centroid.Y),
        };

        // Only exterior rings are outlined, converted from metres to mm, with level and across
        // swapped according to the axis.
        var outlines = concrete
            .Select(g => g.Polygon.ExteriorRing.Coordinates
                .Select(c => axis switch
                {
                    ShearAxis.Vy => new ShearBandFibre(c.Y * 1000, c.X * 1000),
                    ShearAxis.Vx => new ShearBandFibre(c.X * 1000, c.Y * 1000),
                })
                .ToArray())
            .ToArray();

        var perGeometry = concrete
            .Select(g => (axis switch
            {
                ShearAxis.Vy => g.WebWidthProfile(reinforcementCentroids),
                ShearAxis.Vx => g.WebHeightProfile(reinforcementCentroids),
            }).Select(s => new WebWidthStrip(s.Low * 1000, s.High * 1000, s.WidthAtLow * 1000, s.WidthAtHigh * 1000)).ToArray())
            .ToArray();

        // Levels are deduplicated by exact value, so edges that differ only by rounding leave a
        // thin strip between them.
        var levels = perGeometry
            .SelectMany(strips => strips.SelectMany(s => new[] { s.Low, s.High }))
            .Distinct()
            .OrderBy(y => y)
            .ToArray();

        // Fewer than two distinct levels gives no strips, and every query then answers from its
        // empty case.
        var strips = Enumerable.Range(0, Math.Max(levels.Length - 1, 0))
            .Select(i =>
            {
                var fromLevel = levels[i];
                var toLevel = levels[i + 1];

                double widthAtFrom = 0;
                double widthAtTo = 0;
                // Each geometry adds at most one strip spanning the interval, and nothing if it
                // does not reach it, so side-by-side webs add up and gaps between geometries give
                // zero-width strips.
                foreach (var strips in perGeometry)
                    foreach (var s in strips)
                        if (s.Low <= fromLevel && s.High >= toLevel)
                        {
                            widthAtFrom += s.WidthAt(fromLevel);
                            widthAtTo += s.WidthAt(toLevel);
                            break;
                        }

                return new WebWidthStrip(fromLevel, toLevel, widthAtFrom, widthAtTo);
            })
            .ToArray();

        return new ShearLevelProfile(strips, level.Millimeters, across.Millimeters, outlines);
    }

    /// <summary>Each geometry's outlined boundary fibres with a level inside the closed band of <paramref name="lowerMm"/> to <paramref name="upperMm"/>, in order along each ring, together with one fibre interpolated exactly onto each bound a ring edge crosses.</summary>
    public IEnumerable<ShearBandFibre> OutlineFibresWithin(double lowerMm, double upperMm)
    {
        foreach (var ring in _outlines)
            for (var i = 0; i + 1 < ring.Length; i++)
            {
                var a = ring[i];
                var b = ring[i + 1];

                if (a.LevelMm >= lowerMm && a.LevelMm <= upperMm)
                    yield return a;

                foreach (var bound in new[] { lowerMm, upperMm })
                    if ((a.LevelMm - bound) * (b.LevelMm - bound) < 0)
                        yield return new ShearBandFibre(bound, a.AcrossMm + (bound - a.LevelMm) / (b.LevelMm - a.LevelMm) * (b.AcrossMm - a.AcrossMm));
            }
    }

    /// <summary>The level of the profile's lowest strip edge, mm, or the centroid's level when the profile has no strips.</summary>
    public double BottomMm => _strips is [{ } first, ..] ? first.Low : CentroidLevelMm;

    /// <summary>The level of the profile's highest strip edge, mm, or the centroid's level when the profile has no strips.</summary>
    public double TopMm => _strips is [.., { } last] ? last.High : CentroidLevelMm;

    // The first moment ∫ (y − yc) dA over the part of the profile above `levelMm`, about the
    // centroid's level: the cut strip's part measured from the cut, and every whole strip above the
    // cut by the prefix sums the constructor accumulates.
    /// <summary>∫ (y − yc) dA over the part of the profile above the level, mm³ — zero at or beyond the profile's top.</summary>
    public double FirstMomentAboveMm3(double levelMm)
    {
        if (_strips.Length == 0 || levelMm >= TopMm)
            return 0;
        if (levelMm <= BottomMm)
            return _firstMomentAboveStrip[0] + FirstMomentWithin(_strips[0], _strips[0].Low);

        var i = StripIndexAt(levelMm);
        return _firstMomentAboveStrip[i] + FirstMomentWithin(_strips[i], levelMm);
    }

    /// <summary>The narrowest width at the level among the strips containing it, mm; 0 outside the profile's vertical extent.</summary>
    public double NarrowerWidthAtMm(double levelMm)
    {
        // the width of each strip the level lies within, the narrowest taken
        var narrower = double.PositiveInfinity;
        foreach (var strip in _strips)
            if (strip.Low - 1e-9 <= levelMm && levelMm <= strip.High + 1e-9)
                narrower = Math.Min(narrower, strip.WidthAt(levelMm));
        if (!double.IsPositiveInfinity(narrower))
            return narrower;

        // no strip contains the level: outside the profile's vertical extent, there is no width
        return 0;
    }

    // the strip containing the level, requiring (as at the call sites) that it lies within this
    // profile's extent — adjacent strips share an edge, so the first match is taken
    private int StripIndexAt(double levelMm)
    {
        // the strips are contiguous and increasing, so the containing one is found by bisection
        var low = 0;
        var high = _strips.Length - 1;
        while (low < high)
        {
            var mid = (low + high) / 2;
            // Finds the first strip whose top is at or above the level, which relies on the strips
            // being sorted and contiguous.
            if (_strips[mid].High < levelMm)
                low = mid + 1;
            else
                high = mid;
        }

        return low;
    }

    /// <summary>
    /// Width is linear in level, w(y) = wc + s(y − yc), so the integral of (y − yc)w from the cut
    /// to the strip top is wc/2(h² − f²) + s/3(h³ − f³) in centroid-relative levels. For a 200 mm
    /// wide strip from the centroid to 250 mm above it: 100 × 62500 = 6.25e6 mm³.
    /// </summary>
    private double FirstMomentWithin(WebWidthStrip strip, double fromMm)
    {
        var height = strip.High - strip.Low;
        // A zero-height strip gets slope zero instead of a division by zero.
        var slope = height > 0 ? (strip.WidthAtHigh - strip.WidthAtLow) / height : 0;
        var widthAtCentroid = strip.WidthAtLow + slope * (CentroidLevelMm - strip.Low);
        var fromRelative = fromMm - CentroidLevelMm;
        var highRelative = strip.High - CentroidLevelMm;
        return widthAtCentroid / 2 * (highRelative * highRelative - fromRelative * fromRelative)
            + slope / 3 * (highRelative * highRelative * highRelative - fromRelative * fromRelative * fromRelative);
    }
}
