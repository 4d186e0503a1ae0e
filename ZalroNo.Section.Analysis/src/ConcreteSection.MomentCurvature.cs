using System.Collections.Immutable;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

public partial class ConcreteSection
{
    /// <summary>Every lumped bar and bonded strand as a steel fibre, bars first, built on first need.</summary>
    private SteelFibre[] SteelFibres => _steelFibres ??=
    [
        .. LumpedReinforcementGeometries.Select(bar => SteelFibre.Of(
            bar.Centroid.X.Meters, bar.Centroid.Y.Meters, 0d, ReinforcementElement.Bar, bar.Material.StressStrainProfile)),
        .. BondedStrandGeometries.Select(strand => SteelFibre.Of(
            strand.Centroid.X.Meters, strand.Centroid.Y.Meters,
            LumpedForceIntegrator.EffectivePrestressStrainOffset(strand.Material,
                DecompressionStrainAt(strand.Centroid.X.Meters, strand.Centroid.Y.Meters)),
            ReinforcementElement.Strand, strand.Material.StressStrainProfile)),
    ];

    /// <summary>The cracking moment the curvature schedule is laid out on, about <paramref name="theta"/> under the external axial force (tension positive).</summary>
    private protected virtual Torque ScheduleCrackingMoment(Angle theta, Force n_ext) =>
        CalculateCrackingMoment(theta, n_ext, BendingSense.Sagging);

    /// <summary>The cracking moment marked on the curve.</summary>
    private protected virtual Torque MarkedCrackingMoment(Angle theta, Force n_ext, Torque M_cr_schedule) => M_cr_schedule;

    /// <summary>
    /// The moments between which the cracked branch's knee is looked for: one and two cracking moments past the
    /// moment the curve starts from.
    /// </summary>
    private protected virtual (double Min, double Max) CrackedRigidityMomentWindow(Angle theta, Force n_ext, Torque M_cr_schedule, double M_start_Nm)
    {
        var mcr = Math.Abs(M_cr_schedule.NewtonMeters);
        return (M_start_Nm + mcr, M_start_Nm + 2.0 * mcr);
    }

    /// <summary>The cracked section under the external actions (axial force tension positive).</summary>
    private protected virtual SelfConsistentCrackedResult SolveCrackedState(Force n_ext, Torque M_x, Torque M_y) =>
        SelfConsistentCrackedSolver.Solve(this, n_ext, M_x, M_y);

