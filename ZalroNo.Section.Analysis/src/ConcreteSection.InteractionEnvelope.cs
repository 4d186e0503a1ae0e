using System.Collections.Concurrent;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.Analysis.Solvers;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;


namespace ZalroNo.Section.Analysis;

/// <summary>
/// A Concrete Geometry which supports section analysis using the stress-strain integration method.
/// </summary>
public partial class ConcreteSection
{
    /// <summary>
    /// Splits steel families by the side of the line at which each member sits, and carries the depth of each side alongside its steel.
    /// </summary>
    private static (IReadOnlyList<SteelOnOneSide> Tension, IReadOnlyList<SteelOnOneSide> Compression) SteelOnEachSide(
        IReadOnlyList<SteelFamily> families,
        CompressionFrame frame,
        double lineOffset_m)
    {
        var tension = new List<SteelOnOneSide>(families.Count);
        var compression = new List<SteelOnOneSide>(families.Count);
        foreach (var family in families)
        {
            // Members are grouped one by one by centroid X against the line offset, and one
            // exactly on the line goes to compression. A family wholly on one side yields one
            // group only; an empty family yields none.
            var bySide = family.Members.GroupBy(m => ElasticMoments.Of(m).ToTensor().Centroid.X.Meters > lineOffset_m);
            foreach (var half in bySide)
            {
                var tensor = ElasticMoments.Sum(half).ToTensor();
                // EA over the family's modulus gives the area, which holds because every family
                // carries a single modulus.
                var A = Area.FromSquareMeters(tensor.EA.Newtons / family.Steel.Modulus.Pascals);
                (half.Key ? tension : compression).Add(new SteelOnOneSide(family.Steel, A, frame.DepthOf(tensor.Centroid)));
            }
        }
        return (tension, compression);
    }

    /// <summary>
    /// The compression frame of an <em>uncracked</em> section under the given actions: the <paramref name="axis"/>'s own frame, or a frame measured from the opposite face where the elastic strains rise away from the local extreme fibre.
    /// </summary>
    private CompressionFrame UncrackedFrame(UncrackedNeutralAxis axis, Force N, Torque M_x, Torque M_y)
    {
        var uncracked = new ElasticStrainPlane(N, M_x, M_y, ElasticProps.EA, ElasticProps.ReferencePoint, ElasticProps.EI_xx, ElasticProps.EI_yy, ElasticProps.EI_xy);
        var (extremeFibre_Local, sectionDepth) = CalculateExtremeFibre_Local(Points, axis.Theta);
        // The opposite face is at the same local X, one section depth lower.
        var oppositeFibre_Local = new Point(extremeFibre_Local.X, extremeFibre_Local.Y - sectionDepth);

        var extremeFibre_Global = extremeFibre_Local.ToGlobal(axis.Theta);
        var oppositeFibre_Global = oppositeFibre_Local.ToGlobal(axis.Theta);
        var extremeStrain = uncracked.StrainAt(extremeFibre_Global.X.Meters, extremeFibre_Global.Y.Meters);
        var oppositeStrain = uncracked.StrainAt(oppositeFibre_Global.X.Meters, oppositeFibre_Global.Y.Meters);

        // The frame changes only when the extreme strain is positive, the opposite strain is
        // larger still, and the tension face is not already the top local fibre.
        if (extremeStrain > 0.0 && oppositeStrain > extremeStrain && !axis.TensionFace.IsTopLocalFibre)
        {
            // Measured from the opposite face, the depth grows by the full section depth and the
            // tension face moves to the extreme fibre's local Y.
            return new CompressionFrame(axis.Theta, sectionDepth + axis.Depth, sectionDepth, new TensionFace(extremeFibre_Local.Y, true));
        }

        return new CompressionFrame(axis.Theta, axis.Depth, axis.SectionDepth, axis.TensionFace);
    }

    /// <summary>
    /// The concrete's one elastic modulus, or <see langword="null"/> where the concrete regions do not share one.
    /// </summary>
    private Pressure? OneConcreteModulus()
    {
        // Indexing the first region requires at least one concrete region.
        var concrete = ConcreteGeometries[0].Material.ElasticModulus;
        // Moduli must match exactly in pascals.
        return ConcreteGeometries.All(g => g.Material.ElasticModulus.Pascals == concrete.Pascals) ? concrete : null;
    }

