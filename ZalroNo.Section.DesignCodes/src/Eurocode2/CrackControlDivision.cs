using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2
{
    /// <summary>
    /// The Eurocode 2 §7.3.2 crack-control division of a section's gross outline into horizontal bands of constant
    /// solid width: the narrowest width is the web, every wider band is a flange. Each band's share of a tension zone
    /// is then reported under its own k_c form.
    /// </summary>
    public sealed class CrackControlDivision
    {
        /// <summary>
        /// Geometric coincidence tolerance in metres. It is used for level gaps, zero widths and
        /// axis-aligned edge tests.
        /// </summary>
        private const double ToleranceM = 1e-9;
        /// <summary>
        /// Widths within 1 mm count as equal. For example, 0.3000 m and 0.3008 m merge into one
        /// band, and neither is a flange relative to the other.
        /// </summary>
        private const double WidthToleranceM = 1e-3;

        private readonly IReadOnlyList<Point> reinforcementCentroids;

        private readonly ImmutableArray<Band> bands;

        /// <summary>
        /// Only created by Of, which guarantees at least two bands with at least one flange.
        /// </summary>
        private CrackControlDivision(IReadOnlyList<Point> reinforcementCentroids, ImmutableArray<Band> bands)
        {
            this.reinforcementCentroids = reinforcementCentroids;
            this.bands = bands;
        }

        /// <summary>
        /// The section's bands, bottom to top, each marked as a flange when it is wider than the narrowest band.
        /// </summary>
        public ImmutableArray<CrackControlBand> Bands =>
            [.. bands.Select(band => new CrackControlBand(
                Length.FromMeters(band.LowerM),
                Length.FromMeters(band.UpperM),
                Length.FromMeters(band.WidthM),
                band.IsFlange))];

        /// <summary>
        /// The tension-zone area of <paramref name="frame"/> clipped to each band, in band order: a flange part with its
        /// lever ratio about the neutral axis and the band's width, a web part with the band's height. Bands holding no
        /// tension-zone area are skipped. Empty when <paramref name="frame"/> has no neutral axis, its tension zone is
        /// wholly tensile, or the distance from the neutral axis to the tension face is not positive.
        /// </summary>
        public ImmutableArray<CrackControlPart> PartsInTension(TensileZoneFrame frame)
        {
            if (frame.Na is not { } na || frame.Partition.IsWhollyTensile)
            {
                return [];
            }

            // Distance from the neutral axis to the tension face. Zero or negative means no
            // tension depth to scale a lever ratio by.
            var lever = frame.H - frame.X;
            if (lever <= Length.Zero)
            {
                return [];
            }

            // Neutral-axis position in the axis's local frame. LeverRatio measures piece centroids
            // against it in that same frame.
            var naLocalY_m = na.TensionFace.At(lever).Meters;

            var pieces = frame.TensileZone();
            var builder = ImmutableArray.CreateBuilder<CrackControlPart>();
            foreach (var band in bands)
            {
                // The angle is zero because bands are horizontal slices in the section's own axes,
                // not the neutral axis's.
                var bandPieces = pieces.SelectMany(piece => piece.ClipToBand(
                    Angle.Zero,
                    Length.FromMeters(band.LowerM),
                    Length.FromMeters(band.UpperM),
                    reinforcementCentroids)).ToList();
                var area = TensileZoneGeometry.AreaOf(bandPieces);
                // Skipping empty bands also keeps LeverRatio from dividing by a zero area.
                if (area <= Area.Zero)
                {
                    continue;
                }

                // A flange part carries the band width, while a web part carries the band height.
                builder.Add(band.IsFlange
                    ? new(area, new CrackControlKcForm.Flange(LeverRatio(bandPieces, naLocalY_m, lever, na.Theta)),
                          Length.FromMeters(band.WidthM))
                    : new(area, new CrackControlKcForm.Web(), Length.FromMeters(band.UpperM - band.LowerM)));
            }

            return builder.ToImmutable();
        }

        private static double LeverRatio(
            IReadOnlyList<CPGeom> pieces,
            double naLocalY_m,
            Length lever,
            Angle theta)
        {
            var area = pieces.Sum(piece => piece.Area.SquareMeters);
            var weighted = pieces.Sum(piece => piece.Centroid.ToLocal(theta).Y.Meters * piece.Area.SquareMeters);
            // Centroid offset from the neutral axis over the lever. For example, a centroid 0.15 m
            // from the axis with a 0.6 m lever gives 0.25.
            return Math.Abs(weighted / area - naLocalY_m) / lever.Meters;
        }

        /// <summary>
        /// One of the section's bands: a span of constant width, with <see cref="IsFlange"/> whether it is wider than
        /// the web.
        /// </summary>
        private readonly record struct Band(double LowerM, double UpperM, double WidthM, bool IsFlange);

        /// <summary>
        /// A contiguous run of the gross outline whose solid width is constant.
        /// </summary>
        private readonly record struct WidthBand(double LowerM, double UpperM, double WidthM);

        /// <summary>
        /// Divides the section's single gross outline into bands of constant solid width, bottom to top, and marks as a
        /// flange every band wider than the narrowest. Null when the section has other than one concrete geometry, any
        /// silhouette loop has an edge that is not axis-aligned, there are fewer than two bands, or none is a flange.
        /// </summary>
        public static CrackControlDivision Of(ConcreteSection section)
        {
            // Bands are read from one gross outline, so zero or several geometries give no
            // division.
            if (section.ConcreteGeometries.Count != 1)
            {
                return null;
            }

            var gross = section.ConcreteGeometries[0];
            var origin = section.ReinforcementCentroids;

            var loops = gross.SilhouetteLoops(origin);
            // With only horizontal and vertical edges, width is constant between consecutive
            // vertex heights. A sloped edge would break the mid-slice width reading.
            if (loops.Any(loop => !IsAxisAligned(loop)))
            {
                return null;
            }

            var widthBands = WidthBands(gross, origin, loops);
            // One band has nothing narrower to be a flange against.
            if (widthBands.Count < 2)
            {
                return null;
            }

            var minWidthM = widthBands.Min(band => band.WidthM);
            var bandsBuilder = widthBands.Select(band => new Band
            {
                LowerM = band.LowerM,
                UpperM = band.UpperM,
                WidthM = band.WidthM,
                IsFlange = band.WidthM - minWidthM > WidthToleranceM,
            }).ToImmutableArray();

            // A uniform-width outline, such as a plain rectangle, has no flange and so no
            // division.
            return bandsBuilder.Any(band => band.IsFlange) ? new(origin, bandsBuilder) : null;
        }

        /// <summary>
        /// Cuts the outline at every vertex height, measures the solid width at the middle of each slice and merges
        /// adjacent slices of equal width into one run. Slices of no height or no solid width are skipped.
        /// </summary>
        private static List<WidthBand> WidthBands(CPGeom concrete, IReadOnlyList<Point> centroids, List<List<Point>> loops)
        {
            // Duplicate heights are kept. The zero-height slices they produce are skipped below.
            var levels = loops
                .SelectMany(loop => loop)
                .Select(p => p.Y.Meters)
                .OrderBy(y => y)
                .ToList();

            var widthBands = new List<WidthBand>();
            for (var i = 0; i < levels.Count - 1; i++)
            {
                var lowerM = levels[i];
                var upperM = levels[i + 1];
                if (upperM - lowerM <= ToleranceM)
                {
                    continue;
                }

                // Width sampled at mid-slice. Axis-aligned edges make it hold for the whole slice.
                var widthM = concrete.WebWidthAt(Length.FromMeters((lowerM + upperM) / 2), centroids).Meters;
                // A slice with no solid width, such as a gap, is dropped. The next slice then
                // starts a new band because it no longer touches the last one.
                if (widthM <= ToleranceM)
                {
                    continue;
                }

                if (widthBands.Count > 0
                    && Math.Abs(widthBands[^1].UpperM - lowerM) <= ToleranceM
                    && Math.Abs(widthBands[^1].WidthM - widthM) <= WidthToleranceM)
                {
                    // The run keeps its first slice's width. Later slices are compared against
                    // that width, so small differences do not accumulate.
                    widthBands[^1] = widthBands[^1] with { UpperM = upperM };
                    continue;
                }

                widthBands.Add(new WidthBand(lowerM, upperM, widthM));
            }

            return widthBands;
        }

        private static bool IsAxisAligned(List<Point> ring)
        {
            for (var i = 0; i < ring.Count; i++)
            {
                var from = ring[i];
                // Wraps to the first point so the closing edge is also checked.
                var to = ring[(i + 1) % ring.Count];
                if (Math.Abs(from.X.Meters - to.X.Meters) > ToleranceM
                    && Math.Abs(from.Y.Meters - to.Y.Meters) > ToleranceM)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
