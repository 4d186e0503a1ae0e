namespace ZalroNo.Section.Analysis;

using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.Analysis.Solvers;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.RootFinding;

using static UnitsNet.UnitConverter;
using static UnitsNet.Angle;
using Angle = UnitsNet.Angle;
using Length = UnitsNet.Length;
using LengthUnit = UnitsNet.Units.LengthUnit;

using Point = DomainObjects.Geometry.Point;
using Force = UnitsNet.Force;
using Serilog;

/// <summary>
/// Performs structural analysis on concrete cross-sections, including stress-strain computations, capacity evaluations,
/// and load-deformation relationships, incorporating material properties and geometric configurations.
/// </summary>
public partial class ConcreteSection
{
    private void RequireLumpedReinforcement()
    {
        RequireBondedReinforcement("An interaction slice requires lumped (discrete) reinforcement or bonded strands; meshed-only sections are not supported.");
    }

    internal Length BalancedDepthAt(Angle theta)
    {
        var extremeFibre_Local = GetCachedExtremeFibre(theta).Point;
        var (d_t, epsilon_y) = CalculateExtremeReinforcementDepthAndYieldStrain(extremeFibre_Local, theta);
        // A non-positive yield strain is rejected before it reaches the balanced-depth formula.
        if (epsilon_y <= 0.0)
            throw new InvalidOperationException("Yield strain must be greater than zero.");

        return BalancedDepth_m(d_t, epsilon_y, ConcreteUltimateStrain).Meters();
    }

    /// <summary>
    /// Deepest bonded-tendon depth measured down from the extreme compression fibre, or <c>null</c> when no tendon is bonded
    /// or none lies below the fibre.
    /// </summary>
    internal Length? TendonDecompressionDepthAt(Angle theta) =>
        TendonDecompressionDepth(GetCachedExtremeFibre(theta).Point, theta);

    /// <summary>Largest depth of a bonded tendon below the extreme fibre; null whenever none is bonded.</summary>
    private Length? TendonDecompressionDepth(Point extremeFibre_Local, Angle theta)
    {
        if (BondedStrandGeometries.Count == 0) return null;
        var depth = Length.Zero;
        foreach (var strand in BondedStrandGeometries)
        {
            var localCentroid = strand.Centroid.ToLocal(theta);
            var strandDepth = extremeFibre_Local.Y - localCentroid.Y;                  // + below the fibre
            if (strandDepth > depth) depth = strandDepth;
        }
        // A tendon lying exactly at the fibre, or every tendon above it, gives null rather than a
        // zero depth.
        return depth > Length.Zero ? depth : null;
    }

    /// <summary>
    /// The bonded tension reinforcement (bar or tendon) whose strain is the limiting extreme tension, together with the
    /// least extended bar that has reached its strain limit. Tendons enter on the same footing as lumped bars.
    /// Throws when nothing is bonded at all.
    /// </summary>
    private (ReinforcementStrainState Extreme, ReinforcementStrainState? YieldMember) TensileReinforcementAt(UltimateStrainPlane plane)
    {
        ReinforcementStrainState? extreme = null, yieldMember = null;

        foreach (var rebar in LumpedReinforcementGeometries)
        {
            var state = ReinforcementStrainAt(rebar, plane);
            // Tension strains are the most negative, so the smallest strain marks the extreme
            // tension member.
            if (extreme is null || state.Strain < extreme.Value.Strain)
                extreme = state;
            // Among bars that have reached their limit, prefer the least extended.
            if (state.AtStrainLimit && (yieldMember is null || state.Strain > yieldMember.Value.Strain))
                yieldMember = state;
        }

        // Tendons can become the extreme member but are never chosen as the yield member.
        foreach (var strand in BondedStrandGeometries)
        {
            var state = ReinforcementStrainAt(strand, plane);
            if (extreme is null || state.Strain < extreme.Value.Strain)
                extreme = state;
        }

        // A section without any reinforcement or tendons has nothing to read a strain state from.
        return extreme is { } member
            ? (member, yieldMember)
            : throw new InvalidOperationException(
                "No bonded reinforcement to read an extreme tension strain from.");
    }