    /// <summary>
    /// The steel families a section is resolved over, or <see langword="null"/> where the section cannot be resolved part by part: a meshed member makes the mesh's amalgamated tensor theirs alone, which cannot be divided into parts over again, and a family whose members disagree on their modulus has no one modulus to be resolved at.
    /// </summary>
    private IReadOnlyList<SteelFamily>? SteelFamilies()
    {
        if (MeshedReinforcementGeometries.Count != 0)
        {
            return null;
        }

        // The capacity is two because there is at most one family of bars and one of strands.
        var families = new List<SteelFamily>(2);
        if (LumpedReinforcementGeometries.Count != 0)
        {
            var modulus = OneModulus(LumpedReinforcementGeometries.Select(b => b.Material.ElasticModulus));
            if (modulus is not { } E)
            {
                return null;
            }

            var tensor = ElasticMoments.Sum(LumpedReinforcementGeometries.Select(bar => bar.Geom)).ToTensor();
            families.Add(new SteelFamily(new ElasticSteel.Bars(E, Area.FromSquareMeters(tensor.EA.Newtons / E.Pascals)), tensor, [.. LumpedReinforcementGeometries.Select(bar => bar.Geom)]));
        }

        if (BondedStrandGeometries.Count != 0)
        {
            var modulus = OneModulus(BondedStrandGeometries.Select(s => s.Material.ElasticModulus));
            if (modulus is not { } E)
            {
                return null;
            }

            var tensor = ElasticMoments.Sum(BondedStrandGeometries.Select(strand => strand.Geom)).ToTensor();
            families.Add(new SteelFamily(new ElasticSteel.BondedStrands(E, Area.FromSquareMeters(tensor.EA.Newtons / E.Pascals)), tensor, [.. BondedStrandGeometries.Select(strand => strand.Geom)]));
        }

        // With no bars and no strands this is an empty list, not null.
        return families;
    }

    /// <summary> The one modulus these members share, or <see langword="null"/> where they disagree or where there are none. </summary>
    private static Pressure? OneModulus(IEnumerable<Pressure> moduli)
    {
        Pressure? one = null;
        foreach (var modulus in moduli)
        {
            // Every modulus is compared with the first one seen. With no moduli at all, null is
            // returned.
            if (one is { } seen && seen.Pascals != modulus.Pascals)
            {
                return null;
            }

            one ??= modulus;
        }
        return one;
    }

    /// <summary>
    /// The second moment of area about a line, read off at the concrete's modulus, with every member of a steel family converted at that family's own modulus out of that same integral.
    /// </summary>
    private static (AreaMomentOfInertia Concrete, IReadOnlyList<SteelAboutTheLine> Steel) SecondMomentsAbout(
        StiffnessTensor whole, IReadOnlyList<SteelFamily> families, CompressionFrame frame, double lineOffset_m, Pressure concreteModulus)
    {
        var totalRigidity = whole.RigidityAboutTheLine(frame.NormalX, frame.NormalY, lineOffset_m);
        var steelRigidities = families.Select(f => f.Tensor.RigidityAboutTheLine(frame.NormalX, frame.NormalY, lineOffset_m)).ToList();

        // The whole tensor holds concrete and steel together, so the concrete's share is the
        // remainder. For example, 100 MN·m² in total less 20 MN·m² of steel, over 30 GPa, gives
        // about 2.67e-3 m⁴.
        var concrete = AreaMomentOfInertia.FromMetersToTheFourth((totalRigidity - steelRigidities.Sum()) / concreteModulus.Pascals);
        IReadOnlyList<SteelAboutTheLine> steel = [.. families.Zip(steelRigidities,
            (f, rigidity) => new SteelAboutTheLine(f.Steel, AreaMomentOfInertia.FromMetersToTheFourth(rigidity / f.Steel.Modulus.Pascals)))];
        return (concrete, steel);
    }

    /// <summary>
    /// Gets the ultimate strain state of the section under a given axial force, about an arbitrary neutral axis angle.
    /// </summary>
    /// <param name="N">Axial force the section carries.</param>
    /// <param name="theta">Angle of the neutral axis.</param>
    /// <returns>UltimateStrainState</returns>
    public UltimateStrainState GetUltimateStrainState(Force N, Angle theta, CancellationToken ct = default)
    {
        // The depth is first solved for the given axial force, then read back as a strain state.
        return this.GetUltimateStrainState(UltimateBendingCapacity(N, theta, ct).depth_NA, theta);
    }

