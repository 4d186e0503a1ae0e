/*
 * Keeps the latest section build, derived from the state store, and exposes it as streams and
 * snapshots. The constructor projects each state into build inputs, drops repeats, and feeds them
 * through a compute pipeline that runs CreateSectionAsync and pushes each result into one shared
 * subject. Every public property reads that subject and maps the build to the section, the
 * prestress artifacts, or a ULS variant. Dispose ends the pipeline subscription.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ZalroNo.Section.Core.State;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.Analysis;
using ZalroNo.Desktop.Reactive;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Provides reactive streams of concrete sections and prestress artifacts built from
/// <see cref="SectionBuildInputs"/>.
/// </summary>
public class ConcreteSectionProvider : IConcreteSectionProvider, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly BehaviorSubject<Computed<SectionBuildResult>> _build;
    private readonly CompositeDisposable _disposables = new();
    private readonly IScheduler _scheduler;
    private readonly ICoordinateConventionSource _conventionSource;

    /// <summary>
    /// Built on a BehaviorSubject, so a new subscriber gets the latest build at once.
    /// </summary>
    /// <summary>
    /// Builds the section from every distinct <see cref="SectionBuildInputs"/> the store's state yields;
    /// a newer input cancels the build in flight.
    /// </summary>
    public ConcreteSectionProvider(StateStore stateStore, ICoordinateConventionSource conventionSource, IScheduler? scheduler = null)
    {
        _stateStore = stateStore;
        _conventionSource = conventionSource;
        _scheduler = scheduler ?? DefaultScheduler.Instance;
        // Seeded with Empty, so the Current properties can read Value before the first build
        // completes.
        _build = new BehaviorSubject<Computed<SectionBuildResult>>(Computed<SectionBuildResult>.Empty);

        // The subscription goes into the composite, so Dispose is what stops rebuilding; equal
        // consecutive inputs never trigger a new build.
        _disposables.Add(ComputePipeline.From<SectionBuildInputs, SectionBuildResult>(
                stateStore.State.Select(SectionBuildInputs.From).DistinctUntilChanged(),
                TimeSpan.Zero,
                CreateSectionAsync,
                _scheduler).Subscribe(_build));
    }

    /// <summary>
    /// The b?. guards are needed because a cancelled build yields a null result.
    /// </summary>
    public IObservable<Computed<ConcreteSection>> Section
        => _build.Select(c => c.Map(b => b?.Section));

    public Computed<ConcreteSection> CurrentSection
        => _build.Value.Map(b => b?.Section);

    public IObservable<Computed<PrestressArtifacts>> Prestress
        => _build.Select(c => c.Map(b => b?.Artifacts));

    public Computed<PrestressArtifacts> CurrentPrestress
        => _build.Value.Map(b => b?.Artifacts);

    /// <summary>
    /// Falls back to the plain section when there are no artifacts or they carry no ULS section.
    /// </summary>
    public IObservable<Computed<ConcreteSection>> UlsSection
        => _build.Select(c => c.Map(b => b?.Artifacts?.UlsSection ?? b?.Section));

    /// <summary>ULS section with rebar capped at the yield-proxy stress.</summary>
    public IObservable<Computed<ConcreteSection>> CappedUlsSection
        => _build.Select(c => c.Map(b => b?.Artifacts?.CappedUlsSection ?? b?.Section));

    private async Task<SectionBuildResult> CreateSectionAsync(SectionBuildInputs inputs, System.Threading.CancellationToken ct)
    {
        try
        {
            PerformanceLogger.LogInfo("ConcreteSectionProvider: CreateSectionAsync START");
            // The build runs on the thread pool, and the token goes both to Task.Run and into the
            // factory so it can stop mid-build.
            var result = await Task.Run(() =>
            {
                using (PerformanceLogger.Time("ConcreteSectionProvider.CreateConcreteSection",
                    $"bars={inputs.Reinforcement.Bars.Count} strands={inputs.Prestressing.StrandCount}"))
                    return ConcreteSectionFactory.BuildResult(inputs, ct, _conventionSource.Current);
            }, ct);
            PerformanceLogger.LogInfo("ConcreteSectionProvider: CreateSectionAsync END");
            return result;
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns null rather than surfacing an error.
            return null;
        }
        catch (SectionConstructionException ex)
        {
            // Re-throw with clean message so UI shows root cause
            throw new SectionConstructionException(RootCauseMessage(ex));
        }
    }

    /// <summary>
    /// Walks to the innermost exception. For example, an outer exception wrapping an inner one
    /// whose message is "bar outside section" yields just that message.
    /// </summary>
    private static string RootCauseMessage(Exception ex)
    {
        var root = ex;
        while (root.InnerException != null) root = root.InnerException;
        return root.Message;
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }
}
