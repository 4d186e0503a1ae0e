/*
 * Reports each distinct feature and route pair at most once per listener instance. It subscribes
 * to the store's edit stream on construction and classifies each edit. It sends a Feature.Used
 * event only the first time a pair is seen, and disposing it ends the subscription.
 */
using ZalroNo.Section.Core.State;
using ZalroNo.Telemetry;

namespace ZalroNo.Section.Core.Services.Telemetry;

public sealed class FeatureUsageTelemetryListener : IDisposable
{
    private readonly ITelemetryService _telemetry;
    private readonly IDisposable _subscription;
    private readonly HashSet<FeatureUsage> _reported = [];
    private readonly Lock _gate = new();

    public FeatureUsageTelemetryListener(StateStore stateStore, ITelemetryService telemetry)
    {
        _telemetry = telemetry;
        _subscription = stateStore.Edits.Subscribe(OnEdit);
    }

    private void OnEdit(EditDescriptor edit)
    {
        if (FeatureUsageClassifier.Classify(edit) is not FeatureUsage usage) return;

        lock (_gate)
        {
            // Only the check-and-add is locked, so concurrent edits of one pair still produce a
            // single event, while the send runs outside the lock.
            if (!_reported.Add(usage)) return;
        }

        _telemetry.TrackFeatureUsage("Feature.Used", new Dictionary<string, string>
        {
            ["Feature"] = usage.Feature,
            ["Via"] = usage.Via.ToString(),
        });
    }

    public void Dispose() => _subscription.Dispose();
}
