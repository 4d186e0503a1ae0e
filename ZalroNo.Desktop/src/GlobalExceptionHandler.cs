using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Threading;
using ZalroNo.Telemetry;
using ReactiveUI;
using ReactiveUI.Builder;

namespace ZalroNo.Desktop;

/// <summary>
/// Global exception handler that catches unhandled exceptions and displays appropriate dialogs.
/// </summary>
public class GlobalExceptionHandler : IDisposable
{
    private readonly IErrorDialogService _errorDialogService;
    private readonly ITelemetryService _telemetryService;
    private readonly Func<Exception, bool>? _shouldSuppressDialog;
    /// <summary>
    /// This flag guards only the dispatcher handler. It is read and written on the dispatcher
    /// thread.
    /// </summary>
    private bool _isHandlingException;

    /// <summary>
    /// Initializes a new instance of the <see cref="GlobalExceptionHandler"/> class.
    /// </summary>
    /// <param name="errorDialogService">The error dialog service for displaying error dialogs.</param>
    /// <param name="shouldSuppressDialog">
    /// Optional predicate that determines whether an exception should have its error dialog suppressed.
    /// Exceptions matching this predicate will still be logged but will NOT produce a UI error dialog.
    /// </param>
    public GlobalExceptionHandler(IErrorDialogService errorDialogService, ITelemetryService telemetryService, Func<Exception, bool>? shouldSuppressDialog = null)
    {
        _errorDialogService = errorDialogService;
        _telemetryService = telemetryService;
        _shouldSuppressDialog = shouldSuppressDialog;
    }

    /// <summary>
    /// Registers all global exception handlers.
    /// </summary>
    public void Register()
    {
        // Handle exceptions on any thread
        AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;

        // Without a WPF Application the dispatcher hook is skipped. The other hooks are still
        // registered.
        if (Application.Current?.Dispatcher != null)
        {
            Application.Current.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
        }

        // Handle task exceptions
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

        // Initialize ReactiveUI with exception handling
        RxAppBuilder.CreateReactiveUIBuilder()
            .WithExceptionHandler(new RxExceptionHandler(_errorDialogService, _telemetryService))
            .BuildApp();
    }

    /// <summary>
    /// Called when an unhandled exception occurs on any thread.
    /// </summary>
    private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject need not be an Exception. Such a value is replaced so telemetry always
        // receives an Exception, and the original object is not recorded.
        var exception = e.ExceptionObject as Exception ?? new Exception("Unknown error occurred");

        // Log the exception
        LogException("AppDomain", exception);
        // Telemetry is sent before the dialog, because a terminating process ends once this
        // handler returns.
        _telemetryService.TrackException(exception, new Dictionary<string, string> { ["Source"] = "AppDomain", ["IsTerminating"] = e.IsTerminating.ToString() });

        // Show error to user when the application is terminating
        if (e.IsTerminating)
        {
            // The dialog is shown synchronously so it stays up until the user dismisses it, before
            // termination.
            MessageBox.Show(
                "A critical error occurred and the application must close.\n\n" + exception.Message,
                "Critical Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Called when an unhandled exception occurs on the dispatcher thread.
    /// </summary>
    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        // Log the exception
        LogException("Dispatcher", e.Exception);
        // Telemetry is tracked before the reentrancy check, so nested exceptions are still
        // reported.
        _telemetryService.TrackException(e.Exception, new Dictionary<string, string> { ["Source"] = "Dispatcher" });

        // Prevent infinite recursion
        if (_isHandlingException)
        {
            // An exception raised while a dialog is already being shown is swallowed without a
            // second dialog.
            e.Handled = true;
            return;
        }

        // The flag is cleared when ShowExceptionAsync returns. With the default service that
        // happens after the modal box closes, and the box's message loop can raise nested
        // exceptions in the meantime.
        _isHandlingException = true;
        try
        {
            // Show error dialog
            _ = _errorDialogService.ShowExceptionAsync("Error", e.Exception);

            // Mark as handled to prevent application crash
            e.Handled = true;
        }
        finally
        {
            _isHandlingException = false;
        }
    }

    /// <summary>
    /// Called when an unobserved task exception occurs.
    /// </summary>
    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        // Log the exception
        LogException("TaskScheduler", e.Exception);
        // The exception is observed before the suppression check, so suppressed exceptions are
        // also marked observed.
        _telemetryService.TrackException(e.Exception, new Dictionary<string, string> { ["Source"] = "TaskScheduler" });

        // Observe the exception to prevent crash
        e.SetObserved();

        // Check if the error dialog should be suppressed (e.g., during logout)
        if (_shouldSuppressDialog != null &&
            e.Exception.InnerExceptions.Any(ex => _shouldSuppressDialog(ex)))
        {
            // A single matching inner exception suppresses the dialog for the whole aggregate.
            return;
        }

        // Show error to user on dispatcher thread
        _ = Application.Current?.Dispatcher.InvokeAsync(() =>
            _errorDialogService.ShowExceptionAsync("Background Task Error", e.Exception));
    }

    /// <summary>
    /// Hook for logging an exception; currently does nothing.
    /// </summary>
    private static void LogException(string source, Exception exception)
    {
    }

    public void Dispose()
    {
        AppDomain.CurrentDomain.UnhandledException -= OnAppDomainUnhandledException;

        if (Application.Current?.Dispatcher != null)
        {
            Application.Current.Dispatcher.UnhandledException -= OnDispatcherUnhandledException;
        }

        TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
    }
}

/// <summary>
/// Observer for ReactiveUI unhandled exceptions.
/// </summary>
internal class RxExceptionHandler : IObserver<Exception>
{
    private readonly IErrorDialogService _errorDialogService;
    private readonly ITelemetryService _telemetryService;

    public RxExceptionHandler(IErrorDialogService errorDialogService, ITelemetryService telemetryService)
    {
        _errorDialogService = errorDialogService;
        _telemetryService = telemetryService;
    }

    public void OnNext(Exception value)
    {
        _telemetryService.TrackException(value, new Dictionary<string, string> { ["Source"] = "RxApp" });
        // OnNext may arrive on any thread. Telemetry runs on the calling thread and the dialog is
        // marshalled to the main thread.
        RxSchedulers.MainThreadScheduler.Schedule(() =>
            _errorDialogService.ShowExceptionAsync("Operation Failed", value));
    }

    /// <summary>
    /// Errors from the exception stream itself are only tracked, with no dialog.
    /// </summary>
    public void OnError(Exception error)
    {
        _telemetryService.TrackException(error, new Dictionary<string, string> { ["Source"] = "RxApp.OnError" });
    }

    public void OnCompleted() { }
}
