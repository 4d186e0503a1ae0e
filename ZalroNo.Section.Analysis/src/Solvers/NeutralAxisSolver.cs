using System;
using MathNet.Numerics;
using MathNet.Numerics.RootFinding;

namespace ZalroNo.Section.Analysis.Solvers;

/// <summary>
/// Bounded root finding for a scalar residual on <c>[lower, upper]</c> — Brent's method
/// behind <see href="https://numerics.mathdotnet.com/">MathNet.Numerics</see>.
/// </summary>
public static class NeutralAxisSolver
{
    /// <summary>Finds the root of <paramref name="residual"/> on <paramref name="bounds"/> — Brent's root finding, not interval bisection.</summary>
    public static NeutralAxisSolution Solve(Func<double, double> residual, NeutralAxisBounds bounds, SolverOptions options = default)
    {
        var resolved = options.OrDefaults();
        try
        {
            var depth = Brent.FindRoot(residual, bounds.Lower, bounds.Upper, resolved.DepthTolerance, resolved.MaxIterations);
            return NeutralAxisSolution.ConvergedAt(depth, bounds, resolved);
        }
        catch (NonConvergenceException exception)
        {
            // Brent reports both failures with the same exception; re-evaluating the residual at
            // the ends separates a missing sign change from running out of iterations.
            var outcome = HasSameSignAtEnds(residual, bounds.Lower, bounds.Upper)
                ? NeutralAxisOutcome.NoRootInBracket : NeutralAxisOutcome.SolverFailed;
            return NeutralAxisSolution.NotConverged(outcome, bounds, resolved, exception);
        }
    }

    private static bool HasSameSignAtEnds(Func<double, double> residual, double lo, double hi)
    {
        var signLower = Math.Sign(residual(lo));
        var signUpper = Math.Sign(residual(hi));
        // A zero at the lower end is itself a root, so it never counts as an unbracketed interval.
        return signLower != 0 && signLower == signUpper;
    }
}
