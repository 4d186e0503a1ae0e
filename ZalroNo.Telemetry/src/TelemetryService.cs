using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;

namespace ZalroNo.Telemetry;

/// <summary>
/// Application Insights implementation of ITelemetryService.
/// 
/// TelemetryClient depends on ITelemetryChannel (interface), not a concrete sender.
/// In production a ServerTelemetryChannel is used; the internal constructor accepts
/// any channel so tests can inject their own.
/// 
/// Lifecycle:
///   1. App starts → TelemetryService created with connection string + user info
///   2. TrackSessionStart() sends Session.Started
///   3. Heartbeat metric every 5 minutes
///   4. Commands, page views and events tracked by the application
///   5. App exit → Session.Ended event + Flush()
/// </summary>
public sealed class TelemetryService : ITelemetryService
{
    private readonly TelemetryClient _client;
    private readonly UserContextProvider _userContext;
    private readonly DateTime _sessionStart;
    private readonly Timer? _heartbeatTimer;
    private readonly string _appVersion;
    private readonly bool _disabled;
    /// <summary>
    /// Full constructor: server channel, user context, session ID.
    /// </summary>
    /// <param name="connectionString">
    /// Application Insights connection string. Example:
    /// InstrumentationKey=...;IngestionEndpoint=https://...
    /// </param>
    /// <param name="appVersion">Current app version (for session metadata).</param>
    public TelemetryService(string connectionString, string appVersion)
    {
        _appVersion = appVersion;
        _userContext = UserContextProvider.Current;
        _sessionStart = DateTime.UtcNow;

        // Guard: skip excluded user accounts (service/test accounts that pollute analytics)
        if (ExcludedUserNames.Contains(_userContext.UserName))
        {
            _disabled = true;
            return;
        }

        // Start from the default configuration and attach an explicit channel instance.
        var config = TelemetryConfiguration.CreateDefault();
        config.ConnectionString = connectionString;
        var channel = new ServerTelemetryChannel();
        channel.Initialize(config);
        config.TelemetryChannel = channel;

        _client = new TelemetryClient(config);

        // Set global properties — these attach to EVERY telemetry item
        // so we don't have to pass user identity on each track call.
        _client.Context.User.Id = _userContext.Email ?? _userContext.FullDomainUser;
        _client.Context.User.AuthenticatedUserId = _userContext.UserName;
        _client.Context.Device.Id = _userContext.MachineName;
        // A new session ID for each service instance, formatted as 32 hex digits without dashes.
        _client.Context.Session.Id = Guid.NewGuid().ToString("N");

        // Custom properties on every event — shows up as customDimensions in Kusto
        _client.Context.GlobalProperties["UserName"] = _userContext.UserName;
        _client.Context.GlobalProperties["Email"] = _userContext.Email ?? "Unknown";
        _client.Context.GlobalProperties["Domain"] = _userContext.DomainName;

        // Raw values for diagnosing email resolution.
        _client.Context.GlobalProperties["Raw.AdDisplayName"] = _userContext.AdDisplayName ?? "";
        _client.Context.GlobalProperties["Raw.AdEmail"] = _userContext.AdEmail ?? "";
        _client.Context.GlobalProperties["Raw.AdUpn"] = _userContext.AdUpn ?? "";
        _client.Context.GlobalProperties["Raw.WindowsIdentity"] = _userContext.WindowsIdentityName ?? "";
        _client.Context.GlobalProperties["Raw.EnvironmentUser"] = _userContext.EnvironmentUserName ?? "";

        // Heartbeat immediately and then every 5 minutes.
        _heartbeatTimer = new Timer(_ => SendHeartbeat(), null,
            TimeSpan.Zero, TimeSpan.FromMinutes(5));
    }

