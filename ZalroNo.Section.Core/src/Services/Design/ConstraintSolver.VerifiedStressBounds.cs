using System.Collections.Concurrent;
using System.Collections.Immutable;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Geometry.Shapes;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Memory for the EC2 SLS concrete compression-stress check: each taught candidate leaves its utilisation and
/// its cracked-section concrete stresses per load case, and a later reinforcement layout on the same section
/// and cases gets a lower bound on the utilisation it can reach.
/// Only mirror-symmetric layouts whose section is cracked and whose bars all lie clear of the cracked neutral
/// axis are used; anything else leaves the memory out of the decision.
/// </summary>
internal sealed class VerifiedConcreteStressBounds
{
    /// <summary>
    /// The taught utilisation is shaved by this fraction before the bound is formed.
    /// </summary>
    private const double AnalysisResidualAllowance = 1e-5;
    private const double MirrorTolerance_mm = 1e-6;

    private ImmutableList<Lesson> _lessons = [];

    /// <summary>Records a candidate's utilisation together with its concrete stresses per case.</summary>
    public void Teach(ReinforcementState reinforcement, ConstraintViolationTerms terms, DesignContext context)
    {
        foreach (var row in StressRow.Of(context))
        {
            var eta = terms[row.Check];

            if (eta <= 0 || !double.IsFinite(eta))
                continue;

            var crackedZone = CrackedClearOfTheNeutralAxis(reinforcement.Bars, row);

            if (crackedZone is null)
                continue;

            // The stored Eta is 1 + eta, and only positive finite terms reach here, so every
            // lesson has Eta > 1.
            var lesson = new Lesson(row, 1 + eta, [.. crackedZone.Select(state => state.SigmaC_MPa)]);
            // This update is atomic, so concurrent Teach calls lose no lesson.
            ImmutableInterlocked.Update(ref _lessons, lessons => lessons.Add(lesson));
        }
    }

    /// <summary>The least utilisation the given reinforcement can hold, judged from the lessons of the same section and cases.</summary>
    public ConstraintViolation? LowerBound(ReinforcementState reinforcement, DesignContext context)
    {
        // This takes one snapshot so the bound works on a fixed set of lessons while Teach runs.
        var lessons = _lessons;

        if (lessons.IsEmpty)
            return null;

        ConstraintViolation? bound = null;

        foreach (var row in StressRow.Of(context))
        {
            // Lessons match only on exact equality of every row field.
            var lessonsOfRow = lessons.Where(lesson => lesson.Row.SameSectionAndCases(row)).ToList();

            if (lessonsOfRow.Count == 0)
                continue;

            var candidate = CrackedClearOfTheNeutralAxis(reinforcement.Bars, row);

            if (candidate is null)
                continue;

            // The bound is the tightest over matching lessons: a lesson's utilisation, trimmed by
            // the residual allowance, minus the largest stress drop as a share of the limit. With
            // Eta 1.2, limit 18 MPa and a 1.8 MPa ceiling it gives 1.2·(1 − 1e-5) − 0.1 ≈ 1.09999.
            var fallFactor = lessonsOfRow.Max(lesson => lesson.Eta * (1 - AnalysisResidualAllowance) - FallCeiling_MPa(lesson, candidate) / row.Limit_MPa);
            bound = (bound ?? ConstraintViolation.None).WithUtilization(row.Check, fallFactor);
        }

        return bound;
    }

    /// <summary>The largest drop in concrete stress, over all cases, that the candidate can show against the lesson.</summary>
    private static double FallCeiling_MPa(Lesson lesson, IReadOnlyList<CaseStress> candidate)
    {
        var ceiling = 0.0;

        // The index i matches lesson and candidate cases because SameSectionAndCases demands
        // identical moment sequences. A case where the candidate's stress rises counts as zero
        // drop, never as a negative one.
        for (var i = 0; i < candidate.Count; i++)
            ceiling = Math.Max(ceiling, Math.Max(lesson.SigmaC_MPa[i] - candidate[i].SigmaC_MPa, 0) + candidate[i].OwnInertiaRelief_MPa);

        return ceiling;
    }