    /// <summary>
    /// One lumped bar read against the plane, with its yield strain and strain limit.
    /// </summary>
    private protected static ReinforcementStrainState ReinforcementStrainAt(RebarGeometry rebar, UltimateStrainPlane plane)
    {
        double strainAt = plane.StrainAt(rebar.Centroid.X.Meters, rebar.Centroid.Y.Meters);
        return new(rebar.Centroid, rebar.Area, strainAt, PlaneYieldStrainOf(rebar), ReinforcementElement.Bar)
        { StrainLimit = rebar.Material.StressStrainProfile.StrainLimit };
    }

    /// <summary>
    /// One bonded tendon read against the plane, with its yield strain and, for an anchorage-capped profile, its cap strain.
    /// </summary>
    /// <param name="strand">The bonded tendon whose centroid the plane is evaluated at.</param>
    /// <param name="plane">The plane the tendon's strain is read off.</param>
    private protected ReinforcementStrainState ReinforcementStrainAt(StrandGeometry strand, UltimateStrainPlane plane)
    {
        double strainAt = plane.StrainAt(strand.Centroid.X.Meters, strand.Centroid.Y.Meters);
        var state = new ReinforcementStrainState(strand.Centroid, strand.Area, strainAt, PlaneYieldStrainOf(strand), ReinforcementElement.Strand) { StrainLimit = default };

        // A tendon carries no strain limit. Its only end strain is the anchorage cap below.
        state = state with { StrainLimit = null };

        // With a capped profile the curve ends at the cap, offset by the effective prestrain at the tendon's position.
        state = state with { AnchorageCapStrain = (strand.Material.StressStrainProfile as AnchorageCappedStrandProfile) is { } capped
            ? -capped.CapStrain + LumpedForceIntegrator.EffectivePrestressStrainOffset(
                strand.Material,
                DecompressionStrainAt(strand.Centroid.X.Meters, strand.Centroid.Y.Meters))
            : null };

        return state;
    }

    // ======================= Interaction-diagram slicing =======================

    /// <summary>
    /// Assembles the closed capacity curve of a held-quantity <see cref="InteractionSliceConstraint"/>.
    /// </summary>
    public SlicedInteractionCurve GetSlicedInteractionCurve(InteractionSliceConstraint constraint, CancellationToken ct = default) =>
        constraint.Solve(this, ct);

