/*
 * Positional record carrying domain, identity and product, for validation without a licence key.
 */
namespace ZalroNo.Licensing.Wire;

public sealed record ValidateByDomainRequest(string Domain, string Identity, string Product);