    /// <summary>
    /// The anchors of a moment–curvature curve at the axial force <paramref name="n_axial"/> (compression positive):
    /// the uncracked rigidity, the cracking moment and curvature, and the curvature at which the section fails.
    /// False, with the reason, where there is no curve to draw.
    /// </summary>
    private bool TryComputeCurvatureAnchors(Angle theta, Force n_axial, CancellationToken ct,
        out CurvatureAnchors anchors, out NoMomentCurvatureCurve nilMomentGate)
    {
        anchors = default;
        nilMomentGate = null!;
        if (LumpedReinforcementGeometries.Count == 0)
        {
            nilMomentGate = new NoMomentCurvatureCurve.NoReinforcementBars();
            return false;
        }

        var n_ext = -n_axial;
        // The capacity at this axial force tells whether the force lies within the section's axial resistance,
        // and its strain plane is the first guess at the failure curvature.
        double failureGuess = double.NaN;
        try
        {
            var capacity = UltimateBendingCapacity(n_ext, theta, ct);
            if (double.IsFinite(capacity.depth_NA.Meters) && capacity.depth_NA.Meters > 0)
                failureGuess = UltimatePlane(GetCachedExtremeFibre(theta).Point, capacity.depth_NA, theta).Curvature;
        }
        catch (AxialCapacityExceededError exceeded)
        {
            nilMomentGate = new NoMomentCurvatureCurve.AxialForceReachesTheAxialResistance(exceeded.Sense);
            return false;
        }
        catch (AnalysisError)
        {
            // Without a capacity the failure curvature is bracketed from the section's depth alone.
        }

        var props = ElasticProps;
        double EI = UnsymmetricBending.EffectiveEI(props.EI_xx.Value, props.EI_yy.Value, props.EI_xy.Value, theta)
                    ?? UncrackedTangentAcross(theta + Angle.FromDegrees(90)).MomentAcrossThetaPerCurvatureAcrossTheta;
        // The curvature across theta that keeps the moment across it at zero, per unit curvature about it.
        var across = UncrackedTangentAcross(theta).MomentAcrossThetaPerCurvatureAcrossTheta;
        double kappaHeldOnTheta = across > 0
            ? -CouplingAcross(theta) / across
            : 0d;

        var start = TryComputeAtKappa(0d, theta, n_axial.Newtons, default, ConcreteCarriesTensionUpToFctm, ct);
        if (start is null)
        {
            nilMomentGate = new NoMomentCurvatureCurve.FailureCurvatureUndetermined();
            return false;
        }

        double M_start = UnsymmetricBending.SignedMomentAbout(theta, start.M_x, start.M_y).NewtonMeters;
        Torque M_cr_schedule = ScheduleCrackingMoment(theta, n_ext);
        double kappa_cr = EI > 0 ? Math.Max(0d, (M_cr_schedule.NewtonMeters - M_start) / EI) : 0d;

        if (!double.IsFinite(failureGuess) || failureGuess <= 0)
            failureGuess = ConcreteUltimateStrain / GetCachedExtremeFibre(theta).Distance.Meters;
        if (FailureCurvatureAt(theta, n_axial.Newtons, failureGuess, kappaHeldOnTheta, ct) is not { } failure)
        {
            nilMomentGate = new NoMomentCurvatureCurve.FailureCurvatureUndetermined();
            return false;
        }

        var cracking = kappa_cr > 0d
            ? new MomentCurvatureCrackingPoint(kappa_cr, MarkedCrackingMoment(theta, n_ext, M_cr_schedule))
            : null;
        anchors = new CurvatureAnchors(EI, M_cr_schedule, cracking, kappa_cr, failure.Kappa, kappaHeldOnTheta);
        return true;
    }

    /// <summary>The gross stiffness coupling bending about <paramref name="theta"/> with bending across it.</summary>
    private double CouplingAcross(Angle theta)
    {
        var sinT = Math.Sin(theta.Radians);
        var cosT = Math.Cos(theta.Radians);
        var props = ElasticProps;
        // The derivative of the moment across theta with respect to the curvature about it.
        return (props.EI_yy.Value - props.EI_xx.Value) * sinT * cosT
               + props.EI_xy.Value * (sinT * sinT - cosT * cosT);
    }

    /// <summary>
    /// The least curvature at which the section runs into its ultimate strain at the axial force, found by
    /// widening a bracket from <paramref name="guess"/> and halving it; null where no bracket is found.
    /// </summary>
    private FailureCurvature? FailureCurvatureAt(Angle theta, double n_N, double guess, double kappaHeldOnTheta, CancellationToken ct)
    {
        PlaneSeed seed = default;

        // The ultimate-strain share of the plane solved at the curvature; null where the plane does not solve.
        double? ShareAt(double kappa)
        {
            var solved = TrySolvePlane(kappa, theta, n_N, seed with { KappaAcrossTheta = kappa * kappaHeldOnTheta }, FullyCrackedLaw, ct);
            if (solved is not { } found)
                return null;
            seed = new PlaneSeed(found.Item1.EpsR, found.Item1.KappaAcrossTheta);
            return UltimateStrainShare(new StrainField(found.Item1.StrainAt));
        }

        double lower = 0d;
        double upper = guess;
        var steps = 0;
        while (ShareAt(upper) is < 1d)
        {
            if (++steps > FailureCurvatureBracketSteps)
                return null;
            lower = upper;
            upper *= 2d;
        }
        for (var halving = 0; halving < FailureCurvatureBracketSteps; halving++)
        {
            ct.ThrowIfCancellationRequested();
            var middle = 0.5 * (lower + upper);
            if (ShareAt(middle) is < 1d)
                lower = middle;
            else
                upper = middle;
            if (upper - lower <= 1e-6 * upper)
                break;
        }
        // The admissible end of the bracket, where the plane still solves short of the ultimate strain.
        return lower > 0d ? new FailureCurvature(lower) : null;
    }

