namespace ZalroNo.Licensing.Floating;

/// <summary>
/// The last grant the licence server answered with, so a session can start or hold steady while the
/// server is unreachable.
/// </summary>
public interface IEntitlementCache
{
    /// <summary>The cached grant, or <c>null</c> if there is none or the file is unreadable as this machine's.</summary>
    CachedEntitlement? Load();

    /// <summary>Replaces whatever is cached.</summary>
    void Save(CachedEntitlement cached);

    /// <summary>
    /// Drops the cached grant, so a revoked licence cannot be answered from it afterwards.
    /// </summary>
    void Clear();
}
