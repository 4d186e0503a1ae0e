using System.Runtime.CompilerServices;
using ZalroNo.Section.Analysis.Solvers;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Axial;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using Force = UnitsNet.Force;
using Length = UnitsNet.Length;
using Area = UnitsNet.Area;
using Angle = UnitsNet.Angle;
using Torque = UnitsNet.Torque;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Geometric concrete-section analysis around an immutable mesh and point set. Analyses produce fresh result objects; loads are the caller's.
/// </summary>
public partial class ConcreteSection
{
    #region Ultimate

    /// <summary>
    /// Solves the neutral axis that balances the axial force at this direction and checks the residual the solved
    /// state reports; a state left out of balance beyond a relative tolerance is reported as an error, not returned.
    /// </summary>
    private UltimateBendingResults SolvedUltimateBendingCapacity(Force nComp, Angle theta, CancellationToken ct)
    {
        UltimateBendingResults solved = default!;

        // The bounds the neutral axis may run over are set by the section's full depth in this direction.
        Length maxDepth = GetCachedExtremeFibre(theta).Item2;
        // Which bound rule applies depends only on whether strain-capped bars exist.
        Solvers.NeutralAxisBounds bounds = UltimateDepthBounds(maxDepth);
        // The root sought is where the section's axial force equals nComp. The resultant moment is
        // passed alongside.
        var pivotSwitch = SolveAcrossThePivotSwitch(actions => nComp.Newtons - actions.N.Newtons, bounds, theta, actions => actions.M_xy.NewtonMeters, ct);
        switch (pivotSwitch)
        {
            case SwitchSolve.Balanced balanced:
                solved = balanced.State;
                break;
            // No root between the bounds means the force lies outside the section's reachable
            // range.
            case SwitchSolve.NoRoot:
                throw CapacityExceededError(theta, bounds, nComp, ct);
            case SwitchSolve.Failed failed:
                throw NonConvergenceError("Analysis failed. The solver could not find a neutral axis that satisfies equilibrium for the cross-section.",
                    nameof(UltimateBendingCapacity), bounds, nComp.Newtons, failed.Diagnostics.Inner);
            default:
                // A SwitchSolve case without a branch here throws rather than returning the
                // default state.
                throw new SwitchExpressionException(pivotSwitch);
        }

        double residual = System.Math.Abs(nComp.Newtons - solved.N.Newtons);
        double N_scale = InternalForceScale_N(solved, theta, ct);
        // The tolerance is 0.1% of the internal force scale, so the 3500 kN example allows 3.5 kN
        // of residual.
        if (residual > EquilibriumTolerance * N_scale) // hephaestus:allow
            throw OutOfBalance(
                $"The neutral axis found leaves the section's forces {residual / 1e3:G3} kN out of balance, {residual / N_scale * 100:F2}\u202F% of the {N_scale / 1e3:G4} kN they carry, so no capacity is reported. " +
                SendTheProjectFile,
                solved, nComp.Newtons);

        return solved;
    }

    /// <summary>
    /// The scale of the section's internal forces: the concrete's compression resultant plus the remainder of the
    /// axial force carried by everything else. A section without a concrete resultant is scaled by its axial force alone.
    /// </summary>
    private double InternalForceScale_N(UltimateBendingResults state, Angle theta, CancellationToken ct)
    {
        // The two negations cancel, so this is the concrete's own axial sum. With no concrete
        // resultant it is 0, and the scale falls back to the section's axial force alone.
        double compressionN = -UltimateConcreteResultant(state, theta, ct)?.resultant.Newtons ?? 0;
        // Summing the two parts keeps the scale from collapsing when they cancel. For example,
        // 2000 kN of concrete compression with N = 500 kN gives 2000 + 1500 = 3500 kN. N alone
        // would give 500 kN, and a zero axial force would give no scale at all.
        return System.Math.Abs(compressionN)
               + System.Math.Abs(state.N.Newtons - compressionN);
    }

    /// <summary>
    /// An out-of-balance state, logged once at the point it is found and returned as the error to throw.
    /// </summary>
    private static OutOfBalanceError OutOfBalance(string message, UltimateBendingResults state, double target)
    {
        // The state is logged here so the caller's throw need not log it again.
        AnalysisLog.Error(message, complication: null, depthOfNeutralAxis: state.depth_NA.Meters, axialForceOfInterest: target);
        return new OutOfBalanceError(message, state.depth_NA.Meters, target);
    }