    /// <summary>
    /// Cracked-section concrete stress per case, with the relief the bars' own second moments could add;
    /// null when the layout is not mirror-symmetric, a case stays uncracked or a bar straddles the neutral axis.
    /// </summary>
    private static IReadOnlyList<CaseStress>? CrackedClearOfTheNeutralAxis(ImmutableList<ReinforcementBarState> bars, StressRow row)
    {
        // An empty or asymmetric layout yields null, so it gets no bound.
        if (bars.Count == 0 || !MirrorSymmetric(bars, row.Width_mm))
            return null;

        var estimatedBars = bars
            .Select(bar => new EstimatedBar(bar.Y, ReinforcementBarCatalog.BarAreaMm2(bar.Diameter), bar.Diameter))
            .ToList();
        var modularRatio = row.Es_MPa / row.Ecm_MPa;
        var stresses = new List<CaseStress>(row.Moments_kNm.Length);

        foreach (var moment_kNm in row.Moments_kNm)
        {
            var inputs = new SlsEstimateInputs
            {
                B_mm = row.Width_mm,
                H_mm = row.Height_mm,
                Bars = estimatedBars,
                M_Ed_Nmm = moment_kNm * 1e6,
                Es_MPa = row.Es_MPa,
                Ecm_MPa = row.Ecm_MPa,
            };

            var uncracked = EC2SlsEstimator.Uncracked(inputs);

            // One uncracked case, or an estimate that fails, rejects the layout, since a lesson
            // needs a stress for every case.
            if (uncracked is null || !EC2SlsEstimator.Cracks(uncracked, row.Fctm_MPa))
                return null;

            var cracked = EC2SlsEstimator.Cracked(inputs);

            // The negated comparison also rejects NaN.
            if (cracked is null || !(cracked.SigmaC_MPa > 0))
                return null;

            var sectionTerm = Math.Abs(inputs.M_Ed_Nmm) * cracked.X_mm / cracked.SigmaC_MPa;
            var ownInertiaTerm = 0.0;

            foreach (var bar in estimatedBars)
            {
                var depth = cracked.TensionAtBottom ? row.Height_mm - bar.Y_mm : bar.Y_mm;
                // The cache is keyed by bar area. GetOrAdd may run the factory more than once when
                // called concurrently.
                var polygon = AnalysedBarPolygons.GetOrAdd(bar.Area_mm2, AnalysedBarPolygon.Of);

                // A bar whose disc reaches the neutral axis rejects the whole layout, not just
                // this case.
                if (Math.Abs(depth - cracked.X_mm) < polygon.Circumradius_mm)
                    return null;

                // A bar in the compression zone displaces concrete, so it adds n − 1 transformed
                // areas. A tension bar adds n.
                ownInertiaTerm += (depth < cracked.X_mm ? modularRatio - 1 : modularRatio) * bar.Area_mm2 * polygon.OwnGyrationSquared_mm2;
            }

            // Since σc = |M|·x/I, sectionTerm is the cracked second moment I. Adding the bars' own
            // term J lowers the stress to |M|·x/(I + J), so the relief is σc·J/(I + J).
            stresses.Add(new CaseStress(cracked.SigmaC_MPa, cracked.SigmaC_MPa * ownInertiaTerm / (sectionTerm + ownInertiaTerm)));
        }

        return stresses;
    }

    /// <summary>True when every bar has a bar of the same diameter mirrored about the section's vertical mid-line.</summary>
    private static bool MirrorSymmetric(ImmutableList<ReinforcementBarState> bars, double width_mm) =>
        bars.All(bar => bars.Any(mirror =>
            mirror.Diameter == bar.Diameter &&
            Math.Abs(mirror.Y - bar.Y) <= MirrorTolerance_mm &&
            Math.Abs(mirror.X - (width_mm - bar.X)) <= MirrorTolerance_mm));

    private static readonly ConcurrentDictionary<double, AnalysedBarPolygon> AnalysedBarPolygons = new();

    private sealed record Lesson(StressRow Row, double Eta, ImmutableArray<double> SigmaC_MPa);

    /// <summary>The bar polygon's circumradius and its squared radius of gyration about its own centroid.</summary>
    private readonly record struct AnalysedBarPolygon(double Circumradius_mm, double OwnGyrationSquared_mm2)
    {
        public static AnalysedBarPolygon Of(double area_mm2)
        {
            // The catalog area is turned back into a diameter with the same 16 segments used for
            // the disc.
            var diameter = SectionFactory.CalculateBarDiameter(Area.FromSquareMillimeters(area_mm2), 16);
            var polygon = CircularGeometry.Disc(diameter, 16);
            var secondMoment = PolygonSecondMoments.AboutCentroid(polygon).Item1;

            return new AnalysedBarPolygon(
                diameter.Millimeters / 2,
                secondMoment / polygon.Area * 1e6);
        }
    }


    private readonly record struct CaseStress(double SigmaC_MPa, double OwnInertiaRelief_MPa);

    private sealed record StressRow(
        DesignCheckType Check,
        double Width_mm,
        double Height_mm,
        double Es_MPa,
        double Ecm_MPa,
        double Fctm_MPa,
        double Limit_MPa,
        ImmutableArray<double> Moments_kNm)
    {
        /// <summary>Same check, section, materials, limit and moments, so that a lesson applies to this row.</summary>
        public bool SameSectionAndCases(StressRow other) =>
            Check == other.Check &&
            Width_mm == other.Width_mm && Height_mm == other.Height_mm &&
            Es_MPa == other.Es_MPa && Ecm_MPa == other.Ecm_MPa &&
            Fctm_MPa == other.Fctm_MPa && Limit_MPa == other.Limit_MPa &&
            Moments_kNm.SequenceEqual(other.Moments_kNm);

        public static IEnumerable<StressRow> Of(DesignContext context)
        {
            if (context.Sls is not { } sls)
                yield break;

            // k1·f_ck under the characteristic combination.
            var stressLimits = StressLimitCoefficients.For(context.DesignCode.NationalAnnex);

            var row = BuildRow(DesignCheckType.SlsConcreteStress, LimitState.SLS_Characteristic, stressLimits.K1Characteristic, context);

            // A row without characteristic-combination cases gives no bound.
            if (row is not null && row.Moments_kNm.Length > 0)
                yield return row;
        }

        internal static StressRow BuildRow(DesignCheckType check, LimitState limitState, double k, DesignContext context)
        {
            var sls = context.Sls!;

            return new StressRow(
                check,
                context.Width_mm,
                context.Height_mm,
                sls.Es_MPa,
                sls.Ecm_MPa,
                sls.Fctm_MPa,
                k * sls.Fck_MPa,
                [.. sls.Cases.Where(c => c.LimitState == limitState).Select(c => c.M_Ed_kNm)]);
        }
    }
}
