namespace ZalroNo.Licensing.Wire;

/// <summary>
/// Asks the service which release channel this machine is on right now (docs/03-wire-protocol.md). Read on demand, never persisted: a
/// product passes the answer to a channel-aware update host once, and that host caches the feed it fetched.
/// </summary>
public sealed record ChannelRequest(string Identity);

/// <summary>
/// <c>null</c> names no override: the entitlement was never pinned to a channel and will move with the stable channel when it advances.
/// </summary>
public sealed record ChannelResponse(ReleaseChannel? Channel);
