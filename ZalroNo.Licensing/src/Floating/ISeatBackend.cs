namespace ZalroNo.Licensing.Floating;

using ZalroNo.Licensing.Wire;

/// <summary>The route a session seat is handed to.</summary>
public interface ISeatBackend
{
    /// <summary>Asks for a seat on the mounted licence's pool.</summary>
    Task<SeatCheckOutResponse> CheckOutSeatAsync(SeatCheckOutRequest request, CancellationToken cancellationToken);

    /// <summary>Renews a held seat.</summary>
    Task<SeatHeartbeatResponse> HeartbeatSeatAsync(SeatHeartbeatRequest request, CancellationToken cancellationToken);

    /// <summary>Gives a held seat back.</summary>
    Task CheckInSeatAsync(SeatCheckInRequest request, CancellationToken cancellationToken);

    /// <summary>Validates the licences held for a domain.</summary>
    Task<ValidateResponse> ValidateByDomainAsync(ValidateByDomainRequest request, CancellationToken cancellationToken);

    /// <summary>Lists a licence's seats.</summary>
    Task<SeatListResponse> ListSeatsAsync(SeatListRequest request, CancellationToken cancellationToken);

    /// <summary>Gets a licence's seat usage.</summary>
    Task<SeatUsageResponse> GetUsageAsync(SeatUsageRequest request, CancellationToken cancellationToken);
}
