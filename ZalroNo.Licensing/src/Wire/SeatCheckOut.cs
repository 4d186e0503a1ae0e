/*
 * Record pair for seat check-out; the response's Entitlement is nullable, so readers must handle
 * it missing.
 */
namespace ZalroNo.Licensing.Wire;

public sealed record SeatCheckOutRequest(
	string LicenseKey,
	string Product,
	string SessionId,
	string MachineId,
	string OsUser,
	string SoftIdentity);

public sealed record SeatCheckOutResponse(
	bool Admitted,
	Entitlement? Entitlement,
	int SeatsUsed);
