using System;
using System.Diagnostics;
using System.IO;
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

public partial class App : Application
{
    /// <summary>
    /// Everything held here is released in OnExit.
    /// </summary>
    private IHost?                          _host;
    private CrashReporter?                  _crashReporter;
    private ITelemetryService?              _telemetryService;
    private PopupTelemetryListener?         _popupTelemetryListener;
    private FeatureUsageTelemetryListener?  _featureUsageTelemetryListener;
    private LicenseStateTelemetry?          _licenseStateTelemetry;
    private IDisposable?                    _refusedEditCallouts;
    private StoppedAnsweringWatch?          _stoppedAnsweringWatch;
    /// <summary>
    /// Set once in the constructor and also read inside the ConfigureServices lambda.
    /// </summary>
    private readonly bool                   _smoke;

    /// <summary>The container the UI-test host hands <see cref="Services"/> when no WPF host is standing - a Release binary under test is exactly that.</summary>
    internal static IServiceProvider? TestServices { get; set; }

    /// <summary>
    /// The running App's host wins, then TestServices. Any access before the host is assigned, such
    /// as earlier in the constructor, throws.
    /// </summary>
    public static IServiceProvider Services =>
        (Current                          as App)?._host?.Services
        ?? TestServices
        ?? throw new InvalidOperationException("The DI container is not available - the application host has not been built.");

    /// <summary>
    /// These are set from the launch arguments in the constructor. Outside it they are read-only,
    /// and they stay null when no usable file was passed.
    /// </summary>
    public static string? StartupFilePath { get; private set; }
    public static string? StartupLibraryImportPath { get; private set; }
    public static string? StartupPrecastProjectPath { get; private set; }

    public App()
    {
        // The focus marks' class handlers go in before any control exists.
        Themes.Focus.FocusExpression.Initialize();

#if DEBUG
        // Agent mode: from here on standard output carries the agent protocol alone.
        var agentOutput = Environment.GetCommandLineArgs().Contains("--mcp") ? ZalroNo.Agent.AgentHost.TakeStandardOutput() : null;
#else
        // This check runs before the logger exists, so the refusal goes to stderr alone, and the
        // process ends with code 2.
        if (Environment.GetCommandLineArgs().Contains("--mcp"))
        {
            Console.Error.WriteLine("--mcp (agent mode) runs only in a Debug build of ZalroNo Section; this build is Release.");
            Environment.Exit(2);
        }
#endif

        // Log to %LocalAppData%\ZalroNo\Logs\.
        var logPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZalroNo", "Logs", "perf-.log");
        // Each day gets its own file, with the date inserted before the extension. Files roll
        // again at 5 MB. At most 5 files are kept, and none older than 14 days.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(logPath,
                rollingInterval: RollingInterval.Day,
                outputTemplate: "{Timestamp:HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}",
                retainedFileCountLimit: 5,
                fileSizeLimitBytes: 5 * 1024 * 1024,
                rollOnFileSizeLimit: true,
                retainedFileTimeLimit: TimeSpan.FromDays(14))
            .CreateLogger();

        // Velopack first thing, before any window or DI: a fresh install / uninstall / update
        // hands the process a hook here and the callback runs right then. Re-running it here in
        // external-lifecycle mode is harmless and wires its logger into our file.
        VelopackApp.Build()
            .SetLogger(new VelopackSerilogLogger())
            .Run();

        // Configure this process before anything here can crash.
        AppProcess.Configure();

        // Intercept mouse wheel on collapsed ComboBoxes and bubble to parent ScrollViewer
        EventManager.RegisterClassHandler(typeof(ComboBox),
            UIElement.PreviewMouseWheelEvent,
            new System.Windows.Input.MouseWheelEventHandler(ComboBoxScrollBehavior.OnComboBoxPreviewMouseWheel));
        // Registering the handler on the class covers every ComboBox, including ones created
        // later.
        EventManager.RegisterClassHandler(typeof(ComboBox),
            UIElement.MouseEnterEvent,
            new System.Windows.Input.MouseEventHandler(ComboBoxScrollBehavior.OnComboBoxMouseEnter));

        Log.Information("=== Application Started === version {Version}", VersionHelper.GetCurrentVersion());

        var args = Environment.GetCommandLineArgs();

