using System;
using System.Collections.Generic;

namespace ZalroNo.Telemetry;

/// <summary>
/// No-op telemetry service. Used when telemetry is disabled (no connection string,
/// telemetry disabled in settings) or as a null-object for testing.
/// 
/// All methods are intentionally empty — zero overhead when called.
/// </summary>
public sealed class NullTelemetryService : ITelemetryService, IDisposable
{
    /// <summary>
    /// Does nothing, so session start sends no event and no heartbeat timer is ever created;
    /// callers can treat it like the real service.
    /// </summary>
    public void TrackSessionStart() { }
    public void TrackSessionEnd() { }
    public void TrackPageView(string pageName, TimeSpan? duration = null) { }
    public void TrackCommand(string commandName, string viewModel, bool succeeded, TimeSpan? duration = null) { }
    public void TrackEvent(string name, IDictionary<string, string>? properties = null) { }
    public void TrackException(Exception ex, IDictionary<string, string>? properties = null) { }
    public void TrackFeatureUsage(string feature, IDictionary<string, string>? properties = null) { }
    public void TrackMetric(string name, double value, IDictionary<string, string>? properties = null) { }
    public void Flush() { }
    /// <summary>
    /// Holds no state, so input notifications are dropped and nothing records whether the user
    /// interacted.
    /// </summary>
    public void NotifyUserInput() { }
    /// <summary>
    /// Owns no timer or client, so disposing it any number of times has no effect.
    /// </summary>
    public void Dispose() { }
}
