using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.Analysis.Solvers;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

public partial class ConcreteSection
{
    // Builds the curvature schedule each station sweeps, sorted ascending and
    // starting at zero: a fine run below cracking, a geometric band over the
    // cracking onset, a linear cracked-elastic band, a geometric band across
    // yield and a linear post-yield run up to `kappa_max`.
    private static List<double> BuildKappaSchedule(double kappa_cr_schedule, double kappa_y, double kappa_max, double kappa_ceiling, int totalPoints)
    {
        // Zero stays the first entry as long as kappa_ceiling is not negative.
        var strains = new List<double> { 0.0 };

        // Fine linear run up to just below the cracking curvature.
        int refinementPoints = Math.Max(2, totalPoints * RefinementVerticesPerCorner / 100);
        for (int i = 1; i <= refinementPoints; i++)
        {
            strains.Add(NearUltimateStrainShare * kappa_cr_schedule * i / refinementPoints);
        }

        // Spacing at the cracked-elastic onset — κ_cr alone is too small a curvature, so mark
        // (sparse, geometric) points across the early range where the onset lives.
        int onsetPoints = Math.Max(2, totalPoints * 12 / 100);
        // The band's last point is about 1.667 times the fine run's last value; its first point
        // already lies just above that value.
        const double crackOnsetGrowth = 1.6666666666666665;
        // Each band takes its share of totalPoints by integer division with a floor of 2: with
        // totalPoints = 10, 10 · 12 / 100 = 1 is raised to 2. These floors mean the schedule can
        // exceed totalPoints + 1 entries before de-duplication.
        for (int i = 1; i <= onsetPoints; i++)
        {
            double t = (double)i / onsetPoints;
            strains.Add(NearUltimateStrainShare * kappa_cr_schedule * Math.Pow(crackOnsetGrowth, t));
        }

        // Coarse linear across the cracked-elastic range.
        int crackedElasticPoints = Math.Max(2, totalPoints * 28 / 100);
        // If 1.5 · κ_cr reaches 0.95 · κ_y, the band collapses to one repeated value, which the
        // de-duplication reduces to a single point.
        double mediumLinearFrom = Math.Min(1.5 * kappa_cr_schedule, 0.95 * kappa_y);
        double mediumLinearTo = 0.95 * kappa_y;
        for (int i = 1; i <= crackedElasticPoints; i++)
        {
            strains.Add(mediumLinearFrom + (mediumLinearTo - mediumLinearFrom) * i / crackedElasticPoints);
        }

        // Geometric across the post-yield low-curvature transition: covers
        // 0.95 · κ_y → 1.2 · κ_y in equal κ-ratio increments.
        int transitionPoints = Math.Max(2, totalPoints * 12 / 100);
        // 0.95 × 1.2631578… = 1.2, so the last transition point lands on the value the plateau
        // starts from.
        const double kappaTransitionGrowth = 1.263157894736842;
        for (int i = 1; i <= transitionPoints; i++)
        {
            double t = (double)i / transitionPoints;
            strains.Add(0.95 * kappa_y * Math.Pow(kappaTransitionGrowth, t));
        }

        // Arithmetic across the post-yield plateau with the remaining points.
        int plateauPoints = Math.Max(2, totalPoints - refinementPoints - onsetPoints - crackedElasticPoints - transitionPoints);
        // Likewise, a kappa_max below 1.2 · κ_y makes every plateau point equal kappa_max.
        double plateauFrom = Math.Min(1.2 * kappa_y, kappa_max);
        for (int i = 1; i <= plateauPoints; i++)
        {
            strains.Add(plateauFrom + (kappa_max - plateauFrom) * i / plateauPoints);
        }

        // Clip the schedule to the ceiling; the repeated clipped values are
        // dropped below.
        for (int k = 0; k < strains.Count; k++)
        {
            // Clipping can leave a run of equal values at kappa_ceiling, and these collapse to one
            // point below.
            strains[k] = Math.Min(strains[k], kappa_ceiling);
        }

        // The bands can overlap or fall out of order, for instance when 1.5 · κ_cr exceeds 0.95 ·
        // κ_y or after clipping. The list is therefore sorted before duplicates are dropped, since
        // the check below compares neighbours.
        strains.Sort();
        // Drop any duplicates that landed within an absolute 1e-9 of each other
        // after clipping or arithmetic rounding.
        for (int i = strains.Count - 1; i > 0; i--)
        {
            // Walking backwards keeps the unvisited indices stable under RemoveAt and keeps the
            // lowest value of each near-duplicate run.
            if (strains[i] - strains[i - 1] < 1e-9)
            {
                strains.RemoveAt(i);
            }
        }
        return strains;
    }