    /// <summary>
    /// Constant-axial slice through the interaction surface, computed once per axial force and shared between callers.
    /// </summary>
    internal SlicedInteractionCurve SolveConstantAxialSlice(InteractionSliceConstraint.ConstantAxial constraint, CancellationToken ct)
    {
        var key = constraint.N.Newtons;

        TaskCompletionSource<SlicedInteractionCurve> claim;
        TaskCompletionSource<SlicedInteractionCurve> shared;
        do
        {
            ct.ThrowIfCancellationRequested();

            // The key set is the unbounded set of requested force levels: bound it.
            if (!_constantAxialSlices.ContainsKey(key) && _constantAxialSlices.Count >= MaxConstantAxialSliceCacheSize)
                EvictConstantAxialSlices();

            // Continuations run asynchronously so that completing the claim never runs a waiter's
            // code inline on the solving thread.
            claim = new(TaskCreationOptions.RunContinuationsAsynchronously);
            // Exactly one caller wins GetOrAdd for a key and runs the solve. Every other caller
            // gets the winner's task and waits on it. The key is the force in newtons compared
            // exactly, so two levels that differ only in the last digit are solved separately.
            shared = _constantAxialSlices.GetOrAdd(key, claim);

            if (ReferenceEquals(shared, claim))
                return SweepSharedConstantAxialSlice(key, claim, constraint, ct);

            // Cancelling the waiter's own token throws here and leaves the owner's solve running
            // for the others.
            Task.WaitAny([shared.Task], ct);
        }
        // A cancelled owner leaves the slot free, so a waiter tries again under its own token.
        while (shared.Task.IsCanceled);

        // A faulted owner's exception reaches every waiter through this call. Only a cancelled
        // owner makes waiters retry.
        return shared.Task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Owns the shared solve, publishing its outcome to the task that registered it. On failure the entry is removed
    /// and the fault is passed to the claim in an observed way before it is rethrown.
    /// </summary>
    private SlicedInteractionCurve SweepSharedConstantAxialSlice(double key, TaskCompletionSource<SlicedInteractionCurve> claim, InteractionSliceConstraint.ConstantAxial constraint, CancellationToken ct)
    {
        try
        {
            var slice = SweepConstantAxialSlice(constraint, ct);
            claim.SetResult(slice);
            return slice;
        }
        catch (Exception ex)
        {
            // The two-argument removal drops the entry only while it still maps to this claim, so
            // a claim that another caller registered after an eviction stays in place.
            _constantAxialSlices.TryRemove(new KeyValuePair<double, TaskCompletionSource<SlicedInteractionCurve>>(key, claim));
            FailClaimObservingItsFault(claim, ex);
            throw;
        }
    }

    /// <summary>
    /// Trims the constant-axial memo down to <see cref="ChordRefinementVertexCap"/> entries.
    /// </summary>
    private void EvictConstantAxialSlices()
    {
        foreach (var stale in _constantAxialSlices.Keys.Take(_constantAxialSlices.Count - ChordRefinementVertexCap).ToList())
            _constantAxialSlices.TryRemove(stale, out _);
    }

    /// <summary> Sweeps the load direction at fixed <c>N</c> and returns the resulting capacity ring. </summary>
    /// <remarks>
    /// Directions are independent solves and run in parallel; a direction beyond the axial capacity is dead and splits the ring into arcs.
    /// </remarks>
    internal virtual SlicedInteractionCurve SweepConstantAxialSlice(InteractionSliceConstraint.ConstantAxial constraint, CancellationToken ct)
    {
        RequireLumpedReinforcement();

        var n = constraint.N;
        // The extra index is the closing direction 2π, a repeat of direction 0, so a sweep with no
        // dead direction yields a closed ring.
        const int directionCount = SliceSweepDirections + 1;
        var solved = new SolvedEnvelopePoint[directionCount];
        var failures = new Exception[directionCount];

        // Each iteration writes only its own slot of solved and failures, so the arrays need no
        // locking.
        SweepInParallel(directionCount, ct, i =>
        {
            try
            {
                var theta = SweptDirection(i);
                var forces = UltimateBendingCapacity(n, theta, ct);
                solved[i] = SolvedSlicePointAt(forces, theta);
            }
            catch (Exception ex) when (ex is not OperationCanceledException) { failures[i] = ex; }
        });

        // Structural faults propagate; axial-capacity exits only mark dead directions.
        RethrowFirstFault(failures);

        var controlPoints = SliceControlPoints(constraint, ct);

        var arcs = RingArcs(solved);

        // With no arc left, the first axial-capacity exit explains the empty slice.
        return new(WithNamedPointsAsVertices(arcs, controlPoints, constraint), controlPoints,
            arcs.Count == 0 ? failures.OfType<AxialCapacityExceededError>().FirstOrDefault() : null);
    }

    /// <summary>Sweeps the load direction at a held moment, at a fixed <c>N</c> per axial level.</summary>
    internal SlicedInteractionCurve SolveHeldMomentSlice(InteractionSliceConstraint.HeldMoment held, CancellationToken ct)
    {
        RequireLumpedReinforcement();

        var levels = AxialLevels(ct);
        var rootsByLevel = new List<SliceRoot>[levels.Length];
        var failures = new Exception[levels.Length];

        // Levels are independent sweeps sharing nothing mutable, so they run in parallel.
        SweepInParallel(levels.Length, ct, i =>
        {
            try { rootsByLevel[i] = RootsAtAxialLevel(levels[i], held, ct); }
            catch (Exception ex) when (ex is not OperationCanceledException) { rootsByLevel[i] = []; failures[i] = ex; }
        });

        // A structural fault forfeits the whole slice.
        RethrowFirstFault(failures);

        var extremes = new List<SolvedEnvelopePoint>();
        var arcs = AssembleArcs(rootsByLevel, levels, held, extremes, ct);
        var controlPoints = SliceControlPoints(held, ct);

        // Turning points found while joining threads are reported as control points as well.
        controlPoints.AddRange(extremes);
        return new(WithNamedPointsAsVertices(arcs, controlPoints, held), controlPoints, null);
    }

    /// <summary>
    /// One swept direction per index; the closing index maps to a full turn rather than back to zero.
    /// </summary>
    private static UnitsNet.Angle SweptDirection(int i) => FromRadians(i == SliceSweepDirections ? Math.Tau : i * Math.Tau / SliceSweepDirections);

    /// <summary>
    /// Axial levels of the held-moment sweep, placed at Chebyshev nodes across the axial range of the ultimate depth bounds.
    /// </summary>
    private Force[] AxialLevels(CancellationToken ct)
    {
        // The axial range is taken at direction zero only and reused for every direction of the
        // held-moment sweep.
        var extremeDepth = GetCachedExtremeFibre(UnitsNet.Angle.Zero).Item2;
        var depthBounds = UltimateDepthBounds(extremeDepth);

        var nExtremeUpper = -UltimateSectionActions(depthBounds.Upper.Meters(), UnitsNet.Angle.Zero, ct).N.Newtons;
        var nExtremeLower = -UltimateSectionActions(depthBounds.Lower.Meters(), UnitsNet.Angle.Zero, ct).N.Newtons;
        var center = 0.5 * (nExtremeUpper + nExtremeLower);
        var half = 0.5 * (nExtremeLower - nExtremeUpper);

        var levels = new Force[HeldMomentSliceAxialLevels];
        for (int i = 0; i < levels.Length; i++)
        {
            // Node i at cos((2i+1)π/(2m)).
            var chebyshev = Math.Cos(Math.PI * (2 * i + 1) / (2.0 * levels.Length));
            // Example with three levels: the nodes are cos(π/6)≈0.866, cos(π/2)=0 and
            // cos(5π/6)≈−0.866. That gives center−0.866·half, center and center+0.866·half. The
            // levels crowd toward both ends of the range, and the end forces themselves are never
            // used.
            levels[i] = Force.FromNewtons(center - half * chebyshev);
        }
        return levels;
    }

    /// <summary>
    /// All crossings of the held moment at one fixed <c>N</c>: directions exactly on the held moment, then every sign change
    /// of the residual between adjacent swept directions, refined. Failed directions are dropped.
    /// </summary>
    private List<SliceRoot> RootsAtAxialLevel(Force n, InteractionSliceConstraint.HeldMoment held, CancellationToken ct)
    {
        // Only the distinct directions are stored here. The step from the last direction back to
        // the first is reached through the modulo below.
        var solved = new UltimateBendingResults?[SliceSweepDirections];
        var residualAt = new double[SliceSweepDirections];

        for (int i = 0; i < SliceSweepDirections; i++)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                var forces = UltimateBendingCapacity(n, SweptDirection(i), ct);
                solved[i] = forces;
                residualAt[i] = held.Residual(forces);
            }
            // Beyond the section's axial capacity the direction is dead.
            catch (AxialCapacityExceededError) { solved[i] = null; }
        }

