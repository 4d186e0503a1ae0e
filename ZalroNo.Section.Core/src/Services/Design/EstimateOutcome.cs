using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Estimate outcome for a <see cref="ConstraintViolation"/>, paired with the set of design
/// checks that were scored for the candidate.
/// </summary>
/// <param name="Violation">
/// The original violation. Untouched by the estimate layer so strict-mode results remain
/// reachable for callers that need them.
/// </param>
/// <param name="Scored">
/// Snapshot of which design checks contributed to the candidate's score.
/// </param>
public sealed record EstimateOutcome(
    ConstraintViolation Violation,
    System.Collections.Immutable.ImmutableHashSet<DesignCheckType> Scored);
