/*
 * Response wrapping one Entitlement, declared non-nullable, unlike the check-out response's
 * nullable one.
 */
namespace ZalroNo.Licensing.Wire;

public sealed record ValidateResponse(Entitlement Entitlement);
