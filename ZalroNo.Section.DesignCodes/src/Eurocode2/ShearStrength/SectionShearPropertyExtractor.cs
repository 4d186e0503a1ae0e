using ZalroNo.Section.Analysis;
using ZalroNo.Section.Analysis.Diagnostics;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Section;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

internal static class SectionShearPropertyExtractor
{
    /// <summary>
    /// Tolerance in metres for the tier merge: a piece joins the last tier only if it reaches more
    /// than this far below the tier's top, so pieces that merely touch stay in separate tiers.
    /// </summary>
    private const double SideBySideOverlap_m = 1e-9;

    public static SectionShearGeometry ExtractGeometry(ConcreteSection section, ShearCalculationOptions options)
    {
        AnalysisWorkScope.CountShearGeometryExtraction();
        return options.ShearAxis == ShearAxis.Vx
            ? ExtractForVx(section, options)
            : ExtractForVy(section, options);
    }

    // Bending about x-x makes Vy the shear; the web width is scanned across y.
    private static SectionShearGeometry ExtractForVy(ConcreteSection section, ShearCalculationOptions options)
    {
        // An override partition replaces the computed one, and the scan band is then built from
        // it.
        var partition = options.TensilePartitionOverride
                        ?? EffectiveDepthCalculator.CalculateShearTensilePartition(section, ShearAxis.Vy);
        var band = ScanBand(section, ShearAxis.Vy, partition);
        var (width, sumDuctDiameter, ductConfig, levelV) = ExtractReducedWeb(section, ShearAxis.Vy, band);

        var grossArea = SectionAxialStress.GrossConcreteArea(section);
        var (momentOfInertia, firstMomentOfArea, centroidY)
            = CalculateGrossSectionProperties(section);
        // The level profile is centred on the gross centroid, so its origin matches the first
        // moment of area.
        var levelProfile = ShearLevelProfile.Of(ShearAxis.Vy, GrossConcreteGeometriesForShear(section),
            section.ReinforcementCentroids, new Point(GrossCentroidX(section), centroidY));

        return new SectionShearGeometry(width, partition, grossArea, momentOfInertia, firstMomentOfArea,
            sumDuctDiameter, ductConfig, levelV, band, ShearAxis.Vy, levelProfile);
    }

    // Bending about y-y makes Vx the shear: the web is scanned along x, and the gross properties are
    // taken about the centroid's x.
    private static SectionShearGeometry ExtractForVx(ConcreteSection section, ShearCalculationOptions options)
    {
        var partition = options.TensilePartitionOverride
                        ?? EffectiveDepthCalculator.CalculateShearTensilePartition(section, ShearAxis.Vx);
        var band = ScanBand(section, ShearAxis.Vx, partition);
        var (bw, sumDuctDiameter, ductConfig, levelV) = ExtractReducedWeb(section, ShearAxis.Vx, band);

        var grossArea = SectionAxialStress.GrossConcreteArea(section);
        var (momentOfInertia, firstMomentOfArea, centroidX) = CalculateGrossSectionPropertiesAboutY(section);
        var levelProfile = ShearLevelProfile.Of(ShearAxis.Vx, GrossConcreteGeometriesForShear(section),
            section.ReinforcementCentroids, new Point(centroidX, GrossCentroidY(section)));

        return new SectionShearGeometry(bw, partition, grossArea, momentOfInertia, firstMomentOfArea,
            sumDuctDiameter, ductConfig, levelV, band, ShearAxis.Vx, levelProfile);
    }

    /// <summary>The range the concrete's vertices span along this axis, handed to the partition for its scan band.</summary>
    private static ShearWebScanBand ScanBand(ConcreteSection section, ShearAxis axis, ShearTensilePartition partition)
    {
        var coordinates = section.ConcreteGeometries
            .SelectMany(geometry => geometry.Points)
            .Select(point => axis == ShearAxis.Vx ? point.X.Meters : point.Y.Meters)
            .ToList();

        var bottom = coordinates.Min();
        var top = coordinates.Max();

        // The band spans the assembly's concrete polygons even when a prestressed section has an
        // operative gross geometry. An empty point list makes Min throw.
        return partition.WebScanBand(bottom.Meters(), top.Meters());
    }

