using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.StageSteps;
using System.Collections.Immutable;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// The loading that reaches a band late: what the stage's surplus Ψ times its combination means, as one grid of downward loads
/// the recovery integrators add on top of the external loads.
/// </summary>
/// <param name="Combination">Where the loading counts, which decides the load factors its surplus takes on — the rare one
/// for compression, the frequent one for tension.</param>
/// <param name="Kind">The single-length or the cantilever surplus — every kind except the surplus-free one.</param>
/// <param name="Surplus_kNm">One value per stage node, the stage's surplus combination taken there — at the nodes the
/// loads act at, where the moment that comes out of the lengthwise walk is exact; unbuilt when the
/// stage's supports are at its ends, where the surplus does not exist.</param>
internal sealed record SurplusLoading(
    MemberCombination Combination,
    SurplusCombination Kind,
    ImmutableArray<double> Surplus_kNm);