    /// <summary>
    /// The interval a neutral axis may run over: down to the fibre at or above which the face can continue, up to where even
    /// that cannot clear strain-capped bars (see <see cref="Solvers.NeutralAxisBounds"/>).
    /// </summary>
    private protected Solvers.NeutralAxisBounds UltimateDepthBounds(Length maxDepth) =>
        HasStrainLimitedReinforcement
            ? Solvers.NeutralAxisBounds.PivotingOnAReinforcementStrainLimit(maxDepth, ConcreteUltimateStrain, ConcreteBracketSaturationStrain)
            : Solvers.NeutralAxisBounds.SaturatingTheFarFibre(maxDepth, ConcreteUltimateStrain, ConcreteBracketSaturationStrain);

    /// <summary>
    /// The ultimate strain plane for a trial neutral axis. Where the section has a pivot strain
    /// (<see cref="CompressionPivotStrain"/>) and the neutral axis lies below the section's full depth, the plane turns
    /// on that pivot strain. Otherwise the concrete crushing governs, unless a strain-capped bar reaches its strain limit
    /// first, in which case the plane turns on that bar.
    /// </summary>
    private protected UltimateStrainPlane UltimatePlane(Point extremeFibre_Local, Length depth_NA, Angle theta)
    {
        Point centroidOnNA_WRT_local = PointOnNeutralAxis(extremeFibre_Local, depth_NA, theta);

        double oneOverDepth_NA_m = depth_NA.Meters;

        if (CompressionPivotStrain is { } pivotStrain)
        {
            double faceDepth_m = GetCachedExtremeFibre(theta).Item2.Meters;

            // Only a neutral axis below the section's full depth puts the whole of it in compression; then the plane
            // turns on the pivot strain.
            if (oneOverDepth_NA_m > faceDepth_m)
            {
                // With a pivot strain of 0.002 and an ultimate strain of 0.0035, this is 3/7 of
                // the face depth, about 0.214 m for a 0.5 m section. The result carries the face
                // depth's units.
                double faceStrain = faceDepth_m * (1 - pivotStrain / ConcreteUltimateStrain);

                return UltimateStrainPlane.AtCompressionPivot(centroidOnNA_WRT_local, depth_NA, theta, pivotStrain, faceStrain, ElasticCentroid);
            }
        }

        // Without a pivot strain, an infinite depth means uniform compression where no bar is in
        // tension, so concrete crushing governs.
        if (!HasStrainLimitedReinforcement || double.IsPositiveInfinity(oneOverDepth_NA_m))
            return UltimateStrainPlane.AtConcreteCrushing(centroidOnNA_WRT_local, depth_NA, theta, ConcreteUltimateStrain, ElasticCentroid);

        // The plane turns on the strain-capped bar below the neutral axis that reaches its strain limit at the least
        // concrete strain, provided that happens before the concrete crushes.
        double cosine = System.Math.Cos(theta.Radians);
        double sine = System.Math.Sin(theta.Radians);
        double faceDepth = extremeFibre_Local.Y.Meters;

        (InclinedTopBranch Branch, double Depth, double ConcreteStrainAtSaturation)? turning = default;

        foreach (var (centroid, branch) in _strainLimitedBars)
        {
            double barDepth = DepthBelowTheFace(faceDepth, centroid, cosine, sine);

            // A bar at or above the neutral axis is not in tension. A neutral axis at or deeper
            // than the meeting depth lets the concrete crush before the bar saturates, so that bar
            // cannot turn the plane.
            if (barDepth <= oneOverDepth_NA_m || !(oneOverDepth_NA_m < DepthWhereTheConcreteMeetsIt(barDepth, branch)))
                continue;

            // This is the strain gradient at which the bar just reaches its limit. The face strain
            // is this gradient times the neutral axis depth, which every bar shares, so the least
            // gradient also picks the least face strain.
            double saturationConcreteStrain = branch.StrainLimit / (barDepth - oneOverDepth_NA_m);

            // On a tie the earlier bar is kept.
            if (turning is { ConcreteStrainAtSaturation: var reached } && saturationConcreteStrain >= reached)
                continue;

            turning = (branch, barDepth, saturationConcreteStrain);
        }

        if (turning is { } chosen)
            return UltimateStrainPlane.AtReinforcementStrainLimit(centroidOnNA_WRT_local, depth_NA, theta, chosen.Branch, chosen.Depth.Meters(), ElasticCentroid);

        // This branch is reached only by a depth at or below zero, or NaN, with no qualifying bar.
        // A positive depth falls through to concrete crushing.
        if (!(oneOverDepth_NA_m > 0))
            throw new ArgumentException("No reinforcement lies below a neutral axis at or above the compression face.", nameof(depth_NA));

        // No strain-capped bar saturates before the concrete crushes, so the concrete crushing governs.
        return UltimateStrainPlane.AtConcreteCrushing(centroidOnNA_WRT_local, depth_NA, theta, ConcreteUltimateStrain, ElasticCentroid);
    }

