/*
 * Positional record pairing a licence key with a session identifier for seat check-in.
 */
namespace ZalroNo.Licensing.Wire;

public sealed record SeatCheckInRequest(string LicenseKey, string SessionId);
