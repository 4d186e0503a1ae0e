/*
 * Splits a combination's factored basic loads into slab-alone and composite sums, and turns each
 * sum into design actions for the member type. An empty factor set returns EnteredAsForces with
 * just the combination's name. If any contributing load lacks a condition, the result lists those
 * names instead.
 */
using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Loads;

/// <summary>
/// The actions leg by leg, summed over the combination's factored loads. A load with
/// no declared condition makes the split <see cref="LoadingConditionSplit.Unstated"/>;
/// legs never mix.
/// </summary>
public static class LoadingConditionSplitOf
{
    public static LoadingConditionSplit Of(
        LoadCombinationState combination, IReadOnlyDictionary<Guid, BasicLoadState> basicLoads, MemberType memberType)
    {
        if (combination.Factors.IsEmpty)
            return new LoadingConditionSplit.EnteredAsForces(combination.Name);

        // Zero factors and keys absent from basicLoads are dropped, so those loads neither add to
        // a sum nor count as unstated.
        var loads = combination.Factors
            .Where(f => f.Value != 0 && basicLoads.ContainsKey(f.Key))
            .Select(f => (Load: basicLoads[f.Key], Factor: f.Value))
            .ToList();

        // Distinct lists each name once, even when several loads share it.
        var unstated = loads
            .Where(l => l.Load.LoadingCondition is null)
            .Select(l => l.Load.Name)
            .Distinct()
            .ToImmutableArray();
        if (!unstated.IsEmpty)
            return new LoadingConditionSplit.Unstated(unstated);

        return new LoadingConditionSplit.Stated(
            DesignActions.For(Sum(LoadingCondition.SlabAlone), memberType),
            DesignActions.For(Sum(LoadingCondition.Composite), memberType));

        // Each leg multiplies every component by its factor and sums only loads of its own
        // condition; for example, N 10 at 1.35 plus N 4 at 1.5 gives 19.5.
        Forces Sum(LoadingCondition condition) => loads
            .Where(l => l.Load.LoadingCondition == condition)
            .Aggregate(Forces.Zero, (sum, l) => new Forces(
                sum.N_kN + l.Load.N_kN * l.Factor,
                sum.Mx_kNm + l.Load.Mx_kNm * l.Factor,
                sum.My_kNm + l.Load.My_kNm * l.Factor,
                sum.Vx_kN + l.Load.Vx_kN * l.Factor,
                sum.Vy_kN + l.Load.Vy_kN * l.Factor,
                sum.T_kNm + l.Load.T_kNm * l.Factor));
    }
}
