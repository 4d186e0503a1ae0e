using System.Runtime.CompilerServices;
using ZalroNo.Licensing.Channel;
using ZalroNo.Licensing.Wire;
using ZalroNo.Update;

namespace ZalroNo.Section.WPF.Licensing;

/// <summary>
/// Points the updater at the channel a key entitles its holder to (DC-0305).
/// </summary>
public static class ChannelPick
{
    /// <remarks>
    /// A pick that has not happened yet answers null, so the source falls back to the
    /// user's own preference.
    /// </remarks>
    public static UpdateChannelSource SourceFor(PickedChannel pick)
    {
        var source = new UpdateChannelSource();
        // Cached is null until a pick has been made, which leaves the override empty.
        source.SetOverride(FeedFor(pick.Cached));
        return source;
    }

    /// <summary>
    /// Asks once, then asks again on the server's cadence (DC-0246) -- so a repointing,
    /// or a grant of this build, reaches a computer that never re-logs in.
    /// </summary>
    public static async Task FollowAsync(
        PickedChannel pick,
        UpdateChannelSource source,
        TimeSpan interval,
        TimeProvider time,
        CancellationToken cancellationToken)
    {
        using var refresh = new PeriodicTimer(interval, time);
        // A do-while, so the first ask happens at once rather than after one interval.
        // Cancellation, or an exception from AskAsync, ends the loop by propagating.
        do
        {
            await AskAsync(pick, source, cancellationToken).ConfigureAwait(false);
        }
        while (await refresh.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false));
    }

    public static async Task AskAsync(PickedChannel pick, UpdateChannelSource source, CancellationToken cancellationToken) =>
        source.SetOverride(FeedFor(await pick.RefreshAsync(cancellationToken).ConfigureAwait(false)));

    /// <remarks>
    /// The channel names coincide by design: the server answers in the client's own
    /// vocabulary (DC-0305), so there is no translation table to drift.
    /// </remarks>
    public static UpdateChannel? FeedFor(ReleaseChannel? pick) =>
        pick switch
        {
            null => null,
            ReleaseChannel.Stable => UpdateChannel.Stable,
            ReleaseChannel.Beta => UpdateChannel.Beta
        };
}
