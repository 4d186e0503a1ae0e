using System.Collections.Immutable;
using System.Linq;

using ZalroNo.Section.Core.PrecastElement;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One input the band owes. Each renders as its lead, noun and tail, with the reason the input is needed and its clause in parentheses.</summary>
public sealed record BandNeed(MissingInput Input, string Lead, string Noun, string Tail, string Why)
{
    /// <summary>Builds the run's needs over the verdict's missing inputs, each worded by its position in the list.</summary>
    public static ImmutableArray<BandNeed> Of(ImmutableArray<MissingInput> missing) =>
        missing
            .Select((input, index) =>
                new BandNeed(
                    input,
                    PrecastElementCopy.NotRunNeedLead(index),
                    PrecastElementCopy.NeedNoun(input),
                    PrecastElementCopy.NeedTail(index, missing.Length),
                    PrecastElementCopy.InputReason(input) + " (" + PrecastElementCopy.InputClause(input) + ")"))
            .ToImmutableArray();
}
