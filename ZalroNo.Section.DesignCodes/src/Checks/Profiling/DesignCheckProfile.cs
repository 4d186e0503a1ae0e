/*
 * Accumulates stage timings in a list guarded by one lock; Entries copies it and Total sums it,
 * each under the lock, and ToReport renders them slowest first with each stage's share of the
 * total.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ZalroNo.Section.DesignCodes.Checks.Profiling;

/// <summary>
/// Thread-safe accumulator of stage timings; Record may be called concurrently.
/// </summary>
public sealed class DesignCheckProfile : IDesignCheckProfiler
{
    public void Record(DesignCheckStage stage, TimeSpan elapsed)
    {
        using var _ = _gate.EnterScope();
        _entries.Add((stage, elapsed));
    }

    public ImmutableArray<(DesignCheckStage Stage, TimeSpan Elapsed)> Entries
    {
        get
        {
            using var _ = _gate.EnterScope();
            // Returns a copy taken under the lock, so callers enumerate it without blocking
            // concurrent Record calls.
            return [.._entries];
        }
    }

    public TimeSpan Total
    {
        get
        {
            using var _ = _gate.EnterScope();
            return _entries.Aggregate(TimeSpan.Zero, (sum, e) => sum + e.Elapsed);
        }
    }

    public string ToReport()
    {
        var entries = Entries;
        var total = Total.TotalMilliseconds;
        if (entries.Length == 0)
            return "(no stages recorded)";
        // E.g. stages of 30 ms and 10 ms show 75.0% and 25.0%; a zero total shows 0% instead of
        // dividing by zero.
        var lines = entries
            .OrderByDescending(e => e.Elapsed)
            .Select(e =>
                string.Format(CultureInfo.InvariantCulture,
                    "  {0,-34} {1,9:F1} ms  {2,5:F1}%",
                    e.Stage, e.Elapsed.TotalMilliseconds,
                    total > 0 ? 100.0 * e.Elapsed.TotalMilliseconds / total : 0));
        return string.Join(Environment.NewLine, lines)
               + Environment.NewLine
               + string.Format(CultureInfo.InvariantCulture,
                   "  {0,-34} {1,9:F1} ms", "TOTAL (attributed)", total);
    }

    /// <summary>
    /// A stage recorded twice stays as two entries and two report lines.
    /// </summary>
    private readonly List<(DesignCheckStage Stage, TimeSpan Elapsed)> _entries = [];
    private readonly Lock _gate = new();
}
