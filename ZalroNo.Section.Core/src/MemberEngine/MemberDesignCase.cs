using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member;
using SectionActions = ZalroNo.Section.Core.State.Forces;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// One member combination's actions at a cross-section, as a design case the section checks run:
/// the bending moment, and the shear and torque read from the side the cut takes them from.
/// </summary>
/// <param name="Id">The case's id, fixed by its place among the member's actions.</param>
/// <param name="Name">The combination's name (<see cref="MemberCombinationNames"/>).</param>
/// <param name="LimitState">The combination's limit state.</param>
/// <param name="Forces">The section actions: M about x, V along y, T; no axial force (the prestress is the section's own).</param>
/// <param name="IsFireCombination">Whether the combination is the fire one.</param>
/// <param name="TensileShift">Where the tensile-force shift reads its moments.</param>
internal sealed record MemberDesignCase(
    Guid Id,
    string Name,
    LimitState LimitState,
    IForceComponents Forces,
    bool IsFireCombination,
    TensileShiftSource TensileShift) : IDesignCase
{
    /// <summary>The index of the case's action among the member's actions; negative for a case without one.</summary>
    public int CaseIndex { get; init; } = -1;

    /// <summary>The combination family the case belongs to.</summary>
    public CombinationFamily? Family { get; init; }

    /// <summary>The split of the actions between the slab alone and the composite section, for a topped member.</summary>
    public LoadingConditionSplit? LoadingSplit { get; init; }

    /// <summary>The marked loads between the cut and their support, with their shear at the cut.</summary>
    public LoadsNearASupport? NearASupport { get; init; }

    /// <summary>The design cases of <paramref name="actions"/> at a cut read from <paramref name="side"/>.</summary>
    public static ImmutableArray<MemberDesignCase> For(
        ImmutableArray<DesignAction> actions,
        MemberType memberType,
        CutSide side,
        bool beamEndAnchorageApplies,
        bool toppedAfterBond)
    {
        var cases = ImmutableArray.CreateBuilder<MemberDesignCase>(actions.Length);
        for (var i = 0; i < actions.Length; i++)
        {
            var action = actions[i];
            var forces = ForcesOf(action.Forces, side);
            var equation = action.Combination.Equation;
            cases.Add(new MemberDesignCase(
                IdOf(i),
                $"{MemberCombinationNames.Of(equation)} #{i + 1}",
                action.Combination.LimitState,
                forces,
                equation == CombinationEquationKey.AccFire,
                beamEndAnchorageApplies
                    ? new TensileShiftSource.AlongTheMember(action.Window)
                    : new TensileShiftSource.AtTheSection(action.Window))
            {
                CaseIndex = i,
                Family = action.Combination.Family,
                LoadingSplit = toppedAfterBond ? SplitOf(action, forces, side, memberType) : null,
            });
        }

        return cases.MoveToImmutable();
    }

    /// <summary>The slab-alone and composite shares of a topped member's actions.</summary>
    private static LoadingConditionSplit SplitOf(DesignAction action, SectionActions total, CutSide side, MemberType memberType)
    {
        var composite = ForcesOf(action.CompositeForces(), side);
        var slabAlone = new SectionActions(
            total.N_kN - composite.N_kN,
            total.Mx_kNm - composite.Mx_kNm,
            total.My_kNm - composite.My_kNm,
            total.Vx_kN - composite.Vx_kN,
            total.Vy_kN - composite.Vy_kN,
            total.T_kNm - composite.T_kNm);
        return new LoadingConditionSplit.Stated(
            DesignActions.For(slabAlone, memberType),
            DesignActions.For(composite, memberType));
    }

    private static SectionActions ForcesOf(SectionForces forces, CutSide side) => new(
        0,
        forces.M_kNm,
        0,
        0,
        side.ShearFromLeft(forces) ? forces.VJustLeft_kN : forces.VJustRight_kN,
        side.TorqueFromLeft(forces) ? forces.TJustLeft_kNm : forces.TJustRight_kNm);

    /// <summary>A case id fixed by the action's index, so a re-run names the same cases alike.</summary>
    private static Guid IdOf(int index)
    {
        Span<byte> bytes = stackalloc byte[16];
        BitConverter.TryWriteBytes(bytes, index + 1);
        bytes[15] = 0x4d; // 'M': a member case
        return new Guid(bytes);
    }
}
