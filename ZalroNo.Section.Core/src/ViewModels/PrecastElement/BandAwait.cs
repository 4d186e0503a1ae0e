using System.Collections.Immutable;
using System.Linq;

using ZalroNo.Section.Core.PrecastElement;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One awaited value, worded by its lead, noun and tail for the band.</summary>
public sealed record BandAwait(AwaitedInput Input, string Lead, string Noun, string Tail)
{
    /// <summary>The awaited entries, each worded by its position in the list.</summary>
    public static ImmutableArray<BandAwait> Needed(ImmutableArray<AwaitedInput> awaited) =>
        awaited
            .Select((input, index) =>
                new BandAwait(input, PrecastElementCopy.WaitingNeedLead(index), PrecastElementCopy.AwaitedNoun(input), PrecastElementCopy.NeedTail(index, awaited.Length)))
            .ToImmutableArray();
}
