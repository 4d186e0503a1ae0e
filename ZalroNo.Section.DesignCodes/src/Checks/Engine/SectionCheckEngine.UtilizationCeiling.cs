/*
 * Works out a shear utilization ceiling for one section-level case, and a predicate telling which
 * cases are proven uncracked in shear over the whole height. The constructor decides once whether
 * the ceiling may be used at all. Width, steel depths and the moment threshold are built lazily,
 * only when first needed. Of checks the case's shear, axial force and moments, picks the tension
 * faces from the sign of Mx, and takes the shallower steel depth. It then asks for a shear floor
 * at that depth. UncrackedProof pairs each case's first and last arm and returns a lookup over
 * those verdicts.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

using UnitsNet;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;

/// <summary>
/// Evaluates each section-level case to the utilization factor of the triggered condition with the least headroom.
/// </summary>
public static partial class SectionCheckEngine
{
    private readonly record struct RestraintTensionLayout(
        double Rho,
        RestrainedFaces Faces,
        double H_mm,
        double K_size,
        double Es_MPa);

    private readonly record struct CrackedDepths(
        double H_mm,
        double X_mm,
        StressedSteelDepth SteelInTension);

    private readonly record struct CrackControlOrder(
        bool Fails,
        bool OverTheBars,
        double First,
        double Second) : IComparable<CrackControlOrder>
    {
        /// <summary>
        /// Sorts non-failing before failing and false OverTheBars before true, then compares First
        /// and then Second with a relative tie. For example, First values 1.0 and 1.0000000005
        /// differ by 5e-10, which is within 1e-9 × 1.0000000005, so Second decides.
        /// </summary>
        public int CompareTo(CrackControlOrder other) =>
            Fails != other.Fails ? Fails.CompareTo(other.Fails) :
            OverTheBars != other.OverTheBars ? OverTheBars.CompareTo(other.OverTheBars) :
            Untied(First, other.First) is var f && f != 0 ? f :
            Untied(Second, other.Second);

        /// <summary>
        /// The tolerance scales with the larger magnitude, so two zeros tie and large values tie on
        /// proportionally larger gaps.
        /// </summary>
        private static int Untied(double value, double other) =>
            Math.Abs(value - other) <= 1e-9 * Math.Max(Math.Abs(value), Math.Abs(other)) ? 0
                : value.CompareTo(other);
    }

    internal sealed partial class ShearUtilizationCeiling
    {
        private const double MomentShareOfTheSectionsReach = 1e-4;

        private readonly ConcreteSection _section;

        private readonly Eurocode2DesignCode _designCode;

        private readonly SectionShearGeometry _gross;

        private readonly ShearCalculationOptions _options;

        private readonly bool _admits;

        private readonly ProvidedShearReinforcement? _stirrups;

        /// <summary>
        /// Only read by UncrackedProof, so Of never pays for the whole-height concrete check.
        /// </summary>
        private readonly Lazy<bool> _uncrackedProvable;

        private readonly Lazy<Length> _width;

        /// <summary>
        /// Holds the bottom-face depth (atMax true), the top-face depth (atMax false) and the N·m
        /// threshold under which a moment's sign counts as unsettled.
        /// </summary>
        private readonly Lazy<(Length? BottomHB, Length? TopHB, double FaceUnsettledBelow)> _depths;

        private const double LevelTolerance_m = 1e-9;

        /// <summary>
        /// Caches a nullable floor force per pair of height in metres and moment in N·m.
        /// </summary>
        private readonly Dictionary<(double Height_m, double Moment_Nm), Force?> _floors = [];

        internal ShearUtilizationCeiling(
            SectionCheckInput basis,
            ShearGates gates,
            SectionShearGeometry grossY,
            ProvidedShearReinforcement? stirrupsY)
        {
            _section = gates.Section;
            _designCode = gates.DesignCode;
            _gross = grossY;
            _options = gates.ShearOptionsY;
            var project = basis.Project;
            // Every condition must hold, or Of returns positive infinity for any case that carries
            // shear. For an uncracked regime, the single-span member setting also needs a plank
            // value.
            _admits = basis.Reach is SectionCheckInput.UltimateReach.Bounded
                && stirrupsY is null
                && project.Topping is null
                && (gates.Regime is CrackedUncrackedRegime.Cracked
                    || project.UncrackedShear is UncrackedShear.SingleSpanMember && project.Plank.Value is not null)
                && _section is not PrestressedSection { DuctConfig: not null }
                && SectionAxialStress.PrestressStress(_section) >= Pressure.Zero
                && LeverArmOverride.Value is null
                && Steel(_section).Any();
            _stirrups = stirrupsY;
            _uncrackedProvable = new(() =>
                basis.Reach is SectionCheckInput.UltimateReach.Bounded &&
                gates.Regime is CrackedUncrackedRegime.Uncracked &&
                ConcreteWithinTheLevels(_section, grossY));
            _width = new(() => SectionShearPropertyExtractor.NarrowestWidthOverTheHeight(_section));
            _depths = new(() =>
                (ShallowestSteel(_section, atMax: true), ShallowestSteel(_section, atMax: false),
                 FaceUnsettledBelow_Nm(basis, _section, grossY)));
        }

        public double Of(UlsDesignActions floored)
        {
            // A case with no shear uses none of the ceiling.
            if (!floored.CarriesShear())
                return 0;
            // Shear along Vx and net axial tension (N above zero) are outside what this ceiling
            // covers.
            if (!_admits || floored.CarriesShear(ShearAxis.Vx) || floored.N > Force.Zero)
                return double.PositiveInfinity;

            var (bottomHB, topHB, faceUnsettledBelow) = _depths.Value;
            var bottomInTension = false;
            var topInTension = false;

            // A case without alternates is classified as itself; otherwise every arm must
            // classify, and one failing arm gives up on the whole case.
            if (floored.Alternates.IsEmpty)
            {
                if (!Classify(floored))
                    return double.PositiveInfinity;
            }
            else
            {
                foreach (var arm in floored.Arms)
                {
                    if (!Classify(arm))
                        return double.PositiveInfinity;
                }
            }

            Length? depth = null;
            // When both faces are in tension the smaller depth wins: bottom 0.45 m and top 0.40 m
            // give 0.40 m.
            if (bottomInTension)
            {
                if (bottomHB is not { } bottom)
                    return double.PositiveInfinity;
                depth = bottom;
            }
            if (topInTension)
            {
                if (topHB is not { } top)
                    return double.PositiveInfinity;
                depth = depth is { } other && other < top ? other : top;
            }

            // A missing floor yields infinity; otherwise the floor is compared with the absolute
            // value of Vy in kilonewtons.
            return FloorAt(floored, depth.Value) is { } floor
                ? ShearAxisUtilization(Force.FromKilonewtons(Math.Abs(floored.Vy.Kilonewtons)), floor)
                : double.PositiveInfinity;

            bool Classify(UlsDesignActions arm)
            {
                // Any moment about y makes the case biaxial, so it is refused.
                if (arm.My.NewtonMeters != 0)
                    return false;
                var mx = arm.Mx.NewtonMeters;
                // A moment whose magnitude is at or below the threshold has no trusted sign, so
                // both faces are treated as possibly in tension.
                if (Math.Abs(mx) <= faceUnsettledBelow)
                {
                    bottomInTension = true;
                    topInTension = true;
                }
                else if (mx >= 0)
                    bottomInTension = true;
                else
                    topInTension = true;
                return true;
            }
        }

        public Func<UlsDesignActions, bool> UncrackedProof(IEnumerable<UlsDesignActions> floored)
        {
            if (!_uncrackedProvable.Value)
                return static _ => false;

            // Keyed by the case's own floored actions, so the returned lookup works only with
            // those same instances or equal ones.
            var spans = new Dictionary<UlsDesignActions, (UlsDesignActions proof, UlsDesignActions reading)>();
            foreach (var actions in floored)
            {
                if (actions.Alternates.IsEmpty)
                {
                    Enroll(actions, actions);
                }
                else
                {
                    foreach (var arm in actions.Arms)
                        Enroll(actions, arm);
                }
            }

            // A case counts as uncracked only when both its first arm and its last arm pass the
            // whole-height check.
            var spanProven = spans.ToDictionary(
                span => span.Key,
                span => UncrackedArm(span.Value.proof) && UncrackedArm(span.Value.reading));
            // The lookup uses the case's floored actions; actions never enrolled give false.
            return span => spanProven.TryGetValue(span, out var verdict) && verdict;

            void Enroll(UlsDesignActions key, UlsDesignActions arm)
            {
                // The case's first arm stays as the proof, and each later arm replaces the
                // reading; a lone arm fills both.
                spans[key] = spans.TryGetValue(key, out var pair) ? (pair.proof, arm) : (arm, arm);
            }
        }

        /// <summary>
        /// Per-arm shear options are built from the base options, with the provided stirrups
        /// overriding whatever they carried.
        /// </summary>
        private bool UncrackedArm(UlsDesignActions arm) => _designCode.ShearUncrackedOverTheWholeHeight(_section,
            _gross, ShearOptionsForActions.For(_options, arm) with
            {ProvidedStirrups = _stirrups});
    }

    /// <summary>
    /// The moment, in N·m, below which a face's tension has no settled sign: one that shows as no demand on the
    /// forces page.
    /// </summary>
    private static double FaceUnsettledBelow_Nm(SectionCheckInput basis, ConcreteSection section, SectionShearGeometry grossY)
        => ForceRegime.DemandTolerance_kN_kNm * 1000d;
}
