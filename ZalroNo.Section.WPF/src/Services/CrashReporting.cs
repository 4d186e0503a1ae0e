using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ZalroNo.Desktop;
using ZalroNo.Section.Core.Services.CrashReporting;
using ZalroNo.Section.WPF.Windows;
using ZalroNo.Telemetry;
using ReactiveUI;
using ReactiveUI.Builder;
using Serilog;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Catches session-level crashes — unhandled dispatcher/background exceptions
/// and reactive pipeline faults — writes a local record, and decides between
/// recovery and termination.
///
/// A recoverable dispatcher fault opens the recovery window and the session
/// continues if the user chooses to. A terminal fault
/// (<see cref="TerminateWith"/>) writes a record and shuts down with
/// <c>ExitCode: 1</c>: during startup it first tries an emergency update and
/// shows the startup error, otherwise it shows the terminal crash window.
/// </summary>
public sealed class CrashReporter : IDisposable
{
    private readonly CrashRecordStore _store;
    private readonly ITelemetryService _telemetry;
    private readonly ICrashLogService _crashLog;
    private readonly IErrorDialogService _errorDialog;
    private readonly Func<Exception, bool>? _shouldSuppressDialog;
    private readonly string _appVersion;
    /// <summary>
    /// One id per reporter, so every record from this run can be tied together.
    /// </summary>
    private readonly string _sessionId = Guid.NewGuid().ToString("N");
    private readonly CrashRecoveryPolicy _recovery = new();
    /// <summary>
    /// An int rather than a bool so Interlocked.Exchange can test and set it in one step.
    /// </summary>
    private int _terminating;
    private bool _isShowingErrorDialog;
    /// <summary>
    /// True while the recovery window is up; the recovery policy is told so a
    /// fault arriving now is not met with another recovery window.
    /// </summary>
    private bool _isShowingRecovery;
    private bool _fontFileTold;

    /// <summary>
    /// True from app start until startup completes, cancels, or fails. A fault
    /// in this phase is a torn startup and is terminal; otherwise the session
    /// is live and the fault is absorbed recovery.
    /// </summary>
    private volatile bool _inStartupPhase = true;

    public CrashReporter(CrashRecordStore store, ITelemetryService telemetry,
        ICrashLogService crashLog, IErrorDialogService errorDialog, string appVersion,
        Func<Exception, bool>? shouldSuppressDialog = null)
    {
        _store = store;
        _telemetry = telemetry;
        _crashLog = crashLog;
        _errorDialog = errorDialog;
        _appVersion = appVersion;
        _shouldSuppressDialog = shouldSuppressDialog;
    }

    /// <summary>Hooks the crash sources. Call once the dispatcher exists.</summary>
    public void Register()
    {
        // CLR-level, stable back to .NET desktop.
        AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
        // Raised when a faulted task is finalized, so it can arrive long after the fault, off the
        // UI thread.
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

        // UI-thread handler.
        if (Application.Current?.Dispatcher != null)
            Application.Current.Dispatcher.UnhandledException += OnDispatcherUnhandledException;

        // Route reactive pipeline faults to this reporter so a faulting
        // subscription cannot terminate the app. Without this the ReactiveUI
        // default rethrows and tears the session down.
        RxAppBuilder.CreateReactiveUIBuilder()
            .WithExceptionHandler(new ReactivePipelineExceptionHandler(this))
            .BuildApp();
    }

    /// <summary>
    /// Called when startup finishes: splash closed, services wired, main
    /// window shown (last startup act). From here a fault is session-level.
    /// </summary>
    public void LeaveStartupPhase() => _inStartupPhase = false;

    public void Dispose()
    {
        AppDomain.CurrentDomain.UnhandledException -= OnAppDomainUnhandledException;
        TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
        if (Application.Current?.Dispatcher != null)
            Application.Current.Dispatcher.UnhandledException -= OnDispatcherUnhandledException;
    }

    // --- Sources ------------------------------------------------------------

    private void OnDispatcherUnhandledException(object sender,
        DispatcherUnhandledExceptionEventArgs e)
    {
        // Mark handled so the fault can no longer tear the session down, then
        // apply the recover-then-terminal policy (see HandleDispatcherException).
        e.Handled = true;
        HandleDispatcherException(e.Exception);
    }

    /// <remarks>
    /// Internal rather than private so a recovery test drives the
    /// recover-then-terminal policy directly instead of raising a dispatcher
    /// exception. The handler is a one-line forwarder over this method.
    /// </remarks>
    internal void HandleDispatcherException(Exception exception)
    {
        // Read once, so the decision and the reported source agree even if startup ends meanwhile.
        var startup = _inStartupPhase;

        // Any response other than Recover is terminal.
        switch (_recovery.Decide(startup, _isShowingRecovery))
        {
            case CrashResponse.Recover:
                // A font-file fault skips the recovery window and writes no store record, and the
                // session simply continues.
                if (FontFileFault.Explains(exception))
                {
                    _crashLog.LogCrash("Dispatcher (font file)", exception);
                    TrackLive(exception, CrashSource.Dispatcher, "RecoveredDispatcherError");
                    // Not silent: say it once, then move on.
                    TellAboutTheFontFile(exception);
                    return;
                }

                Recover(exception);
                return;
            default:
                TerminateWith(exception,
                    startup ? CrashSource.Startup : CrashSource.Dispatcher);
                return;
        }
    }

