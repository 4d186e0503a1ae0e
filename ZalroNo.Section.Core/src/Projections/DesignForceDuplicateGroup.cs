using System.Collections.Immutable;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// A set of stored load combinations that act on the member alike: the keeper is designed,
/// and the duplicates need no design pass of their own.
/// </summary>
internal sealed record DesignForceDuplicateGroup(
    LoadCombinationState Keeper,
    ImmutableList<LoadCombinationState> Duplicates);
