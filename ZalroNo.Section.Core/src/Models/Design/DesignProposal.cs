using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// One verified design: the candidate, its takeoff and objective value, and the verification run
/// it passed or failed.
/// </summary>
public sealed record DesignProposal
{
    public required DesignCandidate Candidate { get; init; }

    /// <summary>The candidate priced under the run's objective and rates.</summary>
    public required CalcExpr? ObjectiveValue { get; init; }

    public required QuantityTakeoff Takeoff { get; init; }

    /// <summary>Candidates evaluated when this one was verified.</summary>
    public required int EvaluatedWhenVerified { get; init; }

    /// <summary>The search generation when this one was verified.</summary>
    public required int GenerationWhenVerified { get; init; }

    /// <summary>The largest measured utilization of the verification.</summary>
    public required double MaxUtilization { get; init; }

    /// <summary>The check with the largest measured utilization, if any row was measured.</summary>
    public required DesignCheckType? GoverningCheck { get; init; }

    public required ProposalFeasibility Feasibility { get; init; }

    public required DesignCheckRun Verification { get; init; }

    /// <summary>Passed every check it was verified against.</summary>
    public bool IsFullyVerified => Feasibility is ProposalFeasibility.Feasible;
}
