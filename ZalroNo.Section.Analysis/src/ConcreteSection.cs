/*
 * Refines an ultimate-capacity meridian by inserting extra solved points wherever the straight
 * chord between neighbouring points overshoots the true curve, and computes the elastic cracking
 * moment of the concrete parts. Refinement walks a linked list of meridian points, samples states
 * between each neighbouring pair, ranks pairs by how far the chord lies outside, and splits the
 * worst first under a vertex budget, with corner-adjacent pairs handled before the rest.
 * Intermediate states come either from the section's own concrete law at an interpolated
 * neutral-axis depth or from a capacity solve at an interpolated axial force. The cracking moment
 * is the smallest multiple of a unit moment that brings any tension-side concrete fibre to its
 * cracking strain.
 */
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.NumericExtensions;
using Serilog;
using UnitsNet;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Materials;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZalroNo.Section.Analysis
{
    public partial class ConcreteSection
    {
        /// <summary>
        /// The chord excess is scaled by the larger of this share of the sampled moment and the
        /// floor below, so a segment is split only when the overshoot beats both.
        /// </summary>
        internal const double ChordExcessShareOfTheMoment = 0.001;
        internal const double ChordExcessFloor_Nm = 10;
        /// <summary>
        /// Most vertices added to pairs that touch no corner depth; pairs beside corners get
        /// RefinementVerticesPerCorner per corner depth instead.
        /// </summary>
        internal const int ChordRefinementVertexCap = 32;
        internal const int RefinementVerticesPerCorner = 16;
        private const int MaxAnalysisSectionsCacheSize = 100;
        private const int MaxExtremeFibreCacheSize = 512;
        private const int MaxConstantAxialSliceCacheSize = 64;

        private int _extremeFibreEntries;
        private const int MaxInteractionEnvelopeCacheSize = 64;

        private readonly IReadOnlySet<CPGeom> _permanentMeshKeys;
        private ConcreteSection _outlineSource;
        private List<Point> _points;
        private readonly bool _concreteLawStepsAtThePivotSwitch;
        private IReadOnlyList<Point> _reinforcementCentroids;
        private int _ultimateCapacityEntries;
        private const int MaxUltimateCapacityCacheSize = 512;
        private const double EquilibriumTolerance = 0.001;

        private const string SendTheProjectFile = "Send the project file to support@vendor.example.";

        public const double PrincipalAxisCouplingTolerance = 1.0e-6;

        private const int SamplesAboveTheCompressionFace = 6;

        private const double ZoneStopsNarrowingTolerance = 1.0e-9;

        private const int SliceSweepDirections = 36;
        private const double SliceSweepStep_rad = Math.PI / 18d;

        private const int HeldMomentSliceAxialLevels = 24;

        private const double SliceAngleTolerance_rad = 1.0E-5;
        private const int SliceAngleMaxIterations = 100;
        private const int DefaultMomentCurvaturePoints = 50;
        private const int TurningPlaneMaxIterations = 50;
        private const double TurningPlaneStrainFloor = 1.0e-12;
        private const int TurningPlaneLineSearchIterations = 30;
        private const double TurningPlaneAcceptedSlopeShare = 0.5;
        private const double TurningPlaneStepGrowth = 2.0;

        private const bool UncrackedLaw = true;

        private const bool FullyCrackedLaw = false;

        private const double ShortTermLoadDurationCoefficient = 1.0;

        private const int FailureCurvatureBracketSteps = 40;

        private const double NearUltimateStrainShare = 0.9;
        private SteelFibre[] _steelFibres;
        private const double ConcentricEccentricityTolerance = 1.0E-9;
        private const int TruncationArcRefinements = 8;
        private const int TruncationAxialBisections = 6;
        private const double GoldenSectionRatio = 0.6180339887498949;

        private const int WorkingStateMaxIterations = 50;
        private const double WorkingStrainFloor = 1.0E-9;
        private const double WorkingCurvatureFloor_PerMetre = 1.0E-8;
        private const double WorkingRelativeResidual = 1.0E-6;
        private const double WorkingAdmissibleStrainExcess = 1.0E-4;
        private WorkingIntegrandEntry _workingIntegrand;
        private const double FailedSolveResidual = 1.0E-3;

        private double[] _outlineOffsets;
        private double[] _outlineMeters;

        private const double DescentFirstStrain = 1.0E-4;
        private const double DescentStrainLimit = 1.0;
        private const int DescentRefinements = 20;
        private const int EnvelopeArcBisections = 8;
        private const double EnvelopeRayTolerance = 1.0E-4;

        /// <summary>
        /// Delegates to the two-argument constructor with its flag set to false.
        /// </summary>
        public ConcreteSection(CompoundGeometry compoundGeometry) : this(compoundGeometry, false)
        {
        }

        /// <summary>
        /// Returns the meridian itself when no pair needs splitting, otherwise a new list with the
        /// inserted points in order; unnamedPointAt turns each accepted intermediate state into a
        /// meridian point.
        /// </summary>
        private List<SolvedEnvelopePoint> RefinedWhereAChordLeavesTheCurve(
            List<SolvedEnvelopePoint> meridian,
            Angle theta,
            PivotSwitchBand switchBand,
            IReadOnlyCollection<double> cornerDepths,
            Func<UltimateBendingResults, SolvedEnvelopePoint> unnamedPointAt,
            CancellationToken ct)
        {
            // A linked list lets a point be inserted after a queued node without shifting others,
            // and the nodes held by queued probes stay valid.
            var vertices = new LinkedList<SolvedEnvelopePoint>(meridian);

            // Probes the pair starting at from; the last node has no pair, and a pair is skipped
            // unless both ends carry a positive moment about theta.
            void Probe(LinkedListNode<SolvedEnvelopePoint> from, PriorityQueue<ChordProbe, double> outside, double[] shares)
            {
                var to = from.Next;
                if (to == null)
                    return;
                if (!InTheMeridiansOwnSense(from.Value.Forces, theta) || !InTheMeridiansOwnSense(to.Value.Forces, theta))
                    return;

                if (FurthestInsideTheChord(from.Value.Forces, to.Value.Forces, shares, theta, switchBand, ct) is { } furthest
                    && furthest.Excess > 1d)
                {
                    // PriorityQueue dequeues the smallest priority first, so the negated excess
                    // makes the worst overshoot come out first.
                    outside.Enqueue(new ChordProbe(from, furthest.State), -furthest.Excess);
                }
            }

            bool EndsOnACorner(LinkedListNode<SolvedEnvelopePoint> from)
            {
                // Matches corner depths by exact equality of the depth in metres.
                if (cornerDepths.Contains(from.Value.Forces.depth_NA.Meters))
                    return true;
                var next = from.Next;
                return next != null && cornerDepths.Contains(next.Value.Forces.depth_NA.Meters);
            }

            // Each split re-probes both halves into the same queue, so a half that still
            // overshoots can be split again until the cap is reached or the queue empties.
            void Refine(PriorityQueue<ChordProbe, double> outside, int cap, double[] shares)
            {
                for (int added = 0; added < cap && outside.TryDequeue(out var probe, out _); added++)
                {
                    var inserted = vertices.AddAfter(probe.From, unnamedPointAt(probe.State));
                    Probe(probe.From, outside, shares);
                    Probe(inserted, outside, shares);
                }
            }

            var besideACorner = new PriorityQueue<ChordProbe, double>();
            var onTheScan = new PriorityQueue<ChordProbe, double>();
            for (var node = vertices.First; node != null; node = node.Next)
            {
                if (EndsOnACorner(node))
                    Probe(node, besideACorner, SharesProbedBesideACorner);
                else
                    Probe(node, onTheScan, SharesProbedOnTheScan);
            }

            if (besideACorner.Count == 0 && onTheScan.Count == 0)
                return meridian;

            // Corner-adjacent pairs are refined first with a budget scaled by the number of corner
            // depths; with no corner depths this queue is empty and the cap is zero.
            Refine(besideACorner, RefinementVerticesPerCorner * cornerDepths.Count, SharesProbedBesideACorner);
            Refine(onTheScan, ChordRefinementVertexCap, SharesProbedOnTheScan);
            return vertices.ToList();
        }

        private static bool InTheMeridiansOwnSense(UltimateBendingResults state, Angle theta)
        {
            return UnsymmetricBending.SignedMomentAbout(theta, state.M_x, state.M_y).NewtonMeters > 0d;
        }

        /// <summary>
        /// Interpolates the chord linearly in axial force: e.g. from N=0, to N=1000 kN and a state
        /// at 250 kN gives share 0.25 of the way along M_x and M_y. With a state moment of 200000
        /// Nm the scale is max(200, 10)=200, so a chord moment of 200500 Nm gives excess 2.5 and
        /// the pair is split; at 5000 Nm the scale is the 10 Nm floor.
        /// </summary>
        private static double ChordExcessOver(UltimateBendingResults from, UltimateBendingResults to, UltimateBendingResults state)
        {
            // The denominator is non-zero because StateInsideTheChord rejects equal end forces and
            // only returns states strictly between them.
            double share = (state.N.Newtons - from.N.Newtons) / (to.N.Newtons - from.N.Newtons);
            double chordM_x = from.M_x.NewtonMeters + share * (to.M_x.NewtonMeters - from.M_x.NewtonMeters);
            double chordM_y = from.M_y.NewtonMeters + share * (to.M_y.NewtonMeters - from.M_y.NewtonMeters);
            double chordMoment = Math.Sqrt(chordM_x * chordM_x + chordM_y * chordM_y);
            double scale = Math.Max(ChordExcessShareOfTheMoment * state.M_xy.NewtonMeters, ChordExcessFloor_Nm);
            return (chordMoment - state.M_xy.NewtonMeters) / scale;
        }

        private FurthestInside? FurthestInsideTheChord(
            UltimateBendingResults from,
            UltimateBendingResults to,
            double[] shares,
            Angle theta,
            PivotSwitchBand switchBand,
            CancellationToken ct)
        {
            FurthestInside? furthest = null;
            // Several shares are sampled only when both ends lie on one branch of the section's
            // own law; otherwise just the middle share is tried.
            foreach (double share in OnOneBranchOfTheOwnLaw(from, to, switchBand) ? shares : TheMiddleShare)
            {
                var state = StateInsideTheChord(from, to, share, theta, switchBand, ct);
                if (state is null)
                    continue;
                // One sampled state with a non-positive moment about theta abandons the whole
                // pair, so it is never split.
                if (!InTheMeridiansOwnSense(state, theta))
                    return null;

                double excess = ChordExcessOver(from, to, state);
                if (furthest is null || excess > furthest.Value.Excess)
                    furthest = new FurthestInside(state, excess);
            }
            return furthest;
        }

        private UltimateBendingResults StateInsideTheChord(
            UltimateBendingResults from,
            UltimateBendingResults to,
            double share,
            Angle theta,
            PivotSwitchBand switchBand,
            CancellationToken ct)
        {
            double fromN = from.N.Newtons;
            double toN = to.N.Newtons;
            // Equal axial forces leave no share to place a state by, so the pair yields nothing.
            if (fromN == toN)
                return null;

            double fromDepth = from.depth_NA.Meters;
            double toDepth = to.depth_NA.Meters;
            if (!double.IsFinite(fromDepth) || !double.IsFinite(toDepth))
                return null;

            UltimateBendingResults state = null;
            if (OnOneBranchOfTheOwnLaw(from, to, switchBand))
            {
                // On a single branch the state is taken directly from the own law at the
                // interpolated neutral-axis depth, but is kept only if its axial force falls
                // outside the pivot-switch band.
                var onTheOwnLaw = ActionsOn(UltimateConcreteLaw.SectionsOwn.Instance, fromDepth + share * (toDepth - fromDepth), theta, ct);
                if (!InsideTheBand(onTheOwnLaw.N.Newtons, switchBand))
                    state = onTheOwnLaw;
            }

            // Falls back to a full capacity solve at the interpolated axial force when the own-law
            // state was not used or was rejected.
            state ??= UltimateBendingCapacityEngine(Force.FromNewtons(fromN + share * (toN - fromN)), theta, ct);

            // The state must lie strictly between the end forces so its share in ChordExcessOver
            // falls in (0, 1).
            if (state is not null
                && Math.Min(fromN, toN) < state.N.Newtons
                && state.N.Newtons < Math.Max(fromN, toN))
            {
                return state;
            }
            return null;
        }

        private static bool OnOneBranchOfTheOwnLaw(UltimateBendingResults from, UltimateBendingResults to, PivotSwitchBand switchBand)
        {
            if (from.ConcreteLaw is not UltimateConcreteLaw.SectionsOwn || to.ConcreteLaw is not UltimateConcreteLaw.SectionsOwn)
                return false;
            if (switchBand is null)
                return true;

            double switchDepth = switchBand.SwitchDepth;
            double fromDepth = from.depth_NA.Meters;
            double toDepth = to.depth_NA.Meters;
            // Both depths must be on the same side of the switch depth, with a depth equal to it
            // counted on the deeper side.
            return (fromDepth >= switchDepth && toDepth >= switchDepth)
                || (fromDepth < switchDepth && toDepth < switchDepth);
        }

        private static bool InsideTheBand(double n, PivotSwitchBand switchBand)
        {
            // The band is open at both ends, and a missing band contains nothing.
            return switchBand is not null && switchBand.Bottom_N < n && n < switchBand.Top_N;
        }

        public virtual Torque CalculateCrackingMoment(Angle theta, BendingSense sense)
        {
            return CalculateCrackingMomentCore(theta, sense);
        }

        public virtual Torque CalculateCrackingMoment(Angle theta, Force N, BendingSense sense)
        {
            // The core receives the negated axial force, so the public sign of N is the opposite
            // of the one the core adds to the tensile strength.
            return CalculateCrackingMomentCore(theta, -N, sense);
        }

        protected Torque CalculateCrackingMomentCore(Angle theta, BendingSense sense)
        {
            return CalculateCrackingMomentCore(theta, Force.Zero, sense);
        }

        protected Torque CalculateCrackingMomentCore(Angle theta, Force N, BendingSense sense)
        {
            return CalculateCrackingMomentCore(theta, N, sense, Torque.Zero, Torque.Zero);
        }

        protected Torque CalculateCrackingMomentCore(Angle theta, Force N, BendingSense sense, Torque M_x0, Torque M_y0)
        {
            // Without a tension field for this direction and sense the cracking moment is zero.
            if (TensionFieldOfUnitMoment(theta, sense) is not { } tensionField)
                return Torque.Zero;

            Point centroid = ElasticCentroid;
            // The strain plane of the moments already present, with no axial force, is subtracted
            // from each fibre's strain before the remaining room to cracking is measured.
            var preexisting = new ElasticStrainPlane(
                Force.Zero,
                M_x0,
                M_y0,
                ElasticProps.EA,
                centroid,
                ElasticProps.EI_xx,
                ElasticProps.EI_yy,
                ElasticProps.EI_xy);

            return ConcreteGeometries
                .Select(concGeom =>
                {
                    // A part whose furthest fibre on the tension side is within 0.01 mm of the
                    // centroid line has no tension fibre and is left out.
                    if (tensionField.MaxFibreDistance(concGeom.Points, centroid).Equals(Length.Zero, 0.01.Millimeters()))
                        return (double?)null;

                    Pressure E_cm = concGeom.Material.ElasticModulus;
                    Pressure f_ctm = ((Concrete)concGeom.Material).MeanTensileStrength;
                    // N/EA is a uniform strain; times E_cm it shifts the cracking stress, so a
                    // positive N here raises f_r above f_ctm.
                    Pressure sigma_N = N / (Force)ElasticProps.EA * E_cm;
                    Pressure f_r = f_ctm + sigma_N;
                    // The strain locked in at stressing is added only when the whole of this
                    // concrete part is cast after stressing.
                    bool castAfterStressing = CastAfterStressing.HoldsTheWholeOf(concGeom);

                    // For each tension-side fibre the moment reaching cracking is (f_r/E_cm −
                    // strain)/(gradient × distance): e.g. f_r/E_cm = 1e-4, strain 0, gradient
                    // 2e-10 and distance 0.5 m give 1e6 Nm; the smallest fibre value governs each
                    // part.
                    return concGeom.Points
                        .Select(p => (
                            Distance: (p.X - centroid.X).Meters * tensionField.Ux + (p.Y - centroid.Y).Meters * tensionField.Uy,
                            Strain: -preexisting.StrainAt(p.X.Meters, p.Y.Meters)
                                + (castAfterStressing ? CastAfterStressing.StrainAtStressing(p.X.Meters, p.Y.Meters) : 0d)))
                        .Where(fibre => fibre.Distance > 0d)
                        .Min(fibre => (f_r / E_cm - fibre.Strain) / (tensionField.Gradient * fibre.Distance));
                })
                .OfType<double>()
                .DefaultIfEmpty(0d)
                .Min()
                .NewtonMeters();
        }

        internal UnsymmetricBending.TensionField? TensionFieldOfUnitMoment(Angle theta, BendingSense sense)
        {
            return UnsymmetricBending.TensionFieldOfUnitMoment(ElasticProps.EI_xx.Value, ElasticProps.EI_yy.Value, ElasticProps.EI_xy.Value, theta, sense);
        }

        /// <summary>
        /// Depth is measured along the local axes rotated by theta from cLocalV down to the lowest
        /// point, clamped at zero when every point lies above cLocalV; an empty list makes Max
        /// throw.
        /// </summary>
        public static Length CalculateMaxBendingDepth(List<Point> points, Length cLocalV, Angle theta)
        {
            return UnitMath.Max(
                Length.Zero,
                points
                    .Select(pt => pt.ToLocal(theta))
                    .Select(local => cLocalV - local.Y)
                    .Max());
        }
    }
}
