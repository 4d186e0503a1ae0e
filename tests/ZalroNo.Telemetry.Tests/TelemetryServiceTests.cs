/*
 * Checks that TelemetryService reports each tracked command as a Command.Executed event, and that
 * an error thrown by the command still reaches the caller. A recording channel keeps every item
 * the service sends, so the test reads the events straight from it.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using ZalroNo.Telemetry;

namespace ZalroNo.Telemetry.Tests;

public class TelemetryServiceTests
{
    /// <summary>
    /// Keeps every item sent, in call order, in Sent; Flush and Dispose do nothing, so no item
    /// leaves the test.
    /// </summary>
    private sealed class RecordingChannel : ITelemetryChannel
    {
        public List<ITelemetry> Sent { get; } = [];
        public bool? DeveloperMode { get; set; }
        public string EndpointAddress { get; set; } = "";
        public void Send(ITelemetry item) => Sent.Add(item);
        public void Flush() { }
        public void Dispose() { }
    }

    [Fact]
    public void ATrackedCommandThatThrowsIsSentAsFailedAndTheErrorReachesTheCaller()
    {
        var channel = new RecordingChannel();
        using var service = new TelemetryService(channel, "1.2.3");

        Assert.Throws<InvalidOperationException>(() =>
            service.ExecuteTracked(() => throw new InvalidOperationException(), "Save", "MainViewModel"));
        // A succeeding command after the failure shows that the service still works after a throw,
        // and that events keep their call order.
        service.ExecuteTracked(() => { }, "Open", "MainViewModel");

        var events = channel.Sent.OfType<EventTelemetry>().Where(e => e.Name == "Command.Executed").ToList();
        // Each event becomes "name:succeeded", for example "Save:False", so one comparison checks
        // names, outcomes and order together.
        Assert.Equal(["Save:False", "Open:True"], events.Select(e => $"{e.Properties["commandName"]}:{e.Properties["succeeded"]}"));
        Assert.All(events, e => Assert.True(e.Properties.ContainsKey("DurationMs")));
    }
}