    /// <summary>
    /// Gets the ultimate strain state at a given neutral axis depth, about an arbitrary neutral axis angle.
    /// </summary>
    /// <param name="depth_NA">Global depth of neutral axis measured from the verge of the compression zone.</param>
    /// <param name="theta">Angle of the neutral axis.</param>
    /// <returns>UltimateStrainState</returns>
    public UltimateStrainState GetUltimateStrainState(Length depth_NA, Angle theta)
    {
        var extremeFibre_Local = GetCachedExtremeFibre(theta).Item1;
        var plane = this.UltimatePlane(extremeFibre_Local, depth_NA, theta);

        // Bars are added before strands, so the states keep that order.
        var reinforcementStates = new List<ReinforcementStrainState>(LumpedReinforcementGeometries.Count + BondedStrandGeometries.Count);

        foreach (var bar in LumpedReinforcementGeometries)
        {
            reinforcementStates.Add(ReinforcementStrainAt(bar, plane));
        }

        foreach (var strand in BondedStrandGeometries)
        {
            reinforcementStates.Add(this.ReinforcementStrainAt(strand, plane));
        }

        // Throws where the section has neither bars nor strands.
        var effectiveDepth = CalculateExtremeReinforcementDepthAndYieldStrain(extremeFibre_Local, theta).Item1;

        return new UltimateStrainState(theta, depth_NA, ConcreteUltimateStrain, plane.Pivot, effectiveDepth, reinforcementStates);
    }

    public double? GetMomentCurvatureYieldCurvature(Angle theta, Force n_target, CancellationToken ct = default)
    {
        var N = -n_target; // Negative N indicates compression (per our API convention)

        // Returns null where the curvature anchors cannot be found.
        if (!TryComputeCurvatureAnchors(theta, N, ct, out var anchors, out _))
            return null;

        // The search is bracketed between the cracking curvature and the ultimate curvature.
        var yieldCurvature = SolveYieldCurvature(
            theta, N.Newtons, kLower: anchors.KappaCrSchedule, kUpper: anchors.KappaU, requireStrengthDrop: true, ct);

        // A yield curvature below the cracking curvature is not a yield of the cracked section.
        if (yieldCurvature < anchors.KappaCrSchedule)
            return null;

        return yieldCurvature;
    }

    /// <summary>
    /// Computes the interaction diagram for a given bending angle.
    /// </summary>
    /// <param name="theta">The angle of the neutral axis.</param>
    /// <returns>The forces at each point of the diagram.</returns>
    public List<UltimateBendingResults> GetMomentInteractionDiagram(Angle theta, CancellationToken ct = default) => GetMomentInteractionDiagram(theta, HeldMomentSliceAxialLevels, ct);

    public List<UltimateBendingResults> GetMomentInteractionDiagram(Angle theta, int nPoints, CancellationToken ct = default)
    {
        return [.. GetInteractionEnvelope(theta, nPoints, ct).Select(p => p.Forces)];
    }

    /// <summary>
    /// Computes the interaction diagram for a given bending angle, tagging each point with the physical condition at which it is reached.
    /// </summary>
    /// <param name="theta">The angle of the neutral axis.</param>
    /// <param name="ct">A <see cref="CancellationToken"/> used to cancel the sweep of the section.</param>
    /// <returns>A list of <see cref="SolvedEnvelopePoint"/>.</returns>
    public List<SolvedEnvelopePoint> GetInteractionEnvelope(Angle theta, CancellationToken ct = default) => GetInteractionEnvelope(theta, HeldMomentSliceAxialLevels, ct);

