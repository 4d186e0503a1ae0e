using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.Member.Statics;
using System.Collections.Immutable;
using UnitsNet;

namespace ZalroNo.Section.Member
{
    /// <summary>
    /// The moment window read straight off a combination's moment diagram: the peaks along the
    /// member, the governing moment at the section itself, and the extremes along the reach around it.
    /// </summary>
    /// <param name="factors">The combination's applied load-factor pairs.</param>
    /// <param name="beams">Each applied load's statically determinate beam, by load id.</param>
    /// <param name="x_m">Position of the section along the member, in m.</param>
    /// <param name="length_m">Length of the member, in m.</param>
    /// <param name="supports">The member's two supports. A moment zero within a support's bearing
    /// is taken at that support's axis.</param>
    sealed class DiagramMomentWindow(ImmutableArray<AppliedFactor> factors,
                                     IReadOnlyDictionary<Guid, DeterminateBeam> beams,
                                     double x_m,
                                     double length_m,
                                     StageSupports supports) : MomentWindow
    {
        /// <summary>
        /// Samples the extremes are read off, 801 of them wide.
        /// </summary>
        const int Samples = 800;

        /// <summary>The combination's applied load-factor pairs.</summary>
        ImmutableArray<AppliedFactor> _factors = factors; 
        IReadOnlyDictionary<Guid, DeterminateBeam> _beams = beams;
        double _x_m = x_m;
        double _length_m = length_m;
        StageSupports _supports = supports;
        
        /// <summary>Factor times determinate beam, one pair per applied load.</summary>
        (double Factor, DeterminateBeam Beam)[] Terms
        {
            get
            {
                // Built once. A factor whose load id has no beam throws KeyNotFoundException here.
                return _terms ??= _factors
                    .Select(factor => (factor.Factor, _beams[factor.LoadId]))
                    .ToArray();
            }
        }
        (double Factor, DeterminateBeam Beam)[] _terms;

        /// <summary>The combination's sagging moment at <paramref name="x_m"/>, in kN*m.</summary>
        public double MomentAt_kNm(double x_m)
        {
            double M_kNm = 0;
            foreach (var (factor, beam) in Terms)
                M_kNm += factor * beam.SaggingMomentAt_kNm(x_m);
            return M_kNm;
        }

        /// <summary>Zeros inside (0, 1) of the quadratic through the shear at a piece's start, middle
        /// and end, as fractions of the piece.</summary>
        static IEnumerable<double> InteriorShearRoots(double start, double mid, double end)
        {
            // Fits V(u) = start + b u + a u² through u = 0, ½ and 1. For example, start 4, middle
            // −1 and end 4 give a = 20, b = −20, and roots near 0.276 and 0.724.
            double a = 2 * (start + end - 2 * mid);
            double b = end - start - a;
            // A near-zero a, relative to the other coefficients, is treated as linear so that
            // nothing is divided by a.
            if (Math.Abs(a) <= 1e-12 * Math.Max(Math.Abs(b), Math.Abs(start)))
            {
                if (b != 0) // Linear in u: the lone root of start + b u.
                {
                    double u = -start / b;
                    if (u > 0 && u < 1) yield return u;
                }
                yield break;
            }

            double discriminant = b * b - 4 * a * start;
            if (discriminant <= 0) yield break; // No real root, or a double one where the shear keeps its sign.

            // Taking the root whose sign matches b avoids cancellation. The other root follows
            // from the product of roots, start / a, as start / numerator. The numerator is never
            // zero once the discriminant is positive.
            double numerator = -(b + Math.CopySign(Math.Sqrt(discriminant), b)) / 2;
            double root = numerator / a;
            if (root > 0 && root < 1) yield return root;
            double viette = start / numerator;
            if (viette > 0 && viette < 1) yield return viette;
        }

        public override MemberPeaks Peaks => _peaks ??= AlongTheMember();
        MemberPeaks? _peaks;

        /// <summary>
        /// The peaks along the whole member: sampled, plus each term's kinks and the section itself.
        /// </summary>
        MemberPeaks AlongTheMember()
        {
            // Each term's kinks on the member, where a peak can sit between two samples.
            var critical = Terms.SelectMany(term => term.Beam.Kinks_m).Where(at_m => at_m >= 0 && at_m <= _length_m);
            // 801 evenly spaced points include both ends, for example 1 cm apart on an 8 m member.
            // The kinks and the section are added so a peak there is read exactly, not between
            // samples.
            var samples = Enumerable.Range(0, Samples + 1)
                .Select(i => _length_m * i / Samples)
                .Concat(critical)
                .Append(_x_m)
                .Select(at_m => (At_m: at_m, Moment_kNm: MomentAt_kNm(at_m)))
                .ToList();

            // Ties go to the earliest point in the list, so an all-zero diagram reports both peaks
            // at 0 m.
            var sagging = samples.MaxBy(point => point.Moment_kNm);
            var hogging = samples.MinBy(point => point.Moment_kNm);
            return new MemberPeaks(
                new MomentPeak(Torque.FromKilonewtonMeters(sagging.Moment_kNm), Length.FromMeters(sagging.At_m)),
                new MomentPeak(Torque.FromKilonewtonMeters(hogging.Moment_kNm), Length.FromMeters(hogging.At_m)));
        }

        public override MomentExtremes ExtremesWithin(Length reach)
        {
            // The last walk is reused when the same reach is asked for again.
            if (_last is { } last && last.Reach_m == reach.Meters) return last.Extremes;

            double at_kNm = MomentAt_kNm(_x_m);
            var lowest_kNm = at_kNm;
            var highest_kNm = at_kNm;
            // The reach is walked only when the section's moment counts as bending. Otherwise
            // highest and lowest both stay at the section's moment.
            if (ForceRegime.Bends(at_kNm))
            {
                // Walk the reach around the section, clipped to the member.
                double from_m = Math.Max(0, _x_m - reach.Meters); 
                double to_m = Math.Min(_length_m, _x_m + reach.Meters);
                var terms = Terms;
                // Summing by index requires every curve to hold Samples + 1 values at the same
                // positions.
                var curves = Array.ConvertAll(terms, term => term.Beam.SaggingMomentsAcross_kNm(from_m, to_m, Samples));

                for (int i = 0; i <= Samples; i++)
                {
                    double M_kNm = 0;
                    for (int term = 0; term < terms.Length; term++)
                        M_kNm += terms[term].Factor * curves[term][i];
                    
                    // Track lowest and highest moment.
                    lowest_kNm = Math.Min(lowest_kNm, M_kNm);
                    highest_kNm = Math.Max(highest_kNm, M_kNm);
                }
            }
            var walk = new MomentExtremes(Torque.FromKilonewtonMeters(at_kNm), Torque.FromKilonewtonMeters(highest_kNm), Torque.FromKilonewtonMeters(lowest_kNm));
            _last = new Walk(reach.Meters, walk);
            return walk;
        }
        
        sealed record Walk(double Reach_m, MomentExtremes Extremes);

        Walk? _last;

        /// <summary>
        /// The flange panel's ends on either side of the section: up to the given limit, a term's
        /// kink, or a peak or moment zero of the combined diagram, whichever lies nearest the section.
        /// </summary>
        public IEnumerable<FlangePanelEnd> FlangePanelEnds(double? before_m, double? after_m)
        {
            // Each term's kinks and diagram breaks strictly inside the member.
            var kinks = Inside(Terms.SelectMany(term => term.Beam.Kinks_m)).ToArray();
            // Inside drops 0 and the length, so each member end appears exactly once.
            var breaks = new[] { 0.0, _length_m }.Concat(Inside(Terms.SelectMany(term => term.Beam.DiagramBreaks_m))).Order().ToArray();

            // The member's ends, the breaks where the combined shear changes sign or starts from zero,
            // and the shear's zeros inside each piece between breaks.
            var moments = new SortedSet<double> { 0.0, _length_m };
            foreach (var (start_m, end_m) in breaks.Zip(breaks.Skip(1)))
            {
                // Reading the shear just right of the start and just left of the end keeps a jump
                // at either break out of this piece's quadratic.
                var start_kN = ShearAt(start_m);
                var middle_kN = ShearAt((start_m + end_m) / 2);
                var end_kN = ShearAt(end_m, left: true);

                // A shear sign change across the break, or zero shear just right of it, marks a
                // moment peak at the break.
                if (Math.Sign(ShearAt(start_m, left: true)) != Math.Sign(start_kN) || start_kN == 0)
                    moments.Add(start_m);

                foreach (var fraction in InteriorShearRoots(start_kN, middle_kN, end_kN))
                    moments.Add(start_m + fraction * (end_m - start_m));
            }

            // Where the bending moment changes sign between two of those points, its zero is added
            // too; a zero within a support's bearing is taken at the support's axis, with its side.
            var samples = moments.ToArray();
            var zerosAtAnAxis = new List<(double At_m, int Side)>();
            foreach (var (start_m, end_m) in samples.Zip(samples.Skip(1)))
            {
                var start_kNm = ForceAt_kNm(start_m);
                var end_kNm = ForceAt_kNm (end_m);
                // This is skipped when either moment is zero or both share a sign, so a position
                // ForceAt_kNm zeroes never starts a crossing.
                if (Math.Sign(start_kNm) * Math.Sign(end_kNm) >= 0) continue;

                // Bisecting to 1e-8 m takes about 27 halvings over a 1 m gap.
                var crossing_m = MomentZeroBetween(start_m, end_m, Math.Sign(start_kNm));
                if (SupportAxisNear(crossing_m) is { } axis_m)
                {
                    // Side −1 means the true zero lay left of the axis and +1 right of it. A zero
                    // exactly on the axis is kept as an ordinary point.
                    var side = Math.Sign(crossing_m - axis_m);
                    if (side != 0)
                    {
                        moments.Add(axis_m);
                        zerosAtAnAxis.Add((axis_m, side));
                        continue;
                    }
                }
                moments.Add(crossing_m);
            }

            if (before_m is { } from)
            {
                // 0 is always in the set, and the At_m == 0 clause finds it even with the section
                // at the start, so Last always finds a point.
                var maxLeft_m = moments.Last(At_m => At_m < _x_m - 1e-8 || At_m == 0);
                var leftGt_m = moments.First(At_m => At_m >= _x_m - 1e-8);
                var nearestZero_m = kinks.LastOrDefault(At_m => At_m < _x_m - 1e-8, 0.0);
                // The end nearest the section wins among the limit, the last kink, the last point
                // and half the gap back from the section. For example, with x = 3 m, points {0, 2,
                // 5, 8}, a kink at 1 m and a limit of 0.5 m: max(0.5, 1, 2, 1.5) = 2 m.
                var extent_m = Math.Max(Math.Max(from, nearestZero_m), Math.Max(maxLeft_m, _x_m - (leftGt_m - maxLeft_m) / 2));
                if (_x_m - extent_m > 1e-8) yield return PanelEnd(extent_m, ZeroAt(_x_m, -1), ZeroAt(extent_m, 1)); 
            }
            if (after_m is { } busyUp)
            {
                var maxRight_m = moments.Last(At_m => At_m <= _x_m + 1e-8);
                // The length is always in the set, so First always finds a point, even with the
                // section at the far end.
                var rightGt_m = moments.First(At_m => At_m > _x_m + 1e-8 || At_m == _length_m);
                var closest_m = kinks.FirstOrDefault(At_m => At_m > _x_m + 1e-8, _length_m);
                // This mirrors the left side: the smallest candidate is nearest the section.
                var extent_m = Math.Min(Math.Min(busyUp, closest_m), Math.Min(rightGt_m, _x_m + (rightGt_m - maxRight_m) / 2));
                if (extent_m - _x_m > 1e-8) yield return PanelEnd(extent_m, ZeroAt(_x_m, 1), ZeroAt(extent_m, -1));
            }

            // Whether a moment zero taken at a support's axis lies at this position on the given side.
            bool ZeroAt(double at_m, int side) =>
                zerosAtAnAxis.Exists(zero => zero.Side == side && Math.Abs(zero.At_m - at_m) <= 1e-8);

            // Where a zero was taken at the far end's axis from the panel's side, the moment there
            // is reported as zero.
            FlangePanelEnd PanelEnd(double other_m, bool zeroHere, bool zeroThere) =>
                new FlangePanelEnd(other_m, zeroThere ? 0 : ForceAt_kNm(other_m), zeroHere, zeroThere);
        }

        /// <summary>The positions strictly inside the member, once each and in order.</summary>
        IEnumerable<double> Inside(IEnumerable<double> positions) =>
            positions.Where(at_m => at_m > 0 && at_m < _length_m).Distinct().Order();

        /// <summary>
        /// The combination's moment at a position, in kN*m, or zero where it does not count as bending.
        /// </summary>
        double ForceAt_kNm(double x_m)
        {
            double M_kNm = MomentAt_kNm(x_m);
            // Positions that do not count as bending give zero, so they never bound a sign change.
            return ForceRegime.Bends(M_kNm) ? M_kNm : 0;
        }

        /// <summary>
        /// The combination's shear just right of a position, or just left of it, in kN.
        /// </summary>
        double ShearAt(double at_m, bool left = false)
        {
            double shear_kN = 0;
            foreach (var (factor, beam) in Terms)
                shear_kN += factor * (left ? beam.ShearJustLeftOf_kN(at_m) : beam.ShearJustRightOf_kN(at_m));
            return shear_kN;
        }

        /// <summary>
        /// Bisects the moment's zero between two positions whose moments have opposite signs.
        /// </summary>
        double MomentZeroBetween(double start_m, double end_m, int sign)
        {
            // Bisect on the sign alone.
            while (end_m - start_m > 1e-8)
            {
                var middle_m = (start_m + end_m) / 2;
                if (Math.Sign(MomentAt_kNm(middle_m)) == sign) start_m = middle_m;
                else end_m = middle_m;
            }
            return (start_m + end_m) / 2;
        }

        /// <summary>A position's nearest support, when its bearing is under that position.</summary>
        double? SupportAxisNear(double at_m) => new Support[] { _supports.Left, _supports.Right }
            .Where(support => Math.Abs(at_m - support.X_m) <= support.BearingLength_m / 2)
            .Select(support => (double?)support.X_m).FirstOrDefault();
    }
}