    /// <summary>
    /// Test-friendly constructor that accepts an arbitrary ITelemetryChannel.
    /// Does NOT send Session.Started — tests control lifecycle explicitly.
    /// </summary>
    internal TelemetryService(ITelemetryChannel channel, string appVersion)
    {
        // This path never checks excluded names and sets no user context or heartbeat, so tracking
        // always goes through to the injected channel.
        _appVersion = appVersion;
        _userContext = UserContextProvider.Current;
        _sessionStart = DateTime.UtcNow;

        var config = TelemetryConfiguration.CreateDefault();
        config.TelemetryChannel = channel;

        _client = new TelemetryClient(config);

        _client.Context.Session.Id = Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Sends Session.Started event.
    /// </summary>
    public void TrackSessionStart()
    {
        // Returns early when disabled, since the client was never created for an excluded account.
        if (_disabled) return;

        var props = new Dictionary<string, string>
        {
            ["UserName"] = _userContext.UserName,
            ["Email"] = _userContext.Email ?? "Unknown",
            ["Version"] = _appVersion
        };
        _client.TrackEvent("Session.Started", props);
        // Session start counts as an interaction, so the first heartbeats report 1 even before any
        // user action.
        RecordInteraction();
    }

    /// <summary>
    /// Sends Session.Ended event with total session duration, then flushes.
    /// </summary>
    public void TrackSessionEnd()
    {
        if (_disabled) return;

        // Measured from construction, not from TrackSessionStart. For example, 754 seconds gives
        // Duration "12.6" minutes and SessionDurationSeconds "754".
        var sessionDuration = DateTime.UtcNow - _sessionStart;
        var props = new Dictionary<string, string>
        {
            ["UserName"] = _userContext.UserName,
            ["Email"] = _userContext.Email ?? "Unknown",
            ["Version"] = _appVersion,
            ["Duration"] = sessionDuration.TotalMinutes.ToString("F1"),
            ["HadUserInteraction"] = _hadUserInteraction.ToString(),
            ["SessionDurationSeconds"] = sessionDuration.TotalSeconds.ToString("F0")
        };
        _client.TrackEvent("Session.Ended", props);
        // Flushes straight away so Session.Ended is not left in the buffer when the app exits.
        Flush();
    }

    /// <summary>
    /// Tracks a page view.
    /// </summary>
    public void TrackPageView(string pageName, TimeSpan? duration = null)
    {
        if (_disabled) return;

        // The duration parameter is accepted but not sent.
        _client.TrackPageView(pageName);
        RecordInteraction();
    }

    /// <summary>
    /// Tracks a command execution with name, ViewModel context, and outcome.
    /// </summary>
    public void TrackCommand(string commandName, string viewModel, bool succeeded, TimeSpan? duration = null)
    {
        if (_disabled) return;

        var props = new Dictionary<string, string>
        {
            ["commandName"] = commandName,
            ["viewModel"] = viewModel,
            ["succeeded"] = succeeded.ToString()
        };
        if (duration.HasValue)
            props["DurationMs"] = duration.Value.TotalMilliseconds.ToString("F0");
        _client.TrackEvent("Command.Executed", props);
        RecordInteraction();
    }

    /// <summary>Generic event tracking for domain-specific telemetry.</summary>
    public void TrackEvent(string name, IDictionary<string, string>? properties = null)
    {
        if (_disabled) return;

        _client.TrackEvent(name, properties);
        // Feature usage and generic events also refresh the heartbeat's interaction time.
        RecordInteraction();
    }

    /// <summary>
    /// Tracks an exception with optional custom properties.
    /// </summary>
    public void TrackException(Exception ex, IDictionary<string, string>? properties = null)
    {
        if (_disabled) return;

        // Exceptions do not update the interaction time, so errors alone never make the heartbeat
        // report 1.
        _client.TrackException(ex, properties);
    }

    /// <summary>
    /// Alias for TrackEvent.
    /// </summary>
    public void TrackFeatureUsage(string feature, IDictionary<string, string>? properties = null)
    {
        TrackEvent(feature, properties);
    }

    /// <summary>Tracks a custom metric.</summary>
    public void TrackMetric(string name, double value, IDictionary<string, string>? properties = null)
    {
        if (_disabled) return;

        var metric = new MetricTelemetry(name, value);
        if (properties != null)
            foreach (var kv in properties)
                metric.Properties[kv.Key] = kv.Value;
        // Metrics do not count as interactions, so heartbeats do not keep themselves active.
        _client.TrackMetric(metric);
    }

    /// <summary>
    /// Forces all buffered telemetry to be sent immediately.
    /// Should be called at session end to avoid data loss.
    /// </summary>
    public void Flush()
    {
        if (_disabled) return;

        _client.Flush();
    }

    /// <summary>Stops the heartbeat timer and flushes remaining telemetry.</summary>
    public void Dispose()
    {
        // The timer is stopped before the flush so no heartbeat is queued after the final send;
        // both members are null when the account is excluded.
        _heartbeatTimer?.Dispose();
        _client?.Flush();
    }

    /// <summary>Marks that the user interacted with the application during this session.</summary>
    public void NotifyUserInput()
    {
        if (_disabled) return;
        // Kept separate from the interaction time, so raw input affects Session.Ended but not the
        // heartbeat.
        _hadUserInteraction = true;
    }

    // --- Private helpers ---

    private void RecordInteraction()
    {
        _lastInteractionAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Sends a heartbeat metric: 1 if a tracked action happened within the last
    /// 5.5 minutes, otherwise 0.
    /// </summary>
    private void SendHeartbeat()
    {
        // Uses a 330-second window, half a minute longer than the 5-minute period, so one
        // interaction per period is enough for a 1 despite timer jitter.
        var focused = (DateTime.UtcNow - _lastInteractionAt).TotalSeconds < 330;
        TrackMetric("Heartbeat", focused ? 1 : 0);
    }

    /// <summary>Tracks whether the user did anything beyond just launching.</summary>
    private bool _hadUserInteraction;

    /// <summary>
    /// Timestamp of the last tracked interaction.
    /// Updated by every tracked command, page view, and event.
    /// </summary>
    private DateTime _lastInteractionAt = DateTime.UtcNow;

    /// <summary>
    /// Excluded user names. Service accounts, test accounts, and build machines
    /// that generate fake telemetry and inflate user counts.
    /// </summary>
    private static readonly HashSet<string> ExcludedUserNames =
        new(StringComparer.OrdinalIgnoreCase)
        {
            "VssAdministrator" // CI/build agent — Azure DevOps build runner account
        };
}
