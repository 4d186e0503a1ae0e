using ZalroNo.Section.Analysis.Diagnostics;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.Analysis.Solvers;
using ZalroNo.Section.DomainObjects.Axial;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics;
using MathNet.Numerics.RootFinding;
using NetTopologySuite.Geometries;
using NetTopologySuite.Simplify;
using System.Numerics;
using System.Runtime.InteropServices;
using UnitsNet;
using UnitsNet.Units;
using Force = UnitsNet.Force;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;

namespace ZalroNo.Section.Analysis;

public partial class ConcreteSection
{
    /// <summary>
    /// The section's pure axial capacity along one sense: the demand-signed limiting axial force and the governing limit.
    /// </summary>
    /// <param name="sense">The axial sense the capacity is demanded along.</param>
    /// <param name="ct">Cancellation, observed throughout the solve.</param>
    /// <returns>The pure axial resistance for the requested sense.</returns>
    public PureAxialResistance GetPureAxialResistance(AxialSense sense, CancellationToken ct = default)
    {
        // Sections with only meshed material are refused before any solve is attempted.
        RequireBondedReinforcement("Pure axial resistance requires lumped (discrete) reinforcement or bonded strands; meshed-only sections are not supported.");

        var theta = Angle.Zero;
        // The extreme fibre at zero angle fixes the depth scale used for the bounds and the
        // concentricity test.
        var (_, maxDepth) = GetCachedExtremeFibre(theta);
        var bounds = UltimateDepthBounds(maxDepth);
        var fullyPlastic = FullyPlasticAxialResistanceAt(sense, theta, bounds, ct);

        // A plateau that carries no moment about the elastic centroid is concentric: its eccentricity is zero, so the answer is the
        // plateau's n_Rd itself.
        if (IsConcentricAtThePlateau(fullyPlastic, maxDepth))
        {
            return new PureAxialResistance.AtFullyPlasticLimit(fullyPlastic);
        }

        // The zero-moment depth seeds one end of the bracket, tightening it from the full bounds without changing the answer - the
        // root is still found inside it at full precision.
        var zeroMomentDepth = UltimateBendingCapacityEngine(Force.Zero, theta, ct).depth_NA.Meters;
        // A deeper neutral axis compresses more of the section. The compressive root therefore
        // lies above the zero-moment depth and the tensile root below it.
        var neutralAxisBounds = sense == AxialSense.Compression
            ? NeutralAxisBounds.Explicit(zeroMomentDepth, bounds.Upper)
            : NeutralAxisBounds.Explicit(bounds.Lower, zeroMomentDepth);

        // Compression is negative in this library's sign convention, hence the sign coercion
        // when tagging the result with its demanded axial sense
        var demandSign = sense == AxialSense.Compression ? 1 : -1;
        // These words only label the messages built in ResistanceAtBalance.
        var (demandedSense, otherSense) = sense == AxialSense.Compression
            ? ("compression", "tension")
            : ("tension", "compression");

        // Bisection is valid when the eccentricity is continuous in depth; across the compression pivot it need not be, so
        // `SolveAcrossThePivotSwitch` solves across that switch and reports a balanced state, no root, or a failure.
        return SolveAcrossThePivotSwitch(
                   actions => actions.M_x.NewtonMeters,
                   neutralAxisBounds, theta, AbovePivot, ct) switch
        {
            SwitchSolve.Balanced { State: var state } =>
                ResistanceAtBalance(state, fullyPlastic, maxDepth, theta, demandSign, demandedSense, otherSense, ct),
            SwitchSolve.NoRoot => new PureAxialResistance.AtFullyPlasticLimit(fullyPlastic),
            SwitchSolve.Failed failed => throw NonConvergenceError(
                "Analysis failed. The solver could not find the neutral axis at which the section's moment about its elastic centroid vanishes.",
                "GetPureAxialResistance", neutralAxisBounds, 0, failed.Diagnostics.Inner),
        };
    }