    private void TellAboutTheFontFile(Exception exception)
    {
        // Set before scheduling, so a burst of font faults queues only one notice per run.
        if (_fontFileTold) return;
        _fontFileTold = true;

        // Deferred off the faulting stack: the dispatcher has just been mid-draw,
        // and a dialog must not open inside that pass while it is still unwinding.
        Scheduler.Schedule(RxSchedulers.MainThreadScheduler, () =>
        {
            _errorDialog.ShowErrorAsync(FontFileTitle, FontFileMessage, exception.ToString());
        });
    }

    /// <summary>
    /// Title of the font file notice, shown once per run.
    /// </summary>
    internal const string FontFileTitle = "Text could not be drawn";

    internal const string FontFileMessage =
        "A font this computer lists is missing its file, so Section could not draw some text " +
        "and stopped that step. Your project is unchanged. Restart Windows so it rebuilds its " +
        "font list; if this keeps happening, ask IT to repair the fonts installed on this computer.";

    /// <summary>
    /// Shows the recovery window for a session fault. The session continues
    /// if the user chooses to; otherwise the app shuts down.
    /// </summary>
    private void Recover(Exception exception)
    {
        // A recovered fault is captured for the window but never written to the store; only
        // WriteRecord does that.
        var record = CrashRecordStore.Capture(
            exception, CrashSource.Dispatcher, isTerminating: false, _appVersion, _sessionId);
        _crashLog.LogCrash("Dispatcher (recovered)", exception);
        TrackLive(exception, CrashSource.Dispatcher, "RecoveredDispatcherError");

        var reopen = false;
        // Cleared in finally, so a throwing window cannot leave the policy believing a recovery
        // window is still up.
        _isShowingRecovery = true;
        try
        {
            reopen = CrashWindowHost.ShowRecovery(record);
        }
        catch (Exception ex)
        {
            // Our window could not be built or shown: ask the same question
            // on a standard window we did not draw.
            _crashLog.LogCrash("Dispatcher (recovery window failed)", ex);
            TrackLive(ex, CrashSource.Dispatcher, "RecoveryWindowFailed");
            reopen = AskWithoutOurChrome();
        }
        finally
        {
            _isShowingRecovery = false;
        }

        // Otherwise Shutdown() with no code exits with code 0, not the terminal 1.
        if (reopen) return;

        // The user chose not to carry on, or could not be asked.
        Application.Current?.Shutdown();
    }

    /// <summary>
    /// The one question the floor answers, put on a window none of our chrome
    /// takes part in. Returning true continues the session exactly as a
    /// restored window does; a throw of its own ends the session.
    /// </summary>
    private static bool AskWithoutOurChrome()
    {
        try
        {
            return CrashWindowHost.AskWithoutOurChrome(
                "Section could not finish what it was doing and stopped that step. " +
                "Your project is still open and nothing has been saved over.\n\nCarry on working?",
                "ZalroNo Section");
        }
        catch
        {
            // Any failure to ask counts as not carrying on, which ends the session.
            return false;
        }
    }

    /// <summary>
    /// Absorb a faulting observer so it cannot kill the session. Reactive
    /// observers are subscribed once and dead after a fault; swallowing leaves a
    /// frozen control.
    /// </summary>
    internal void HandleReactivePipelineException(Exception exception, string source)
    {
        // Logged and tracked before any early return, so every pipeline fault is recorded,
        // suppressed or not.
        _crashLog.LogCrash(source, exception);
        TrackLive(exception, CrashSource.ReactiveHandler, "ReactivePipelineError");

        if (FontFileFault.Explains(exception))
        {
            TellAboutTheFontFile(exception);
            return;
        }

        // Only the dialog is suppressed; the log entry and telemetry above have already gone out.
        if (_shouldSuppressDialog?.Invoke(exception) is true)
        {
            return;
        }

        // The dialog is shown off the faulting stack, on the main thread.
        Scheduler.Schedule(RxSchedulers.MainThreadScheduler, () =>
        {
            // One dialog at a time from the background-fault path.
            if (_isShowingErrorDialog) return;

            _isShowingErrorDialog = true;
            try
            {
                _errorDialog.ShowExceptionAsync("Operation Failed", exception);
            }
            finally
            {
                _isShowingErrorDialog = false;
            }
        });
    }

    // --- Core ---------------------------------------------------------------

    /// <summary>
    /// Writes the durable record first, then the crash log entry.
    /// </summary>
    private CrashRecord WriteRecord(Exception exception, CrashSource source, bool isTerminating)
    {
        var record = CrashRecordStore.Capture(
            exception, source, isTerminating, _appVersion, _sessionId);
        _store.TryWrite(record);
        _crashLog.LogCrash(source.ToString(), exception);
        return record;
    }

