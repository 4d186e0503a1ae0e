using ZalroNo.Licensing.Floating;
using ZalroNo.Licensing.Wire;

namespace ZalroNo.Section.WPF.Licensing;

/// <summary>
/// Asks the seat backend whether the user's domain holds a license for the product, so a computer
/// on a licensed domain is activated without a typed key.
/// </summary>
public sealed class DomainAutoActivation(ISeatBackend backend, string product)
{
    /// <summary>
    /// The backend's answer, or null when there is no domain to ask about or the backend cannot
    /// answer.
    /// </summary>
    /// <param name="softIdentity">The user: an email address or a DOMAIN\user account.</param>
    public async Task<ValidateResponse?> AskAsync(string? softIdentity, CancellationToken cancellationToken)
    {
        if (DomainOf(softIdentity) is not { } domain)
        {
            return null;
        }

        try
        {
            return await backend
                .ValidateByDomainAsync(new ValidateByDomainRequest(domain, softIdentity!.Trim(), product), cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            return null;
        }
    }

    /// <summary>
    /// The domain of an identity: after the '@' of an email address, before the '\' of a domain
    /// account; null when there is none.
    /// </summary>
    public static string? DomainOf(string? softIdentity)
    {
        var identity = softIdentity?.Trim();
        if (string.IsNullOrEmpty(identity))
        {
            return null;
        }

        var at = identity.LastIndexOf('@');
        if (at >= 0)
        {
            return at < identity.Length - 1 ? identity[(at + 1)..].ToLowerInvariant() : null;
        }

        var slash = identity.IndexOf('\\');
        return slash > 0 ? identity[..slash].ToLowerInvariant() : null;
    }
}
