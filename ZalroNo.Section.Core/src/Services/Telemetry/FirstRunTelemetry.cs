/*
 * Sends one App.FirstRun event with the app version, then sets the first-run flag so later calls
 * return at once.
 */
namespace ZalroNo.Section.Core.Services.Telemetry;

public static class FirstRunTelemetry
{
    public static void EmitOnce(IAppSettingsService appSettings, ZalroNo.Telemetry.ITelemetryService telemetryService, string appVersion)
    {
        if (appSettings.HasCompletedFirstRun) return;

        telemetryService.TrackEvent("App.FirstRun", new Dictionary<string, string>
        {
            ["Version"] = appVersion,
        });

        // This runs after the send, so if TrackEvent throws, the flag stays unset.
        appSettings.SetHasCompletedFirstRun(true);
    }
}
