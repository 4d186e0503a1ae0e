namespace ZalroNo.Section.WPF.Windows;

using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using ZalroNo.Update;
using Serilog;

/// <summary>
/// Shows a placeholder window on its own UI thread while the application starts, and keeps it on screen for at least
/// <see cref="MinOnScreen"/>.
/// </summary>
public static class SplashScreenHost
{
    private static readonly TimeSpan MinOnScreen = TimeSpan.FromMilliseconds(1200);

    private static readonly Stopwatch ShownFor = new();
    private static readonly DateTime ProcessStart = Process.GetCurrentProcess().StartTime;

    private static double MsSinceProcessStart() => (DateTime.Now - ProcessStart).TotalMilliseconds;

    /// <summary>A breadcrumb in the startup log, so a slow boot can be read off as per-stage deltas afterwards.</summary>
    public static void Mark(string stage)
    {
        try { Log.Information("[startup] {Stage:l} at {ElapsedMs:F0}ms", stage, MsSinceProcessStart()); }
        catch { /* Logging must never be what fails the startup it is measuring. */ }
    }

    private static Thread? _thread;
    private static SplashWindow? _window;
    private static Dispatcher? _dispatcher;
    /// <summary>
    /// 0 means open and 1 means closed. It is swapped with Interlocked so only one Close call gets
    /// through.
    /// </summary>
    private static int _closed;
    private static readonly object Gate = new();
    /// <summary>Set when Close was called before any window was adopted.</summary>
    private static bool _closePending;

    public static void Show()
    {
        // Show runs at most once per process, because _thread is never cleared.
        if (_thread is not null)
        {
            return;
        }

        var ready = new ManualResetEventSlim();
        // These are read on the calling thread before the splash thread starts.
        var animate = SystemParameters.ClientAreaAnimation;
        var version = SafeVersion();

        _thread = new Thread(() =>
        {
            try
            {
                var window = new SplashWindow(version, animate);
                window.Show();
                Adopt(window, Dispatcher.CurrentDispatcher);
                // Signalled after Adopt, so a Close made right after Show finds the dispatcher and
                // window set.
                ready.Set();
                Dispatcher.Run();
            }
            catch
            {
                // A failed splash must never be what takes the app down; the real window still shows.
                ready.Set();
            }
        })
        {
            // A background thread cannot keep the process alive if the splash dispatcher is never
            // shut down.
            IsBackground = true,
            Name = "SplashScreen",
        };

        // WPF windows need an STA thread.
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
        // Startup waits at most two seconds for the splash, however slow it is.
        ready.Wait(TimeSpan.FromSeconds(2));
    }

    /// <remarks>
    /// The stopwatch starts at the adoption, not when <see cref="Close"/> is later called, so the
    /// <see cref="MinOnScreen"/> hold is measured from when the window was shown.
    /// </remarks>
    internal static void Adopt(SplashWindow window, Dispatcher dispatcher)
    {
        bool closeNow;
        lock (Gate)
        {
            _window = window;
            _dispatcher = dispatcher;
            ShownFor.Restart();
            // Re-arms Close for the newly adopted window.
            Interlocked.Exchange(ref _closed, 0);
            closeNow = _closePending;
            _closePending = false;
        }

        if (closeNow)
        {
            Close();
        }
    }

    /// <summary>Idempotent. Safe from the UI thread or a background one; a second call is a no-op.</summary>
    public static void Close()
    {
        Dispatcher? dispatcher;
        SplashWindow? window;
        lock (Gate)
        {
            if (Interlocked.Exchange(ref _closed, 1) == 1)
            {
                return;
            }

            dispatcher = _dispatcher;
            window = _window;
            if (dispatcher is null || window is null)
            {
                // No window adopted yet; Adopt carries out this close once it is.
                _closePending = true;
                return;
            }
        }

        Mark("splash close requested");

        // The window belongs to the splash thread, so everything past this point runs on its
        // dispatcher.
        dispatcher.BeginInvoke(new Action(() =>
        {
            // For example, after 500 ms on screen, the window is held for another 700 ms.
            var remaining = MinOnScreen - ShownFor.Elapsed;
            if (remaining > TimeSpan.Zero)
            {
                var hold = new DispatcherTimer(DispatcherPriority.Normal, dispatcher)
                {
                    Interval = remaining,
                };
                hold.Tick += (_, _) =>
                {
                    // Stopping the timer makes Tick fire only once.
                    hold.Stop();
                    Dismiss(window, dispatcher);
                };
                hold.Start();
                return;
            }

            Dismiss(window, dispatcher);
        }));
    }

    /// <remarks>
    /// The dispatcher is shut down only once the window has closed, so the fade-out is not cut short.
    /// </remarks>
    private static void Dismiss(SplashWindow window, Dispatcher dispatcher)
    {
        // The handler is attached before the fade starts, so the Closed event cannot be missed.
        window.Closed += (_, _) =>
        {
            Mark("splash gone");
            dispatcher.InvokeShutdown();
        };
        window.FadeOutAndClose();
    }

    private static string SafeVersion()
    {
        try
        {
            return VersionHelper.GetCurrentVersion();
        }
        catch
        {
            // A fixed fallback, so a version lookup failure never stops the splash.
            return "1.0.0";
        }
    }
}