    /// <summary>
    /// Computes the interaction diagram of a section bent about a given angle, with nPoints per slice of held axial force tagged with the condition at which it is reached.
    /// </summary>
    public List<SolvedEnvelopePoint> GetInteractionEnvelope(Angle theta, int nPoints, CancellationToken ct = default)
    {
        // The key compares the angle's radians exactly, so angles that differ only in the last bit
        // are cached and swept separately.
        var key = (theta.Radians, nPoints);

        // The first caller to claim a key sweeps its envelope; every other caller waits on that claim rather than repeating the work.
        while (true)
        {
            ct.ThrowIfCancellationRequested();

            if (!_interactionEnvelopes.TryGetValue(key, out var claim))
            {
                // Bounded cache: once the cap is reached new (θ, nPoints) keys are sent straight to a fresh, uncached sweep rather than retained, so a sweep over many distinct key combinations cannot grow the envelope cache without limit. Every key already cached stays served from it.
                // Past the cap no claim is made, so concurrent callers of the same uncached key
                // each sweep it themselves.
                if (_interactionEnvelopes.Count >= MaxInteractionEnvelopeCacheSize)
                {
                    return SweepInteractionEnvelope(theta, nPoints, ct);
                }

                // RunContinuationsAsynchronously keeps continuations off the sweeping thread when
                // SetResult runs.
                var fresh = new TaskCompletionSource<SolvedEnvelopePoint[]>(TaskCreationOptions.RunContinuationsAsynchronously);

                // GetOrAdd returns whichever claim reached the dictionary first. Only the caller
                // that gets back its own fresh source owns the sweep; every other caller falls
                // through to wait on that claim.
                claim = _interactionEnvelopes.GetOrAdd(key, fresh);

                if (ReferenceEquals(claim, fresh))
                {
                    // The swept array is the one stored in the claim and handed to every waiter,
                    // so each caller gets its own copy and cannot change what the cache serves.
                    return [.. SweepSharedInteractionEnvelope(key, fresh, theta, nPoints, ct)];
                }
            }

            // Wait for the owner of the claim to finish its sweep.
            Task.WaitAny([claim.Task], ct);

            // If the owner was cancelled, do not report that to this caller - retry the loop, where the owner's removed claim leaves the cell empty again.
            if (claim.Task.IsCanceled)
            {
                continue;
            }

            // GetResult rethrows the owner's failure itself, not an AggregateException, to every
            // waiter on a faulted claim.
            var result = claim.Task.GetAwaiter().GetResult();

            // Copied because the cached array is shared by every caller of this key.
            return [.. result];
        }
    }

    /// <summary>
    /// Sweeps the envelope of a claimed cell and settles the claim with it; on failure the claim is removed from the cache and faulted, and the failure is rethrown to the caller.
    /// </summary>
    private SolvedEnvelopePoint[] SweepSharedInteractionEnvelope(
        (double Theta_rad, int NPoints) key,
        TaskCompletionSource<SolvedEnvelopePoint[]> claim,
        Angle theta,
        int nPoints,
        CancellationToken ct)
    {
        try
        {
            var result = SweepInteractionEnvelope(theta, nPoints, ct).ToArray();

            claim.SetResult(result);

            return result;
        }
        catch (Exception faulted)
        {
            // The key-and-value overload removes the entry only while it still maps to this claim,
            // so a newer claim under the same key is left in place. Removal comes before the claim
            // is failed, so a waiter that retries finds the cell empty.
            _interactionEnvelopes.TryRemove(new KeyValuePair<(double, int), TaskCompletionSource<SolvedEnvelopePoint[]>>(key, claim));
            FailClaimObservingItsFault(claim, faulted);

            throw;
        }
    }