    /// <summary>Rebinds a cached geometry onto another tensile partition: the scan band is rebuilt and the
    /// web is scanned afresh over it, while the gross properties and the level profile carry over.</summary>
    internal static SectionShearGeometry RescanWeb(SectionShearGeometry geometry, ConcreteSection section,
        ShearTensilePartition partition)
    {
        var band = ScanBand(section, geometry.Axis, partition);
        var (bw, sumDuctDiameter, ductConfig, levelV) = ExtractReducedWeb(section, geometry.Axis, band);
        // The record is copied with only the web-dependent members replaced; gross area, moments
        // of area and the level profile are reused unchanged.
        return geometry with
        {
            b_w = bw,
            Partition = partition,
            SumDuctDiameter = sumDuctDiameter,
            DuctConfig = ductConfig,
            GoverningWebLevel = levelV,
            Band = band,
        };
    }

    private static (Length Width, double GoverningY) ExtractWebWidth(ConcreteSection section, ShearWebScanBand band)
    {
        return SideBySide(WebWidthGeometries(section))
            .Select(pieces => GetEffectiveWebWidthForShear(pieces, section, band))
            .MinBy(r => r.Width.Meters);
    }

    /// <summary>
    /// Scans the whole height with no band, taking the smallest width over all side-by-side tiers.
    /// </summary>
    internal static Length NarrowestWidthOverTheHeight(ConcreteSection section) =>
        SideBySide(WebWidthGeometries(section))
            .Select(pieces => CPGeom.ThinnestWebWidth(pieces, section.ReinforcementCentroids))
            .MinBy(width => width.Meters);

    // A prestressed section's concrete is read off its operative gross geometry when it has one,
    // otherwise the assembly's polygons are used.
    private static IReadOnlyList<CPGeom> WebWidthGeometries(ConcreteSection section)
    {
        var geometries = section is PrestressedSection { GrossConcreteGeometry: { } operative }
            ? operative.Geometries.Where(g => g.Material is Concrete).ToList()
            : (IReadOnlyList<CPGeom>)section.ConcreteGeometries;
        if (geometries.Count == 0)
            throw new InvalidOperationException("No concrete geometries found in section");
        return geometries;
    }

    /// <summary>Side-by-side pieces are vertical tiers whose Y-extents overlap; union those tiers.</summary>
    private static IEnumerable<IReadOnlyList<CPGeom>> SideBySide(
        IReadOnlyList<CPGeom> concrete)
    {
        var tiers = new List<(double MinY, double MaxY, List<CPGeom> Pieces)>();
        // Sorting by MinY lets one pass merge tiers, because each piece only has to be compared
        // with the last tier. The tier top grows with Math.Max, so a tall piece keeps later
        // overlapping pieces in the same tier.
        foreach (var geom in concrete.OrderBy(g => g.Polygon.EnvelopeInternal.MinY))
        {
            var env = geom.Polygon.EnvelopeInternal;
            if (tiers.Count > 0 && env.MinY < tiers[^1].MaxY - SideBySideOverlap_m)
            {
                var last = tiers[^1];
                last.Pieces.Add(geom);
                tiers[^1] = (last.MinY, Math.Max(last.MaxY, env.MaxY), last.Pieces);
            }
            else
            {
                tiers.Add((env.MinY, env.MaxY, [geom]));
            }
        }

        // Tiers come out in order of their earliest piece in the input, so they follow the input
        // order rather than height.
        return tiers
            .OrderBy(tier => tier.Pieces.Min(piece => IndexOfPiece(concrete, piece)))
            .Select(tier => tier.Pieces);
    }

