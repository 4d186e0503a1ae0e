using System.Globalization;
using System.Linq;
using ZalroNo.Licensing;
using ZalroNo.Licensing.Wire;

namespace ZalroNo.Section.WPF.Licensing;

/// <summary>
/// What the license surfaces say, in one place (DC-0309).
/// </summary>
/// <remarks>
/// Only what the views display. A log still names its own failures.
/// </remarks>
public static class LicenseCopy
{
    /// <summary>The nag's status line on an empty pool: neither a trial nor a key is here.</summary>
    public const string NoLicense = "No license on this computer";

    /// <summary>Said wherever the trial is offered.</summary>
    public const string EverythingWorksDuringTheTrial = "Everything works during the trial. No key is needed.";

    public const string HaveALicenseKey = "Have a license key?";

    /// <remarks>The trial is on the counted window throughout (DC-0279), so its expiry is a date.</remarks>
    public static string TrialStarted(LicensedProduct product, LicenseState.Trial trial) =>
        $"{product.DisplayName} is free to use for {trial.CalendarWindow.TotalDays:0} days" +
        (trial.CalendarWindow >= product.TrialWindowWithBeamLicense ? " with your Beam license" : "") +
        $", until {trial.CalendarEndsUtc.ToLocalTime().ToString("d MMMM yyyy", CultureInfo.InvariantCulture)}. " +
        EverythingWorksDuringTheTrial;

    public const string TrialStartedTitle = "Your trial has started";

    public const string Ok = "OK";

    /// <remarks>
    /// DC-0292: what one holder is costing the pool this month, under their own name --
    /// the number the request-more action's selling line (DC-0294) argues from.
    /// </remarks>
    public static string UsageLineFor(SeatUsageResponse usage)
    {
        // For example, a peak of 3, 5 seats and 2 denials gives "Peak this month 3 of 5 seats, 2
        // refused starts".
        var line = $"Peak this month {usage.PeakConcurrency} of {usage.SeatCount} seats";
        return usage.DenialCount switch
        {
            0 => line,
            1 => line + ", 1 refused start",
            var count => $"{line}, {count} refused starts"
        };
    }

    /// <remarks>
    /// The customer line is left out when there is no entitlement; the subject then names
    /// the key instead.
    /// </remarks>
    public static Uri MoreSeatsMailFor(
        LicensedProduct product,
        Entitlement? entitlement,
        string licenseKey,
        SeatUsageResponse usage)
    {
        var subject = "More seats for " + (entitlement?.Customer ?? licenseKey);
        // A null customer line is filtered out, not left as a blank line. The CRLF separators
        // escape to %0D%0A.
        var body = string.Join("\r\n", new[]
        {
            entitlement is null ? null : $"Customer: {entitlement.Customer}",
            $"Product: {product.Id}",
            $"License key: {licenseKey}",
            $"Seats: {usage.SeatCount}",
            $"Peak this month: {usage.PeakConcurrency}",
            $"Refused starts this month: {usage.DenialCount}"
        }.Where(line => line is not null));
        return new Uri(
            $"mailto:licensing@vendor.example?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(body)}");
    }

    public const string AfterTheTrial = "After the trial your projects still open and export; a license is needed to edit.";

    public const string TrialEndedTitle = "Trial ended";

    public const string ContinueReadOnly = "Continue read-only";

    public const string RequestExtension = "Request extension";

    public const string GetALicense = "Get a license";

    /// <remarks>DC-0292: the whole pool, named one seat at a time, for the person with a seat holding the key.</remarks>
    public static string SeatLineFor(SeatHolder seat, DateTimeOffset now)
    {
        var since = seat.Since.ToLocalTime();
        // A holder who started today shows only the time. Any other day shows the date as well.
        var when = since.Date == now.Date ? $"{since:HH:mm}" : $"{since:yyyy-MM-dd HH:mm}";
        return $"{seat.OsUser}, {ShortMachineId(seat.MachineId)}, since {when}";
    }

    /// <summary>
    /// For example, "3 of 5 seats in use": the holders listed against the pool's size.
    /// </summary>
    public static string SeatsTitleFor(SeatListResponse pool) => $"{pool.Seats.Count} of {pool.SeatCount} seats in use";

    /// <remarks>Long enough to distinguish two computers, short enough not to wrap.</remarks>
    private static string ShortMachineId(string machineId) => machineId.Length > 8 ? machineId[..8] : machineId;

    public const string RequestSent = "Request sent";

    public const string WhereShouldTheKeyGo = "Where should the key go? (optional)";

    public const string SeatsAreShownToKeyHoldersOnly = "Shown to holders of this license key only.";
}
