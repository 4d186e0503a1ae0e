using System;
using System.Diagnostics;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using ZalroNo.Licensing.Channel;
using ZalroNo.Persistence;
using ZalroNo.Desktop;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Licensing;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Section.WPF.Telemetry;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.Section.WPF.ViewModels;
using ZalroNo.Section.WPF.ViewModels.Geometry;
using ZalroNo.Section.WPF.Views;
using ZalroNo.Section.WPF.Views.Design;
using ZalroNo.Section.WPF.Views.Geometry;
using ZalroNo.Section.WPF.Views.LoadCases;
using ZalroNo.Section.WPF.Views.Materials;
using ZalroNo.Section.WPF.Views.Prestress;
using ZalroNo.Section.WPF.Views.Reinforcement;
using ZalroNo.Section.WPF.Views.Results;
using ZalroNo.Section.WPF.Windows;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CrashReporting;
using ZalroNo.Section.Core.Services.Telemetry;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.SelfCheck;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.Core.ViewModels.Design;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.Core.ViewModels.Prestress;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Telemetry;
using ZalroNo.UI.Behaviors;
using ZalroNo.UI.Charts.Theming;
using ZalroNo.UI.Theming;
using ZalroNo.Update;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ReactiveMarbles.Extensions.Hosting.ReactiveUI;
using ReactiveMarbles.Extensions.Hosting.Wpf;
using ReactiveUI;
using Serilog;
using Velopack;
using Splat;
using UpdateOptions = ZalroNo.Update.UpdateOptions;

namespace ZalroNo.Section.WPF;

/// <summary>
/// The program's services as App registers them, apart from the window services and the views,
/// which need WPF to stand.
/// </summary>
internal static class AppServices
{
    /// <summary>Configuration key of the version policy's address; unset, the vendor's.</summary>
    internal const string VersionPolicyUrlKey = "Update:VersionPolicyUrl";

