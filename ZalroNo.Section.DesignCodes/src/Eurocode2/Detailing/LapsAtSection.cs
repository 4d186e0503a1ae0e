/*
 * Checks lapped reinforcement bars in a concrete section against detailing limits for lap gaps,
 * transverse steel and layered lap shares. Each public method first builds a lookup from bar id to
 * a small record holding the bar's centre, diameter and area in millimetres. It then pairs those
 * bars with the lap assignments from SectionLaps. All methods are static and share no state, so
 * they can be called in any order.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing
{
    using ZalroNo.Section.Analysis;
    using ZalroNo.Section.DomainObjects.Geometry;

    public static class LapsAtSection
    {
        private const double SeveralLayersShare = 0.5;
        /// <summary>
        /// The gap ceiling is the smaller of this factor times the smaller bar diameter and the
        /// fixed 50 mm cap.
        /// </summary>
        private const double LappedGapDiameterFactor = 4;
        private const double LappedGapCeiling_mm = 50;
        private const double TransverseSteelDiameter_mm = 20;
        private const double TransverseSteelShare = 0.25;
        private const double LinksOrUBarsShare = 0.5;
        private const double AdjacentLapsDiameterFactor = 10;
        /// <summary>
        /// Tolerances let values that sit exactly on a limit, but carry rounding error, be treated
        /// as on the limit.
        /// </summary>
        private const double DiameterTolerance_mm = 1e-6;
        private const double ShareTolerance = 1e-9;

        public static IReadOnlyList<LapGapOverLimit> GapsOverLimit(ConcreteSection section, SectionLaps laps)
        {
            var barsById = BarsById(section);
            var overLimit = new List<LapGapOverLimit>();

            foreach (var (first, second) in laps.Pairs)
            {
                // A pair that names a bar id the section does not contain is skipped without any
                // report.
                if (!barsById.TryGetValue(first, out var firstBar) || !barsById.TryGetValue(second, out var secondBar))
                    continue;

                // The clear gap is the centre distance minus half of each diameter. For example,
                // Φ16 and Φ12 with centres 60 mm apart give 60 − 14 = 46 mm, against a ceiling of
                // min(48, 50) = 48, so the pair is not reported.
                var gap_mm = CentreDistance(firstBar, secondBar) - (firstBar.Phi + secondBar.Phi) / 2;
                var ceiling_mm = Math.Min(
                    LappedGapDiameterFactor * Math.Min(firstBar.Phi, secondBar.Phi),
                    LappedGapCeiling_mm);

                // The comparison is strict, so a gap equal to the ceiling passes.
                if (gap_mm > ceiling_mm)
                    overLimit.Add(new LapGapOverLimit(
                        firstBar.X, firstBar.Y, secondBar.X, secondBar.Y,
                        gap_mm, ceiling_mm));
            }

            return overLimit;
        }

        public static TransverseSteelAtLaps? TransverseSteel(ConcreteSection section, SectionLaps laps)
        {
            var bars = BarsById(section).Values
                .Select(bar => (Bar: bar, Lap: laps.LapOf(bar.Id)))
                .ToList();

            var lapped = bars.Where(b => b.Lap is not null).ToList();

            // With no lapped bars there is nothing to report, so the result is null.
            if (lapped.Count is 0)
                return null;

            var lapLines = lapped.GroupBy(b => b.Lap!.Value).ToList();
            // Each lap line counts only its largest bar area, and unlapped bars are added in full.
            // For example, a lap of 201 and 314 mm² bars plus two unlapped 314 mm² bars gives 314
            // / 942 ≈ 0.33.
            var lapsInSeveralLayers = lapLines.Sum(line => line.Max(b => b.Bar.Area_mm2));
            var totalLapped = lapsInSeveralLayers +
                bars.Where(b => b.Lap is null).Sum(b => b.Bar.Area_mm2);

            var share = lapsInSeveralLayers / totalLapped;
            var biggest = lapped.MaxBy(b => b.Bar.Phi).Bar;

            // The result is null unless the largest lapped diameter reaches 20 mm and the share
            // reaches 0.25.
            if (biggest.Phi < TransverseSteelDiameter_mm - DiameterTolerance_mm ||
                share < TransverseSteelShare - ShareTolerance)
                return null;

            // This is the closest centre distance between bars in different lap lines. It is
            // infinity when there is only one lap line, so no adjacency is then reported.
            var nearest_mm = lapped.SelectMany(a =>
                lapped.Where(b => b.Lap != a.Lap).Select(b => CentreDistance(a.Bar, b.Bar))
            ).DefaultIfEmpty(double.PositiveInfinity).Min();

            var ceiling_mm = AdjacentLapsDiameterFactor * biggest.Phi;

            // Adjacency needs a share strictly above 0.5 and a nearest distance within 10Φ; for
            // Φ20 that limit is 200 mm.
            var adjacency = share > LinksOrUBarsShare + ShareTolerance && nearest_mm <= ceiling_mm
                ? new AdjacentLapsWithinTenDiameters(nearest_mm, ceiling_mm)
                : null;

            return new TransverseSteelAtLaps(share, biggest.Phi, biggest.Area_mm2, adjacency);
        }

        public static IReadOnlyList<LayeredLapShareOverLimit> LayeredSharesOverLimit(ConcreteSection section, SectionLaps laps)
        {
            var centroid_mm = section.GeometricCentroid.Y.Millimeters;
            var bars = BarsById(section).Values;

            var overLimit = new List<LayeredLapShareOverLimit>();

            foreach (var face in new[] { LappedFace.Bottom, LappedFace.Top })
            {
                double depthBelow(double y_mm) => face is LappedFace.TopFace ? -y_mm : y_mm;

                // Only bars more than 1 mm past the centroid, as measured by depthBelow, count as
                // being on this face.
                var onFace = bars
                    .Where(bar => depthBelow(bar.Y) < depthBelow(centroid_mm) - 1)
                    .Select(bar => (Bar: bar, Lap: laps.LapOf(bar.Id)))
                    .ToList();

                // Each lap line is reduced to its largest-area bar, with ties going to the smaller
                // depthBelow. These are merged with the unlapped bars, grouped into rows by Y, and
                // ordered outward-first by depthBelow.
                var lines = BarSpacingEvaluator.IntoRows(onFace
                        .Where(b => b.Lap is not null)
                        .GroupBy(b => b.Lap!.Value)
                        .Select(line => (Bar: line
                            .Select(b => b.Bar)
                            .OrderByDescending(bar => bar.Area_mm2)
                            .ThenBy(bar => depthBelow(bar.Y))
                            .First(), Lap: true))
                        .Concat(onFace.Where(b => b.Lap is null).Select(b => (Bar: b.Bar, Lap: false))),
                        line => line.Bar.Y)
                    .OrderBy(row => depthBelow(row.First().Bar.Y))
                    .ToList();

                // The first row is always kept. Later rows are kept only while each has at least
                // three entries, stopping at the first row with fewer.
                var outerRows = lines.Take(1)
                    .Concat(lines.Skip(1).TakeWhile(row => row.Count() >= 3))
                    .ToList();

                var lapLines = outerRows.Count(row => row.Any(line => line.Lap));

                if (lapLines < 2)
                    continue;

                var allBars = outerRows.SelectMany(row => row).ToList();
                // For example, two rows each holding one lap representative and two unlapped bars,
                // all 314 mm², give 628 / 1884 ≈ 0.33, which is not reported.
                var share = allBars.Where(line => line.Lap).Sum(line => line.Bar.Area_mm2)
                    / allBars.Sum(line => line.Bar.Area_mm2);

                if (share > SeveralLayersShare + ShareTolerance)
                    overLimit.Add(new LayeredLapShareOverLimit(face, share, lapLines, SeveralLayersShare));
            }

            return overLimit;
        }

        /// <summary>
        /// Only BarGeom entries are kept, and ToDictionary throws if two of them share a BarId.
        /// </summary>
        private static Dictionary<Guid, LappableBar> BarsById(ConcreteSection section) =>
            section.LumpedReinforcementGeometries
                .Where(b => b.Geom is BarGeom)
                .Select(b => new LappableBar(
                    ((BarGeom)b.Geom).BarId,
                    b.Centroid.X.Millimeters, b.Centroid.Y.Millimeters,
                    b.Diameter.Millimeters, b.Area.SquareMillimeters))
                .ToDictionary(b => b.Id);

        private static double CentreDistance(LappableBar a, LappableBar b) =>
            Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));

        private readonly record struct LappableBar(Guid Id, double X, double Y, double Phi, double Area_mm2);
    }
}
