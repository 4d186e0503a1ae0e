using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using ZalroNo.Licensing.Channel;
using ZalroNo.Licensing.Features;
using ZalroNo.Licensing.Floating;
using ZalroNo.Licensing.Wire;

namespace ZalroNo.Section.WPF.Licensing;

/// <summary>
/// <see cref="ISeatBackend"/> and <see cref="IReleaseChannelRoute"/> and
/// <see cref="IFeatureGrantRoute"/> over the license service's HTTP API.
/// </summary>
/// <remarks>
/// No base address and no request timeout here: the HttpClient arrives from the factory
/// (DC-0155), already configured with both.
/// 
/// EnsureSuccessStatusCode before reading: a failure that reaches the caller as a
/// JsonException says neither what happened nor where.
/// </remarks>
public sealed class HttpSeatBackend(HttpClient http) : ISeatBackend, IReleaseChannelRoute, IFeatureGrantRoute
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reads. One shared instance serves
    /// every call.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        // A null where the contract says non-null fails the read instead of slipping through.
        RespectNullableAnnotations = true
    };

    /// <summary>
    /// Routes are relative and resolve against the client's BaseAddress. Every route is a POST,
    /// including the read-only ones.
    /// </summary>
    public Task<SeatCheckOutResponse> CheckOutSeatAsync(
        SeatCheckOutRequest request,
        CancellationToken cancellationToken) =>
        PostAsync<SeatCheckOutRequest, SeatCheckOutResponse>("api/seat/checkout", request, cancellationToken);

    public Task<SeatHeartbeatResponse> HeartbeatSeatAsync(
        SeatHeartbeatRequest request,
        CancellationToken cancellationToken) =>
        PostAsync<SeatHeartbeatRequest, SeatHeartbeatResponse>("api/seat/heartbeat", request, cancellationToken);

    /// <remarks>
    /// Also the client's goodbye on the way out (DC-0313) -- the seat's one live shutdown
    /// path, and not the only kind: a computer that dies mid-session releases the same seat
    /// through the heartbeat's TTL instead.
    /// </remarks>
    public async Task CheckInSeatAsync(SeatCheckInRequest request, CancellationToken cancellationToken)
    {
        // Only the status is checked. Any body a check-in returns is ignored.
        using var response = await http.PostAsJsonAsync("api/seat/checkin", request, Json, cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    public Task<ValidateResponse> ValidateByDomainAsync(ValidateByDomainRequest request, CancellationToken cancellationToken) =>
        PostAsync<ValidateByDomainRequest, ValidateResponse>("api/validate/domain", request, cancellationToken);

    /// <remarks>DC-0292: who holds the pool, for its owner -- a read, gated by the key alone.</remarks>
    public Task<SeatListResponse> ListSeatsAsync(SeatListRequest request, CancellationToken cancellationToken) =>
        PostAsync<SeatListRequest, SeatListResponse>("api/seat/list", request, cancellationToken);

    /// <remarks>
    /// DC-0305: the channel chosen for this computer. An empty body throws rather than
    /// leaving the picker on a default.
    /// </remarks>
    public Task<ChannelResponse> GetChannelAsync(ChannelRequest request, CancellationToken cancellationToken) =>
        PostAsync<ChannelRequest, ChannelResponse>("api/update/channel", request, cancellationToken);

    /// <remarks>DC-0308: what each first-party addition is worth on this machine -- one request whatever the product ships.</remarks>
    public Task<FeatureGrantsResponse> GetFeatureGrantsAsync(FeatureGrantsRequest request, CancellationToken cancellationToken) =>
        PostAsync<FeatureGrantsRequest, FeatureGrantsResponse>("api/features/granted", request, cancellationToken);

    /// <remarks>
    /// DC-0292: what the holder is being measured against. The counters are the server's
    /// own and reset with its process (DC-0221) -- this reads them, it never resets them.
    /// </remarks>
    public Task<SeatUsageResponse> GetUsageAsync(SeatUsageRequest request, CancellationToken cancellationToken) =>
        PostAsync<SeatUsageRequest, SeatUsageResponse>("api/seat/usage", request, cancellationToken);

    private async Task<TResponse> PostAsync<TRequest, TResponse>(string route, TRequest request, CancellationToken cancellationToken)
    {
        // The response is disposed only after its content has been read, because the using covers
        // the whole method.
        using var response = await http.PostAsJsonAsync(route, request, Json, cancellationToken);
        response.EnsureSuccessStatusCode();
        // This is reached when the body deserializes to null, such as a JSON null. A body with no
        // bytes at all fails inside the read instead.
        return await response.Content.ReadFromJsonAsync<TResponse>(Json, cancellationToken)
            ?? throw new HttpRequestException($"The license server answered {route} with an empty body.");
    }
}
