using System.Runtime.CompilerServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The lever arm z between the opposing chords of the cracked truss, partitioned by the axis the
/// shear acts on. §6.2.3(2) assumes it constant over the section for a given direction of bending,
/// so the two arms are derived at the combination once per check.
/// </summary>
public abstract record ShearLeverArm
{
    /// <summary>
    /// This is a relative tolerance. Depths of 0.5 m and 0.5000004 m differ by 4e-7, which is
    /// within 1e-6 × 0.5, so they count as coincident.
    /// </summary>
    private const double CoincidentResultants = 1e-6;

    /// <summary>
    /// The private constructor keeps every variant nested in this record.
    /// </summary>
    private ShearLeverArm() { }

    /// <summary>The lever arm for the shear the axis perpendicular to a direction takes.</summary>
    public static ShearLeverArm Solve(ConcreteSection section, Force N, Torque M_x, Torque M_y,
                                      DomainObjects.StressStrainProfiles.ParabolicRectangularProfile stressBlockParabola,
                                      Pressure flexuralTensileLimit,
                                      CancellationToken ct)
    {
        // Only this path supplies cracking; From without it skips the uncracked-section check.
        return From(section, M_x, M_y, section.SolveWorkingState(N, M_x, M_y, stressBlockParabola, ct),
                           FlexuralCracking.Under(section, N, M_x, M_y, flexuralTensileLimit));
    }

    /// <summary>
    /// Reads the lever arm off an own-section working state.
    /// </summary>
    internal static ShearLeverArm From(ConcreteSection section, Torque M_x, Torque M_y, WorkingStateOutcome outcome)
        => From(section, M_x, M_y, outcome, null);

    private static ShearLeverArm From(ConcreteSection section, Torque M_x, Torque M_y,
                                      WorkingStateOutcome outcome, FlexuralCracking? cracking)
    {
        // NonConvergence yields a record that is not a Truss, so callers get no partition from it.
        return outcome switch
        {
            WorkingStateOutcome.Converged converged
                => FromState(section, M_x, M_y, converged.State, cracking),
            WorkingStateOutcome.NoEquilibrium
                => new NoEquilibrium(section, M_x, M_y),
            WorkingStateOutcome.NonConvergence
                => new NotConverged(),
            WorkingStateOutcome.Unavailable unavailable => unavailable.Reason switch
            {
                WorkingStateUnavailability.NoBondedReinforcement => new NoTensionChord(section, M_x, M_y),
                WorkingStateUnavailability.UnbondedTendon => new NotModelled(section, M_x, M_y),
                // A stress-block concrete returns no parabola, so the lever is not solved on it.
                WorkingStateUnavailability.StressBlockConcrete
                    => throw new InvalidOperationException(
                        "The lever is solved on the parabola-rectangle this method passes, so a stress-block concrete cannot reach it."),
                _ => throw new SwitchExpressionException(unavailable.Reason),
            },
            _ => throw new SwitchExpressionException(outcome),
        };
    }

