namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// The <c>--smoke</c> check: builds the main window, lays it out once and answers with an exit code.
/// </summary>
internal static class SmokeStart
{
    internal const string Switch = "--smoke";

    /// <summary>
    /// Matches the switch anywhere among the arguments and ignores case, so "--SMOKE" also counts.
    /// </summary>
    internal static bool IsRequested(System.Collections.Generic.IEnumerable<string> args)
        => System.Linq.Enumerable.Contains(args, Switch, System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Writes any unhandled exception to <paramref name="error"/> and exits with 1.
    /// </summary>
    internal static void ExitOnUnhandledException(System.IO.TextWriter error)
        => System.AppDomain.CurrentDomain.UnhandledException += (_, e) => {
            error.WriteLine(e.ExceptionObject);
            System.Environment.Exit(1);
        };

    /// <summary>
    /// Builds the window, measures and arranges its root and drains the dispatcher, returning 0;
    /// a failure is written to <paramref name="error"/> and returns 1. While this runs the
    /// dispatcher does not catch exceptions itself, so they reach this method.
    /// </summary>
    internal static int Run(System.Func<System.Windows.Window> build, System.IO.TextWriter error)
    {
        var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        // With RequestCatch off, an exception thrown in dispatcher work during the drain leaves
        // Invoke and lands in the catch below.
        System.Windows.Threading.DispatcherUnhandledExceptionFilterEventHandler meshed =
            (_, e) => e.RequestCatch = false;
        dispatcher.UnhandledExceptionFilter += meshed;
        try {
            var window = build();
            window.ApplyTemplate();
            // Child 0 exists only once ApplyTemplate has built the template's root.
            var root = (System.Windows.UIElement)System.Windows.Media.VisualTreeHelper.GetChild(window, 0);
            var size = new System.Windows.Size(window.Width, window.Height);
            root.Measure(size);
            root.Arrange(new System.Windows.Rect(size));
            // Waits until queued work of higher priority than Background has run.
            dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
            return 0;
        } catch (System.Exception ex) {
            error.WriteLine(ex);
            return 1;
        } finally {
            // Removed so the filter applies only while this check runs.
            dispatcher.UnhandledExceptionFilter -= meshed;
        }
    }
}