    /// <summary>
    /// The least curvature between the bounds at which the steel yields (in tension alone where
    /// <paramref name="requireStrengthDrop"/>), on the fully cracked section; null where it does not yield before
    /// <paramref name="kUpper"/>.
    /// </summary>
    private double? SolveYieldCurvature(Angle theta, double n_N, double kLower, double kUpper, bool requireStrengthDrop, CancellationToken ct)
    {
        bool? YieldedAt(double kappa)
        {
            if (TrySolvePlane(kappa, theta, n_N, default, FullyCrackedLaw, ct) is not { } solved)
                return null;
            var ctx = solved.Item1;
            return SteelFibres.Any(fibre => requireStrengthDrop ? fibre.ShareOfTensionYield(ctx) >= 1d : fibre.HasYielded(ctx));
        }

        if (YieldedAt(kUpper) is not true)
            return null;
        if (YieldedAt(kLower) is true)
            return kLower;
        double lower = kLower, upper = kUpper;
        for (var halving = 0; halving < FailureCurvatureBracketSteps; halving++)
        {
            ct.ThrowIfCancellationRequested();
            var middle = 0.5 * (lower + upper);
            if (YieldedAt(middle) is true)
                upper = middle;
            else
                lower = middle;
            if (upper - lower <= 1e-6 * upper)
                break;
        }
        return upper;
    }

    /// <summary>
    /// The curve solved on the section's own laws at every curvature of the schedule, from zero to the failure
    /// curvature, without tension stiffening.
    /// </summary>
    private MomentCurvatureResults CurvatureControlledDiagram(Angle theta, Force n_target, int nPoints, CurvatureAnchors anchors,
        MomentCurvatureCrackingPoint cracking, CancellationToken ct)
    {
        double n_N = -n_target.Newtons;
        double kappa_y = SolveYieldCurvature(theta, n_N, anchors.KappaCrSchedule, anchors.KappaU, false, ct)
                         ?? anchors.KappaU;
        var schedule = BuildKappaSchedule(anchors.KappaCrSchedule, kappa_y, anchors.KappaU, anchors.KappaU, nPoints);

        var builder = ImmutableArray.CreateBuilder<MomentCurvaturePoint>(schedule.Count + 1);
        var unsolved = 0;
        foreach (var kappa in schedule)
        {
            ct.ThrowIfCancellationRequested();
            var point = TryComputeAtKappa(kappa, theta, n_N, SeedBelow(builder, kappa), ConcreteCarriesTensionUpToFctm, ct);
            if (point is null)
                unsolved++;
            else
                InsertSorted(builder, point);
        }
        var yieldPoint = kappa_y < anchors.KappaU
            ? TryComputeAtKappa(kappa_y, theta, n_N, SeedBelow(builder, kappa_y), ConcreteCarriesTensionUpToFctm, ct)
            : null;
        if (yieldPoint is not null)
            InsertSorted(builder, yieldPoint);

        // A cracking point at or past the failure curvature was set aside by the caller: the section fails as it cracks.
        var failsAsItCracks = anchors.Cracking is { } crack && crack.Kappa >= anchors.KappaU;
        var points = builder.ToImmutable();
        return new MomentCurvatureResults
        {
            Theta = theta,
            N_target = n_target,
            Points = points,
            CrackingPoint = cracking,
            YieldPoint = yieldPoint,
            UltimatePoint = points.Length > 0 ? points[^1] : null,
            EI_uncracked = anchors.EI_uncracked,
            CrackedRigidity = failsAsItCracks
                ? new CrackedRigidity.FailsWithoutExceedingTheCrackingMoment()
                : CrackedRigidityOf(points, theta, n_target, anchors),
            CrackedBranch = failsAsItCracks
                ? new CrackedBranch.FailsAsItCracks()
                : new CrackedBranch.WithoutTensionStiffening(),
            UnsolvedPointCount = unsolved,
        };
    }

