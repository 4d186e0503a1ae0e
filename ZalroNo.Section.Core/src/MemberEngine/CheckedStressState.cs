/*
 * Holds the result of one design check on a section: top and bottom fibre stresses and strains,
 * optional zero-stress depth, per-strand stresses, bar states and crack reading.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.MemberEngine;

public sealed record CheckedStressState(
    DesignCheckType Check,
    double Top_MPa,
    double Bottom_MPa,
    double TopStrain,
    double BottomStrain,
    double? ZeroStressDepth_m,
    ImmutableArray<double> StrandStress_MPa,
    ImmutableArray<WorkingReinforcementState> Bars,
    ReadCrack Crack) {

    /// <summary>
    /// Any crack reading other than Uncracked counts as cracked.
    /// </summary>
    public bool IsCracked => Crack is not ReadCrack.Uncracked;
}
