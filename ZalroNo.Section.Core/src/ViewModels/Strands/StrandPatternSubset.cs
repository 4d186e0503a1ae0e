namespace ZalroNo.Section.Core.ViewModels.Strands;

using ZalroNo.Section.Core.StrandPatterns;

/// <summary>
/// The tendons a pattern's tellers select — by unit, or as a whole — the placement that moves
/// them, and the anchor that position is measured from.
/// </summary>
/// <param name="Pattern">The pattern the tendons belong to.</param>
/// <param name="Units">The ids of the tendons to carry forward, from every teller at once.</param>
/// <param name="Placement">Where the carried tendons land.</param>
/// <param name="Anchor">What that placement is measured from.</param>
public sealed record StrandPatternSubset(SavedStrandPattern Pattern, IReadOnlySet<Guid> Units, StrandPatternPlacement Placement, StrandPatternAnchor Anchor);
