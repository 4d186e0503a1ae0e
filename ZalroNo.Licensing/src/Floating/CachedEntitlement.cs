namespace ZalroNo.Licensing.Floating;

using ZalroNo.Licensing.Wire;

/// <summary>
/// The last grant the licence server answered with, and how the outage since has gone.
/// </summary>
/// <param name="Entitlement">The grant as the server last gave it.</param>
/// <param name="LastValidatedUtc">When the server last confirmed it.</param>
/// <param name="FailedDayCount">The separate UTC days on which the server could not be reached since then.</param>
/// <param name="LastFailedDayUtc">The last of those days, or <c>null</c> with none.</param>
public sealed record CachedEntitlement(
    Entitlement Entitlement,
    DateTimeOffset LastValidatedUtc,
    int FailedDayCount,
    DateOnly? LastFailedDayUtc);
