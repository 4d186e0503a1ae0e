namespace ZalroNo.Section.WPF.ViewModels.Visualization;

using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

/// <summary>
/// "A render is owed" flag for a chart whose draw is scheduled behind an async gate. It is the total-cold
/// half of <see cref="ChartActivity"/>: that type flips busy true on the gate ticks themselves, so a chart
/// that has not had its first draw yet -- gate unstarted, plus the serialising lock still behind it --
/// reads idle while it is in fact blank. That is the Views tab's Distribution-vs-Strain window: its first
/// draw is gated behind the stress composition, so the window lived on screen, idle, under a blank plot.
/// This bit makes that window observable as the dim never sees it: <see cref="Requested"/> drops it,
/// <see cref="Applied"/> lifts it once the latest request has been satisfied. Since Spec 050 the chart's
/// readiness gate is whether a draw would <em>produce</em> something rather than whether a draw would
/// apply -- a transient provider defer is retried (<see cref="Scheduled"/> carries whether the providers
/// have settled) -- but the "render owed, then settled" contract itself is unchanged.
/// <para>
/// <see cref="IsOwed"/> is distinct-until-changed: the flag itself does not care whether a request or a
/// catch-up draw raised it, and neither does the consumer. Thread-safe: the two halves already meet under a
/// draw gate, but these two calls run on their own schedulers and the flag holds no ordering with the gate.
/// </para>
/// </summary>
internal sealed class OwedDraw
{
    private readonly object _gate = new();
    /// <summary>
    /// Starts true so a chart with no draw yet reads owed, and a subscriber arriving later still
    /// receives the current value at once.
    /// </summary>
    private readonly BehaviorSubject<bool> _owed = new(true);
    private long _requested;

    /// <summary>The flag, down to actual changes. A fresh flag is owed: a chart with no draw
    /// requested yet is, as far as its pixels go, mid-update.</summary>
    public System.IObservable<bool> IsOwed => _owed.DistinctUntilChanged();

    /// <summary>A draw was requested: a new render is owed.</summary>
    public void Requested()
    {
        lock (_gate)
        {
            // Bump and publish under one lock. A draw that snapshots before the bump carries the
            // old stamp, so its Applied keeps the flag up.
            _requested++;
            _owed.OnNext(true);
        }
    }

    /// <summary>The token a draw snapshots before it builds: what it satisfies once it applies. The caller
    /// hands over whether the chart's providers have settled -- when they have not, the built frame is a
    /// deadline placeholder, and <see cref="Applied"/> keeps it owed so the next draw tick tries again.</summary>
    public DrawTicket Scheduled(bool providersSettled)
    {
        // Read under the gate so the stamp matches a whole increment; a long read on its own is
        // not guaranteed to be atomic.
        lock (_gate)
            return new DrawTicket(_requested, providersSettled);
    }

    /// <summary>The frame built under <paramref name="ticket"/> has been applied.
    /// A draw lifts the flag only if it scheduled against the latest request and its providers had settled --
    /// otherwise a later draw is still owed, and the flag stays up until one satisfies it.</summary>
    public void Applied(DrawTicket ticket)
    {
        lock (_gate)
        {
            // Example: after three requests _requested is 3. A ticket with stamp 2 publishes true,
            // stamp 3 unsettled publishes true, and only stamp 3 settled publishes false.
            _owed.OnNext(_requested != ticket.Stamp || !ticket.ProvidersSettled);
        }
    }
}

/// <summary>The snapshot a chart's draw builds under: the request stamp it satisfies once applied, and
/// whether the chart's providers had settled when the frame was built -- a frame built over an unsettled
/// provider is a deadline placeholder, owed again even when its stamp is current.</summary>
internal readonly record struct DrawTicket(long Stamp, bool ProvidersSettled);
