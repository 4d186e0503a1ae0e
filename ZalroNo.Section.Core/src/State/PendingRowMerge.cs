using System;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A pending row merge: the bars whose rows are merged and the position of the
/// target row.
/// </summary>
public sealed record PendingRowMerge(
    ImmutableList<Guid> SourceBarIds,
    double TargetY);
