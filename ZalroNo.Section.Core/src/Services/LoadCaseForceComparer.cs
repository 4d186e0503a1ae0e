using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.LoadCases;
using System.Collections.Generic;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Equality on the design-force body of a load combination — identity
/// plus the three factored forces (<c>N</c>, <c>Mx</c>, <c>My</c>). All
/// other members, such as the limit state, are ignored.
///
/// <para>A singleton — use <see cref="Instance"/>.</para>
/// </summary>
public sealed class LoadCaseForceComparer : IEqualityComparer<LoadCombinationState>
{
    public static readonly LoadCaseForceComparer Instance = new();

    public bool Equals(LoadCombinationState? x, LoadCombinationState? y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;
        return x.Id == y.Id
            && x.N_kN == y.N_kN
            && x.Mx_kNm == y.Mx_kNm
            && x.My_kNm == y.My_kNm;
    }

    /// <summary>
    /// Hashes on Id alone, which agrees with Equals since equal combinations always share an Id.
    /// Same-Id combinations with different forces share a bucket and are told apart by Equals.
    /// </summary>
    public int GetHashCode(LoadCombinationState obj)
        => obj is null ? 0 : obj.Id.GetHashCode();
}
