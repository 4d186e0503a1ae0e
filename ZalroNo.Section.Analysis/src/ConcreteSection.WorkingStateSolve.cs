using UnitsNet;

namespace ZalroNo.Section.Analysis;

public partial class ConcreteSection
{
    /// <summary>
    /// Newton's iteration on the working strain plane from the sums at its start: each step solves the tangent for the
    /// residual, is halved while it climbs the residual or runs past the strain any plane may reach, and the
    /// iteration stops once the residual is small against the forces the section carries.
    /// </summary>
    /// <param name="N">The axial force, tension positive.</param>
    private WorkingStateOutcome SolveWorkingState(WorkingStateIntegrand integrand, Force N, Torque M_x, Torque M_y,
        WorkingStateSums start, int maxIterations, CancellationToken ct)
    {
        // The integrand's forces are compression positive.
        Span<double> target = [-N.Newtons, M_x.NewtonMeters, M_y.NewtonMeters];
        Span<double> u = [0d, 0d, 0d];
        Span<double> residual = stackalloc double[3];
        Span<double> step = stackalloc double[3];
        Span<double> trial = stackalloc double[3];
        Span<double> trialResidual = stackalloc double[3];
        var sums = start;
        ResidualOf(target, sums, residual);

        for (var iteration = 0; iteration < maxIterations; iteration++)
        {
            ct.ThrowIfCancellationRequested();
            if (RelativeResidual(residual, target, sums) <= WorkingRelativeResidual)
                return ConvergedOrOutside(integrand, u, sums, N, M_x, M_y, ct);

            // A tangent with no step of its own keeps a share of the one at the start.
            if (!TrySolveTangent(sums, residual, step) && !TrySolveTangent(Regularised(sums, start), residual, step))
                break;

            var trialSums = sums;
            var share = 1d;
            var evaluated = false;
            for (var refinement = 0; refinement <= DescentRefinements; refinement++)
            {
                for (var k = 0; k < 3; k++)
                    trial[k] = u[k] + share * step[k];
                if (Reach(trial) <= DescentStrainLimit)
                {
                    trialSums = integrand.Integrate(trial);
                    ResidualOf(target, trialSums, trialResidual);
                    evaluated = true;
                    if (!Climbed(u, residual, trial, trialResidual))
                        break;
                }
                share /= 2;
            }
            if (!evaluated)
                break;

            // A step that no longer moves the plane ends the iteration short of the tolerance.
            var stalled = StepSmall(u, trial);
            trial.CopyTo(u);
            trialResidual.CopyTo(residual);
            sums = trialSums;
            if (stalled)
                break;
        }

        if (RelativeResidual(residual, target, sums) <= WorkingRelativeResidual)
            return ConvergedOrOutside(integrand, u, sums, N, M_x, M_y, ct);

        // A plane beyond the concrete's ultimate strain has no working state to settle on.
        if (PastUltimate(u) && RelativeResidual(residual, target, sums) > FailedSolveResidual)
            return new WorkingStateOutcome.NoEquilibrium();

        AnalysisLog.NonConvergence("SolveWorkingState", N.Newtons, null, null);
        return new WorkingStateOutcome.NonConvergence();
    }

    /// <summary>The target less the sums, component by component.</summary>
    private static void ResidualOf(ReadOnlySpan<double> target, in WorkingStateSums sums, Span<double> residual)
    {
        residual[0] = target[0] - sums.N;
        residual[1] = target[1] - sums.Mx;
        residual[2] = target[2] - sums.My;
    }
}
