using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Does a load combination get no resistance verdict? True when the combination is in the design
/// approach's verdict-free set, or when its limit state is SLS: such combinations are service
/// loads whatever approach built them. None of these are genuine resistance failures.
/// </summary>
public static class VerdictFreeRule
{
    /// <summary>
    /// A null set means no verdict-free combinations for this approach; SLS combinations still get
    /// no verdict.
    /// </summary>
    public static bool Applies(IReadOnlySet<Guid>? verdictFree, Guid id, LimitState limitState) =>
        (verdictFree is not null && verdictFree.Contains(id)) || limitState.IsSls();
}