    /// <summary>
    /// The fully plastic state. Where every material sits on a single fixed-stress plateau the resistance is integrated from the plateaux
    /// directly; strands, a compression pivot under compression, a steel law without a yield plateau, or differing plateau stresses are
    /// instead settled from an engine solve at a saturating neutral-axis depth.
    /// </summary>
    private FullyPlasticAxialResistance FullyPlasticAxialResistanceAt(AxialSense sense, Angle theta, NeutralAxisBounds bounds, CancellationToken ct)
    {
        // A tendon is not fixed-stress, so the closed form below - which reads only the fixed-stress plateaux - does not describe it.
        if (CarriesPrestressingStrands || (sense == AxialSense.Compression && CompressionPivotStrain is not null))
        {
            // Under compression a compression pivot caps the strain, so the uniform plateau read
            // below does not apply.
            return SaturatedStateFromEngine(sense, theta, bounds, ct);
        }

        var concreteArea = 0d;
        var concreteFixedStress = 0d;
        var reinforcementArea = 0d;
        var reinforcementFixedStress = 0d;
        var forceN = 0d;
        var mx = 0d;
        var my = 0d;
        var elasticCentroidX = ElasticCentroid.X.Meters;
        var elasticCentroidY = ElasticCentroid.Y.Meters;

        foreach (var (material, area, centroid) in PlateauGeometries())
        {
            ct.ThrowIfCancellationRequested();

            var isConcrete = material is Concrete;
            var profile = UltimateProfileOf(material);

            // A steel law with no yield plateau has no fully plastic stress, and a concrete tension branch is never the limit
            if (profile is SteelStressStrainProfile { HasYieldPlateau: false })
            {
                // Returning here discards every sum gathered so far, so the engine alone settles
                // the state.
                return SaturatedStateFromEngine(sense, theta, bounds, ct);
            }

            if (isConcrete && sense == AxialSense.Tension)
            {
                continue;
            }

            // Under compression every material, reinforcement included, is read at the concrete
            // ultimate strain, so all pieces share one uniform strain. Under tension each profile
            // is read at its own ultimate tensile strain.
            var stress = (sense == AxialSense.Compression
                          ? profile.GetStress(ConcreteUltimateStrain)
                          : profile.GetStress(profile.UltimateTensileStrain)).Pascals;

            var areaSquareMetres = area.SquareMeters;
            var force = stress * areaSquareMetres;

            forceN += force;
            mx += force * (centroid.Y.Meters - elasticCentroidY);
            my += force * (centroid.X.Meters - elasticCentroidX);

            var magnitude = Math.Abs(stress);
            if (isConcrete)
            {
                // Plateau stresses are compared exactly. Two concrete pieces whose profiles give
                // even slightly different stresses send the whole solve to the engine, and the
                // sums gathered so far are dropped.
                if (concreteArea > 0 && concreteFixedStress != magnitude)
                {
                    return SaturatedStateFromEngine(sense, theta, bounds, ct);
                }

                concreteArea += areaSquareMetres;
                concreteFixedStress = magnitude;
            }
            else
            {
                if (reinforcementArea > 0 && reinforcementFixedStress != magnitude)
                {
                    return SaturatedStateFromEngine(sense, theta, bounds, ct);
                }

                reinforcementArea += areaSquareMetres;
                reinforcementFixedStress = magnitude;
            }
        }

        // There is at most one concrete term and one reinforcement term.
        var terms = new List<AxialPlateauTerm>(capacity: 2);
        if (concreteArea > 0)
        {
            terms.Add(new AxialPlateauTerm(AxialPlateauMaterial.Concrete,
                                           Area.FromSquareMeters(concreteArea),
                                           Pressure.FromPascals(concreteFixedStress)));
        }

        if (reinforcementArea > 0)
        {
            terms.Add(new AxialPlateauTerm(AxialPlateauMaterial.Reinforcement,
                                           Area.FromSquareMeters(reinforcementArea),
                                           Pressure.FromPascals(reinforcementFixedStress)));
        }

        // Stresses are negative in compression, so negating the sum gives an N_Rd that is positive
        // for compression and negative for tension. This matches the negation in
        // SaturatedStateFromEngine. The moments keep the library's sign.
        return new FullyPlasticAxialResistance(
            N_Rd: Force.FromNewtons(-forceN),
            AccompanyingMx: Torque.FromNewtonMeters(mx),
            AccompanyingMy: Torque.FromNewtonMeters(my),
            Terms: terms);
    }

    /// <summary>
    /// The fully plastic state read from an engine solve at a saturating neutral-axis depth: an infinitely deep neutral axis for
    /// compression, the lower depth bound for tension.
    /// </summary>
    private FullyPlasticAxialResistance SaturatedStateFromEngine(AxialSense sense, Angle theta, NeutralAxisBounds bounds, CancellationToken ct)
    {
        // Compression saturates at an unbounded depth (UnitsNet holds no infinite length), and
        // tension at the shallowest depth the bounds allow.
        var depth = sense == AxialSense.Compression
            ? Length.FromMeters(UnboundedDepth_m)
            : bounds.Lower.Meters();
        var saturated = UltimateSectionActions(depth, theta, ct);
        // An engine-settled state has no plateau breakdown, so its terms are null.
        return new FullyPlasticAxialResistance(-saturated.N, saturated.M_x, saturated.M_y, null);
    }