    private static ShearLeverArm FromState(ConcreteSection section, Torque M_x, Torque M_y, WorkingState state, FlexuralCracking? cracking)
    {
        var inTension = state.InTension;

        // Both resultants are checked as absent before either alone, so a state with no bending
        // maps to NoBending rather than to a missing chord.
        if (state is { Tension: null, Compression: null })
        {
            return new NoBending(section);
        }

        var tension = state.Tension;
        if (tension == null || inTension.Count == 0)
        {
            return new NoTensionChord(section, M_x, M_y);
        }

        var compression = state.Compression;
        if (compression == null)
        {
            return new NoCompressionChord(section, M_x, M_y);
        }

        // A plane with no slope has no neutral axis in the section, so the lever reads no depth off it.
        var gradient = Math.Sqrt(state.Plane.KappaX * state.Plane.KappaX + state.Plane.KappaY * state.Plane.KappaY);
        // A zero gradient would divide by zero in the depth function below.
        if (gradient == 0)
        {
            return new NoTensionChord(section, M_x, M_y);
        }

        // The force-weighted chord depth and the partition below rest on bar stresses, so the bars
        // must carry the whole tension resultant before either is taken.
        RequireTensionIsTheReinforcement(tension, inTension);

        // Depth is the strain difference from the extreme compression fibre over the gradient. A
        // difference of 0.004 over 0.01 per metre gives 0.4 m.
        Func<Point, Length> depthFromCompressedFibre
            = p => ((state.StrainAtExtremeCompressionFibre - state.Plane.StrainAt(p)) / gradient).Meters();
        var compressionDepth = depthFromCompressedFibre(compression.Position);
        var tensionDepth = depthFromCompressedFibre(tension.Position);

        // Coincident resultants form no couple, so no arm can be read off them.
        if (Math.Abs(tensionDepth.Meters - compressionDepth.Meters)
            <= CoincidentResultants * Math.Max(tensionDepth.Meters, compressionDepth.Meters))
        {
            return new NoTensionChord(section, M_x, M_y);
        }

        // The tension resultant lies shallower than the compression resultant along the plane, so
        // the couple opposes the plane's slope.
        var couplesAgainstThePlane = tensionDepth < compressionDepth;

        var geoms = section.LumpedReinforcementGeometries.Select(b => b.Geom)
            .Concat(section.BondedStrandGeometries.Select(s => s.Geom))
            .ToList();

        // The working state lists the lumped steel followed by the bonded strands
        // (ConcreteSection.SolveWorkingState).
        if (geoms.Count != state.Reinforcement.Count)
        {
            throw new InvalidOperationException(
                $"The working state holds {state.Reinforcement.Count} reinforcement entries for a " +
                $"section with {geoms.Count} bars and bonded strands; it was not solved on this section.");
        }

        IEnumerable<int> StressedInTension()
            => Enumerable.Range(0, geoms.Count).Where(i => state.Reinforcement[i].Stress > Pressure.Zero);

        // The stressed reinforcement beyond the elastic centroid from the face the moments compress;
        // with no paired moment, all of it.
        IReadOnlyList<int> Chord(ShearAxis axis, Torque pairedMoment)
        {
            var momentCompressesMax = EffectiveDepthCalculator.CompressesMaxFibre(axis, M_x, M_y);

            Length DepthUnderTheMoment(Point p)
                => EffectiveDepthCalculator.DepthFromCompressedFace(section, axis, momentCompressesMax, EffectiveDepthCalculator.Along(axis, p));

            var momentCentroidDepth = DepthUnderTheMoment(section.ElasticCentroid);

            bool BeyondTheMomentCentroid(Point p)
            {
                var beyond = DepthUnderTheMoment(p) - momentCentroidDepth;
                // A bar within display precision of the centroid does not count as beyond it.
                return beyond > Length.Zero && !LengthPrecision.ShowsAsZero(beyond);
            }

            // With no paired moment, every bar in tension forms the chord whatever its depth.
            return [.. StressedInTension().Where(i => pairedMoment.NewtonMeters == 0
                                                       || BeyondTheMomentCentroid(state.Reinforcement[i].Centroid))];
        }

        // Whether the compression resultant lies deeper than the tension resultant on this axis.
        bool CoupleFlipsOnTheAxis(ShearAxis axis, bool planeAtMax)
        {
            Length DepthOnThePlane(Point p)
                => EffectiveDepthCalculator.DepthFromCompressedFace(section, axis, planeAtMax, EffectiveDepthCalculator.Along(axis, p));

            var compressed = DepthOnThePlane(compression.Position).Meters;
            var tensile = DepthOnThePlane(tension.Position).Meters;
            // This is true only when compression is deeper than tension by more than the
            // tolerance; coincident depths do not count as a flip.
            return compressed - tensile > CoincidentResultants * Math.Max(compressed, tensile);
        }

        ShearTensilePartition PartitionOn(ShearAxis axis, double inPlaneCurvature, Torque pairedMoment)
        {
            // A curvature of exactly zero counts as compressing the max fibre.
            var planeAtMax = inPlaneCurvature >= 0;
            // When the couple runs against the plane, or flips on this axis, the compressed face
            // comes from the moment signs instead of the curvature sign.
            var atMax = couplesAgainstThePlane || CoupleFlipsOnTheAxis(axis, planeAtMax)
                ? EffectiveDepthCalculator.CompressesMaxFibre(axis, M_x, M_y)
                : planeAtMax;
            var chord = Chord(axis, pairedMoment);
            // An empty chord falls back to every bar stressed in tension.
            IReadOnlyList<int> bars = chord.Count != 0 ? chord : [.. StressedInTension()];
            var barStates = bars.Select(i => state.Reinforcement[i]).ToList();

            Length DepthOnAxis(Point p)
                => EffectiveDepthCalculator.DepthFromCompressedFace(section, axis, atMax, EffectiveDepthCalculator.Along(axis, p));

            // A chord short of the whole tension block sits at the force-weighted depth of its own bars.
            var chordCompressionDepth = DepthOnAxis(compression.Position);
            // When the chord is the whole tension block, the tension resultant's position is used
            // directly. Otherwise the chord depth is weighted by bar force: 100 kN at 0.45 m and
            // 50 kN at 0.40 m give 65/150 = 0.433 m.
            var chordTensionDepth = bars.Count == inTension.Count
                ? DepthOnAxis(tension.Position)
                : (barStates.Sum(r => DepthOnAxis(r.Centroid).Meters * (r.Stress * r.Area).Newtons)
                   / barStates.Sum(r => (r.Stress * r.Area).Newtons)).Meters();
            // The last argument is this axis's share of the plane's slope, from 0 to 1: with
            // KappaX 0.003 and KappaY 0.004 the gradient is 0.005, so the Vy share is 0.6 and the
            // Vx share 0.8.
            var origin = ShearLeverArmOrigin.SolvedOrigin.FromDepths(
                chordCompressionDepth, chordTensionDepth, Math.Abs(inPlaneCurvature) / gradient);
            var partition = EffectiveDepthCalculator.ProjectShearPartition(
                section, [.. barStates.Select(r => (r.Centroid, r.Area))], axis, origin, atMax,
                PartlyAnchoredTension.Of(bars.Select(i => geoms[i])));
            var centroidDepth = DepthOnAxis(section.ElasticCentroid);

            bool BeyondTheCentroid(Point p)
            {
                var beyond = DepthOnAxis(p) - centroidDepth;
                return beyond > Length.Zero && !LengthPrecision.ShowsAsZero(beyond);
            }

            ShearTensilePartition OnThePairedSide()
            {
                // The solved partition stands when there is no paired moment, or when some chord
                // bar has negative strain or lies beyond the centroid.
                if (pairedMoment.NewtonMeters == 0
                    || chord.Any(i => state.Plane.StrainAt(state.Reinforcement[i].Centroid) < 0
                                      || BeyondTheCentroid(state.Reinforcement[i].Centroid)))
                {
                    return partition;
                }

                // Otherwise every bar and strand beyond the centroid is taken, stressed or not,
                // and the arm is flagged as the 0.9d shortcut.
                var beyond = geoms.Where(g => BeyondTheCentroid(g.Centroid)).ToList();
                if (beyond.Count != 0)
                {
                    return EffectiveDepthCalculator.ProjectShearPartition(
                        section, [.. beyond.Select(g => (g.Centroid, g.Area))], axis,
                        new ShearLeverArmOrigin.FlaggedShortcut("$z = 0.9d$: no tension chord under this combination."),
                        atMax, PartlyAnchoredTension.Of(beyond));
                }

                // Nothing lies beyond the centroid, so the tension face is unreinforced.
                return partition.OnUnreinforcedTensionFace();
            }

            var result = OnThePairedSide();
            // cracking is null on the internal From path, so the uncracked case is only reached
            // through Solve. The face checked is the one opposite the compressed face.
            if (result.UnreinforcedTensionFace && cracking != null && !cracking.Cracks(axis, !atMax))
            {
                return result.OnAnUncrackedSection();
            }

            return result;
        }

        // Shear along y pairs with KappaX and M_x, and shear along x pairs with KappaY and M_y.
        var leverForVy = PartitionOn(ShearAxis.Vy, state.Plane.KappaX, M_x);
        var leverForVx = PartitionOn(ShearAxis.Vx, state.Plane.KappaY, M_y);

        // The recorded tension chord is the one for shear along y only.
        return new Solved(leverForVy, leverForVx, section,
                          [.. Chord(ShearAxis.Vy, M_x).Select(i => geoms[i])]);
    }

