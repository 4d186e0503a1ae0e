using System.Threading;
using System.Windows.Threading;
using ZalroNo.Telemetry;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Tells telemetry when the UI thread stops answering: a background timer posts a ping to the
/// dispatcher and reports a ping left unanswered past the threshold, once per stall.
/// </summary>
public sealed class StoppedAnsweringWatch : IDisposable
{
    /// <summary>How long the dispatcher may leave a ping unanswered before it counts as stopped.</summary>
    public static readonly TimeSpan Threshold = TimeSpan.FromSeconds(5);

    private static readonly TimeSpan CheckEvery = TimeSpan.FromSeconds(1);

    private readonly Dispatcher _dispatcher;
    private readonly ITelemetryService _telemetry;
    private readonly Timer _timer;
    private long _pingSentTicks;
    private int _pingPending;
    private int _reported;

    private StoppedAnsweringWatch(Dispatcher dispatcher, ITelemetryService telemetry)
    {
        _dispatcher = dispatcher;
        _telemetry = telemetry;
        _timer = new Timer(_ => Check(), null, CheckEvery, CheckEvery);
    }

    /// <summary>Starts watching <paramref name="dispatcher"/>; disposing stops it.</summary>
    public static StoppedAnsweringWatch Over(Dispatcher dispatcher, ITelemetryService telemetry) => new(dispatcher, telemetry);

    private void Check()
    {
        if (Interlocked.CompareExchange(ref _pingPending, 1, 0) == 0)
        {
            Interlocked.Exchange(ref _pingSentTicks, Environment.TickCount64);
            _dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
            {
                // An answer ends the stall, so the next one is reported again.
                Interlocked.Exchange(ref _reported, 0);
                Interlocked.Exchange(ref _pingPending, 0);
            });
            return;
        }

        var waited = TimeSpan.FromMilliseconds(Environment.TickCount64 - Interlocked.Read(ref _pingSentTicks));
        if (waited >= Threshold && Interlocked.Exchange(ref _reported, 1) == 0)
        {
            _telemetry.TrackEvent("StoppedAnswering", new Dictionary<string, string>
            {
                ["WaitedSeconds"] = waited.TotalSeconds.ToString("F0", System.Globalization.CultureInfo.InvariantCulture),
            });
        }
    }

    public void Dispose() => _timer.Dispose();
}