    internal static IServiceCollection AddSectionAppServices(this IServiceCollection services, bool smoke)
    {
        _ = services.AddSectionCoreServices(sp => sp.GetRequiredService<EditGate>());

        _ = services.AddSingleton(sp => new DesignCheckService(
            sp.GetRequiredService<ISectionAnalysisService>(),
            sp.GetRequiredService<ICoordinateConventionSource>())
        {
            // The fire rows are computed with the other checks, in the design-check run
            // that the run provider makes off the UI thread.
            ComputesFireRows = true,
        });
        // The settings file is read here, before any view or view model is built:
        // its arguments (private analysis illustrations, text scale, proportion
        // draft step) are constructor parameters and cannot be applied after the
        // fact.
        _ = services.AddSingleton<SettingsPersistenceService>();
        // The dark-theme test is passed as a function rather than as a value, so it is
        // evaluated whenever ChartThemeService calls it, not once at registration.
        _ = services.AddSingleton<ISectionChartTheme>(_ =>
            new SectionChartTheme(new ChartThemeService(() => ApplicationThemeManager.GetAppTheme() == ApplicationTheme.Dark)));

        // Source of truth for all charts — resolves to the same themed instance
        // as ISectionChartTheme. Pass IChartThemeService not concrete.
        _ = services.AddSingleton<IChartThemeService>(sp => sp.GetRequiredService<ISectionChartTheme>());

        _ = services.AddSingleton<IFileDialogService, FileDialogService>();
        _ = services.AddSingleton<IDocumentOpener, ShellDocumentOpener>();
        _ = services.AddSingleton(sp => new ReleaseNotesService(
            SectionReleaseNotes.From(sp.GetRequiredService<IConfiguration>()),
            sp.GetRequiredService<ILastSeenVersionProvider>()));
        _ = services.AddSingleton(sp => new StagedUpdateNotesCache(
            sp.GetRequiredService<UpdateService>(), sp.GetRequiredService<ReleaseNotesService>()));
        // Main window lookup is deferred to each call. It yields null while the current
        // main window is not a MainWindow.
        _ = services.AddSingleton<IErrorDialogService>(_ =>
            new Services.ErrorDialogService(() => (Application.Current.MainWindow as MainWindow)?.RootDialogHost));

        // IDialogHostService — resolved optional via GetService<IDialogHostService>().
        _ = services.AddSingleton<IDialogHostService>(sp =>
            new DialogHostService(() => (Application.Current.MainWindow as MainWindow)?.RootDialogHost,
                sp.GetRequiredService<ReleaseNotesService>(), sp.GetRequiredService<IApplicationLifecycleService>(),
                sp.GetRequiredService<LicenseDialogViewModel>, sp.GetRequiredService<LicenseRequestViewModel>,
                sp.GetRequiredService<UpdateService>(), sp.GetRequiredService<UpdateOptions>(),
                sp.GetRequiredService<IConfiguration>()[FeedbackForm.EndpointKey]));

        // Crash reporting.
        _ = services.AddSingleton<ICrashLogService>(_ => new CrashLogService(
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ZalroNo", "Section", "Logs")));
        _ = services.AddSingleton(_ =>
            new CrashRecordStore(CrashRecordStore.DefaultDirectory));

        _ = services.AddSingleton(_ => new ResumeAfterRestartStore(
            ResumeAfterRestartStore.DefaultDirectory, TimeProvider.System));

        // The assistant pane. The chat signs in with the key kept in the settings, and again
        // whenever the settings bring another key (the settings file is read after the host is built).
        _ = services.AddSingleton<ZalroNo.Section.Core.AI.Tools.SectionToolFunctions>();
        _ = services.AddSingleton<ZalroNo.Section.Core.AI.IChatService>(sp =>
        {
            var chat = new GeminiChatService(sp.GetRequiredService<ZalroNo.Section.Core.AI.Tools.SectionToolFunctions>());
            var settings = sp.GetRequiredService<IAppSettingsService>();
            _ = settings.Changed.Select(_ => settings.GeminiApiKey).StartWith(settings.GeminiApiKey)
                .DistinctUntilChanged().Subscribe(key => chat.Configure(key ?? ""));
            return chat;
        });
        _ = services.AddSingleton<ZalroNo.Section.Core.ViewModels.AI.ChatViewModel>();

        _ = services.AddSingleton(sp => new CrashReporter(
            sp.GetRequiredService<CrashRecordStore>(),
            sp.GetRequiredService<ITelemetryService>(),
            sp.GetRequiredService<ICrashLogService>(),
            sp.GetRequiredService<IErrorDialogService>(),
            VersionHelper.GetCurrentVersion(),
            // A faulted property is a contained failure per case, not a process crash;
            // MainWindowViewModel surfaces those itself. Swallow the escape here so a
            // re-attempt of the same case does not prompt a crash-loop notice each time.
            shouldSuppressDialog: ex => ex is AnalysisError));

        // Connection string. The value lives in the
        // Windows-private appsettings.Production.json, baked in by the
        // build. Dev: appsettings.Development.json. Without one, or under
        // --smoke, telemetry is a no-op.
        var appInsightsConnectionString = AppInsightsConfig.GetConnectionString();

        // App's _smoke must already be set when its lambda calls this, which is during Build().
        // Assigning it after the host is built would let a smoke run send
        // real telemetry.
        if (smoke || string.IsNullOrWhiteSpace(appInsightsConnectionString))
            _ = services.AddSingleton<ITelemetryService, NullTelemetryService>();
        else
            _ = services.AddSingleton<ITelemetryService>(_ => new TelemetryService(
                appInsightsConnectionString,
                VersionHelper.GetCurrentVersion()));

        // The build knows where its own auto-updates live: the update feed's container root.
        _ = services.AddSingleton(new UpdateOptions
        {
            UpdateUrl = "https://updates.example/section",
        });

        // License-selected channel. The source lives in this project because
        // field tag 628 (beta) belongs to the vendor, not to the updater.
        _ = services.AddSingleton(sp => ChannelPick.SourceFor(sp.GetRequiredService<PickedChannel>()));
        // Singletons are matched by type when first resolved, so
        // IApplicationLifecycleService may be registered after this line.
        _ = services.AddSingleton(sp => new UpdateService(
            sp.GetRequiredService<UpdateOptions>(),
            sp.GetRequiredService<UpdateChannelSource>(),
            sp.GetRequiredService<IApplicationLifecycleService>(),
            sp.GetRequiredService<ITelemetryService>(),
            sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<UpdateService>>()));
        _ = services.AddSingleton(sp => new VersionPolicyService(
            new VersionPolicyOptions
            {
                PolicyUrl   = sp.GetRequiredService<IConfiguration>()[VersionPolicyUrlKey]
                              ?? "https://updates.example/section/version-policy.json",
                ProductName = "Section",
            },
            sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<VersionPolicyService>>(),
            VersionHelper.GetCurrentVersion()));
        // The shell view model is resolved only when a restart is asked for.
        _ = services.AddSingleton<IApplicationLifecycleService>(sp => new WpfApplicationLifecycleService(() => sp.GetRequiredService<MainWindowViewModel>()));
        _ = services.AddSingleton<IToastService, ToastService>();
        _ = services.AddSingleton<ILastSeenVersionProvider, WpfLastSeenVersionProvider>();
        // Both the window and the view model factory are looked up only when called, so
        // building this service does not build MainWindowViewModel.
        _ = services.AddSingleton<IPopoutWindowService>(sp => new PopoutWindowService(
            () => Application.Current.MainWindow,
            () => sp.GetRequiredService<MainWindowViewModel>().RightPanelViewModelFactory));

        _ = services.AddSingleton<IFocusedEdit>(_ => new FocusedEdit(() => Application.Current));

        // The licence services are registered before the main window's view model,
        // which depends on them.
        _ = services.AddLicensing(LicensingServices.Section);
        _ = services.AddPageViewModelFactories();

        _ = services.AddSingleton<MainWindowViewModel>();

        return services;
    }
}