    // One curve point at curvature `kappa`, or `null` where the plane cannot be solved.
    private MomentCurvaturePoint TryComputeAtKappa(double kappa, Angle theta, double n_target_N, PlaneSeed seed, bool concreteCarriesTensionUpToFctm, CancellationToken ct)
    {
        var solved = TrySolvePlane(kappa, theta, n_target_N, seed, concreteCarriesTensionUpToFctm, ct);
        if (solved is null)
        {
            // The return type is not marked nullable, so callers must test for null before using
            // the point.
            return null!;
        }
        var (ctx, lumped) = solved.Value;
        return BuildPoint(ctx, lumped, n_target_N);
    }

    // Where a curve's station resumes from: the plane of the last solved point
    // at or below `kappa`, or the default seed where there is none.
    private static PlaneSeed SeedBelow(IReadOnlyList<MomentCurvaturePoint> points, double kappa)
    {
        // LastOrDefault takes the last match in list order. That is the highest curvature at or
        // below kappa only while the list ascends in κ.
        var below = points.LastOrDefault(p => p.Kappa <= kappa);
        return below is null ? default : PlaneSeed.Of(below);
    }

    // The context of one plane: the curvature, the seed's strain pair and the
    // axis angle, with the elastic centroid as the reference point.
    private MomentCurvatureContext CurveContext(double kappa, PlaneSeed plane, Angle theta, bool concreteCarriesTensionUpToFctm) =>
        new(
            kappa,
            plane.EpsR,
            plane.KappaAcrossTheta,
            theta,
            ElasticCentroid,
            ElasticCentroid,
            concreteCarriesTensionUpToFctm);

    // Solves the plane of one station: Newton steps on the axial residual and
    // the moment across `θ`, falling back to the uncracked tangent where the
    // integrated tangent gives no step, each step line-searched. Returns the
    // solved context once a step is negligible at the extreme fibre, `null`
    // where the solve does not converge within its budget.
    private System.Nullable<System.ValueTuple<MomentCurvatureContext, LumpedForceResult>> TrySolvePlane(
        double kappa, Angle theta, double n_target_N, PlaneSeed seed, bool concreteCarriesTensionUpToFctm, CancellationToken ct)
    {
        // The distance of the fibre farthest along θ + 90° turns a curvature step into a strain
        // for the convergence test.
        var extremeDistance_Meters = GetCachedExtremeFibre(theta + Angle.FromDegrees(90)).Item2.Meters;

        // This depends on θ only, so it is built once per station rather than once per step.
        var crossingProbe = UncrackedTangentAcross(theta);
        var state = PlaneStateAt(kappa, theta, n_target_N, seed, concreteCarriesTensionUpToFctm);
        // At most fifty Newton steps. Running out falls through to the non-convergence log and a
        // null result.
        for (int iteration = 0; iteration < TurningPlaneMaxIterations; iteration++)
        {
            ct.ThrowIfCancellationRequested();
            // Where the integrated tangent gives no step, the gross elastic tangent supplies one.
            // If neither does, the loop stops and the station is reported unsolved.
            var step = state.Tangent.StepThatCancels(state.AxialResidual_N, state.MomentAcross_Nm)
                       ?? crossingProbe.StepThatCancels(state.AxialResidual_N, state.MomentAcross_Nm);
            if (step is not { } found)
            {
                break;
            }
            var (stepEpsR, stepKappaAcross) = found;
            // Convergence is judged on the step, not on the residuals. The curvature part is
            // turned into a strain at the extreme fibre, so both parts are held to the same floor.
            if (Math.Abs(stepEpsR) <= TurningPlaneStrainFloor && Math.Abs(stepKappaAcross) * extremeDistance_Meters <= TurningPlaneStrainFloor)
            {
                // The negligible final step is not applied; the state it was computed from is
                // returned.
                return (state.Context, state.Integrated);
            }
            state = AlongTheStep(state, new PlaneStep(stepEpsR, stepKappaAcross), kappa, theta, n_target_N,
                concreteCarriesTensionUpToFctm, ct);
        }

        AnalysisLog.NonConvergence("MomentCurvature", n_target_N);
        return null;
    }

