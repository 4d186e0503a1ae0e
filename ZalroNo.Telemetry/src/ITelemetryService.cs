using System;
using System.Collections.Generic;

namespace ZalroNo.Telemetry;

/// <summary>
/// Interface contract for telemetry services.
/// 
/// High-level modules (ViewModels, Commands) depend on this abstraction,
/// not on the concrete TelemetryClient or Application Insights.
/// </summary>
public interface ITelemetryService : IDisposable
{
    // --- Session lifecycle events ---
    void TrackSessionStart();
    /// <summary>
    /// Implementations are expected to flush after sending the end event, since the app may exit
    /// right after.
    /// </summary>
    void TrackSessionEnd();

    // --- Automatic user tracking ---
    /// <summary>Tracks navigation to a page/view.</summary>
    void TrackPageView(string pageName, TimeSpan? duration = null);

    /// <summary>Tracks a command execution with timing and outcome.</summary>
    void TrackCommand(string commandName, string viewModel, bool succeeded, TimeSpan? duration = null);

    // --- Explicit user tracking ---
    /// <summary>Generic event tracking for domain-specific telemetry.</summary>
    void TrackEvent(string name, IDictionary<string, string>? properties = null);

    /// <summary>Tracks exceptions with optional custom properties.</summary>
    void TrackException(Exception ex, IDictionary<string, string>? properties = null);

    /// <summary>Tracks feature usage.</summary>
    void TrackFeatureUsage(string feature, IDictionary<string, string>? properties = null);

    /// <summary>Tracks a custom metric.</summary>
    void TrackMetric(string name, double value, IDictionary<string, string>? properties = null);

    // --- Lifecycle ---
    /// <summary>
    /// Forces all pending telemetry to flush immediately.
    /// Call before app exit to ensure Session.Ended is delivered.
    /// </summary>
    void Flush();

    /// <summary>
    /// Records that the user interacted with the application during this session.
    /// </summary>
    void NotifyUserInput();
}
