using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// A loads-grid load case on one sub-combination cloud: the <see cref="LoadGroupingMember"/>'s
/// <c>Id</c> and <c>DisplayName</c>, its N/M point, whether it is the grouping's governing member,
/// and whether it is verdict-free (a serviceability case).
/// </summary>
public sealed record CloudMember(
    System.Guid Id,
    string Name,
    double N_kN,
    double Mx_kNm,
    double My_kNm,
    bool IsGoverning,
    bool IsVerdictFree);

/// <summary>
/// The pure sub-combination-cloud projection: maps a load grouping's members onto cloud points.
/// </summary>
public static class SubCombinationCloudProjection
{
    /// <summary>
    /// The manually picked case when it equals the selected load combination and is a member of the
    /// grouping, else the whole <c>grouping.Members</c>.
    /// </summary>
    public static global::System.Collections.Generic.IReadOnlyList<LoadGroupingMember> CandidatesFor(
        LoadGrouping grouping,
        UiState ui)
    {
        // The pick only narrows the set when it is the selected combination and also a member of
        // the grouping. Otherwise the whole grouping is used.
        if (ui.ManuallyPickedCaseId is { } picked
            && ui.SelectedLoadCombinationId is { } active
            && picked == active
            && grouping.Members.FirstOrDefault(member => member.Id == picked) is { } targeted)
        {
            return [targeted];
        }

        return grouping.Members;
    }

    /// <summary>
    /// Projects a candidate set into cloud members. Candidates without a point in
    /// <paramref name="pointsById"/> are left out. <paramref name="governingMemberId"/> flags the
    /// grouping's governing member; a member is verdict-free when its point is a serviceability case.
    /// </summary>
    public static global::System.Collections.Generic.IReadOnlyList<CloudMember> Compute(
        global::System.Collections.Generic.IReadOnlyList<LoadGroupingMember> members,
        global::System.Guid? governingMemberId,
        global::System.Collections.Generic.IReadOnlyDictionary<global::System.Guid, NMMPoint> pointsById)
    {
        var result = new global::System.Collections.Generic.List<CloudMember>();
        foreach (var member in members)
        {
            // Members without a point are dropped. The output keeps the order of the candidates.
            if (!pointsById.TryGetValue(member.Id, out var point))
            {
                continue;
            }

            result.Add(new CloudMember(
                Id: member.Id,
                Name: member.DisplayName,
                N_kN: point.N_kN,
                Mx_kNm: point.Mx_kNm,
                My_kNm: point.My_kNm,
                IsGoverning: member.Id == governingMemberId,
                IsVerdictFree: point.LimitState.IsSls()));
        }

        return result;
    }
}