    // The solved state of one plane: its context, its integrated forces and its two residuals.
    private PlaneState PlaneStateAt(double kappa, Angle theta, double n_target_N, PlaneSeed plane, bool concreteCarriesTensionUpToFctm)
    {
        var context = CurveContext(kappa, plane, theta, concreteCarriesTensionUpToFctm);
        var (integrated, tangent) = IntegrateAtState(context);
        // Both residuals are driven to zero by the solve: integrated minus target axial force, and
        // the signed moment about θ + 90°.
        return new PlaneState(
            context,
            integrated,
            tangent,
            integrated.Forces.N.Newtons - n_target_N,
            UnsymmetricBending.SignedMomentAbout(theta + Angle.FromDegrees(90), integrated.Forces.M_x, integrated.Forces.M_y).NewtonMeters);
    }

    // The gross elastic tangent across `θ`: the axial stiffness and the
    // bending stiffness about the axis at `θ`.
    private MomentCurvatureTangent UncrackedTangentAcross(Angle theta)
    {
        var sinT = Math.Sin(theta.Radians);
        var cosT = Math.Cos(theta.Radians);
        // Axial and bending stiffness do not couple about the elastic centroid, which CurveContext
        // uses as reference; this gives the zero middle term. θ = 0 yields EI_yy and θ = 90°
        // yields EI_xx.
        return new MomentCurvatureTangent(
            ElasticProps.EA.Value.Newtons,
            0.0,
            ElasticProps.EI_yy.Value * cosT * cosT + ElasticProps.EI_xx.Value * sinT * sinT
            + 2.0 * ElasticProps.EI_xy.Value * sinT * cosT);
    }

    // Line search along one step: the whole step unless the residual's slope
    // along it starts negative; then the step is doubled while the slope stays
    // below minus half its starting size, and the bracket is narrowed by
    // regula falsi with halving of the stale end until the slope is within
    // half its starting size.
    private ConcreteSection.PlaneState AlongTheStep(
        ConcreteSection.PlaneState start, ConcreteSection.PlaneStep step, double kappa, Angle theta,
        double n_target_N, bool concreteCarriesTensionUpToFctm, CancellationToken ct)
    {
        // A share of 1 applies the whole Newton correction. The step is subtracted because it is
        // the change that cancels the residuals.
        ConcreteSection.PlaneState At(double share) => PlaneStateAt(kappa, theta, n_target_N,
            new PlaneSeed(start.Plane.EpsR - share * step.EpsR, start.Plane.KappaAcrossTheta - share * step.KappaAcrossTheta),
            concreteCarriesTensionUpToFctm);

        var startSlope = start.SlopeAgainst(step);
        var whole = At(1.0);
        // The negated comparison means a NaN start slope also takes the whole step.
        if (!(startSlope < 0.0))
        {
            return whole;
        }
        var closeEnough = TurningPlaneAcceptedSlopeShare * Math.Abs(startSlope);
        var low = (lower: 0.0, slope: startSlope);
        var high = (upper: 1.0, slope: whole.SlopeAgainst(step));
        // Shares grow 2, 4, 8… and low always trails one doubling behind with a negative slope, so
        // [low, high] stays a valid bracket when this loop ends.
        for (int extend = 0; extend < TurningPlaneLineSearchIterations && high.slope < -closeEnough; extend++)
        {
            ct.ThrowIfCancellationRequested();
            low = high;
            whole = At(TurningPlaneStepGrowth * high.upper);
            high = (upper: TurningPlaneStepGrowth * high.upper, slope: whole.SlopeAgainst(step));
        }
        // Any slope at or below closeEnough returns here, including one still below minus
        // closeEnough once the extension budget has run out. Only a slope that has turned clearly
        // positive goes on to the bracketing.
        if (high.slope <= closeEnough)
        {
            return whole;
        }
        int reversal = 0;
        for (int iteration = 0; iteration < TurningPlaneLineSearchIterations; iteration++)
        {
            ct.ThrowIfCancellationRequested();
            // low.slope is negative and high.slope exceeds closeEnough, so the denominator is
            // positive and the share falls between the two ends, where the straight-line slope
            // model crosses zero.
            var share = low.lower - low.slope * (high.upper - low.lower) / (high.slope - low.slope);
            whole = At(share);
            var slope = whole.SlopeAgainst(step);
            if (Math.Abs(slope) <= closeEnough)
            {
                return whole;
            }
            if (slope < 0.0)
            {
                low = (share, slope);
                // When the same end moves twice running, halving the other end's stored slope
                // pulls the next share toward it, so the stale end cannot pin the bracket.
                if (reversal < 0) high.slope /= 2.0;
                reversal = -1;
            }
            else
            {
                high = (share, slope);
                if (reversal > 0) low.slope /= 2.0;
                reversal = 1;
            }
        }
        // Once the budget runs out, the last trial state is returned, not the start state.
        return whole;
    }