    /// <summary>
    /// How close the section runs to its ultimate state under a strain field: the larger of the concrete's share
    /// (<see cref="ConcreteUltimateStrainShare"/>) and the strain-capped bars' share (<see cref="BarStrainLimitShare"/>).
    /// </summary>
    private double UltimateStrainShare(StrainField strainAt) =>
        System.Math.Max(ConcreteUltimateStrainShare(strainAt), BarStrainLimitShare(strainAt));

    /// <summary>
    /// The compression side's half of <see cref="UltimateStrainShare"/>: the most compressed point's strain over
    /// <see cref="ConcreteUltimateStrain"/>, plus, where a pivot strain applies and every point is compressed, the least
    /// compressed point's strain measured against the pivot strain.
    /// </summary>
    private double ConcreteUltimateStrainShare(StrainField strainAt)
    {
        double faceStrain = double.NegativeInfinity;
        double pivotStrain = double.PositiveInfinity;

        foreach (Point point in Points)
        {
            double strain = strainAt(point.X.Meters, point.Y.Meters);
            faceStrain = System.Math.Max(faceStrain, strain);
            pivotStrain = System.Math.Min(pivotStrain, strain);
        }

        // A least strain at or below zero means some point is not compressed, so only the face
        // share counts.
        if (CompressionPivotStrain is not { } split || pivotStrain <= 0)
            return faceStrain / ConcreteUltimateStrain;

        // Take a pivot strain of 0.002, an ultimate strain of 0.0035, a face strain of 0.003 and a
        // least strain of 0.001. This gives 0.857 + 0.5 × 0.429 ≈ 1.07.
        return faceStrain / ConcreteUltimateStrain + pivotStrain / split * (1 - split / ConcreteUltimateStrain);
    }

    /// <summary>
    /// The bar-limited side's share of <see cref="UltimateStrainShare"/>: how close the most tensioned of the
    /// strain-limited bars in <see cref="_strainLimitedBars"/> runs into its own
    /// <see cref="InclinedTopBranch.StrainLimit"/>.
    /// </summary>
    private double BarStrainLimitShare(StrainField strainAt)
    {
        // With no strain-capped bars this stays at negative infinity, so the concrete's share
        // always wins the Max.
        double tensionedStrain = double.NegativeInfinity;

        foreach (var (centroid, branch) in _strainLimitedBars)
        {
            double strain = strainAt(centroid.X.Meters, centroid.Y.Meters);
            // Tension is negative strain here. The negation makes a bar in tension score a
            // positive share and a compressed bar a negative one.
            tensionedStrain = System.Math.Max(tensionedStrain, -strain / branch.StrainLimit);
        }

        return tensionedStrain;
    }

    /// <summary>
    /// The depth of a point below the compression face along a rotated axis (see <see cref="PivotSwitchDepth"/>).
    /// </summary>
    private static double DepthBelowTheFace(double compressionFace, Point centroid, double cos, double sin) =>
        compressionFace - (centroid.Y.Meters * cos - centroid.X.Meters * sin);

    /// <summary>
    /// The neutral axis depth at which a bar at <paramref name="barDepth"/> below the face reaches its strain limit
    /// just as the compression face reaches <see cref="ConcreteUltimateStrain"/>.
    /// </summary>
    private double DepthWhereTheConcreteMeetsIt(double barDepth, InclinedTopBranch branch) =>
        ConcreteUltimateStrain * barDepth / (ConcreteUltimateStrain + branch.StrainLimit);

    /// <summary>
    /// The deepest neutral axis depth, in a direction, at which a strain-capped bar below the compression face reaches
    /// its strain limit as the concrete crushes, or <see langword="null"/> where no such bar lies below the face.
    /// </summary>
    private double? PivotSwitchDepth(Point extremeFibre_Local, Angle theta)
    {
        // A bar's depth below the face does not depend on the neutral axis's depth, so each bar gives one depth at
        // which it saturates as the concrete crushes; the deepest of them is kept.
        double cosTheta = System.Math.Cos(theta.Radians);
        double sinTheta = System.Math.Sin(theta.Radians);
        double faceDepth = extremeFibre_Local.Y.Meters;

        double? deepest = null;

        foreach (var (centroid, branch) in _strainLimitedBars)
        {
            double barDepth = DepthBelowTheFace(faceDepth, centroid, cosTheta, sinTheta);

            // A bar at or above the face never reaches its strain limit in tension.
            if (barDepth <= 0)
                continue;

            // Take an ultimate strain of 0.0035, a strain limit of 0.02 and a bar 0.5 m below the
            // face: this is 0.0035 × 0.5 / 0.0235 ≈ 0.074 m.
            double pivotAtThisBar = DepthWhereTheConcreteMeetsIt(barDepth, branch);

            // The negated comparison keeps the first bar on a tie and also passes over a NaN
            // depth.
            if (deepest is { } reached && !(pivotAtThisBar > reached))
                continue;

            deepest = pivotAtThisBar;
        }

        return deepest;
    }

