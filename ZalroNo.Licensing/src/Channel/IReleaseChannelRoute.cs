namespace ZalroNo.Licensing.Channel;

using ZalroNo.Licensing.Wire;

/// <summary>
/// Asks which build channel the calling identity is being steered to.
/// </summary>
/// <remarks>
/// <b>Optional.</b> A host without a route stays on the channel it already has.
/// </remarks>
public interface IReleaseChannelRoute
{
    /// <summary>Asks which channel this identity is being steered to.</summary>
    /// <param name="request">Names whose licence to ask about.</param>
    /// <param name="cancellationToken">Cancels the wait on the server.</param>
    /// <exception cref="Exception">
    /// The request could not be completed. Callers treat every failure the same way: a route that
    /// cannot be asked changes nothing about what the machine already holds.
    /// </exception>
    Task<ChannelResponse> GetChannelAsync(ChannelRequest request, CancellationToken cancellationToken);
}
