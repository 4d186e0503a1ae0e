/*
 * Walks the stages in chain order and checks each stage's stored creep coefficient φ and shrinkage
 * strain ε_cs against earlier stages, collecting one refusal per inconsistency. Values come from
 * the two caller-supplied lookups, where null means the stage stores nothing and is skipped.
 */
using System.Collections.Immutable;

namespace ZalroNo.Section.Member;

/// <summary>
/// Finds the refusals for the stored φ and ε_cs along a stage chain.
/// </summary>
public static class AgeingRefusals
{
    /// <summary>
    /// Every inconsistency between the stages' stored φ and ε_cs along
    /// the chain — an empty array means there is none.
    /// </summary>
    public static ImmutableArray<AgeingRefusal> Of(
        StageChain chain,
        Func<Stage, double?> phi,
        Func<Stage, double?> epsCs_permille)
    {
        // Only the chain is checked for null; the two lookups are called as given.
        ArgumentNullException.ThrowIfNull(chain);

        var refusals = ImmutableArray.CreateBuilder<AgeingRefusal>();

        foreach (var stage in Stages.OnTheChain)
        {
            // A stage lasts zero days when its end age equals its start age, e.g. start 28 and end
            // 28.
            var zeroDuration = chain.EndOf(stage).Age_days == chain[stage].StartAge_days;

            if (stage == Stage.Transfer)
            {
                // Transfer is checked only for φ, and only when it has zero duration.
                if (zeroDuration && phi(stage) is { } transferPhi && transferPhi != 0)
                {
                    refusals.Add(new AgeingRefusal.TransferHasNoDuration(
                        AgeingQuantity.Phi,
                        transferPhi,
                        $"Transfer has zero duration, so its φ is 0, not {transferPhi:0.00}."));
                }

                // Transfer skips the comparisons with earlier stages below.
                continue;
            }

            // Stepping back one place requires every stage but Transfer to have a stage before it
            // on the chain.
            var previous = Stages.OnTheChain[Stages.OnTheChain.IndexOf(stage) - 1];
            // Earlier stages that store a φ, in chain order; this is lazy, so phi is called again
            // on each enumeration.
            var earlier = Stages.OnTheChain
                .TakeWhile(earlier => earlier != stage)
                .Where(earlier => phi(earlier) is not null)
                .Select(earlier => (Stage?)earlier);

            if (phi(stage) is { } stagePhi
                && earlier.LastOrDefault() is { } earlierHolder
                && phi(earlierHolder) is { } carriedPhi)
            {
                // NoDuration is chosen only when the φ holder is the immediately previous stage.
                // Otherwise a zero-duration stage is still checked for a fall: earlier 1.20,
                // previous stage null, this stage zero days at 1.00 gives Falls against the
                // earlier stage.
                if (zeroDuration && earlierHolder == previous && stagePhi != carriedPhi)
                {
                    refusals.Add(new AgeingRefusal.NoDuration(
                        AgeingQuantity.Phi,
                        stage,
                        previous,
                        carriedPhi,
                        $"{Stages.Name(stage)} has zero duration, so its φ is {Stages.Name(previous)}'s {carriedPhi:0.00}, not {stagePhi:0.00}."));
                }
                else if (stagePhi < carriedPhi)
                {
                    refusals.Add(new AgeingRefusal.Falls(
                        AgeingQuantity.Phi,
                        stage,
                        earlierHolder,
                        stagePhi,
                        carriedPhi,
                        $"{Stages.Name(stage)}'s φ {stagePhi:0.00} is below {Stages.Name(earlierHolder)}'s {carriedPhi:0.00}: creep only accumulates."));
                }
            }

            // Unlike φ, ε_cs is compared only with the immediately previous stage; if that stage
            // stores none, nothing is checked.
            if (epsCs_permille(stage) is { } stageShrinkage
                && epsCs_permille(previous) is { } previousShrinkage)
            {
                if (zeroDuration && stageShrinkage != previousShrinkage)
                {
                    refusals.Add(new AgeingRefusal.NoDuration(
                        AgeingQuantity.EpsCs,
                        stage,
                        previous,
                        previousShrinkage,
                        $"{Stages.Name(stage)} has zero duration, so its ε_cs is {Stages.Name(previous)}'s {previousShrinkage:0.000} ‰, "
                        + $"not {stageShrinkage:0.000} ‰."));
                }
                else if (stageShrinkage > previousShrinkage)
                {
                    // A rise in the stored value is refused: previous −0.300 and this stage −0.250
                    // give Falls, while equal values give nothing.
                    refusals.Add(new AgeingRefusal.Falls(
                        AgeingQuantity.EpsCs,
                        stage,
                        previous,
                        stageShrinkage,
                        previousShrinkage,
                        $"{Stages.Name(stage)}'s ε_cs {stageShrinkage:0.000} ‰ is smaller than {Stages.Name(previous)}'s "
                        + $"{previousShrinkage:0.000} ‰: shrinkage only accumulates."));
                }
            }
        }

        // Refusals come out in chain order, with φ before ε_cs within a stage.
        return refusals.ToImmutable();
    }
}