    /// <summary>
    /// The pivot of the ultimate strain plane at this neutral axis depth and direction.
    /// </summary>
    public UltimatePivot UltimatePivotAt(Length depth_NA, Angle theta) =>
        UltimatePlane(GetCachedExtremeFibre(theta).Item1, depth_NA, theta).Pivot;

    /// <summary>
    /// The extreme fibre strain of the ultimate strain plane at this neutral axis depth and direction.
    /// </summary>
    public double UltimateExtremeFibreStrain(Length depth_NA, Angle theta) =>
        UltimatePlane(GetCachedExtremeFibre(theta).Item1, depth_NA, theta).ExtremeFibreStrain;

    private AxialCapacityExceededError CapacityExceededError(Angle theta, Solvers.NeutralAxisBounds bounds, Force nComp, CancellationToken ct)
    {
        AnalysisLog.NonConvergence(nameof(UltimateBendingCapacity), nComp.Newtons, bounds.Lower, bounds.Upper);

        // Where the applied force lies against the section's reachable range.
        Force firstLimitEngaged = -UltimateSectionActions(bounds.Upper.Meters(), theta, ct).N;
        Force fromPureTension = -UltimateSectionActions(bounds.Lower.Meters(), theta, ct).N;
        Force applied = -nComp;
        string reach =
            $"The applied axial force ({applied.Kilonewtons:F0} kN) exceeds the section's axial capacity, " +
            $"so no neutral axis satisfies equilibrium. The axial resistance range is N_Rd,c = {firstLimitEngaged.Kilonewtons:F0} kN " +
            $"(pure compression, squash) to N_Rd,t = {fromPureTension.Kilonewtons:F0} kN " +
            $"(pure tension, sum of A_s*f_yd).";
        // The applied force is labelled by whichever end of the range it lies nearer. A tie counts
        // as compression.
        AxialSense axialSense = System.Math.Abs((applied - fromPureTension).Newtons) <
                               System.Math.Abs((applied - firstLimitEngaged).Newtons)
            ? AxialSense.Tension
            : AxialSense.Compression;
        return new AxialCapacityExceededError(reach, axialSense, nComp.Newtons);
    }

    private static AnalysisError NonConvergenceError(string message, string operation, Solvers.NeutralAxisBounds bounds, double? target, Exception? inner)
    {
        AnalysisLog.NonConvergence(operation, target, bounds.Lower, bounds.Upper);
        // Where there is no inner exception, the constructor without one is used.
        return inner is null
            ? new AnalysisError(message, null, target)
            : new AnalysisError(message, inner, null, target);
    }

    public UltimateBendingResults UltimateSectionActions(Length depth_NA, CancellationToken ct = default)
    {
        return UltimateSectionActions(depth_NA, Angle.Zero, ct);
    }

    /// <summary>
    ///     Returns the section capacities under the ultimate limit state, coupled with the neutral axis depth. The
    ///     capacity has
    ///     been determined at the extreme fibre in the direction given by <paramref name="theta" />.
    /// </summary>
    /// <param name="depth_NA">
    ///     The depth of the neutral axis below the highest point of the cross-section in the direction
    ///     <paramref name="theta" />.
    /// </param>
    /// <param name="theta">
    ///     The rotation about the z-axis of the local axes of the cross-section from the global coordinate
    ///     system.
    /// </param>
    /// <param name="ct">Cancels the analysis.</param>
    /// <exception cref="ArgumentException">
    ///     <paramref name="depth_NA"/> is not a number, or is not positive for a section without strain-capped reinforcement.
    /// </exception>
    public UltimateBendingResults UltimateSectionActions(Length depth_NA, Angle theta, CancellationToken ct = default)
    {
        return UltimateSectionActions(depth_NA, theta, UltimateConcreteLaw.SectionsOwn.Instance, ct);
    }

