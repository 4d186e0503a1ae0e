using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.Core.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>
/// What the running screen reads off the run's output pipeline: whether the run has started, two counters and the
/// banked leaderboard rows.
/// </summary>
/// <param name="BeforeFirstRun"><c>true</c> until the current run has run at least once.</param>
/// <param name="FeasibleSoFar">Count of accepted proposals so far.</param>
/// <param name="TriedSoFar">Count of proposals the solver actually solved so far.</param>
/// <param name="BestSoFar">The banked leaderboard.</param>
internal readonly record struct RunStateOutputs(
    ObservableAsPropertyHelper<bool> BeforeFirstRun,
    ObservableAsPropertyHelper<int> FeasibleSoFar,
    ObservableAsPropertyHelper<int> TriedSoFar,
    ProjectedRowsBinder<DesignProposalRow, DesignProposalRowViewModel> BestSoFar);