    /// <summary>
    /// The relative floor, as a fraction of the section depth, below which the plateau's moment arm is read as zero. It covers the
    /// floating-point noise of the fixed-stress integration.
    /// </summary>
    private const double PlateauMomentRelativeTolerance = 1e-9;

    // A plateau that balances no moment about a point loads every part of the section by the same stress over some area, so its force and
    // its stress together fix the resultant and its line of action: $e = |M(0,0)| / n_{Rd}$. The test is the moment against the plateau's
    // own force scale, so it holds for every magnitude of force; normalising by $d$ turns it into "the moment arm is too small to matter".
    private static bool IsConcentricAtThePlateau(FullyPlasticAxialResistance fullyPlastic, Length maxDepth)
    {
        var plateauForce = Math.Abs(fullyPlastic.N_Rd.Newtons);
        // With zero plateau force there is no eccentricity to test. Returning false sends the case
        // to the bracketed solve and avoids dividing by zero.
        if (plateauForce == 0.0)
        {
            return false;
        }

        // Example: with n_Rd = 1e6 N and a depth of 0.5 m, the moment arm must not exceed 5e-10 m,
        // so |M_x| must be at most 5e-4 N·m.
        return Math.Abs(fullyPlastic.AccompanyingMx.NewtonMeters) / plateauForce <= PlateauMomentRelativeTolerance * maxDepth.Meters;
    }

    /// <summary>
    /// Whether the section carries bonded prestressing strands, a party to the section's resistance that is neither a meshed material
    /// nor a lumped reinforcement bar.
    /// </summary>
    private protected virtual bool CarriesPrestressingStrands => BondedStrandGeometries.Count > 0;

    /// <summary>
    /// The section's full-plate integration flattened to (material, area, centroid) tuples. Concrete and non-prestressing reinforcement
    /// areas live here; bonded prestressing strands do not, since their stress is not a fixed-stress plateau.
    /// </summary>
    private IEnumerable<(IMaterial Material, Area Area, Point Centroid)> PlateauGeometries()
    {
        foreach (var g in MeshedGeometries)
        {
            yield return (g.Material, g.Area, g.Centroid);
        }

        foreach (var reinforcement in LumpedReinforcementGeometries)
        {
            yield return (reinforcement.Material, reinforcement.Area, reinforcement.Centroid);
        }
    }

    /// <summary>
    /// The ultimate-state law of a material: its ultimate branch for concrete, its profile otherwise.
    /// </summary>
    private static StressStrainProfile UltimateProfileOf(IMaterial material)
        => material is Concrete concrete ? concrete.UltimateStressStrainProfile : material.StressStrainProfile;

    /// <summary>
    /// The solved controlled states of one constraint, ordered by angle.
    /// </summary>
    private List<SolvedEnvelopePoint> SliceControlPoints(InteractionSliceConstraint constraint, CancellationToken ct)
    {
        var points = new List<SolvedEnvelopePoint>();

        foreach (var state in constraint.NamedStates)
        {
            points.AddRange(ConstrainedRoots(state, constraint, ct));
        }

        // States gathered from several named states are merged into a single order by angle.
        points.Sort((a, b) => a.Theta.Radians.CompareTo(b.Theta.Radians));
        return points;
    }

    /// <summary>
    /// The solved arcs with each named state installed as a vertex on the arc it lies on, so a named state is a vertex the arc traces.
    /// A state the sweep already sampled reuses that very vertex; a state it missed is woven in at its place in rank.
    /// </summary>
    private static List<SliceArc> WithNamedPointsAsVertices(List<SliceArc> arcs, IReadOnlyList<SolvedEnvelopePoint> named, InteractionSliceConstraint constraint)
    {
        var vertexLists = new List<List<SolvedEnvelopePoint>>(arcs.Count);
        foreach (var arc in arcs)
        {
            // The vertex lists are copied so that insertions never alter the caller's arcs.
            vertexLists.Add([.. arc.Vertices]);
        }

        foreach (var point in named)
        {
            // This compares references, so a state counts as a vertex only when the sweep produced
            // that very object, not merely an equal one.
            if (IsAlreadyAVertex(vertexLists, point))
            {
                continue;
            }

            // Each placement is searched against the lists as already extended, so earlier
            // insertions shift later positions correctly.
            if (PlaceOf(vertexLists, point, constraint) is (var arc, var insertAt))
            {
                vertexLists[arc].Insert(insertAt, point);
            }
        }

        var withVertices = new List<SliceArc>(arcs.Count);
        for (var i = 0; i < arcs.Count; i++)
        {
            withVertices.Add(new SliceArc(vertexLists[i], arcs[i].IsClosed));
        }

        return withVertices;
    }

