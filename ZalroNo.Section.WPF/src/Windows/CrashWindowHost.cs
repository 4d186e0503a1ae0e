using ZalroNo.Section.Core.Services.CrashReporting;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Windows;

/// <summary>
/// Puts a crash window on its own dispatcher rather than on the normal application one.
/// </summary>
public static class CrashWindowHost
{
    /// <summary>
    /// Show the recovery window and report whether the user chose to keep the session
    /// going.
    /// </summary>
    public static bool ShowRecovery(CrashRecord record)
    {
        // This blocks the caller until the window closes, then returns KeepWorking.
        return OnItsOwnUiThread("ZalroNo crash recovery", () =>
        {
            var window = new CrashWindow(record, CrashOutcome.Recovered);
            window.ShowDialog();
            return window.KeepWorking;
        });
    }

    /// <summary>Show the terminal crash window on its own thread.</summary>
    public static void ShowTerminal(CrashRecord record)
    {
        OnItsOwnUiThread<object?>("ZalroNo crash report", () =>
        {
            new CrashWindow(record, CrashOutcome.Terminal).ShowDialog();
            return null;
        });
    }

    /// <summary>
    /// Tell the user startup has failed, in a window on its own thread.
    /// </summary>
    public static void ShowStartupError(Exception exception)
    {
        OnItsOwnUiThread<object?>("ZalroNo startup error", () =>
        {
            new StartupErrorWindow(exception).ShowDialog();
            return null;
        });
    }

    /// <summary>
    /// Ask a question in a plain modal message box that does not depend on our styling
    /// or window infrastructure loading.
    /// </summary>
    public static bool AskWithoutOurChrome(string message, string caption)
    {
        return OnItsOwnUiThread("ZalroNo crash fallback", () =>
            MessageBox.Show(
                message,
                caption,
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.Yes) == MessageBoxResult.Yes);
    }

    /// <summary>
    /// Create a dispatcher on a thread of our own, run <paramref name="show"/> there, and
    /// shut it down again.
    /// </summary>
    private static T OnItsOwnUiThread<T>(string threadName, Func<T> show)
    {
        // Written on the worker thread and read only after Join. It stays default when show
        // throws, and failure then rethrows before it is returned.
        T answer = default!;
        System.Runtime.ExceptionServices.ExceptionDispatchInfo? failure = null;

        var thread = new Thread(() =>
        {
            // Creates a dispatcher for this new thread. ShowDialog runs its message loop here,
            // independent of the application's dispatcher.
            var dispatcher = Dispatcher.CurrentDispatcher;

            try
            {
                answer = show();
            }
            catch (Exception ex)
            {
                // Capturing keeps the original stack trace when the exception is rethrown on the
                // calling thread.
                failure = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }

            // A failed shutdown is swallowed so it cannot replace the answer or the captured
            // exception.
            try
            {
                dispatcher.InvokeShutdown();
            }
            catch (Exception)
            {
            }
        })
        {
            // A background thread cannot keep the process alive on its own.
            IsBackground = true,
            Name = threadName
        };

        // WPF windows need an STA thread, and this must be set before Start.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();

        // Rethrows the dialog's exception on the calling thread.
        failure?.Throw();

        return answer;
    }
}
