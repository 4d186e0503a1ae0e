/*
 * Resolves the load grouping selected for a run and turns its sub-combination cloud into id sets
 * for display: every member, the members without a verdict, and the governing member id.
 */
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

public sealed record GroupingCloud(IReadOnlySet<Guid> Members, IReadOnlySet<Guid> VerdictFree, Guid? GoverningId);

public static class SelectedGroupingCloudProjection
{
    public static GroupingCloud? Resolve(DesignCheckRun run, UiState ui, IReadOnlyList<NMMPoint> points)
    {
        // No resolved grouping means no cloud, so the caller gets null. ToDictionary throws if two
        // points share an Id.
        LoadGrouping? g = LoadGroupingProjection.ResolveForRun(run, ui);
        if (g is null)
            return null;

        IReadOnlyList<CloudMember> cloud = SubCombinationCloudProjection.Compute(
            SubCombinationCloudProjection.CandidatesFor(g, ui),
            g.GoverningMemberId,
            points.ToDictionary(p => p.Id));

        var members = cloud.Select(m => m.Id).ToHashSet();
        var verdictFree = cloud.Where(m => m.IsVerdictFree).Select(m => m.Id).ToHashSet();

        return new GroupingCloud(members, verdictFree, g.GoverningMemberId);
    }
}
