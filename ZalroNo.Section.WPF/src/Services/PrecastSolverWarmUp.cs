using System.Collections.Immutable;

using ZalroNo.Persistence;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Member;
using ZalroNo.Section.WPF.Licensing;
using ZalroNo.Telemetry;
using ZalroNo.Desktop.Notifications;

using Microsoft.Extensions.DependencyInjection;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Solves a representative project once in the background and throws the result away,
/// so that the first solve the engineer asks for does not pay the start-up cost.
///
/// Disposable so that closing the application cancels the run.
/// </summary>
public sealed class PrecastSolverWarmUp : IDisposable
{
    private readonly IPrecastMemberRunner _runner;
    private readonly PreviewFeatureAccess _previews;
    private readonly ITelemetryService _telemetry;
    private readonly Func<PrecastProject> _representative;
    private readonly Func<StrandPatternServices> _strandPatterns;
    private readonly ConcreteGradeCatalog _grades;
    private readonly CancellationTokenSource _exit = new();
    /// <summary>
    /// Continuations run asynchronously, so code awaiting Finished never runs on the warm-up thread
    /// inside TrySetResult.
    /// </summary>
    private readonly TaskCompletionSource _finished =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Becomes 1 on the first start that passes the preview check and is never reset, so at most
    /// one warm-up thread is ever created.
    /// </summary>
    private int _started;

    public PrecastSolverWarmUp(
        IPrecastMemberRunner runner,
        PreviewFeatureAccess previews,
        ITelemetryService telemetry,
        Func<PrecastProject> representative,
        Func<StrandPatternServices> strandPatterns,
        ConcreteGradeCatalog grades)
    {
        ArgumentNullException.ThrowIfNull(runner);
        ArgumentNullException.ThrowIfNull(previews);
        ArgumentNullException.ThrowIfNull(telemetry);
        ArgumentNullException.ThrowIfNull(representative);
        ArgumentNullException.ThrowIfNull(strandPatterns);
        ArgumentNullException.ThrowIfNull(grades);
        _strandPatterns = strandPatterns;
        _grades = grades;

        _runner = runner;
        _previews = previews;
        _telemetry = telemetry;
        _representative = representative;
    }

    /// <summary>
    /// The strand pattern services are resolved lazily, on the warm-up thread, and only when a
    /// project is actually solved.
    /// </summary>
    public static PrecastSolverWarmUp Over(
        IServiceProvider services,
        Func<PrecastProject> representative) => new(
            new SectionPrecastMemberRunner(),
            services.GetRequiredService<PreviewFeatureAccess>(),
            services.GetRequiredService<ITelemetryService>(),
            representative,
            () => new StrandPatternServices(
                services.GetRequiredService<StrandPatternLibraryService>(),
                services.GetRequiredService<IFileDialogService>(),
                services.GetRequiredService<IToastService>(),
                services.GetRequiredService<StrandPatternUsageService>()),
            services.GetRequiredService<ConcreteGradeCatalog>());

    public Task Finished => _finished.Task;

    public void StartWhenIdle()
    {
        // With the preview off this returns before marking a start, so a later call can still
        // start once it is on; Finished stays incomplete until a run happens.
        if (!_previews.Current.PrecastElement)
        {
            return;
        }

        if (Interlocked.Exchange(ref _started, 1) != 0)
        {
            return; // one rehearsal is enough
        }

        // A background thread at below-normal priority, so that it takes time away from
        // nothing that wanted to be quick; nothing is marshalled back.
        new Thread(SolveOnceAndDiscard)
        {
            // A background thread does not keep the process alive when the application exits.
            IsBackground = true,
            Priority = ThreadPriority.BelowNormal,
            Name = "Precast solver warm-up",
        }.Start();
    }

    private void SolveOnceAndDiscard()
    {
        // Cancellation is swallowed only when it came from Dispose; any other exception, including
        // cancellation raised elsewhere, goes to telemetry.
        try
        {
            var project = _representative();
            // The representative may be null, in which case nothing is solved but Finished still
            // completes.
            if (project is not null)
            {
                Rehearse(_runner, project, _strandPatterns(), _grades, _exit.Token);
            }
        }
        catch (OperationCanceledException) when (_exit.IsCancellationRequested)
        {
            // Closing the application.
        }
        catch (Exception failure)
        {
            _telemetry.TrackException(failure);
        }
        finally
        {
            // Finished completes whether the solve ran, was skipped, was cancelled or failed.
            _finished.TrySetResult();
        }
    }

    /// <summary>
    /// Runs the solve. Separated from the thread so that it can be run without one.
    /// </summary>
    public static void Rehearse(
        IPrecastMemberRunner runner,
        PrecastProject project,
        StrandPatternServices strandPatterns,
        ConcreteGradeCatalog grades,
        CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(runner);
        ArgumentNullException.ThrowIfNull(project);

        // Only the first member is rehearsed; an empty member list ends here.
        if (project.Members is not [var member, ..])
        {
            return; // no elements, nothing to rehearse
        }

        // Once, on the first member, against the project exactly as it stands.
        var solved = runner.Run(member, project.Basis, project.Basis.StrandDetailing, SectionsSolved.Ignored, token)
            as SectionMemberRun.Ran;
        // Any outcome other than a completed run makes the cast yield null and ends the rehearsal.
        if (solved is null)
        {
            return;
        }

        // The solve may return after cancellation was requested, so this check stops the view
        // model from being built during shutdown.
        token.ThrowIfCancellationRequested();

        // A throwaway store for the rehearsal only; it and the tab are disposed when the method
        // returns, the tab first.
        using var store = new PrecastProjectStore(
            project,
            new SessionOrigin.NewProject(),
            new EditGate(new EditsAlwaysAllowed()));

        using var tab = new MemberTabViewModel(
            member.Id,
            store,
            strandPatterns,
            grades)
        {
            IsSelected = true,
        };

        // The result the rehearsal found, so the solve is not performed twice on it.
        tab.Show(member, new MemberRunState.Ran(solved.Result), project.Basis);
    }

    /// <summary>
    /// Only signals cancellation and does not wait; Finished reports when the thread has stopped.
    /// </summary>
    public void Dispose() => _exit.Cancel();
}
