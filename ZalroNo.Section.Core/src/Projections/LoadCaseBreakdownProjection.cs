using System.Collections.Immutable;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Mapping of the ČSN design-check hand-off's breakdown rows. The orchestrator hands over
/// leaf single-case ratios (<see cref="LoadCaseUtilization.UtilizationRatio"/>); this groups the
/// governing envelope's children by their <see cref="LoadCaseState.ParentEnvelopeId"/> under the
/// envelope name, pre-picks each group's worst child envelope-locally by its
/// <see cref="LoadCaseUtilization.UtilizationRatio"/>, includes standalone single cases
/// flat, and lets only the true case-level ranking winner carry <c>IsGoverning</c> — its
/// <c>UtilizationRatio</c> taken verbatim from the winner's immutable <see cref="RowUtilization"/>.
/// </summary>
internal static class LoadCaseBreakdownProjection
{
    /// <summary>
    /// Unbounded becomes positive infinity, so it outranks every measured ratio in MaxBy and always
    /// passes the final filter. Any other subtype throws.
    /// </summary>
    public static double CaseRatio(RowUtilization utilization) => utilization switch
    {
        RowUtilization.Measured m => m.Ratio,
        RowUtilization.Unbounded => double.PositiveInfinity,
        _ => throw new ArgumentOutOfRangeException(nameof(utilization))
    };

    /// <summary>
    /// Rows come out in order of first appearance. GroupBy keeps source order, so a group sits
    /// where its first child was listed.
    /// </summary>
    public static ImmutableList<LoadCaseUtilization> Compute(
        IReadOnlyList<LoadCombinationState> loadCases,
        Guid governingLoadCaseId,
        RowUtilization governingUtilization,
        IReadOnlyDictionary<Guid, double> rankingUtilByCase,
        IReadOnlyDictionary<Guid, string> envelopeNames)
    {
        // Every specified case's ratio; only the true ranking winner carries the
        // uncompressed verdict ratio and IsGoverning.
        var leaves = new List<LoadCaseUtilization>();
        foreach (var lc in loadCases)
        {
            var isGoverning = lc.Id == governingLoadCaseId;
            // A case missing from the ranking map gets 0. Unless it governs, the final filter then
            // drops it.
            var ratio = isGoverning ? CaseRatio(governingUtilization) : (rankingUtilByCase.GetValueOrDefault(lc.Id, 0d));
            leaves.Add(new LoadCaseUtilization(lc.Name, lc.Id, ratio, isGoverning, lc.Id));
        }

        // Group the leaves by the governing parent; standalone singles (no parent) stay
        // flat; each parented group pre-picks its worst child by utilization ratio.
        var lcLookup = loadCases.ToDictionary(lc => lc.Id);
        var rows = new List<LoadCaseUtilization>();
        // The key is the parent envelope id, or null for standalone cases. Duplicate case ids
        // already throw when the lookup is built.
        foreach (var group in leaves.GroupBy(u => !lcLookup.TryGetValue(u.LoadCaseId, out var lc) ? null : lc.ParentEnvelopeId))
        {
            if (group.Key is null)
                rows.AddRange(group);
            else
            {
                // On tied ratios, MaxBy keeps the first child in source order.
                var worst = group.MaxBy(u => u.UtilizationRatio);
                var isParentGoverning = group.Any(u => u.IsGoverning);
                // If no name is registered for the envelope, the row takes its worst child's name.
                var name = envelopeNames.TryGetValue(group.Key.Value, out var envelopeName) ? envelopeName : worst.LoadCaseName;
                // A node carries the uncompressed verdict ratio only when the group holds
                // the governing case; otherwise it carries its worst child's ratio.
                var node = isParentGoverning ? group.Single(u => u.IsGoverning) : worst;
                // The row's id is the envelope id. The last argument keeps the governing child's
                // id, or the worst child's id otherwise.
                rows.Add(new LoadCaseUtilization(
                    name,
                    group.Key.Value,
                    isParentGoverning ? CaseRatio(governingUtilization) : worst.UtilizationRatio,
                    isParentGoverning,
                    node.LoadCaseId));
            }
        }

        // Rows at 0, below 0 or NaN are dropped. The governing row stays even at 0.
        return rows.Where(u => u.IsGoverning || u.UtilizationRatio > 0).ToArray().ToImmutableList();
    }
}
