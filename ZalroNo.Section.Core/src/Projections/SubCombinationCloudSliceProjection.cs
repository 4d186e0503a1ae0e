using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>Per-plane cloud member-id sets plus the grouping's governing id and the verdict-free id set.</summary>
public sealed record PerPlaneCloud(
    global::System.Collections.Generic.IReadOnlySet<global::System.Guid> MxN,
    global::System.Collections.Generic.IReadOnlySet<global::System.Guid> MyN,
    global::System.Collections.Generic.IReadOnlySet<global::System.Guid> MxMy,
    global::System.Guid? GoverningId,
    global::System.Collections.Generic.IReadOnlySet<global::System.Guid> VerdictFree);

/// <summary>Resolves the active case's cloud member-id sets from a load-case slice.</summary>
public static class SubCombinationCloudSliceProjection
{
    /// <summary>
    /// Null when no load grouping resolves for the run. Candidates are derived once and projected
    /// per plane.
    /// </summary>
    public static PerPlaneCloud? Resolve(DesignCheckRun? run, UiState ui, LoadCaseSlice slice)
    {
        var grouping = LoadGroupingProjection.ResolveForRun(run, ui);
        if (grouping is null)
        {
            return null;
        }

        var candidates = SubCombinationCloudProjection.CandidatesFor(grouping, ui);
        // This set is shared by all three planes and ends up holding verdict-free members from any
        // plane.
        var verdictFree = new global::System.Collections.Generic.HashSet<global::System.Guid>();

        global::System.Collections.Generic.HashSet<global::System.Guid> PerPlane(
            global::System.Collections.Generic.IReadOnlyList<SliceCase> cases)
        {
            // ToDictionary throws if one plane's slice lists the same case id twice.
            var pointsById = cases.ToDictionary(
                sc => sc.Id,
                sc => new NMMPoint(sc.Id, sc.Name, sc.LimitState, sc.N_kN, sc.Mx_kNm, sc.My_kNm));
            var members = SubCombinationCloudProjection.Compute(candidates, grouping.GoverningMemberId, pointsById);
            foreach (var member in members.Where(m => m.IsVerdictFree))
            {
                verdictFree.Add(member.Id);
            }

            return members.Select(m => m.Id).ToHashSet();
        }

        // The governing id is reported even when no plane's set contains it.
        return new PerPlaneCloud(
            MxN: PerPlane(slice.MxNCases),
            MyN: PerPlane(slice.MyNCases),
            MxMy: PerPlane(slice.MxMyCases),
            GoverningId: grouping.GoverningMemberId,
            VerdictFree: verdictFree);
    }
}