        // The OS update self-check: runs before any window
        // is drawn, headless, and exits with one of the reserved contract codes. An ordinary
        // launch leaves this block untouched.
        var selfCheck = UpdateSelfCheck.Parse(args);
        if (selfCheck is not null)
        {
            var (selfCheckExitCode, selfCheckReport) = UpdateSelfCheckHost.Run(selfCheck);
            // Startup goes on only when the self-check returned 0, produced a report and armed the
            // window-tree check. Every other outcome ends the process with the self-check's code,
            // including 0 when there is no report or arming fails.
            if (selfCheckExitCode != 0 || selfCheckReport is null || !WindowTreeSelfCheck.Arm(selfCheck, selfCheckReport))
                Environment.Exit(selfCheckExitCode);
        }

        // --smoke: the build machine's "does the UI stack start at all" check. A WPF
        // XamlParseException is deferred when the XAML sits behind a Binding-driven navigation,
        // so it never reaches the startup window; the only place it surfaces is the
        // dispatcher's unhandled-exception path, which this arms to turn into a non-zero exit.
        // --smoke never shows a window and never runs the message loop.
        _smoke = SmokeStart.IsRequested(args);
        // Armed before any file handling, DI or window work below, so an exception from any of
        // them still turns into a non-zero exit.
        if (_smoke)
            SmokeStart.ExitOnUnhandledException(Console.Error);

        // args[0] is the executable, so only the first real argument is looked at, and only when
        // it names an existing file. The extension match ignores case, and at most one of the
        // three startup paths is set.
        if (args.Length > 1 && File.Exists(args[1]))
        {
            if (string.Equals(Path.GetExtension(args[1]), ".aslib", StringComparison.OrdinalIgnoreCase))
                StartupLibraryImportPath = args[1];
            else if (string.Equals(Path.GetExtension(args[1]), ".aspe", StringComparison.OrdinalIgnoreCase))
                StartupPrecastProjectPath = args[1];
            else
                StartupFilePath = args[1];
        }

        // The window exists before anything below does, and says what is happening.
        SplashScreenHost.Show();

        _host = Host.CreateDefaultBuilder()
            .ConfigureSplatForMicrosoftDependencyResolver()
            .ConfigureLogging()
            .ConfigureConfiguration(Environment.GetCommandLineArgs())
            .ConfigureServices(services =>
            {
                _ = services.AddSectionAppServices(_smoke);

                // Window-level services, hosted by the main window.
                WindowServiceRegistration.AddSectionWindowServices(services, () => Application.Current.MainWindow);

                // Views are transient, so each resolution yields a new view instance.
                _ = services.AddTransient<IViewFor<GeometryViewModel>, GeometryView>();
                _ = services.AddTransient<IViewFor<ConcreteViewModel>, ConcreteView>();
                _ = services.AddTransient<IViewFor<SteelViewModel>, SteelView>();
                _ = services.AddTransient<IViewFor<CreepShrinkageViewModel>, CreepShrinkageView>();
                _ = services.AddTransient<IViewFor<ExposureClassViewModel>, ExposureClassView>();
                _ = services.AddTransient<IViewFor<FireViewModel>, FireView>();
                _ = services.AddTransient<IViewFor<ReinforcementViewModel>, ReinforcementView>();
                _ = services.AddTransient<IViewFor<ShearReinforcementViewModel>, ShearReinforcementView>();
                _ = services.AddTransient<IViewFor<PrestressingViewModel>, PrestressingView>();
                _ = services.AddTransient<IViewFor<ForcesViewModel>, ForcesView>();
                _ = services.AddTransient<IViewFor<ResultsViewModel>, ResultsView>();
                _ = services.AddTransient<IViewFor<DesignViewModel>, DesignView>();
                _ = services.AddTransient<IViewFor<ReportViewModel>, ReportView>();
                _ = services.AddTransient<IViewFor<SettingsViewModel>, SettingsView>();
            })
            .ConfigureWpf(wpf => wpf.UseCurrentApplication<App>(this).UseWindow<MainWindow>())
            .UseWpfLifetime(ShutdownMode.OnLastWindowClose)
            .Build();

        SplashScreenHost.Mark("host built");

        WindowTreeSelfCheck.HostBuilt();

        Splat.AppLocator.CurrentMutable.Register(() => new SilentPOCOObservableForProperty(), typeof(ICreatesObservableForProperty));

