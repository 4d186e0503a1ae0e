/*
 * Rotates short tips in a desktop UI and remembers whether the user switched them off. TipsService
 * publishes the enabled flag and the current tip through BehaviorSubjects, and IsVisible combines
 * the two so it is true only when tips are enabled and a tip is set. A timer picks a random tip at
 * each interval, and user dismissals count against a per-session cap. The enabled flag is saved to
 * a JSON file under local application data and read back on construction. State changes run under
 * one lock because the timer fires on a different thread from the caller.
 */
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace ZalroNo.Desktop;

public record Tip(int Id, string Content);

public class TipsData
{
    public List<Tip> Tips { get; set; } = new();
}

public class TipsService : IDisposable
{
    private const int DefaultRotationIntervalSeconds = 30;
    /// <summary>
    /// A tip dismissed this many times through ShowNextTip is not offered again until EnableTips
    /// clears the counts.
    /// </summary>
    private const int MaxSessionDismissals = 2;

    private readonly List<Tip> _allTips = new();
    private readonly Random _random = new();
    /// <summary>
    /// Maps a tip Id to how often the user dismissed it; kept only in memory, so the counts start
    /// empty for each new service.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<int, int> _sessionDismissalCounts = new();
    private readonly object _gate = new();
    private readonly ILogger? _logger;
    private readonly string _preferencesPath;

    private readonly BehaviorSubject<bool> _areTipsEnabled = new(true);
    private readonly BehaviorSubject<Tip?> _currentTip = new(null);
    private IDisposable? _timerSubscription;

    public IObservable<bool> AreTipsEnabled => _areTipsEnabled.AsObservable();
    public IObservable<Tip?> CurrentTip => _currentTip.AsObservable();
    public IObservable<bool> IsVisible { get; }

    public TipsService(IEnumerable<Tip> tips, string productName, int rotationIntervalSeconds = DefaultRotationIntervalSeconds, ILogger? logger = null)
    {
        _logger = logger;
        _allTips.AddRange(tips);

        // The product name becomes a folder in the path, so separate products keep separate
        // preferences.
        _preferencesPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZalroNo", productName, "tips-preferences.json");

        IsVisible = Observable.CombineLatest(_areTipsEnabled, _currentTip,
            (enabled, tip) => enabled && tip is not null);

        var enabled = LoadTipsEnabled();
        _areTipsEnabled.OnNext(enabled);

        // With tips off or no tips supplied, no tip is shown and no timer runs until EnableTips is
        // called.
        if (enabled && _allTips.Count > 0)
        {
            ShowNextTipInternal();
            StartTimer(rotationIntervalSeconds);
        }
    }

    public void ShowNextTip()
    {
        lock (_gate)
        {
            // Only a user-driven skip counts as a dismissal; timer ticks call ShowNextTipInternal
            // directly and leave the counts alone.
            var current = _currentTip.Value;
            if (current is not null)
            {
                _sessionDismissalCounts.TryGetValue(current.Id, out var count);
                _sessionDismissalCounts[current.Id] = count + 1;
                _logger?.LogInformation("Tip {TipId} dismissed {Count} times this session", current.Id, count + 1);
            }

            ShowNextTipInternal();
        }
    }

    public void DisableAllTips()
    {
        lock (_gate)
        {
            _areTipsEnabled.OnNext(false);
            _currentTip.OnNext(null);
            StopTimer();
        }
        // The preference is written after the lock is released; write failures are ignored, so the
        // in-memory state changes either way.
        SaveTipsEnabled(false);
        _logger?.LogInformation("Disabled all tips");
    }

    public void EnableTips()
    {
        lock (_gate)
        {
            _areTipsEnabled.OnNext(true);
            _sessionDismissalCounts.Clear();
            SaveTipsEnabled(true);
            _logger?.LogInformation("Enabled tips and reset session dismissals");
            ShowNextTipInternal();
            // The restarted timer uses the default interval, not the one passed to the
            // constructor.
            StartTimer(DefaultRotationIntervalSeconds);
        }
    }

    private void ShowNextTipInternal()
    {
        lock (_gate)
        {
            if (!_areTipsEnabled.Value)
            {
                _currentTip.OnNext(null);
                return;
            }

            var currentId = _currentTip.Value?.Id;

            // A tip is a candidate if it has fewer than two dismissals and is not the one on
            // screen, so the same tip never shows twice in a row. With tips A and B and B
            // dismissed twice, A is shown; on the next tick B is excluded by its count and A as
            // current, so the list is empty.
            var availableTips = _allTips
                .Where(tip => !_sessionDismissalCounts.TryGetValue(tip.Id, out var count) || count < MaxSessionDismissals)
                .Where(tip => tip.Id != currentId)
                .ToList();

            // When no candidate is left the tip is cleared and rotation stops. This also happens
            // with a single tip, on the tick after it is shown.
            if (availableTips.Count == 0)
            {
                _currentTip.OnNext(null);
                StopTimer();
                return;
            }

            var index = _random.Next(availableTips.Count);
            _currentTip.OnNext(availableTips[index]);
        }
    }

    private void StartTimer(int intervalSeconds)
    {
        // C# locks are re-entrant, so callers already holding _gate, such as EnableTips, can call
        // in without blocking.
        lock (_gate)
        {
            // Any earlier timer is disposed first so only one rotation runs, and the first tick
            // comes after one full interval.
            StopTimer();
            _timerSubscription = Observable.Timer(
                    TimeSpan.FromSeconds(intervalSeconds),
                    TimeSpan.FromSeconds(intervalSeconds))
                .Subscribe(_ => ShowNextTipInternal());
        }
    }

    private void StopTimer()
    {
        lock (_gate)
        {
            _timerSubscription?.Dispose();
            _timerSubscription = null;
        }
    }

    private bool LoadTipsEnabled()
    {
        try
        {
            // A missing file, unreadable JSON or a null result all yield true, so tips default to
            // on.
            if (File.Exists(_preferencesPath))
            {
                var json = File.ReadAllText(_preferencesPath);
                var preferences = JsonSerializer.Deserialize<TipsPreferences>(json);
                return preferences?.Enabled ?? true;
            }
        }
        catch
        {
        }

        return true;
    }

    private void SaveTipsEnabled(bool enabled)
    {
        try
        {
            var dir = Path.GetDirectoryName(_preferencesPath);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            var preferences = new TipsPreferences { Enabled = enabled };
            var json = JsonSerializer.Serialize(preferences);
            File.WriteAllText(_preferencesPath, json);
        }
        catch
        {
        }
    }

    public void Dispose()
    {
        // Stopping the timer first ends the rotation subscription before the subjects it writes to
        // are disposed.
        StopTimer();
        _areTipsEnabled.Dispose();
        _currentTip.Dispose();
    }

    private class TipsPreferences
    {
        /// <summary>
        /// Defaults to true, so a file without an Enabled property reads as enabled.
        /// </summary>
        public bool Enabled { get; set; } = true;
    }
}
