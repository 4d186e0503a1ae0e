namespace ZalroNo.Update;

/// <summary>
/// A Velopack release channel, as the host names it.
/// </summary>
/// <remarks>
/// A channel is fully described by its id; only the product's two channels exist.
/// </remarks>
public sealed record UpdateChannel
{
    /// <summary>
    /// The default, production channel.
    /// </summary>
    public static UpdateChannel Stable { get; } = new("win");

    /// <summary>
    /// The pre-release channel.
    /// </summary>
    public static UpdateChannel Beta { get; } = new("beta");

    /// <summary>
    /// The channel id the hosting server addresses the release under, verbatim.
    /// </summary>
    public string FeedName { get; }

    /// <summary>
    /// Whether releases on this channel are not yet the product's finalised ones.
    /// </summary>
    public bool IsPreRelease => this == Beta;

    /// <summary>
    /// The constructor is private, so Stable and Beta are the only instances, and Named maps a feed
    /// name onto one of them or null.
    /// </summary>
    private UpdateChannel(string feedName) => FeedName = feedName;

    /// <summary>
    /// The channel a feed name refers to, or <c>null</c> when it is not one of the product's
    /// two channels.
    /// </summary>
    internal static UpdateChannel? Named(string feedName) =>
        feedName == Stable.FeedName ? Stable :
        feedName == Beta.FeedName ? Beta :
        null;

    /// <summary>
    /// This replaces the generated record text with the bare feed name.
    /// </summary>
    public override string ToString() => FeedName;
}