    /// <summary>
    /// The mean curve of a section that cracks: the uncracked branch up to the cracking point, then each fully cracked
    /// state past the cracking moment blended with the uncracked line at the same moment by the distribution
    /// coefficient ζ (EN 1992-1-1 7.4.3).
    /// </summary>
    private MomentCurvatureResults TensionStiffenedDiagram(Angle theta, Force n_target, int nPoints, CurvatureAnchors anchors,
        MomentCurvatureCrackingPoint cracking, CancellationToken ct)
    {
        double n_N = -n_target.Newtons;
        double kappa_y = SolveYieldCurvature(theta, n_N, cracking.Kappa, anchors.KappaU, false, ct) ?? anchors.KappaU;
        var schedule = BuildKappaSchedule(cracking.Kappa, kappa_y, anchors.KappaU, anchors.KappaU, nPoints);

        var uncracked = ImmutableArray.CreateBuilder<MomentCurvaturePoint>();
        var atZero = TryComputeAtKappa(0d, theta, n_N, default, UncrackedLaw, ct);
        var atCracking = atZero is null ? null : TryComputeAtKappa(cracking.Kappa, theta, n_N, PlaneSeed.Of(atZero), UncrackedLaw, ct);
        if (atZero is null || atCracking is null)
            return CurvatureControlledDiagram(theta, n_target, nPoints, anchors, cracking, ct);

        var line = new UncrackedLine(atZero, atCracking, theta);
        var zeta = DistributionCoefficientAt(theta, n_target, cracking);
        double M_cr = UnsymmetricBending.SignedMomentAbout(theta, atCracking.M_x, atCracking.M_y).NewtonMeters;

        var builder = ImmutableArray.CreateBuilder<MomentCurvaturePoint>(schedule.Count + 2);
        var cracked = new List<MomentCurvaturePoint>();
        var unsolved = 0;
        InsertSorted(builder, atZero);
        InsertSorted(builder, atCracking);

        MomentCurvaturePoint? Mean(MomentCurvaturePoint crackedPoint)
        {
            double moment = UnsymmetricBending.SignedMomentAbout(theta, crackedPoint.M_x, crackedPoint.M_y).NewtonMeters;
            // Below the cracking moment the section has not cracked: the uncracked branch holds there.
            if (moment <= M_cr)
                return null;
            var ctx = CurveContext(crackedPoint.Kappa, PlaneSeed.Of(crackedPoint), theta, FullyCrackedLaw);
            return line.MeanWith(crackedPoint, Math.Clamp(zeta.At(moment, ctx), 0d, 1d));
        }

        foreach (var kappa in schedule)
        {
            ct.ThrowIfCancellationRequested();
            if (kappa <= cracking.Kappa)
            {
                var point = TryComputeAtKappa(kappa, theta, n_N, SeedBelow(builder, kappa), UncrackedLaw, ct);
                if (point is null) unsolved++;
                else InsertSorted(builder, point);
                continue;
            }
            var crackedPoint = TryComputeAtKappa(kappa, theta, n_N, SeedBelow(cracked, kappa), FullyCrackedLaw, ct);
            if (crackedPoint is null)
            {
                unsolved++;
                continue;
            }
            cracked.Add(crackedPoint);
            if (Mean(crackedPoint) is { } mean)
                InsertSorted(builder, mean);
        }

        var yieldCracked = kappa_y < anchors.KappaU
            ? TryComputeAtKappa(kappa_y, theta, n_N, SeedBelow(cracked, kappa_y), FullyCrackedLaw, ct)
            : null;
        var yieldPoint = yieldCracked is null ? null : Mean(yieldCracked);
        if (yieldPoint is not null)
            InsertSorted(builder, yieldPoint);

        var points = builder.ToImmutable();
        return new MomentCurvatureResults
        {
            Theta = theta,
            N_target = n_target,
            Points = points,
            CrackingPoint = cracking,
            YieldPoint = yieldPoint,
            UltimatePoint = points.Length > 0 ? points[^1] : null,
            EI_uncracked = anchors.EI_uncracked,
            CrackedRigidity = CrackedRigidityOf(points, theta, n_target, anchors),
            CrackedBranch = new CrackedBranch.TensionStiffened(),
            UnsolvedPointCount = unsolved,
        };
    }