        // Pass the same chart theme instance to the locator so any ReactiveUI / Splat consumer
        // that resolves extended services gets the same theme handle as DI consumers.
        var chartTheme = _host.Services.GetRequiredService<ISectionChartTheme>();
        // The same instance is registered under both types, so Splat consumers and DI consumers
        // share one theme object.
        Splat.AppLocator.CurrentMutable.RegisterConstant(chartTheme);
        Splat.AppLocator.CurrentMutable.RegisterConstant<IChartThemeService>(chartTheme);

        // Axis-name resolution reads the convention per call.
        AxisLabels.BindToSource(_host.Services.GetRequiredService<ICoordinateConventionSource>());
        AxisLabels.BindToStateStore(_host.Services.GetRequiredService<StateStore>());

        // Load the settings file into the service, then wire its write-back side.
        var persistence = _host.Services.GetRequiredService<SettingsPersistenceService>();
        // This runs after the host is built but before LaunchSeed, the crash reporter and
        // telemetry read from the container.
        persistence.LoadAndWire();
        SplashScreenHost.Mark("settings loaded");

        LaunchSeed.Apply(_host.Services);

        // Register global exception handlers and crash-dialog service (singleton).
        _crashReporter = _host.Services.GetRequiredService<CrashReporter>();
        // Only crashes after this call go through the crash reporter; anything thrown earlier in
        // this constructor does not.
        _crashReporter.Register();

        // Build the Governing sub-combination bank (stateless singleton).
        _ = _host.Services.GetRequiredService<IGoverningSubCombinationService>();

        // Resolve and start telemetry.
        _telemetryService = _host.Services.GetRequiredService<ITelemetryService>();
        // First-run telemetry is sent before the session start is tracked.
        FirstRunTelemetry.EmitOnce(
            _host.Services.GetRequiredService<IAppSettingsService>(),
            _telemetryService,
            VersionHelper.GetCurrentVersion());
        _telemetryService.TrackSessionStart();
        // The trial opens at the first deliberate act, not at launch.
        LicensingServices.StartTrialOnUserInput(_host.Services);

        // Follow the vendor's channel pick, off the startup path.
        var updateOptions = _host.Services.GetRequiredService<UpdateOptions>();
        var pick = _host.Services.GetRequiredService<PickedChannel>();
        var channelSource = _host.Services.GetRequiredService<UpdateChannelSource>();
        // This runs on the thread pool with a token that is never cancelled, so it lasts as long
        // as the process. A fault is only logged and never stops startup.
        Task.Run(() => ChannelPick.FollowAsync(
            pick,
            channelSource,
            updateOptions.CheckInterval,
            TimeProvider.System,
            CancellationToken.None))
            .ContinueWith(failed => Log.Error(failed.Exception, "Following the vendor's channel pick stopped"),
                          CancellationToken.None,
                          TaskContinuationOptions.OnlyOnFaulted,
                          TaskScheduler.Default);

        // The vendor's answer on which preview features this launch may enable.
        var previewFeatures = _host.Services.GetRequiredService<PreviewFeatureAccess>();
        // As with the channel pick, a failure here is only logged, and the launch continues with
        // whatever PreviewFeatureAccess already holds.
        Task.Run(() => previewFeatures.AskAtLaunchAsync(CancellationToken.None))
            .ContinueWith(failed =>
                Log.Error(failed.Exception, "Asking the vendor for this user's preview features failed"),
                CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);

        // One hook here so no per-control handler is missed. Layer entry is implicit
        // - PreviewMouseDown on the root fires before the click reaches anything else.
        EventManager.RegisterClassHandler(typeof(UIElement),
            UIElement.PreviewMouseDownEvent,
            new MouseButtonEventHandler((_, _) => _telemetryService.NotifyUserInput()),
            handledEventsToo: true);
        // handledEventsToo lets input that a control has already marked handled still count as
        // user input. Without it, clicks and keys that controls consume would never reach
        // NotifyUserInput.
        EventManager.RegisterClassHandler(typeof(UIElement),
            Keyboard.PreviewKeyDownEvent,
            new KeyEventHandler((_, _) => _telemetryService.NotifyUserInput()),
            handledEventsToo: true);

