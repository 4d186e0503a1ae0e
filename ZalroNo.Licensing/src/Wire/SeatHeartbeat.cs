/*
 * Heartbeat request keyed by licence key and session; its response carries only a revocation flag.
 */
namespace ZalroNo.Licensing.Wire;

public sealed record SeatHeartbeatRequest(string LicenseKey, string SessionId);

public sealed record SeatHeartbeatResponse(bool Revoked);