    // Integrates a plane's forces and its tangent: the meshed geometries, the
    // correction for concrete cast after stressing, and the lumped bars and
    // bonded strands.
    private (LumpedForceResult lumped, MomentCurvatureTangent tangent) IntegrateAtState(MomentCurvatureContext ctx)
    {
        var targetStationForces = SectionForces.Zero;
        var analyticOperator = MomentCurvatureTangent.Zero;
        for (int geometryIndex = 0; geometryIndex < MeshedGeometries.Count; geometryIndex++)
        {
            var (meshForces, meshTangent) = GetAnalysisSection(MeshedGeometries[geometryIndex])
                .MomentCurvatureAnalysis(ctx);
            targetStationForces += meshForces;
            analyticOperator += meshTangent;
        }

        // The area cast after stressing, when there is one.
        if (!CastAfterStressing.IsEmpty)
        {
            var (postForces, postTangent) = CastAfterStressing.MomentCurvatureCorrection(ctx);
            targetStationForces += postForces;
            analyticOperator += postTangent;
        }

        // The lumped integration starts from the summed meshed forces, and its result is what
        // BuildPoint reports as the section's forces.
        var lumped = LumpedForceIntegrator.Integrate(
            targetStationForces,
            LumpedReinforcementGeometries, BondedStrandGeometries,
            new StrainField(ctx.StrainAt),
            new StrainField(DecompressionStrainAt),
            ctx.CentroidX_Meters, ctx.CentroidY_Meters);
        // The lumped reinforcement's tangent at the same strain field.
        analyticOperator += LumpedForceIntegrator.Tangent(
            LumpedReinforcementGeometries, BondedStrandGeometries,
            new StrainField(ctx.StrainAt),
            new StrainField(DecompressionStrainAt),
            new StrainField(ctx.StrainPerCurvatureAcrossTheta));
        return (lumped, analyticOperator);
    }

    // Promotes one solved plane to the curve's moment–curvature record: the
    // forces, the extreme strains over the section's points, the concrete
    // stress at the largest strain, the neutral-axis distance, the phase and
    // the relative axial error.
    private MomentCurvaturePoint BuildPoint(MomentCurvatureContext ctx, LumpedForceResult lumped, double n_target_N)
    {
        var forces = lumped.Forces;
        var maxTensileStresesInSteel = lumped.SigmaSteelMaxStrained;

        // With no points, the extremes stay at −∞ and +∞.
        double epsMax = double.NegativeInfinity;
        double epsMin = double.PositiveInfinity;
        foreach (var point in Points)
        {
            var strain = ctx.StrainAt(point.X.Meters, point.Y.Meters);
            epsMax = Math.Max(epsMax, strain);
            epsMin = Math.Min(epsMin, strain);
        }

        var maxConcreteStress = Pressure.Zero;
        if (ConcreteGeometries.Count > 0)
        {
            // Only the first concrete geometry's law prices this stress, whatever other concrete
            // regions the section holds.
            var law = (Concrete)ConcreteGeometries[0].Material;
            var fc = law.StressStrainProfile.GetStress(epsMax);
            // Compression is positive here, since the cracking strain is negative. A negative
            // stress is therefore tension and is reported as zero.
            maxConcreteStress = fc.Pascals < 0 ? Pressure.Zero : fc;
        }

        var planeMagnitude = Math.Sqrt(ctx.Kappa * ctx.Kappa + ctx.KappaAcrossTheta * ctx.KappaAcrossTheta);
        // This is the distance from the most compressed fibre: ε_max = 0.0035 at a plane magnitude
        // of 0.02 gives 0.0035 / 0.02 = 0.175 m. Below the strain floor the plane counts as flat
        // and the distance as unbounded (UnitsNet holds no infinite length).
        var neutralAxisDist = planeMagnitude < TurningPlaneStrainFloor
            ? UnboundedDepth_m.Meters()
            : (Math.Abs(epsMax) / planeMagnitude).Meters();

        var phase = ClassifyPhase(HasACrackedConcreteFibre(new StrainField(ctx.StrainAt)),
                                  SteelFibres.Any(f => f.HasYielded(ctx)),
                                  UltimateStrainShare(new StrainField(ctx.StrainAt)));

        // The 1000 N floor keeps a zero target from dividing by zero: a 50 N miss at N = 0 reads
        // as 0.05.
        double nRelErr = Math.Abs(forces.N.Newtons - n_target_N) / Math.Max(Math.Abs(n_target_N), 1000.0);

        return new MomentCurvaturePoint(
            ctx.Kappa,
            ctx.KappaAcrossTheta,
            forces.N,
            forces.M_x,
            forces.M_y,
            (forces.M_x.Pow(2) + forces.M_y.Pow(2)).Sqrt(),
            ctx.EpsR,
            neutralAxisDist,
            epsMax,
            epsMin,
            maxConcreteStress,
            maxTensileStresesInSteel,
            nRelErr,
            phase);
    }

