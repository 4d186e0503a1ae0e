using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.Core.SelfCheck;
using ZalroNo.Section.WPF.Views;

using ReactiveUI;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Walks every route of the main window and reports the first page that does not arrive or
/// does not lay out.
/// </summary>
internal static class WindowTreeSelfCheck
{
    /// <summary>Exit codes for where the walk stopped.</summary>
    internal const int TheHostNeverBuilt = 3;
    /// <summary>
    /// These start at 3, above 0 for a full walk and 2 for a refused command.
    /// </summary>
    internal const int TheWindowNeverConstructed = 4;
    internal const int APageNeverArrived = 5;
    internal const int APageNeverLaidOut = 6;

    /// <summary>
    /// The watchdog fires once after this; its message prints Budget.TotalMinutes as 3.
    /// </summary>
    private static readonly TimeSpan Budget = TimeSpan.FromMinutes(3);

    internal sealed record WalkStage(string Name, int ExitCode)
    {
        internal static readonly WalkStage Host = new("host", TheHostNeverBuilt);
        internal static readonly WalkStage Window = new("window", TheWindowNeverConstructed);
        internal static readonly WalkStage Navigate = new("navigate", APageNeverArrived);
    }

    /// <summary>
    /// How far the walk got, for the report and the exit code.
    /// </summary>
    private static WalkStage _stage = WalkStage.Host;

    private static string? _reportPath;
    private static UpdateSelfCheckReport? _jobAnswer;
    private static Timer? _watchdog;
    /// <summary>
    /// Shared by the walk, both exception handlers and the watchdog thread, so only the first
    /// failure writes and exits.
    /// </summary>
    private static readonly OneAnswer Answered = new();

    internal static bool IsArmed => _reportPath is not null;

    /// <summary>
    /// Arms the walk for a job that walks the window: writes a failing answer up front, then fails
    /// on any unhandled exception or when startup does not reach the walk within the budget.
    /// </summary>
    internal static bool Arm(UpdateSelfCheckCommand command, UpdateSelfCheckReport jobAnswer)
    {
        string? path = WalksFor(command);
        if (path is null) {
            return false;
        }

        _reportPath = path;
        _jobAnswer = jobAnswer;

        // Written while the stage is still host, so a process that dies silently leaves this
        // failing answer.
        Publish(ok: false, detail: "the installed build never reached the window walk.");

        // The domain handler covers any thread; the dispatcher handler covers UI-thread work.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            Fail(e.ExceptionObject as Exception);
        Application.Current.Dispatcher.UnhandledException += (_, e) => Fail(e.Exception);

        // An infinite period makes it fire once; with no code given, the exit code is the stage's,
        // 3 before HostBuilt and 4 after.
        _watchdog = new Timer(_ => Fail(null, $"startup did not reach the window walk within {Budget.TotalMinutes:F0} minutes.")
            , state: null, Budget, Timeout.InfiniteTimeSpan);
        return true;
    }

    /// <summary>The report path, or nothing when the job never walks the window.</summary>
    internal static string? WalksFor(UpdateSelfCheckCommand command) =>
        command.Match(r => r, _ => null) is { } request && Walks(request) ? request.ReportPath : null;

    /// <summary>Only the job that opens a project walks the window.</summary>
    internal static bool Walks(UpdateSelfCheckRequest request) => request.Job is UpdateSelfCheckJob.OpenProject;

    /// <summary>The host is built; from here the stage is the window.</summary>
    internal static void HostBuilt() => _stage = WalkStage.Window;

    internal static void Walk(MainWindow window)
    {
        // Set first, so a failure during the walk that names no code exits with 5.
        _stage = WalkStage.Navigate;
        int walked = 0;
        // Every NavDestination value, in declaration order; the first failure ends the process.
        foreach (NavDestination destination in Enum.GetValues<NavDestination>()) {
            string? failure;
            int code;
            try {
                (failure, code) = Probe(window, destination);
            } catch (Exception ex) {
                Fail(ex, $"{destination} threw while laying out.", APageNeverLaidOut);
                return;
            }
            if (failure is not null) {
                Fail(null, $"{destination}: {failure}", code);
                return;
            }

            walked++;
        }

        // Stopped before the success answer is written, so the timer cannot overwrite it.
        _watchdog?.Dispose();
        Serilog.Log.Information("Window self-check walked {Count} pages", walked);
        Publish(ok: true, detail: null);
        Serilog.Log.CloseAndFlush();
        Environment.Exit(0);
    }

