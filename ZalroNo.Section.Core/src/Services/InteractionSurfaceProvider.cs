/*
 * Publishes the interaction surface as an observable fed by a demand-gated compute over the ULS
 * section. Callers register interest through RequestDemand or RequestDemandWhile. Each section is
 * built on a worker thread through InteractionSurfaceBuilder. Cancellation is reported as a null
 * surface rather than an error.
 */
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Common;
using System;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;

namespace ZalroNo.Section.Core.Services;

public class InteractionSurfaceProvider : IInteractionSurfaceProvider
{
    private readonly DemandGatedCompute<Interaction3DSurface?> _core;

    public IObservable<Computed<Interaction3DSurface?>> Surface => _core.Output;
    public Computed<Interaction3DSurface?> CurrentSurface => _core.Current;

    public InteractionSurfaceProvider(IConcreteSectionProvider sectionProvider)
    {
        // A zero throttle hands every section update to the compute with no delay.
        _core = DemandGatedCompute.Create<ConcreteSection, Interaction3DSurface?>(
            "SurfaceProvider",
            sectionProvider.UlsSection,
            throttle: System.TimeSpan.Zero,
            computeAsync: (section, ct) => ComputeSurfaceAsync(section!, ct),
            log: PerformanceLogger.LogInfo);
    }

    public IDisposable RequestDemand(string reason) => _core.RequestDemand(reason);
    public IDisposable RequestDemandWhile(IObservable<bool> condition, string reason) => _core.RequestDemandWhile(condition, reason);

    private async Task<Interaction3DSurface?> ComputeSurfaceAsync(ConcreteSection section, CancellationToken ct)
    {
        if (section is null)
            return null;

        try
        {
            PerformanceLogger.LogInfo("InteractionSurfaceProvider: ComputeSurfaceAsync START");

            // Task.Run moves the CPU-heavy parallel build off the calling thread. Passing ct lets
            // cancellation apply both before the task starts and inside Build.
            var surface = await Task.Run(() =>
            {
                using (PerformanceLogger.Time("InteractionSurfaceProvider.BuildSurface"))
                {
                    return InteractionSurfaceBuilder.Build(section, ct);
                }
            }, ct);

            PerformanceLogger.LogInfo("InteractionSurfaceProvider: ComputeSurfaceAsync END");
            return surface;
        }
        catch (OperationCanceledException)
        {
            // Cancellation yields the same null result as a section without bonded reinforcement.
            return null;
        }
    }

    public void Dispose() => _core.Dispose();
}