    // Whether any concrete fibre has cracked under the plane's strain field —
    // the detector the phase classifier prices together with the steel yield
    // and the ultimate-strain share.
    private bool HasACrackedConcreteFibre(StrainField strainAt) =>
        ConcreteGeometries.Any(geometry =>
        {
            var concrete = (Concrete)geometry.Material;
            // A fibre counts as cracked once its strain falls strictly below −f_ctm / E. Only the
            // geometry's listed points are tested.
            var crackingStrain = -(concrete.MeanTensileStrength / concrete.ElasticModulus);
            return geometry.Points.Any(p => strainAt(p.X.Meters, p.Y.Meters) < crackingStrain);
        });

    // The phase of a plane: near-ultimate at the strain share the loop switches
    // at, else post-yield once a steel fibre has yielded, else cracked elastic
    // or uncracked.
    private static MomentCurvaturePhase ClassifyPhase(bool isCracked, bool hasYielded, double ultimateStrainShare)
    {
        if (ultimateStrainShare >= NearUltimateStrainShare)
        {
            return MomentCurvaturePhase.NearUltimate;
        }
        if (hasYielded)
        {
            return MomentCurvaturePhase.PostYield;
        }
        return isCracked ? MomentCurvaturePhase.CrackedElastic : MomentCurvaturePhase.Uncracked;
    }

    // Inserts `point` into an ascending-κ builder, skipping it where a point
    // already sits within 1e-9 of its curvature.
    private static void InsertSorted(ImmutableArray<MomentCurvaturePoint>.Builder builder, MomentCurvaturePoint point)
    {
        for (int q = 0; q < builder.Count; q++)
        {
            // The near-duplicate test runs before the order test, so an existing point at the same
            // curvature is kept and the new one dropped.
            if (Math.Abs(builder[q].Kappa - point.Kappa) < 1e-9)
            {
                return;
            }
            if (builder[q].Kappa > point.Kappa)
            {
                builder.Insert(q, point);
                return;
            }
        }
        // Reached when the builder is empty or the point's curvature exceeds every stored one.
        builder.Add(point);
    }

    // Solves the neutral-axis depth across the pivot switch: where a switch
    // depth lies inside the bounds, the most conservative balance on either
    // side of it; otherwise, or where no balance is found, a plain solve under
    // the section's own law.
    private ConcreteSection.SwitchSolve SolveAcrossThePivotSwitch(
        Func<UltimateBendingResults, double> residualOf, NeutralAxisBounds bounds, Angle theta,
        Func<UltimateBendingResults, double> conservativeRank, CancellationToken ct)
    {
        var sectionsOwn = UltimateConcreteLaw.SectionsOwn.Instance;
        ConcreteSection.SwitchSolve SolvedOver(NeutralAxisBounds within, Func<double, UltimateBendingResults> stateAt)
            => ConcreteSection.SolvedOver(within, stateAt, residualOf);

        if (PivotSwitchDepthWithin(bounds, theta) is not double switchDepth)
        {
            // No pivot-band node inside the bracket here.
            return SolvedOver(bounds, depth => ActionsOn(sectionsOwn, depth, theta, ct));
        }
        // An empty list gives null, and the whole bracket is then solved under the section's own
        // law.
        return MostConservative(
            BalancesEitherSideOf(switchDepth, residualOf, bounds, theta, ct),
            conservativeRank)
            ?? SolvedOver(bounds, depth => ActionsOn(sectionsOwn, depth, theta, ct));
    }

