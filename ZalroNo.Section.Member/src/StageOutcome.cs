using System.Collections.Immutable;

using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.StageSteps;

namespace ZalroNo.Section.Member;

/// <summary>
/// What a single design stage reached for a member being solved.
/// </summary>
/// <typeparam name="TState"><c>FiberMemberState</c> / <c>FreeMemberState</c>.</typeparam>
public abstract record StageOutcome<TState>
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so Solved, Failed, Skipped and
    /// NotChecked are the only outcomes a stage can have, and a switch handling those four covers
    /// every case.
    /// </summary>
    private StageOutcome()
    {
    }

    /// <summary>The stage ran: the converged state, the deformation, the design checks and
    /// the surplus curvatures.</summary>
    public sealed record Solved(TState State, StageDeformation Deformation, ImmutableArray<DesignCheckResult> Checks, ImmutableArray<SurplusCurvature> Surpluses) : StageOutcome<TState>;

    /// <summary>The stage's equilibrium iteration did not converge.</summary>
    public sealed record Failed(SolveFailure Failure) : StageOutcome<TState>
    {
        /// <summary>Why the stage did not converge.</summary>
        public string Reason => Failure.Reason;
    }

    /// <summary>The stage was not run because <see cref="FailedIn"/> did not converge.</summary>
    public sealed record Skipped(Stage FailedIn) : StageOutcome<TState>;

    /// <summary>The stage was not run and nothing failed.</summary>
    public sealed record NotChecked : StageOutcome<TState>;
}
