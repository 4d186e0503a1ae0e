using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The slab guard's "removed" list, exported before the clear removes them:
/// after the change the same fields read "undefined" on screen, but the list-and-confirm
/// flow needs them named while the forces still exist. The
/// list covers exactly the actions the slab guard deletes - M, V and T.
/// </summary>
public static class OutOfScopeForcesNotice
{
    /// <summary>
    /// The notice for one advance, or null when it has nothing to say: a rejected advance
    /// changed nothing, and one that cleared nothing names nothing removed either.
    /// </summary>
    public static string? For(
        StateEmission before, StateEmission after, CoordinateConvention convention)
    {
        // Only a user's member-type change can clear forces, so an undo, a redo, a load or a
        // programmatic advance produces no notice (the member-type test follows below).
        if (after.Cause != EditCause.UserEdit)
            return null;
        var memberType = after.State.MemberType;
        // Re-selecting the same member type clears nothing, and neither does the one type that
        // keeps every action, the hollow-core slab.
        if (memberType == before.State.MemberType
            || !DesignActions.CarriesOnlyOneWayActions(memberType))
            return null;
        var cleared = Cleared(before.State, after.State, convention);
        // If M, V and T all already read 0 in every row and basic load, nothing was lost, so there
        // is no notice.
        return cleared.Count == 0
            ? null
            : ProjectionCopy.OutOfScopeForcesRemoved(cleared, Designed(memberType));
    }

    /// <summary>
    /// The list, in the order the clear lists the fields: M, V, T. "Lost" is
    /// derived here, from the same forces the clear acts on, rather than carried on the
    /// emission. A field that carried a non-zero value in a load combination or a basic load
    /// before the change and carries none after it is named; a field that already carried 0
    /// contributed nothing removed, so it is simply not named.
    /// </summary>
    private static List<string> Cleared(
        ApplicationState before, ApplicationState after, CoordinateConvention convention)
    {
        var cleared = new List<string>();
        Add(c => c.My_kNm, b => b.My_kNm, "M" + AxisLatex.VerticalAxisSubscript(convention));
        Add(c => c.Vx_kN, b => b.Vx_kN, "V" + AxisLatex.HorizontalAxisSubscript(convention));
        Add(c => c.T_kNm, b => b.T_kNm, "T");
        return cleared;

        void Add(
            Func<LoadCombinationState, double> ofRow,
            Func<BasicLoadState, double> ofLoad,
            string letter)
        {
            // A force is named only if some row or load carried it before the change and none
            // carries it after. One that survives anywhere in the new state is not named.
            if (Carries(before, ofRow, ofLoad) && !Carries(after, ofRow, ofLoad))
                cleared.Add(letter);
        }

        // One non-zero combination row or basic load is enough to count. Empty collections count
        // as carrying nothing.
        static bool Carries(
            ApplicationState state,
            Func<LoadCombinationState, double> ofRow,
            Func<BasicLoadState, double> ofLoad) =>
            state.LoadCombinations.Items.Any(c => ofRow(c) != 0)
            || state.BasicLoads.Items.Any(b => ofLoad(b) != 0);
    }

    /// <summary>
    /// The member whose design scope the removed forces fall outside of.
    /// </summary>
    private static string Designed(MemberType memberType) => memberType switch
    {
        MemberType.Slab => "a slab strip's",
        MemberType.HollowCoreSlab => "a hollow core slab's",
        MemberType.Beam => "a beam's",
    };
}