    // The balances on either side of the switch: the arm below it where the
    // residual changes sign between the lower bound and the switch, the arm
    // above it where it changes sign between the switch and the upper bound.
    private List<ConcreteSection.SwitchSolve> BalancesEitherSideOf(
        double switchDepth, Func<UltimateBendingResults, double> residualOf,
        NeutralAxisBounds bounds, Angle theta, CancellationToken ct)
    {
        var sectionsOwn = UltimateConcreteLaw.SectionsOwn.Instance;
        var parabolaRectangle = UltimateConcreteLaw.ParabolaRectangleToUltimate.Instance;
        var residualAtLower = residualOf(ActionsOn(sectionsOwn, bounds.Lower, theta, ct));
        // Both laws are evaluated at the switch depth itself, so this pair measures the residual's
        // jump there. All four actions are computed even where no arm brackets.
        var residualBeforeSwitch = residualOf(ActionsOn(parabolaRectangle, switchDepth, theta, ct));
        var residualAfterSwitch = residualOf(ActionsOn(sectionsOwn, switchDepth, theta, ct));
        var residualAtUpper = residualOf(ActionsOn(sectionsOwn, bounds.Upper, theta, ct));

        var balances = new List<ConcreteSection.SwitchSolve>(2);
        if (Brackets(residualAtLower, residualBeforeSwitch))
        {
            balances.Add(ShortOfTheSwitch(switchDepth, bounds, residualOf, theta, ct));
        }
        if (Brackets(residualAfterSwitch, residualAtUpper))
        {
            balances.Add(PastTheSwitch(sectionsOwn, switchDepth, bounds, residualOf, theta, ct));
        }
        // Reached only when neither arm brackets, so at most two balances come back.
        if (balances.Count == 0 && Brackets(residualBeforeSwitch, residualAfterSwitch))
        {
            // Neither arm brackets a root but the jump at the switch does:
            // solve the arm past it under the parabola–rectangle law.
            balances.Add(PastTheSwitch(parabolaRectangle, switchDepth, bounds, residualOf, theta, ct));
        }
        return balances;
    }

    // The first balance that is not balanced, else the balanced state of the
    // lowest conservative rank, `null` where there is none.
    private static ConcreteSection.SwitchSolve MostConservative(
        List<ConcreteSection.SwitchSolve> balances, Func<UltimateBendingResults, double> conservativeRank)
    {
        ConcreteSection.SwitchSolve.Balanced? fewestConservative = null;
        foreach (var balance in balances)
        {
            if (balance is not ConcreteSection.SwitchSolve.Balanced found)
            {
                // ArmSolvedOver turns NoRoot into Failed, so a non-balanced entry is a failure. It
                // is returned before any balance is weighed.
                return balance;
            }
            // The strict comparison keeps the earlier entry on a tie, which is the arm short of
            // the switch when both arms were added.
            if (fewestConservative is null || conservativeRank(found.State) < conservativeRank(fewestConservative.State))
            {
                fewestConservative = found;
            }
        }
        return fewestConservative;
    }

    // A balance over `[lower, switchDepth]`: the section's own law below the
    // switch, the parabola–rectangle law at it.
    private ConcreteSection.SwitchSolve ShortOfTheSwitch(
        double switchDepth, NeutralAxisBounds bounds, Func<UltimateBendingResults, double> residualOf,
        Angle theta, CancellationToken ct)
    {
        UltimateConcreteLaw lawUpToTheSwitch = UltimateConcreteLaw.SectionsOwn.Instance;
        UltimateConcreteLaw lawAtTheSwitch = UltimateConcreteLaw.ParabolaRectangleToUltimate.Instance;
        return ConcreteSection.ArmSolvedOver(
            NeutralAxisBounds.Explicit(bounds.Lower, switchDepth), depth =>
                ActionsOn(depth < switchDepth ? lawUpToTheSwitch : lawAtTheSwitch, depth, theta, ct),
            residualOf);
    }