    /// <summary>
    /// Only non-terminal reports come through here, hence IsTerminating is always "False".
    /// </summary>
    private void TrackLive(Exception exception, CrashSource source, string kind)
    {
        try
        {
            _telemetry.TrackException(exception, new Dictionary<string, string>
            {
                ["Kind"] = kind,
                ["Source"] = source.ToString(),
                ["IsTerminating"] = "False"
            });
        }
        catch { /* never fault the fault path */ }
    }

    /// <summary>
    /// Terminal fault: writes the record, then shuts down once, through
    /// <see cref="ShutDownFromStartupCrash"/> for a startup fault and
    /// through the terminal crash window otherwise.
    /// </summary>
    private void TerminateWith(Exception exception, CrashSource source)
    {
        // Written before the idempotence check, so a secondary fault is still recorded even though
        // only the first one shuts down.
        var record = WriteRecord(exception, source, isTerminating: true);

        // Idempotent: a nested or secondary fault must not shut down twice.
        if (Interlocked.Exchange(ref _terminating, 1) == 1)
            return;

        // Startup is chosen only by HandleDispatcherException while the startup phase is still on.
        if (source == CrashSource.Startup)
        {
            ShutDownFromStartupCrash(exception); return;
        }

        ShutDownFromSessionCrash(record);
    }

    private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // Non-Exception throwables are wrapped so a record can still be written.
        var exception = e.ExceptionObject as Exception
            ?? new InvalidOperationException("A non-exception object was thrown.");
        // Only records. This handler neither recovers nor shuts down; when IsTerminating is true
        // the runtime ends the process itself.
        WriteRecord(exception, CrashSource.AppDomain, e.IsTerminating);
    }

    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        _crashLog.LogCrash("TaskScheduler", e.Exception);
        TrackLive(e.Exception, CrashSource.UnobservedTask, "UnobservedTaskException");
        // Marking it observed keeps a runtime set to escalate unobserved task exceptions from
        // ending the process.
        e.SetObserved();
    }

    // --- Terminal paths -----------------------------------------------------

    /// <summary>
    /// Terminal session crash: show the crash window, shutdown <c>ExitCode: 1</c>.
    /// </summary>
    private static void ShutDownFromSessionCrash(CrashRecord record)
    {
        try { CrashWindowHost.ShowTerminal(record); }
        catch { /* could not build the crash window — still close out */ }

        // Exit code 1 marks a crash, whether or not the window appeared.
        Application.Current?.Shutdown(1);
    }

    /// <summary>
    /// Startup fault: close the splash, try once to download and apply an
    /// update, then show the startup error and shut down <c>ExitCode: 1</c>.
    /// </summary>
    private static void ShutDownFromStartupCrash(Exception exception)
    {
        // Closed first, so the update and error windows are not hidden behind the splash.
        SplashScreenHost.Close();
        // The work runs on the thread pool, so its awaits never need the dispatcher that this
        // thread is blocking while it waits.
        try
        {
            // Blocking on purpose: the process is ending anyway.
            // If we can't update, the startup error is shown below and we exit.
            Task.Run(async () =>
            {
                var src = new Velopack.Sources.SimpleWebSource("https://updates.example/section");
                var mgr = new Velopack.UpdateManager(src);

                // A run that is not an installed package skips the update and goes straight to the
                // error.
                if (mgr.IsInstalled) // Packaged application
                {
                    var update = await mgr.CheckForUpdatesAsync();
                    if (update != null) { // Update is available
                        await mgr.DownloadUpdatesAsync(update);
                        // ApplyUpdatesAndRestart hands over to the updater and ends this process,
                        // so the lines below run only when no update was applied.
                        mgr.ApplyUpdatesAndRestart(update.TargetFullRelease);
                    }
                }
            }).GetAwaiter().GetResult();
        }
        catch (Exception updateEx)
        {
            // Any update failure is logged only; the startup error is still shown below.
            Log.Error(updateEx, "Emergency update failed during startup crash recovery");
        }

        // Best-effort user communication before the process exits.
        try
        {
            CrashWindowHost.ShowStartupError(exception);
        }
        catch { /* If this fails, we are terminating anyway */ }

        Application.Current?.Shutdown(1);
    }
}

/// <summary>
/// Reports a fault from a reactive pipeline to the crash reporter, so it is
/// logged and reported rather than terminating the process.
/// </summary>
internal sealed class ReactivePipelineExceptionHandler : IObserver<Exception>
{
    private readonly CrashReporter _reporter;

    public ReactivePipelineExceptionHandler(CrashReporter reporter) =>
        _reporter = reporter;

    /// <summary>
    /// OnNext and OnError take the same path; only the source string tells them apart.
    /// </summary>
    public void OnNext(Exception value) =>
        _reporter.HandleReactivePipelineException(value, "RxApp");

    public void OnError(Exception error) =>
        _reporter.HandleReactivePipelineException(error, "RxApp.OnError");

    /// <summary>
    /// Completion needs no action; faults are the only thing this handler reports.
    /// </summary>
    public void OnCompleted() { }
}