    private List<SolvedEnvelopePoint> SweepInteractionEnvelope(Angle theta, int nPoints, CancellationToken ct)
    {
        // Meshed-only sections are rejected before any solving.
        RequireBondedReinforcement("Interaction diagram requires lumped (discrete) reinforcement or bonded strands; meshed-only sections are not supported.");

        var (extremeFibre_Local, maxDepth) = GetCachedExtremeFibre(theta);
        var (depthToExtremeReinforcement, yieldStrain) = CalculateExtremeReinforcementDepthAndYieldStrain(extremeFibre_Local, theta);
        var ultimateStrain = this.ConcreteUltimateStrain;

        // The balanced depth below depends on this strain being positive.
        if (yieldStrain <= 0.0)
            throw new InvalidOperationException("Yield strain must be greater than zero.");

        var minDepth_m = maxDepth.Meters;
        var maxDepth_m = 1e-6;
        // minDepth_m holds the section depth and maxDepth_m holds 1e-6 m, so the uniform sweep
        // descends and the step is negative. For example, a 0.5 m depth with nPoints = 11 gives a
        // step of about -0.05 m. With nPoints below 2 the step is not finite.
        var step_m = (maxDepth_m - minDepth_m) / (nPoints - 1);

        // The pure-bending point is solved once and reused at its own depth in the sweep below.
        var pureBending = UltimateBendingCapacity(Force.Zero, theta, ct);
        Length pureBendingDepth = pureBending.depth_NA;
        var pureBendingDepth_m = pureBendingDepth.Meters;

        // The named control points, each tagged with the condition it represents.
        var controlPoints = new List<(double Depth_m, EnvelopeControlPoint? EnvelopePoint)>(nPoints + 4)
        {
            (UnboundedDepth_m, EnvelopeControlPoint.PureCompression.Instance),
            (BalancedDepth_m(depthToExtremeReinforcement, yieldStrain, ultimateStrain), EnvelopeControlPoint.Balanced.Instance),
            (pureBendingDepth_m, EnvelopeControlPoint.PureBending.Instance),
        };

        // A bonded tendon's decompression depth gets its own control point.
        if (TendonDecompressionDepth(extremeFibre_Local, theta) is { } tendonDepth)
        {
            controlPoints.Add((tendonDepth.Meters, EnvelopeControlPoint.TendonDecompression.Instance));
        }

        // Uniform sweep points carry no tag.
        for (var i = 0; i < nPoints; i++) controlPoints.Add((minDepth_m + (i * step_m), null));

        // Where a reinforcement limit pivots the plane at the compression face, extra depths beyond the section's depth are seeded.
        if (CompressionPivotStrain is { } pivotStrain)
        {
            // D / (1 - i/6) for i = 1..5 gives 1.2, 1.5, 2, 3 and 6 times the section depth. With
            // D = 0.5 m these run from 0.6 m to 3.0 m.
            for (var i = 1; i < 6; i++) controlPoints.Add((maxDepth.Meters / (1.0 - (i / 6.0)), null));
        }
        foreach (var depth_m in DepthsAboveTheCompressionFace(maxDepth)) controlPoints.Add((depth_m, null));

        // The depths at which a region's stress block reaches its far fibre, and the depth at which the block's zone stops narrowing.
        var cornerDepths = DepthsWhereTheBlockReachesItsFarFibre(extremeFibre_Local, maxDepth, theta).ToList();

        if (DepthWhereTheZoneStopsNarrowing(extremeFibre_Local, maxDepth, cornerDepths, theta) is { } narrowingStopDepth)
        {
            // The stop depth joins the corner depths, so it is seeded as a point and also handed
            // to the refinement.
            cornerDepths.Add(narrowingStopDepth);
        }
        foreach (var depth_m in cornerDepths) controlPoints.Add((depth_m, null));

        // Deepest first: from pure compression towards pure tension.
        controlPoints.Sort(DescendingDepthComparer);

        // Collapse coinciding depths into one point, keeping a control tag where either carries one.
        for (var i = controlPoints.Count - 1; i > 0; i--)
        {
            // List.Sort is unstable, so when two tagged points share a depth, which tag survives
            // does not follow their insertion order. Walking backwards keeps RemoveAt from
            // shifting points not yet visited.
            if (controlPoints[i].Depth_m == controlPoints[i - 1].Depth_m)
            {
                controlPoints[i - 1] = (controlPoints[i - 1].Depth_m, controlPoints[i - 1].EnvelopePoint ?? controlPoints[i].EnvelopePoint);
                controlPoints.RemoveAt(i);
            }
        }

        var forcesAtPoint = new List<SolvedEnvelopePoint>(controlPoints.Count);
        foreach (var (Depth_m, EnvelopePoint) in controlPoints)
        {
            // Check cancellation token between the stages of the sweep
            ct.ThrowIfCancellationRequested();

            // Exact equality holds because the pure-bending depth was inserted as this same
            // double. The earlier solve is reused rather than repeated.
            var forces = Depth_m == pureBendingDepth_m
                ? pureBending
                : UltimateSectionActions(Depth_m.Meters(), theta, ct);
            forcesAtPoint.Add(SolvedEnvelopePointAt(forces, theta, extremeFibre_Local, depthToExtremeReinforcement, EnvelopePoint));
        }

        SolvedEnvelopePoint EnvelopePointAt(UltimateBendingResults forces) =>
            SolvedEnvelopePointAt(forces, theta, extremeFibre_Local, depthToExtremeReinforcement, null);

        var bounds = UltimateDepthBounds(maxDepth);
        var pivotBand = PivotSwitchBandOn(bounds, theta, ct);

        // Resolve the points across the pivot switch, then refine where a chord between neighbouring points leaves the curve.
        var converged = ConservativeAcrossThePivotSwitch(forcesAtPoint, theta, bounds, pivotBand, EnvelopePointAt, ct);

        return RefinedWhereAChordLeavesTheCurve(converged, theta, pivotBand, cornerDepths, EnvelopePointAt, ct);
    }

