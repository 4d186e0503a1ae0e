/*
 * Sends one telemetry event each time the combined license state and enforcement flag change. The
 * constructor subscribes for the object's lifetime, and Dispose ends the subscription. Dimensions
 * builds the base key/value set from the state. WithTrial adds trial figures for Trial and
 * ReadOnly states.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive.Linq;
using ZalroNo.Licensing;
using ZalroNo.Licensing.Trial;
using ZalroNo.Section.WPF.Licensing;
using ZalroNo.Telemetry;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Tracks one telemetry event for every change in the license state or its enforcement.
/// The dimensions carry the state and its seat counts.
/// </summary>
public sealed class LicenseStateTelemetry : IDisposable
{
    private readonly IDisposable _subscription;

    /// <summary>
    /// Two dictionaries with equal content are still different objects, so changes are detected on
    /// their joined key=value text. The trial record is read when each event is tracked, but trial
    /// figures alone never trigger an event.
    /// </summary>
    public LicenseStateTelemetry(
        ILicenseService licenseService,
        LocalTrialLicenseService trial,
        LicensingEnforcement enforcement,
        ITelemetryService telemetry) =>
        _subscription = licenseService.State
            .CombineLatest(enforcement.Changes, Dimensions)
            .DistinctUntilChanged(dimensions => string.Join(';',
                System.Linq.Enumerable.Select(dimensions, d => $"{d.Key}={d.Value}")))
            .Subscribe(dimensions => telemetry.TrackEvent("License.StateChanged",
                WithTrial(dimensions, trial.Record, trial.Terms)));

    /// <summary>Adds the trial's start, calendar end, active usage and minutes left when a
    /// trial record exists and the state is Trial or ReadOnly; otherwise returns the
    /// dimensions unchanged.</summary>
    public static Dictionary<string, string> WithTrial(
        Dictionary<string, string> dimensions, TrialRecord? record, TrialTerms terms)
    {
        // Requires a "State" entry; the dictionary indexer throws if it is missing.
        if (record == null || dimensions["State"] is not ("Trial" or "ReadOnly"))
            return dimensions;

        // Rounds partial minutes up and clamps at zero. With 600 minutes allowed, 599.5 used gives
        // 1 and 610 used gives 0.
        int minutesLeft = Math.Max(0,
            (int)Math.Ceiling((terms.ActiveUsageAllowance - record.ActiveUsage).TotalMinutes));
        // Returns a new copy, so the caller's dictionary is left unchanged.
        return new Dictionary<string, string>(dimensions)
        {
            ["TrialStartedUtc"] = record.StartedUtc.UtcDateTime.ToString("o", CultureInfo.InvariantCulture),
            ["TrialCalendarEndsUtc"] = (record.StartedUtc + terms.CalendarWindow).UtcDateTime.ToString("o", CultureInfo.InvariantCulture),
            ["ActiveUsageMinutes"] = ((int)record.ActiveUsage.TotalMinutes).ToString(CultureInfo.InvariantCulture),
            ["TrialMinutesLeft"] = minutesLeft.ToString(CultureInfo.InvariantCulture),
        };
    }

    /// <summary>
    /// State is the runtime type name of the case, for example "SeatsFull".
    /// </summary>
    public static Dictionary<string, string> Dimensions(LicenseState state, bool enforced)
    {
        var dimensions = new Dictionary<string, string>
        {
            ["State"] = state.GetType().Name,
            ["Enforced"] = enforced ? "true" : "false",
        };
        // States other than Licensed and SeatsFull carry only State and Enforced.
        switch (state)
        {
            case LicenseState.Licensed licensed:
                dimensions["SeatsUsed"] = licensed.SeatsUsed.ToString();
                dimensions["SeatCount"] = licensed.SeatCount.ToString();
                break;
            case LicenseState.SeatsFull seats:
                dimensions["SeatCount"] = seats.SeatCount.ToString();
                break;
        }
        return dimensions;
    }

    public void Dispose() => _subscription.Dispose();
}
