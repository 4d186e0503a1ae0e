/*
 * Tests for the floating-seat client: each test seeds the encrypted entitlement cache in a temp
 * folder, builds a client against a scripted backend, and checks the licence state it returns from
 * claiming or refreshing a seat. The clock is a fake time provider that starts at Now and moves
 * only when the test advances it, so the day boundaries in the grace counting are exact. Every
 * client and cache shares one machine fingerprint and one file path, so a cache saved before the
 * client exists is the one the client reads and writes.
 */
using Microsoft.Extensions.Time.Testing;
using ZalroNo.Licensing.Floating;
using ZalroNo.Licensing.Wire;

namespace ZalroNo.Licensing.Tests;

public class FloatingSeatTests : TempFolderTest
{
    /// <summary>
    /// The key the client claims under; a cached grant counts for this client only when it carries
    /// this key, which is why the last test caches a grant for another key.
    /// </summary>
    const string Key = "ABCDE-FGHJK-MNPQR-STUVW";
    static readonly DateTimeOffset Now = new(2025, 3, 1, 8, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// A five-seat grant for the product the client names, expiring a year after Now.
    /// </summary>
    static readonly Entitlement Grant = new(Key, "Customer", "ZalroNo.Section", 5, Now.AddYears(1));
    readonly FakeTimeProvider _clock = new(Now);
    readonly Machine _machine = new("machine-a");

    /// <summary>
    /// A new cache object on each call, over the same file and machine, so saving through one and
    /// loading through another shows what the client left on disk.
    /// </summary>
    EncryptedFileEntitlementCache Cache() => new(_machine, Path.Combine(Dir, "entitlement.bin"));

    /// <summary>
    /// Every client claims as session "session-1" for user "user" on machine-a, with the default
    /// offline grace terms and the fake clock.
    /// </summary>
    FloatingSeatClient Client(ISeatBackend backend) => new(Key, backend,
        new SeatIdentity("ZalroNo.Section", _machine.Current, "user", "session-1", ""),
        Cache(), OfflineGraceTerms.Default, Timeout.InfiniteTimeSpan, _clock);

    [Theory]
    [InlineData(false, false, typeof(LicenseState.Unlicensed))] // no licence on file: refused, cache cut
    [InlineData(false, true, typeof(LicenseState.SeatsFull))]   // pool full: refused, grant kept for outages
    [InlineData(true, true, typeof(LicenseState.Licensed))]
    public async Task Claim_takes_the_servers_answer(bool admitted, bool entitled, Type expected)
    {
        // Confirmed a day before Now with no failed days, so the cached grant is current; the test
        // checks whether the server's answer keeps it or removes it, since Load returns null once
        // it is gone.
        Cache().Save(new CachedEntitlement(Grant, Now.AddDays(-1), 0, null));
        using var client = Client(new Backend(new SeatCheckOutResponse(admitted, entitled ? Grant : null, 2)));

        Assert.IsType(expected, await client.ClaimSeatAsync());
        Assert.Equal(entitled, Cache().Load() is not null);
    }

    [Fact]
    public async Task Offline_grace_counts_failed_days_and_warns_on_the_third_once_stale()
    {
        // Last confirmed 15 days ago (past the 14-day window), no failures yet.
        Cache().Save(new CachedEntitlement(Grant, Now.AddDays(-15), 0, null));
        // With a null answer every check-out fails with HttpRequestException, as an unreachable
        // server would.
        using var client = Client(new Backend(null));

        Assert.IsType<LicenseState.Grace>(await client.ClaimSeatAsync());   // day 1 of 3
        // 08:00 plus 10 hours is 18:00 on the same UTC day, so the failed-day count does not grow.
        _clock.Advance(TimeSpan.FromHours(10));                             // 18:00, same UTC day: still 1
        Assert.IsType<LicenseState.Grace>(await client.RefreshAsync());
        _clock.Advance(TimeSpan.FromDays(1));                               // day 2
        Assert.IsType<LicenseState.Grace>(await client.RefreshAsync());
        _clock.Advance(TimeSpan.FromDays(1));                               // day 3: warn
        var warn = Assert.IsType<LicenseState.WarnReconnect>(await client.RefreshAsync());
        // The third distinct UTC day of failures brings FailedDayCount to 3.
        Assert.Equal(3, warn.Cached.FailedDayCount);
    }

    [Fact]
    public async Task Unreachable_server_with_only_another_keys_grant_cached_gives_grace_without_a_grant()
    {
        // The with expression copies the grant with only the key changed, so the cache holds a
        // valid grant for a key this client does not use.
        Cache().Save(new CachedEntitlement(Grant with { LicenseKey = "OTHER" }, Now, 0, null));
        using var client = Client(new Backend(null));

        var grace = Assert.IsType<LicenseState.Grace>(await client.ClaimSeatAsync());
        // Grace is still given, but without confirming an entitlement.
        Assert.False(grace.EntitlementConfirmed);
    }

    /// <summary>Answers every check-out with <c>answer</c>; <c>null</c> is a server that cannot be reached.</summary>
    sealed class Backend(SeatCheckOutResponse? answer) : ISeatBackend
    {
        /// <summary>
        /// Only check-out follows the script; heartbeat always fails as unreachable, check-in
        /// always succeeds, and the other calls throw NotSupportedException, so a test that reached
        /// them would fail.
        /// </summary>
        public Task<SeatCheckOutResponse> CheckOutSeatAsync(SeatCheckOutRequest request, CancellationToken cancellationToken) =>
            answer is null ? Task.FromException<SeatCheckOutResponse>(new HttpRequestException("down")) : Task.FromResult(answer);
        public Task<SeatHeartbeatResponse> HeartbeatSeatAsync(SeatHeartbeatRequest request, CancellationToken cancellationToken) => throw new HttpRequestException("down");
        public Task CheckInSeatAsync(SeatCheckInRequest request, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task<ValidateResponse> ValidateByDomainAsync(ValidateByDomainRequest request, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<SeatListResponse> ListSeatsAsync(SeatListRequest request, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<SeatUsageResponse> GetUsageAsync(SeatUsageRequest request, CancellationToken cancellationToken) => throw new NotSupportedException();
    }
}