        _popupTelemetryListener        = new PopupTelemetryListener(_telemetryService);
        _featureUsageTelemetryListener = new FeatureUsageTelemetryListener(
            _host.Services.GetRequiredService<StateStore>(), _telemetryService);
        _licenseStateTelemetry = new LicenseStateTelemetry(
            _host.Services.GetRequiredService<ZalroNo.Licensing.ILicenseService>(),
            _host.Services.GetRequiredService<ZalroNo.Licensing.Trial.LocalTrialLicenseService>(),
            _host.Services.GetRequiredService<LicensingEnforcement>(),
            _telemetryService);
        _refusedEditCallouts = RefusedEditCallout.Attach(
            _host.Services.GetRequiredService<EditGate>().Refusals, RefusedEditCallout.EditedElement);

        // The file-type registration follows the current preview-feature access.
        FileTypeAssociations.EnsureRegistered(
            _host.Services.GetRequiredService<PreviewFeatureAccess>().Current);

        // This needs the built host, because the recent files come from RecentFilesService.
        InitializeJumpList();

        // Upload any crash records that were written but not yet uploaded from a prior session.
        var crashReportUploader = new ZalroNo.Section.Core.Services.CrashReporting.CrashReportUploader(
            _host.Services.GetRequiredService<ZalroNo.Section.Core.Services.CrashReporting.CrashRecordStore>(),
            _telemetryService);
        // This is fire-and-forget: nothing awaits it, so an exception from UploadPending is
        // neither logged nor rethrown here.
        _ = Task.Run(() => crashReportUploader.UploadPending());

        // The crash reporter leaves its startup phase once the dispatcher is idle.
        _ = Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Background,
            new Action(() => _crashReporter.LeaveStartupPhase()));

        // Watch for the app no longer answering; not under --smoke.
        if (!_smoke)
            _ = Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Func<StoppedAnsweringWatch>(() =>
                    _stoppedAnsweringWatch = StoppedAnsweringWatch.Over(
                        Dispatcher, _telemetryService)));

        // The resolved cache is thrown away. Resolving it at Background priority only moves its
        // construction until after startup work, and DI keeps the singleton.
        _ = Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Background,
            new Func<StagedUpdateNotesCache>(() =>
                _host.Services.GetRequiredService<StagedUpdateNotesCache>()));

        // Under --smoke this is the last mark; after it, OnStartup exits.
        SplashScreenHost.Mark("app startup done");

#if DEBUG
        if (agentOutput is not null)
            SectionAgentApp.Serve(_host.Services, Dispatcher, agentOutput);
#endif

        // --smoke performs full startup above but never enters the WPF message loop;
        // the process exits in OnStartup before that.
        if (!_smoke)
            _ = _host.RunAsync();
    }

    /// <summary>
    /// Environment.Exit does not return, so under --smoke the message loop is never entered. The
    /// exit code is whatever SmokeStart.Run reports.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Under --smoke, exit cleanly rather than entering the message loop.
        if (_smoke)
            Environment.Exit(SmokeStart.Run(
                () => _host!.Services.GetRequiredService<MainWindow>(),
                Console.Error));
    }

    private void InitializeJumpList()
    {
        var jumpList = new JumpList { ShowRecentCategory = true };
        JumpList.SetJumpList(Application.Current, jumpList);
        // _host is always assigned by the time this runs, since the only call comes after Build().
        foreach (var recentFile in _host!.Services.GetRequiredService<RecentFilesService>().GetRecentFiles())
            JumpList.AddToRecentCategory(recentFile.FilePath);
    }

    /// <summary>
    /// The listeners and watches are disposed before the telemetry service, so none of them can
    /// report into a disposed service. The session end is tracked before disposal. The host goes
    /// last because it owns the singletons resolved from it.
    /// </summary>
    protected override void OnExit(ExitEventArgs e)
    {
        _popupTelemetryListener?.Dispose();
        _featureUsageTelemetryListener?.Dispose();
        _licenseStateTelemetry?.Dispose();
        _refusedEditCallouts?.Dispose();
        _stoppedAnsweringWatch?.Dispose();
        _telemetryService?.TrackSessionEnd();
        (_telemetryService as IDisposable)?.Dispose();
        _crashReporter?.Dispose();
        _host?.Dispose();
        base.OnExit(e);
    }
}
