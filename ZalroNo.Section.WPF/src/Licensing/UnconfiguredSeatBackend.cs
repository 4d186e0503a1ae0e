using ZalroNo.Licensing.Channel;
using ZalroNo.Licensing.Features;
using ZalroNo.Licensing.Floating;
using ZalroNo.Licensing.Wire;

namespace ZalroNo.Section.WPF.Licensing;

/// <summary>
/// The seat backend when no address is configured: every seat is refused, no channel is picked,
/// no feature is granted and no domain is validated.
/// </summary>
public sealed class UnconfiguredSeatBackend : ISeatBackend, IReleaseChannelRoute, IFeatureGrantRoute
{
    public Task<SeatCheckOutResponse> CheckOutSeatAsync(SeatCheckOutRequest request, CancellationToken cancellationToken) =>
        Task.FromResult(new SeatCheckOutResponse(Admitted: false, Entitlement: null, SeatsUsed: 0));

    /// <summary>A seat this backend never admitted is reported revoked.</summary>
    public Task<SeatHeartbeatResponse> HeartbeatSeatAsync(SeatHeartbeatRequest request, CancellationToken cancellationToken) =>
        Task.FromResult(new SeatHeartbeatResponse(Revoked: true));

    public Task CheckInSeatAsync(SeatCheckInRequest request, CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>There is no server to vouch for a domain, so the question fails.</summary>
    public Task<ValidateResponse> ValidateByDomainAsync(ValidateByDomainRequest request, CancellationToken cancellationToken) =>
        Task.FromException<ValidateResponse>(new InvalidOperationException("No license server is configured."));

    public Task<SeatListResponse> ListSeatsAsync(SeatListRequest request, CancellationToken cancellationToken) =>
        Task.FromResult(new SeatListResponse([], 0));

    public Task<SeatUsageResponse> GetUsageAsync(SeatUsageRequest request, CancellationToken cancellationToken) =>
        Task.FromResult(new SeatUsageResponse(0, 0, 0));

    public Task<ChannelResponse> GetChannelAsync(ChannelRequest request, CancellationToken cancellationToken) =>
        Task.FromResult(new ChannelResponse(null));

    public Task<FeatureGrantsResponse> GetFeatureGrantsAsync(FeatureGrantsRequest request, CancellationToken cancellationToken) =>
        Task.FromResult(new FeatureGrantsResponse([]));
}
