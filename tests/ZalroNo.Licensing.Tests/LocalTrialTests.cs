/*
 * Runs a local trial license service against an encrypted trial file under the test's folder and a
 * fake clock, so days and usage pass only when a test advances that clock. Launch builds each
 * service from the same store path, machine fingerprint, terms and clock, so a second launch in
 * one test reads back what the first saved. The tests cover the calendar end and usage left, the
 * read-only state, usage accrued by heartbeats, and a longer window that a qualifying license
 * grants and later launches keep.
 */
using Microsoft.Extensions.Time.Testing;
using ZalroNo.Licensing.Trial;

namespace ZalroNo.Licensing.Tests;

public class LocalTrialTests : TempFolderTest
{
    static readonly DateTimeOffset Start = new(2025, 1, 1, 8, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// The tests read back 30 days as the default calendar window and 90 days as the window granted
    /// with a qualifying license.
    /// </summary>
    static readonly LicensedProduct Section = new("ZalroNo.Section", "ZalroNo Section", 30, 90, "trial.bin");
    readonly Machine _machine = new("machine-a");
    /// <summary>
    /// Every Launch shares this clock, so a restarted service sees the time the test has advanced.
    /// </summary>
    readonly FakeTimeProvider _clock = new(Start);

    // As the program joins it: the product's terms, its encrypted trial store, the one fingerprint.
    LocalTrialLicenseService Launch(TrialTerms? terms = null) => new(
        new EncryptedFileTrialStore(_machine, Path.Combine(Dir, Section.TrialFileName)),
        _machine, terms ?? Section.TrialTerms, _clock);

    [Fact]
    public async Task Fresh_trial_reports_its_days_left_and_a_restart_resumes_it()
    {
        using (var first = Launch())
        {
            var trial = Assert.IsType<LicenseState.Trial>(await first.StartOrResumeTrialAsync());
            // 1 Jan 08:00 + 30 days = 31 Jan 08:00; no use yet, so the whole 10 h allowance is left.
            Assert.Equal(new DateTimeOffset(2025, 1, 31, 8, 0, 0, TimeSpan.Zero), trial.CalendarEndsUtc);
            Assert.Equal(TimeSpan.FromHours(10), trial.UsageLeft);
        }

        _clock.Advance(TimeSpan.FromDays(10));
        using var second = Launch();
        var resumed = Assert.IsType<LicenseState.Trial>(await second.StartOrResumeTrialAsync());
        // Same end date read back from disk: 30 - 10 = 20 days left.
        Assert.Equal(20, (resumed.CalendarEndsUtc - _clock.GetUtcNow()).TotalDays);
    }

    [Theory]
    // Read-only needs both the 30-day window ended and the 10 h of use spent.
    [InlineData(31, 10, true)]
    [InlineData(31, 9, false)]
    [InlineData(29, 10, false)]
    public async Task Trial_refuses_only_once_window_and_usage_are_both_spent(int daysAgo, int usedHours, bool readOnly)
    {
        var started = Start.AddDays(-daysAgo);
        // Saves a record as if the trial began daysAgo before now with usedHours spent, keyed to
        // this machine's fingerprint so the service resumes it.
        new EncryptedFileTrialStore(_machine, Path.Combine(Dir, Section.TrialFileName))
            .Save(new TrialRecord(_machine.Current, started, TimeSpan.FromHours(usedHours), started, null));

        using var service = Launch();
        var state = await service.StartOrResumeTrialAsync();

        if (readOnly)
            Assert.Equal(new LicenseState.ReadOnly("machine-a", started, Start, TimeSpan.FromHours(10)), state);
        else
            Assert.IsType<LicenseState.Trial>(state);
    }

    [Fact]
    public async Task Usage_accrues_per_heartbeat_only_while_the_session_is_active()
    {
        using var service = Launch(Section.TrialTerms with { HeartbeatInterval = TimeSpan.FromMinutes(1), IdleAfter = TimeSpan.FromMinutes(5) });
        await service.StartOrResumeTrialAsync();
        // Marks the session active now; the five-minute idle limit counts from this call.
        service.RecordInteraction();

        // Steps the clock one heartbeat interval at a time, letting each beat be taken in turn.
        for (int minute = 0; minute < 11; minute++)
            _clock.Advance(TimeSpan.FromMinutes(1));

        // Beats at +1..+4 min are under 5 min since the interaction; +5 onwards are idle: 4 min used.
        var trial = Assert.IsType<LicenseState.Trial>(service.CurrentState);
        Assert.Equal(TimeSpan.FromHours(10) - TimeSpan.FromMinutes(4), trial.UsageLeft);
    }

    [Fact]
    public async Task A_qualifying_license_extends_the_window_and_a_later_launch_never_shortens_it()
    {
        using (var first = Launch())
        {
            await first.StartOrResumeTrialAsync();
            // Held(true) answers that the qualifying license is held, so settling writes the
            // longer window into the trial record.
            var length = new TrialLengthAtLaunch(first, new Held(true), Section.TrialWindowWithBeamLicense);
            await length.SettleAsync(CancellationToken.None);
            Assert.True(length.Settled.IsCompletedSuccessfully);
        }

        using var second = Launch();
        var trial = Assert.IsType<LicenseState.Trial>(await second.StartOrResumeTrialAsync());
        // 90 days from 1 Jan 08:00 is 1 Apr 08:00, kept although this launch asks for 30.
        Assert.Equal(TimeSpan.FromDays(90), trial.CalendarWindow);
        Assert.Equal(new DateTimeOffset(2025, 4, 1, 8, 0, 0, TimeSpan.Zero), trial.CalendarEndsUtc);
    }

    /// <summary>
    /// Answers IsHeldAsync with the fixed value it was built with.
    /// </summary>
    sealed class Held(bool held) : IQualifyingLicense
    {
        public Task<bool> IsHeldAsync(CancellationToken cancellationToken) => Task.FromResult(held);
    }
}
