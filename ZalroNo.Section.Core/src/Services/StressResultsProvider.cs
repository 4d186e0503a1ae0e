using ZalroNo.Section.Core.State;
using System.Reactive.Concurrency;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Splat;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Computes SLS stresses from <see cref="ConcreteSection"/> and exposes
/// <see cref="SlsStressResults"/> as an observable for UI widgets to subscribe to.
/// Recalculates on <see cref="StressResultsInputs"/> changes.
/// </summary>
public class StressResultsProvider : IStressResultsProvider, IDisposable
{
    /// <summary>
    /// Seeded with None so a new subscriber gets a value at once and CurrentResults always has one
    /// to return.
    /// </summary>
    private readonly BehaviorSubject<Computed<SlsStressResults>> _results
        = new(Computed<SlsStressResults>.Empty);

    private readonly CompositeDisposable _disposables = [];

    /// <summary>
    /// Stresses the service section under the state's SLS cases, again whenever the section or the
    /// stress inputs change.
    /// </summary>
    public StressResultsProvider(IConcreteSectionProvider sectionProvider, StateStore stateStore, IScheduler? scheduler = null)
    {
        var inputs = stateStore.State
            .Select(StressResultsInputs.From)
            .DistinctUntilChanged()
            .Select(Computed<StressResultsInputs>.Success);

        _disposables.Add(ComputePipeline.FromComputed<ConcreteSection, StressResultsInputs, SlsStressResults>(
                sectionProvider.Section,
                inputs,
                TimeSpan.Zero,
                (section, stressInputs, ct) => CalculateForCasesAsync(section, stressInputs?.GetScopedLoadCases()!, ct),
                scheduler ?? DefaultScheduler.Instance).Subscribe(_results));
    }

    public IObservable<Computed<SlsStressResults>> StressResults => _results.AsObservable();

    public Computed<SlsStressResults> CurrentResults => _results.Value;

    // The heavy grunt-work. Hand in a section and load cases, get stresses back.
    // No threading or subscription concerns - that's the caller's problem.
    private async Task<SlsStressResults> CalculateStressesAsync(
            ConcreteSection section,
            ImmutableList<SlsStressCase> loadCases,
            CancellationToken ct)
    {
        if (section is null)
            return SlsStressResults.Empty;

        // Only SLS cases are stressed. If none remain, Empty is returned without starting a
        // background task.
        var slsLoadCases = loadCases.Where(c => c.LimitState.IsSls()).ToList();
        if (slsLoadCases.Count == 0)
            return SlsStressResults.Empty;

        try
        {
            PerformanceLogger.LogInfo($"StressResults: computing for {slsLoadCases.Count} SLS load cases");

            // Runs on the thread pool. ct goes both to Task.Run and to the calculator, so the run
            // can stop before it starts or while it works.
            return await Task.Run(() =>
            {
                using var _ = PerformanceLogger.Time("StressResults.Calculate", $"count={slsLoadCases.Count}");
                return SlsStressCalculator.Calculate(section, slsLoadCases, ct);
            }, ct);
        }
        catch (OperationCanceledException)
        {
            // Cancellation yields Empty rather than an exception, so callers see a cancelled run
            // the same as one with no SLS cases. Other exceptions still propagate.
            return SlsStressResults.Empty;
        }
    }

    public void Dispose() => _disposables.Dispose();

    private async Task<SlsStressResults> CalculateForCasesAsync(
            ConcreteSection section,
            ImmutableList<SlsStressCase> cases,
            CancellationToken ct)
        => await CalculateStressesAsync(section, cases ?? ImmutableList<SlsStressCase>.Empty, ct);
}