    /// <summary>
    /// EC2 shear §6.2.3: b_w = min over the concrete pieces in the web band.
    /// </summary>
    private static (Length Width, double GoverningY) GetEffectiveWebWidthForShear(
        IReadOnlyList<CPGeom> sideBySide,
        ConcreteSection section,
        ShearWebScanBand band)
    {
        // The tier's full vertical extent, smallest MinY to largest MaxY, is handed to the band to
        // clip.
        var pieceTop = sideBySide.Min(g => g.Polygon.EnvelopeInternal.MinY);
        var pieceBottom = sideBySide.Max(g => g.Polygon.EnvelopeInternal.MaxY);
        var (bandLower, bandUpper) = band.Over(pieceTop, pieceBottom);

        var (width, governingY) = CPGeom.NarrowestWebWidth(sideBySide, bandLower, bandUpper,
            section.ReinforcementCentroids);
        return (width, governingY.Meters);
    }

    /// <summary>
    /// EC2 §6.2.3: the web b_w in the scan band and the level it governs at. For a prestressed section with
    /// ducts, the duct levels and the midpoints between each pair (clamped to the concrete's band) are
    /// scanned, and the level where the concrete width less k*Σφ of the ducts there is smallest governs;
    /// the concrete width at that level, the summed duct diameters there, the duct configuration and
    /// the level are returned.
    /// Throws <see cref="InvalidOperationException"/> if the band holds no concrete.
    /// </summary>
    private static (Length Width, Length SumDuctDiameter, DuctConfig? DuctConfig, Length GoverningWebLevel)
        ExtractReducedWeb(ConcreteSection section, ShearAxis axis, ShearWebScanBand band)
    {
        var (bw, governingY) = axis == ShearAxis.Vx ? ExtractWebHeightForVx(section, band) : ExtractWebWidth(section, band);
        // A non-finite width means no slice of the band held concrete.
        if (!double.IsFinite(bw.Meters))
            throw new InvalidOperationException(
                $"No concrete in the §6.2.3(3) b_w band for {axis}: the compression chord at " +
                $"{band.Chord.Millimeters:F1} mm leaves no slice to scan.");

        // Sections without ducts return a zero duct sum, no configuration and the level from the
        // plain scan.
        if (section is not PrestressedSection { DuctConfig: { } ductConfig })
            return (bw, Length.Zero, null, governingY.Meters());

        var concreteGeoms = GrossConcreteGeometriesForShear(section);

        var phi_m = ductConfig.DuctDiameter.Meters;
        Func<(Length x, Length y), double> radialOffset = axis == ShearAxis.Vx
            ? p => p.x.Meters
            : p => p.y.Meters;
        var reinforcementCentroids = section.ReinforcementCentroids;
        Func<double, double> concreteWidthAt = axis == ShearAxis.Vx
            ? s => concreteGeoms.Sum(g => g.WebHeightAt(s.Meters(), reinforcementCentroids).Meters)
            : s => concreteGeoms.Sum(g => g.WebWidthAt(s.Meters(), reinforcementCentroids).Meters);
        // Scan heights are every duct level plus the midpoint of every pair, so n ducts give n +
        // n(n-1)/2 heights; 3 ducts give 6.
        var levels = ductConfig.Positions.Select(radialOffset).ToList();
        var scanHeights = new List<double>(levels);
        for (var i = 0; i < levels.Count; i++)
            for (var j = i + 1; j < levels.Count; j++)
                scanHeights.Add((levels[i] + levels[j]) / 2);

        var concreteBoxes = concreteGeoms.Select(g => g.Polygon.EnvelopeInternal).ToList();
        var (bandLower, bandUpper) = axis == ShearAxis.Vx
            ? band.Over(concreteBoxes.Min(e => e.MinX), concreteBoxes.Max(e => e.MaxX))
            : band.Over(concreteBoxes.Min(e => e.MinY), concreteBoxes.Max(e => e.MaxY));
        // Levels and midpoints outside the band are pulled onto its nearest edge, so they are
        // still checked there and never outside the band.
        scanHeights = [.. scanHeights.Select(s => Math.Clamp(s, bandLower.Meters, bandUpper.Meters))];
        // Starts from the unreduced web at its scan-governing level, so a duct level has to beat
        // that before it governs.
        var widthAtGoverningLevel = bw.Meters;
        var sumDuctDiameter_m = 0.0;
        var bwReducedMin = bw.Meters;
        var governingLevel = governingY;

        foreach (var scanHeight in scanHeights)
        {
            var width = concreteWidthAt(scanHeight);
            // A zero width means the height misses the concrete, so no reduction is scored there.
            if (width <= 0)
                continue;

            // A duct counts at a height when its level lies within half a diameter of it. With φ =
            // 0.08 m and ducts at 0.50 and 0.55 m, the midpoint 0.525 is 0.025 from both, so two
            // ducts count and the sum is 0.16 m.
            var ducts = levels.Count(level => Math.Abs(level - scanHeight) < phi_m / 2);
            if (ducts is 0)
                continue;

            var sum = ducts * phi_m;
            // A null k is taken as 0, so that level is compared on its bare concrete width.
            var kTh = DuctWebReduction.EffectiveK(ductConfig, width.Meters()).GetValueOrDefault();
            var bwReduced = width - kTh * sum;
            // Strict comparison keeps the first minimal height in scan order. If no level drops
            // below the unreduced bw, the scan result stands with a zero duct sum, but the duct
            // configuration is still returned.
            if (bwReduced < bwReducedMin)
            {
                bwReducedMin = bwReduced;
                widthAtGoverningLevel = width;
                sumDuctDiameter_m = sum;
                governingLevel = scanHeight;
            }
        }

        return (
            Width: widthAtGoverningLevel.Meters(),
            SumDuctDiameter: sumDuctDiameter_m.Meters(),
            DuctConfig: ductConfig,
            GoverningWebLevel: governingLevel.Meters());
    }

