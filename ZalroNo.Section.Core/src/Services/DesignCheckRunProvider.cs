using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.LoadCases;
using DynamicData;
using ReactiveUI;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Holds the latest design-check verdicts for the host project.
/// </summary>
public sealed class DesignCheckRunProvider : IDesignCheckRunProvider, IDisposable
{
    // The entry is born with no results at all: there is nothing to show until the first run lands.
    private readonly BehaviorSubject<Computed<DesignCheckRun>> _results = new(Computed<DesignCheckRun>.Empty);
    private readonly CompositeDisposable _disposables = [];

    /// <summary>
    /// The pipeline is subscribed on construction, so results start arriving without any further
    /// call. A run is made from the store's state with the section, its interaction surface and its
    /// SLS stresses, each taken from its provider; the provider keeps the surface in demand.
    /// </summary>
    public DesignCheckRunProvider(
        IDesignCheckService designCheckService,
        StateStore stateStore,
        IConcreteSectionProvider sectionProvider,
        IInteractionSurfaceProvider surfaceProvider,
        IStressResultsProvider stressResultsProvider,
        IAppSettingsService appSettings)
    {
        // Made once per provider and captured by the readiness check, so each load-case change
        // reuses the same instance rather than a fresh one.
        var generated = new CombinationProjection.ExpansionMemo();

        // The run itself carries no deactivated checks and no last read results: activation is
        // re-applied below without a new run.
        var runState = stateStore.State
            .Select(static s => s with
            {
                DesignCheckSettings = s.DesignCheckSettings with
                {
                    DeactivatedChecks = System.Collections.Immutable.ImmutableSortedSet<DesignCheckType>.Empty
                },
                LastReadResults = null
            })
            .DistinctUntilChanged()
            .Select(Computed<ApplicationState>.Success);

        // The checks read the interaction surface, so it is kept computing while this provider lives.
        _disposables.Add(surfaceProvider.RequestDemand(nameof(DesignCheckRunProvider)));

        var runObservable = ComputePipeline.FromComputed<ApplicationState, ConcreteSection, Interaction3DSurface, SlsStressResults, DesignCheckRun>(
            runState,
            sectionProvider.Section,
            surfaceProvider.Surface,
            stressResultsProvider.StressResults,
            TimeSpan.Zero,
            async (state, section, surface, stress, ct) =>
            {
                // A run is only worth doing once an ultimate combination has results, or with no
                // combination at all (the capacity readout's run), and the section and its surface exist.
                var set = CombinationSetInputs.From(state);
                var cases = set.GetAllLoadCombinationsWithResults(generated.CasesFor(set.Generated));
                if (section is null || surface is null
                    || (cases.Any() && !cases.Any(static lc => lc.LimitState == LimitState.ULS)))
                {
                    return null!;
                }

                var sls = stress ?? SlsStressResults.Empty;
                return await designCheckService.CalculateAllChecksAsync(
                    new DesignCheckSnapshot(
                        state,
                        section,
                        surface,
                        sls.Evaluated,
                        sectionProvider.CurrentPrestress.Ghost,
                        sls.Outcomes)
                    {
                        StrandDetailing = appSettings.StrandDetailing
                    },
                    ct);
            });

        // Re-applying the activation is pure arithmetic over the last run and the current selection,
        // so it is tied to the deactivation set and the run alone and never rebuilds the upstream chain.
        var activation = stateStore.State
            .Select(static s => s.DesignCheckSettings.DeactivatedChecks)
            .DistinctUntilChanged();

        // CombineLatest emits nothing until both the run and the deactivation set have produced a
        // value, then re-emits when either changes, so toggling a check refilters the last run
        // without recomputing it.
        _disposables.Add(runObservable
            .CombineLatest(activation, (computed, deact) =>
            {
                // Only a success carrying a run is refiltered; any other outcome goes through as
                // it is.
                if (computed.Outcome is Outcome<DesignCheckRun>.Success { Value: { } run })
                {
                    // The rest of the entry is kept; only the outcome is swapped.
                    return computed with
                    {
                        Outcome = new Outcome<DesignCheckRun>.Success(designCheckService.ReapplyActivation(run, deact))
                    };
                }

                return computed;
            })
            // Runs complete on the thread pool, so the verdicts are marshalled to the UI thread.
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_results.OnNext));
    }

    /// <inheritdoc />
    public IObservable<Computed<DesignCheckRun>> Results => _results.AsObservable();

    /// <inheritdoc />
    public Computed<DesignCheckRun> Current => _results.Value;

    /// <summary>
    /// Only the subscription is released; _results is never completed here, so Current keeps
    /// returning the last entry afterwards.
    /// </summary>
    public void Dispose() => _disposables.Dispose();
}
