using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace BeamEC2.WPF.Services;

/// <summary>
/// The <c>--smoke</c> launch mode: the main window is built and laid out without being shown, then the
/// run ends with status 0. A fault while building or laying out fails the run with status 1.
/// </summary>
internal static class SmokeStart
{
    internal const string Switch = "--smoke";

    /// <summary>Whether the launch argument list requests the smoke mode.</summary>
    internal static bool IsRequested(System.Collections.Generic.IEnumerable<string> args)
        => args.Contains(Switch, System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Writes any unhandled exception to <paramref name="error"/> and ends the process with status 1.
    /// </summary>
    internal static void ExitOnUnhandledException(System.IO.TextWriter error)
    {
        System.AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            error.WriteLine(e.ExceptionObject);
            error.Flush();
            // Exits from inside the handler so the status is 1 regardless of what the runtime
            // would do next.
            System.Environment.Exit(1);
        };
    }

    /// <summary>
    /// Runs on the dispatcher thread that will lay out the window; returns 0 when build and layout
    /// both finish, else writes the fault to error and returns 1.
    /// </summary>
    internal static async System.Threading.Tasks.Task<int> RunAsync(System.Func<System.Threading.Tasks.Task<Window>> build, System.IO.TextWriter error)
    {
        var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        // Faults thrown inside dispatcher callbacks are not caught by the dispatcher, so they
        // reach the unhandled handler and end the run with status 1 instead of being swallowed.
        DispatcherUnhandledExceptionFilterEventHandler refuseHandledFaults = (_, e) => e.RequestCatch = false;
        dispatcher.UnhandledExceptionFilter += refuseHandledFaults;
        try
        {
            var window = await build();
            LayOutWithoutShowing(window);
            // Settle whatever was queued while becoming ready, then leave.
            await dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Background);
            return 0;
        }
        catch (System.Exception e)
        {
            error.WriteLine(e);
            return 1;
        }
        finally
        {
            // Detached on every path so the filter does not outlive the smoke run.
            dispatcher.UnhandledExceptionFilter -= refuseHandledFaults;
        }
    }

    /// <remarks>
    /// The window is never shown, so the layout size is pinned to the window's own Width/Height, falling
    /// back to this size, and the root element is measured and arranged explicitly.
    /// </remarks>
    private static readonly Size UnshownWindowLayoutSize = new(1366, 768);

    private static void LayOutWithoutShowing(Window window)
    {
        // An unshown window has no visual tree until its template is applied; without this,
        // GetChild would find no child.
        window.ApplyTemplate();
        var root = (UIElement)VisualTreeHelper.GetChild(window, 0);
        // Unset Width or Height is NaN, in which case the fixed 1366 by 768 size is used.
        var size = double.IsNaN(window.Width) || double.IsNaN(window.Height) ? UnshownWindowLayoutSize : new Size(window.Width, window.Height);
        root.Measure(size);
        root.Arrange(new(size));
    }
}