    /// <summary>
    /// The single instance where the ultimate strain plane is assigned, built and integrated under <paramref name="law"/>, so the quantity those calls read is only ever the same quantity.
    /// </summary>
    private protected virtual UltimateBendingResults UltimateSectionActions(Length depth_NA, Angle theta, UltimateConcreteLaw law, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // && binds tighter than ||. NaN is therefore always rejected, and a depth at or below zero
        // is rejected only where no strain-capped bar can turn the plane.
        if (double.IsNaN(depth_NA.Value) || depth_NA.Value <= 0 && !HasStrainLimitedReinforcement)
            throw new ArgumentException("depth_NA must be positive.", nameof(depth_NA));

        var (extremeFibre_Local, maxDepth) = GetCachedExtremeFibre(theta);
        UltimateStrainPlane plane = UltimatePlane(extremeFibre_Local, depth_NA, theta);

        // The mesh is integrated first. The lumped bars and bonded strands are then added onto its
        // forces under the same plane's strain.
        SectionForces internalForces = IntegrateMeshedGeometries(new UltimateAnalysisContext(plane, law), extremeFibre_Local, maxDepth).forces;

        internalForces = LumpedForceIntegrator.Integrate(internalForces, LumpedReinforcementGeometries, BondedStrandGeometries, plane.StrainAt, DecompressionStrainAt, plane.CentroidX_Meters, plane.CentroidY_Meters).Forces;

        // This is the resultant moment; 30 and 40 kNm give 50 kNm.
        return new UltimateBendingResults(internalForces.N, internalForces.M_x, internalForces.M_y,
            ((internalForces.M_x.Pow(2) + internalForces.M_y.Pow(2)).Sqrt()), depth_NA, law);
    }

    /// <summary>
    /// The stress block's plateau factor for this state, read off its narrowing compression zone
    /// (<see cref="StressBlockNarrowingZone"/>); 1 where there is no such zone.
    /// </summary>
    public double StressBlockPlateauFactor(UltimateBendingResults state, Angle theta)
    {
        return StressBlockNarrowingZone(state, theta)?.PlateauFactor ?? 1;
    }

    /// <summary>
    /// The narrowing compression zone behind <see cref="StressBlockPlateauFactor"/>; null where the neutral axis depth
    /// is not positive and finite or no concrete with a narrowing stress block is in compression.
    /// </summary>
    public NarrowingCompressionZone? StressBlockNarrowingZone(UltimateBendingResults state, Angle theta)
    {
        Length depth_NA = state.depth_NA;
        if (depth_NA.Value <= 0 || double.IsPositiveInfinity(depth_NA.Value))
            return null;

        var (extremeFibre_Local, maxDepth) = GetCachedExtremeFibre(theta);
        var ctx = new UltimateAnalysisContext(UltimatePlane(extremeFibre_Local, depth_NA, theta), state.ConcreteLaw);
        return IntegrateMeshedGeometries(ctx, extremeFibre_Local, maxDepth).narrowingZone;
    }

    /// <summary>
    /// The resultant of the concrete's compression (not rebars, not strands) and its line of action as a depth below
    /// the compression face; null where the neutral axis depth is not positive and finite or the concrete carries no force.
    /// </summary>
    public (Force resultant, Length lineOfAction)? UltimateConcreteResultant(
        UltimateBendingResults state, Angle theta, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        Length depth_NA = state.depth_NA;
        if (depth_NA.Value <= 0 || !double.IsFinite(depth_NA.Value))
            return null;

        var (extremeFibre_Local, maxDepth) = GetCachedExtremeFibre(theta);
        UltimateStrainPlane plane = UltimatePlane(extremeFibre_Local, depth_NA, theta);
        var ctx = new UltimateAnalysisContext(plane, state.ConcreteLaw);

        SectionForces concrete = IntegrateMeshedGeometries(ctx, extremeFibre_Local, maxDepth).concrete;
        return ConcreteResultantOf(concrete, plane, extremeFibre_Local);
    }

    /// <summary>
    /// The resultant of a concrete sum <paramref name="concrete"/> and its depth below the compression face, derived
    /// from its own components (the resultant has zero moment about the line it acts on).
    /// </summary>
    private static (Force resultant, Length lineOfAction)? ConcreteResultantOf(SectionForces concrete, UltimateStrainPlane plane, Point extremeFibre_Local)
    {
        double N = concrete.N.Newtons;
        // The line of action is moment over force, so a zero force has none.
        if (N == 0)
            return null;

        // Moment over force offsets the resultant from the plane's centroid; 100 kNm about x on
        // 1000 kN is 0.1 m in y.
        double pointOnNA_X = plane.CentroidX_Meters + concrete.M_y.NewtonMeters / N;
        double pointOnNA_Y = plane.CentroidY_Meters + concrete.M_x.NewtonMeters / N;
        // This is the same projection the extreme fibre search uses, so it compares directly with
        // the face's local Y.
        double resultantDepth_Local_m = pointOnNA_Y * plane.CosTheta - pointOnNA_X * plane.SinTheta;
        return (-concrete.N, (extremeFibre_Local.Y.Meters - resultantDepth_Local_m).Meters());
    }