    /// <summary>
    /// The arc and position at which a state falls strictly between two consecutive vertices in rank. Where several pairs bracket it,
    /// it is placed between the pair nearest to it in angle, provided their own angular span covers it to within a sweep step.
    /// </summary>
    private static (int Arc, int InsertAt)? PlaceOf(List<List<SolvedEnvelopePoint>> arcs, SolvedEnvelopePoint point, InteractionSliceConstraint constraint)
    {
        var rank = constraint.ArcOrdinal(point);
        (int Arc, int InsertAt)? best = null;
        var bestGap = double.MaxValue;
        for (var i = 0; i < arcs.Count; i++)
        {
            var vertices = arcs[i];
            for (var gap = 0; gap + 1 < vertices.Count; gap++)
            {
                var gapRank = constraint.ArcOrdinal(vertices[gap]);
                var nextRank = constraint.ArcOrdinal(vertices[gap + 1]);
                // The product is negative only when the rank lies strictly between the two vertex
                // ranks. For ranks 2 and 5, rank 3 gives (1)(-2) < 0 and is bracketed. Rank 5
                // gives zero and is skipped, so an endpoint rank is never claimed.
                if ((rank - gapRank) * (rank - nextRank) >= 0)
                {
                    continue;
                }

                // A bracket whose own angular span cannot hold the state belongs to another curve, and claiming it here would forge
                // a vertex on a curve the state does not lie on.
                var between = Math.Max(AngularDistance(point.Theta, vertices[gap].Theta),
                    AngularDistance(point.Theta, vertices[gap + 1].Theta));
                // Because the test is `>=`, the first bracket found wins a tie. The span test lets
                // the state stand at most one sweep step outside the angles of its two bracketing
                // vertices.
                if (between >= bestGap || between > AngularDistance(vertices[gap].Theta, vertices[gap + 1].Theta) + SliceSweepStep_rad)
                {
                    continue;
                }

                bestGap = between;
                best = (i, gap + 1);
            }
        }

        return best;
    }