    /// <summary>
    /// The reinforcement in tension is the tension block: the sum of the forces over the bars and
    /// strands in tension has to be the tension resultant.
    /// </summary>
    private static void RequireTensionIsTheReinforcement(
        WorkingStateResultant tension, IReadOnlyList<WorkingReinforcementState> inTension)
    {
        var barForce = inTension.Sum(r => r.Stress.Pascals * r.Area.SquareMeters);
        // This is a relative tolerance of 1e-9 of the bar force. A 1,000 kN bar sum allows a
        // difference of 1 mN.
        if (Math.Abs(tension.Force.Newtons - barForce) > 1e-9 * Math.Abs(barForce))
        {
            throw new InvalidOperationException(
                $"The tension resultant ({tension.Force.Newtons} N) is not the bars and strands in tension " +
                $"({barForce} N): a meshed steel geometry or a tensile concrete law breaks the shear partition.");
        }
    }

    /// <summary>
    /// The truss at the analysis combination: the partitions for the two shear axes.
    /// </summary>
    public abstract record Truss : ShearLeverArm
    {
        private protected Truss(ShearTensilePartition vy, ShearTensilePartition vx)
        {
            Vy = vy;
            Vx = vx;
        }

        /// <summary>The partition the shear along y is taken through.</summary>
        public ShearTensilePartition Vy { get; }