    /// <summary>
    /// Neutral-axis depths beyond the section's depth, seeded only where strain-limited reinforcement can govern the envelope.
    /// </summary>
    private IEnumerable<double> DepthsAboveTheCompressionFace(Length maxDepth)
    {
        if (!HasStrainLimitedReinforcement)
        {
            yield break;
        }

        for (var i = 1; i <= 6; i++)
        {
            var fraction = i / 7.0;
            // Fractions i/7 give -D/6, -2D/5, -3D/4, -4D/3, -5D/2 and -6D, putting the neutral
            // axis above the compression face. With D = 0.6 m they run from -0.1 m to -3.6 m.
            yield return -fraction * maxDepth.Meters / (1.0 - fraction);
        }

        yield return UltimateDepthBounds(maxDepth).Lower;
    }

    /// <summary>
    /// The neutral-axis depths at which each concrete region's rectangular stress block reaches the region's far fibre, where those depths lie beyond the section's depth.
    /// </summary>
    private IEnumerable<double> DepthsWhereTheBlockReachesItsFarFibre(Point extremeFibre_Local, Length maxDepth, Angle theta)
    {
        var compressionFace = extremeFibre_Local.Y.Meters;
        var eps_cu = ConcreteUltimateStrain;

        foreach (var geom in ConcreteGeometries)
        {
            // Each concrete region carries its own stress block and threshold.
            if (geom.Material is not Concrete concrete || concrete.UltimateStressStrainProfile is not RectangularStressBlock block || !(block.ThresholdStrain < eps_cu)) continue;


            // The lowest local Y of the region's outline is its far fibre from the compression
            // face.
            var extremeFibreOfTheGeometry = geom.ExteriorPoints.Min(point => point.ToLocal(theta).Y.Meters);
            // The strain falls from eps_cu at the face to the threshold at the region's far fibre
            // h below it, so c = h·eps_cu/(eps_cu − threshold). For example, h = 0.5 m, eps_cu =
            // 0.0035 and a threshold of 0.0007 give 0.625 m. The negated comparison above also
            // skips a NaN threshold and keeps this denominator positive.
            var corner_depth = (compressionFace - extremeFibreOfTheGeometry) * eps_cu / (eps_cu - block.ThresholdStrain);

            if (corner_depth > maxDepth.Meters) yield return corner_depth;
        }
    }

    /// <summary>
    /// The neutral-axis depth, between the section's depth and the deepest corner depth, at which the block's zone stops narrowing; <see langword="null"/> where that interval brackets no crossing.
    /// </summary>
    private double? DepthWhereTheZoneStopsNarrowing(Point extremeFibre_Local, Length maxDepth, IReadOnlyList<double> cornerDepths, Angle theta)
    {
        if (cornerDepths.Count == 0)
        {
            return null;
        }

        var lowerBound = maxDepth.Meters;
        var upperBound = cornerDepths.Max();

        // Only a change of sign across the interval brackets a crossing.
        if (AtAdmissibleConditions(lowerBound) is not > 0.0 || AtAdmissibleConditions(upperBound) is not < 0.0)
        {
            return null;
        }

        var solution = NeutralAxisSolver.Solve(AtAdmissibleConditions,
            NeutralAxisBounds.Explicit(lowerBound, upperBound), new SolverOptions(DepthTolerance: 1e-9, MaxIterations: 100));

        // Once a crossing is bracketed, a failure to converge throws instead of returning null.
        if (!solution.Converged) throw new InvalidOperationException($"The depth where the block's zone stops narrowing did not solve: {solution.Outcome}.");

        return solution.Depth;

        // How far the narrowing zone's centroid lies past the constant-width zone at this depth, under the
        // section's own law: positive while the zone narrows, zero where it stops.
        double AtAdmissibleConditions(double depth_m)
        {
            var ctx = new UltimateAnalysisContext(UltimatePlane(extremeFibre_Local, depth_m.Meters(), theta), UltimateConcreteLaw.SectionsOwn.Instance);
            return IntegrateMeshedGeometries(ctx, extremeFibre_Local, maxDepth).narrowingZone?.TaperPastConstantWidth ?? double.NaN;
        }
    }

