using System.Collections.Immutable;

namespace ZalroNo.Section.Member;

/// <summary>
/// The shown ageing per stage, together with the refusals found for it
/// and their reasons.
/// </summary>
public sealed record RefusedAgeing(
    PerStage<ShownAgeing> Shown,
    ImmutableArray<AgeingRefusal> Refusals)
{
    /// <summary>
    /// One reason per refusal, in the same order; empty when nothing is refused.
    /// </summary>
    public ImmutableArray<string> Reasons =>
        [.. Refusals.Select(refusal => refusal.Reason)];
}
