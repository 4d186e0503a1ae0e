/*
 * Positional record carrying a licence key and product name to validate.
 */
namespace ZalroNo.Licensing.Wire;

public sealed record ValidateByKeyRequest(string LicenseKey, string Product);
