using ZalroNo.Section.Core.Models.Design;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// One genome as the search measured it: the construction, what the code makes of it, and the money.
/// </summary>
/// <remarks>
/// <para>The violation rides beside the cost rather than folding into it — a constraint never becomes a
/// quantity here. Feasibility is the violation's own verdict.</para>
/// </remarks>
public sealed record ScoredCandidate
{
    /// <summary>The individual that was scored.</summary>
    public required SectionGenome Genome { get; init; }

    /// <summary>The sort key and the figures it is made of.</summary>
    public required CandidateScore Score { get; init; }

    /// <summary>What the code makes of the decoded section.</summary>
    public required ConstraintViolation Violation { get; init; }

    /// <summary>Whether the code passes the section.</summary>
    public bool IsFeasible => Violation.IsFeasible;
}
