namespace ZalroNo.Section.Core.Projections;

using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.Analysis;
using ZalroNo.Desktop.Reactive;
/// <summary>
/// Classifies the analysis summary from three facts the workspace already holds, in
/// priority order:
///   1. a calculation in flight wins,
///   2. else a section that cannot be built,
///   3. else reinforcement present AND no unverified rows → UpToDate,
///   4. else reinforcement present → ChecksNotComputed,
///   5. else → NothingToAnalyse.
/// No string matching on a free-text reason, so this classification cannot silently
/// drift.
/// </summary>
public static class AnalysisStatusProjection
{
    /// <summary>
    /// The rows with no result. Covers both kinds: a geometry change inside a result's
    /// half-plane invalidates that half's check while the unflagged half keeps its
    /// result, and an appended case computes only itself.
    /// </summary>
    public static IReadOnlyList<UnverifiedRow> Uncomputed(
        IEnumerable<DesignCheckRowViewModel> rows) =>
        DesignRunVerificationProjection.Unverified(rows);

    /// <summary>
    /// Calculating is tested first, so a calculation in flight hides even a section error. The
    /// uncomputed rows are consulted only once reinforcement exists, so stale rows on a section
    /// without reinforcement still read NothingToAnalyse.
    /// </summary>
    public static AnalysisStatus Of(
        bool calculating,
        ApplicationState state,
        Desktop.Reactive.Computed<ZalroNo.Section.Analysis.ConcreteSection> section,
        IReadOnlyList<UnverifiedRow> uncomputedChecks) =>
        calculating ? AnalysisStatus.Calculating
        : section.Error is not null ? AnalysisStatus.SectionCannotBeBuilt
        : !state.HasCapacityReinforcement() ? AnalysisStatus.NothingToAnalyse
        : uncomputedChecks.Count > 0 ? AnalysisStatus.ChecksNotComputed
        : AnalysisStatus.UpToDate;
}
