namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// The per-stage fixed-point outcome, a closed set: a converged stage carries its complete
/// design state; non-convergence surfaces as a <see cref="Failed"/> value carrying the
/// reason rather than as an exception.
/// </summary>
public abstract record StageStepResult
{
    /// <summary>
    /// The private constructor lets only Solved and Failed derive, so callers can match both cases
    /// knowing no other result exists.
    /// </summary>
    private StageStepResult()
    {
    }

    /// <summary>
    /// The per-stage fixed point converged — the carried <see cref="State"/> is the stage's
    /// complete design state.
    /// </summary>
    public sealed record Solved(StageState State) : StageStepResult;

    /// <summary>
    /// The per-stage fixed point did not converge. Carries the failure reason.
    /// </summary>
    public sealed record Failed(string Reason) : StageStepResult;
}
