/*
 * Finds, for each requested section, the lowest ratio of redistributed to elastic moment at
 * elastic moment peaks, over every ULS and accidental combination, with envelopes replaced by
 * their member combinations. Each combination is run twice through the same peak search: once with
 * negated Mmin for the upper edge and once with Mmax for the lower edge. Peaks at support lines
 * are found first, and the sections they cover are then excluded from the search for local peaks
 * along the ordered sections. All results go into one shared dictionary that keeps the minimum per
 * edge, and an entry can hold null where no reduction was found.
 */
using BeamEC2.Core;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Utilities;
using UnitsNet;

namespace BeamEC2.Model.Model.Results;

/// <summary>
/// One moment redistribution ratio, evaluated at a requested section.
/// </summary>
/// <param name="UpperEdge">
/// Lowest ratio of redistributed to elastic peak moment at the upper edge of the section.
/// </param>
/// <param name="LowerEdge">
/// Lowest ratio of redistributed to elastic peak moment at the lower edge of the section.
/// </param>
public readonly record struct MomentRedistributionRatio(double? UpperEdge, double? LowerEdge);

/// <summary>
/// Calculates section specific moment redistribution ratios from existing elastic and redistributed sectional results.
/// </summary>
public static class MomentRedistributionRatios {
    /// <summary>
    /// Relative tolerance used both to compare moments and to treat a redistributed moment at 1 −
    /// 1e-9 of the elastic one or above as unchanged.
    /// </summary>
    private const double UnchangedTolerance = 1e-9;
    private const double PeakTolerance = 1e-9;
    /// <summary>
    /// A section within 0.01 mm of a support centre counts as lying on the support line.
    /// </summary>
    private const double SupportLineToleranceMillimeters = 0.01;
    private const int RatioDecimals = 9;

    /// <summary>
    /// Calculates the section-specific ratios at the requested sections.
    /// </summary>
    /// <remarks>
    /// Sections at a support centre line that apply to both sides count for either side of the support.
    /// </remarks>
    public static IReadOnlyDictionary<XKey, MomentRedistributionRatio> AtReducedSections(
        BeamModel beam,
        IReadOnlyCollection<XKey> coordinates,
        BeamModelResults elasticResults,
        BeamModelResults redistributedResults) {

        var ratios = new Dictionary<XKey, MomentRedistributionRatio>();
        var elastic = elasticResults.WithoutSupportWidthReduction();
        var redistributed = redistributedResults.WithoutSupportWidthReduction();
        var ordered = coordinates.OrderBy(x => x).ToList();
        var supports = beam.Supports.ToList();
        // DistinctBy on Id makes sure a combination that is listed directly and also inside an
        // envelope is processed only once.
        var combinations = beam.UlsCombinations.Concat(beam.AccCombinations)
            .SelectMany(UncoveredMembers)
            .DistinctBy(combination => combination.Id)
            .ToList();

        foreach (var combination in combinations) {
            // Mmin is negated so that hogging moments become positive, which lets the
            // positive-peak logic serve both edges.
            ProcessApplicableSupportMoments(
                (results, x) => -results.GetSectionalResult(x, combination).Mmin,
                keep: (x, ratio) => Reduce(x, upperEdge: ratio, lowerEdge: null));
            ProcessApplicableSupportMoments(
                (results, x) => results.GetSectionalResult(x, combination).Mmax,
                keep: (x, ratio) => Reduce(x, upperEdge: null, lowerEdge: ratio));
        }

        return ratios;

        IEnumerable<ILoadCaseCombination> UncoveredMembers(ILoadCaseCombination combination) =>
            combination is EnvelopeCombination envelope
                ? beam.LoadCombinations.Where(member => envelope.LoadCombinations.Contains(member.Id))
                : [combination];

        void Reduce(XKey x, double? upperEdge, double? lowerEdge) {
            var current = ratios.GetValueOrDefault(x);
            // Lowest keeps the smaller of two ratios, and a null leaves the other value as it is;
            // for example, a current upper ratio of 0.85 and a new one of 0.8 give 0.8, while the
            // lower ratio stays untouched.
            ratios[x] = new MomentRedistributionRatio(Lowest(current.UpperEdge, upperEdge), Lowest(current.LowerEdge, lowerEdge));
        }

        void ProcessApplicableSupportMoments(
            Func<BeamModelResults, XKey, Torque> moment,
            Action<XKey, double?> keep) {

            // Holds the sections already assigned to a support peak; these are skipped as span
            // peaks and they also stop Climb.
            var overASupportPeak = new HashSet<XKey>();

            foreach (var support in supports) {
                foreach (var supportLine in new[] { XKey.Left(support.X), XKey.Right(support.X) }) {
                    var overSupport = ordered.Where(x => IsOverSupportOnSide(support, supportLine.SectionSide, x)).ToList();
                    if (overSupport.Count == 0) {
                        continue;
                    }

                    // The elastic moment is read at the support line key for this side, not at any
                    // of the requested sections.
                    var supportMoment = moment(elastic, supportLine);

                    var neighbouringMoment = supportLine.SectionSide == SectionSide.Left
                        ? ordered.Where(x => x.X < support.X0).Cast<XKey?>().LastOrDefault()
                        : ordered.Where(x => x.X > support.X1).Cast<XKey?>().FirstOrDefault();
                    // Skips the support when its moment is not positive, or when the nearest
                    // requested section outside the support on this side carries a larger elastic
                    // moment, because then the support is not the peak.
                    if (supportMoment <= Torque.Zero
                        || (neighbouringMoment is { } neighbour
                            && Exceeds(moment(elastic, neighbour), supportMoment))) {
                        continue;
                    }

                    // The ratio can be null, but the sections are still marked, so they are never
                    // treated as span peaks.
                    var ratio = ReducedRatio(supportMoment, moment(redistributed, supportLine));

                    foreach (var x in overSupport) {
                        overASupportPeak.Add(x);
                        keep(x, ratio);
                    }
                }
            }

            var elasticMoments = ordered
                .Select(x => moment(elastic, x))
                .ToList();

            for (var index = 0; index < ordered.Count; index++) {
                // Plateaus yield several peaks; for example, elastic moments [2, 5, 5, 3] make
                // both index 1 and index 2 peaks.
                if (overASupportPeak.Contains(ordered[index]) || !IsLocalPeak(elasticMoments, index)) {
                    continue;
                }

                // Climb extends over positive elastic moments that do not rise while moving away
                // from the peak; the section with the highest redistributed moment in that range
                // receives the ratio.
                var first = Climb(index, step: -1);
                var last = Climb(index, step: 1);
                var peakX = ordered.Skip(first).Take(last - first + 1).MaxBy(x => moment(redistributed, x))!;
                keep(peakX, ReducedRatio(elasticMoments[index], moment(redistributed, peakX)));
            }

            int Climb(int peak, int step) {
                var index = peak;

                while (index + step >= 0
                    && index + step < ordered.Count
                    && !overASupportPeak.Contains(ordered[index + step])
                    && elasticMoments[index + step] > Torque.Zero
                    && !Exceeds(elasticMoments[index + step], elasticMoments[index])) {
                    index += step;
                }

                return index;
            }
        }
    }