        var roots = new List<SliceRoot>();

        for (int i = 0; i < SliceSweepDirections; i++)
        {
            var forces = solved[i];
            // Unsolved directions keep a residual of 0.0, which is why the null test has to come
            // first.
            if (forces is null || residualAt[i] != 0.0) continue;   // only directions exactly on the held moment

            var theta = SweptDirection(i);
            var sense = SenseAtNode(solved, residualAt, i);
            roots.Add(new(theta, SolvedSlicePointAt(forces, theta), sense));
        }

        for (int i = 0; i < SliceSweepDirections; i++)
        {
            ct.ThrowIfCancellationRequested();
            var j = (i + 1) % SliceSweepDirections;
            if (solved[i] is null || solved[j] is null) continue;

            var a = residualAt[i];
            var b = residualAt[j];
            // Exact zeros are skipped because the node loop above already recorded them, so a
            // crossing is never counted twice.
            if (a == 0.0 || b == 0.0 || Math.Sign(a) == Math.Sign(b)) continue;   // both on, or no crossing

            // Rising means the residual goes from negative to positive as θ increases.
            var sense = a < b ? SliceCrossing.Rising : SliceCrossing.Falling;
            // For the last pair j wraps to 0, but the upper bound is passed as SweptDirection(i +
            // 1), which is 2π. This keeps the Brent bracket increasing, and WrappedDirection folds
            // the root back.
            if (RefineCrossing(n, held, SweptDirection(i), SweptDirection(i + 1), sense, ct) is { } root)
                roots.Add(root);
        }

