using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BeamEC2.Model.Serialization;
using BeamEC2.Model.Service;
using BeamEC2.WPF.Services;
using BeamEC2.WPF.ViewModels;
using BeamEC2.WPF.Views;
using Akavache;
using ReactiveUI;
using Serilog;
using Splat;
using Velopack;
using Velopack.Sources;

namespace BeamEC2.WPF;

public partial class App : Application
{
    private readonly Stopwatch _stopwatch;

    private SplashScreenView? _splashScreen;
    private bool _showTheWelcomeWizard;
    private readonly bool _smoke;
    private const int MINIMUM_SPLASH_TIME = 1000;

    public App()
    {
        // velopack needs to be the very first thing that happens; don't put anything before this.
        VelopackApp.Build()
                   .OnAfterInstallFastCallback(v =>
                   {
                       ApplicationRegistrationService.RegisterApplication();
                       ApplicationRegistrationService.RegisterFileAssociation();
                   }) // app installed
                   .OnBeforeUninstallFastCallback(v =>
                   {
                       ApplicationRegistrationService.UnregisterApplication(true);
                       ApplicationRegistrationService.UnregisterFileAssociation();
                   }) // app uninstalled
                   .OnAfterUpdateFastCallback(_ =>
                   {
                       // after an update the installed executable is a different file,
                       // so the file association is refreshed.
                       try { ApplicationRegistrationService.UpdateFileAssociation(); }
                       catch (Exception) { }
                   }) // app updated
                   .OnRestarted(_ => { }) // after a download + apply-restart, or after an update-failure rollback
                   .OnFirstRun(_ => _showTheWelcomeWizard = true) // welcome wizard
                   .Run();

        _smoke = SmokeStart.IsRequested(Environment.GetCommandLineArgs());
        if (_smoke)
        {
            SmokeStart.ExitOnUnhandledException(Console.Error);
        }

        _stopwatch = Stopwatch.StartNew();

        AppBootstrapper.InitializeReactiveUI();
        AppBootstrapper.InitializeLogger();
        AppBootstrapper.InitializeTelemetry();

        Log.Information("App started with CommandLine Args: " + string.Join("", Environment.CommandLine));
        Locator.CurrentMutable.RegisterLazySingleton(() => new SettingsService());
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        if (_smoke)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // Exits with the smoke run's result code instead of returning to the dispatcher.
            Environment.Exit(await SmokeStart.RunAsync(async () =>
            {
                var main = await BuildMainViewAsync();
                Current.MainWindow = main;
                base.OnStartup(e);
                Locator.Current.GetService<ProjectManager>().NewProject();
                return main;
            }, Console.Error));
            return; // not reached
        }

        // from here on the user is waiting on a screen; if anything unexpected happens the
        // handler below turns it into a message plus a self-update attempt.
        var crashGuard = ArmStartupCrashGuard();

        if (_showTheWelcomeWizard)
        {
            // On the first run the main window is never built, and later exceptions are not routed
            // to the guard.
            crashGuard.Dispose();
            new AppInstalledWindow().Show();
            return;
        }

        Directory.SetCurrentDirectory(AppContext.BaseDirectory);

        // Show splash screen
        var splashScreen = _splashScreen = new SplashScreenView();
        splashScreen.Show();
        var timer = Stopwatch.StartNew();

        var mainWindow = await BuildMainViewAsync();
        Current.MainWindow = mainWindow;
        base.OnStartup(e);

        // Ensure minimum splash screen display time.
        timer.Stop();
        // With a 300 ms build this sleeps 700 ms. With a 1500 ms build the value is negative and
        // there is no sleep. The sleep blocks the UI thread.
        var remainingTimeToDisplaySplashScreen = MINIMUM_SPLASH_TIME - (int)timer.ElapsedMilliseconds;
        if (remainingTimeToDisplaySplashScreen > 0)
        {
            Thread.Sleep(remainingTimeToDisplaySplashScreen);
        }

        var projectManager = Locator.Current.GetService<ProjectManager>();
        string? unopenedFile = null;
        // Only a single argument naming an existing file is opened. Any other argument list starts
        // a new project.
        if (e.Args.Length == 1 && File.Exists(e.Args[0])) // Opened *.BMCProj File
        {
            if (!projectManager.TryLoadProject(e.Args[0]))
            {
                unopenedFile = e.Args[0];
            }
        }
        else // Opened from Start Menu
        {
            projectManager.NewProject();
        }

        // tell the user about a file that could not be opened once the window is on screen
        if (unopenedFile != null)
        {
            // Deferred until the main window has rendered, so the message appears over it.
            mainWindow.ContentRendered += (_, _) => CommonInteractions.ShowFileNotOpened(unopenedFile).Subscribe();
        }

        splashScreen.Close();

        mainWindow.Show();

        // Disposed only after the main window is shown. Exceptions from this point on bypass the
        // emergency update.
        crashGuard.Dispose();

        // background checkup — the result arrives over the info bar interaction.
        _stopwatch.Stop();
        _ = Locator.Current.GetService<UpdateApplicationService>().UpdateCommand.Execute().Subscribe();