    /// <summary>
    /// Each bonded tendon's force: its area times the stress its own strain develops under
    /// <paramref name="theta"/> at neutral axis depth <paramref name="depth_NA"/>. Paired with its geometry so a caller
    /// can place the force at the tendon's own centroid.
    /// </summary>
    public IReadOnlyList<(StrandGeometry strand, Force force)> UltimateBondedStrandForces(Length depth_NA, Angle theta)
    {
        Point extremeFibre_Local = GetCachedExtremeFibre(theta).Item1;

        UltimateStrainPlane plane = UltimatePlane(extremeFibre_Local, depth_NA, theta);

        var forces = new List<(StrandGeometry strand, Force force)>();
        forces.AddRange(BondedStrandGeometries.Select(strand =>
            (
                strand,
                -(LumpedForceIntegrator.BondedStrandStress(strand, plane.StrainAt, DecompressionStrainAt) * strand.Area)
            )
        ));
        return forces;
    }

    /// <summary>
    /// The ultimate section actions of all the <see cref="MeshedGeometries"/> with the grout's correction, the stress
    /// block's plateau factor, the concrete's own sum and the narrowing compression zone, if any.
    /// </summary>
    /// <param name="maxDepth">The distance from the topmost fibre to the bottom.</param>
    private (SectionForces forces, double plateauFactor, SectionForces concrete, NarrowingCompressionZone? narrowingZone)
        IntegrateMeshedGeometries(UltimateAnalysisContext ctx, Point extremeFibre_Local, Length maxDepth)
    {
        var (total, factor, concrete, narrowingZone) = IntegrateTheMesh(ctx, extremeFibre_Local, maxDepth);
        if (Grout.IsEmpty)
            return (total, factor, concrete, narrowingZone);

        // The grout's correction joins both the whole and the concrete sum, scaled by the plateau factor where one applies.
        SectionForces correction = Grout.UltimateCorrection(ctx);
        // A factor of 1 would leave the correction unchanged.
        if (factor != 1) // hephaestus:allow
            correction = new SectionForces(correction.N * factor, correction.M_x * factor, correction.M_y * factor);

        // Adding the correction to the concrete sum too means ConcreteResultantOf and the internal
        // force scale both include the grout.
        return (total + correction, factor, concrete + correction, narrowingZone);
    }

