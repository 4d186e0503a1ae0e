using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One radio of the strand-release tabs: when the strands are cut.</summary>
public sealed record StrandReleaseOption(StrandRelease Release, bool IsSelected) : IChoiceOption
{
    /// <summary>The segment a radio names.</summary>
    public string Label => PrecastElementCopy.ReleaseSegment(Release);
}

/// <summary>One radio of the creep-count tabs: where creep is counted from.</summary>
public sealed record CreepCountedFromOption(CreepFromTransferAge CountedFrom, bool IsSelected)
    : IChoiceOption
{
    /// <summary>The tab order.</summary>
    public static ImmutableArray<CreepFromTransferAge> Offered { get; }
        = [CreepFromTransferAge.ClockAge, CreepFromTransferAge.MaturedAge];

    /// <summary>The segment a radio names.</summary>
    public string Label => PrecastElementCopy.CreepCountedFromSegment(CountedFrom);
}
