namespace ZalroNo.Licensing.Features;

using ZalroNo.Licensing.Wire;

/// <summary>
/// Asks which feature assemblies the signed-in identity still grants to this product.
/// </summary>
/// <remarks>
/// <b>Optional.</b> A host without a route asks nothing, and whatever was cached before still
/// applies.
/// </remarks>
public interface IFeatureGrantRoute
{
    /// <summary>Asks for the identity's grant-able feature names.</summary>
    /// <param name="request">Names whose licence to ask about, and for which product.</param>
    /// <param name="cancellationToken">Cancels the wait on the server.</param>
    /// <exception cref="Exception">
    /// The request could not be completed. Callers treat every failure the same way: a request
    /// that could not be made grants nothing new, and whatever was cached before still applies.
    /// </exception>
    Task<FeatureGrantsResponse> GetFeatureGrantsAsync(
        FeatureGrantsRequest request, CancellationToken cancellationToken);
}
