namespace ZalroNo.Section.Core.Services.Design;

/// <summary>One ranking record of the population-based optimizer: a scored candidate keyed by
/// its single-objective value, with its feasibility and violation magnitude exposed for the
/// ranking rule.</summary>
public sealed record SingleObjectiveMember
{
    /// <summary>
    /// Only Of constructs a member, so Objective always equals Candidate.Score.Value. Record
    /// equality compares both Candidate and Objective.
    /// </summary>
    private SingleObjectiveMember(ScoredCandidate candidate, double objective)
    {
        Candidate = candidate;
        Objective = objective;
    }

    /// <summary>The scored candidate.</summary>
    public ScoredCandidate Candidate { get; }

    /// <summary>The single-objective ranking value (lower is better).</summary>
    public double Objective { get; }

    /// <summary><see cref="ScoredCandidate.IsFeasible"/>.</summary>
    public bool IsFeasible => Candidate.IsFeasible;

    /// <summary>The magnitude of <see cref="ScoredCandidate.Violation"/>.</summary>
    public double Violation => Candidate.Violation.Magnitude;

    /// <summary>Keys a scored candidate by its own score
    /// (<see cref="ScoredCandidate.Score"/>).</summary>
    public static SingleObjectiveMember Of(ScoredCandidate candidate) =>
        new(candidate, candidate.Score.Value);
}