    private static bool IsOverSupportOnSide(Support support, SectionSide side, XKey x) {
        if (x.X < support.X0 || x.X > support.X1) {
            return false;
        }

        // The sign of the offset picks the side for sections inside the support width that lie off
        // the line, while Middle sections on the line count for both sides.
        var offset = (x.X - support.X).Millimeters;

        return offset switch {
            < -SupportLineToleranceMillimeters => side == SectionSide.Left,
            > SupportLineToleranceMillimeters => side == SectionSide.Right,
            _ => x.SectionSide == SectionSide.Middle || x.SectionSide == side
        };
    }

    /// <summary>
    /// A local elastic peak, supporting a shared middle having equal elastic moments.
    /// Each flank must not increase before a later value finally decreases.
    /// </summary>
    private static bool IsLocalPeak(IReadOnlyList<Torque> moments, int index) {
        var peak = moments[index];

        return peak > Torque.Zero && IsNonIncreasingAndDecreases(Enumerable.Range(1, index).Select(step => moments[index - step]))
            && IsNonIncreasingAndDecreases(moments.Skip(index + 1));

        bool IsNonIncreasingAndDecreases(IEnumerable<Torque> movingAway) {
            // Walking away from the peak, a larger value fails, a smaller value confirms the peak,
            // and equal values keep the walk going; running out of values also passes.
            foreach (var moment in movingAway) {
                if (Exceeds(moment, peak)) {
                    return false;
                }
                if (Exceeds(peak, moment)) {
                    return true;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// The margin is relative to the second moment; for example, with other at 100 kNm the moment
    /// must be greater than 100.0000001 kNm.
    /// </summary>
    private static bool Exceeds(Torque moment, Torque other) =>
        moment > other + (other.Abs() * UnchangedTolerance);

    private static double? ReducedRatio(Torque elasticMoment, Torque redistributedMoment) {
        if (elasticMoment <= Torque.Zero || redistributedMoment >= elasticMoment * (1D - UnchangedTolerance)) {
            return null;
        }

        // A negative redistributed moment is clamped to 0; for example, an elastic moment of 200
        // with a redistributed moment of 170 gives 0.85.
        return Math.Round(Math.Max(redistributedMoment / elasticMoment, 0), RatioDecimals);
    }

    private static double? Lowest(double? first, double? second) =>
        first is { } f && second is { } s ? Math.Min(f, s) : first ?? second;
}