    /// <summary>The polygons the shear domain is read off, in §6.2.3 b_w/section-property terms: the
    /// operative gross concrete when a prestressed section has it, else the assembly's polygons.</summary>
    private static IReadOnlyList<CPGeom> GrossConcreteGeometriesForShear(ConcreteSection section) =>
        section is PrestressedSection { GrossConcreteGeometry: { } gross }
            ? gross.Geometries.Where(g => g.Material is Concrete).ToList()
            : section.ConcreteGeometries;

    /// <summary>
    /// Gross-section properties for §6.2.3(2), bending about x-x (Vy): the operative gross geometry (GrossConcreteGeometry),
    /// or the construction polygons when there is none.
    /// </summary>
    private static (AreaMomentOfInertia MomentOfInertia, Volume FirstMomentOfArea, Length CentroidY)
        CalculateGrossSectionProperties(ConcreteSection section)
    {
        // I_xx comes from the section's geometric properties in both branches. Only the first
        // moment and the centroid follow the operative gross polygons.
        if (section is PrestressedSection { GrossConcreteGeometry: { } operativeShear })
        {
            var geometries = operativeShear.Geometries;
            var centroidY = GrossCentroidY(section).Meters;
            return (section.GeometricProps.I_xx, CalculateFirstMomentOfAreaForGeometries(geometries, centroidY),
                centroidY.Meters());
        }

        return (section.GeometricProps.I_xx,
            CalculateFirstMomentOfAreaForGeometries(section.ConcreteGeometries, section.ElasticCentroid.Y.Meters),
            section.ElasticCentroid.Y);
    }