    private (SectionForces forces, double plateauFactor, SectionForces concrete, NarrowingCompressionZone? narrowingZone)
        IntegrateTheMesh(UltimateAnalysisContext ctx, Point extremeFibre_Local, Length maxDepth)
    {
        UltimateStrainPlane plane = ctx.Plane;
        var forces = SectionForces.Zero;
        var concreteForces = SectionForces.Zero;
        var helpedOutForces = SectionForces.Zero;
        // The narrowing zone's area and its first moment about the face direction.
        double blockArea = 0;
        double blockAreaV = 0;

        RectangularStressBlock? widest = null;
        foreach (CPGeom geom in MeshedGeometries)
        {
            SectionForces blockForces = GetAnalysisSection(geom).UltimateAnalysis(ctx);
            forces += blockForces;

            if (geom.Material is Concrete)
                concreteForces += blockForces;

            // Only compressed concrete whose ultimate profile is a rectangular stress block with a narrowing zone takes part.
            if (!(blockForces.N.Newtons > 0) || double.IsPositiveInfinity(plane.DepthNA_Meters)
                || geom.Material is not Concrete nonlinearConcrete
                || ctx.ConcreteLaw(nonlinearConcrete.UltimateStressStrainProfile) is not RectangularStressBlock block
                || !(block.NarrowingZoneReduction > 0))
                continue;

            double concreteForceAtPlateau = blockForces.N.Newtons; // hephaestus:allow
            double plateauStress = block.PlateauStress.Pascals;
            // The resultant lies at the plane's centroid offset by moment over force.
            double resultantX = plane.CentroidX_Meters + blockForces.M_y.NewtonMeters / concreteForceAtPlateau;
            double resultantY = plane.CentroidY_Meters + blockForces.M_x.NewtonMeters / concreteForceAtPlateau;
            // Dividing by the plateau stress turns the force into the area it would occupy at that
            // stress; 1000 kN at 20 MPa is 0.05 m². The first moment uses the resultant's position
            // projected on the face direction.
            blockArea += concreteForceAtPlateau / plateauStress;
            blockAreaV += concreteForceAtPlateau / plateauStress * (resultantY * plane.CosTheta - resultantX * plane.SinTheta);
            helpedOutForces += blockForces;

            // The block with the least threshold strain gives the deepest split, since the split
            // depth grows as the threshold falls. Ties keep the first block.
            if (widest is null || block.ThresholdStrain < widest.ThresholdStrain)
                widest = block;
        }

        if (widest is null)
            return (forces, 1, concreteForces, null);

        // The depth where the block's threshold strain is reached; the bars' holes above it are added back, and the
        // zone's centroid then sets the plateau factor.
        double splitDepth = plane.DepthNA_Meters * (1 - widest.ThresholdStrain / plane.ExtremeFibreStrain);
        // This expresses the split as a coordinate along the plane's direction, comparable with
        // the projections in AddBackHole.
        double splitBottom = extremeFibre_Local.Y.Meters - splitDepth;
        foreach (RebarGeometry rebar in LumpedReinforcementGeometries)
            AddBackHole(rebar.Centroid, rebar.Area, plane, splitBottom, ref blockArea, ref blockAreaV);
        foreach (StrandGeometry strand in BondedStrandGeometries)
            AddBackHole(strand.Centroid, strand.Area, plane, splitBottom, ref blockArea, ref blockAreaV);

        double maxDepthMeters = maxDepth.Meters;
        // This is the zone centroid's depth below the face.
        double barCenter = extremeFibre_Local.Y.Meters - blockAreaV / blockArea;
        // The centroid depth is measured against the split depth, capped at the section's full
        // depth where the split lies below it.
        double roverUnsaturated = barCenter / System.Math.Min(splitDepth, maxDepthMeters);
        double lesserTaperStart = RectangularStressBlock.TaperPastConstantWidth(roverUnsaturated);

        double helpOutFactor = widest.PlateauFactor(roverUnsaturated, maxDepthMeters / splitDepth);

        var narrowingZone = new NarrowingCompressionZone(
            barCenter.Meters(),
            splitDepth.Meters(),
            maxDepth,
            widest.NarrowingZoneReduction,
            lesserTaperStart,
            helpOutFactor);

        // A factor of 1 leaves the forces unchanged, but the zone is still reported.
        if (helpOutFactor == 1)
            return (forces, 1, concreteForces, narrowingZone);

        // Adding (factor − 1) times the qualifying block forces scales only those forces by the
        // factor. Bars, strands and other concrete are left untouched. A factor of 0.9 removes 10%
        // of the block forces from both the whole and the concrete sum.
        double extraHelp = helpOutFactor - 1;
        return (
            new SectionForces(forces.N + helpedOutForces.N * extraHelp, forces.M_x + helpedOutForces.M_x * extraHelp, forces.M_y + helpedOutForces.M_y * extraHelp),
            helpOutFactor,
            new SectionForces(concreteForces.N + helpedOutForces.N * extraHelp, concreteForces.M_x + helpedOutForces.M_x * extraHelp, concreteForces.M_y + helpedOutForces.M_y * extraHelp),
            narrowingZone);
    }

    /// <summary>
    /// Adds the part of a bar's disk lying beyond <paramref name="bottomExtremeFibre"/> back into the narrowing zone's
    /// area and its first moment. A bar wholly on the other side leaves both untouched.
    /// </summary>
    private static void AddBackHole(Point centroid, Area area, UltimateStrainPlane plane, double bottomExtremeFibre,
        ref double blockArea, ref double blockAreaV)
    {
        // The bar's own center, read off the plane's direction.
        double depthBelow = centroid.Y.Meters * plane.CosTheta - centroid.X.Meters * plane.SinTheta;
        // The bar is treated as a disk of equal area; 314 mm² gives a radius of about 10 mm.
        double radius = System.Math.Sqrt(area.SquareMeters / System.Math.PI);
        double farSideExtent = depthBelow - bottomExtremeFibre; // how far the bar's center lies beyond the split
        // The disk lies wholly on the far side of the split and adds nothing.
        if (farSideExtent <= -radius)
            return;

        double areaOfBar, areaOfBarV;
        // The disk lies wholly on the face side, so it adds its full area at its centre.
        if (farSideExtent >= radius)
        {
            areaOfBar = area.SquareMeters;
            areaOfBarV = area.SquareMeters * depthBelow;
        }
        else
        {
            double halfChord2 = radius * radius - farSideExtent * farSideExtent;
            // This is the circular segment on the face side of the chord. With the centre on the
            // split it is πr²/2; with farSideExtent = r it is πr².
            areaOfBar = radius * radius * System.Math.Acos(-farSideExtent / radius) + farSideExtent * System.Math.Sqrt(halfChord2);
            // The second term is the segment's first moment about the disk's centre. For a half
            // disk it is 2r³/3, the half area times 4r/(3π).
            areaOfBarV = areaOfBar * depthBelow + (2.0 / 3.0) * System.Math.Pow(halfChord2, 1.5);
        }

        blockArea += areaOfBar;
        blockAreaV += areaOfBarV;
    }