        roots.Sort(static (a, b) => a.Theta.Radians.CompareTo(b.Theta.Radians));
        return roots;
    }

    /// <summary>
    /// The node's <b>sense</b>: which way the residual crosses zero as θ runs through it, read from the nearest non-zero
    /// residuals on either side. With no sign on either side it is a touching node.
    /// </summary>
    private static SliceCrossing SenseAtNode(UltimateBendingResults?[] solved, double[] residual, int index)
    {
        var below = NearestNonZero(solved, residual, index, step: -1);
        var above = NearestNonZero(solved, residual, index, step: +1);
        if (below is not { } b || above is not { } a) return SliceCrossing.Touching;

        if (b < 0.0 && a > 0.0) return SliceCrossing.Rising;
        if (b > 0.0 && a < 0.0) return SliceCrossing.Falling;
        return SliceCrossing.Touching;
    }

    /// <summary>
    /// The first non-zero residual walking off a node around the ring; <c>null</c> once a failed direction is reached.
    /// </summary>
    private static double? NearestNonZero(UltimateBendingResults?[] solved, double[] residual, int index, int step)
    {
        // The walk stops one short of a full turn so the node itself is never read back as its own
        // neighbour.
        for (int k = 1; k < solved.Length; k++)
        {
            // The double modulo keeps the index non-negative when step is −1. For example, index 0
            // with k = 1 on 8 directions gives ((−1 % 8) + 8) % 8 = 7.
            var j = ((index + k * step) % solved.Length + solved.Length) % solved.Length;
            if (solved[j] is null) return null;
            if (residual[j] != 0.0) return residual[j];
        }

        return null;      // every residual is zero
    }

    /// <summary>
    /// Refines one bracketed crossing of <c>θ ↦ residual(θ)</c> with Brent's method; the root carries the bracket's sense.
    /// Returns <c>null</c> when a probed direction exceeds the axial capacity.
    /// </summary>
    private SliceRoot? RefineCrossing(Force n, InteractionSliceConstraint.HeldMoment held, UnitsNet.Angle lower, UnitsNet.Angle upper, SliceCrossing sense, CancellationToken ct)
    {
        double theta_rad;
        try
        {
            theta_rad = MathNet.Numerics.RootFinding.Brent.FindRoot(
                theta =>
                {
                    var result = UltimateBendingCapacity(n, WrappedDirection(theta), ct);
                    return held.Residual(result);
                },
                lower.Radians,
                upper.Radians,
                SliceAngleTolerance_rad,
                SliceAngleMaxIterations);
        }
        catch (AxialCapacityExceededError)
        {
            return null;   // a probed direction failed: no crossing
        }
        catch (MathNet.Numerics.NonConvergenceException ex)
        {
            AnalysisLog.NonConvergence(nameof(SolveHeldMomentSlice), held.Target.NewtonMeters,
                lower.Radians, upper.Radians);
            // AnalysisError is not an axial-capacity exit, so RethrowFirstFault forfeits the whole
            // held-moment slice on non-convergence.
            throw new AnalysisError(
                "Analysis failed. The solver could not find the neutral-axis direction at which the section's resistance reaches the held moment for this slice.", ex, null, n.Newtons);
        }

        var angle = WrappedDirection(theta_rad);
        // The capacity is solved once more at the root, because Brent returns only the angle.
        return new(angle, SolvedSlicePointAt(UltimateBendingCapacity(n, angle, ct), angle), sense);
    }

    /// <summary>The Brent probe between two swept directions can reach 2π or beyond; normalise it back into [0, 2π).</summary>
    private static UnitsNet.Angle WrappedDirection(double theta_rad) => FromRadians(theta_rad >= Math.Tau ? theta_rad - Math.Tau : theta_rad);

    /// <summary>
    /// The ring of swept directions cut at its failed directions. A ring with no failure is one closed arc;
    /// otherwise the arcs run between failed directions.
    /// </summary>
    private static List<SliceArc> RingArcs(SolvedEnvelopePoint[] solved)
    {
        if (Array.TrueForAll(solved, static s => s is not null))
            return new(capacity: 1) { new(Present(solved, 0, solved.Length), true) };

        // The search covers only the distinct directions. When only the closing 2π index failed,
        // start is negative and the ring is returned as one open arc.
        var start = Array.FindIndex(solved, 0, SliceSweepDirections, static s => s is null);
        var arcs = new List<SliceArc>();
        if (start < 0)
        {
            arcs.Add(new(Present(solved, 0, SliceSweepDirections), false));
            return arcs;
        }

        List<SolvedEnvelopePoint>? current = null;
        // The walk starts just past a failed direction, so an arc never breaks at the index-0
        // seam. The closing index is never visited here.
        for (int k = 1; k <= SliceSweepDirections; k++)
        {
            var s = solved[(start + k) % SliceSweepDirections];
            if (s is not null) (current ??= []).Add(s);
            else if (current is not null) { arcs.Add(new(current, false)); current = null; }
        }
        if (current is not null) arcs.Add(new(current, false));
        return arcs;
    }

    /// <summary>
    /// Joins the crossings of successive axial levels into threads: each open thread continues with the nearest
    /// same-sense crossing of the next level, unmatched threads end, and unmatched crossings start new threads.
    /// </summary>
    private List<SliceArc> AssembleArcs(List<SliceRoot>[] rootsByLevel, Force[] levels, InteractionSliceConstraint.HeldMoment held, List<SolvedEnvelopePoint> extremes, CancellationToken ct)
    {
        var threads = new List<SliceThread>();
        var open = new List<int>();   // indices of the threads that reached the previous level

        for (int level = 0; level < rootsByLevel.Length; level++)
        {
            var roots = rootsByLevel[level];

            var candidates = new List<(double distance, int open, int root)>();
            for (int o = 0; o < open.Count; o++)
            {
                for (int r = 0; r < roots.Count; r++)
                {
                    if (threads[open[o]].Sense == roots[r].Sense)
                        candidates.Add((AngularDistance(threads[open[o]].LastTheta, roots[r].Theta), o, r));
                }
            }
            // Matching is greedy, nearest pair first. Each open thread continues at most once and
            // each crossing is taken at most once, so the outcome depends on this ordering.
            candidates.Sort((x, y) => x.distance.CompareTo(y.distance));

            var continued = new bool[open.Count];
            var taken = new bool[roots.Count];
            foreach (var (_, o, r) in candidates)
            {
                if (continued[o] || taken[r]) continue;
                continued[o] = true;
                taken[r] = true;

                var thread = threads[open[o]];
                thread.Vertices.Add(roots[r].Point);
                thread.LastTheta = roots[r].Theta;
                thread.LastLevel = level;
            }

            // Removal runs backwards so the indices still to be visited stay valid. A thread
            // dropped here is never resumed at a later level.
            for (int o = open.Count - 1; o >= 0; o--)
                if (!continued[o]) open.RemoveAt(o);

            for (int r = 0; r < roots.Count; r++)
            {
                if (taken[r]) continue;
                threads.Add(new SliceThread(roots[r], level));
                open.Add(threads.Count - 1);
            }
        }

        return JoinWhereTheCrossingsMerge(threads, levels, held, extremes, ct);
    }

    /// <summary>
    /// Pairs opposite-sense thread ends that meet at the same axial level, nearest first, solves the turning point of each
    /// pair, and walks the joined threads into arcs.
    /// </summary>
    private List<SliceArc> JoinWhereTheCrossingsMerge(List<SliceThread> threads, Force[] levels, InteractionSliceConstraint.HeldMoment held, List<SolvedEnvelopePoint> extremes, CancellationToken ct)
    {
        // Port p = 2·thread + 0 (first) | 2·thread + 1 (last).
        var partner = new int[2 * threads.Count];
        var turn = new SolvedEnvelopePoint?[2 * threads.Count];
        Array.Fill(partner, -1);

        for (int k = 0; k < levels.Length; k++)
        {
            var ends = new List<int>();
            for (int t = 0; t < threads.Count; t++)
            {
                // A thread that lives on a single level has no distinct ends to join. It is never
                // partnered and later forms an arc on its own.
                if (threads[t].FirstLevel == threads[t].LastLevel) continue;
                if (threads[t].FirstLevel == k) ends.Add(2 * t);
                if (threads[t].LastLevel == k) ends.Add(2 * t + 1);
            }

            var pairs = new List<(double, int a, int b)>();
            for (int i = 0; i < ends.Count; i++)
            {
                for (int j = i + 1; j < ends.Count; j++)
                {
                    if (threads[ends[i] / 2].Sense != threads[ends[j] / 2].Sense)
                        pairs.Add((AngularDistance(ThetaAtPort(threads, ends[i]), ThetaAtPort(threads, ends[j])), ends[i], ends[j]));
                }
            }
            pairs.Sort((a, b) => a.Item1.CompareTo(b.Item1));

            var merged = new List<(int lower, int upper)>();
            foreach (var (_, a, b) in pairs)
            {
                // The partner array persists across levels, so an end already joined at an earlier
                // level is never joined again.
                if (partner[a] != -1 || partner[b] != -1) continue;
                partner[a] = b; partner[b] = a;
                merged.Add((a, b));
            }

            // Each merge solves its turning point independently.
            var solved = new SolvedEnvelopePoint?[merged.Count];
            var turnFailures = new Exception[merged.Count];
            int atLevel = k;
            SweepInParallel(merged.Count, ct, i =>
            {
                try
                {
                    // The turning point may come back null. The two ends stay joined either way,
                    // with no extra vertex between them.
                    solved[i] = TruncationExtreme(threads, merged[i].lower, merged[i].upper, atLevel, levels, held, ct);
                }
                catch (Exception ex) when (ex is not OperationCanceledException) { turnFailures[i] = ex; }
            });

            // A structural fault forfeits the whole slice.
            RethrowFirstFault(turnFailures);

            for (int i = 0; i < merged.Count; i++)
            {
                if (solved[i] is not { } turnPoint) continue;
                turn[merged[i].lower] = turnPoint;
                turn[merged[i].upper] = turnPoint;
                extremes.Add(turnPoint);
            }
        }

        var arcs = new List<SliceArc>();
        var walked = new bool[threads.Count];

        // Open chains are walked from an unpartnered end first so that each comes out in one
        // piece. Only loops are left for the second pass.
        for (int p = 0; p < partner.Length; p++)
        {
            if (partner[p] != -1 || walked[p / 2]) continue;
            arcs.Add(WalkChain(threads, partner, turn, walked, p));
        }

        // What remains is closed loops.
        for (int t = 0; t < threads.Count; t++)
            if (!walked[t]) arcs.Add(WalkChain(threads, partner, turn, walked, 2 * t));

        return arcs;
    }

    /// <summary>
    /// Walks from a port through its thread and across partnered ends, inserting turning points, until an unpartnered
    /// end, an already walked thread, or the starting port closes the loop.
    /// </summary>
    private static SliceArc WalkChain(List<SliceThread> threads, int[] partner, SolvedEnvelopePoint?[] turn, bool[] walked, int startPort)
    {
        var points = new List<SolvedEnvelopePoint>();
        var port = startPort;
        var closed = false;

        while (true)
        {
            var t = port / 2;
            walked[t] = true;

            // Entering at the first port walks the vertices forward. Entering at the last port
            // walks them in reverse so that the chain stays continuous.
            if (port % 2 == 0)
                points.AddRange(threads[t].Vertices);
            else
                for (int v = threads[t].Vertices.Count - 1; v >= 0; v--)
                    points.Add(threads[t].Vertices[v]);

            // The thread is left by its other end, and the turning point of that join sits between
            // the two threads.
            var exit = port % 2 == 0 ? port + 1 : port - 1;
            var next = partner[exit];
            if (next == -1) break;

            if (turn[exit] is { } turnPoint) points.Add(turnPoint);

            if (next == startPort) { closed = true; break; }
            if (walked[next / 2]) break;
            port = next;
        }

        // A closed arc repeats its first point so the ring ends where it began.
        if (closed) points.Add(points[0]);
        return new SliceArc(points, closed);
    }

    private static UnitsNet.Angle ThetaAtPort(List<SliceThread> threads, int port) =>
        port % 2 != 0 ? threads[port / 2].LastTheta : threads[port / 2].FirstTheta;

    /// <summary>The solved points of a range, failed directions left out.</summary>
    private static List<SolvedEnvelopePoint> Present(SolvedEnvelopePoint[] solved, int from, int count)
    {
        var present = new List<SolvedEnvelopePoint>(count);
        for (int i = from; i < from + count; i++)
        {
            var point = solved[i];
            if (point is not null) present.Add(point);
        }
        return present;
    }

    /// <summary>Shortest angular distance between two directions, in radians.</summary>
    private static double AngularDistance(UnitsNet.Angle a, UnitsNet.Angle b)
    {
        const double fullTurn = Math.Tau;
        // Example: 0.1 rad and 6.2 rad give d = 6.1, and the result is min(6.1, 2π − 6.1) ≈ 0.183
        // rad.
        var d = Math.Abs(a.Radians - b.Radians) % fullTurn;
        return Math.Min(d, fullTurn - d);
    }

    private SolvedEnvelopePoint SolvedSlicePointAt(UltimateBendingResults forces, UnitsNet.Angle theta, EnvelopeControlPoint? controlPoint = null)
    {
        var extremeFibre_Local = GetCachedExtremeFibre(theta).Point;
        var (d_t, _) = CalculateExtremeReinforcementDepthAndYieldStrain(extremeFibre_Local, theta);
        return SolvedEnvelopePointAt(forces, theta, extremeFibre_Local, d_t, controlPoint);
    }

    /// <summary>Rethrows the first failure that is not an axial-capacity exit, keeping its stack trace.</summary>
    private static void RethrowFirstFault(Exception[] failures)
    {
        // The lowest-index fault is thrown, not the first in time, so the same failure surfaces on
        // every run.
        foreach (var failure in failures)
        {
            if (failure is null or AxialCapacityExceededError) continue;
            // ExceptionDispatchInfo keeps the original stack trace from the worker thread.
            ExceptionDispatchInfo.Throw(failure);
        }
    }

    private static ParallelOptions SweepOptions(CancellationToken ct) => BackgroundWork.Options(ct);

    private static void SweepInParallel(int count, CancellationToken ct, Action<int> solve) =>
        Parallel.For(0, count, SweepOptions(ct), solve);

    #region Polar Coordinates Moment Curvature (Mc curve, EC2, Moment–curvature API)

    public MomentCurvatureResults GetMomentCurvatureDiagram(Angle theta, Force n_target, CancellationToken ct = default) =>
        GetMomentCurvatureDiagram(theta, n_target, DefaultMomentCurvaturePoints, ct);

    /// <summary>
    /// Moment–curvature diagram about direction <paramref name="theta"/> at the axial force <paramref name="n_target"/>.
    /// Where a cracking point lies before the ultimate curvature and the concrete carries tension, the diagram is
    /// tension-stiffened; otherwise it is curvature-controlled.
    /// </summary>
    public MomentCurvatureResults GetMomentCurvatureDiagram(Angle theta, Force n_target, int nPoints, CancellationToken ct = default)
    {
        // The sign is flipped before the anchors are computed, while the results still report
        // n_target as given.
        var n_axial = -n_target;
        if (!TryComputeCurvatureAnchors(theta, n_axial, ct, out var anchors, out var nilMomentGate))
            return MomentCurvatureResults.Empty(theta, n_target, nilMomentGate);

        // A cracking point at or past the ultimate curvature is discarded and treated as no
        // cracking.
        var cracking = anchors.Cracking is { } crack && crack.Kappa < anchors.KappaU ? crack : null;

        return cracking is not null
               && cracking.M_cr.NewtonMeters > 0.0 && ConcreteCarriesTensionUpToFctm
               ? TensionStiffenedDiagram(theta, n_target, nPoints, anchors, cracking, ct)
               : CurvatureControlledDiagram(theta, n_target, nPoints, anchors, cracking, ct);
    }

    #endregion

    /// <summary>
    /// One concrete geometry with a positive mean tensile strength is enough. Every material here
    /// is cast to Concrete.
    /// </summary>
    private bool ConcreteCarriesTensionUpToFctm => ConcreteGeometries.Any(static geometry => ((Concrete)geometry.Material).MeanTensileStrength.Pascals > 0.0);
}
