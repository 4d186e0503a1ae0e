namespace ZalroNo.Section.Analysis.Solvers;

/// <summary>The strain-compatibility equilibrium solver's output — what it found, not whether the section was safe (that judgment lives in the service layer).</summary>
/// <remarks><see cref="Depth"/> is <see cref="double.NaN"/> whenever <see cref="Outcome"/> is not <see cref="NeutralAxisOutcome.Converged"/>.</remarks>
public readonly record struct NeutralAxisSolution(NeutralAxisOutcome Outcome, double Depth, NeutralAxisDiagnostics Diagnostics)
{
    public bool Converged => Outcome == NeutralAxisOutcome.Converged;

    /// <summary>
    /// The diagnostics record the bracket and options actually used even on success, so a converged
    /// depth can be traced back; Inner is always null here.
    /// </summary>
    public static NeutralAxisSolution ConvergedAt(double depth, NeutralAxisBounds bounds, SolverOptions options) =>
        new(NeutralAxisOutcome.Converged, depth, new NeutralAxisDiagnostics(bounds.Lower, bounds.Upper, options.DepthTolerance, options.MaxIterations, null));

    /// <summary>
    /// Depth is forced to NaN so a caller that skips checking Outcome cannot pick up a
    /// plausible-looking depth. The inner exception, if any, travels in the diagnostics.
    /// </summary>
    public static NeutralAxisSolution NotConverged(NeutralAxisOutcome outcome, NeutralAxisBounds bounds, SolverOptions options, Exception? inner) =>
        new(outcome, double.NaN, new NeutralAxisDiagnostics(bounds.Lower, bounds.Upper, options.DepthTolerance, options.MaxIterations, inner));
}
