namespace ZalroNo.Licensing.Channel;

using ZalroNo.Licensing.Trial;
using ZalroNo.Licensing.Wire;

/// <summary>
/// The host-decided channel this machine last picked up.
/// </summary>
/// <remarks>
/// <para>
/// <b>Lost means the route is down, never nothing chosen.</b> While nothing is cached, the
/// channel reads as <c>null</c>.
/// </para>
/// <para>
/// <b>Bound to the machine that wrote it.</b> A copy carried to another machine reads back as
/// nothing at all.
/// </para>
/// </remarks>
public sealed class PickedChannel
{
    /// <summary>
    /// Passed with the fingerprint to MachineBoundJson. It is a different value from the
    /// feature-grant file's.
    /// </summary>
    private const string Purpose = "ZalroNo.Licensing.ReleaseChannel";

    private readonly IReleaseChannelRoute _route;
    private readonly string _identity;
    private readonly IMachineFingerprint _fingerprint;
    private readonly string _path;

    /// <summary>A pick kept at <see cref="DefaultPath"/>.</summary>
    /// <param name="route">The channel route to consult.</param>
    /// <param name="identity">Who is asking. Without it there is nothing to resolve.</param>
    /// <param name="fingerprint">The machine the fingerprint is taken from.</param>
    /// <param name="path">Where the pick is kept. <c>null</c> to take <see cref="DefaultPath"/>.</param>
    public PickedChannel(
        IReleaseChannelRoute route, string identity, IMachineFingerprint fingerprint, string? path = null)
    {
        _route = route;
        _identity = identity;
        _fingerprint = fingerprint;
        // One file per machine by default, not per product, unlike the feature grants.
        _path = path ?? DefaultPath();
    }

    /// <summary>Where the pick is kept unless the caller says otherwise.</summary>
    public static string DefaultPath() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalroNo",
        "Licensing",
        "channel.bin");

    /// <summary>What the last answer picked, or <c>null</c> before one has been heard.</summary>
    /// <remarks>
    /// Read locally, so this never waits on the route.
    /// </remarks>
    public ReleaseChannel? Cached => Known(MachineBoundJson.Load<Answer>(_path, Purpose, _fingerprint.Current)?.Channel);

    /// <summary>Ask for the pick, or decide there is nothing to ask on yet.</summary>
    /// <param name="cancellationToken">Cancels the wait on the server.</param>
    /// <remarks>
    /// Keeps whatever was heard when the server is down or answers with nothing it recognizes,
    /// so an outage cannot move this machine to another build.
    /// </remarks>
    public async Task<ReleaseChannel?> RefreshAsync(CancellationToken cancellationToken)
    {
        // A blank identity sends no request and keeps the cached pick.
        if (string.IsNullOrWhiteSpace(_identity))
        {
            return Cached;
        }

        try
        {
            // Only the request sees the trimmed identity.
            ChannelResponse answer = await _route
                .GetChannelAsync(new ChannelRequest(_identity.Trim()), cancellationToken)
                .ConfigureAwait(false);

            // A null channel from the server is not treated as unknown. It passes this check, is
            // saved, and replaces the earlier pick.
            if (answer.Channel is { } decided && Known(decided) is null)
            {
                // Named a channel this build does not know. Keeping what was heard before is the
                // same answer an unreachable server gets.
                return Cached;
            }

            // Saved only after the value is known to this build, so an unrecognized channel never
            // reaches disk.
            MachineBoundJson.Save(_path, Purpose, _fingerprint.Current, new Answer(answer.Channel));

            return answer.Channel;
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            // A cancelled call skips this and throws. Every other failure keeps the cached pick.
            return Cached;
        }
    }

    /// <summary>The pick as it is, or <c>null</c> when this build does not define it.</summary>
    private static ReleaseChannel? Known(ReleaseChannel? channel) =>
        channel is { } value && !Enum.IsDefined(value) ? null : channel;

    /// <summary>A channel server's answer, as it is kept on disk.</summary>
    internal sealed record Answer(ReleaseChannel? Channel);
}