    // A balance over `[switchDepth, upper]` under the given law.
    private ConcreteSection.SwitchSolve PastTheSwitch(
        UltimateConcreteLaw law, double switchDepth, NeutralAxisBounds bounds,
        Func<UltimateBendingResults, double> residualOf, Angle theta, CancellationToken ct)
        => ConcreteSection.ArmSolvedOver(
            NeutralAxisBounds.Explicit(switchDepth, bounds.Upper),
            depth => ActionsOn(law, depth, theta, ct), residualOf);

    // The solve over one arm of the switch: an arm already known to bracket a
    // root that reports no root has failed.
    private static ConcreteSection.SwitchSolve ArmSolvedOver(
        NeutralAxisBounds arm, Func<double, UltimateBendingResults> stateAt, Func<UltimateBendingResults, double> residualOf)
    {
        var solve = SolvedOver(arm, stateAt, residualOf);
        // The caller has already seen a sign change over this arm, so no root here means the
        // solver failed.
        return solve is ConcreteSection.SwitchSolve.NoRoot noRoot
            ? new ConcreteSection.SwitchSolve.Failed(noRoot.Diagnostics)
            : solve;
    }

    // The neutral-axis solve over a depth bracket, its outcome translated into a switch solve.
    private static ConcreteSection.SwitchSolve SolvedOver(
        NeutralAxisBounds within, Func<double, UltimateBendingResults> stateAt, Func<UltimateBendingResults, double> residualOf)
    {
        var solution = NeutralAxisSolver.Solve(depth => residualOf(stateAt(depth)), within, default(SolverOptions));
        return solution.Outcome switch
        {
            NeutralAxisOutcome.Converged => new ConcreteSection.SwitchSolve.Balanced(stateAt(solution.Depth)),
            NeutralAxisOutcome.NoRootInBracket => new ConcreteSection.SwitchSolve.NoRoot(solution.Diagnostics),
            NeutralAxisOutcome.SolverFailed => new ConcreteSection.SwitchSolve.Failed(solution.Diagnostics),
            var outcome => throw new SwitchExpressionException(outcome)
        };
    }

    // The sign change of the residual across a depth bracket; a zero at either end counts.
    private static bool Brackets(double residualAtOneEnd, double residualAtTheOther) =>
        Math.Sign(residualAtOneEnd) * Math.Sign(residualAtTheOther) <= 0;

    // The pivot switch depth where the concrete law steps at the switch and
    // the depth lies strictly inside the bounds, else `null`
    // (NaN compares false against the bound, so a failed arming omits the
    // pass rather than naming a bogus depth).
    private double? PivotSwitchDepthWithin(NeutralAxisBounds bounds, Angle theta)
    {
        double switchDepth;
        // The strict inequalities leave out a switch lying on either bound.
        if (_concreteLawStepsAtThePivotSwitch
            && PivotSwitchDepth(GetCachedExtremeFibre(theta).Item1, theta) is double depth
            && depth > bounds.Lower && depth < bounds.Upper)
        {
            switchDepth = depth;
        }
        else
        {
            return null;
        }
        return switchDepth;
    }

    // The section's ultimate actions at one neutral-axis depth under one concrete law.
    private UltimateBendingResults ActionsOn(
        UltimateConcreteLaw law, double depth, Angle theta, CancellationToken ct) =>
        UltimateSectionActions(depth.Meters(), theta, law, ct);

    // The pivot switch inside the bounds with the section's actions at the
    // switch depth under both laws, `null` where there is no switch inside.
    private PivotSwitchBand PivotSwitchBandOn(NeutralAxisBounds bounds, Angle theta, CancellationToken ct)
    {
        if (PivotSwitchDepthWithin(bounds, theta) is not double switchDepth)
        {
            return null;
        }

        // Both states are solved at the switch depth itself.
        return new PivotSwitchBand(
            switchDepth,
            ActionsOn(UltimateConcreteLaw.ParabolaRectangleToUltimate.Instance, switchDepth, theta, ct),
            ActionsOn(UltimateConcreteLaw.SectionsOwn.Instance, switchDepth, theta, ct));
    }