    private SolvedEnvelopePoint SolvedEnvelopePointAt(UltimateBendingResults forces, Angle theta, Point extremeFibre_Local, Length depthToExtremeReinforcement, EnvelopeControlPoint? controlPoint)
    {
        // The plane is rebuilt from the solved depth, so the point's strains match its forces.
        var plane = this.UltimatePlane(extremeFibre_Local, forces.depth_NA, theta);

        var (tension, tensionHoldingDown) = TensileReinforcementAt(plane);

        return new SolvedEnvelopePoint(forces, theta, plane.ExtremeFibreStrain, tension, tensionHoldingDown, depthToExtremeReinforcement, controlPoint);
    }

    /// <summary>
    /// Finds the depth of the extreme tension reinforcement below the extreme fibre of the section, and the yield strain of that reinforcement.
    /// </summary>
    /// <returns>The depth of the extreme reinforcement and its yield strain.</returns>
    private (Length depth_extremeReinforcement, double yieldStrain) CalculateExtremeReinforcementDepthAndYieldStrain(Point extremeFibre_Local, Angle theta)
    {
        // The deepest member below the extreme fibre, whether a lumped bar or a bonded strand, sets the effective depth and its yield strain.
        var d_t = double.NegativeInfinity;
        var bestYieldStrain = 0.0;
        foreach (var bar in LumpedReinforcementGeometries)
        {
            var depth_met = extremeFibre_Local.Y.Meters - bar.Centroid.ToLocal(theta).Y.Meters;

            // A tie keeps the first member found. Bars are scanned before strands, so a bar wins a
            // tie with a strand.
            if (depth_met <= d_t) continue;

            d_t = depth_met;
            bestYieldStrain = PlaneYieldStrainOf(bar);
        }

        foreach (var strand in BondedStrandGeometries)
        {
            var depth_met = extremeFibre_Local.Y.Meters - strand.Centroid.ToLocal(theta).Y.Meters;

            if (depth_met <= d_t) continue;

            d_t = depth_met;
            bestYieldStrain = this.PlaneYieldStrainOf(strand);
        }

        // NegativeInfinity is left only when there are neither bars nor strands.
        if (double.IsNegativeInfinity(d_t))
        {
            throw new InvalidOperationException(
                "The section carries no bonded reinforcement - neither lumped bars nor bonded strands - so it has no extreme tension reinforcement to measure an effective depth to.");
        }

        return (d_t.Meters(), bestYieldStrain);
    }

    /// <summary>The yield strain of a bar's steel.</summary>
    private protected static double PlaneYieldStrainOf(RebarGeometry rebar)
    {
        var profile = rebar.Material.StressStrainProfile;
        // For example, 500 MPa over 200 GPa gives 0.0025.
        return profile.YieldStrength.Pascals / profile.ElasticModulus.Pascals;
    }

    /// <summary>
    /// The yield strain of a strand's steel plus its effective prestress strain offset at the section's decompression strain at the strand.
    /// </summary>
    private protected double PlaneYieldStrainOf(StrandGeometry strand)
    {
        var steel = strand.Material.StressStrainProfile;
        var protectivePlaneStrain = steel.YieldStrength.Pascals / steel.ElasticModulus.Pascals;
        var decompressionStrain = DecompressionStrainAt(strand.Centroid.X.Meters, strand.Centroid.Y.Meters);
        var preseed = LumpedForceIntegrator.EffectivePrestressStrainOffset(strand.Material, decompressionStrain);
        // The decompression strain at the strand's centroid sets the prestress offset added to the
        // plain yield strain.
        return protectivePlaneStrain + preseed;
    }

    /// <summary>
    /// The neutral-axis depth, in metres, at which the extreme reinforcement yields as the concrete reaches its ultimate strain.
    /// </summary>
    private static double BalancedDepth_m(Length depthToExtremeReinforcement, double eps_sy, double eps_cu)
    {
        // Similar triangles between the two strains. For example, d = 0.45 m, eps_cu = 0.003 and
        // eps_sy = 0.0025 give 0.45 × 0.003 / 0.0055 ≈ 0.245 m.
        return depthToExtremeReinforcement.Meters * eps_cu / (eps_sy + eps_cu);
    }
}