    /// <summary>Gross-section properties for bending about y-y (Vx): the operative gross geometry (GrossConcreteGeometry),
    /// or the construction polygons when there is none.</summary>
    private static (AreaMomentOfInertia MomentOfInertia, Volume FirstMomentOfArea, Length CentroidX)
        CalculateGrossSectionPropertiesAboutY(ConcreteSection section)
    {
        IReadOnlyCollection<CPGeom> geometries = section is PrestressedSection
            { GrossConcreteGeometry: { } operativeShear }
            ? operativeShear.Geometries
            : section.ConcreteGeometries;

        var centroidX = GrossCentroidX(section);
        // For Vx the first moment is taken of the area right of the centroid x, the counterpart of
        // the area above the centroid for Vy.
        var firstMomentRight = geometries.Sum(g => g.FirstMomentOfAreaRightOf(centroidX).CubicMeters)
            .CubicMeters();
        return (section.GeometricProps.I_yy, firstMomentRight, centroidX);
    }

    /// <summary>
    /// X of the gross concrete for bending about y-y: area-weighted over the operative gross polygons,
    /// or the assembly's elastic centroid when there is none.
    /// </summary>
    private static Length GrossCentroidX(ConcreteSection section)
    {
        if (section is not PrestressedSection { GrossConcreteGeometry: { } operative })
            return section.ElasticCentroid.X;
        // Area-weighted mean of the polygon centroids, e.g. 0.2 m² at x = 0.1 m and 0.1 m² at x =
        // 0.4 m give 0.08 / 0.3 ≈ 0.267 m.
        return (operative.Geometries.Sum(g => g.Area.SquareMeters * g.Centroid.X.Meters)
            / operative.Geometries.Sum(g => g.Area.SquareMeters)).Meters();
    }

    /// <summary>
    /// Y of the gross concrete for bending about x-x: area-weighted over the operative gross polygons,
    /// or the assembly's elastic centroid when there is none.
    /// </summary>
    internal static Length GrossCentroidY(ConcreteSection section)
    {
        if (section is not PrestressedSection { GrossConcreteGeometry: { } operative })
            return section.ElasticCentroid.Y;
        return (operative.Geometries.Sum(g => g.Area.SquareMeters * g.Centroid.Y.Meters)
            / operative.Geometries.Sum(g => g.Area.SquareMeters)).Meters();
    }

    /// <summary>
    /// Area first moment of the supplied geometries about a gross-section centroid height.
    /// </summary>
    private static Volume CalculateFirstMomentOfAreaForGeometries(IEnumerable<CPGeom> geometries, double centroidY)
    {
        var firstMomentOfArea = geometries.Sum(g => g.FirstMomentOfAreaAbove(centroidY.Meters()).CubicMeters);
        return firstMomentOfArea.CubicMeters();
    }

    /// <summary>
    /// Vx: the web b_w is the narrowest web height of the gross concrete polygons over the scan band,
    /// with the level it occurs at.
    /// </summary>
    private static (Length Height, double GoverningY) ExtractWebHeightForVx(ConcreteSection section,
        ShearWebScanBand band)
    {
        var geometries = GrossConcreteGeometriesForShear(section);
        if (geometries.Count == 0)
            throw new InvalidOperationException("No concrete geometries found in section");

        var reinforcementCentroids = section.ReinforcementCentroids;
        var (height, governingY) = geometries
            .Select(g =>
            {
                var env = g.Polygon.EnvelopeInternal;
                // The band is clipped to each polygon's own x extent. The result is the minimum
                // over single polygons, whereas the duct scan sums the widths of all polygons at a
                // level.
                var (bandLower, bandUpper) = band.Over(env.MinX, env.MaxX);
                return g.NarrowestWebHeight(bandLower, bandUpper, reinforcementCentroids);
            })
            .MinBy(r => r.Thinnest.Meters);
        return (height, governingY.Meters);
    }

    internal static int IndexOfPiece(IReadOnlyList<CPGeom> all, CPGeom piece) =>
        Enumerable.Range(0, all.Count).First(i => ReferenceEquals(all[i], piece));
}
