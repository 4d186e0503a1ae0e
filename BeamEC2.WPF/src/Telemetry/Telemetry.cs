using BeamEC2.WPF;

namespace ZalroNo.Telemetry;

/// <summary>
/// Static entry to the application's telemetry service for code that records an event without
/// holding the service itself.
/// </summary>
public static class Telemetry
{
    public static void TrackEvent(string name, IDictionary<string, string>? properties = null)
        => AppBootstrapper.Telemetry.TrackEvent(name, properties);
}
