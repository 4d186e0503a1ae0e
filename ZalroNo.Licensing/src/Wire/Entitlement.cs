/*
 * Immutable positional record holding a licence key, customer, product, seat count and
 * offset-aware expiry.
 */
using System;

namespace ZalroNo.Licensing.Wire;

public sealed record Entitlement(string LicenseKey, string Customer, string Product, int SeatCount, DateTimeOffset Expiry);