    private static bool IsAlreadyAVertex(List<List<SolvedEnvelopePoint>> arcs, SolvedEnvelopePoint point)
    {
        foreach (var vertices in arcs)
        {
            foreach (var existing in vertices)
            {
                if (ReferenceEquals(existing, point))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The states on which one command holds its constraint, found by sweeping every position angle and refining each sign change until
    /// the constraint's residual vanishes. Both crossing directions count, since a constraint generally holds at several angles.
    /// </summary>
    private List<SolvedEnvelopePoint> ConstrainedRoots(EnvelopeControlPoint state, InteractionSliceConstraint constraint, CancellationToken ct)
    {
        // Each sweep index writes only its own slot in these arrays, so the parallel workers share
        // no other state. Faults are parked per index and the first is rethrown once the sweep
        // ends. Cancellation propagates straight away.
        var states = new UltimateBendingResults?[SliceSweepDirections];
        var residual = new double[SliceSweepDirections];
        var failures = new Exception?[SliceSweepDirections];
        SweepInParallel(SliceSweepDirections, ct, i =>
        {
            try
            {
                var angle = SweptDirection(i);
                var actions = state.StateOn(this, angle, ct);
                if (actions is null)
                {
                    // A direction with no state leaves its slot null, and both later passes skip
                    // every pair that touches it.
                    return;
                }

                states[i] = actions;
                residual[i] = constraint.Residual(actions);
            }
            catch (Exception error) when (error is not OperationCanceledException)
            {
                failures[i] = error;
            }
        });

        RethrowFirstFault(failures);

        var roots = new List<SolvedEnvelopePoint>();

        for (var i = 0; i < SliceSweepDirections; i++)
        {
            if (states[i] is { } actions && residual[i] == 0)
            {
                roots.Add(SolvedSlicePointAt(actions, SweptDirection(i), state));
            }
        }

        for (var i = 0; i < SliceSweepDirections; i++)
        {
            ct.ThrowIfCancellationRequested();

            // The modulo pairs the last direction with the first, closing the sweep into a full
            // turn.
            var j = (i + 1) % SliceSweepDirections;
            if (states[i] is null || states[j] is null)
            {
                continue;
            }

            var before = residual[i];
            var after = residual[j];

            // A root already landed on a node, so it must not be refined a second time.
            if (before == 0 || after == 0 || Math.Sign(before) == Math.Sign(after))
            {
                continue;
            }

            // SweptDirection(i + 1) rather than SweptDirection(j) keeps the wrap-round pair as an
            // increasing interval past the last sweep angle, so Brent gets a forward bracket. The
            // refined angle is brought back into range by WrappedDirection.
            if (RefineConstrainedCrossing(state, constraint, SweptDirection(i), SweptDirection(i + 1), ct) is { } extreme)
            {
                roots.Add(extreme);
            }
        }

        return roots;
    }

    private SolvedEnvelopePoint? RefineConstrainedCrossing(EnvelopeControlPoint state, InteractionSliceConstraint constraint, Angle lower, Angle upper, CancellationToken ct)
    {
        // Brent cannot be told that a direction has no state, so the objective returns zero there,
        // which Brent would accept as a root. This flag discards any result reached that way.
        var missing = false;
        double root;

        try
        {
            root = Brent.FindRoot(
                theta_rad =>
                {
                    var angle = WrappedDirection(theta_rad);
                    var actions = state.StateOn(this, angle, ct);
                    if (actions is null)
                    {
                        missing = true;
                        return 0;
                    }

                    return constraint.Residual(actions);
                },
                lower.Radians,
                upper.Radians,
                SliceAngleTolerance_rad);
        }
        catch (Exception error) when (error is NonConvergenceException or AxialCapacityExceededError)
        {
            // A crossing that fails to converge is logged and dropped, and the rest of the sweep
            // still contributes its roots.
            AnalysisLog.NonConvergence(nameof(ConstrainedRoots), null, lower.Radians, upper.Radians);
            return null;
        }

        if (missing)
        {
            return null;
        }

        // The state is solved again at the wrapped root, because the objective's evaluations are
        // not kept.
        var rootDirection = WrappedDirection(root);
        var actions = state.StateOn(this, rootDirection, ct);
        return actions is null ? null : SolvedSlicePointAt(actions, rootDirection, state);
    }

    /// <summary>
    /// The extreme state on a truncated level between two thread ports that meet at contours of the same sense, or null where there is
    /// none.
    /// </summary>
    /// <remarks>
    /// The bounding axial force is bisected between the port's level and the adjacent one while the bulge of the held curve over the
    /// closing arc, as <see cref="BulgeAt"/> measures it, still clears zero; the direction holding the constraint at the last such level
    /// is then solved for.
    /// </remarks>
    private SolvedEnvelopePoint? TruncationExtreme(List<SliceThread> threads, int portA, int portB, int level, Force[] levels, InteractionSliceConstraint.HeldMoment held, CancellationToken ct)
    {
        if (portA % 2 != portB % 2) // the two arcs meet at contours of the same sense
        {
            return null;
        }

        // Port parity picks the neighbouring level: odd ports look one level up, even ports one
        // level down. There is no neighbour past either end of the level array.
        var adjacentPortLevel = portA % 2 == 1 ? level + 1 : level - 1;
        if (adjacentPortLevel < 0 || adjacentPortLevel >= levels.Length)
        {
            return null;
        }

        // One port's thread must rise and the other's fall
        var compressedPort = threads[portA / 2].Sense == SliceCrossing.Rising ? portA : portB;
        var escortingPort = compressedPort == portA ? portB : portA;
        // If neither thread rises, compressedPort falls back to portB and this check rejects the
        // pair.
        if (threads[compressedPort / 2].Sense != SliceCrossing.Rising
            || threads[escortingPort / 2].Sense != SliceCrossing.Falling)
        {
            return null;
        }

        var compressionPortAngle = ThetaAtPort(threads, compressedPort);
        var escortingPortAngle = ThetaAtPort(threads, escortingPort);
        if (ThetaInsidePort(threads, compressedPort) is not { } compressionNextAngle
            || ThetaInsidePort(threads, escortingPort) is not { } escortingNextAngle)
        {
            return null;
        }

        var span = CyclicSpan(compressionPortAngle, escortingPortAngle);

        // The closing arc runs forward from the compression port when its span is shorter than the span between the two inner
        // directions, and back round from the escorting port otherwise
        var behindGoes = span < CyclicSpan(compressionNextAngle, escortingNextAngle);
        var arc = behindGoes
            ? new ClosingArc(compressionPortAngle, span, Sense: 1)
            : new ClosingArc(escortingPortAngle, 2 * Math.PI - span, Sense: -1);

        var higher = levels[level].Newtons;
        var lower = levels[adjacentPortLevel].Newtons;

        // Refinement needs the bulge to be positive at the port's level and negative at the
        // adjacent one. A level beyond capacity yields null and ends the search.
        if (BulgeAt(higher, arc, held, ct) is not (var bulgeAtHigher, var peakAtHigher) || bulgeAtHigher <= 0
            || BulgeAt(lower, arc, held, ct) is not (var bulgeAtLower, _)
            || bulgeAtLower >= 0)
        {
            return null;
        }

        // Bisect the bounding level over the narrowing band in which the bulge still clears it, maximising the bulge at each midpoint
        var steps = 0;
        var peak = peakAtHigher;
        // Six halvings narrow the band to 1/64 of the starting gap. For example, a 64 kN gap
        // shrinks to 1 kN.
        for (var step = 0; step < TruncationAxialBisections; step++)
        {
            ct.ThrowIfCancellationRequested();

            var midpoint = 0.5 * (higher + lower);
            if (BulgeAt(midpoint, arc, held, ct) is { BulgeMoment: >= 0 } at)
            {
                higher = midpoint;
                peak = at.Peak;
                steps++;
            }
            else
            {
                lower = midpoint;
            }
        }

        // If no midpoint kept a non-negative bulge, there is no level known to be tighter than the
        // port's own, and none is reported. Otherwise `higher` is the last level at which the
        // bulge still cleared zero.
        return steps == 0 ? null : DirectionHoldingTheSliceAt(Force.FromNewtons(higher), arc, peak, held, ct);
    }

    /// <summary>
    /// The bulge of one held curve over a sub-arc at a held axial force, and the direction at which it peaks, found by a golden-section
    /// search over the arc, or null where the axial force exceeds the section's capacity.
    /// </summary>
    private (double BulgeMoment, Angle Peak)? BulgeAt(double n_N, ClosingArc arc, InteractionSliceConstraint.HeldMoment held, CancellationToken ct)
    {
        var n = Force.FromNewtons(n_N);
        try
        {
            var lower = 0d;
            var upper = arc.Span;
            // The two interior points are reused between steps, so each of the eight steps costs
            // one new bulge evaluation. The better interior point is returned; the arc's ends are
            // never evaluated.
            var left = upper - GoldenSectionRatio * (upper - lower);
            var right = lower + GoldenSectionRatio * (upper - lower);
            var leftBulge = BulgeOf(n, arc, left, held, ct);
            var rightBulge = BulgeOf(n, arc, right, held, ct);
            for (var step = 0; step < TruncationArcRefinements; step++)
            {
                ct.ThrowIfCancellationRequested();

                if (leftBulge > rightBulge)
                {
                    upper = right;
                    right = left;
                    rightBulge = leftBulge;
                    left = upper - GoldenSectionRatio * (upper - lower);
                    leftBulge = BulgeOf(n, arc, left, held, ct);
                }
                else
                {
                    lower = left;
                    left = right;
                    leftBulge = rightBulge;
                    right = lower + GoldenSectionRatio * (upper - lower);
                    rightBulge = BulgeOf(n, arc, right, held, ct);
                }
            }

            return leftBulge > rightBulge ? (leftBulge, arc.At(left)) : (rightBulge, arc.At(right));
        }
        catch (AxialCapacityExceededError)
        {
            return null;
        }
    }

    /// <summary>
    /// The direction on the closing arc, between the bulge's peak and the arc's end, at which the held moment is met at the given axial
    /// force, or null where the peak lies beyond the arc or the solve fails.
    /// </summary>
    private SolvedEnvelopePoint? DirectionHoldingTheSliceAt(Force n, ClosingArc arc, Angle peak, InteractionSliceConstraint.HeldMoment held, CancellationToken ct)
    {
        // A peak could still lie beyond the arc's END, so measure whether it does rather than whether it is numerically off the arc
        var peakOffset = CyclicSpan(arc.From, peak);
        if (peakOffset > arc.Span)
        {
            return null;
        }

        try
        {
            // Multiplying by the arc's sense orients the residual along the arc without moving its
            // root.
            var root = Brent.FindRoot(
                t => arc.Sense * held.Residual(UltimateBendingCapacity(n, arc.At(t), ct)),
                peakOffset,
                arc.Span,
                SliceAngleTolerance_rad);
            var angle = arc.At(root);
            // The capacity is solved again at the root direction to build the reported point.
            return SolvedSlicePointAt(UltimateBendingCapacity(n, angle, ct), angle, EnvelopeControlPoint.TruncationExtreme.Instance);
        }
        catch (Exception error) when (error is NonConvergenceException or AxialCapacityExceededError)
        {
            AnalysisLog.NonConvergence(nameof(TruncationExtreme), held.Target.NewtonMeters, peakOffset, arc.Span);
            return null;
        }
    }

    /// <summary>
    /// The arc direction the thread enters on its given port, or null where the thread holds none.
    /// </summary>
    private static Angle? ThetaInsidePort(List<SliceThread> threads, int port)
    {
        var vertices = threads[port / 2].Vertices;
        if (vertices.Count < 2)
        {
            return null;
        }

        // Even ports are a thread's start and odd ports its end, so the inner direction is the
        // second vertex or the second-to-last one.
        return port % 2 == 0 ? vertices[1].Theta : vertices[^2].Theta;
    }

    private static double CyclicSpan(Angle from, Angle to)
    {
        const double Full = 2 * Math.PI;
        // C#'s % keeps the sign of the dividend, so a negative delta is shifted up by a full turn.
        // The span is therefore in [0, 2π). Example: from 6.0 rad to 0.5 rad gives -5.5, which
        // becomes about 0.78 rad. Equal angles give zero.
        var delta = (to.Radians - from.Radians) % Full;
        return delta < 0 ? delta + Full : delta;
    }

    /// <summary>
    /// The term-by-term breakdown of a solved ultimate state at a direction: the strain plane, each lumped bar's and bonded strand's
    /// contribution, the unbonded strand terms and the concrete compression resultant.
    /// </summary>
    public UltimateStateTerms GetUltimateStateTerms(UltimateBendingResults state, Angle theta)
    {
        var neutralAxisDepth = state.depth_NA;
        // This rejects zero, negative, NaN and infinite depths. A saturated state solved at
        // infinite depth therefore cannot be broken down here.
        if (neutralAxisDepth.Value <= 0 || !double.IsFinite(neutralAxisDepth.Value))
        {
            throw new ArgumentOutOfRangeException(nameof(state), neutralAxisDepth, "A solved ultimate state has a positive, finite neutral-axis depth.");
        }

        var (extremeFibre_Local, chordDistance) = GetCachedExtremeFibre(theta);
        var plane = UltimatePlane(extremeFibre_Local, neutralAxisDepth, theta);

        // The engine's own integration context: extremeFibre_Local anchors the depth axis along the NA normal.
        var (_, compressionStrain, incrementalActions, _) = IntegrateMeshedGeometries(new UltimateAnalysisContext(plane, state.ConcreteLaw), extremeFibre_Local, chordDistance);

        var lumpedTerms = new List<UltimateBarTerm>(LumpedReinforcementGeometries.Count);
        foreach (var rebar in LumpedReinforcementGeometries)
        {
            var rebarStrain = plane.StrainAt(rebar.Centroid.X.Meters, rebar.Centroid.Y.Meters);
            var rebarDepthFromCompressionFace = DepthFromCompressionFace(rebar.Centroid);
            StressStrainProfile profile = rebar.Material.StressStrainProfile;
            var rebarStress = profile.GetStress(rebarStrain);
            var forceMagnitude = rebarStress * rebar.Area;
            // As in the plateau sum, the term carries the opposite sign to stress times area.
            var incremental = -forceMagnitude;
            lumpedTerms.Add(new UltimateBarTerm(rebar, rebarDepthFromCompressionFace, rebarStrain, incremental));
        }

        var bondedStrandTerms = new List<UltimateBondedStrandTerm>(BondedStrandGeometries.Count);
        foreach (var strand in BondedStrandGeometries)
        {
            var total = plane.StrainAt(strand.Centroid.X.Meters, strand.Centroid.Y.Meters);
            var decompression = DecompressionStrainAt(strand);
            // This strain is reported for the breakdown. The force below comes from
            // BondedStrandStress, which reads both strain fields itself.
            var effectivePrestressStrain = total + LumpedForceIntegrator.EffectivePrestressStrainOffset(strand.Material, decompression);
            var stress = LumpedForceIntegrator.BondedStrandStress(strand, new StrainField(plane.StrainAt), new StrainField(DecompressionStrainAt));
            var forceMagnitude = stress * strand.Area;
            var incremental = -forceMagnitude;
            bondedStrandTerms.Add(new UltimateBondedStrandTerm(
                strand, DepthFromCompressionFace(strand.Centroid),
                total,
                strand.Material.GetPrestressStrain(),
                decompression, effectivePrestressStrain, incremental));
        }

        var unbondedTerms = UnbondedStrandTerms(DepthFromCompressionFace);

        var concreteTerm = ConcreteResultantOf(incrementalActions, plane, extremeFibre_Local) is var (forceX, depth)
                               ? new UltimateConcreteTerm(forceX, depth, compressionStrain)
                               : null;

        // Meshed reinforcement has no term of its own here, so its presence is flagged instead.
        return new UltimateStateTerms(theta, neutralAxisDepth, extremeFibre_Local.Y, ConcreteUltimateStrain, plane.Pivot, state.ConcreteLaw,
            lumpedTerms, bondedStrandTerms, unbondedTerms, concreteTerm, MeshedReinforcementGeometries.Count > 0);

        // A point's depth below the compression face, normal to the neutral axis at theta.
        Length DepthFromCompressionFace(Point point) =>
            extremeFibre_Local.Y - ZalroNo.Section.DomainObjects.Extensions.PointExtensions.ToLocal(point, theta).Y;
    }

    /// <summary>
    /// By default there are no unbonded strands. Derived sections that carry them override this.
    /// </summary>
    private protected virtual IReadOnlyList<UltimateUnbondedStrandTerm> UnbondedStrandTerms(Func<Point, Length> depthFromCompressionFace)
        => Array.Empty<UltimateUnbondedStrandTerm>();

    /// <summary>
    /// Solves the section for its working (service) state under the given actions, or reports why no working state is available.
    /// </summary>
    public WorkingStateOutcome SolveWorkingState(Force N, Torque M_x, Torque M_y, CancellationToken ct = default)
        => SolveWorkingState(N, M_x, M_y, null, WorkingStateMaxIterations, ct);

    /// <inheritdoc cref="SolveWorkingState(UnitsNet.Force, UnitsNet.Torque, UnitsNet.Torque, System.Threading.CancellationToken)"/>
    /// <param name="stressBlockParabola">An optional parabola-rectangle law handed to the working integrand; null leaves the choice to the section.</param>
    public WorkingStateOutcome SolveWorkingState(Force N, Torque M_x, Torque M_y, ParabolicRectangularProfile? stressBlockParabola, CancellationToken ct = default)
        => SolveWorkingState(N, M_x, M_y, stressBlockParabola, WorkingStateMaxIterations, ct);

    internal WorkingStateOutcome SolveWorkingState(Force N, Torque M_x, Torque M_y, ParabolicRectangularProfile? stressBlockParabola, int maxIterations, CancellationToken ct)
    {
        // Every call is counted, including those that turn out to be unavailable.
        AnalysisWorkScope.CountWorkingStateSolve();
        // The checks run in a fixed order, so a section failing several of them reports the first:
        // bonded reinforcement, then tendons, then the concrete law.
        if (!HasBondedReinforcement)
        {
            return new WorkingStateOutcome.Unavailable(new WorkingStateUnavailability.NoBondedReinforcement());
        }

        // An unbonded tendon's strain does not follow the bonded section's strain plane, so the working solve does not cover it.
        if (HasUnbondedTendons())
        {
            return new WorkingStateOutcome.Unavailable(new WorkingStateUnavailability.UnbondedTendon());
        }

        var integrand = WorkingIntegrandFor(stressBlockParabola);
        if (integrand is null)
        {
            return new WorkingStateOutcome.Unavailable(new WorkingStateUnavailability.StressBlockConcrete());
        }

        // The iteration starts from the integrand's own zero plane.
        return SolveWorkingState(integrand, N, M_x, M_y, integrand.ZeroPlane, maxIterations, ct);
    }

    /// <summary>
    /// Concrete and bonded-reinforcement axial forces at the solved section state, within the given window.
    /// </summary>
    public (Force Concrete, Force Reinforcement) WorkingNormalForcesIn(WorkingState state, ParabolicRectangularProfile? stressBlockParabola,
        Length minX, Length maxX, Length minY, Length maxY)
    {
        // With no working law there is nothing to integrate, so the call throws rather than
        // returning zero forces.
        var integrand = WorkingIntegrandFor(stressBlockParabola) ?? throw new InvalidOperationException("The solved section has no working constitutive law.");
        // X edges are exclusive and Y edges inclusive. A bar exactly on an x edge counts in no
        // window, while one on a y edge counts in both windows sharing that edge.
        var reinforcement = state.Reinforcement.Where(point => point.Centroid.X > minX && point.Centroid.X < maxX && point.Centroid.Y >= minY && point.Centroid.Y <= maxY).Sum(point => (point.Stress * point.Area).Newtons);
        return (Force.FromNewtons(integrand.NormalForceIn(state.Plane, minX.Meters, maxX.Meters, minY.Meters, maxY.Meters)), Force.FromNewtons(reinforcement));
    }
}