        /// <summary>The partition the shear along x is taken through.</summary>
        public ShearTensilePartition Vx { get; }

        /// <summary>The partition of the truss along the axis a shear acts on.</summary>
        public ShearTensilePartition Partition(ShearAxis axis) => axis switch
        {
            ShearAxis.Vy => Vy,
            ShearAxis.Vx => Vx,
            _ => throw new SwitchExpressionException(axis),
        };

        /// <summary>
        /// The partition taken without a working state: the compressed face follows the sign of the
        /// bending moments.
        /// </summary>
        private protected static ShearTensilePartition LoadIndependent(ConcreteSection section, ShearAxis axis, Torque M_x, Torque M_y, ShearLeverArmOrigin origin)
        {
            // With zero moments, as NoBending passes them, the face comes from CompressesMaxFibre
            // on zeros.
            var compressesMax = EffectiveDepthCalculator.CompressesMaxFibre(axis, M_x, M_y);
            return EffectiveDepthCalculator.CalculateShearTensilePartition(section, axis, compressesMax).WithOrigin(origin);
        }
    }

    /// <summary>
    /// The lever arm read off a working state: both partitions and the geometries of the tension chord.
    /// </summary>
    public sealed record Solved : Truss
    {
        internal Solved(ShearTensilePartition vy, ShearTensilePartition vx,
                        ConcreteSection section, IReadOnlyList<CPGeom> inTension)
            : base(vy, vx)
        {
            Section = section;
            InTension = inTension;
        }

        /// <summary>The section the arm was read off.</summary>
        public ConcreteSection Section { get; }