    /// <summary>
    /// One route: navigate, drain, lay out again, then read the tree.
    /// <para>
    /// The drain lets the page's loading run on the dispatcher before the tree is read.
    /// </para>
    /// </summary>
    private static (string? Failure, int Code) Probe(MainWindow window, NavDestination destination)
    {
        Exception? fault = null;
        // Execute runs only once subscribed; the error handler records a failed navigation, and
        // the subscription is disposed after the drain.
        using (var completion = window.ViewModel.NavigateCommand.Execute(destination)
            .Subscribe(_ => { }, ex => fault = ex)) {
            window.Dispatcher.Invoke(() => { }, DispatcherPriority.Background);
        }

        // A page with no view registered in this build's container is not counted as failing.
        bool unregistered = !ViewIsRegisteredFor(window.ViewModel.Router.GetCurrentViewModel());
        // A fault on a page with no registered view counts as passing, with code 0.
        if (fault is not null) {
            return unregistered
                ? (Failure: null, 0)
                : (Describe(fault), APageNeverArrived);
        }

        // The tree only has geometry once layout has run over what the drain just put in it.
        window.UpdateLayout();

        var surface = window.RoutedViewHost.Content as FrameworkElement;
        if (surface is null) {
            return unregistered
                ? (Failure: null, 0)
                : (Failure: "the routed host showed nothing", APageNeverArrived);
        }

        // A page that could not load shows its failure instead.
        if (surface is FailedPageView failed) {
            // The page's own failure text becomes the detail, with code 5.
            return (failed.Failure, APageNeverArrived);
        }

        // Both sizes must be positive; 1200 by 0 reports "laid out blank (1200x0)" with code 6.
        return surface.ActualWidth > 0 && surface.ActualHeight > 0
            ? (Failure: null, 0)
            : ($"laid out blank ({surface.ActualWidth:F0}x{surface.ActualHeight:F0})", APageNeverLaidOut);
    }

    /// <summary>
    /// Whether a view is registered for the page in this build's container.
    /// </summary>
    private static bool ViewIsRegisteredFor(IRoutableViewModel? page) =>
        page is not null && App.Services.GetService(typeof(IViewFor<>).MakeGenericType(page.GetType())) is not null;

    private static void Fail(Exception? exception, string? detail = null, int? code = null)
    {
        // Only the first caller continues, for example when the watchdog and an exception race.
        if (!Answered.Claim()) {
            return;
        }

        _watchdog?.Dispose();

        if (exception is not null) {
            Serilog.Log.Error(exception, "Window self-check failed at {Stage}", _stage.Name);
        }

        if (exception is not null && _reportPath is not null) {
            // For report.json the exception goes to report.crash.log.
            Write(() => File.WriteAllText(Path.ChangeExtension(_reportPath, ".crash.log"), exception.ToString()));
        }

        // TrimEnd drops the trailing space left when there is no exception to describe.
        Publish(ok: false, detail: detail is null
            ? Describe(exception)
            : $"{detail} {Describe(exception)}".TrimEnd());

        if (_reportPath is not null) {
            UpdateSelfCheckHost.CopyLogBeside(_reportPath);
        }

        Serilog.Log.CloseAndFlush();
        // A code given by the caller wins over the stage's.
        Environment.Exit(code ?? _stage.ExitCode);
    }

    private static string Describe(Exception? exception)
    {
        if (exception is null) {
            return "";
        }

        var innermost = exception;
        while (innermost.InnerException is not null) {
            innermost = innermost.InnerException;
        }

        // When the failure is wrapped, the innermost exception is added to the outer one.
        return ReferenceEquals(innermost, exception)
            ? $"{exception.GetType().Name}: {exception.Message}"
            : $"{exception.GetType().Name}: {exception.Message} <- {innermost.GetType().Name}: {innermost.Message}";
    }

    private static void Publish(bool ok, string? detail)
    {
        if (_reportPath is null || _jobAnswer is null) {
            return;
        }

        // Written at each stage, not once at the end, so a walk that hangs still answers with its stage.
        var answered = _jobAnswer with {
            WindowTree = new WindowTreeAnswer(ok, _stage.Name, detail),
        };

        // A failed write is only logged, so the exit that follows still happens.
        Write(() => UpdateSelfCheck.WriteReport(_reportPath, answered));
    }

    private static void Write(Action write)
    {
        try {
            write();
        } catch (Exception ex) {
            Serilog.Log.Warning(ex, "The window self-check could not write its answer");
        }
    }

    /// <summary>
    /// Claims the one answer this process gives, before either failure path touches it.
    /// </summary>
    internal sealed class OneAnswer
    {
        private int _taken;

        /// <summary>
        /// Exchange returns the old value, so only the first caller sees 0.
        /// </summary>
        internal bool Claim() => Interlocked.Exchange(ref _taken, 1) == 0;
    }
}
