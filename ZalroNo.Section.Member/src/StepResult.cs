namespace ZalroNo.Section.Member;

using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.StageSteps;
using System.Collections.Immutable;

/// <summary>
/// The outcome of solving one stage: either solved, with its state, deformation, checks and
/// surpluses, or failed, with the reason.
/// </summary>
public abstract record StepResult<TState>
{
    /// <summary>
    /// Private so that Solved and Failed are the only outcomes a match must handle.
    /// </summary>
    private StepResult()
    {
    }

    public sealed record Solved(
        TState State,
        StageDeformation Deformation,
        ImmutableArray<DesignCheckResult> Checks,
        ImmutableArray<SurplusCurvature> Surpluses) : StepResult<TState>;

    /// <summary>
    /// Reason reads through to Failure, so it always agrees with the wrapped failure.
    /// </summary>
    public sealed record Failed(SolveFailure Failure) : StepResult<TState>
    {
        /// <summary>The reason the solve failed.</summary>
        public string Reason => Failure.Reason;
    }
}
