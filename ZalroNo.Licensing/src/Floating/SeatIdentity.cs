namespace ZalroNo.Licensing.Floating;

using ZalroNo.Licensing.Trial;

/// <summary>
/// The part of a session the pool counts toward one seat.
/// </summary>
/// <remarks>
/// <para>
/// <b>Two sessions are two seats, even on one machine.</b> The identity that holds a seat is the
/// machine together with the session, so a second document of the same product admits another
/// seat while a renewal, which is the same session, does not.
/// </para>
/// <para>
/// <b><see cref="OsUser"/> is accounting, not counting.</b> It names who the seat was handed to.
/// </para>
/// </remarks>
/// <param name="Product">Which product is asking for the seat.</param>
/// <param name="MachineId">The machine's fingerprint.</param>
/// <param name="OsUser">The operating-system user running the session.</param>
/// <param name="SessionId">One value per run of the session, keeping two documents apart.</param>
/// <param name="SoftIdentity">
/// What the session had to offer the pool in place of a connection. <c>null</c> or empty while
/// that is not in question, which is most of the time.
/// </param>
public sealed record SeatIdentity(
    string Product,
    string MachineId,
    string OsUser,
    string SessionId,
    string SoftIdentity)
{
    /// <summary>Builds the identity for the session this process is running.</summary>
    /// <param name="product">Which product is asking for the seat.</param>
    /// <param name="fingerprint">The machine the fingerprint is taken from.</param>
    /// <param name="softIdentity">
    /// What the session had to offer the pool if nothing else worked. See
    /// <see cref="SeatIdentity.SoftIdentity"/>.
    /// </param>
    public static SeatIdentity ForThisSession(
        string product, IMachineFingerprint fingerprint, string softIdentity) =>
        new(product, fingerprint.Current, Environment.UserName, Guid.NewGuid().ToString("n"), softIdentity);
}