        /// <summary>
        /// These are the geometries of the shear-along-y chord.
        /// </summary>
        public IReadOnlyList<CPGeom> InTension { get; }

        /// <summary>Whether the tension block holds a strand bonded to its concrete.</summary>
        public bool HoldsABondedStrand => Section.BondedStrandGeometries.Any(strand => InTension.Contains(strand.Geom));

        /// <summary>Whether the tension block holds every bonded strand.</summary>
        public bool HoldsEveryBondedStrand => Section.BondedStrandGeometries.All(strand => InTension.Contains(strand.Geom));

        /// <summary>The lumped bars in the tension block.</summary>
        public IEnumerable<RebarGeometry> BarsInTension
            => Section.LumpedReinforcementGeometries.Where(bar => InTension.Contains(bar.Geom));

        /// <summary>The lumped bars outside the tension block.</summary>
        public IEnumerable<RebarGeometry> BarsOutsideTension
            => Section.LumpedReinforcementGeometries.Where(bar => !InTension.Contains(bar.Geom));
    }

    /// <summary>
    /// The working state did not converge, so no tension block or arm is reported.
    /// </summary>
    public sealed record NotConverged : ShearLeverArm;

    /// <summary>
    /// The working state carries no bending: both arms are taken load-independent.
    /// </summary>
    public sealed record NoBending : Truss
    {
        internal NoBending(ConcreteSection section)
            : base(LoadIndependent(section, ShearAxis.Vy, Torque.Zero, Torque.Zero, ShearLeverArmOrigin.NoBendingShortcut),
                   LoadIndependent(section, ShearAxis.Vx, Torque.Zero, Torque.Zero, ShearLeverArmOrigin.NoBendingShortcut))
        {
        }
    }

    /// <summary>
    /// Both arms are taken load-independent and carry the reason the working state gives no arm.
    /// </summary>
    public abstract record Shortcut : Truss
    {
        private protected Shortcut(ConcreteSection section, Torque M_x, Torque M_y, string flag)
            : base(LoadIndependent(section, ShearAxis.Vy, M_x, M_y, new ShearLeverArmOrigin.FlaggedShortcut(flag)),
                   LoadIndependent(section, ShearAxis.Vx, M_x, M_y, new ShearLeverArmOrigin.FlaggedShortcut(flag)))
        {
            // The same text is carried by the origin of both arms.
            Flag = flag;
        }

        /// <summary>The reason the shortcut holds, the text its arms' flag carries.</summary>
        public string Flag { get; }
    }

    /// <summary>
    /// No tension chord under this combination.
    /// </summary>
    public sealed record NoTensionChord : Shortcut
    {
        internal NoTensionChord(ConcreteSection section, Torque M_x, Torque M_y)
            : base(section, M_x, M_y, "$z = 0.9d$: no tension chord under this combination.")
        {
        }
    }

    /// <summary>
    /// No compression chord under this combination.
    /// </summary>
    public sealed record NoCompressionChord : Shortcut
    {
        internal NoCompressionChord(ConcreteSection section, Torque M_x, Torque M_y)
            : base(section, M_x, M_y, "$z = 0.9d$: no compression chord under this combination.")
        {
        }
    }

    /// <summary>
    /// The working state has no equilibrium under this combination: the bending capacity is exceeded.
    /// </summary>
    public sealed record NoEquilibrium : Shortcut
    {
        internal NoEquilibrium(ConcreteSection section, Torque M_x, Torque M_y)
            : base(section, M_x, M_y, "$z = 0.9d$: bending capacity exceeded, lever arm not solvable.")
        {
        }
    }

    /// <summary>
    /// The section holds unbonded tendons, for which the lever arm is not solvable.
    /// </summary>
    public sealed record NotModelled : Shortcut
    {
        internal NotModelled(ConcreteSection section, Torque M_x, Torque M_y)
            : base(section, M_x, M_y, "$z = 0.9d$: lever arm not solvable with unbonded tendons.")
        {
        }
    }
}
