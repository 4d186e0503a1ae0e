/*
 * Keeps a version policy current and judges the running version against it. The constructor
 * evaluates any policy cached on disk before the first fetch. A system timer then calls
 * CheckPolicyAsync after the initial delay and at each interval. Each check fetches the policy, or
 * falls back to the cache, and passes it through Evaluate. Publish stores the result in a volatile
 * field for CurrentEvaluation and replays it to subscribers.
 */
using System.IO;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Velopack;

namespace ZalroNo.Update;

/// <summary>
/// Reads the version policy from the policy server on a schedule and evaluates the running
/// version against it. The last policy read is kept on disk and used when the server cannot be
/// reached.
/// </summary>
public sealed class VersionPolicyService : IDisposable
{
    private const string CacheFileName = "version-policy.json";
    private readonly string _policyUrl;
    private readonly string _cacheFolder;
    private readonly string _currentVersion;
    private readonly ILogger<VersionPolicyService> _logger;
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Replays only the latest evaluation, so a subscriber arriving after a check still receives
    /// its result at once.
    /// </summary>
    private readonly ReplaySubject<VersionPolicyEvaluation> _evaluations = new(1);
    private readonly ITimer _checkTimer;
    /// <summary>
    /// Until a policy is read, callers see an allowed evaluation; timer callbacks and readers on
    /// other threads share this field through Volatile.
    /// </summary>
    private VersionPolicyEvaluation _currentEvaluation = VersionPolicyEvaluation.CreateAllowed();

    public VersionPolicyService(VersionPolicyOptions options, ILogger<VersionPolicyService> logger, string currentVersion)
    {
        _policyUrl = options.PolicyUrl;
        _cacheFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZalroNo", options.ProductName);
        _currentVersion = currentVersion;
        _logger = logger;
        _httpClient = new HttpClient
        {
            Timeout = options.HttpTimeout
        };

        // The last policy read is evaluated at once, so a check at start-up, before the first
        // fetch, already sees it.
        if (LoadCachedPolicy() is { } cached)
        {
            Publish(Evaluate(cached));
        }

        // The callback discards the task. FetchPolicyAsync and LoadCachedPolicy catch their own
        // exceptions and return null.
        _checkTimer = TimeProvider.System.CreateTimer(
            _ => _ = CheckPolicyAsync(),
            null,
            options.InitialDelay,
            options.CheckInterval);
    }

    /// <summary>
    /// Each evaluation as a policy check completes; a late subscriber receives the latest one.
    /// </summary>
    public IObservable<VersionPolicyEvaluation> PolicyEvaluation => _evaluations.AsObservable();

    /// <summary>
    /// The latest evaluation (from construction on, that of the policy last read, if one was kept),
    /// or an allowed one when no policy has been read yet.
    /// </summary>
    public VersionPolicyEvaluation CurrentEvaluation => Volatile.Read(ref _currentEvaluation);

    private async Task CheckPolicyAsync()
    {
        // A failed fetch falls back to the cached file. If that file exists, the last policy known
        // is evaluated again against the current clock. A grace period can therefore run out while
        // the server is unreachable.
        var policy = await FetchPolicyAsync().ConfigureAwait(false) ?? LoadCachedPolicy();
        if (policy is null)
        {
            // With neither a fetched nor a cached policy, the previous evaluation stays in place.
            return;
        }

        Publish(Evaluate(policy));
    }

    private void Publish(VersionPolicyEvaluation evaluation)
    {
        // The field is written before subscribers are notified, so a subscriber reading
        // CurrentEvaluation sees the value it was just given.
        Volatile.Write(ref _currentEvaluation, evaluation);
        _evaluations.OnNext(evaluation);
    }

    private VersionPolicyEvaluation Evaluate(VersionPolicy policy)
    {
        if (!SemanticVersion.TryParse(_currentVersion, out var current)
            || !SemanticVersion.TryParse(policy.MinimumVersion, out var minimum))
        {
            _logger.LogWarning("Version {Current} or policy minimum {Minimum} is not a version - policy not applied", _currentVersion, policy.MinimumVersion);
            // A version that cannot be parsed on either side never blocks the application.
            return VersionPolicyEvaluation.CreateAllowed();
        }

        // A minimum below the running version, or an enforcement level of None, skips to the
        // warning-version check.
        if (current < minimum && policy.EnforcementLevel != EnforcementLevel.None)
        {
            // Before the grace period ends the version still runs, warned of the days left.
            var remaining = policy.GraceEndDate - DateTimeOffset.UtcNow;
            // A null GraceEndDate gives a null difference, which compares as not greater than
            // zero, so the policy is enforced at once.
            if (remaining > TimeSpan.Zero)
            {
                // Ceiling rounds a partial day up: 2.3 days left reports 3, and 0.1 days reports
                // 1.
                return new VersionPolicyEvaluation
                {
                    IsAllowed = true,
                    ShowWarning = true,
                    EnforcementLevel = policy.EnforcementLevel,
                    Message = policy.Message,
                    DaysRemaining = (int)Math.Ceiling(remaining.Value.TotalDays),
                    RequiredVersion = policy.MinimumVersion
                };
            }

            // Once the grace period is over, only HardMinimum blocks the version; other levels
            // still allow it, with a warning.
            return new VersionPolicyEvaluation
            {
                IsAllowed = policy.EnforcementLevel != EnforcementLevel.HardMinimum,
                ShowWarning = true,
                EnforcementLevel = policy.EnforcementLevel,
                Message = policy.Message,
                RequiredVersion = policy.MinimumVersion
            };
        }

        // A warning version that is missing or unparseable is ignored, and the result is an
        // allowed evaluation without a warning.
        if (policy.WarningVersion is not null
            && SemanticVersion.TryParse(policy.WarningVersion, out var warning)
            && current < warning)
        {
            return new VersionPolicyEvaluation
            {
                IsAllowed = true,
                ShowWarning = true,
                EnforcementLevel = EnforcementLevel.Warning,
                Message = policy.Message,
                RequiredVersion = policy.WarningVersion
            };
        }

        return VersionPolicyEvaluation.CreateAllowed();
    }

    private async Task<VersionPolicy?> FetchPolicyAsync()
    {
        string json;
        VersionPolicy? policy;
        try
        {
            json = await _httpClient.GetStringAsync(_policyUrl).ConfigureAwait(false);
            policy = JsonSerializer.Deserialize<VersionPolicy>(json);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Version policy could not be read from {Url}", _policyUrl);
            return null;
        }

        try
        {
            Directory.CreateDirectory(_cacheFolder);
            // The raw JSON text is written, so LoadCachedPolicy later deserializes exactly what
            // the server sent. A failed write is only logged, and the fetched policy is still
            // returned.
            await File.WriteAllTextAsync(Path.Combine(_cacheFolder, CacheFileName), json).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "The version policy could not be cached");
        }

        return policy;
    }

    private VersionPolicy? LoadCachedPolicy()
    {
        try
        {
            var cacheFile = Path.Combine(_cacheFolder, CacheFileName);
            // A missing file, unreadable text or JSON that does not parse yields null, the same as
            // having no cache.
            return File.Exists(cacheFile) ? JsonSerializer.Deserialize<VersionPolicy>(File.ReadAllText(cacheFile)) : null;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "The cached version policy could not be read");
            return null;
        }
    }

    public void Dispose()
    {
        // The timer is disposed first, so no new check starts after the subject completes.
        _checkTimer.Dispose();
        _evaluations.OnCompleted();
        _httpClient.Dispose();
    }
}
