using Microsoft.Reactive.Testing;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Telemetry;
using ZalroNo.Update;

namespace ZalroNo.Section.Core.ViewModels.Tests;

/// <summary>
/// The section core composed as ZalroNo.Section.WPF's App composes it (<c>AddSectionCoreServices</c> with the shell's edit
/// gate, the toast and telemetry services, the file and dialog hosts), with every per-user file kept in a
/// folder of its own. UI and background work queue on one virtual clock that <see cref="Settle"/> runs, as
/// the dispatcher would once the handler that queued it returns.
/// </summary>
internal sealed class Pages : IDisposable
{
    public ServiceProvider Services { get; }
    public StateStore Store => Services.GetRequiredService<StateStore>();
    public IScreen Screen { get; } = new Host();
    public PickedFile Files { get; } = new();
    public string Folder { get; } = Directory.CreateTempSubdirectory("vm-tests").FullName;
    public TestScheduler Clock { get; } = new();
    /// <summary>The shell's edit gate, which both the section and the precast element window edit through.</summary>
    public EditGate Gate { get; }

    public Pages(IEditPermission? permission = null)
    {
        RxApp.MainThreadScheduler = Clock;
        RxApp.TaskpoolScheduler = Clock;
        // The per-user stores (grade library, strand patterns, settings) live under the user's folders.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Folder, "data")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Folder, "config")).FullName);
        var services = new ServiceCollection();
        Gate = new EditGate(permission ?? new EditsAlwaysAllowed());
        services.AddSectionCoreServices(_ => Gate);
        services.AddSingleton<ITelemetryService, NullTelemetryService>();
        services.AddSingleton<IToastService, ToastService>();
        services.AddSingleton<IFileDialogService>(Files);
        services.AddSingleton<IDialogHostService, NoDialogs>();
        Services = services.BuildServiceProvider();
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>The Forces page as ZalroNo.Section.WPF's page factory builds it, with this clock as its scheduler.</summary>
    public ForcesViewModel Forces() => new(Screen, Store, Clock, Get<ICoordinateConventionSource>(),
        Get<IAppSettingsService>(), Get<IDesignCodeEditService>(), Get<ICombinationProvider>());

    /// <summary>Runs the queued work and every throttle and delay of the next minute.</summary>
    public void Settle() => Clock.AdvanceBy(TimeSpan.FromMinutes(1).Ticks);

    /// <summary>Settles until <paramref name="done"/> holds, giving the analysis threads five minutes at most.</summary>
    public void Until(Func<bool> done)
    {
        var deadline = DateTime.UtcNow.AddMinutes(5);
        for (Settle(); !done(); Settle())
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("The pages did not settle.");
            Thread.Sleep(20);
        }
    }

    /// <summary>Runs a command, then the work it queued.</summary>
    public void Run<TIn, TOut>(ReactiveCommand<TIn, TOut> command, TIn input)
    {
        command.Execute(input).Subscribe();
        Settle();
    }

    public void Dispose()
    {
        Services.Dispose();
        Directory.Delete(Folder, true);
    }

    private sealed class Host : IScreen
    {
        public RoutingState Router { get; } = new();
    }

    /// <summary>The file dialogs answer with the path the test names.</summary>
    internal sealed class PickedFile : IFileDialogService
    {
        public string? Path { get; set; }
        public string? ShowOpenDialog(string filter, string windowTitle = "Open") => Path;
        public string? ShowSaveDialog(string filter, string windowTitle = "Save As", string? initialFileName = null, string? initialDirectory = null) => Path;
    }

    /// <summary>No dialog host is on screen: every dialog reports it was not shown.</summary>
    private sealed class NoDialogs : IDialogHostService
    {
        public Task ShowAboutAsync() => Task.CompletedTask;
        public Task ShowLicenseAsync() => Task.CompletedTask;
        public Task ShowTrialEndedAsync() => Task.CompletedTask;
        public Task ShowTrialStartedAsync(string opening, string afterTheTrial) => Task.CompletedTask;
        public Task ShowWhatsNewAsync(bool markAsSeen = true) => Task.CompletedTask;
        public Task ShowReleaseNotesOfAsync(string version) => Task.CompletedTask;
        public Task ShowFeedbackAsync(string stateJson, string attachmentFileName, FeedbackPrefill prefill) => Task.CompletedTask;
        public Task ShowForceUpdateAsync(VersionPolicyEvaluation evaluation) => Task.CompletedTask;
        public Task<AutosaveRecoveryAnswer> ShowAutosaveRecoveryAsync(string fileName, string timeAgo) => Task.FromResult(AutosaveRecoveryAnswer.NotShown);
        public Task<CoverFixConsent> ShowCoverFixConsentAsync(CoverFixConsentRequest request) => Task.FromResult(CoverFixConsent.NotShown);
    }
}