        // telemetry: launch outcome, startup cost, and the inactivity clock
        AppBootstrapper.Telemetry.TrackSessionStart();
        // Covers the constructor through mainWindow.Show(), and not the update check.
        AppBootstrapper.Telemetry.TrackMetric("Startup.DurationMs", _stopwatch.ElapsedMilliseconds);
        // handledEventsToo is true, so input still counts as activity when a control has already
        // handled the event.
        EventManager.RegisterClassHandler(typeof(UIElement), UIElement.PreviewMouseDownEvent,
            new MouseButtonEventHandler((_, _) => AppBootstrapper.Telemetry.NotifyUserInput()), true);
        EventManager.RegisterClassHandler(typeof(UIElement), Keyboard.PreviewKeyDownEvent,
            new KeyEventHandler((_, _) => AppBootstrapper.Telemetry.NotifyUserInput()), true);
    }

    /// <summary>
    /// Initializes the services on a background thread, then the persisted settings.
    /// Returns a window not yet shown and unowned.
    /// </summary>
    private async Task<MainView> BuildMainViewAsync()
    {
        // Resolving here creates the lazy SettingsService on the UI thread, before the background
        // initialisation.
        _ = Locator.Current.GetService<SettingsService>()
                   .WhenAnyValue(x => x.ForceUnit)
                   .Subscribe();

        // Initialize runs on the thread pool so the splash stays responsive. The following await
        // resumes on the dispatcher, so persistence and MainView are created on the UI thread.
        var mainViewModel = await Task.Run(() =>
        {
            AppBootstrapper.Initialize();
            Log.Information("Elapsed startup stopwatch time: {0}", _stopwatch.Elapsed);
            return Locator.Current.GetService<MainViewModel>();
        });
        await AppBootstrapper.InitializeSettingsPersistenceAsync();

        return new MainView(mainViewModel) { Owner = null };
    }

    /// <summary>
    /// Anything thrown on the startup path lands here. The window that would show may not
    /// exist yet, so the message comes from a MessageBox. An emergency update is tried
    /// first, and the application shuts down afterwards.
    /// </summary>
    private IDisposable ArmStartupCrashGuard()
    {
        var armed = true;

        Dispatcher.UnhandledException += OnStartupCrash;

        return Disposable.Create(() =>
        {
            armed = false;
            Dispatcher.UnhandledException -= OnStartupCrash;
        });

        // Only the first startup exception is handled. Once the guard is disposed or has already
        // fired, the handler returns without setting Handled, so later exceptions take the normal
        // dispatcher path. Because OnStartup is async void, exceptions thrown after one of its
        // awaits are raised on the dispatcher and reach this handler.
        async void OnStartupCrash(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            if (!armed)
            {
                return;
            }

            // Disarmed before the first await, so an exception raised while the update runs is not
            // handled a second time.
            armed = false;
            // Marked handled so the dispatcher does not end the process before the update attempt
            // and the message box.
            args.Handled = true;
            Log.Fatal(args.Exception, "Startup failed");

            AppBootstrapper.Telemetry.TrackException(args.Exception,
                new Dictionary<string, string> { ["Phase"] = "Startup" });
            await TryEmergencyUpdateAsync();
            _ = MessageBox.Show(
                $"The application failed to start.{Environment.NewLine}{Environment.NewLine}" +
                $"Please download the latest version from the website.{Environment.NewLine}{Environment.NewLine}" +
                $"Error: {args.Exception.Message}",
                "ZalroNo Beam - Startup Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            Current.Shutdown(1);
        }
    }

    private async Task TryEmergencyUpdateAsync()
    {
        await Task.Run(async () =>
        {
            try
            {
                var updateSource = new SimpleWebSource("https://updates.example/stable");
                var mgr = new UpdateManager(updateSource);
                if (!mgr.IsInstalled)
                {
                    // not a Velopack install (dev build) — there is nothing to update from
                    return;
                }

                var check = mgr.CheckForUpdatesAsync();
                if (!await CompletesWithin(check, UpdateCheckTimeout))
                {
                    Log.Warning("Emergency update check did not answer within {Budget}", UpdateCheckTimeout);
                    return;
                }

                var updateInfo = await check;
                if (updateInfo is null)
                {
                    return;
                }

                ShowOnSplash("A fix is available — downloading it now.");

                // Uses the same three-minute budget, so the download is also cancelled by the
                // token when the budget runs out.
                using var giveUp = new CancellationTokenSource(UpdateDownloadTimeout);
                var download = mgr.DownloadUpdatesAsync(updateInfo, null, giveUp.Token);
                if (!await CompletesWithin(download, UpdateDownloadTimeout))
                {
                    // stop the stalled download
                    await giveUp.CancelAsync();
                    Log.Warning("Emergency update download did not finish within {Budget}", UpdateDownloadTimeout);
                    return;
                }

                await download;
                // Velopack ends this process here to apply the update, so the message box and
                // Shutdown(1) run only when no update was applied.
                mgr.ApplyUpdatesAndRestart(updateInfo.TargetFullRelease);
            }
            catch (Exception updateException)
            {
                Log.Error(updateException, "Emergency update after a failed startup did not complete");
            }
        });
    }

    private static readonly TimeSpan UpdateCheckTimeout = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan UpdateDownloadTimeout = TimeSpan.FromMinutes(3);

    /// <summary>
    /// True when the work finishes first, faulted or not; any fault then surfaces at the later
    /// await and goes to the catch. When the budget wins, the work is left running unobserved.
    /// </summary>
    private static async Task<bool> CompletesWithin(Task work, TimeSpan budget)
        => ReferenceEquals(await Task.WhenAny(work, Task.Delay(budget)), work);

    private void ShowOnSplash(string status)
    {
        // Called from a thread-pool thread, so it is marshalled to the UI thread. The splash is
        // null when startup failed before it was created.
        Dispatcher.Invoke(() => _splashScreen?.ShowStatus(status));
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Blocks until the cache shuts down. A failure is logged so the exit sequence continues.
        try { CacheDatabase.Shutdown().Wait(); }
        catch (Exception shutdownException) { Log.Error(shutdownException, "Cache database shutdown failed"); }

        AppBootstrapper.Telemetry.TrackSessionEnd();
        (AppBootstrapper.Telemetry as IDisposable)?.Dispose();
        Thread.Sleep(2000);
        Log.CloseAndFlush();
        base.OnExit(e);
    }
}