    // Replaces the meridian's points inside the switch's axial band by the
    // switch's two corner states and by the capacity at each point's own
    // axial force, keeping the points above and below the band, ordered by
    // descending axial force.
    private List<SolvedEnvelopePoint> ConservativeAcrossThePivotSwitch(
        List<SolvedEnvelopePoint> meridian, Angle theta, NeutralAxisBounds bounds, ConcreteSection.PivotSwitchBand switchBand,
        Func<UltimateBendingResults, SolvedEnvelopePoint> unnamedPointAt, CancellationToken ct)
    {
        // The balanced state of one arm at the axial force of `level`.
        UltimateBendingResults RootAt(UltimateBendingResults level, ConcreteSection.SwitchSolve arm) => arm switch
        {
            ConcreteSection.SwitchSolve.Balanced balanced => balanced.State,
            ConcreteSection.SwitchSolve.Failed failed => throw NonConvergenceError(
                "Analysis failed. The solver could not find the neutral axis where the interaction envelope crosses the " +
                "depth at which the concrete and the reinforcement reach their strain limits together.",
                "GetInteractionEnvelope", bounds, level.N.Newtons, failed.Diagnostics.Inner),
            ConcreteSection.SwitchSolve.NoRoot _ => throw new UnreachableException(
                "An arm of the pivot switch reported 'NoRoot'."),
            _ => throw new SwitchExpressionException(arm)
        };

        // This is zero where an arm's axial force equals that of `level`, so each arm is solved at
        // the level's N.
        Func<UltimateBendingResults, double> ResidualTo(UltimateBendingResults level) => actions => level.N.Newtons - actions.N.Newtons;

        // The state of the smaller resultant moment.
        static UltimateBendingResults Lower(UltimateBendingResults one, UltimateBendingResults other) =>
            other.M_xy.NewtonMeters < one.M_xy.NewtonMeters ? other : one;

        double switchDepth;
        UltimateBendingResults parabola, block;
        // A null band matches no typed case, so the meridian comes back unchanged.
        switch (switchBand)
        {
            case ConcreteSection.PivotSwitchBand band:
                switchDepth = band.SwitchDepth;
                parabola = band.Parabola;
                block = band.Block;
                break;
            default:
                // No pivot-band node inside this case's bracket.
                return meridian;
        }
        var sectionsOwn = UltimateConcreteLaw.SectionsOwn.Instance;
        var parabolaRectangle = UltimateConcreteLaw.ParabolaRectangleToUltimate.Instance;
        var overlaps = switchBand.Overlaps;
        var topN = switchBand.Top_N;
        var bottomN = switchBand.Bottom_N;
        // With overlap, the parabola state's N is solved past the switch under the section's own
        // law. Otherwise the block state's N is solved under the parabola–rectangle law. Either
        // way, the smaller resultant moment is kept.
        var upperCorner = overlaps
            ? Lower(parabola, RootAt(parabola, PastTheSwitch(sectionsOwn, switchDepth, bounds, ResidualTo(parabola), theta, ct)))
            : Lower(block, RootAt(block, PastTheSwitch(parabolaRectangle, switchDepth, bounds, ResidualTo(block), theta, ct)));
        // Without overlap, the parabola state stands unchanged as the lower corner.
        var lowerCorner = overlaps
            ? Lower(block, RootAt(block, ShortOfTheSwitch(switchDepth, bounds, ResidualTo(block), theta, ct)))
            : parabola;

        var standing = new List<SolvedEnvelopePoint>(meridian.Count);
        // A failed arm throws from RootAt before any point is built.
        var inTheSwitch = new List<SolvedEnvelopePoint> { unnamedPointAt(upperCorner), unnamedPointAt(lowerCorner) };
        var below = new List<SolvedEnvelopePoint>(meridian.Count);
        foreach (var point in meridian)
        {
            switch (point.Forces.N.Newtons)
            {
                // The comparisons are strict, so a point exactly at topN or bottomN falls inside
                // the band and is recomputed.
                case var n when n > topN:
                    standing.Add(point);
                    break;
                case var n when n < bottomN:
                    below.Add(point);
                    break;
                case double _ when point.ControlPoint is EnvelopeControlPoint.PureBending:
                    // The pure-bending point is kept as it is.
                    inTheSwitch.Add(point);
                    break;
                default:
                    // A point inside the band: the capacity at its axial force.
                    inTheSwitch.Add(unnamedPointAt(UltimateBendingCapacityEngine(point.Forces.N, theta, ct)));
                    break;
            }
        }
        // Only the band list is sorted. standing and below keep the meridian's order, so the
        // figure descends in N only where the meridian did.
        inTheSwitch.Sort((one, other) => other.Forces.N.Newtons.CompareTo(one.Forces.N.Newtons));
        return [.. standing, .. inTheSwitch, .. below];
    }
}
