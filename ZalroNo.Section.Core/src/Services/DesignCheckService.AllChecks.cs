/*
 * Runs every design check for a snapshot and builds the popup steps for a serviceability stress
 * reading at loading. CalculateAllChecks builds a basis first, then checks each row, then derives
 * insights from the results, with each stage timed by the profiler. AtLoadingSteps yields inputs
 * first, then equilibrium and stress derivations, then the factor.
 */
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services.Insights;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.Profiling;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Insights;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.UI.Models;
using LimitState = ZalroNo.Section.DomainObjects.LoadCases.LimitState;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Services;

public partial class DesignCheckService : IDesignCheckService, IStrutAngleProposer
{
    private static IEnumerable<CalculationStep> AtLoadingSteps(
        SlsConcreteStressResult rich, StressReading.Walked atLoading, StepExpr factor,
        IReadOnlyList<Expr> walkedBefore)
    {
        // Inputs already shown by the result's own walked reading are keyed by symbol and result
        // so they are not listed twice; if the reading is not walked, nothing is filtered.
        var listed = rich.Reading is StressReading.Walked walked
            ? walked.SectionInputs.OfType<Var>().Select(v => (v.ToSymbol(), v.Result)).ToHashSet()
            : new HashSet<(string, string)>();
        foreach (var step in PopupBuilder.InputSteps(
                     atLoading.SectionInputs.Where(input => input is not Var v ||
                                                            !listed.Contains((v.ToSymbol(), v.Result))).ToList(),
                     SlsStressWalkCopy.AtLoading(atLoading.SectionHeading)))
            yield return step;
        var before = atLoading.Equilibrium.Append(atLoading.Stress).ToList();
        // Empty descriptions are passed through unchanged rather than given the at-loading
        // wording.
        foreach (var step in PopupBuilder.DerivationStepsBeyond(before, walkedBefore))
            yield return step.Description.Length > 0
                ? step with { Description = SlsStressWalkCopy.AtLoading(step.Description) }
                : step;
        // Both walkedBefore and before count as already walked here, so the factor group repeats
        // none of the equilibrium or stress expressions.
        foreach (var step in PopupBuilder.DerivationStepsBeyond([factor], [.. walkedBefore, .. before]))
            yield return step;
    }

    public async Task<DesignCheckRun> CalculateAllChecks(DesignCheckSnapshot inputs, CancellationToken ct)
    {
        using var timing = PerformanceLogger.Time("DesignCheckService.CalculateAllChecks", null);
        DesignCheckBasis basis;
        using (_profiler.Stage(DesignCheckStage.Basis))
            basis = DesignCheckBasis.From(inputs, ConventionLetters);
        // Rows are checked against the finished basis, and the insights stage needs both the
        // results and the rich output.
        var (results, rich) = await CheckEveryRowAsync(basis, ct);
        ImmutableList<DesignInsight> insights;
        using (_profiler.Stage(DesignCheckStage.Insights))
            insights = BuildInsights(basis, results, rich);
        return new DesignCheckRun(basis, [.. results], rich, insights)
        {
            Capacity = basis.LoadCases.IsEmpty ? ReportCapacity(basis) : null
        };
    }
}