    /// <summary>
    /// ζ for the tension-stiffened curve: from the stress of the most tensioned bar of the cracked section at the
    /// cracking moment where one carries tension, else from the ratio of the cracking moment to the moment.
    /// </summary>
    private DistributionCoefficient DistributionCoefficientAt(Angle theta, Force n_target, MomentCurvatureCrackingPoint cracking)
    {
        if (!(cracking.M_cr.NewtonMeters > 0d))
            return new DistributionCoefficient.FullyCracked();
        try
        {
            var (M_x, M_y) = theta.MomentAbout(cracking.M_cr);
            var bars = SolveCrackedState(n_target, M_x, M_y).Field.LumpedReinforcementStresses;
            if (bars.Count > 0 && bars.GetMaxStress() is { Stress.Pascals: > 0d } most)
            {
                var tensionSteel = SteelFibres
                    .Where(f => f.Element == ReinforcementElement.Bar)
                    .MinBy(f => Math.Pow(f.X - most.Location.X.Meters, 2) + Math.Pow(f.Y - most.Location.Y.Meters, 2));
                return new DistributionCoefficient.FromTheSteelStressRatio(tensionSteel, most.Stress.Pascals);
            }
        }
        catch (AnalysisError)
        {
            // With no cracked state the moment ratio stands in for the steel stress ratio.
        }
        return new DistributionCoefficient.FromTheFlexureMomentRatio(cracking.M_cr.NewtonMeters);
    }

    /// <summary>
    /// The knee of the cracked branch inside the cracked-rigidity moment window: where the curve reaches the window's
    /// upper moment, or earlier where a steel fibre leaves its linear range inside the window. A linear range ending
    /// below the window, or a curve ending short of it, gives the reason there is no knee.
    /// </summary>
    private CrackedRigidity CrackedRigidityOf(ImmutableArray<MomentCurvaturePoint> points, Angle theta, Force n_target, CurvatureAnchors anchors)
    {
        if (points.Length < 2)
            return new CrackedRigidity.Unsolved();
        double MomentOf(MomentCurvaturePoint point) => UnsymmetricBending.SignedMomentAbout(theta, point.M_x, point.M_y).NewtonMeters;

        var (min, max) = CrackedRigidityMomentWindow(theta, n_target, anchors.CrackingMomentSchedule, MomentOf(points[0]));
        for (var i = 1; i < points.Length; i++)
        {
            var point = points[i];
            var moment = MomentOf(point);
            var ctx = CurveContext(point.Kappa, PlaneSeed.Of(point), theta, FullyCrackedLaw);
            if (SteelFibres.FirstOrDefault(f => f.ShareOfLinearRange(ctx) >= 1d) is { Law: not null } ended)
            {
                return moment < min
                    ? ended.WhyItsLinearRangeEnds(ctx)
                    : new CrackedRigidity.AtKnee(new MomentCurvatureKneePoint(point.Kappa, Torque.FromNewtonMeters(moment)));
            }
            if (moment >= max)
            {
                var before = points[i - 1];
                var momentBefore = MomentOf(before);
                var share = moment > momentBefore ? (max - momentBefore) / (moment - momentBefore) : 1d;
                var kappa = before.Kappa + share * (point.Kappa - before.Kappa);
                return new CrackedRigidity.AtKnee(new MomentCurvatureKneePoint(kappa, Torque.FromNewtonMeters(max)));
            }
        }
        return MomentOf(points[^1]) < min
            ? new CrackedRigidity.FailsWithoutExceedingTheCrackingMoment()
            : new CrackedRigidity.AtKnee(new MomentCurvatureKneePoint(points[^1].Kappa, Torque.FromNewtonMeters(MomentOf(points[^1]))));
    }
}