    /// <summary>
    ///     The point on the neutral axis below the extreme fibre, in global coordinates
    /// </summary>
    /// <param name="depth_NA">The depth of the neutral axis from the compression face</param>
    /// <param name="theta">
    ///     The rotation about the z-axis of the local axes of the cross-section from the global
    ///     coordinate system.
    /// </param>
    /// <param name="extremeFibre_Local">The extreme fibre</param>
    private protected static Point PointOnNeutralAxis(Point extremeFibre_Local, Length depth_NA, Angle theta)
    {
        // An infinite depth has no point on the axis, so the default point is returned.
        if (depth_NA.Value == double.PositiveInfinity)
            return default;

        var centroidOnNA_WRT_local =
            new Point(extremeFibre_Local.X, extremeFibre_Local.Y - depth_NA).ToGlobal(theta);
        return centroidOnNA_WRT_local;
    }

    public static (Point extreme, Length maxDepth) CalculateExtremeFibre_Local(IEnumerable<Point> points,
        Angle theta)
    {
        double cosTheta = System.Math.Cos(theta.Radians);
        double sinTheta = System.Math.Sin(theta.Radians);
        double maxValue = double.MinValue;
        var maxPoint = default(Point);
        double minValue = double.MaxValue;

        // hephaestus:allow: segments of a locally flat boundary are collinear; the first extreme wins
        foreach (var point in points)
        {
            // This projects onto the rotated vertical; at theta = 90° it is −x.
            double depth_m = point.Y.Meters * cosTheta - point.X.Meters * sinTheta;

            if (depth_m > maxValue)
                maxPoint = point;

            maxValue = System.Math.Max(maxValue, depth_m);
            minValue = System.Math.Min(minValue, depth_m);
        }

        // The full depth is the spread of the projections; 0.25 and −0.25 give 0.5 m.
        return (maxPoint.ToLocal(theta), (maxValue - minValue).Meters());
    }

    #endregion

    #region Elastic

    /// <summary>The bending coupling this section's gross properties imply about its axes (see <see cref="UnsymmetricBending.Coupling"/>).</summary>
    public double BendingAxisCoupling =>
        UnsymmetricBending.Coupling(ElasticProps.EI_xx.Value, ElasticProps.EI_yy.Value, ElasticProps.EI_xy.Value);

    /// <summary>True where this section's gross properties imply bending about x and y is coupled.</summary>
    public bool HasCoupledBendingAxes => BendingAxisCoupling > PrincipalAxisCouplingTolerance;

    /// <summary>
    /// Which face the concrete carries tension on under the uncracked state this resultant puts the section in.
    /// The face is the one nearer the point of the concrete's largest stress; where the resultant gives no tension
    /// direction, it is decided by where the elastic centroid lies against the concrete's mid-depth
    /// (<see cref="FaceNearerTheElasticCentroid"/>).
    /// </summary>
    public BendingSense UncrackedTensionFace(Force N, Torque M_x)
    {
        // The concrete's top and bottom fibres in the direction the bending turns about (M_x).
        var fibres = ConcreteGeometries.SelectMany(g => g.Points).Select(p => p.Y.Meters).ToList();
        // Max and Min throw on an empty sequence, so at least one concrete point is required.
        double compressionFace = fibres.Max();
        double tensionFace = fibres.Min();

        // Without a tension direction, the stress field cannot pick a face.
        if (UncrackedTensionDirection(N, M_x, default) is null)
            return FaceNearerTheElasticCentroid(compressionFace, tensionFace);

        Point resultantStress = CalculateUncrackedStress(N, M_x, default).ConcreteStressField.GetMaxStress().Item1;
        double faceDepth = resultantStress.Y.Meters;
        // A point equidistant from both faces counts as tension.
        if (System.Math.Abs(faceDepth - compressionFace) < System.Math.Abs(faceDepth - tensionFace))
            return BendingSense.Hogging;
        return BendingSense.Sagging;
    }

    /// <summary>
    /// The face decided by where the elastic centroid lies against the mid-depth between <paramref name="top"/> and
    /// <paramref name="bottom"/>: above it, <see cref="BendingSense.Hogging"/>; at or below it (to displayed
    /// precision), <see cref="BendingSense.Sagging"/>.
    /// </summary>
    private BendingSense FaceNearerTheElasticCentroid(double top, double bottom)
    {
        Length offset = Length.FromMeters(ElasticCentroid.Y.Meters - (top + bottom) / 2);
        // An offset that displays as zero counts as tension, as does one below mid-depth.
        if (LengthPrecision.ShowsAsZero(offset) || !(offset > Length.Zero))
            return BendingSense.Sagging;
        return BendingSense.Hogging;
    }
    #endregion
}
